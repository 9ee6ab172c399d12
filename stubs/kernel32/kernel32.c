/* Stand-in for Windows' Kernel32.dll on Linux (not Windows code): LoadLibraryW, GetProcAddress and
   FreeLibrary over dlopen/dlsym/dlclose, for JaldeBex.Marshal's DllLoader. Built with gcc as
   libKernel32.so; JaldeBex.Marshal.dll.config maps DllImport("Kernel32.dll") to it. A name `x.dll`
   is opened as `libx.so` in the same folder, the way Mono resolves DllImport names. A bare name not
   found on the loader's path is looked for, as LoadLibrary does, in the application's folder (here
   the folder of libKernel32.so, which is copied beside JaldeBex.Marshal.dll) and the current folder. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Mono marshals the LPWStr name as UTF-16: it is converted here to UTF-8. */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, i, o = 0;
    char *r;
    while (s[n]) n++;
    r = malloc(n * 3 + 1);
    if (!r) return NULL;
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = (char)(0xC0 | (c >> 6)); r[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { r[o++] = (char)(0xE0 | (c >> 12)); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
        else { r[o++] = (char)(0xF0 | (c >> 18)); r[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); r[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); r[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    r[o] = 0;
    return r;
}

/* Opens the library in the folder that holds this stand-in. */
static void *open_in_stub_folder(const char *name)
{
    Dl_info info;
    const char *slash;
    char *full;
    void *handle;
    if (!dladdr((void *)open_in_stub_folder, &info) || !info.dli_fname) return NULL;
    slash = strrchr(info.dli_fname, '/');
    if (!slash) return NULL;
    full = malloc((size_t)(slash - info.dli_fname) + strlen(name) + 2);
    if (!full) return NULL;
    memcpy(full, info.dli_fname, (size_t)(slash - info.dli_fname) + 1);
    strcpy(full + (slash - info.dli_fname) + 1, name);
    handle = dlopen(full, RTLD_NOW);
    free(full);
    return handle;
}

void *LoadLibraryW(const uint16_t *name)
{
    char *path, *mapped, *slash, *base;
    size_t len;
    void *handle;
    if (!name) return NULL;
    path = utf16_to_utf8(name);
    if (!path) return NULL;
    for (slash = path; *slash; slash++) if (*slash == '\\') *slash = '/';
    len = strlen(path);
    mapped = malloc(len + 8);
    if (!mapped) { free(path); return NULL; }
    if (len > 4 && strcasecmp(path + len - 4, ".dll") == 0) {
        /* dir/x.dll -> dir/libx.so */
        slash = strrchr(path, '/');
        base = slash ? slash + 1 : path;
        memcpy(mapped, path, (size_t)(base - path));
        strcpy(mapped + (base - path), "lib");
        strncat(mapped, base, strlen(base) - 4);
        strcat(mapped, ".so");
    } else {
        strcpy(mapped, path);
    }
    handle = dlopen(mapped, RTLD_NOW);
    if (!handle && !strchr(mapped, '/'))
        handle = open_in_stub_folder(mapped);
    if (!handle && !strchr(mapped, '/')) {
        char *local = malloc(strlen(mapped) + 3);
        if (local) {
            strcpy(local, "./");
            strcat(local, mapped);
            handle = dlopen(local, RTLD_NOW);
            free(local);
        }
    }
    free(mapped);
    free(path);
    return handle;
}

void *GetProcAddress(void *module, const char *name)
{
    if (!module || !name) return NULL;
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return module ? dlclose(module) == 0 : 0;
}
