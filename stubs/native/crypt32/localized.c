/* Stand-in for crypt32.dll CryptFindLocalizedName: there are no localized store names here, so
   no name is found and the caller keeps the name it passed. */
#include <stddef.h>

const void *CryptFindLocalizedName(const void *name)
{
    (void)name;
    return NULL;
}
