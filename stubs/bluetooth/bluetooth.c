/*
 * Stand-in for the Windows Bluetooth API (BluetoothApis.dll) functions
 * AdapterTool calls: radio and device enumeration, authentication (pairing)
 * and removal. Built into libBluetoothApis.so, which Mono loads for
 * DllImport("BluetoothApis") and ("BluetoothApis.dll").
 *
 * There is one radio. The devices in range come from the text file named by
 * the environment variable BLUETOOTH_STANDIN_DEVICES (unset or missing file =
 * no devices), one device per line, blank lines and '#' lines ignored:
 *     AA:BB:CC:DD:EE:FF <remembered 0|1> <authenticated 0|1> <name>
 * Pairing and removal rewrite the device's line in that file, so the state
 * survives across calls and is visible to the test.
 */
#define _POSIX_C_SOURCE 200809L
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_SUCCESS 0u
#define ERROR_WRITE_FAULT 29u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_NOT_FOUND 1168u

/* Windows x64 layouts */
typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct {
    uint32_t dwSize;
} BLUETOOTH_FIND_RADIO_PARAMS;

typedef struct {
    uint32_t dwSize;
    int32_t fReturnAuthenticated;
    int32_t fReturnRemembered;
    int32_t fReturnUnknown;
    int32_t fReturnConnected;
    int32_t fIssueInquiry;
    uint8_t cTimeoutMultiplier;
    void *hRadio;
} BLUETOOTH_DEVICE_SEARCH_PARAMS;

typedef struct {
    uint32_t dwSize;
    uint64_t Address;
    uint32_t ulClassofDevice;
    int32_t fConnected;
    int32_t fRemembered;
    int32_t fAuthenticated;
    SYSTEMTIME stLastSeen;
    SYSTEMTIME stLastUsed;
    uint16_t szName[248];
} BLUETOOTH_DEVICE_INFO;

_Static_assert(sizeof(BLUETOOTH_DEVICE_SEARCH_PARAMS) == 40, "BLUETOOTH_DEVICE_SEARCH_PARAMS must be 40 bytes");
_Static_assert(sizeof(BLUETOOTH_DEVICE_INFO) == 560, "BLUETOOTH_DEVICE_INFO must be 560 bytes");

/* the one radio and its find handle: static tokens, nothing to free */
static char radio_token, radio_find_token;

typedef struct {
    uint64_t address;
    int remembered, authenticated;
    size_t name, name_len;   /* name bytes in the file buffer */
    size_t start, end;       /* the line, without its line end */
} device_t;

typedef struct {
    size_t count, next;
    BLUETOOTH_DEVICE_INFO items[];
} device_find_t;

/* The whole file, NUL-terminated; NULL if unset, missing or unreadable. */
static char *read_devices_file(size_t *len)
{
    const char *path = getenv("BLUETOOTH_STANDIN_DEVICES");
    FILE *f;
    char *b = NULL;
    long n;

    *len = 0;
    if (!path || !*path || !(f = fopen(path, "rb")))
        return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
        && (b = malloc((size_t)n + 1)) != NULL) {
        *len = fread(b, 1, (size_t)n, f);
        b[*len] = '\0';
    }
    fclose(f);
    return b;
}

static int hex(char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    return -1;
}

