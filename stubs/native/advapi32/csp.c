/* Stand-in for a GOST cryptographic service provider behind advapi32.dll: CryptAcquireContextW,
   CryptReleaseContext, CryptContextAddRef, CryptGetProvParam, CryptSetProvParam,
   CryptEnumProviderTypesW, CryptGenRandom. Provider types 71 (GOST R 34.11-94 hashing only: the engine
   has no GOST R 34.10-94 keys), 75 (GOST R 34.10-2001), 80 and 81 (GOST R 34.10-2012, 256 and 512 bits). Key containers are files in $CSP_CONTAINERS_DIR
   (default ~/.csp-containers), under user/ or machine/, one per container, named by its name in hex. */
#define OPENSSL_SUPPRESS_DEPRECATED
#include "csp.h"
#include <openssl/engine.h>
#include <openssl/rand.h>
#include <openssl/objects.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <pthread.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAGIC 0x50524F56
#define CRYPT_VERIFYCONTEXT 0xF0000000
#define CRYPT_NEWKEYSET 0x8
#define CRYPT_DELETEKEYSET 0x10
#define CRYPT_MACHINE_KEYSET 0x20
#define CRYPT_SILENT 0x40

static const alg algs71[] = {{0x801E, 256, "GR 34.11-94", NID_id_GostR3411_94}, {0}};
static const alg algs75[] = {
    {0x801E, 256, "GR 34.11-94", NID_id_GostR3411_94},
    {0x2E23, 512, "GR 34.10-2001", NID_id_GostR3410_2001},
    {0xAA24, 512, "DH 34.10-2001", NID_id_GostR3410_2001}, {0}};
static const alg algs80[] = {
    {0x8021, 256, "GR 34.11-2012 256", NID_id_GostR3411_2012_256},
    {0x801E, 256, "GR 34.11-94", NID_id_GostR3411_94},
    {0x2E49, 512, "GR 34.10-2012 256", NID_id_GostR3410_2012_256},
    {0xAA46, 512, "DH 34.10-2012 256", NID_id_GostR3410_2012_256}, {0}};
static const alg algs81[] = {
    {0x8022, 512, "GR 34.11-2012 512", NID_id_GostR3411_2012_512},
    {0x8021, 256, "GR 34.11-2012 256", NID_id_GostR3411_2012_256},
    {0x801E, 256, "GR 34.11-94", NID_id_GostR3411_94},
    {0x2E3D, 1024, "GR 34.10-2012 512", NID_id_GostR3410_2012_512},
    {0xAA42, 1024, "DH 34.10-2012 512", NID_id_GostR3410_2012_512}, {0}};
static const ptype types[] = {
    {71, "Stand-in GOST R 34.10-94 CSP", "GOST R 34.10-94", algs71},
    {75, "Stand-in GOST R 34.10-2001 CSP", "GOST R 34.10-2001", algs75},
    {80, "Stand-in GOST R 34.10-2012 (256) CSP", "GOST R 34.10-2012 (256)", algs80},
    {81, "Stand-in GOST R 34.10-2012 (512) CSP", "GOST R 34.10-2012 (512)", algs81}};
#define NTYPES (sizeof types / sizeof types[0])

static pthread_once_t once = PTHREAD_ONCE_INIT;
static void engine_load(void)
{
    ENGINE *e = ENGINE_by_id("gost");
    if (e && ENGINE_init(e)) ENGINE_set_default(e, ENGINE_METHOD_ALL);
}
void engine_init(void) { pthread_once(&once, engine_load); }

prov *prov_get(uintptr_t h)
{
    prov *p = (prov *)h;
    return p && p->magic == MAGIC ? p : NULL;
}

static const alg *find_alg(const alg *a, DWORD algid)
{
    for (; a->algid; a++)
        if (a->algid == algid) return a;
    return NULL;
}

const alg *prov_alg(prov *p, DWORD algid) { return find_alg(p->t->algs, algid); }

const alg *alg_any(DWORD algid)
{
    const alg *a = NULL;
    for (size_t i = 0; i < NTYPES && !a; i++) a = find_alg(types[i].algs, algid);
    return a;
}

BOOL copy_out(const void *src, DWORD n, BYTE *dst, DWORD *pcb)
{
    DWORD have = *pcb;
    *pcb = n;
    if (!dst) return 1;
    if (have < n) FAIL(ERROR_MORE_DATA);
    memcpy(dst, src, n);
    return 1;
}

