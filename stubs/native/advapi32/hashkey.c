/* Stand-in for the hash, key and signature calls of advapi32.dll over the GOST provider of csp.c:
   CryptCreateHash, CryptHashData, CryptGetHashParam, CryptSetHashParam, CryptDuplicateHash,
   CryptDestroyHash, CryptGenKey, CryptGetUserKey, CryptExportKey / CryptImportKey (public-key
   blobs: BLOBHEADER and the DER SubjectPublicKeyInfo), CryptGetKeyParam / CryptSetKeyParam,
   CryptDestroyKey, CryptSignHashW, CryptVerifySignatureW. GOST R 34.11-94/2012 hashes and
   GOST R 34.10-2001/2012 keys and signatures are OpenSSL's GOST engine's; signatures are given
   in CryptoAPI's little-endian order. */
#include "csp.h"
#include <openssl/x509.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define HMAGIC 0x48415348
#define KMAGIC 0x4B455920
#define PUBLICKEYBLOB 6

typedef struct { DWORD magic, algid; EVP_MD_CTX *ctx; BYTE val[64]; unsigned len; int done; prov *p; } hash;

static hash *hash_get(uintptr_t h) { hash *x = (hash *)h; return x && x->magic == HMAGIC ? x : NULL; }
static key *key_get(uintptr_t h) { key *k = (key *)h; return k && k->magic == KMAGIC ? k : NULL; }

static void finish(hash *x)
{
    if (!x->done) EVP_DigestFinal_ex(x->ctx, x->val, &x->len);
    x->done = 1;
}

BOOL CryptCreateHash(uintptr_t hp, DWORD algid, uintptr_t hk, DWORD flags, uintptr_t *ph)
{
    prov *p = prov_get(hp);
    const alg *a = p ? prov_alg(p, algid) : NULL;
    *ph = 0;
    if (!p) FAIL(NTE_BAD_UID);
    if (!a || ALG_CLASS(algid) != 4) FAIL(NTE_BAD_ALGID);
    if (hk) FAIL(NTE_BAD_KEY);
    if (flags) FAIL(NTE_BAD_FLAGS);
    hash *x = calloc(1, sizeof *x);
    x->ctx = EVP_MD_CTX_new();
    if (!EVP_DigestInit_ex(x->ctx, EVP_get_digestbynid(a->nid), NULL)) {
        EVP_MD_CTX_free(x->ctx); free(x);
        FAIL(NTE_FAIL);
    }
    x->magic = HMAGIC; x->algid = algid; x->p = p;
    CryptContextAddRef(hp, NULL, 0);
    *ph = (uintptr_t)x;
    return 1;
}

BOOL CryptHashData(uintptr_t hh, const BYTE *pb, DWORD len, DWORD flags)
{
    hash *x = hash_get(hh);
    if (!x) FAIL(NTE_BAD_HASH);
    if (x->done) FAIL(NTE_BAD_HASH_STATE);
    if (flags) FAIL(NTE_BAD_FLAGS);
    if (len && !EVP_DigestUpdate(x->ctx, pb, len)) FAIL(NTE_FAIL);
    return 1;
}

BOOL CryptGetHashParam(uintptr_t hh, DWORD param, BYTE *pb, DWORD *pcb, DWORD flags)
{
    hash *x = hash_get(hh);
    DWORD v;
    if (!x) FAIL(NTE_BAD_HASH);
    (void)flags;
    switch (param) {
    case 1: return copy_out(&x->algid, 4, pb, pcb);          /* HP_ALGID */
    case 2: finish(x); return copy_out(x->val, x->len, pb, pcb); /* HP_HASHVAL */
    case 4: v = EVP_MD_CTX_get_size(x->ctx); return copy_out(&v, 4, pb, pcb); /* HP_HASHSIZE */
    }
    FAIL(NTE_BAD_TYPE);
}

BOOL CryptSetHashParam(uintptr_t hh, DWORD param, const BYTE *pb, DWORD flags)
{
    hash *x = hash_get(hh);
    if (!x) FAIL(NTE_BAD_HASH);
    if (param != 2) FAIL(NTE_BAD_TYPE);                       /* HP_HASHVAL */
    if (!pb) FAIL(ERROR_INVALID_PARAMETER);
    (void)flags;
    x->len = EVP_MD_CTX_get_size(x->ctx);
    memcpy(x->val, pb, x->len);
    x->done = 1;
    return 1;
}

BOOL CryptDuplicateHash(uintptr_t hh, DWORD *reserved, DWORD flags, uintptr_t *ph)
{
    hash *x = hash_get(hh);
    *ph = 0;
    if (!x) FAIL(NTE_BAD_HASH);
    if (reserved || flags) FAIL(NTE_BAD_FLAGS);
    hash *y = malloc(sizeof *y);
    *y = *x;
    y->ctx = EVP_MD_CTX_new();
    EVP_MD_CTX_copy_ex(y->ctx, x->ctx);
    CryptContextAddRef((uintptr_t)x->p, NULL, 0);
    *ph = (uintptr_t)y;
    return 1;
}

