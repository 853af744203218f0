/*
 * rp1210.c - stand-in for an RP1210 vehicle-bus adapter, its vendor driver
 * DLL and the vehicle bus behind it, so that AdapterTool can be built and
 * tested on Linux under Mono.
 *
 * Tests copy the built librp1210.so to "<VendorID>.dll" (e.g. DLA332.dll);
 * the C# side dlopen()s it and binds the RP1210_* exports with dlsym().
 *
 * The bus is described by a text file next to the library: the library finds
 * its own path with dladdr() and replaces the extension by ".bus"
 * (./DLA332.dll -> ./DLA332.bus).  The file is re-read at every
 * RP1210_ClientConnect.  Format: one "key value" per line, blank lines and
 * '#' lines ignored; "ecu N", "mid N" and "adapter" start a block:
 *
 *     device 1                      adapter device ids (any number of lines)
 *     channels 2                    J1939 channels (default 1); a J1939
 *                                   connect string may name "Channel=N"
 *                                   up to it.  Every channel sees this bus
 *     autobaud 1500                 ms a J1939 client takes to detect the
 *                                   bus speed (default 0); until then its
 *                                   speed reads as all NULs
 *     ecu 0                         J1939 source address
 *     name 0123456789ABCDEF         address-claim NAME (8 bytes, hex)
 *     comp MAKE*MODEL*SERIAL*       component id
 *     soft SW01*SW02*               software id fields
 *     vin 1XKYDP9X1HJ123456         VIN
 *     mid 128                       J1587 MID; comp, soft, vin as above;
 *                                   broadcast on J1708 and on PLC (J2497)
 *     adapter                       wireless side of the adapter
 *     name / firmware / wifimac / wifidriver / btmac / btdriver /
 *     module (type byte) / security (factory-default security byte)
 *
 * Everything the bus says comes from that file; answers are computed.
 * All state is static (the library is linked -z nodelete) and guarded by
 * one mutex.  Bus traffic is generated lazily in RP1210_ReadMessage.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* RP1210 error codes */
#define ERR_INVALID_CLIENT_ID       129
#define ERR_CLIENT_AREA_FULL        130
#define ERR_INVALID_DEVICE          134
#define ERR_INVALID_PROTOCOL        136
#define ERR_MESSAGE_TOO_LONG        141
#define ERR_COMMAND_NOT_SUPPORTED   143
#define ERR_INVALID_COMMAND         144
#define ERR_CODE_NOT_FOUND          154
#define ERR_INVALID_IOCTL_ID        600
#define ERR_NULL_PARAMETER          601

/* limits */
#define MAX_DEVICES     64
#define MAX_ECUS        32
#define MAX_MIDS        32
#define MAX_CLIENTS     16
#define MAX_QUEUE       1024
#define MAX_TEXT        1024
#define MAX_J1939_DATA  1785
#define BROADCAST_MS    100

enum { PROTO_NONE = 0, PROTO_J1939, PROTO_J1708, PROTO_WIRELESS };

/* items of an ECU (J1939) or MID (J1708) */
typedef struct {
    int addr;
    int has_name, has_comp, has_soft, has_vin;
    uint8_t name[8];
    char comp[MAX_TEXT];
    char soft[MAX_TEXT];
    char vin[MAX_TEXT];
} node_t;

typedef struct {
    int present;
    char name[MAX_TEXT];
    char firmware[MAX_TEXT];
    uint8_t wifimac[6];
    char wifidriver[MAX_TEXT];
    uint8_t btmac[6];
    char btdriver[MAX_TEXT];
    uint8_t module;
    uint8_t security;
} adapter_t;

/* one queued message: timestamp, echo flag and payload (without echo byte) */
typedef struct {
    uint32_t ts;
    uint8_t echo;
    uint16_t len;
    uint8_t data[];
} qmsg_t;

typedef struct {
    int in_use;
    int proto;
    int echo;
    uint32_t rx_count;
    uint32_t tx_count;
    uint64_t last_broadcast;
    uint64_t connected_at;
    qmsg_t *queue[MAX_QUEUE];
    int q_head;     /* index of oldest */
    int q_count;
} client_t;

/* wireless settings record (350 bytes) */
#define WS_NAME      0      /* 33 */
#define WS_SSID      33     /* 33 */
#define WS_SECURITY  66
#define WS_KEYTYPE   67
#define WS_KEYLEN    68     /* 2, LE */
#define WS_KEY       70     /* 256 */
#define WS_MODE      326
#define WS_CHANNEL   327
#define WS_REGION    328
#define WS_APIP      329    /* 4 */
#define WS_DHCP      333
#define WS_STAIP     334    /* 4 */
#define WS_GATEWAY   338    /* 4 */
#define WS_DNS       342    /* 4 */
#define WS_SUBNET    346    /* 4 */
#define WS_SIZE      350
#define WS_NAME_LEN  33