/* Frees a and b, keeping the error code of the call that gave r. */
BOOL free_keep_error(BOOL r, void *a, void *b)
{
    int e = errno;
    free(a); free(b);
    errno = e;
    return r;
}

static void folder(char *out, size_t n, DWORD flags)
{
    const char *d = getenv("CSP_CONTAINERS_DIR"), *home = getenv("HOME");
    char base[900];
    if (d && *d) snprintf(base, sizeof base, "%s", d);
    else snprintf(base, sizeof base, "%s/.csp-containers", home ? home : ".");
    mkdir(base, 0700);
    snprintf(out, n, "%s/%s", base, flags & CRYPT_MACHINE_KEYSET ? "machine" : "user");
    mkdir(out, 0700);
}

static char *unhex(const char *s, size_t *len)
{
    size_t n = strlen(s) / 2;
    char *b = malloc(n + 1);
    for (size_t i = 0; i < n; i++) sscanf(s + 2 * i, "%2hhx", (unsigned char *)&b[i]);
    b[n] = 0;
    if (len) *len = n;
    return b;
}

static FILE *open_tmp(prov *p, char *tmp)
{
    snprintf(tmp, 1100, "%s.tmp", p->path);
    return fopen(tmp, "w");
}

int cont_get(prov *p, const char *tag, int nth, BYTE **data, size_t *len)
{
    char *line = NULL;
    size_t cap = 0, tl = strlen(tag);
    FILE *f = p->container ? fopen(p->path, "r") : NULL;
    int found = 0;
    while (f && !found && getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\n")] = 0;
        if (!strncmp(line, tag, tl) && line[tl] == ' ' && nth-- == 0) {
            *data = (BYTE *)unhex(line + tl + 1, len);
            found = 1;
        }
    }
    free(line);
    if (f) fclose(f);
    return found;
}

int cont_put(prov *p, const char *tag, const BYTE *data, size_t len, int replace)
{
    char *line = NULL, tmp[1100];
    size_t cap = 0, tl = strlen(tag);
    FILE *in = fopen(p->path, "r"), *out = in ? open_tmp(p, tmp) : NULL;
    if (!out) { if (in) fclose(in); return 0; }
    while (getline(&line, &cap, in) > 0)
        if (!replace || strncmp(line, tag, tl) || line[tl] != ' ') fputs(line, out);
    free(line);
    fprintf(out, "%s ", tag);
    for (size_t i = 0; i < len; i++) fprintf(out, "%02x", data[i]);
    fputc('\n', out);
    fclose(in);
    return !fclose(out) && !rename(tmp, p->path);
}

static BOOL acquire(uintptr_t *ph, const char *cont, const char *provname, DWORD type, DWORD flags)
{
    size_t i, n;
    char dir[1000], path[1024], name[128];
    *ph = 0;
    engine_init();
    for (i = 0; i < NTYPES && types[i].type != type; i++) ;
    if (i == NTYPES) FAIL(NTE_BAD_PROV_TYPE);
    if (provname && *provname && strcmp(provname, types[i].name)) FAIL(NTE_KEYSET_NOT_DEF);
    if (flags & ~(CRYPT_VERIFYCONTEXT | CRYPT_NEWKEYSET | CRYPT_DELETEKEYSET | CRYPT_MACHINE_KEYSET | CRYPT_SILENT))
        FAIL(NTE_BAD_FLAGS);
    if (cont && *cont) snprintf(name, sizeof name, "%s", cont);
    else if (flags & CRYPT_VERIFYCONTEXT) name[0] = 0;
    else snprintf(name, sizeof name, "%s", getenv("USER") ? getenv("USER") : "default");
    if ((n = strlen(name)) > 120) FAIL(NTE_BAD_KEYSET);
    folder(dir, sizeof dir, flags);
    snprintf(path, sizeof path, "%s/", dir);
    for (size_t k = 0; k < n; k++) sprintf(path + strlen(path), "%02x", (unsigned char)name[k]);
    if (flags & CRYPT_DELETEKEYSET) {
        if (!n || unlink(path)) FAIL(NTE_BAD_KEYSET);
        return 1;
    }
    if (flags & CRYPT_NEWKEYSET) {
        if ((flags & CRYPT_VERIFYCONTEXT) || !n) FAIL(NTE_BAD_FLAGS);
        FILE *f = access(path, F_OK) ? fopen(path, "wx") : NULL;
        if (!f) FAIL(NTE_EXISTS);
        fprintf(f, "type %02x\n", (unsigned)type);
        fclose(f);
    } else if (n && access(path, R_OK)) FAIL(NTE_BAD_KEYSET);
    prov *p = calloc(1, sizeof *p);
    p->magic = MAGIC; p->flags = flags; p->refs = 1; p->t = &types[i];
    if (n) { p->container = strdup(name); snprintf(p->path, sizeof p->path, "%s", path); }
    *ph = (uintptr_t)p;
    return 1;
}

