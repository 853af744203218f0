/*
 * Stand-in for the Windows kernel32 functions AdapterTool calls:
 * GetPrivateProfileString / WritePrivateProfileString (INI files),
 * LoadLibrary / GetProcAddress / FreeLibrary (on top of dlopen/dlsym/dlclose)
 * and CloseHandle (for the radio handles of the Bluetooth stand-in).
 * Built into libkernel32.so, which Mono loads for DllImport("kernel32") and
 * ("kernel32.dll"). Mono passes C# strings as UTF-8 "const char*" and a
 * StringBuilder as a writable "char*" buffer.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* ---------- INI helpers ---------- */

enum { L_BLANK, L_COMMENT, L_SECTION, L_KEY, L_OTHER };

typedef struct {
    size_t start;    /* first byte of the line */
    size_t end;      /* end of the text, before CR LF / LF */
    size_t next;     /* start of the next line */
    int kind;
    size_t name, name_len;   /* section or key name, trimmed */
    size_t value, value_len; /* key value, trimmed */
} line_t;

static int is_space(char c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\v' || c == '\f';
}

/* Reads the whole file; 1 = read, 0 = file missing, -1 = error. */
static int read_file(const char *path, char **buf, size_t *len)
{
    FILE *f = fopen(path, "rb");
    size_t cap = 4096, n = 0, got;
    char *b;

    *buf = NULL;
    *len = 0;
    if (!f)
        return errno == ENOENT ? 0 : -1;
    b = malloc(cap + 1);
    while (b && (got = fread(b + n, 1, cap - n, f)) > 0) {
        n += got;
        if (n == cap) {
            char *nb = realloc(b, cap * 2 + 1);
            if (!nb) {
                free(b);
                b = NULL;
                break;
            }
            b = nb;
            cap *= 2;
        }
    }
    if (b && ferror(f)) {
        free(b);
        b = NULL;
    }
    fclose(f);
    if (!b)
        return -1;
    b[n] = '\0';
    *buf = b;
    *len = n;
    return 1;
}

static void trim(const char *buf, size_t *s, size_t *e)
{
    while (*s < *e && is_space(buf[*s]))
        (*s)++;
    while (*e > *s && is_space(buf[*e - 1]))
        (*e)--;
}

/* Splits the line at pos and classifies it; 0 at the end of the buffer. */
static int next_line(const char *buf, size_t len, size_t pos, line_t *ln)
{
    size_t s, e, p;

    if (pos >= len)
        return 0;
    ln->start = pos;
    p = pos;
    while (p < len && buf[p] != '\n')
        p++;
    ln->next = p < len ? p + 1 : len;
    if (p > pos && buf[p - 1] == '\r')
        p--;
    ln->end = p;

    s = pos;
    e = p;
    trim(buf, &s, &e);
    ln->kind = L_OTHER;
    if (s == e) {
        ln->kind = L_BLANK;
    } else if (buf[s] == ';') {
        ln->kind = L_COMMENT;
    } else if (buf[s] == '[') {
        size_t ns = s + 1, ne = ns;
        while (ne < e && buf[ne] != ']')
            ne++;
        trim(buf, &ns, &ne);
        ln->kind = L_SECTION;
        ln->name = ns;
        ln->name_len = ne - ns;
    } else {
        size_t eq = s;
        while (eq < e && buf[eq] != '=')
            eq++;
        if (eq < e) {
            size_t ns = s, ne = eq, vs = eq + 1, ve = e;
            trim(buf, &ns, &ne);
            trim(buf, &vs, &ve);
            ln->kind = L_KEY;
            ln->name = ns;
            ln->name_len = ne - ns;
            ln->value = vs;
            ln->value_len = ve - vs;
        }
    }
    return 1;
}