#define MACVER_SIZE  239    /* 33 + 128 + 6 + 33 + 6 + 33 */

/* Ioctl structures */
typedef struct { uint32_t Parameter; uint32_t Value; } SCONFIG;
typedef struct { uint32_t NumOfParams; SCONFIG *ConfigPtr; } SCONFIG_LIST;
#pragma pack(push, 1)
typedef struct { uint32_t NumOfParams; void *StatusPtr; } SBUSSTAT_LIST;
#pragma pack(pop)
typedef struct { uint32_t ParameterID; uint32_t Value; } SBUSSTAT;
typedef struct { uint32_t NumOfBytes; uint8_t *BytePtr; } SBYTE_ARRAY;

#define IOCTL_GET_CONFIG          1u
#define IOCTL_SET_CONFIG          2u
#define IOCTL_GET_BUS_STATS       0x10000u
#define IOCTL_CLEAR_BUS_STATS     0x10001u
#define IOCTL_SELECT_DEVICE       0x30001u
#define IOCTL_GET_SELECTED_DEVICE 0x30002u

#define PARAM_BT_PAIRING          0x10003u
#define PARAM_DEVICE_RESET        0x10004u

#define STAT_MSGS_READ            1u
#define STAT_MSGS_SENT            2u

#define PGN_REQUEST     0xEA00u
#define PGN_ADDR_CLAIM  0xEE00u
#define PGN_COMP_ID     0xFEEBu
#define PGN_SOFT_ID     0xFEDAu
#define PGN_VIN         0xFEECu
#define PGN_BROADCAST   0xFEF1u

/* ---- state ---- */
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static uint64_t g_load_ms;
static int g_load_set;

static int g_devices[MAX_DEVICES];
static int g_num_devices;
static int g_channels;
static int g_autobaud_ms;
static node_t g_ecus[MAX_ECUS];
static int g_num_ecus;
static node_t g_mids[MAX_MIDS];
static int g_num_mids;
static adapter_t g_adapter;

static uint8_t g_settings[WS_SIZE];
static int g_settings_init;
static uint32_t g_bt_pairing;
static uint32_t g_reset_count;
static char g_selected_device[256];

static client_t g_clients[MAX_CLIENTS];

/* ---- time ---- */
static uint64_t mono_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u;
}

__attribute__((constructor))
static void rp1210_init(void)
{
    pthread_mutex_lock(&g_lock);
    if (!g_load_set) {
        g_load_ms = mono_ms();
        g_load_set = 1;
    }
    pthread_mutex_unlock(&g_lock);
}

static uint64_t now_ms(void)
{
    if (!g_load_set) {
        g_load_ms = mono_ms();
        g_load_set = 1;
    }
    return mono_ms() - g_load_ms;
}

/* ---- bus file ---- */
static void copy_text(char *dst, size_t cap, const char *src)
{
    size_t n = strlen(src);
    if (n >= cap)
        n = cap - 1;
    memcpy(dst, src, n);
    dst[n] = '\0';
}

