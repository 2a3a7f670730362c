/*
 * Stand-in for kernel32 on Linux only: LoadLibraryEx and GetProcAddress over dlopen and dlsym, so
 * the unchanged [DllImport("kernel32.dll")] and [DllImport("kernel32")] of InteractionDraviLor
 * resolve. Built by tests/run.sh as kernel32.dll and libkernel32.so beside the tests.
 */
#include <dlfcn.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void *LoadLibraryEx(const char *name, void *file, unsigned int flags)
{
    return dlopen(name, RTLD_NOW);
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}
