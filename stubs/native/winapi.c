/*
 * Stand-in for the parts of the Windows system libraries (kernel32, user32) that the suite's
 * .NET code calls through P/Invoke, for running it under Mono on Linux.
 * Strings arrive as UTF-16 (CharSet.Unicode), paths with backslashes.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

/* UTF-16 path -> UTF-8, backslashes turned into slashes. */
static char *path_from_wide(const WCHAR *w)
{
    size_t n = 0, i, o = 0;
    char *s;
    if (!w) return NULL;
    while (w[n]) n++;
    s = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        }
        if (c == '\\') c = '/';
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

#if defined(__aarch64__)
#define THIS_MACHINE 0xAA64
#else
#define THIS_MACHINE 0x8664
#endif

/* A module handle is the loaded image's path; it exists only for a PE image built for this
 * process's machine, as Windows loads only those into a 64-bit process. */
void *LoadLibraryW(const WCHAR *lpFileName)
{
    char *path = path_from_wide(lpFileName);
    unsigned char hdr[0x40], pe[6];
    FILE *f;
    int ok = 0;
    if (!path) return NULL;
    f = fopen(path, "rb");
    if (f) {
        if (fread(hdr, 1, sizeof hdr, f) == sizeof hdr && hdr[0] == 'M' && hdr[1] == 'Z') {
            long lfanew = hdr[0x3C] | (hdr[0x3D] << 8) | (hdr[0x3E] << 16) | ((long)hdr[0x3F] << 24);
            if (fseek(f, lfanew, SEEK_SET) == 0 && fread(pe, 1, sizeof pe, f) == sizeof pe &&
                memcmp(pe, "PE\0\0", 4) == 0 && (pe[4] | (pe[5] << 8)) == THIS_MACHINE)
                ok = 1;
        }
        fclose(f);
    }
    if (ok) return path;
    free(path);
    return NULL;
}

void *FreeLibrary(void *hModule)
{
    if (!hModule) return NULL;
    free(hModule);
    return (void *)1;
}

/* user32: no window messages here; the shield icon message is accepted and ignored. */
uint32_t SendMessage(void *hWnd, uint32_t msg, uint32_t wParam, uint32_t lParam)
{
    return 0;
}
