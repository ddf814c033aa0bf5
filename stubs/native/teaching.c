/*
 * Stand-in for the suite's teaching library Inte32ML.dll, for running the Word add-in here. Its
 * teaching dialog is not rebuilt: the word is learned at once, as a lexeme of its own (a noun with
 * its one form, in the format of morphology.c) added to the user dictionary.
 */
#include <stdint.h>
#include "ansi_path.h"

typedef struct {
    char *mdt, *udr;
} te_instance;

uint32_t TEInit(void **pTeId)
{
    *pTeId = calloc(1, sizeof(te_instance));
    return *pTeId ? 0 : 8;
}

uint32_t TETerminate(void *TeId)
{
    te_instance *te = TeId;
    if (!te) return 6;
    free(te->mdt);
    free(te->udr);
    free(te);
    return 0;
}

static uint32_t open_file(char **slot, const char *path)
{
    FILE *f = path ? open_ansi(path, "rb", NULL) : NULL;
    if (!f) return 2;
    fclose(f);
    free(*slot);
    *slot = strdup(path);
    return 0;
}

uint32_t TEOpenMdt(void *TeId, const char *path) { return TeId ? open_file(&((te_instance *)TeId)->mdt, path) : 6; }
uint32_t TEOpenUdr(void *TeId, const char *path) { return TeId ? open_file(&((te_instance *)TeId)->udr, path) : 6; }
uint32_t TECloseMdt(void *TeId) { if (TeId) { free(((te_instance *)TeId)->mdt); ((te_instance *)TeId)->mdt = NULL; } return TeId ? 0 : 6; }
uint32_t TECloseUdr(void *TeId) { if (TeId) { free(((te_instance *)TeId)->udr); ((te_instance *)TeId)->udr = NULL; } return TeId ? 0 : 6; }

uint32_t TETeachDialog(void *TeId, const char *word, uint16_t wUILang, uint16_t wLang, uint32_t *pLearned)
{
    te_instance *te = TeId;
    FILE *f;
    *pLearned = 0;
    if (!te || !te->udr || !word || !*word) return 6;
    if (!(f = open_ansi(te->udr, "ab", NULL))) return 5; /* ERROR_ACCESS_DENIED */
    fprintf(f, "0 %s\r\n", word);
    fclose(f);
    *pLearned = 1;
    return 0;
}