static int is_blank(char c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

/* Parses the device line buf[s, e); 0 for blank, comment or malformed lines. */
static int parse_device(const char *buf, size_t s, size_t e, device_t *d)
{
    size_t p = s;
    int i, *flags[2];

    while (p < e && is_blank(buf[p]))
        p++;
    if (p + 17 > e || buf[p] == '#')
        return 0;
    d->address = 0;
    for (i = 0; i < 6; i++, p += 3) {
        int hi = hex(buf[p]), lo = hex(buf[p + 1]);
        if (hi < 0 || lo < 0 || (i < 5 && buf[p + 2] != ':'))
            return 0;
        d->address = d->address << 8 | (uint64_t)(hi << 4 | lo);
    }
    p--; /* just after the last hex pair */
    flags[0] = &d->remembered;
    flags[1] = &d->authenticated;
    for (i = 0; i < 2; i++) {
        if (p >= e || !is_blank(buf[p]))
            return 0;
        while (p < e && is_blank(buf[p]))
            p++;
        if (p >= e || buf[p] < '0' || buf[p] > '9')
            return 0;
        *flags[i] = 0;
        while (p < e && buf[p] >= '0' && buf[p] <= '9')
            *flags[i] |= buf[p++] != '0';
    }
    if (p < e && !is_blank(buf[p]))
        return 0;
    while (p < e && is_blank(buf[p]))
        p++;
    d->name = p;
    while (e > p && is_blank(buf[e - 1]))
        e--;
    d->name_len = e - p;
    return 1;
}

/* Reads the file into *buf and its devices into *devs; returns the count. */
static size_t load_devices(char **buf, size_t *len, device_t **devs)
{
    size_t pos = 0, n = 0, cap = 0;
    device_t d;

    *devs = NULL;
    *buf = read_devices_file(len);
    if (!*buf)
        return 0;
    while (pos < *len) {
        size_t e = pos;
        while (e < *len && (*buf)[e] != '\n')
            e++;
        d.start = pos;
        d.end = e > pos && (*buf)[e - 1] == '\r' ? e - 1 : e;
        if (parse_device(*buf, pos, e, &d)) {
            if (n == cap) {
                device_t *nd = realloc(*devs, (cap = cap ? cap * 2 : 8) * sizeof(device_t));
                if (!nd)
                    break;
                *devs = nd;
            }
            (*devs)[n++] = d;
        }
        pos = e + 1;
    }
    return n;
}

/* Rewrites the file with the line of d replaced by its current state. */
static int save_device(const char *buf, size_t len, const device_t *d)
{
    const char *path = getenv("BLUETOOTH_STANDIN_DEVICES");
    FILE *f;
    int ok, i;

    if (!path || !(f = fopen(path, "wb")))
        return 0;
    ok = fwrite(buf, 1, d->start, f) == d->start;
    for (i = 5; i >= 0; i--)
        fprintf(f, i ? "%02X:" : "%02X", (unsigned)(d->address >> (8 * i) & 0xFF));
    fprintf(f, " %d %d", d->remembered ? 1 : 0, d->authenticated ? 1 : 0);
    if (d->name_len) {
        fputc(' ', f);
        ok = ok && fwrite(buf + d->name, 1, d->name_len, f) == d->name_len;
    }
    ok = ok && fwrite(buf + d->end, 1, len - d->end, f) == len - d->end;
    ok = !ferror(f) && ok;
    return fclose(f) == 0 && ok;
}

/* UTF-8 to NUL-terminated UTF-16, at most cap - 1 units. */
static void utf8_to_utf16(const char *s, size_t n, uint16_t *out, size_t cap)
{
    static const uint32_t min_cp[5] = { 0, 0, 0x80, 0x800, 0x10000 };
    size_t i = 0, o = 0, len, k;
    uint32_t cp;

    while (i < n) {
        unsigned char c = (unsigned char)s[i];
        if (c < 0x80) {
            cp = c;
            len = 1;
        } else if ((c & 0xE0) == 0xC0) {
            cp = c & 0x1F;
            len = 2;
        } else if ((c & 0xF0) == 0xE0) {
            cp = c & 0x0F;
            len = 3;
        } else if ((c & 0xF8) == 0xF0) {
            cp = c & 0x07;
            len = 4;
        } else {
            cp = 0xFFFD;
            len = 1;
        }
        for (k = 1; k < len; k++) {
            if (i + k >= n || ((unsigned char)s[i + k] & 0xC0) != 0x80) {
                cp = 0xFFFD;
                len = k;
                break;
            }
            cp = cp << 6 | ((unsigned char)s[i + k] & 0x3F);
        }
        if (len > 1 && (cp < min_cp[len] || cp > 0x10FFFF || (cp >= 0xD800 && cp <= 0xDFFF)))
            cp = 0xFFFD;
        i += len;
        if (cp >= 0x10000) {
            if (o + 2 > cap - 1)
                break;
            out[o++] = (uint16_t)(0xD800 + ((cp - 0x10000) >> 10));
            out[o++] = (uint16_t)(0xDC00 + ((cp - 0x10000) & 0x3FF));
        } else {
            if (o + 1 > cap - 1)
                break;
            out[o++] = (uint16_t)cp;
        }
    }
    out[o] = 0;
}

static void fill_info(BLUETOOTH_DEVICE_INFO *info, const char *buf, const device_t *d)
{
    memset(info, 0, sizeof(*info));
    info->dwSize = sizeof(*info);
    info->Address = d->address;
    info->fRemembered = d->remembered;
    info->fAuthenticated = d->authenticated;
    utf8_to_utf16(buf + d->name, d->name_len, info->szName,
                  sizeof(info->szName) / sizeof(info->szName[0]));
}

EXPORT void *BluetoothFindFirstRadio(const BLUETOOTH_FIND_RADIO_PARAMS *p, void **phRadio)
{
    if (!p || p->dwSize != sizeof(*p) || !phRadio)
        return NULL;
    *phRadio = &radio_token;
    return &radio_find_token;
}

EXPORT int BluetoothFindNextRadio(void *hFind, void **phRadio)
{
    (void)hFind;
    (void)phRadio;
    return 0;
}

EXPORT int BluetoothFindRadioClose(void *hFind)
{
    (void)hFind;
    return 1;
}

EXPORT void *BluetoothFindFirstDevice(const BLUETOOTH_DEVICE_SEARCH_PARAMS *p,
                                      BLUETOOTH_DEVICE_INFO *info)
{
    char *buf;
    size_t len, n, i;
    device_t *devs;
    device_find_t *h;

    if (!p || p->dwSize != sizeof(*p) || !info || info->dwSize != sizeof(*info))
        return NULL;
    n = load_devices(&buf, &len, &devs);
    h = malloc(sizeof(*h) + (n ? n : 1) * sizeof(BLUETOOTH_DEVICE_INFO));
    if (h) {
        h->count = 0;
        h->next = 1;
        for (i = 0; i < n; i++) {
            const device_t *d = &devs[i];
            /* the file has no connected flag: fReturnConnected adds nothing */
            if ((p->fReturnAuthenticated && d->authenticated)
                || (p->fReturnRemembered && d->remembered)
                || (p->fReturnUnknown && !d->remembered && !d->authenticated))
                fill_info(&h->items[h->count++], buf, d);
        }
        if (h->count) {
            *info = h->items[0];
        } else {
            free(h);
            h = NULL;
        }
    }
    free(devs);
    free(buf);
    return h;
}

EXPORT int BluetoothFindNextDevice(void *hFind, BLUETOOTH_DEVICE_INFO *info)
{
    device_find_t *h = hFind;

    if (!h || !info || info->dwSize != sizeof(*info) || h->next >= h->count)
        return 0;
    *info = h->items[h->next++];
    return 1;
}

EXPORT int BluetoothFindDeviceClose(void *hFind)
{
    if (!hFind)
        return 0;
    free(hFind);
    return 1;
}

EXPORT uint32_t BluetoothAuthenticateDevice(void *hwndParent, void *hRadio,
                                            BLUETOOTH_DEVICE_INFO *info,
                                            const uint16_t *passkey, uint32_t passkeyLength)
{
    char *buf;
    size_t len, n, i;
    device_t *devs;
    uint32_t rc = ERROR_NOT_FOUND;

    (void)hwndParent;
    (void)hRadio;
    (void)passkey;
    (void)passkeyLength;
    if (!info)
        return ERROR_INVALID_PARAMETER;
    n = load_devices(&buf, &len, &devs);
    for (i = 0; i < n; i++) {
        if (devs[i].address == info->Address) {
            devs[i].remembered = devs[i].authenticated = 1;
            if (save_device(buf, len, &devs[i])) {
                info->fRemembered = info->fAuthenticated = 1;
                rc = ERROR_SUCCESS;
            } else {
                rc = ERROR_WRITE_FAULT;
            }
            break;
        }
    }
    free(devs);
    free(buf);
    return rc;
}

EXPORT uint32_t BluetoothRemoveDevice(const uint64_t *address)
{
    char *buf;
    size_t len, n, i;
    device_t *devs;
    uint32_t rc = ERROR_NOT_FOUND;

    if (!address)
        return ERROR_INVALID_PARAMETER;
    n = load_devices(&buf, &len, &devs);
    for (i = 0; i < n; i++) {
        if (devs[i].address == *address && (devs[i].remembered || devs[i].authenticated)) {
            devs[i].remembered = devs[i].authenticated = 0;
            rc = save_device(buf, len, &devs[i]) ? ERROR_SUCCESS : ERROR_WRITE_FAULT;
            break;
        }
    }
    free(devs);
    free(buf);
    return rc;
}
