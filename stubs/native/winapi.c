/*
 * Stand-in for the parts of the Windows system libraries (kernel32, user32, rstrtmgr, wintrust) that the
 * suite's .NET code calls through P/Invoke, for running it under Mono on Linux.
 * Strings arrive as UTF-16 (CharSet.Unicode), paths with backslashes.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <signal.h>
#include <spawn.h>
#include <sys/wait.h>
#include <stdint.h>
#include <strings.h>
#include <unistd.h>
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

/* user32 windows and keys, answered from the X display (libX11, loaded when first needed).
 * A window handle is the X window's id. */
typedef unsigned long XID;
static struct {
    void *display;
    XID (*DefaultRootWindow)(void *);
    int (*QueryTree)(void *, XID, XID *, XID *, XID **, unsigned int *);
    int (*FetchName)(void *, XID, char **);
    int (*Free)(void *);
    int (*GetInputFocus)(void *, XID *, int *);
    int (*QueryKeymap)(void *, char[32]);
    unsigned char (*KeysymToKeycode)(void *, XID);
} x;

static int x_open(void)
{
    void *lib;
    void *(*open_display)(const char *);
    if (x.display) return 1;
    if (!(lib = dlopen("libX11.so.6", RTLD_LAZY))) return 0;
    open_display = (void *(*)(const char *))dlsym(lib, "XOpenDisplay");
    x.DefaultRootWindow = (XID (*)(void *))dlsym(lib, "XDefaultRootWindow");
    x.QueryTree = (int (*)(void *, XID, XID *, XID *, XID **, unsigned int *))dlsym(lib, "XQueryTree");
    x.FetchName = (int (*)(void *, XID, char **))dlsym(lib, "XFetchName");
    x.Free = (int (*)(void *))dlsym(lib, "XFree");
    x.GetInputFocus = (int (*)(void *, XID *, int *))dlsym(lib, "XGetInputFocus");
    x.QueryKeymap = (int (*)(void *, char[32]))dlsym(lib, "XQueryKeymap");
    x.KeysymToKeycode = (unsigned char (*)(void *, XID))dlsym(lib, "XKeysymToKeycode");
    x.display = open_display ? open_display(NULL) : NULL;
    return x.display != NULL;
}

static XID find_named(XID w, const char *name)
{
    XID root, parent, *children = NULL, found = 0;
    unsigned int n = 0, i;
    char *title = NULL;
    if (x.FetchName(x.display, w, &title) && title) {
        if (strcmp(title, name) == 0) found = w;
        x.Free(title);
    }
    if (!found && x.QueryTree(x.display, w, &root, &parent, &children, &n)) {
        for (i = 0; i < n && !found; i++) found = find_named(children[i], name);
        if (children) x.Free(children);
    }
    return found;
}

/* The top window whose title is windowName (a class name is not looked at). */
int32_t FindWindowW(const WCHAR *className, const WCHAR *windowName)
{
    char *name = path_from_wide(windowName);
    XID w = 0;
    if (name && x_open()) w = find_named(x.DefaultRootWindow(x.display), name);
    free(name);
    return (int32_t)w;
}

static XID focus(void)
{
    XID w = 0;
    int revert;
    if (x_open()) x.GetInputFocus(x.display, &w, &revert);
    return w > 1 ? w : 0;   /* None and PointerRoot are no window */
}

int32_t GetFocus(void) { return (int32_t)focus(); }

void *GetForegroundWindow(void) { return (void *)focus(); }

/* The high bit is set while the key is down. Only the keys that have an X keysym of the same
 * meaning are known: Escape, Enter, Tab, Space, Backspace. */
int16_t GetAsyncKeyState(int32_t vKey)
{
    XID sym;
    char keys[32];
    unsigned char code;
    switch (vKey) {
    case 0x1B: sym = 0xFF1B; break;   /* VK_ESCAPE */
    case 0x0D: sym = 0xFF0D; break;   /* VK_RETURN */
    case 0x09: sym = 0xFF09; break;   /* VK_TAB */
    case 0x20: sym = 0x0020; break;   /* VK_SPACE */
    case 0x08: sym = 0xFF08; break;   /* VK_BACK */
    default: return 0;
    }
    if (!x_open() || !(code = x.KeysymToKeycode(x.display, sym))) return 0;
    x.QueryKeymap(x.display, keys);
    return (keys[code / 8] >> (code % 8)) & 1 ? (int16_t)0x8000 : 0;
}

/* ---- Restart Manager (rstrtmgr.dll): the processes of this machine that hold a file open ---- */

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define RM_MAX_SESSIONS 16
#define RM_MAX_PROCS 64

typedef struct {
    int32_t dwProcessId;
    uint32_t dwLowDateTime, dwHighDateTime;
} RM_UNIQUE_PROCESS;

typedef struct {
    RM_UNIQUE_PROCESS Process;
    WCHAR strAppName[256];
    WCHAR strServiceShortName[64];
    uint32_t ApplicationType, AppStatus, TSSessionId;
    int32_t bRestartable;
} RM_PROCESS_INFO;