BOOL CryptDestroyHash(uintptr_t hh)
{
    hash *x = hash_get(hh);
    if (!x) FAIL(NTE_BAD_HASH);
    x->magic = 0;
    EVP_MD_CTX_free(x->ctx);
    CryptReleaseContext((uintptr_t)x->p, 0);
    free(x);
    return 1;
}

static BOOL key_out(prov *p, DWORD algid, DWORD spec, EVP_PKEY *pk, uintptr_t *ph)
{
    key *k = calloc(1, sizeof *k);
    k->magic = KMAGIC; k->algid = algid; k->spec = spec; k->pk = pk; k->p = p;
    CryptContextAddRef((uintptr_t)p, NULL, 0);
    *ph = (uintptr_t)k;
    return 1;
}

static EVP_PKEY *user_key(prov *p, DWORD spec, DWORD *algid)
{
    char tag[16];
    BYTE *d;
    size_t n;
    snprintf(tag, sizeof tag, "key%u", (unsigned)spec);
    if (!cont_get(p, tag, 0, &d, &n)) return NULL;
    const BYTE *q = d + 4;
    const alg *a = n > 4 ? alg_any(*algid = *(DWORD *)d) : NULL;
    EVP_PKEY *pk = a ? d2i_PrivateKey(a->nid, NULL, &q, n - 4) : NULL;
    free(d);
    return pk;
}

BOOL CryptGenKey(uintptr_t hp, DWORD algid, DWORD flags, uintptr_t *ph)
{
    prov *p = prov_get(hp);
    const alg *a = NULL;
    EVP_PKEY *pk = NULL;
    *ph = 0;
    if (!p) FAIL(NTE_BAD_UID);
    DWORD cls = algid == AT_SIGNATURE ? 1 : algid == AT_KEYEXCHANGE ? 5 : 0;
    for (const alg *b = p->t->algs; b->algid && !a; b++)
        if ((ALG_CLASS(b->algid) == 1 || ALG_CLASS(b->algid) == 5) && (b->algid == algid || ALG_CLASS(b->algid) == cls))
            a = b;
    if (!a) FAIL(NTE_BAD_ALGID);
    if ((flags >> 16) && (flags >> 16) != a->bits) FAIL(NTE_BAD_FLAGS);
    EVP_PKEY_CTX *c = EVP_PKEY_CTX_new_id(a->nid, NULL);
    int ok = c && EVP_PKEY_keygen_init(c) > 0 && EVP_PKEY_CTX_ctrl_str(c, "paramset", "A") > 0
             && EVP_PKEY_keygen(c, &pk) > 0;
    EVP_PKEY_CTX_free(c);
    if (!ok) FAIL(NTE_FAIL);
    DWORD spec = ALG_CLASS(a->algid) == 1 ? AT_SIGNATURE : AT_KEYEXCHANGE;
    if (p->container) {
        BYTE *der = NULL, *d;
        int n = i2d_PrivateKey(pk, &der);
        char tag[16];
        snprintf(tag, sizeof tag, "key%u", (unsigned)spec);
        if ((ok = n > 0)) {
            d = malloc(n + 4);
            memcpy(d, &a->algid, 4); memcpy(d + 4, der, n);
            ok = cont_put(p, tag, d, n + 4, 1);
            free(d);
        }
        OPENSSL_free(der);
        if (!ok) { EVP_PKEY_free(pk); FAIL(NTE_FAIL); }
    }
    return key_out(p, a->algid, spec, pk, ph);
}

BOOL CryptGetUserKey(uintptr_t hp, DWORD spec, uintptr_t *ph)
{
    prov *p = prov_get(hp);
    DWORD algid = 0;
    *ph = 0;
    if (!p) FAIL(NTE_BAD_UID);
    if (spec != AT_SIGNATURE && spec != AT_KEYEXCHANGE) FAIL(NTE_BAD_KEY);
    EVP_PKEY *pk = user_key(p, spec, &algid);
    if (!pk) FAIL(NTE_NO_KEY);
    return key_out(p, algid, spec, pk, ph);
}

BOOL CryptExportKey(uintptr_t hk, uintptr_t hexp, DWORD type, DWORD flags, BYTE *pb, DWORD *pcb)
{
    key *k = key_get(hk);
    if (!k) FAIL(NTE_BAD_KEY);
    if (type != PUBLICKEYBLOB) FAIL(NTE_BAD_TYPE);
    if (hexp || flags) FAIL(NTE_BAD_FLAGS);
    BYTE *der = NULL;
    int n = i2d_PUBKEY(k->pk, &der);
    if (n <= 0) FAIL(NTE_BAD_KEY);
    BYTE *blob = malloc(n + 8);
    BYTE hdr[4] = {PUBLICKEYBLOB, 0x20, 0, 0};
    memcpy(blob, hdr, 4); memcpy(blob + 4, &k->algid, 4); memcpy(blob + 8, der, n);
    OPENSSL_free(der);
    return free_keep_error(copy_out(blob, n + 8, pb, pcb), blob, NULL);
}

