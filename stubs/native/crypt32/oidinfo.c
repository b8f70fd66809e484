/* Stand-in for crypt32.dll CryptFindOIDInfo and CryptEnumOIDInfo: the object identifier table of
   the GOST algorithms (hash, public key, signature groups) that the stand-in provider of
   stubs/native/advapi32 serves, with their ALG_IDs. */
#include <stdint.h>
#include <string.h>

typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef int BOOL;

typedef struct {
    DWORD cbSize;
    const char *pszOID;
    const WCHAR *pwszName;
    DWORD dwGroupId;
    DWORD Algid;
    struct { DWORD cbData; const void *pbData; } ExtraInfo;
    const WCHAR *pwszCNGAlgid, *pwszCNGExtraAlgid;
} CRYPT_OID_INFO;

static const DWORD k94 = 0x2E1E, k01 = 0x2E23, k256 = 0x2E49, k512 = 0x2E3D;
#define E(oid, name, group, algid) {sizeof(CRYPT_OID_INFO), oid, name, group, algid, {0, NULL}, NULL, NULL}
#define S(oid, name, algid, pub) {sizeof(CRYPT_OID_INFO), oid, name, 4, algid, {4, pub}, NULL, NULL}
static const CRYPT_OID_INFO table[] = {
    E("1.2.643.2.2.9", u"GOST R 34.11-94", 1, 0x801E),
    E("1.2.643.7.1.1.2.2", u"GOST R 34.11-2012 256", 1, 0x8021),
    E("1.2.643.7.1.1.2.3", u"GOST R 34.11-2012 512", 1, 0x8022),
    E("1.2.643.2.2.19", u"GOST R 34.10-2001", 3, 0x2E23),
    E("1.2.643.2.2.20", u"GOST R 34.10-94", 3, 0x2E1E),
    E("1.2.643.7.1.1.1.1", u"GOST R 34.10-2012 256", 3, 0x2E49),
    E("1.2.643.7.1.1.1.2", u"GOST R 34.10-2012 512", 3, 0x2E3D),
    S("1.2.643.2.2.3", u"GOST R 34.11/34.10-2001", 0x801E, &k01),
    S("1.2.643.2.2.4", u"GOST R 34.11/34.10-94", 0x801E, &k94),
    S("1.2.643.7.1.1.3.2", u"GOST R 34.11-2012/34.10-2012 256", 0x8021, &k256),
    S("1.2.643.7.1.1.3.3", u"GOST R 34.11-2012/34.10-2012 512", 0x8022, &k512),
};
#define N (sizeof table / sizeof table[0])

static int wieq(const WCHAR *a, const WCHAR *b)
{
    for (; *a && *b; a++, b++)
        if ((*a | (*a < 128 ? 0x20 : 0)) != (*b | (*b < 128 ? 0x20 : 0))) return 0;
    return *a == *b;
}

static int match(const CRYPT_OID_INFO *e, DWORD type, const void *key)
{
    const DWORD *k = key;
    switch (type & 0xFFFF) {
    case 1: return !strcmp(e->pszOID, key);                                  /* CRYPT_OID_INFO_OID_KEY */
    case 2: return wieq(e->pwszName, key);                                   /* CRYPT_OID_INFO_NAME_KEY */
    case 3: return e->Algid == k[0];                                         /* CRYPT_OID_INFO_ALGID_KEY */
    case 4: return e->Algid == k[0] && e->ExtraInfo.cbData && *(const DWORD *)e->ExtraInfo.pbData == k[1]; /* SIGN_KEY */
    }
    return 0;
}

const CRYPT_OID_INFO *CryptFindOIDInfo(DWORD type, const void *key, DWORD group)
{
    group &= 0xFFFF;
    for (size_t i = 0; key && i < N; i++)
        if ((!group || table[i].dwGroupId == group) && match(&table[i], type, key)) return &table[i];
    return NULL;
}

BOOL CryptEnumOIDInfo(DWORD group, DWORD flags, void *arg, BOOL (*cb)(const CRYPT_OID_INFO *, void *))
{
    (void)flags;
    for (size_t i = 0; i < N; i++)
        if ((!group || table[i].dwGroupId == group) && !cb(&table[i], arg)) return 0;
    return 1;
}
