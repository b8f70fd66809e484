/* Stand-in for advapi32.dll RegOpenKeyExA (Mono binds CharSet.Auto to the A form) over the registry
   that Mono keeps on this machine: a key of HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER is a folder,
   lower-cased, under $MONO_REGISTRY_PATH (default /etc/mono/registry)/LocalMachine or
   ~/.mono/registry/CurrentUser. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6

long RegOpenKeyExA(uintptr_t root, const char *sub, unsigned opts, unsigned sam, uintptr_t *out)
{
    char path[2048];
    const char *m = getenv("MONO_REGISTRY_PATH"), *home = getenv("HOME");
    struct stat st;
    (void)opts; (void)sam;
    *out = 0;
    if (root == 0x80000002) snprintf(path, sizeof path, "%s/LocalMachine/", m ? m : "/etc/mono/registry");
    else if (root == 0x80000001) snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/", home ? home : "");
    else return ERROR_INVALID_HANDLE;
    size_t n = strlen(path);
    for (; sub && *sub && n < sizeof path - 1; sub++) path[n++] = *sub == '\\' ? '/' : tolower((unsigned char)*sub);
    path[n] = 0;
    if (stat(path, &st) || !S_ISDIR(st.st_mode)) return ERROR_FILE_NOT_FOUND;
    *out = (uintptr_t)strdup(path);
    return 0;
}