typedef struct {
    int pid;
    char name[256];
    char *cwd;
    char *cmdline;      /* arguments, each ended by a zero */
    size_t cmdlen;
} rm_proc;

typedef struct {
    int used;
    char **files;
    int nfiles;
    rm_proc procs[RM_MAX_PROCS];
    int nprocs;
    rm_proc stopped[RM_MAX_PROCS];
    int nstopped;
} rm_session;

static rm_session sessions[RM_MAX_SESSIONS];

static rm_session *session(uint32_t h)
{
    return (h < RM_MAX_SESSIONS && sessions[h].used) ? &sessions[h] : NULL;
}

static void free_procs(rm_proc *p, int n)
{
    int i;
    for (i = 0; i < n; i++) { free(p[i].cwd); free(p[i].cmdline); }
}

int32_t RmStartSession(uint32_t *pSessionHandle, int32_t dwSessionFlags, void *strSessionKey)
{
    uint32_t i;
    for (i = 0; i < RM_MAX_SESSIONS; i++)
        if (!sessions[i].used) {
            memset(&sessions[i], 0, sizeof sessions[i]);
            sessions[i].used = 1;
            *pSessionHandle = i;
            return ERROR_SUCCESS;
        }
    return 0x121; /* ERROR_MAX_SESSIONS_REACHED */
}

int32_t RmEndSession(uint32_t h)
{
    rm_session *s = session(h);
    int i;
    if (!s) return ERROR_INVALID_HANDLE;
    for (i = 0; i < s->nfiles; i++) free(s->files[i]);
    free(s->files);
    free_procs(s->procs, s->nprocs);
    free_procs(s->stopped, s->nstopped);
    s->used = 0;
    return ERROR_SUCCESS;
}

int32_t RmRegisterResources(uint32_t h, uint32_t nFiles, const WCHAR **rgsFilenames,
                            uint32_t nApplications, void *rgApplications, uint32_t nServices, void *rgsServiceNames)
{
    rm_session *s = session(h);
    uint32_t i;
    if (!s) return ERROR_INVALID_HANDLE;
    s->files = realloc(s->files, sizeof(char *) * (s->nfiles + nFiles));
    for (i = 0; i < nFiles; i++)
        if (rgsFilenames[i]) s->files[s->nfiles++] = path_from_wide(rgsFilenames[i]);
    return ERROR_SUCCESS;
}

static int registered(rm_session *s, const char *path)
{
    int i;
    char real[4096];
    for (i = 0; i < s->nfiles; i++) {
        const char *f = realpath(s->files[i], real) ? real : s->files[i];
        /* Windows paths ignore case. */
        if (strcasecmp(f, path) == 0) return 1;
    }
    return 0;
}

static char *read_all(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    char *buf = NULL;
    size_t n = 0, cap = 0, r;
    if (!f) return NULL;
    do {
        if (n + 4096 > cap) buf = realloc(buf, cap = cap * 2 + 4096);
        r = fread(buf + n, 1, 4096, f);
        n += r;
    } while (r > 0);
    fclose(f);
    buf[n] = 0;
    if (len) *len = n;
    return buf;
}

/* Whether process pid has a registered file open (a descriptor) or mapped (a loaded image). */
static int holds(rm_session *s, int pid)
{
    char dir[64], link[4096], path[4200];
    DIR *d;
    struct dirent *e;
    int found = 0;
    char *maps, *line;
    snprintf(dir, sizeof dir, "/proc/%d/fd", pid);
    if ((d = opendir(dir))) {
        while (!found && (e = readdir(d))) {
            ssize_t n;
            snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
            n = readlink(path, link, sizeof link - 1);
            if (n > 0) { link[n] = 0; found = registered(s, link); }
        }
        closedir(d);
    }
    snprintf(path, sizeof path, "/proc/%d/maps", pid);
    if (!found && (maps = read_all(path, NULL))) {
        for (line = strtok(maps, "\n"); line && !found; line = strtok(NULL, "\n")) {
            char *p = strchr(line, '/');
            if (p) found = registered(s, p);
        }
        free(maps);
    }
    return found;
}

static void scan(rm_session *s)
{
    DIR *d = opendir("/proc");
    struct dirent *e;
    free_procs(s->procs, s->nprocs);
    s->nprocs = 0;
    if (!d) return;
    while ((e = readdir(d)) && s->nprocs < RM_MAX_PROCS) {
        int pid = atoi(e->d_name);
        char path[64], *comm;
        rm_proc *p;
        if (pid <= 0 || pid == getpid() || !holds(s, pid)) continue;
        p = &s->procs[s->nprocs++];
        memset(p, 0, sizeof *p);
        p->pid = pid;
        snprintf(path, sizeof path, "/proc/%d/comm", pid);
        if ((comm = read_all(path, NULL))) {
            comm[strcspn(comm, "\n")] = 0;
            snprintf(p->name, sizeof p->name, "%s", comm);
            free(comm);
        }
        snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
        p->cmdline = read_all(path, &p->cmdlen);
        snprintf(path, sizeof path, "/proc/%d/cwd", pid);
        p->cwd = realpath(path, NULL);
    }
    closedir(d);
}