/* Case-insensitive (ASCII) compare of buf[s, s+n) with the trimmed name. */
static int name_equal(const char *buf, size_t s, size_t n, const char *name)
{
    size_t ne = strlen(name), ns = 0, i;

    trim(name, &ns, &ne);
    if (ne - ns != n)
        return 0;
    for (i = 0; i < n; i++) {
        unsigned char a = (unsigned char)buf[s + i], b = (unsigned char)name[ns + i];
        if (a >= 'A' && a <= 'Z')
            a += 'a' - 'A';
        if (b >= 'A' && b <= 'Z')
            b += 'a' - 'A';
        if (a != b)
            return 0;
    }
    return 1;
}

static size_t text_start(const char *buf, size_t len)
{
    /* skip a UTF-8 byte order mark */
    return len >= 3 && memcmp(buf, "\xEF\xBB\xBF", 3) == 0 ? 3 : 0;
}

/*
 * Finds the first [section]: *hdr is its header line, *body_end the start of
 * the next section header (or len), *last_next the end of the last non-blank
 * line of the section (the header counts). Returns 0 if missing.
 */
static int find_section(const char *buf, size_t len, const char *section,
                        line_t *hdr, size_t *body_end, line_t *last)
{
    line_t ln;
    size_t pos = text_start(buf, len);
    int found = 0;

    while (next_line(buf, len, pos, &ln)) {
        pos = ln.next;
        if (ln.kind == L_SECTION) {
            if (found) {
                *body_end = ln.start;
                return 1;
            }
            if (name_equal(buf, ln.name, ln.name_len, section)) {
                found = 1;
                *hdr = ln;
                *last = ln;
            }
        } else if (found && ln.kind != L_BLANK) {
            *last = ln;
        }
    }
    *body_end = len;
    return found;
}

/* First key line named key in [from, to). */
static int find_key(const char *buf, size_t from, size_t to, const char *key, line_t *out)
{
    line_t ln;

    while (from < to && next_line(buf, to, from, &ln)) {
        from = ln.next;
        if (ln.kind == L_KEY && name_equal(buf, ln.name, ln.name_len, key)) {
            *out = ln;
            return 1;
        }
    }
    return 0;
}

typedef struct {
    char *p;
    size_t n, cap;
    int failed;
} out_t;

static void put(out_t *o, const char *s, size_t n)
{
    if (o->failed)
        return;
    if (o->n + n + 1 > o->cap) {
        size_t cap = (o->n + n + 1) * 2;
        char *p = realloc(o->p, cap);
        if (!p) {
            o->failed = 1;
            return;
        }
        o->p = p;
        o->cap = cap;
    }
    memcpy(o->p + o->n, s, n);
    o->n += n;
}

static void puts_(out_t *o, const char *s)
{
    put(o, s, strlen(s));
}

/* ---------- exports ---------- */

EXPORT uint32_t GetPrivateProfileString(const char *section, const char *key, const char *def,
                                        char *ret, uint32_t size, const char *file)
{
    char *buf = NULL;
    size_t len = 0, body_end, n;
    const char *src;
    line_t hdr, last, kl;

    if (!ret || size == 0)
        return 0;
    if (!section || !key) {
        /* section / key listing is not needed by AdapterTool */
        ret[0] = '\0';
        return 0;
    }
    src = def ? def : "";
    n = strlen(src);
    if (file && read_file(file, &buf, &len) > 0
        && find_section(buf, len, section, &hdr, &body_end, &last)
        && find_key(buf, hdr.next, body_end, key, &kl)) {
        src = buf + kl.value;
        n = kl.value_len;
        if (n >= 2 && src[0] == '"' && src[n - 1] == '"') {
            src++;
            n -= 2;
        }
    }
    if (n > size - 1) {
        n = size - 1;
        /* do not cut a UTF-8 sequence in half */
        while (n > 0 && ((unsigned char)src[n] & 0xC0) == 0x80)
            n--;
    }
    memcpy(ret, src, n);
    ret[n] = '\0';
    free(buf);
    return (uint32_t)n;
}

