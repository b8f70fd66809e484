/* Stand-in for advapi32.dll RegOpenKeyEx over the registry that Mono keeps on this machine: a key
   of HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER is a folder, lower-cased, under $MONO_REGISTRY_PATH
   (default /etc/mono/registry)/LocalMachine or ~/.mono/registry/CurrentUser. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6

static long open_key(uintptr_t root, const char *sub, uintptr_t *out)
{
    char path[2048];
    const char *m = getenv("MONO_REGISTRY_PATH"), *home = getenv("HOME");
    struct stat st;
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

long RegOpenKeyExA(uintptr_t key, const char *sub, unsigned opts, unsigned sam, uintptr_t *out)
{
    (void)opts; (void)sam;
    return open_key(key, sub, out);
}

long RegOpenKeyExW(uintptr_t key, const uint16_t *sub, unsigned opts, unsigned sam, uintptr_t *out)
{
    char s[1024];
    size_t i = 0;
    for (; sub && sub[i] && i < sizeof s - 1; i++) s[i] = sub[i] < 0x80 ? (char)sub[i] : '?';
    s[i] = 0;
    (void)opts; (void)sam;
    return open_key(key, s, out);
}