static int hex_val(int c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* parse hex digits (separators ignored) into out[n]; 1 on success */
static int parse_hex_bytes(const char *s, uint8_t *out, int n)
{
    int got = 0, half = -1;
    for (; *s && got < n; s++) {
        int v = hex_val((unsigned char)*s);
        if (v < 0)
            continue;
        if (half < 0) {
            half = v;
        } else {
            out[got++] = (uint8_t)(half << 4 | v);
            half = -1;
        }
    }
    return got == n;
}

static void put_padded(uint8_t *dst, size_t width, const char *src)
{
    size_t n = strnlen(src, width - 1);
    memset(dst, 0, width);
    memcpy(dst, src, n);
}

static void factory_defaults(uint8_t *rec)
{
    memset(rec, 0, WS_SIZE);
    if (g_adapter.present) {
        put_padded(rec + WS_NAME, WS_NAME_LEN, g_adapter.name);
        put_padded(rec + WS_SSID, WS_NAME_LEN, g_adapter.name);
        rec[WS_SECURITY] = g_adapter.security;
    }
    rec[WS_KEYTYPE] = 0;
    rec[WS_KEYLEN] = 0;
    rec[WS_KEYLEN + 1] = 0;
    rec[WS_MODE] = 0;
    rec[WS_CHANNEL] = 6;
    rec[WS_REGION] = 0;
    rec[WS_DHCP] = 1;
}

static void bus_path(char *out, size_t cap)
{
    Dl_info info;
    out[0] = '\0';
    if (!dladdr((void *)&bus_path, &info) || !info.dli_fname)
        return;
    copy_text(out, cap, info.dli_fname);
    char *slash = strrchr(out, '/');
    char *dot = strrchr(slash ? slash : out, '.');
    if (dot && dot != (slash ? slash + 1 : out))
        *dot = '\0';
    if (strlen(out) + 5 < cap)
        strcat(out, ".bus");
    else
        out[0] = '\0';
}

/* (Re)read the bus file; returns 1 if it was read. */
static int load_bus(void)
{
    char path[4096];
    char line[4096];
    enum { B_NONE, B_ECU, B_MID, B_ADAPTER } block = B_NONE;
    node_t *cur = NULL;

    g_num_devices = 0;
    g_channels = 1;
    g_autobaud_ms = 0;
    g_num_ecus = 0;
    g_num_mids = 0;
    memset(&g_adapter, 0, sizeof g_adapter);

    bus_path(path, sizeof path);
    if (!path[0])
        return 0;
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;

    while (fgets(line, sizeof line, f)) {
        size_t len = strlen(line);
        if (len == sizeof line - 1 && line[len - 1] != '\n') {
            /* overlong line: drop the rest */
            int c;
            while ((c = fgetc(f)) != EOF && c != '\n')
                ;
        }
        /* strip trailing newline / whitespace */
        while (len > 0 && isspace((unsigned char)line[len - 1]))
            line[--len] = '\0';
        char *p = line;
        while (isspace((unsigned char)*p))
            p++;
        if (*p == '\0' || *p == '#')
            continue;
        /* key */
        char *key = p;
        while (*p && !isspace((unsigned char)*p))
            p++;
        if (*p)
            *p++ = '\0';
        while (isspace((unsigned char)*p))
            p++;
        char *val = p;
        /* trailing "   # comment" (whitespace then '#') is a comment */
        for (char *q = val; *q; q++) {
            if (*q == '#' && q > val && isspace((unsigned char)q[-1])) {
                *q = '\0';
                break;
            }
        }
        len = strlen(val);
        while (len > 0 && isspace((unsigned char)val[len - 1]))
            val[--len] = '\0';

        if (!strcasecmp(key, "device")) {
            if (g_num_devices < MAX_DEVICES)
                g_devices[g_num_devices++] = (int)strtol(val, NULL, 0);
        } else if (!strcasecmp(key, "channels")) {
            g_channels = (int)strtol(val, NULL, 0);
        } else if (!strcasecmp(key, "autobaud")) {
            g_autobaud_ms = (int)strtol(val, NULL, 0);
        } else if (!strcasecmp(key, "ecu")) {
            block = B_ECU;
            cur = NULL;
            if (g_num_ecus < MAX_ECUS) {
                cur = &g_ecus[g_num_ecus++];
                memset(cur, 0, sizeof *cur);
                cur->addr = (int)strtol(val, NULL, 0) & 0xFF;
            }
        } else if (!strcasecmp(key, "mid")) {
            block = B_MID;
            cur = NULL;
            if (g_num_mids < MAX_MIDS) {
                cur = &g_mids[g_num_mids++];
                memset(cur, 0, sizeof *cur);
                cur->addr = (int)strtol(val, NULL, 0) & 0xFF;
            }
        } else if (!strcasecmp(key, "adapter")) {
            block = B_ADAPTER;
            cur = NULL;
            g_adapter.present = 1;
        } else if (block == B_ECU || block == B_MID) {
            if (!cur)
                continue;
            if (!strcasecmp(key, "name") && block == B_ECU) {
                cur->has_name = parse_hex_bytes(val, cur->name, 8);
            } else if (!strcasecmp(key, "comp")) {
                copy_text(cur->comp, sizeof cur->comp, val);
                cur->has_comp = 1;
            } else if (!strcasecmp(key, "soft")) {
                copy_text(cur->soft, sizeof cur->soft, val);
                cur->has_soft = 1;
            } else if (!strcasecmp(key, "vin")) {
                copy_text(cur->vin, sizeof cur->vin, val);
                cur->has_vin = 1;
            }
        } else if (block == B_ADAPTER) {
            if (!strcasecmp(key, "name"))
                copy_text(g_adapter.name, sizeof g_adapter.name, val);
            else if (!strcasecmp(key, "firmware"))
                copy_text(g_adapter.firmware, sizeof g_adapter.firmware, val);
            else if (!strcasecmp(key, "wifimac"))
                parse_hex_bytes(val, g_adapter.wifimac, 6);
            else if (!strcasecmp(key, "wifidriver"))
                copy_text(g_adapter.wifidriver, sizeof g_adapter.wifidriver, val);
            else if (!strcasecmp(key, "btmac"))
                parse_hex_bytes(val, g_adapter.btmac, 6);
            else if (!strcasecmp(key, "btdriver"))
                copy_text(g_adapter.btdriver, sizeof g_adapter.btdriver, val);
            else if (!strcasecmp(key, "module"))
                g_adapter.module = (uint8_t)strtol(val, NULL, 0);
            else if (!strcasecmp(key, "security"))
                g_adapter.security = (uint8_t)strtol(val, NULL, 0);
        }
    }
    fclose(f);

    if (g_adapter.present && !g_settings_init) {
        factory_defaults(g_settings);
        g_settings_init = 1;
    }
    return 1;
}

/* ---- clients and queues ---- */
static client_t *get_client(int16_t id)
{
    if (id < 1 || id > MAX_CLIENTS)
        return NULL;
    client_t *c = &g_clients[id - 1];
    return c->in_use ? c : NULL;
}

static int is_bus_client(const client_t *c)
{
    return c && (c->proto == PROTO_J1939 || c->proto == PROTO_J1708);
}

static void queue_clear(client_t *c)
{
    while (c->q_count > 0) {
        free(c->queue[c->q_head]);
        c->queue[c->q_head] = NULL;
        c->q_head = (c->q_head + 1) % MAX_QUEUE;
        c->q_count--;
    }
    c->q_head = 0;
}

static void queue_push(client_t *c, int echo, const uint8_t *data, size_t len)
{
    qmsg_t *m = malloc(sizeof *m + len);
    if (!m)
        return;
    m->ts = (uint32_t)now_ms();
    m->echo = (uint8_t)echo;
    m->len = (uint16_t)len;
    memcpy(m->data, data, len);
    if (c->q_count == MAX_QUEUE) {      /* drop oldest */
        free(c->queue[c->q_head]);
        c->queue[c->q_head] = NULL;
        c->q_head = (c->q_head + 1) % MAX_QUEUE;
        c->q_count--;
    }
    c->queue[(c->q_head + c->q_count) % MAX_QUEUE] = m;
    c->q_count++;
}

/* build a J1939 message body (PGN, priority, SA, DA, data) and queue it */
static void queue_j1939(client_t *c, int echo, uint32_t pgn, int prio, int sa,
                        int da, const uint8_t *data, size_t n)
{
    uint8_t buf[6 + MAX_J1939_DATA];
    if (n > MAX_J1939_DATA)
        n = MAX_J1939_DATA;
    buf[0] = (uint8_t)(pgn & 0xFF);
    buf[1] = (uint8_t)((pgn >> 8) & 0xFF);
    buf[2] = (uint8_t)((pgn >> 16) & 0xFF);
    buf[3] = (uint8_t)(prio & 0x07);
    buf[4] = (uint8_t)sa;
    buf[5] = (uint8_t)da;
    if (n)
        memcpy(buf + 6, data, n);
    queue_push(c, echo, buf, 6 + n);
}

/* queue a message from the bus to every connected J1939 client */
static void bus_j1939_to_all(uint32_t pgn, int sa, const uint8_t *data, size_t n)
{
    for (int i = 0; i < MAX_CLIENTS; i++)
        if (g_clients[i].in_use && g_clients[i].proto == PROTO_J1939)
            queue_j1939(&g_clients[i], 0, pgn, 6, sa, 0xFF, data, n);
}

/* J1708: MID, PID, n, [MID,] chars */
static void queue_j1708_item(client_t *c, int mid, int pid, const char *text,
                             int with_mid)
{
    uint8_t buf[4 + 255];
    size_t n = strlen(text);
    size_t maxn = with_mid ? 254 : 255;
    size_t k = 0;
    if (n > maxn)
        n = maxn;
    buf[k++] = (uint8_t)mid;
    buf[k++] = (uint8_t)pid;
    buf[k++] = (uint8_t)(with_mid ? n + 1 : n);
    if (with_mid)
        buf[k++] = (uint8_t)mid;
    memcpy(buf + k, text, n);
    queue_push(c, 0, buf, k + n);
}

static void maybe_broadcast(client_t *c)
{
    uint64_t now = now_ms();
    if (now - c->last_broadcast < BROADCAST_MS)
        return;
    c->last_broadcast = now;
    if (c->proto == PROTO_J1939) {
        uint8_t ff[8];
        memset(ff, 0xFF, sizeof ff);
        for (int i = 0; i < g_num_ecus; i++)
            queue_j1939(c, 0, PGN_BROADCAST, 6, g_ecus[i].addr, 0xFF, ff, 8);
    } else if (c->proto == PROTO_J1708) {
        for (int i = 0; i < g_num_mids; i++) {
            const node_t *m = &g_mids[i];
            if (m->has_soft)
                queue_j1708_item(c, m->addr, 234, m->soft, 0);
            if (m->has_vin)
                queue_j1708_item(c, m->addr, 237, m->vin, 0);
            if (m->has_comp)
                queue_j1708_item(c, m->addr, 243, m->comp, 1);
        }
    }
}

/* an ECU answers a request for a PGN if it has the item */
static void ecu_answer(const node_t *e, uint32_t req)
{
    uint8_t data[MAX_J1939_DATA];
    size_t n;

    if ((req & 0x3FF00u) == PGN_ADDR_CLAIM) {
        if (e->has_name)
            bus_j1939_to_all(PGN_ADDR_CLAIM, e->addr, e->name, 8);
    } else if (req == PGN_COMP_ID) {
        if (e->has_comp) {
            n = strlen(e->comp);
            if (n > MAX_J1939_DATA)
                n = MAX_J1939_DATA;
            memcpy(data, e->comp, n);
            bus_j1939_to_all(PGN_COMP_ID, e->addr, data, n);
        }
    } else if (req == PGN_SOFT_ID) {
        if (e->has_soft) {
            int fields = 0;
            for (const char *s = e->soft; *s; s++)
                if (*s == '*')
                    fields++;
            n = strlen(e->soft);
            if (n > MAX_J1939_DATA - 1)
                n = MAX_J1939_DATA - 1;
            data[0] = (uint8_t)fields;
            memcpy(data + 1, e->soft, n);
            bus_j1939_to_all(PGN_SOFT_ID, e->addr, data, n + 1);
        }
    } else if (req == PGN_VIN) {
        if (e->has_vin) {
            n = strlen(e->vin);
            if (n > MAX_J1939_DATA - 1)
                n = MAX_J1939_DATA - 1;
            memcpy(data, e->vin, n);
            data[n] = '*';
            bus_j1939_to_all(PGN_VIN, e->addr, data, n + 1);
        }
    }
}

/* ---- exports ---- */
EXPORT int16_t RP1210_ClientConnect(void *hwnd, int16_t nDeviceID,
                                    const char *fpchProtocol,
                                    int32_t lTxBufferSize,
                                    int32_t lRcvBufferSize,
                                    int16_t nIsAppPacketizingIncomingMsgs)
{
    (void)hwnd;
    (void)lTxBufferSize;
    (void)lRcvBufferSize;
    (void)nIsAppPacketizingIncomingMsgs;
    int16_t ret;

    pthread_mutex_lock(&g_lock);
    now_ms();
    if (!load_bus()) {
        ret = ERR_INVALID_DEVICE;
        goto out;
    }
    int found = 0;
    for (int i = 0; i < g_num_devices; i++)
        if (g_devices[i] == nDeviceID)
            found = 1;
    if (!found) {
        ret = ERR_INVALID_DEVICE;
        goto out;
    }

    int proto = PROTO_NONE;
    if (fpchProtocol) {
        char name[64];
        size_t n = strcspn(fpchProtocol, ":");
        if (n < sizeof name) {
            memcpy(name, fpchProtocol, n);
            name[n] = '\0';
            const char *chan = strcasestr(fpchProtocol + n, "Channel=");
            int channel = chan ? (int)strtol(chan + 8, NULL, 10) : 1;
            if (!strcasecmp(name, "J1939") && channel >= 1 && channel <= g_channels)
                proto = PROTO_J1939;
            else if (!strcasecmp(name, "J1708") || !strcasecmp(name, "PLC"))
                proto = PROTO_J1708;
            else if (!strcasecmp(name, "WIRELESS_CONFIG"))
                proto = PROTO_WIRELESS;
        }
    }
    if (proto == PROTO_NONE) {
        ret = ERR_INVALID_PROTOCOL;
        goto out;
    }
    if (proto == PROTO_WIRELESS && !g_adapter.present) {
        ret = ERR_INVALID_DEVICE;
        goto out;
    }

    ret = ERR_CLIENT_AREA_FULL;
    for (int i = 0; i < MAX_CLIENTS; i++) {
        client_t *c = &g_clients[i];
        if (c->in_use)
            continue;
        queue_clear(c);
        c->in_use = 1;
        c->proto = proto;
        c->echo = 0;
        c->rx_count = 0;
        c->tx_count = 0;
        c->last_broadcast = now_ms();
        c->connected_at = c->last_broadcast;
        ret = (int16_t)(i + 1);
        break;
    }
out:
    pthread_mutex_unlock(&g_lock);
    return ret;
}

EXPORT int16_t RP1210_ClientDisconnect(int16_t nClientID)
{
    int16_t ret = 0;
    pthread_mutex_lock(&g_lock);
    client_t *c = get_client(nClientID);
    if (!c) {
        ret = ERR_INVALID_CLIENT_ID;
    } else {
        queue_clear(c);
        memset(c, 0, sizeof *c);
    }
    pthread_mutex_unlock(&g_lock);
    return ret;
}

EXPORT int16_t RP1210_SendMessage(int16_t nClientID, const uint8_t *msg,
                                  int16_t nMessageSize,
                                  int16_t nNotifyStatusOnTx,
                                  int16_t nBlockOnSend)
{
    (void)nNotifyStatusOnTx;
    (void)nBlockOnSend;
    int16_t ret = 0;

    pthread_mutex_lock(&g_lock);
    client_t *c = get_client(nClientID);
    if (!c) {
        ret = ERR_INVALID_CLIENT_ID;
        goto out;
    }
    if (!msg) {
        ret = ERR_NULL_PARAMETER;
        goto out;
    }
    if (c->proto == PROTO_J1939) {
        if (nMessageSize < 6 || nMessageSize > 6 + MAX_J1939_DATA) {
            ret = ERR_MESSAGE_TOO_LONG;
            goto out;
        }
        uint32_t pgn = msg[0] | (uint32_t)msg[1] << 8 | (uint32_t)msg[2] << 16;
        int prio = msg[3] & 0x07;
        int sa = msg[4], da = msg[5];
        const uint8_t *data = msg + 6;
        size_t n = (size_t)nMessageSize - 6;

        c->tx_count++;
        if (c->echo)
            queue_j1939(c, 1, pgn, prio, sa, da, data, n);

        if ((pgn & 0x3FF00u) == PGN_REQUEST && n >= 3) {
            uint32_t req = data[0] | (uint32_t)data[1] << 8 |
                           (uint32_t)data[2] << 16;
            for (int i = 0; i < g_num_ecus; i++)
                if (da == 0xFF || g_ecus[i].addr == da)
                    ecu_answer(&g_ecus[i], req);
        }
    } else {
        if (nMessageSize < 0) {
            ret = ERR_MESSAGE_TOO_LONG;
            goto out;
        }
        c->tx_count++;
    }
out:
    pthread_mutex_unlock(&g_lock);
    return ret;
}

EXPORT int16_t RP1210_ReadMessage(int16_t nClientID, uint8_t *buf,
                                  int16_t nBufferSize, int16_t nBlockOnRead)
{
    (void)nBlockOnRead;
    int16_t ret = 0;

    pthread_mutex_lock(&g_lock);
    client_t *c = get_client(nClientID);
    if (!c) {
        ret = -ERR_INVALID_CLIENT_ID;
        goto out;
    }
    if (!buf) {
        ret = -ERR_NULL_PARAMETER;
        goto out;
    }
    if (is_bus_client(c))
        maybe_broadcast(c);
    if (c->q_count == 0)
        goto out;

    qmsg_t *m = c->queue[c->q_head];
    int total = 4 + (c->echo ? 1 : 0) + m->len;
    if (total > nBufferSize || total > 32767) {
        ret = -ERR_MESSAGE_TOO_LONG;
        goto out;
    }
    int k = 0;
    buf[k++] = (uint8_t)(m->ts >> 24);
    buf[k++] = (uint8_t)(m->ts >> 16);
    buf[k++] = (uint8_t)(m->ts >> 8);
    buf[k++] = (uint8_t)m->ts;
    if (c->echo)
        buf[k++] = m->echo;
    memcpy(buf + k, m->data, m->len);

    free(m);
    c->queue[c->q_head] = NULL;
    c->q_head = (c->q_head + 1) % MAX_QUEUE;
    c->q_count--;
    c->rx_count++;
    ret = (int16_t)total;
out:
    pthread_mutex_unlock(&g_lock);
    return ret;
}

static int16_t put_speed(uint8_t *buf, int16_t size, const char *speed)
{
    size_t n = strlen(speed);
    if (!buf)
        return ERR_NULL_PARAMETER;
    if (size < (int16_t)n)
        return ERR_MESSAGE_TOO_LONG;
    memset(buf, 0, (size_t)size);
    memcpy(buf, speed, n);
    return 0;
}

EXPORT int16_t RP1210_SendCommand(int16_t nCommandNumber, int16_t nClientID,
                                  uint8_t *buf, int16_t nMessageSize)
{
    int16_t ret = 0;

    pthread_mutex_lock(&g_lock);
    client_t *c = get_client(nClientID);
    if (!c) {
        ret = ERR_INVALID_CLIENT_ID;
        goto out;
    }

    if (is_bus_client(c)) {
        switch (nCommandNumber) {
        case 3:     /* SetAllFilterStatesToPass */
        case 4:     /* SetMessageFilteringForJ1939 */
        case 5:     /* SetMessageFilteringForCAN */
        case 7:     /* SetMessageFilteringForJ1708 */
        case 18:    /* SetMessageReceive */
        case 19:    /* ProtectJ1939Address */
            ret = 0;
            break;
        case 16:    /* EchoTransmittedMessages */
            if (!buf)
                ret = ERR_NULL_PARAMETER;
            else if (nMessageSize < 1)
                ret = ERR_MESSAGE_TOO_LONG;
            else
                c->echo = buf[0] ? 1 : 0;
            break;
        case 45:    /* GetProtocolConnectionSpeed */
            ret = put_speed(buf, nMessageSize, c->proto != PROTO_J1939 ? "9600"
                            : now_ms() - c->connected_at < (uint64_t)g_autobaud_ms ? "" : "250000");
            break;
        default:
            ret = ERR_COMMAND_NOT_SUPPORTED;
            break;
        }
        goto out;
    }

    /* WIRELESS_CONFIG client */
    if (!g_settings_init) {
        factory_defaults(g_settings);
        g_settings_init = 1;
    }
    switch (nCommandNumber) {
    case 304:   /* read settings */
        if (!buf)
            ret = ERR_NULL_PARAMETER;
        else if (nMessageSize < 2 + WS_SIZE)
            ret = ERR_MESSAGE_TOO_LONG;
        else {
            buf[0] = (uint8_t)(WS_SIZE & 0xFF);
            buf[1] = (uint8_t)(WS_SIZE >> 8);
            memcpy(buf + 2, g_settings, WS_SIZE);
        }
        break;
    case 306:   /* reset to factory defaults */
        factory_defaults(g_settings);
        break;
    case 307:   /* write settings */
        if (!buf)
            ret = ERR_NULL_PARAMETER;
        else if (nMessageSize < WS_SIZE)
            ret = ERR_MESSAGE_TOO_LONG;
        else
            memcpy(g_settings, buf, WS_SIZE);
        break;
    case 308:   /* module type */
        if (!buf)
            ret = ERR_NULL_PARAMETER;
        else
            buf[0] = g_adapter.module;
        break;
    case 310: { /* MAC addresses and versions */
        if (!buf) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        if (nMessageSize < 2 + MACVER_SIZE) {
            ret = ERR_MESSAGE_TOO_LONG;
            break;
        }
        char devname[WS_NAME_LEN];
        memcpy(devname, g_settings + WS_NAME, WS_NAME_LEN);
        devname[WS_NAME_LEN - 1] = '\0';
        uint8_t *p = buf;
        *p++ = (uint8_t)(MACVER_SIZE & 0xFF);
        *p++ = (uint8_t)(MACVER_SIZE >> 8);
        put_padded(p, 33, devname);               p += 33;
        put_padded(p, 128, g_adapter.firmware);   p += 128;
        memcpy(p, g_adapter.wifimac, 6);          p += 6;
        put_padded(p, 33, g_adapter.wifidriver);  p += 33;
        memcpy(p, g_adapter.btmac, 6);            p += 6;
        put_padded(p, 33, g_adapter.btdriver);
        break;
    }
    default:
        ret = ERR_COMMAND_NOT_SUPPORTED;
        break;
    }
out:
    pthread_mutex_unlock(&g_lock);
    return ret;
}

EXPORT int16_t RP1210_GetErrorMsg(int16_t errorCode, char *fpchDescription)
{
    const char *text;
    int16_t ret = 0;

    switch (errorCode) {
    case ERR_INVALID_CLIENT_ID:     text = "Invalid client ID"; break;
    case ERR_CLIENT_AREA_FULL:      text = "Maximum number of clients connected"; break;
    case ERR_INVALID_DEVICE:        text = "Invalid device"; break;
    case ERR_INVALID_PROTOCOL:      text = "Invalid or unsupported protocol"; break;
    case ERR_MESSAGE_TOO_LONG:      text = "Message too long (or buffer too small)"; break;
    case ERR_COMMAND_NOT_SUPPORTED: text = "Command not supported"; break;
    case ERR_INVALID_COMMAND:       text = "Invalid command"; break;
    case ERR_INVALID_IOCTL_ID:      text = "Invalid IOCTL ID"; break;
    case ERR_NULL_PARAMETER:        text = "NULL parameter"; break;
    default:
        text = "Unknown error code";
        ret = ERR_CODE_NOT_FOUND;
        break;
    }
    if (!fpchDescription)
        return ERR_NULL_PARAMETER;
    copy_text(fpchDescription, 80, text);
    return ret;
}

EXPORT int16_t RP1210_Ioctl(int16_t nClientID, uint32_t nIoctlID,
                            void *pInput, void *pOutput)
{
    int16_t ret = 0;
    client_t *c;

    pthread_mutex_lock(&g_lock);
    switch (nIoctlID) {
    case IOCTL_SET_CONFIG:
    case IOCTL_GET_CONFIG: {
        if (!get_client(nClientID)) {
            ret = ERR_INVALID_CLIENT_ID;
            break;
        }
        SCONFIG_LIST *list = (SCONFIG_LIST *)pInput;
        if (!list) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        if (list->NumOfParams && !list->ConfigPtr) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        /* validate everything first, then act */
        for (uint32_t i = 0; i < list->NumOfParams; i++) {
            uint32_t p = list->ConfigPtr[i].Parameter;
            if (!(p == PARAM_BT_PAIRING ||
                  (p == PARAM_DEVICE_RESET && nIoctlID == IOCTL_SET_CONFIG)))
                ret = ERR_INVALID_IOCTL_ID;
        }
        if (ret)
            break;
        for (uint32_t i = 0; i < list->NumOfParams; i++) {
            SCONFIG *s = &list->ConfigPtr[i];
            if (nIoctlID == IOCTL_SET_CONFIG) {
                if (s->Parameter == PARAM_BT_PAIRING)
                    g_bt_pairing = s->Value ? 1 : 0;
                else
                    g_reset_count++;
            } else {
                s->Value = g_bt_pairing;
            }
        }
        break;
    }
    case IOCTL_GET_BUS_STATS: {
        c = get_client(nClientID);
        if (!is_bus_client(c)) {
            ret = ERR_INVALID_CLIENT_ID;
            break;
        }
        SBUSSTAT_LIST *list = (SBUSSTAT_LIST *)pOutput;
        if (!list) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        uint32_t cap = list->NumOfParams;
        SBUSSTAT *st = (SBUSSTAT *)list->StatusPtr;
        if (cap && !st) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        SBUSSTAT all[2] = {
            { STAT_MSGS_READ, c->rx_count },
            { STAT_MSGS_SENT, c->tx_count },
        };
        uint32_t n = cap < 2 ? cap : 2;
        if (n)
            memcpy(st, all, n * sizeof all[0]);
        list->NumOfParams = n;
        break;
    }
    case IOCTL_CLEAR_BUS_STATS:
        c = get_client(nClientID);
        if (!c) {
            ret = ERR_INVALID_CLIENT_ID;
            break;
        }
        c->rx_count = 0;
        c->tx_count = 0;
        break;
    case IOCTL_SELECT_DEVICE: {
        SBYTE_ARRAY *a = (SBYTE_ARRAY *)pInput;
        if (!a || (a->NumOfBytes && !a->BytePtr)) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        size_t n = 0;
        while (n < a->NumOfBytes && n < sizeof g_selected_device - 1 &&
               a->BytePtr[n])
            n++;
        if (n)
            memcpy(g_selected_device, a->BytePtr, n);
        g_selected_device[n] = '\0';
        break;
    }
    case IOCTL_GET_SELECTED_DEVICE: {
        SBYTE_ARRAY *a = (SBYTE_ARRAY *)pOutput;
        if (!a || !a->BytePtr) {
            ret = ERR_NULL_PARAMETER;
            break;
        }
        size_t n = 0;
        if (a->NumOfBytes > 0) {
            n = strlen(g_selected_device);
            if (n > a->NumOfBytes - 1)
                n = a->NumOfBytes - 1;
            memcpy(a->BytePtr, g_selected_device, n);
            a->BytePtr[n] = '\0';
        }
        a->NumOfBytes = (uint32_t)n;
        break;
    }
    default:
        ret = ERR_INVALID_IOCTL_ID;
        break;
    }
    pthread_mutex_unlock(&g_lock);
    return ret;
}