int32_t RmGetList(uint32_t h, uint32_t *pnProcInfoNeeded, uint32_t *pnProcInfo,
                  RM_PROCESS_INFO *rgAffectedApps, uint32_t *lpdwRebootReasons)
{
    rm_session *s = session(h);
    int i;
    if (!s) return ERROR_INVALID_HANDLE;
    scan(s);
    *pnProcInfoNeeded = s->nprocs;
    *lpdwRebootReasons = 0;
    if (*pnProcInfo < (uint32_t)s->nprocs || (s->nprocs > 0 && !rgAffectedApps)) {
        *pnProcInfo = 0;
        return ERROR_MORE_DATA;
    }
    for (i = 0; i < s->nprocs; i++) {
        RM_PROCESS_INFO *r = &rgAffectedApps[i];
        size_t k;
        memset(r, 0, sizeof *r);
        r->Process.dwProcessId = s->procs[i].pid;
        for (k = 0; s->procs[i].name[k] && k < 255; k++) r->strAppName[k] = (unsigned char)s->procs[i].name[k];
        r->ApplicationType = 1; /* RmMainWindow */
        r->bRestartable = s->procs[i].cmdline != NULL;
    }
    *pnProcInfo = s->nprocs;
    return ERROR_SUCCESS;
}

typedef void (*RM_WRITE_STATUS_CALLBACK)(uint32_t);

int32_t RmShutdown(uint32_t h, uint32_t lActionFlags, RM_WRITE_STATUS_CALLBACK fnStatus)
{
    rm_session *s = session(h);
    int i, t;
    if (!s) return ERROR_INVALID_HANDLE;
    scan(s);
    for (i = 0; i < s->nprocs; i++) kill(s->procs[i].pid, SIGTERM);
    for (t = 0; t < 50; t++) {
        int alive = 0;
        for (i = 0; i < s->nprocs; i++) alive |= kill(s->procs[i].pid, 0) == 0 && holds(s, s->procs[i].pid);
        if (!alive) break;
        usleep(100000);
    }
    for (i = 0; i < s->nprocs; i++)
        if (kill(s->procs[i].pid, 0) == 0 && (lActionFlags & 1)) kill(s->procs[i].pid, SIGKILL);
    /* The stopped processes are kept for RmRestart. */
    free_procs(s->stopped, s->nstopped);
    memcpy(s->stopped, s->procs, sizeof(rm_proc) * s->nprocs);
    s->nstopped = s->nprocs;
    s->nprocs = 0;
    if (fnStatus) fnStatus(100);
    return ERROR_SUCCESS;
}

int32_t RmRestart(uint32_t h, int32_t dwRestartFlags, RM_WRITE_STATUS_CALLBACK fnStatus)
{
    rm_session *s = session(h);
    int i;
    if (!s) return ERROR_INVALID_HANDLE;
    for (i = 0; i < s->nstopped; i++) {
        rm_proc *p = &s->stopped[i];
        char *argv[256];
        size_t off = 0;
        int argc = 0;
        if (!p->cmdline || !p->cmdlen) continue;
        while (off < p->cmdlen && argc < 255) { argv[argc++] = p->cmdline + off; off += strlen(p->cmdline + off) + 1; }
        argv[argc] = NULL;
        if (fork() == 0) {
            /* Detached, in the directory the process ran in. */
            setsid();
            if (p->cwd && chdir(p->cwd) != 0) _exit(127);
            execvp(argv[0], argv);
            _exit(127);
        }
    }
    free_procs(s->stopped, s->nstopped);
    s->nstopped = 0;
    if (fnStatus) fnStatus(100);
    return ERROR_SUCCESS;
}

/* wintrust WinVerifyTrust, for a file (WTD_CHOICE_FILE): handed on to Mono's chktrust, which checks
 * the Authenticode hash of the file, its signature and the chain to a root trusted in Mono's store. */
typedef struct {
    uint32_t cbStruct;
    const WCHAR *pcwszFilePath;
    void *hFile, *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData, *pSIPClientData;
    uint32_t dwUIChoice, fdwRevocationChecks, dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

extern char **environ;

int32_t WinVerifyTrust(void *hwnd, void *pgActionID, WINTRUST_DATA *pWVTData)
{
    char *path = (pWVTData && pWVTData->dwUnionChoice == 1 && pWVTData->pFile) ? path_from_wide(pWVTData->pFile->pcwszFilePath) : NULL;
    char *argv[] = { "chktrust", "-q", path, NULL };
    posix_spawn_file_actions_t fa;
    pid_t pid;
    int status = -1;
    if (!path) return (int32_t)0x80070057; /* E_INVALIDARG */
    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_addopen(&fa, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_addopen(&fa, 2, "/dev/null", O_WRONLY, 0);
    if (posix_spawnp(&pid, "chktrust", &fa, NULL, argv, environ) != 0 || waitpid(pid, &status, 0) != pid) status = -1;
    posix_spawn_file_actions_destroy(&fa);
    free(path);
    return (WIFEXITED(status) && WEXITSTATUS(status) == 0) ? 0 : (int32_t)0x800B0004; /* TRUST_E_SUBJECT_NOT_TRUSTED */
}