static char *narrow(const WCHAR *w)
{
    size_t n = 0, i = 0;
    if (!w) return NULL;
    while (w[n]) n++;
    char *s = malloc(3 * n + 1), *o = s;
    for (; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 63); *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return s;
}

BOOL CryptAcquireContextW(uintptr_t *ph, const WCHAR *cont, const WCHAR *provname, DWORD type, DWORD flags)
{
    char *c = narrow(cont), *n = narrow(provname);
    return free_keep_error(acquire(ph, c, n, type, flags), c, n);
}

static void prov_free_names(prov *p)
{
    for (int i = 0; i < p->nnames; i++) free(p->names[i]);
    free(p->names); p->names = NULL; p->nnames = 0;
}

BOOL CryptContextAddRef(uintptr_t h, DWORD *reserved, DWORD flags)
{
    prov *p = prov_get(h);
    if (!p) FAIL(NTE_BAD_UID);
    if (reserved || flags) FAIL(NTE_BAD_FLAGS);
    __atomic_add_fetch(&p->refs, 1, __ATOMIC_SEQ_CST);
    return 1;
}

BOOL CryptReleaseContext(uintptr_t h, DWORD flags)
{
    prov *p = prov_get(h);
    if (!p) FAIL(NTE_BAD_UID);
    if (flags) FAIL(NTE_BAD_FLAGS);
    if (__atomic_sub_fetch(&p->refs, 1, __ATOMIC_SEQ_CST) == 0) {
        p->magic = 0;
        prov_free_names(p);
        free(p->container);
        free(p);
    }
    return 1;
}

static int cmp(const void *a, const void *b) { return strcmp(*(char **)a, *(char **)b); }

static void list_containers(prov *p)
{
    char dir[1000];
    struct dirent *d;
    prov_free_names(p);
    folder(dir, sizeof dir, p->flags);
    DIR *dd = opendir(dir);
    while (dd && (d = readdir(dd)))
        if (d->d_name[0] != '.' && strspn(d->d_name, "0123456789abcdef") == strlen(d->d_name)) {
            p->names = realloc(p->names, (p->nnames + 1) * sizeof *p->names);
            p->names[p->nnames++] = unhex(d->d_name, NULL);
        }
    if (dd) closedir(dd);
    qsort(p->names, p->nnames, sizeof *p->names, cmp);
}

/* One step of an enumeration: CRYPT_FIRST restarts it, a call without a buffer only sizes it. */
static BOOL enum_step(int *idx, const void *item, DWORD size, DWORD maxsize, BYTE *pb, DWORD *pcb)
{
    if (!item) FAIL(ERROR_NO_MORE_ITEMS);
    if (!pb) { *pcb = maxsize; return 1; }
    if (!copy_out(item, size, pb, pcb)) return 0;
    (*idx)++;
    return 1;
}

