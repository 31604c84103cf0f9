/*
 * Stand-in for the two kernel32.dll functions that src/WinSCardAPI.cs calls to find the
 * g_rgSCard*Pci data symbols: LoadLibrary opens lib<name>.so beside this library, so for
 * "winscard.dll" the winscard.dll stand-in, and GetProcAddress looks a symbol up in it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *lpFileName)
{
    Dl_info self;
    char path[4096];
    if (!dladdr((void *)LoadLibrary, &self))
    {
        return NULL;
    }
    const char *slash = strrchr(self.dli_fname, '/');
    int dir = slash ? (int)(slash - self.dli_fname + 1) : 0;
    snprintf(path, sizeof path, "%.*slib%s.so", dir, self.dli_fname, lpFileName);
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *hModule, const char *lpProcName)
{
    return dlsym(hModule, lpProcName);
}
