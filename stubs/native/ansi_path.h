/*
 * Part of the stand-ins for the suite's native libraries (morphology.c, teaching.c): opening a
 * file whose path comes in the caller's ANSI code page (1251 or 1252) and, as on Windows, in any
 * letter case.
 */
#include <dirent.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The path with every component looked up ignoring case; NULL when a component is missing. */
static char *resolve_ci(const char *path)
{
    char *out = malloc(strlen(path) + 2), *copy = strdup(path), *part, *save = NULL;
    size_t len = 0;
    out[0] = 0;
    if (path[0] == '/') { strcpy(out, "/"); len = 1; }
    for (part = strtok_r(copy, "/\\", &save); part; part = strtok_r(NULL, "/\\", &save)) {
        DIR *d = opendir(len ? out : ".");
        struct dirent *e;
        const char *found = NULL;
        if (d) {
            while ((e = readdir(d)))
                if (strcasecmp(e->d_name, part) == 0) { found = e->d_name; break; }
        }
        if (!found) { if (d) closedir(d); free(out); free(copy); return NULL; }
        if (len && out[len - 1] != '/') out[len++] = '/';
        out = realloc(out, len + strlen(found) + 2);
        strcpy(out + len, found);
        len += strlen(found);
        closedir(d);
    }
    free(copy);
    return out;
}

static char *to_utf8(const char *s, const char *codepage)
{
    iconv_t cd = iconv_open("UTF-8", codepage);
    size_t inleft = strlen(s), outleft = inleft * 3 + 1;
    char *out = malloc(outleft), *in = (char *)s, *o = out;
    if (cd == (iconv_t)-1) { free(out); return strdup(s); }
    if (iconv(cd, &in, &inleft, &o, &outleft) == (size_t)-1) { iconv_close(cd); free(out); return strdup(s); }
    *o = 0;
    iconv_close(cd);
    return out;
}

/* Opens the file: the bytes as they are, then read as code page 1251 and 1252, each exactly and then ignoring case. */
static FILE *open_ansi(const char *path, const char *mode, char **opened)
{
    const char *pages[] = { NULL, "CP1251", "CP1252" };
    int i;
    for (i = 0; i < 3; i++) {
        char *p = pages[i] ? to_utf8(path, pages[i]) : strdup(path), *ci;
        FILE *f = fopen(p, mode);
        if (!f && (ci = resolve_ci(p))) { free(p); p = ci; f = fopen(p, mode); }
        if (f) { if (opened) *opened = p; else free(p); return f; }
        free(p);
    }
    return NULL;
}
