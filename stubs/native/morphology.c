/*
 * Stand-in for the suite's word-forms library InWF32ML.dll, for running the Word add-in here.
 * A dictionary (.lex) or user dictionary (.voc) is a text file in the code page of its language
 * (1251 or 1252), one lexeme a line: its part of speech (the add-in's WFPOS numbers), then its forms
 * in the fixed order of the grammatical slots of that part of speech, the first being the dictionary
 * form; "-" marks a slot the word has no form for. Words come and go as zero-ended bytes in the
 * caller's code page, compared ignoring case, with ё and е alike.
 */
#include <stdint.h>
#include "ansi_path.h"

#define MAX_FORMS 64

typedef struct {
    uint32_t pos;
    int nforms;
    char *forms[MAX_FORMS];
    char *line;
} lexeme;

typedef struct {
    lexeme *lex;
    int nlex;
} dictionary;

typedef struct {
    dictionary mdt, udr;
} wf_instance;

/* The HOM structure of the caller. */
typedef struct {
    char *lpszLexWordForm;
    uint32_t iPartOfSpeech;
    uint32_t dwHighWordId;
    uint32_t dwLowWordId;
} HOM;

/* Lower case in code pages 1251 and 1252 alike (their capitals lie 0x20 below the small letters,
 * and 1251's Ё Ґ Є І Ї 0x10 or 1 below), with ё read as е. */
static unsigned char fold(unsigned char c)
{
    if ((c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDF)) c += 0x20;
    else if (c == 0xA8 || c == 0xA5 || c == 0xAA || c == 0xAF) c += 0x10;
    else if (c == 0xB2) c = 0xB3;
    if (c == 0xB8) c = 0xE5;
    return c;
}

static int same_word(const char *a, const char *b)
{
    for (; *a && *b; a++, b++)
        if (fold((unsigned char)*a) != fold((unsigned char)*b)) return 0;
    return *a == *b;
}

static void free_dictionary(dictionary *d)
{
    int i;
    for (i = 0; i < d->nlex; i++) free(d->lex[i].line);
    free(d->lex);
    d->lex = NULL;
    d->nlex = 0;
}

static uint32_t load(dictionary *d, const char *path)
{
    FILE *f;
    char buf[4096];
    if (!path || !(f = open_ansi(path, "rb", NULL))) return 2; /* ERROR_FILE_NOT_FOUND */
    free_dictionary(d);
    while (fgets(buf, sizeof buf, f)) {
        lexeme l;
        char *tok, *save = NULL;
        memset(&l, 0, sizeof l);
        l.line = strdup(buf);
        tok = strtok_r(l.line, " \t\r\n", &save);
        if (!tok) { free(l.line); continue; }
        l.pos = (uint32_t)strtoul(tok, NULL, 10);
        while ((tok = strtok_r(NULL, " \t\r\n", &save)) && l.nforms < MAX_FORMS) l.forms[l.nforms++] = tok;
        if (l.nforms == 0) { free(l.line); continue; }
        d->lex = realloc(d->lex, sizeof(lexeme) * (d->nlex + 1));
        d->lex[d->nlex++] = l;
    }
    fclose(f);
    return 0;
}

static int holds(const lexeme *l, const char *word)
{
    int i;
    for (i = 0; i < l->nforms; i++)
        if (same_word(l->forms[i], word)) return 1;
    return 0;
}

/* The lexemes of the instance that hold the word: the main dictionary's, then the user's. */
static int lexemes_with(wf_instance *wf, const char *word, const lexeme **out, int max)
{
    const dictionary *ds[2] = { &wf->mdt, &wf->udr };
    int n = 0, k, i;
    for (k = 0; k < 2; k++)
        for (i = 0; i < ds[k]->nlex && n < max; i++)
            if (holds(&ds[k]->lex[i], word)) out[n++] = &ds[k]->lex[i];
    return n;
}

uint32_t WFInit(void **pWfId)
{
    *pWfId = calloc(1, sizeof(wf_instance));
    return *pWfId ? 0 : 8; /* ERROR_NOT_ENOUGH_MEMORY */
}

uint32_t WFTerminate(void *WfId)
{
    wf_instance *wf = WfId;
    if (!wf) return 6;
    free_dictionary(&wf->mdt);
    free_dictionary(&wf->udr);
    free(wf);
    return 0;
}