EXPORT int WritePrivateProfileString(const char *section, const char *key, const char *value,
                                     const char *file)
{
    char *buf = NULL;
    size_t len = 0, body_end;
    line_t hdr, last, kl;
    out_t o = { NULL, 0, 0, 0 };
    int rc, found;
    FILE *f;

    if (!section || !file)
        return 0;
    rc = read_file(file, &buf, &len);
    if (rc < 0)
        return 0;
    if (!buf) {
        buf = calloc(1, 1);
        if (!buf)
            return 0;
    }
    found = find_section(buf, len, section, &hdr, &body_end, &last);

    if (!key) {
        /* delete the whole section */
        if (!found) {
            free(buf);
            return 1;
        }
        put(&o, buf, hdr.start);
        put(&o, buf + body_end, len - body_end);
    } else if (found && find_key(buf, hdr.next, body_end, key, &kl)) {
        put(&o, buf, kl.start);
        if (value) {
            /* rewrite this line only, keeping its line end */
            put(&o, buf + kl.name, kl.name_len);
            puts_(&o, "=");
            puts_(&o, value);
            put(&o, buf + kl.end, len - kl.end);
        } else {
            put(&o, buf + kl.next, len - kl.next);
        }
    } else if (!value) {
        /* deleting a key that does not exist */
        free(buf);
        return 1;
    } else if (found) {
        /* add the key after the last non-blank line of its section */
        put(&o, buf, last.next);
        if (buf[last.next - 1] != '\n')
            puts_(&o, "\r\n");
        puts_(&o, key);
        puts_(&o, "=");
        puts_(&o, value);
        puts_(&o, "\r\n");
        put(&o, buf + last.next, len - last.next);
    } else {
        /* new section at the end of the file */
        put(&o, buf, len);
        if (len > text_start(buf, len) && buf[len - 1] != '\n')
            puts_(&o, "\r\n");
        puts_(&o, "[");
        puts_(&o, section);
        puts_(&o, "]\r\n");
        puts_(&o, key);
        puts_(&o, "=");
        puts_(&o, value);
        puts_(&o, "\r\n");
    }
    free(buf);
    if (o.failed) {
        free(o.p);
        return 0;
    }
    f = fopen(file, "wb");
    rc = f != NULL;
    if (f) {
        if (o.n && fwrite(o.p, 1, o.n, f) != o.n)
            rc = 0;
        if (fclose(f) != 0)
            rc = 0;
    }
    free(o.p);
    return rc;
}

EXPORT void *LoadLibrary(const char *name)
{
    void *h;
    char *path;
    Dl_info di;

    if (!name || !*name)
        return NULL;
    if (strchr(name, '/'))
        return dlopen(name, RTLD_NOW | RTLD_LOCAL);

    path = malloc(strlen(name) + 3);
    if (!path)
        return NULL;
    sprintf(path, "./%s", name);
    h = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    if (h)
        return h;

    /* the folder that holds libkernel32.so (the program's output folder) */
    if (dladdr((void *)(uintptr_t)&LoadLibrary, &di) && di.dli_fname) {
        const char *slash = strrchr(di.dli_fname, '/');
        if (slash) {
            size_t dir = (size_t)(slash - di.dli_fname);
            path = malloc(dir + strlen(name) + 2);
            if (path) {
                memcpy(path, di.dli_fname, dir);
                sprintf(path + dir, "/%s", name);
                h = dlopen(path, RTLD_NOW | RTLD_LOCAL);
                free(path);
                if (h)
                    return h;
            }
        }
    }
    return dlopen(name, RTLD_NOW | RTLD_LOCAL);
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
    /* no module, no name, or an ordinal (not supported) */
    if (!module || (uintptr_t)name < 0x10000)
        return NULL;
    return dlsym(module, name);
}

EXPORT int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

EXPORT int CloseHandle(void *handle)
{
    /* only the static Bluetooth radio tokens reach here: nothing to free */
    return handle != NULL;
}