BOOL CryptGetProvParam(uintptr_t h, DWORD param, BYTE *pb, DWORD *pcb, DWORD flags)
{
    prov *p = prov_get(h);
    DWORD v;
    if (!p) FAIL(NTE_BAD_UID);
    switch (param) {
    case 1: { /* PP_ENUMALGS */
        struct { DWORD algid, bits, namelen; char name[20]; } e;
        if (flags & CRYPT_FIRST) p->ialg = 0;
        const alg *a = p->t->algs[p->ialg].algid ? &p->t->algs[p->ialg] : NULL;
        if (a) { memset(&e, 0, sizeof e); e.algid = a->algid; e.bits = a->bits;
                 e.namelen = strlen(a->name) + 1; strcpy(e.name, a->name); }
        return enum_step(&p->ialg, a ? &e : NULL, sizeof e, sizeof e, pb, pcb);
    }
    case 2: { /* PP_ENUMCONTAINERS */
        DWORD max = 1;
        if ((flags & CRYPT_FIRST) || !p->names) { list_containers(p); p->ienum = 0; }
        for (int k = 0; k < p->nnames; k++) if (strlen(p->names[k]) + 1 > max) max = strlen(p->names[k]) + 1;
        char *s = p->ienum < p->nnames ? p->names[p->ienum] : NULL;
        return enum_step(&p->ienum, s, s ? strlen(s) + 1 : 0, max, pb, pcb);
    }
    case 3: v = 2; return copy_out(&v, 4, pb, pcb);                 /* PP_IMPTYPE: software */
    case 4: return copy_out(p->t->name, strlen(p->t->name) + 1, pb, pcb); /* PP_NAME */
    case 5: v = 0x0100; return copy_out(&v, 4, pb, pcb);            /* PP_VERSION */
    case 6: case 36:                                                /* PP_CONTAINER, PP_UNIQUE_CONTAINER */
        if (!p->container) FAIL(NTE_BAD_KEYSET);
        return copy_out(p->container, strlen(p->container) + 1, pb, pcb);
    case 16: return copy_out(&p->t->type, 4, pb, pcb);              /* PP_PROVTYPE */
    case 133: { /* PP_ENUM_CONTAINER_EXTENSION */
        BYTE *d = NULL;
        size_t n = 0, max = 0, k;
        if (flags & CRYPT_FIRST) p->iext = 0;
        for (k = 0; cont_get(p, "ext", k, &d, &n); k++) { if (n > max) max = n; free(d); }
        d = NULL;
        if (!cont_get(p, "ext", p->iext, &d, &n)) FAIL(ERROR_NO_MORE_ITEMS);
        return free_keep_error(enum_step(&p->iext, d, n, max, pb, pcb), d, NULL);
    }
    }
    FAIL(NTE_BAD_TYPE);
}

BOOL CryptSetProvParam(uintptr_t h, DWORD param, const BYTE *pb, DWORD flags)
{
    prov *p = prov_get(h);
    if (param == 1) return 1;                    /* PP_CLIENT_HWND: this provider shows no windows */
    if (!p) FAIL(NTE_BAD_UID);
    switch (param) {
    case 32: case 33:                            /* PP_KEYEXCHANGE_PIN, PP_SIGNATURE_PIN: keys here have no PIN */
        if (!p->container) FAIL(NTE_BAD_KEYSET);
        return 1;
    case 132: {                                  /* PP_CONTAINER_EXTENSION: a CERT_EXTENSION */
        const struct { const char *oid; BOOL critical; DWORD cb; const BYTE *data; } *x = (const void *)pb;
        if (!p->container) FAIL(NTE_BAD_KEYSET);
        if (!x || !x->oid) FAIL(ERROR_INVALID_PARAMETER);
        size_t n = 8 + x->cb + strlen(x->oid) + 1;
        BYTE *rec = malloc(n);
        memcpy(rec, &x->critical, 4); memcpy(rec + 4, &x->cb, 4);
        memcpy(rec + 8, x->data, x->cb); strcpy((char *)rec + 8 + x->cb, x->oid);
        int ok = cont_put(p, "ext", rec, n, 0);
        free(rec);
        if (!ok) FAIL(NTE_FAIL);
        return 1;
    }
    }
    (void)flags;
    FAIL(NTE_BAD_TYPE);
}

BOOL CryptEnumProviderTypesW(DWORD idx, DWORD *reserved, DWORD flags, DWORD *type, WCHAR *name, DWORD *pcb)
{
    if (reserved || flags) FAIL(ERROR_INVALID_PARAMETER);
    if (idx >= NTYPES) FAIL(ERROR_NO_MORE_ITEMS);
    *type = types[idx].type;
    const char *s = types[idx].tname;
    size_t n = strlen(s) + 1;
    WCHAR w[64];
    for (size_t i = 0; i < n; i++) w[i] = (unsigned char)s[i];
    return copy_out(w, n * 2, (BYTE *)name, pcb);
}

BOOL CryptGenRandom(uintptr_t h, DWORD len, BYTE *buf)
{
    if (!prov_get(h)) FAIL(NTE_BAD_UID);
    if (len && RAND_bytes(buf, (int)len) != 1) FAIL(NTE_FAIL);
    return 1;
}
