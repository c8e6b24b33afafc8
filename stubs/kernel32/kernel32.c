/* Stand-in for kernel32.dll's LoadLibrary, GetProcAddress and FreeLibrary, the three calls
 * ZALVOTRA's NativeMethods makes to load the terminal driver (flxdrv.dll) and look up its
 * exports. Mono on Linux has no kernel32; this library does the same with dlopen, dlsym and
 * dlclose. Built by stubs/build.sh as libkernel32.so. Mono answers kernel32 from its own
 * internals unless the program's .config maps it:
 * <dllmap dll="kernel32.dll" target="libkernel32.so" os="!windows"/> (the .so beside the .exe). */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *path)
{
    char local[4096];
    void *h;
    if (path == NULL)
        return NULL;
    h = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    /* A name without a folder is a file in the current folder, as LoadLibrary finds it there. */
    if (h == NULL && strchr(path, '/') == NULL) {
        snprintf(local, sizeof local, "./%s", path);
        h = dlopen(local, RTLD_NOW | RTLD_LOCAL);
    }
    if (h == NULL)
        fprintf(stderr, "LoadLibrary(%s): %s\n", path, dlerror());
    return h;
}

void *LoadLibraryA(const char *path)
{
    return LoadLibrary(path);
}

void *GetProcAddress(void *module, const char *name)
{
    return module != NULL && name != NULL ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