uint32_t WFOpenMdt(void *WfId, const char *path) { return WfId ? load(&((wf_instance *)WfId)->mdt, path) : 6; }
uint32_t WFOpenUdr(void *WfId, const char *path) { return WfId ? load(&((wf_instance *)WfId)->udr, path) : 6; }
uint32_t WFCloseMdt(void *WfId) { if (WfId) free_dictionary(&((wf_instance *)WfId)->mdt); return WfId ? 0 : 6; }
uint32_t WFCloseUdr(void *WfId) { if (WfId) free_dictionary(&((wf_instance *)WfId)->udr); return WfId ? 0 : 6; }

/* The dictionary form and part of speech of each lexeme that holds the word, into the caller's
 * HOM slots (*lpwWordHomNum of them on input, the number filled on output). */
uint32_t WFLexForm(void *wfid, const char *word, uint32_t *lpdwMorph, uint16_t *lpwWordHomNum, HOM *lpHom)
{
    const lexeme *found[256];
    int n, i;
    if (!wfid || !word) return 6;
    n = lexemes_with(wfid, word, found, *lpwWordHomNum < 256 ? *lpwWordHomNum : 256);
    for (i = 0; i < n; i++) {
        snprintf(lpHom[i].lpszLexWordForm, 256, "%s", found[i]->forms[0]);
        lpHom[i].iPartOfSpeech = found[i]->pos;
        lpHom[i].dwHighWordId = 0;
        lpHom[i].dwLowWordId = 0;
    }
    *lpwWordHomNum = (uint16_t)n;
    return 0;
}

/* Every form of the lexeme with this dictionary form and part of speech, each ended by a zero, then
 * an empty string. The caller's buffer holds 5000 bytes. */
uint32_t WFAllForms(void *wfid, const char *word, uint32_t iPartOfSpeech, char *out, uint32_t bDoFullOutput)
{
    const lexeme *found[64];
    int n, i, k;
    size_t len = 0, cap = 5000;
    if (!wfid || !word) return 6;
    n = lexemes_with(wfid, word, found, 64);
    for (k = 0; k < n; k++) {
        if (found[k]->pos != iPartOfSpeech || !same_word(found[k]->forms[0], word)) continue;
        for (i = 0; i < found[k]->nforms; i++) {
            size_t l = strlen(found[k]->forms[i]);
            if (len + l + 2 > cap) break;
            memcpy(out + len, found[k]->forms[i], l + 1);
            len += l + 1;
        }
        break;
    }
    out[len] = 0;
    return 0;
}

/* The replacement word's forms in each slot where a lexeme of the find word holds the found text;
 * only lexemes of one paradigm correspond. "[N/A]" where the replacement has no such form. */
static uint32_t correspond(void *wfid, const char *find, const char *replace, const char *match, char *out, int *count)
{
    const lexeme *from[64], *to[64];
    int nf, nt, a, b, i, k;
    size_t len = 0, cap = 4096;
    *count = 0;
    if (!wfid || !find || !replace || !match) return 6;
    nf = lexemes_with(wfid, find, from, 64);
    nt = lexemes_with(wfid, replace, to, 64);
    for (a = 0; a < nf; a++)
        for (b = 0; b < nt; b++) {
            /* One paradigm: the same part of speech and slots, or a word of one form (an
             * unchanging or a taught word), which stands in every slot. */
            if (from[a]->pos != to[b]->pos ||
                (from[a]->nforms != to[b]->nforms && to[b]->nforms != 1 && from[a]->nforms != 1)) continue;
            for (i = 0; i < from[a]->nforms; i++) {
                int slot = to[b]->nforms == 1 ? 0 : i;
                const char *form = strcmp(to[b]->forms[slot], "-") != 0 ? to[b]->forms[slot] : "[N/A]";
                size_t l = strlen(form), pos = 0;
                int dup = 0;
                if (!same_word(from[a]->forms[i], match)) continue;
                for (k = 0; k < *count; k++) { dup |= strcmp(out + pos, form) == 0; pos += strlen(out + pos) + 1; }
                if (dup || len + l + 1 > cap) continue;
                memcpy(out + len, form, l + 1);
                len += l + 1;
                (*count)++;
            }
        }
    return 0;
}

uint32_t WFCorrespond(void *wfid, const char *in, const char *rep, const char *match, char *out, int *n) { return correspond(wfid, in, rep, match, out, n); }
uint32_t WFCorrespondEng(void *wfid, const char *in, const char *rep, const char *match, char *out, int *n) { return correspond(wfid, in, rep, match, out, n); }
uint32_t WFCorrespondUkr(void *wfid, const char *in, const char *rep, const char *match, char *out, int *n) { return correspond(wfid, in, rep, match, out, n); }
