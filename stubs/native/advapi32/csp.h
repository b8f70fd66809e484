/* Stand-in for a GOST cryptographic service provider behind the CryptoAPI of advapi32.dll:
   shared types of csp.c and hashkey.c. The cryptography is OpenSSL's with the GOST engine. */
#include <stdint.h>
#include <stddef.h>
#include <errno.h>
#include <openssl/evp.h>

typedef uint32_t DWORD;
typedef int BOOL;
typedef uint8_t BYTE;
typedef uint16_t WCHAR;

#define NTE_BAD_UID 0x80090001
#define NTE_BAD_HASH 0x80090002
#define NTE_BAD_KEY 0x80090003
#define NTE_BAD_DATA 0x80090005
#define NTE_BAD_SIGNATURE 0x80090006
#define NTE_BAD_ALGID 0x80090008
#define NTE_BAD_FLAGS 0x80090009
#define NTE_BAD_TYPE 0x8009000A
#define NTE_BAD_HASH_STATE 0x8009000C
#define NTE_NO_KEY 0x8009000D
#define NTE_EXISTS 0x8009000F
#define NTE_PERM 0x80090010
#define NTE_BAD_PROV_TYPE 0x80090014
#define NTE_BAD_KEYSET 0x80090016
#define NTE_KEYSET_NOT_DEF 0x80090019
#define NTE_FAIL 0x80090020
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define SCARD_E_NO_SUCH_CERTIFICATE 0x8010002C

#define CRYPT_FIRST 1
#define AT_KEYEXCHANGE 1
#define AT_SIGNATURE 2
#define ALG_CLASS(a) ((a) >> 13)

/* Win32 error codes reach Mono's Marshal.GetLastWin32Error through errno. */
#define FAIL(code) do { errno = (int)(code); return 0; } while (0)

typedef struct { DWORD algid, bits; const char *name; int nid; } alg;
typedef struct { DWORD type; const char *name, *tname; const alg *algs; } ptype;

typedef struct prov {
    DWORD magic, flags;
    int refs;
    const ptype *t;
    char *container;   /* NULL for a context without a container */
    char path[1024];   /* the container's file */
    char **names; int nnames, ienum, ialg, iext;
} prov;

typedef struct { DWORD magic, algid, spec; EVP_PKEY *pk; prov *p; } key;

BOOL CryptContextAddRef(uintptr_t h, DWORD *reserved, DWORD flags);
BOOL CryptReleaseContext(uintptr_t h, DWORD flags);
#pragma GCC visibility push(hidden)
prov *prov_get(uintptr_t h);
const alg *prov_alg(prov *p, DWORD algid);
const alg *alg_any(DWORD algid);
int cont_get(prov *p, const char *tag, int nth, BYTE **data, size_t *len);
int cont_put(prov *p, const char *tag, const BYTE *data, size_t len, int replace);
BOOL copy_out(const void *src, DWORD n, BYTE *dst, DWORD *pcb);
BOOL free_keep_error(BOOL r, void *a, void *b);
void engine_init(void);
#pragma GCC visibility pop