BOOL CryptImportKey(uintptr_t hp, const BYTE *pb, DWORD len, uintptr_t hpub, DWORD flags, uintptr_t *ph)
{
    prov *p = prov_get(hp);
    DWORD algid;
    *ph = 0;
    (void)hpub; (void)flags;
    if (!p) FAIL(NTE_BAD_UID);
    if (!pb || len < 8 || pb[0] != PUBLICKEYBLOB) FAIL(NTE_BAD_TYPE);
    memcpy(&algid, pb + 4, 4);
    const BYTE *q = pb + 8;
    EVP_PKEY *pk = alg_any(algid) ? d2i_PUBKEY(NULL, &q, len - 8) : NULL;
    if (!pk) FAIL(NTE_BAD_DATA);
    return key_out(p, algid, 0, pk, ph);
}

BOOL CryptGetKeyParam(uintptr_t hk, DWORD param, BYTE *pb, DWORD *pcb, DWORD flags)
{
    key *k = key_get(hk);
    char tag[16];
    BYTE *d;
    size_t n;
    (void)flags;
    if (!k) FAIL(NTE_BAD_KEY);
    switch (param) {
    case 7: return copy_out(&k->algid, 4, pb, pcb);                  /* KP_ALGID */
    case 9: return copy_out(&alg_any(k->algid)->bits, 4, pb, pcb);   /* KP_KEYLEN */
    case 26:                                                         /* KP_CERTIFICATE */
        snprintf(tag, sizeof tag, "cert%u", (unsigned)k->spec);
        if (!k->spec || !cont_get(k->p, tag, 0, &d, &n)) FAIL(SCARD_E_NO_SUCH_CERTIFICATE);
        return free_keep_error(copy_out(d, n, pb, pcb), d, NULL);
    }
    FAIL(NTE_BAD_TYPE);
}

BOOL CryptSetKeyParam(uintptr_t hk, DWORD param, const BYTE *pb, DWORD flags)
{
    key *k = key_get(hk);
    char tag[16];
    (void)flags;
    if (!k) FAIL(NTE_BAD_KEY);
    if (param != 26) FAIL(NTE_BAD_TYPE);
    if (!k->spec || !k->p->container) FAIL(NTE_BAD_KEY);
    const BYTE *q = pb;
    X509 *c = pb ? d2i_X509(NULL, &q, 1 << 20) : NULL;
    if (!c) FAIL(NTE_BAD_DATA);
    X509_free(c);
    snprintf(tag, sizeof tag, "cert%u", (unsigned)k->spec);
    if (!cont_put(k->p, tag, pb, q - pb, 1)) FAIL(NTE_FAIL);
    return 1;
}

BOOL CryptDestroyKey(uintptr_t hk)
{
    key *k = key_get(hk);
    if (!k) FAIL(NTE_BAD_KEY);
    k->magic = 0;
    EVP_PKEY_free(k->pk);
    CryptReleaseContext((uintptr_t)k->p, 0);
    free(k);
    return 1;
}

static void reverse(BYTE *b, size_t n)
{
    for (size_t i = 0; i < n / 2; i++) { BYTE t = b[i]; b[i] = b[n - 1 - i]; b[n - 1 - i] = t; }
}

BOOL CryptSignHashW(uintptr_t hh, DWORD spec, const WCHAR *desc, DWORD flags, BYTE *sig, DWORD *pcb)
{
    hash *x = hash_get(hh);
    DWORD algid;
    BYTE s[256];
    size_t n = sizeof s;
    (void)desc;
    if (!x) FAIL(NTE_BAD_HASH);
    if (flags) FAIL(NTE_BAD_FLAGS);
    EVP_PKEY *pk = user_key(x->p, spec, &algid);
    if (!pk) FAIL(NTE_NO_KEY);
    finish(x);
    EVP_PKEY_CTX *c = EVP_PKEY_CTX_new(pk, NULL);
    int ok = c && EVP_PKEY_sign_init(c) > 0 && EVP_PKEY_sign(c, s, &n, x->val, x->len) > 0;
    EVP_PKEY_CTX_free(c);
    EVP_PKEY_free(pk);
    if (!ok) FAIL(NTE_BAD_HASH);
    reverse(s, n);
    return copy_out(s, n, sig, pcb);
}

BOOL CryptVerifySignatureW(uintptr_t hh, const BYTE *sig, DWORD len, uintptr_t hk, const WCHAR *desc, DWORD flags)
{
    hash *x = hash_get(hh);
    key *k = key_get(hk);
    BYTE s[256];
    (void)desc;
    if (!x) FAIL(NTE_BAD_HASH);
    if (!k) FAIL(NTE_BAD_KEY);
    if (flags) FAIL(NTE_BAD_FLAGS);
    if (!sig || len > sizeof s) FAIL(NTE_BAD_SIGNATURE);
    memcpy(s, sig, len);
    reverse(s, len);
    finish(x);
    EVP_PKEY_CTX *c = EVP_PKEY_CTX_new(k->pk, NULL);
    int ok = c && EVP_PKEY_verify_init(c) > 0 && EVP_PKEY_verify(c, s, len, x->val, x->len) == 1;
    EVP_PKEY_CTX_free(c);
    if (!ok) FAIL(NTE_BAD_SIGNATURE);
    return 1;
}
