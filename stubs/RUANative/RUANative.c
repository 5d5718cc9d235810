/*
 * RUANative.c: a plain stand-in for the native reader driver RUANative_x64.dll and the card
 * reader behind it. It is not the driver: it keeps the state of one simulated reader in memory
 * and answers every entry point that melmelor's DllImports reach, computing each answer from the
 * arguments and that state. Built with gcc into an ELF file named RUANative_x64.dll, which Mono
 * loads from the program's folder (see RUANative.targets).
 *
 * Protocol: a response is one call of the response callback with alternating key/value strings
 * whose keys are RUAParameter names; size counts pointers. Every answer carries Command (the
 * Command enum name of the job) and ResponseCode (Success or Error, with ErrorCode on Error).
 * Commands other than discovery, connect and the file calls answer Error/CardReaderNotConnected
 * while no reader is connected.
 *
 * Card type of a transaction: sendCommand with Command=EMVStartTransaction reads the value of
 * AmountAuthorizedNumeric; its last hex digit modulo 4 picks the card the simulated customer
 * presents. For rua.Reader (which sends the amount as hex) that is amount % 4; for a decimal
 * string it is the last digit % 4:
 *   0 contact (ResponseType CONTACT_AMOUNT_DOL, then EMVTransactionData, EMVCompleteTransaction)
 *   1 contactless (CONTACTLESS_ONLINE_DOL, then EMVCompleteTransaction)
 *   2 swipe (MAGNETIC_CARD_DATA)      3 quick chip (CONTACT_QUICK_CHIP_RESPONSE_DOL)
 * The reader waits for the card on its own thread (PleaseInsertCard progress) before answering,
 * so nativeCancelLastCommand can end it with Error/CommandCancelled.
 *
 * Environment:
 *   RUANATIVE_CARD_DELAY_MS  how long EMVStartTransaction waits for the card (default 300)
 *   RUANATIVE_DROP_AFTER_MS  if set, the reader is lost this long after connecting: the connect
 *                            error callback gets "connection lost"
 *   RUANATIVE_KEYPAD         the keys the simulated customer types (PIN, ZIP, tip, menu choice;
 *                            default "1234")
 * Firmware/UNS files are text: one "fileName,fileVersion,intdate" line per file in the package.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef void (*P_cb)(int32_t msg, const char *additional);
typedef void (*R_cb)(const char **map, int32_t size);
typedef void (*V_cb)(void);
typedef void (*E_cb)(const char *msg);
typedef void (*DD_cb)(const char *name, const char *address, int32_t commType);
typedef void (*DP_cb)(int32_t current, int32_t total);
typedef void (*DE_cb)(int32_t error);
typedef void (*LED_cb)(const char **sequences);
typedef void (*L_cb)(const char *tag, const char *msg);

/* ProgressMessage members */
enum { CardInserted = 3, CommandSent = 5, PinEntryInProgress = 14, PleaseInsertCard = 16, PleaseRemoveCard = 17,
       SwipeDetected = 19, UpdatingFirmware = 23, TapDetected = 26, CardRemoved = 29, ProcessingTransaction = 38,
       Complete = 70, JsonProvisioningStart = 82, JsonProvisioningChunk = 83, JsonProvisioningEnd = 84 };
/* download error numbers (RUAErrorCodes) */
enum { DL_FILEPATH_WRONG = -4, DL_DEVICE_NOT_OPEN = -6, DL_UNS_CRC = -13, DL_CONTENT_ERROR = 102, DL_USER_CANCEL = 111 };
enum { CONTACT, CONTACTLESS, SWIPE, QUICKCHIP };
enum { USB = 2, BLUETOOTH = 0 };

typedef struct { char name[64], version[32]; unsigned intdate; } File;

static struct {
    pthread_mutex_t lock;
    int deviceType, connected, commType, session, logging, recording, txLogsOnly, loggedCommands;
    char name[64], address[64];
    E_cb onError;
    V_cb pairOk, pairConnected; LED_cb pairSequence; V_cb pairCancelled; int pairRound;
    P_cb progressSink; L_cb logD, logI, logE;
    unsigned commands, connects, swipes, insertions, taps, ksn, atc;
    char deviceLog[8192];
    /* configuration */
    int beep[3], contactless, backlight, timeoutMs, energySaver, shutDown, language, appSelection, iap, pls;
    int dol[6][32], dolCount[6], provisioned, e2ee[8], obfuscation, e2eSlot, rki;
    char aids[2][1024], keys[1024], rsa[512], screen[4][32], fw[3][32], expectedDol[256];
    char sessionKeys[8][2][48]; int sessionKeyCount;
    char vasIds[8][48], vasLog[512], vasError[64]; int vasCount, vasMode;
    int led[4], card[32], powered[32];
    File files[8]; int fileCount;
    /* the transaction: pending = waiting for the card */
    int pending, stage, cardType; const char *cancelReason;
    char amount[16], currency[8], date[8], time[8], txType[4], country[8];
} S = { .lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP, .deviceType = 6, .beep = {0, 0, 0}, .contactless = 1,
        .fw = {"1.0.0", "1.0.0", "1.0.0"}, .led = {1, 1, 1, 1},
        .files = {{"boot.bin", "1.00", 20240101}, {"ctrl.bin", "1.00", 20240101}}, .fileCount = 2 };

#define LOCK pthread_mutex_lock(&S.lock)
#define UNLOCK pthread_mutex_unlock(&S.lock)

static const char *const LED_NAMES[] = {"On", "Off", "Blinking"};
static const char *const RESPONSE_TYPES[] = {"CONTACT_AMOUNT_DOL", "CONTACTLESS_ONLINE_DOL", "MAGNETIC_CARD_DATA", "CONTACT_QUICK_CHIP_RESPONSE_DOL"};
/* the simulated customer's card, one per interface */
static const char *const CARD_PAN[] = {"4761739001010010", "5413330089020011", "4005554444444403", "4761739001010119"};

static uint64_t fnv(const char *s, uint64_t h)
{
    if (!h) h = 1469598103934665603ULL;
    for (; s && *s; s++) h = (h ^ (unsigned char)*s) * 1099511628211ULL;
    return h;
}

static int env_int(const char *name, int dflt)
{
    const char *v = getenv(name);
    return v && *v ? atoi(v) : dflt;
}

static const char *keypad(void)
{
    const char *v = getenv("RUANATIVE_KEYPAD");
    return v && *v ? v : "1234";
}

static void sleep_ms(int ms) { usleep((useconds_t)ms * 1000); }

/* ---- logging and progress ---- */

static void logmsg(int level, const char *fmt, ...)
{
    char msg[256];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    LOCK;
    L_cb cb = !S.logging ? NULL : level == 0 ? S.logD : level == 1 ? S.logI : S.logE;
    UNLOCK;
    if (cb) cb("RUANative", msg);
}

static void progress(P_cb P, int msg, const char *text)
{
    LOCK;
    P_cb sink = S.progressSink;
    UNLOCK;
    if (P) P(msg, text);
    if (sink) sink(msg, text);
}

/* ---- replies ---- */

typedef struct { int n; const char *kv[200]; size_t used; char buf[40000]; } Reply;

static void put(Reply *r, const char *key, const char *fmt, ...)
{
    size_t room = sizeof r->buf - r->used;
    va_list ap;
    va_start(ap, fmt);
    int len = vsnprintf(r->buf + r->used, room, fmt, ap);
    va_end(ap);
    if (len < 0 || (size_t)len >= room || r->n + 2 > 200) return;
    r->kv[r->n++] = key;
    r->kv[r->n++] = r->buf + r->used;
    r->used += (size_t)len + 1;
}

static void fail(Reply *r, const char *errorCode)
{
    r->kv[3] = "Error";
    put(r, "ErrorCode", "%s", errorCode);
    logmsg(2, "%s: %s", r->kv[1], errorCode);
}

static void answer(Reply *r, R_cb R)
{
    if (R) R(r->kv, r->n);
}

static void record(const char *command)
{
    S.commands++;
    int tx = strncmp(command, "EMV", 3) == 0;
    if (S.recording && (!S.txLogsOnly || tx)) {
        size_t len = strlen(S.deviceLog);
        if (len + 80 < sizeof S.deviceLog)
            snprintf(S.deviceLog + len, sizeof S.deviceLog - len, "%u %s\n", S.commands, command);
    }
}

/* Starts a reply for a command; answers it at once (and returns 0) when no reader is connected. */
static int begin(Reply *r, const char *command, P_cb P, R_cb R)
{
    r->n = 0;
    r->used = 0;
    put(r, "Command", "%s", command);
    put(r, "ResponseCode", "Success");
    LOCK;
    record(command);
    int connected = S.connected;
    UNLOCK;
    logmsg(0, "command %s", command);
    progress(P, CommandSent, command);
    if (!connected) {
        fail(r, "CardReaderNotConnected");
        answer(r, R);
        return 0;
    }
    return 1;
}

/* A command with nothing to compute but its acknowledgement. */
static void simple(const char *command, P_cb P, R_cb R)
{
    Reply r;
    if (begin(&r, command, P, R)) answer(&r, R);
}

/* ---- small helpers ---- */

static const char *serial(void)
{
    static __thread char s[16];
    snprintf(s, sizeof s, "%08llX", (unsigned long long)(fnv(S.address, fnv(S.name, 0)) & 0xFFFFFFFFULL));
    return s;
}

static const char *model(int type)
{
    static const char *const names[] = {"MOBY45", "MOBY45", "RP750x", "RP450c", "MOBY3000", "RP45BT", "MOBY8500", "RP45USB", "MOBY5500", "MOBY6500"};
    return type >= 0 && type < 10 ? names[type] : "MOBY45";
}

static int battery_level(void)
{
    int level = 100 - (int)(S.commands / 20);
    return level < 5 ? 5 : level;
}

static int is_hex(const char *s)
{
    if (!s || !*s || strlen(s) % 2) return 0;
    for (; *s; s++) if (!isxdigit((unsigned char)*s)) return 0;
    return 1;
}

static const char *iface_name(int t)
{
    return t == 0 ? "ICC" : t == 1 ? "SAM" : t == 2 ? "RF" : t == 5 ? "MIFARE" : t == 16 ? "ICC_OR_RF" : "Unknown";
}

static int card_present(int t)
{
    return t == 16 ? (S.card[0] || S.card[2]) : S.card[t & 31];
}

static const char *skip_ws(const char *p)
{
    while (*p && isspace((unsigned char)*p)) p++;
    return p;
}

/* A small JSON syntax check: returns the end of one value, or NULL. */
static const char *json_value(const char *p, int depth)
{
    p = skip_ws(p);
    if (depth > 64) return NULL;
    if (*p == '{' || *p == '[') {
        char close = *p == '{' ? '}' : ']';
        int object = *p == '{';
        p = skip_ws(p + 1);
        if (*p == close) return p + 1;
        for (;;) {
            if (object) {
                p = skip_ws(p);
                if (*p != '"' || !(p = json_value(p, depth + 1))) return NULL;
                p = skip_ws(p);
                if (*p++ != ':') return NULL;
            }
            if (!(p = json_value(p, depth + 1))) return NULL;
            p = skip_ws(p);
            if (*p == close) return p + 1;
            if (*p++ != ',') return NULL;
        }
    }
    if (*p == '"') {
        for (p++; *p && *p != '"'; p++) if (*p == '\\' && !*++p) return NULL;
        return *p == '"' ? p + 1 : NULL;
    }
    if (!strncmp(p, "true", 4) || !strncmp(p, "null", 4)) return p + 4;
    if (!strncmp(p, "false", 5)) return p + 5;
    char *end;
    strtod(p, &end);
    return end == p ? NULL : end;
}

static int json_valid(const char *s)
{
    const char *end = s ? json_value(s, 0) : NULL;
    return end && !*skip_ws(end);
}

static char *read_file(const char *path, long *size)
{
    FILE *f = path && *path ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *data = malloc((size_t)n + 1);
    if (data && fread(data, 1, (size_t)n, f) != (size_t)n) n = 0;
    if (data) data[n] = 0;
    fclose(f);
    if (size) *size = n;
    return data;
}

/* Parses a package: one "fileName,fileVersion,intdate" line per file. Returns the count, -1 if bad. */
static int parse_uns(const char *path, File *out, int max)
{
    char *data = read_file(path, NULL);
    if (!data) return -1;
    int n = 0;
    char *save = NULL;
    for (char *line = strtok_r(data, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        File f;
        memset(&f, 0, sizeof f);
        char date[16] = "";
        if (sscanf(line, "%63[^,],%31[^,],%15s", f.name, f.version, date) != 3 || strspn(date, "0123456789") != strlen(date) || n == max) {
            n = -1;
            break;
        }
        f.intdate = (unsigned)strtoul(date, NULL, 10);
        out[n++] = f;
    }
    free(data);
    return n;
}

static void file_json(char *dst, size_t room, const File *f)
{
    snprintf(dst, room, "{\"fileName\":\"%s\",\"fileVersion\":\"%s\",\"intdate\":%u,\"crc\":%u}", f->name, f->version, f->intdate,
             (unsigned)(fnv(f->version, fnv(f->name, 0)) & 0xFFFFFFFF));
}

/* ---- library ---- */

EXPORT int32_t nativeGetDeviceManager(int32_t deviceType)
{
    LOCK;
    S.deviceType = deviceType;
    UNLOCK;
    return 1;
}

EXPORT void nativeEnableLogging(int32_t enable)
{
    LOCK;
    S.logging = enable;
    UNLOCK;
}

EXPORT void nativeSetCustomLogger(L_cb debug, L_cb info, L_cb error)
{
    LOCK;
    S.logD = debug;
    S.logI = info;
    S.logE = error;
    UNLOCK;
    logmsg(1, "custom logger set");
}

EXPORT int32_t nativeRegisterProgressHandler(P_cb handler)
{
    LOCK;
    S.progressSink = handler;
    UNLOCK;
    return 0;
}

EXPORT const char *nativeGetUnsFileVersionInfo(const char *path)
{
    static char json[8192];
    File files[16];
    int n = parse_uns(path, files, 16);
    size_t used = 1;
    strcpy(json, "[");
    for (int i = 0; i < n && used + 300 < sizeof json; i++) {
        if (i) json[used++] = ',';
        file_json(json + used, sizeof json - used, &files[i]);
        used += strlen(json + used);
    }
    strcpy(json + used, "]");
    return json;
}

EXPORT uint8_t nativeCheckValidUNSFile(const char *path)
{
    File files[16];
    return parse_uns(path, files, 16) > 0;
}

/* ---- discovery and connection ---- */

static void report_device(DD_cb found, int commType)
{
    char name[64], address[64];
    LOCK;
    const char *m = model(S.deviceType);
    snprintf(name, sizeof name, "%s%s-%s", strncmp(m, "MOB", 3) ? "MOBY-" : "", m, commType == USB ? "USB" : "BT");
    uint64_t h = fnv(name, 0);
    if (commType == USB) snprintf(address, sizeof address, "USB:%04X", (unsigned)(h & 0xFFFF));
    else snprintf(address, sizeof address, "%02X:%02X:%02X:%02X:%02X:%02X", (unsigned)(h & 255), (unsigned)(h >> 8 & 255),
                  (unsigned)(h >> 16 & 255), (unsigned)(h >> 24 & 255), (unsigned)(h >> 32 & 255), (unsigned)(h >> 40 & 255));
    UNLOCK;
    if (found) found(name, address, commType);
}

EXPORT int32_t nativeSearchDevices(const intptr_t *types, int32_t count, DD_cb found, V_cb done)
{
    int reported = 0;
    for (int i = 0; i < count; i++) {
        if (types[i] == USB || types[i] == BLUETOOTH) {
            report_device(found, (int)types[i]);
            reported++;
        }
    }
    if (done) done();
    return reported;
}

EXPORT int32_t nativeSearchDevicesAll(DD_cb found, V_cb done)
{
    intptr_t types[] = {USB, BLUETOOTH};
    return nativeSearchDevices(types, 2, found, done);
}

static void *drop_later(void *arg)
{
    int session = (int)(intptr_t)arg;
    sleep_ms(env_int("RUANATIVE_DROP_AFTER_MS", 0));
    LOCK;
    E_cb onError = S.session == session && S.connected ? S.onError : NULL;
    if (onError) {
        S.connected = 0;
        S.cancelReason = "CardReaderNotConnected";
    }
    UNLOCK;
    if (onError) {
        logmsg(2, "connection lost");
        onError("connection lost");
    }
    return NULL;
}

static void run_provisioning(const char *json, const char *command, P_cb P, R_cb R, DP_cb progressCb, DE_cb errorCb, V_cb completeCb);

/* Connects the named reader. Returns 0 (after calling onError) when the name is not a reader's. */
static int open_device(const char *name, const char *address, int commType, E_cb onError)
{
    if (!name || strncmp(name, "MOB", 3) || !address || !*address || (commType != USB && commType != BLUETOOTH)) {
        logmsg(2, "no reader %s", name ? name : "(null)");
        if (onError) onError("Device not found");
        return 0;
    }
    LOCK;
    snprintf(S.name, sizeof S.name, "%s", name);
    snprintf(S.address, sizeof S.address, "%s", address);
    S.commType = commType;
    S.onError = onError;
    S.session++;
    UNLOCK;
    return 1;
}

static void connected(V_cb onConnected, const char *json, int autoProvisioning, DP_cb dp, DE_cb de, V_cb dc)
{
    LOCK;
    S.connected = 1;
    S.connects++;
    int session = S.session;
    UNLOCK;
    logmsg(1, "connected %s", S.name);
    if (json && autoProvisioning) run_provisioning(json, "PerformJsonProvisioning", NULL, NULL, dp, de, dc);
    if (onConnected) onConnected();
    if (env_int("RUANATIVE_DROP_AFTER_MS", 0) > 0) {
        pthread_t t;
        if (!pthread_create(&t, NULL, drop_later, (void *)(intptr_t)session)) pthread_detach(t);
    }
}

EXPORT void nativeInitializeDevice(const char *name, const char *address, int32_t commType, const char *json, int32_t autoProvisioning,
                                   V_cb onConnected, E_cb onError, DP_cb dp, DE_cb de, V_cb dc)
{
    if (open_device(name, address, commType, onError)) connected(onConnected, json, autoProvisioning, dp, de, dc);
}

EXPORT void nativeActivateDevice(const char *name, const char *address, int32_t commType, V_cb onConnected, E_cb onError)
{
    nativeInitializeDevice(name, address, commType, NULL, 0, onConnected, onError, NULL, NULL, NULL);
}

/* The LED sequences a Bluetooth reader blinks while pairing: 10 lines of 4 LEDs, from its address. */
static void show_sequences(void)
{
    static char lines[10][16];
    const char *ptrs[10];
    LOCK;
    uint64_t h = fnv(S.address, (uint64_t)S.pairRound * 7919 + 1);
    LED_cb cb = S.pairSequence;
    UNLOCK;
    for (int i = 0; i < 10; i++, h = h * 6364136223846793005ULL + 1442695040888963407ULL) {
        snprintf(lines[i], sizeof lines[i], "%d,%d,%d,%d", (int)(h >> 60 & 1), (int)(h >> 61 & 1), (int)(h >> 62 & 1), (int)(h >> 63 & 1));
        ptrs[i] = lines[i];
    }
    if (cb) cb(ptrs);
}

EXPORT void nativeInitializeDeviceWithPairingListener(const char *name, const char *address, int32_t commType, const char *json, int32_t autoProvisioning,
                                                      V_cb onConnected, E_cb onError, V_cb pairOk, V_cb pairFailed, LED_cb sequence, V_cb pairCancelled,
                                                      DP_cb dp, DE_cb de, V_cb dc)
{
    if (!open_device(name, address, commType, onError)) {
        if (pairFailed) pairFailed();
        return;
    }
    if (commType != BLUETOOTH) {
        connected(onConnected, json, autoProvisioning, dp, de, dc);
        return;
    }
    LOCK;
    S.pairOk = pairOk;
    S.pairConnected = onConnected;
    S.pairSequence = sequence;
    S.pairCancelled = pairCancelled;
    S.pairRound = 0;
    UNLOCK;
    show_sequences();
}

EXPORT void nativeActivateDeviceWithPairingListener(const char *name, const char *address, int32_t commType, V_cb onConnected, E_cb onError,
                                                    V_cb pairOk, V_cb pairFailed, LED_cb sequence, V_cb pairCancelled)
{
    nativeInitializeDeviceWithPairingListener(name, address, commType, NULL, 0, onConnected, onError, pairOk, pairFailed, sequence, pairCancelled, NULL, NULL, NULL);
}

EXPORT void confirmPairing(void)
{
    LOCK;
    V_cb ok = S.pairOk, onConnected = S.pairConnected;
    S.pairOk = S.pairConnected = S.pairCancelled = NULL;
    S.pairSequence = NULL;
    UNLOCK;
    if (!ok) return;
    ok();
    connected(onConnected, NULL, 0, NULL, NULL, NULL);
}

EXPORT void cancelPairing(void)
{
    LOCK;
    V_cb cancelled = S.pairCancelled;
    S.pairOk = S.pairConnected = S.pairCancelled = NULL;
    S.pairSequence = NULL;
    UNLOCK;
    if (cancelled) cancelled();
}

EXPORT void restartLEDPairingSequenceNative(void)
{
    LOCK;
    S.pairRound++;
    UNLOCK;
    show_sequences();
}

EXPORT void nativeDisconnectDeviceWithError(const char *name, const char *address, int32_t commType, V_cb onDisconnected, E_cb onError)
{
    LOCK;
    int wasConnected = S.connected && name && !strcmp(name, S.name);
    if (wasConnected) {
        S.connected = 0;
        S.session++;
        S.cancelReason = "CardReaderNotConnected";
        memset(S.powered, 0, sizeof S.powered);
    }
    UNLOCK;
    if (!wasConnected) {
        if (onError) onError("Device not connected");
        return;
    }
    logmsg(1, "disconnected %s", name);
    if (onDisconnected) onDisconnected();
}

EXPORT void nativeDisconnectDevice(const char *name, const char *address, int32_t commType, V_cb onDisconnected)
{
    nativeDisconnectDeviceWithError(name, address, commType, onDisconnected, NULL);
}

EXPORT int32_t nativeIsReady(void)
{
    LOCK;
    int ready = S.connected;
    UNLOCK;
    return ready ? 0 : 1;
}

/* ---- battery and device information ---- */

EXPORT void nativeGetBatteryStatus(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "getBatteryStatus", P, R)) return;
    put(&r, "BatteryLevel", "%d", battery_level());
    answer(&r, R);
}

EXPORT void nativeGetBatteryLevelWithChargingStatus(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "BatteryInfoWithChargingStatus", P, R)) return;
    put(&r, "BatteryLevel", "%d", battery_level());
    put(&r, "IsDeviceCharging", "%s", S.commType == USB ? "True" : "False");
    answer(&r, R);
}

EXPORT void nativeGetBatteryInfo(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetBatteryInfo", P, R)) return;
    int level = battery_level(), usb = S.commType == USB;
    put(&r, "BatteryLevel", "%d", level);
    put(&r, "IsDeviceCharging", "%s", usb ? "True" : "False");
    put(&r, "BatteryInfoStatus", "%s", usb ? "Charging" : "Discharging");
    put(&r, "BatteryInfoPowerType", "%s", usb ? "USB" : "Battery");
    put(&r, "BatteryInfoCapacity", "%d", level);
    put(&r, "BatteryInfoCapacityLevel", "%d", level);
    put(&r, "BatteryInfoCycles", "%u", S.connects);
    put(&r, "BatteryInfoTemperature", "%d", 25 + level / 25);
    answer(&r, R);
}

EXPORT int32_t nativeGetDeviceCapabilities(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetDeviceCapabilities", P, R)) return 1;
    LOCK;
    put(&r, "InterfaceDeviceSerialNumber", "%s", serial());
    put(&r, "ProductName", "%s", model(S.deviceType));
    put(&r, "FirmwareVersionString", "%s", S.fw[0]);
    put(&r, "TerminalCapabilities", "%s", S.contactless ? "E0F8C8" : "E0B8C8");
    put(&r, "BatteryLevel", "%d", battery_level());
    UNLOCK;
    answer(&r, R);
    return 0;
}

EXPORT void nativeReadVersion(P_cb P, R_cb R)
{
    Reply r;
    char files[6][300], user[1200] = "";
    if (!begin(&r, "ReadVersion", P, R)) return;
    LOCK;
    for (int i = 0; i < S.fileCount && i < 6; i++) {
        file_json(files[i], sizeof files[i], &S.files[i]);
        if (i >= 2) {
            if (i > 2) strcat(user, ",");
            strcat(user, files[i]);
        }
    }
    put(&r, "ReaderVersionInfo",
        "{\"hardware_type\":\"%s\",\"boot_file_version\":%s,\"control_file_version\":%s,\"user_file_version\":[%s],\"parameter_file_version\":[],"
        "\"key_version\":\"%u\",\"ped_version\":\"%s\",\"emv_kernel_version\":\"%s\",\"font_file_version\":\"%s\",\"product_serial_number\":\"%s\","
        "\"bluetooth_mac_address\":\"%s\"}",
        model(S.deviceType), files[0], files[1], user, S.sessionKeyCount, S.fw[1], S.fw[2], S.fw[0], serial(), S.commType == BLUETOOTH ? S.address : "");
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeReadVersionExt(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ReadVersionExt", P, R)) return;
    LOCK;
    const char *m = model(S.deviceType);
    put(&r, "ReaderVersionInfoExt",
        "{\"contactReaderApplication\":\"EMV-%s\",\"contactlessReaderApplication\":\"CL-%s\",\"hardwareNameL1\":\"%s\",\"hardwareVersionL1\":\"%s\","
        "\"softwareNameL1\":\"L1\",\"softwareVersionL1\":\"%s\",\"softwareNameL2\":\"L2\",\"softwareVersionL2\":\"%s\","
        "\"kernelInfo\":[{\"kernelIndex\":1,\"kernelName\":\"EMV\",\"kernelVersion\":\"%s\"}],\"pedVersion\":\"%s\",\"hardwareType\":\"%s\",\"deviceType\":\"%s\"}",
        S.fw[1], S.fw[2], m, serial(), S.fw[1], S.fw[2], S.fw[2], S.fw[1], m, m);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeReadKeyMapInfo(P_cb P, R_cb R)
{
    Reply r;
    char keys[1200] = "";
    if (!begin(&r, "ReadKeyMappingInfo", P, R)) return;
    LOCK;
    for (int i = 0; i < S.sessionKeyCount; i++) {
        size_t len = strlen(keys);
        snprintf(keys + len, sizeof keys - len, "%s{\"key_name\":\"%s\",\"kcv\":\"%s\"}", i ? "," : "", S.sessionKeys[i][0], S.sessionKeys[i][1]);
    }
    put(&r, "KeyMappingInfo", "{\"dukpt_keys\":[{\"key_name\":\"DUKPT0\",\"encrypted_value\":\"\",\"ksn\":\"FFFF%s%08X\"}],\"threeDes_keys\":[%s]}", serial(), S.ksn, keys);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeReadDeviceInfo(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ReadDeviceInfo", P, R)) return;
    LOCK;
    put(&r, "DeviceInfo", "{\"serialNumber\":\"%s\",\"model\":\"%s\",\"firmwareVersion\":\"%s\",\"connection\":\"%s\",\"batteryLevel\":%d}",
        serial(), model(S.deviceType), S.fw[0], S.commType == USB ? "USB" : "Bluetooth", battery_level());
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeGetDeviceStatistics(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DeviceStatistics", P, R)) return;
    LOCK;
    put(&r, "SystemCountPowerON", "%u", S.connects);
    put(&r, "SystemCountTotalSwipes", "%u", S.swipes);
    put(&r, "SystemCountChipInsertions", "%u", S.insertions);
    put(&r, "SystemCountRFWupa", "%u", S.taps);
    put(&r, "SystemCountUSBEvent", "%u", S.commType == USB ? S.connects : 0);
    put(&r, "SystemCountCommands", "%u", S.commands);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeGetSystemCounter(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetSystemCounter", P, R)) return;
    LOCK;
    put(&r, "PowerCycles", "%u", S.connects);
    put(&r, "MAGStripeSwypes", "%u", S.swipes);
    put(&r, "TotalDipTimes", "%u", S.insertions);
    put(&r, "RFWUPACalls", "%u", S.taps);
    put(&r, "CommandsProcessed", "%u", S.commands);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeReadModuleVersion(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ReadModuleVersion", P, R)) return;
    LOCK;
    put(&r, "Level1ModuleVersion", "%s", S.fw[1]);
    put(&r, "Level2ModuleVersion", "%s", S.fw[2]);
    put(&r, "KernelModuleVersion", "%s", S.fw[2]);
    put(&r, "Level1ModuleHash", "%016llX", (unsigned long long)fnv(S.fw[1], 0));
    put(&r, "Level2ModuleHash", "%016llX", (unsigned long long)fnv(S.fw[2], 0));
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeReadCertificateFilesVersion(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ReadCertificateFilesVersion", P, R)) return;
    LOCK;
    put(&r, "CertificateFilesVersionInfo", "%s-%d", S.fw[2], S.rki);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeSetFirmwareVersion(int32_t type, const char *version, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "SetFirmwareUpdate", P, R)) return;
    if (type < 0 || type > 2 || !version || !*version || strlen(version) >= 32) fail(&r, "InvalidParameters");
    else {
        LOCK;
        strcpy(S.fw[type], version);
        UNLOCK;
        put(&r, "FirmwareVersionString", "%s", version);
    }
    answer(&r, R);
}

EXPORT void nativeGetFirmwareVersion(int32_t type, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetFirmwareUpdate", P, R)) return;
    if (type < 0 || type > 2) fail(&r, "InvalidParameters");
    else put(&r, "FirmwareVersionString", "%s", S.fw[type]);
    answer(&r, R);
}

EXPORT void nativeGetFirmwareChecksumInfo(int32_t type, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetFirmwareUpdate", P, R)) return;
    if (type < 0 || type > 1) fail(&r, "InvalidParameters");
    else put(&r, "FirmwareChecksum", "%08X", (unsigned)(fnv(S.fw[type + 1], 0) & 0xFFFFFFFF));
    answer(&r, R);
}

EXPORT void nativeGetCardInsertionStatus(int32_t type, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "CardInsertionStatus", P, R)) return;
    LOCK;
    put(&r, "CardInsertionStatus", "%s", card_present(type) ? "CardFullyInserted" : "CardFullyRemoved");
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeEnableiAP(int32_t enable, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "EnableiAP", P, R)) return;
    LOCK;
    S.iap = enable ? 1 : 0;
    UNLOCK;
    put(&r, "IAPStatus", "%s", enable ? "Enabled" : "Disabled");
    answer(&r, R);
}

EXPORT void nativeResetiAPStatus(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ResetiAPStatus", P, R)) return;
    LOCK;
    S.iap = 0;
    UNLOCK;
    put(&r, "IAPStatus", "Disabled");
    answer(&r, R);
}

EXPORT void nativeGetiAPStatus(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetiAPStatus", P, R)) return;
    put(&r, "IAPStatus", "%s", S.iap ? "Enabled" : "Disabled");
    answer(&r, R);
}

/* ---- configuration: beep, display, settings ---- */

EXPORT void nativeConfigureBeep(uint8_t noSwipeBeep, uint8_t noRemoveCardBeep, uint8_t noStartBeep, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GenerateBeep", P, R)) return;
    LOCK;
    S.beep[0] = noSwipeBeep;
    S.beep[1] = noRemoveCardBeep;
    S.beep[2] = noStartBeep;
    UNLOCK;
    put(&r, "RawResponse", "ReadMagneticCardBeep=%s,RemoveCardBeep=%s,EMVStartTransactionBeep=%s", noSwipeBeep ? "Off" : "On",
        noRemoveCardBeep ? "Off" : "On", noStartBeep ? "Off" : "On");
    answer(&r, R);
}

EXPORT void nativeGenerateBeep(P_cb P, R_cb R) { simple("GenerateBeep", P, R); }

EXPORT void nativeChangeBackgroundColor(int32_t green, int32_t red, int32_t blue, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DisplayBackgroundColor", P, R)) return;
    if (green < 0 || green > 255 || red < 0 || red > 255 || blue < 0 || blue > 255) fail(&r, "InvalidParameters");
    else put(&r, "RawResponse", "#%02X%02X%02X", red, green, blue);
    answer(&r, R);
}

EXPORT void nativeChangeBackgroundImage(const char *name, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ChangeBackgroundImage", P, R)) return;
    if (!name || !*name) fail(&r, "InvalidParameters");
    else put(&r, "RawResponse", "%s", name);
    answer(&r, R);
}

EXPORT void nativeWriteText(int32_t row, int32_t column, int32_t charset, const char *text, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DisplayControl", P, R)) return;
    if (row < 0 || row > 3 || column < 0 || column > 20 || !text) fail(&r, "InvalidParameters");
    else {
        LOCK;
        char *line = S.screen[row];
        size_t len = strlen(line);
        int i;
        while ((int)len < column) line[len++] = ' ';
        for (i = 0; text[i] && column + i < 21; i++) line[column + i] = text[i];
        if ((size_t)(column + i) > len) len = (size_t)(column + i);
        line[len] = 0;
        put(&r, "RawResponse", "%s", line);
        UNLOCK;
    }
    answer(&r, R);
}

EXPORT void nativeClearDisplay(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ClearDisplay", P, R)) return;
    LOCK;
    memset(S.screen, 0, sizeof S.screen);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeReturnToHomeScreen(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DisplayControl", P, R)) return;
    LOCK;
    memset(S.screen, 0, sizeof S.screen);
    snprintf(S.screen[0], sizeof S.screen[0], "%s", model(S.deviceType));
    put(&r, "RawResponse", "%s", S.screen[0]);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeEnableBackLight(int32_t enable, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "EnableBackLight", P, R)) return;
    LOCK;
    S.backlight = enable ? 1 : 0;
    UNLOCK;
    put(&r, "RawResponse", "BackLight=%s", enable ? "On" : "Off");
    answer(&r, R);
}

EXPORT void nativeShowMenuOptions(const char *title, const char *const *options, int32_t charset, int32_t size, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DisplayControl", P, R)) return;
    if (!options || size <= 0) fail(&r, "InvalidParameters");
    else {
        /* the customer presses the first keypad key: its digit picks the option (1-based) */
        int choice = (keypad()[0] - '0' - 1 + size) % size;
        if (choice < 0) choice = 0;
        put(&r, "CustomMenuSelectionResponse", "%s", options[choice] ? options[choice] : "");
        put(&r, "RawResponse", "%s:%d", title ? title : "", choice + 1);
    }
    answer(&r, R);
}

EXPORT void nativeDisplayPredefinedScreen(int32_t screen, const char *language, R_cb R)
{
    Reply r;
    if (!begin(&r, "DisplayPredefinedScreen", NULL, R)) return;
    put(&r, "RawResponse", "%d:%s", screen, language ? language : "");
    answer(&r, R);
}

EXPORT void nativeEnergySaverModeTimeCommand(int32_t seconds, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "EnergySaverModeTime", P, R)) return;
    if (seconds < 0) fail(&r, "InvalidParameters");
    else {
        S.energySaver = seconds;
        put(&r, "RawResponse", "%d", seconds);
    }
    answer(&r, R);
}

EXPORT void nativeShutDownModeTimeCommand(int32_t seconds, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ShutDownModeTime", P, R)) return;
    if (seconds < 0) fail(&r, "InvalidParameters");
    else {
        S.shutDown = seconds;
        put(&r, "RawResponse", "%d", seconds);
    }
    answer(&r, R);
}

EXPORT void nativeSetCommandTimeout(int32_t ms)
{
    LOCK;
    S.timeoutMs = ms;
    UNLOCK;
}

EXPORT void nativeSetApplicationSelectionFlag(int32_t option, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "SetApplicationSelectionFlag", P, R)) return;
    S.appSelection = option;
    put(&r, "RawResponse", "%d", option);
    answer(&r, R);
}

EXPORT void nativeChangeSystemLanguage(int32_t language, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ChangeSystemLanguage", P, R)) return;
    S.language = language;
    put(&r, "LanguagePreference", "%d", language);
    answer(&r, R);
}

EXPORT void nativeLedControl(int32_t blue, int32_t yellow, int32_t green, int32_t red, P_cb P, R_cb R)
{
    Reply r;
    int modes[4] = {blue, yellow, green, red};
    if (!begin(&r, "LedControl", P, R)) return;
    for (int i = 0; i < 4; i++) {
        if (modes[i] < 0 || modes[i] > 2) {
            fail(&r, "InvalidParameters");
            answer(&r, R);
            return;
        }
    }
    LOCK;
    memcpy(S.led, modes, sizeof modes);
    UNLOCK;
    put(&r, "RawResponse", "blue=%s,yellow=%s,green=%s,red=%s", LED_NAMES[blue], LED_NAMES[yellow], LED_NAMES[green], LED_NAMES[red]);
    answer(&r, R);
}

/* ---- EMV configuration: AIDs, public keys, DOLs, contactless and UI options, provisioning ---- */

/* Reads one serialized ApplicationIdentifier ({"m_RID":..,"m_PIX":..,"m_applicationLabel":..}). */
static int aid_fields(const char *json, char *out, size_t room)
{
    static const char *const fields[] = {"\"m_RID\"", "\"m_PIX\"", "\"m_applicationLabel\""};
    char parts[3][64];
    if (!json_valid(json)) return 0;
    for (int i = 0; i < 3; i++) {
        const char *p = strstr(json, fields[i]);
        if (!p || sscanf(skip_ws(strchr(p + strlen(fields[i]), ':') + 1), "\"%63[^\"]\"", parts[i]) != 1) parts[i][0] = 0;
    }
    if (!is_hex(parts[0])) return 0;
    snprintf(out, room, "%s,%s,%s;", parts[0], parts[1], parts[2]);
    return 1;
}

static void submit_aids(const char *command, int list, const char *const *aids, int32_t count, P_cb P, R_cb R)
{
    Reply r;
    char entry[256];
    if (!begin(&r, command, P, R)) return;
    LOCK;
    for (int i = 0; i < count; i++) {
        if (!aid_fields(aids[i], entry, sizeof entry)) {
            UNLOCK;
            fail(&r, "InvalidParameters");
            answer(&r, R);
            return;
        }
        if (!strstr(S.aids[list], entry) && strlen(S.aids[list]) + strlen(entry) < sizeof S.aids[list]) strcat(S.aids[list], entry);
    }
    put(&r, "ListOfApplicationIdentifiers", "%s", S.aids[list]);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeSubmitAIDList(const char *const *aids, int32_t count, P_cb P, R_cb R) { submit_aids("SubmitAIDList", 0, aids, count, P, R); }
EXPORT void nativeSubmitContactlessAIDList(const char *const *aids, int32_t count, P_cb P, R_cb R) { submit_aids("SubmitContactlessAIDList", 1, aids, count, P, R); }
EXPORT void nativeSubmitAIDWithTLVDataList(const char *const *aids, int32_t count, P_cb P, R_cb R) { submit_aids("SubmitAIDList", 0, aids, count, P, R); }

EXPORT void nativeClearAIDSList(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ClearAIDSList", P, R)) return;
    LOCK;
    S.aids[0][0] = S.aids[1][0] = 0;
    UNLOCK;
    answer(&r, R);
}

/* A public key is known by its RID and CA index ({"m_RID":..,"m_CAPublicKeyIndex":..}). */
static int key_id(const char *json, char *out, size_t room)
{
    char rid[32] = "", index[8] = "";
    const char *p = json && json_valid(json) ? strstr(json, "\"m_RID\"") : NULL;
    const char *q = p ? strstr(json, "\"m_CAPublicKeyIndex\"") : NULL;
    if (!q || sscanf(skip_ws(strchr(p + 7, ':') + 1), "\"%31[^\"]\"", rid) != 1 || sscanf(skip_ws(strchr(q + 20, ':') + 1), "\"%7[^\"]\"", index) != 1) return 0;
    if (!is_hex(rid) || !is_hex(index)) return 0;
    snprintf(out, room, "%s:%s;", rid, index);
    return 1;
}

EXPORT void nativeSubmitPublicKey(const char *json, P_cb P, R_cb R)
{
    Reply r;
    char id[48];
    if (!begin(&r, "SubmitPublicKey", P, R)) return;
    if (!key_id(json, id, sizeof id)) fail(&r, "InvalidParameters");
    else {
        LOCK;
        if (strstr(S.keys, id)) fail(&r, "DuplicateRSAKey");
        else if (strlen(S.keys) + strlen(id) < sizeof S.keys) strcat(S.keys, id);
        put(&r, "CertificationAuthorityPublicKeyIndex", "%s", S.keys);
        UNLOCK;
    }
    answer(&r, R);
}

EXPORT void nativeRevokePublicKey(const char *json, P_cb P, R_cb R)
{
    Reply r;
    char id[48];
    if (!begin(&r, "RevokePublicKey", P, R)) return;
    if (!key_id(json, id, sizeof id)) fail(&r, "InvalidParameters");
    else {
        LOCK;
        char *at = strstr(S.keys, id);
        if (!at) fail(&r, "RSAKeyNotFound");
        else memmove(at, at + strlen(id), strlen(at + strlen(id)) + 1);
        put(&r, "CertificationAuthorityPublicKeyIndex", "%s", S.keys);
        UNLOCK;
    }
    answer(&r, R);
}

EXPORT void nativeClearPublicKeys(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ClearPublicKeys", P, R)) return;
    LOCK;
    S.keys[0] = 0;
    UNLOCK;
    answer(&r, R);
}

/* DOLs by DOLId: Amount, Online, Response, ContactlessResponse, ContactlessOnline, Magstripe. The
 * values are Parameter ordinals; DOLData lists them comma-separated. */
static void store_dol(int which, const int32_t *params, int32_t count)
{
    LOCK;
    S.dolCount[which] = 0;
    for (int i = 0; i < count && i < 32; i++) S.dol[which][S.dolCount[which]++] = params[i];
    UNLOCK;
}

static void put_dol(Reply *r, int which)
{
    char list[400] = "";
    LOCK;
    for (int i = 0; i < S.dolCount[which]; i++) snprintf(list + strlen(list), sizeof list - strlen(list), "%s%d", i ? "," : "", S.dol[which][i]);
    UNLOCK;
    put(r, "DOLData", "%s", list);
}

static void set_dol(const char *command, int which, const int32_t *params, int32_t count, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, command, P, R)) return;
    for (int i = 0; i < count; i++) {
        if (params[i] < 0) {
            fail(&r, "InvalidParameters");
            answer(&r, R);
            return;
        }
    }
    store_dol(which, params, count);
    put_dol(&r, which);
    answer(&r, R);
}

EXPORT void nativeSetAmountDOL(const int32_t *p, int32_t n, P_cb P, R_cb R) { set_dol("ConfigureAmountDOLData", 0, p, n, P, R); }
EXPORT void nativeSetOnlineDOL(const int32_t *p, int32_t n, P_cb P, R_cb R) { set_dol("ConfigureOnlineDOLData", 1, p, n, P, R); }
EXPORT void nativeSetResponseDOL(const int32_t *p, int32_t n, P_cb P, R_cb R) { set_dol("ConfigureResponseDOLData", 2, p, n, P, R); }
EXPORT void nativeSetContactlessResponseDOL(const int32_t *p, int32_t n, P_cb P, R_cb R) { set_dol("ConfigureContactlessResponseDOLData", 3, p, n, P, R); }
EXPORT void nativeSetContactlessOnlineDOL(const int32_t *p, int32_t n, P_cb P, R_cb R) { set_dol("ConfigureContactlessOnlineDOLData", 4, p, n, P, R); }
EXPORT void nativeSetExpectedAmountDOL(const int32_t *p, int32_t n) { store_dol(0, p, n); }
EXPORT void nativeSetExpectedOnlineDOL(const int32_t *p, int32_t n) { store_dol(1, p, n); }
EXPORT void nativeSetExpectedResponseDOL(const int32_t *p, int32_t n) { store_dol(2, p, n); }
EXPORT void nativeSetExpectedContactlessResponseDOL(const int32_t *p, int32_t n) { store_dol(3, p, n); }
EXPORT void nativeSetExpectedContactlessOnlineDOL(const int32_t *p, int32_t n) { store_dol(4, p, n); }

EXPORT void nativeSetExpectedDOL(const char *json)
{
    LOCK;
    if (json_valid(json)) snprintf(S.expectedDol, sizeof S.expectedDol, "%.200s", json);
    UNLOCK;
}

EXPORT void nativeRetrievePINPadDOLData(int32_t dolId, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "RetrievePINPadDOLData", P, R)) return;
    if (dolId < 0 || dolId > 5) fail(&r, "InvalidParameters");
    else put_dol(&r, dolId);
    answer(&r, R);
}

EXPORT void nativeConfigureContactlessTransactionsOptions(int32_t cvm, int32_t amex, int32_t crypto17, int32_t onlineCrypto, int32_t online, int32_t magStripe,
                                                          int32_t magChip, int32_t qvsdc, int32_t msd, int32_t dpasEmv, int32_t dpasMsr, int32_t displayTime,
                                                          int32_t noIssuerScript, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ConfigureContactlessTransaction", P, R)) return;
    if (displayTime < 0) fail(&r, "InvalidParameters");
    else put(&r, "TerminalTransactionQualifiers", "%02X%02X%02X%02X", (cvm ? 0x02 : 0) | (online ? 0x08 : 0) | (msd ? 0x80 : 0) | (qvsdc ? 0x20 : 0),
             (amex ? 1 : 0) | (crypto17 ? 2 : 0) | (onlineCrypto ? 4 : 0) | (magStripe ? 8 : 0) | (magChip ? 16 : 0) | (dpasEmv ? 32 : 0) | (dpasMsr ? 64 : 0)
             | (noIssuerScript ? 128 : 0), displayTime & 255, 0);
    answer(&r, R);
}

EXPORT void nativeEnableContactless(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "EnableContactless", P, R)) return;
    S.contactless = 1;
    answer(&r, R);
}

EXPORT void nativeDisableContactless(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DisableContactless", P, R)) return;
    S.contactless = 0;
    answer(&r, R);
}

EXPORT void nativeConfigureUserInterfaceOptions(int32_t insertionTimeout, const char *merchantLanguage, uint8_t pinPad, uint8_t backlight, int32_t extended,
                                                int32_t numberLanguage, int32_t languageMenu, const char *const *languages, P_cb P, R_cb R)
{
    Reply r;
    char list[256] = "";
    if (!begin(&r, "ConfigureUserInterfaceOptions", P, R)) return;
    if (insertionTimeout < 0 || !merchantLanguage || strlen(merchantLanguage) != 2 || numberLanguage < 0) {
        fail(&r, "InvalidParameters");
        answer(&r, R);
        return;
    }
    for (int i = 0; languages && i < numberLanguage && i < 8; i++)
        snprintf(list + strlen(list), sizeof list - strlen(list), "%s%s", i ? "," : "", languages[i] ? languages[i] : "");
    put(&r, "RawResponse", "timeout=%d,merchant=%s,pinPad=%u,backLight=%u,extended=%d,menu=%d,languages=%s", insertionTimeout, merchantLanguage, pinPad,
        backlight, extended ? 1 : 0, languageMenu ? 1 : 0, list);
    answer(&r, R);
}

static void run_provisioning(const char *json, const char *command, P_cb P, R_cb R, DP_cb progressCb, DE_cb errorCb, V_cb completeCb)
{
    Reply r;
    if (!begin(&r, command, P, R)) {
        if (errorCb) errorCb(DL_DEVICE_NOT_OPEN);
        return;
    }
    if (!json_valid(json)) {
        if (errorCb) errorCb(DL_CONTENT_ERROR);
        fail(&r, "DOWNLOAD_ERROR_FILE_CONTENT_ERROR");
        answer(&r, R);
        return;
    }
    int total = (int)(strlen(json) + 255) / 256;
    progress(P, JsonProvisioningStart, command);
    for (int i = 1; i <= total; i++) {
        progress(P, JsonProvisioningChunk, NULL);
        if (progressCb) progressCb(i, total);
    }
    progress(P, JsonProvisioningEnd, command);
    LOCK;
    S.provisioned++;
    UNLOCK;
    if (completeCb) completeCb();
    put(&r, "RawResponse", "%d", total);
    answer(&r, R);
}

EXPORT void nativePerformJsonProvisioningString(const char *json, P_cb P, R_cb R, DP_cb dp, DE_cb de, V_cb dc)
{
    run_provisioning(json, "PerformJsonProvisioning", P, R, dp, de, dc);
}

EXPORT void nativePerformPartialJsonProvisioning(const char *json, P_cb P, R_cb R, DP_cb dp, DE_cb de, V_cb dc)
{
    run_provisioning(json, "PartialJsonProvisioning", P, R, dp, de, dc);
}

EXPORT void nativePerformJsonProvisioning(const char *path, P_cb P, R_cb R, DP_cb dp, DE_cb de, V_cb dc)
{
    char *json = read_file(path, NULL);
    if (json) {
        run_provisioning(json, "PerformJsonProvisioning", P, R, dp, de, dc);
        free(json);
        return;
    }
    Reply r;
    if (!begin(&r, "PerformJsonProvisioning", P, R)) {
        if (de) de(DL_DEVICE_NOT_OPEN);
        return;
    }
    if (de) de(DL_FILEPATH_WRONG);
    fail(&r, "DOWNLOAD_ERROR_FILEPATH_WRONG");
    answer(&r, R);
}

/* ---- firmware ---- */

EXPORT void nativeEnableFirmwareUpdateMode(P_cb P, R_cb R) { simple("EnableFirmwareUpdateMode", P, R); }

static volatile int firmwareCancel;

EXPORT void nativeCancelFirmwareUpdate(void) { firmwareCancel = 1; }

EXPORT void nativeUpdateFirmware(const char *path, DP_cb dp, DE_cb de, V_cb dc, int32_t smart, const char *readerVersionJson, int32_t repackageOnly)
{
    File files[8];
    firmwareCancel = 0;
    LOCK;
    int connectedNow = S.connected;
    UNLOCK;
    if (!connectedNow) {
        if (de) de(DL_DEVICE_NOT_OPEN);
        return;
    }
    long size = 0;
    char *data = read_file(path, &size);
    free(data);
    if (!data) {
        if (de) de(DL_FILEPATH_WRONG);
        return;
    }
    int n = parse_uns(path, files, 8);
    if (n <= 0) {
        if (de) de(DL_UNS_CRC);
        return;
    }
    logmsg(1, "updating firmware from %s (%ld bytes)", path, size);
    for (int i = 0; i < n; i++) {
        if (firmwareCancel) {
            if (de) de(DL_USER_CANCEL);
            return;
        }
        if (dp) dp(i + 1, n);
        if (repackageOnly) continue;
        LOCK;
        int j = 0;
        while (j < S.fileCount && strcmp(S.files[j].name, files[i].name)) j++;
        /* a smart update installs only files newer than the reader's */
        if (j < 8 && (!smart || j == S.fileCount || files[i].intdate > S.files[j].intdate)) {
            S.files[j] = files[i];
            if (j == S.fileCount) S.fileCount++;
            snprintf(S.fw[0], sizeof S.fw[0], "%s", files[i].version);
        }
        UNLOCK;
    }
    if (!repackageOnly) {
        /* the reader restarts with the new firmware */
        LOCK;
        S.connected = 0;
        S.session++;
        UNLOCK;
    }
    if (dc) dc();
}

/* ---- transactions ---- */

typedef struct { const char *key, *value; } Pair;

static const char *find(const Pair *pairs, int n, const char *key)
{
    for (int i = 0; i < n; i++) if (pairs[i].key && !strcmp(pairs[i].key, key)) return pairs[i].value;
    return NULL;
}

static void copy_value(char *dst, size_t room, const char *value, const char *dflt)
{
    snprintf(dst, room, "%s", value && *value ? value : dflt);
}

/* Cryptograms are a hash of the transaction data: the stand-in has no keys. */
static void cryptogram(char *out, const char *kind)
{
    char input[128];
    snprintf(input, sizeof input, "%s|%s|%s|%s|%s|%u", kind, S.amount, S.currency, S.date, S.time, S.atc);
    snprintf(out, 17, "%016llX", (unsigned long long)fnv(input, 0));
}

/* Adds the tags as RawTags (a JSON object) and ResponseData (their TLV), the last two keys. */
static void put_tags(Reply *r, const char *const *tags, int n)
{
    char json[1024] = "{", tlv[1024] = "";
    for (int i = 0; i < n; i += 2) {
        snprintf(json + strlen(json), sizeof json - strlen(json), "%s\"%s\":\"%s\"", i ? "," : "", tags[i], tags[i + 1]);
        snprintf(tlv + strlen(tlv), sizeof tlv - strlen(tlv), "%s%02X%s", tags[i], (unsigned)(strlen(tags[i + 1]) / 2), tags[i + 1]);
    }
    strcat(json, "}");
    put(r, "RawTags", "%s", json);
    put(r, "ResponseData", "%s", tlv);
}

static void put_card(Reply *r, int type)
{
    const char *pan = CARD_PAN[type];
    put(r, "ResponseType", "%s", RESPONSE_TYPES[type]);
    put(r, "Last4PANDigits", "%s", pan + strlen(pan) - 4);
    put(r, "CardExpDate", "2812");
    if (type == SWIPE) {
        put(r, "Track2Data", ";%s=2812101%05u?", pan, S.atc);
        put(r, "EncryptedTrack", "%016llX", (unsigned long long)fnv(pan, S.atc + 1));
        put(r, "KSN", "FFFF%s%08X", serial(), S.ksn++);
        return;
    }
    char ac[17], un[9], atc[5];
    cryptogram(ac, type == QUICKCHIP ? "TC" : "ARQC");
    snprintf(un, sizeof un, "%08X", (unsigned)(fnv(S.time, S.atc + 7) & 0xFFFFFFFF));
    snprintf(atc, sizeof atc, "%04X", S.atc & 0xFFFF);
    put(r, "PAN", "%s", pan);
    put(r, "AmountAuthorizedNumeric", "%s", S.amount);
    put(r, "ApplicationCryptogram", "%s", ac);
    if (type == CONTACTLESS) {
        put(r, "EncryptedEMVData", "%016llX", (unsigned long long)fnv(ac, fnv(pan, 0)));
        put(r, "OutcomeParameterSet", "%s", "30F0F00098F0FF00");
    }
    const char *tags[] = {"5A", pan, "9F02", S.amount, "5F2A", S.currency, "9A", S.date, "9F21", S.time, "9C", S.txType,
                          "9F1A", S.country, "9F26", ac, "9F36", atc, "9F37", un, "95", "0000008000"};
    put_tags(r, tags, type == CONTACT ? 14 : 22);
}

static struct { P_cb P; R_cb R; int session; } waiting;

/* The reader waits for the customer's card, then answers EMVStartTransaction. */
static void *wait_for_card(void *arg)
{
    (void)arg;
    int delay = env_int("RUANATIVE_CARD_DELAY_MS", 300), waited = 0;
    const char *reason = NULL;
    LOCK;
    P_cb P = waiting.P;
    R_cb R = waiting.R;
    int timeout = S.timeoutMs;
    UNLOCK;
    progress(P, PleaseInsertCard, NULL);
    for (;;) {
        LOCK;
        reason = S.cancelReason;
        UNLOCK;
        if (reason || waited >= delay) break;
        if (timeout > 0 && waited >= timeout) {
            reason = "TimeoutExpired";
            break;
        }
        sleep_ms(10);
        waited += 10;
    }
    Reply r = {0};
    put(&r, "Command", "EMVStartTransaction");
    put(&r, "ResponseCode", "Success");
    LOCK;
    S.pending = 0;
    S.cancelReason = NULL;
    if (!reason) {
        S.atc++;
        S.stage = 1;
        if (S.cardType == SWIPE) S.swipes++;
        else if (S.cardType == CONTACTLESS) S.taps++;
        else S.insertions++;
        if (S.cardType == CONTACT || S.cardType == QUICKCHIP) S.card[0] = 1;
        put_card(&r, S.cardType);
    }
    int type = S.cardType;
    UNLOCK;
    if (reason) {
        progress(P, 46 /* Cancelled */, reason);
        fail(&r, reason);
    } else {
        progress(P, type == SWIPE ? SwipeDetected : type == CONTACTLESS ? TapDetected : CardInserted, NULL);
        progress(P, ProcessingTransaction, NULL);
    }
    answer(&r, R);
    return NULL;
}

static void start_transaction(Reply *r, const Pair *pairs, int n, P_cb P, R_cb R)
{
    const char *amount = find(pairs, n, "AmountAuthorizedNumeric");
    if (!amount || !*amount || !isxdigit((unsigned char)amount[strlen(amount) - 1])) {
        fail(r, "MISSING_MANDATORY_PARAMETERS");
        answer(r, R);
        return;
    }
    LOCK;
    if (S.pending) {
        UNLOCK;
        fail(r, "CardReaderBusy");
        answer(r, R);
        return;
    }
    char last = (char)toupper((unsigned char)amount[strlen(amount) - 1]);
    S.cardType = (isdigit((unsigned char)last) ? last - '0' : last - 'A' + 10) % 4;
    if (S.cardType == CONTACTLESS && !S.contactless) S.cardType = CONTACT;
    copy_value(S.amount, sizeof S.amount, amount, "000000000000");
    copy_value(S.currency, sizeof S.currency, find(pairs, n, "TransactionCurrencyCode"), "0840");
    copy_value(S.date, sizeof S.date, find(pairs, n, "TransactionDate"), "000000");
    copy_value(S.time, sizeof S.time, find(pairs, n, "TransactionTime"), "000000");
    copy_value(S.txType, sizeof S.txType, find(pairs, n, "TransactionType"), "00");
    copy_value(S.country, sizeof S.country, find(pairs, n, "TerminalCountryCode"), "0840");
    S.pending = 1;
    S.stage = 0;
    S.cancelReason = NULL;
    waiting.P = P;
    waiting.R = R;
    UNLOCK;
    pthread_t t;
    if (pthread_create(&t, NULL, wait_for_card, NULL)) {
        LOCK;
        S.pending = 0;
        UNLOCK;
        fail(r, "ReaderGeneralError");
        answer(r, R);
        return;
    }
    pthread_detach(t);
}

static void continue_transaction(Reply *r, const char *command, const Pair *pairs, int n, R_cb R)
{
    LOCK;
    int contact = S.cardType == CONTACT, stage = S.stage;
    UNLOCK;
    if (!strcmp(command, "EMVTransactionStop")) {
        LOCK;
        S.stage = 0;
        int inserted = S.card[0] || S.card[2];
        UNLOCK;
        if (inserted) put(r, "CardInsertionStatus", "CardFullyInserted");
        answer(r, R);
        return;
    }
    int data = !strcmp(command, "EMVTransactionData");
    if (data ? !(contact && stage == 1) : !((contact && stage == 2) || (S.cardType == CONTACTLESS && stage == 1))) {
        fail(r, "CommandNotValidAtThisPoint");
        answer(r, R);
        return;
    }
    char ac[17], atc[5];
    LOCK;
    S.stage = data ? 2 : 3;
    snprintf(atc, sizeof atc, "%04X", S.atc & 0xFFFF);
    if (data) {
        cryptogram(ac, "ARQC");
        put(r, "ResponseType", "CONTACT_ONLINE_DOL");
        put(r, "ApplicationCryptogram", "%s", ac);
        UNLOCK;
        const char *tags[] = {"9F26", ac, "9F27", "80", "9F36", atc, "95", "0000008000", "9F02", S.amount};
        put_tags(r, tags, 10);
        answer(r, R);
        return;
    }
    /* the issuer's answer: "3030" (ASCII "00") approves, anything else declines */
    const char *issuer = find(pairs, n, "EMV_REQUEST_ISSUER_RESPONSE");
    if (!issuer) issuer = find(pairs, n, "AuthorizationResponseCode");
    int approved = issuer && (!strcmp(issuer, "3030") || !strcmp(issuer, "00"));
    cryptogram(ac, approved ? "TC" : "AAC");
    put(r, "ResponseType", "%s", contact ? "CONTACT_RESPONSE_DOL" : "CONTACTLESS_RESPONSE_DOL");
    put(r, "ApplicationCryptogram", "%s", ac);
    put(r, "AuthorizationResponseCode", "%s", approved ? "00" : "05");
    UNLOCK;
    const char *code = find(pairs, n, "AuthorizationCode");
    const char *tags[] = {"9F26", ac, "9F27", approved ? "40" : "00", "8A", approved ? "3030" : "3035", "9F36", atc, "89", code && is_hex(code) ? code : "00"};
    put_tags(r, tags, 10);
    answer(r, R);
}

EXPORT void nativeSendCommand(const char *const *kv, int32_t size, P_cb P, R_cb R)
{
    Pair pairs[64];
    int n = 0;
    for (int i = 0; i + 1 < size && n < 64; i += 2, n++) {
        pairs[n].key = kv[i];
        pairs[n].value = kv[i + 1];
    }
    const char *command = find(pairs, n, "Command");
    Reply r;
    if (!begin(&r, command ? command : "", P, R)) return;
    if (!command) {
        r.n = 0;
        put(&r, "ResponseCode", "Error");
        put(&r, "ErrorCode", "MISSING_MANDATORY_PARAMETERS");
        answer(&r, R);
    } else if (!strcmp(command, "EMVStartTransaction")) {
        start_transaction(&r, pairs, n, P, R);
    } else if (!strcmp(command, "EMVTransactionData") || !strcmp(command, "EMVCompleteTransaction") || !strcmp(command, "EMVTransactionStop")) {
        LOCK;
        int busy = S.pending;
        UNLOCK;
        if (busy) {
            fail(&r, "CardReaderBusy");
            answer(&r, R);
        } else {
            continue_transaction(&r, command, pairs, n, R);
        }
    } else {
        fail(&r, "InstructionNotSupportedByThisReader");
        answer(&r, R);
    }
}

EXPORT void nativeCancelLastCommand(void)
{
    LOCK;
    if (S.pending) S.cancelReason = "CommandCancelled";
    UNLOCK;
}

EXPORT void nativeResetDevice(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ResetDevice", P, R)) return;
    LOCK;
    if (S.pending) S.cancelReason = "CommandCancelled";
    S.stage = 0;
    memset(S.powered, 0, sizeof S.powered);
    memset(S.screen, 0, sizeof S.screen);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeWaitForInsertion(int32_t timeout, int32_t iface, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "WaitForInsertion", P, R)) return;
    if (timeout <= 0) {
        fail(&r, "TimeoutExpired");
        answer(&r, R);
        return;
    }
    progress(P, PleaseInsertCard, iface_name(iface));
    LOCK;
    S.card[iface == 16 ? 0 : iface & 31] = 1;
    S.insertions++;
    UNLOCK;
    progress(P, CardInserted, iface_name(iface));
    put(&r, "CardInsertionStatus", "CardFullyInserted");
    answer(&r, R);
}

EXPORT void nativeWaitForCardRemoval(int32_t ms, int32_t iface, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "WaitForCardRemoval", P, R)) return;
    LOCK;
    int present = card_present(iface);
    if (present) {
        S.card[0] = S.card[2] = iface == 16 ? 0 : S.card[0];
        S.card[iface & 31] = S.powered[iface & 31] = 0;
    }
    UNLOCK;
    if (present) {
        progress(P, PleaseRemoveCard, iface_name(iface));
        progress(P, CardRemoved, iface_name(iface));
    }
    put(&r, "CardInsertionStatus", "CardFullyRemoved");
    answer(&r, R);
}

EXPORT void nativePowerUpCard(int32_t iface, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "PowerUpCard", P, R)) return;
    LOCK;
    if (!card_present(iface)) fail(&r, "CardNotPresentOrNotFullyInserted");
    else {
        S.powered[iface & 31] = 1;
        put(&r, "APDUAnswer", "3B6800000073C84013009000%02X", iface & 255);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativePowerDownCard(int32_t iface, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "PowerDownCard", P, R)) return;
    LOCK;
    if (!S.powered[iface & 31]) fail(&r, "PowerNotAppliedToCard");
    S.powered[iface & 31] = 0;
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeExchangeAPDU(int32_t type, int32_t iface, int32_t page, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ExchangeAPDU", P, R)) return;
    LOCK;
    int powered = S.powered[iface & 31];
    UNLOCK;
    if (!powered) fail(&r, "PowerNotAppliedToCard");
    else if (page < 0 || page > 255) fail(&r, "InvalidParameters");
    else put(&r, "APDUAnswer", "%02X%02X%08X9000", type & 255, page, (unsigned)(fnv(CARD_PAN[0], (uint64_t)page + 1) & 0xFFFFFFFF));
    answer(&r, R);
}

EXPORT void nativeReadMifareUltralight(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ReadMifareUltralight", P, R)) return;
    LOCK;
    int present = S.card[5];
    UNLOCK;
    if (!present) fail(&r, "CardNotPresentOrNotFullyInserted");
    else {
        put(&r, "MifareUltralightUUID", "04%012llX", (unsigned long long)(fnv(S.address, 5) & 0xFFFFFFFFFFFFULL));
        put(&r, "MifareUltralightLanguageCode", "en");
        put(&r, "MifareUltralightText", "%s", serial());
    }
    answer(&r, R);
}

EXPORT void nativeSendRawCommand(const char *command, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "SendRawCommand", P, R)) return;
    if (!is_hex(command)) fail(&r, "InvalidParameters");
    else put(&r, "RawResponse", "%s9000", command);
    answer(&r, R);
}

EXPORT void nativeEcho(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "Echo", P, R)) return;
    put(&r, "Echo", "%u", S.commands);
    answer(&r, R);
}

/* ---- keypad, PIN and keyed entry (the customer types RUANATIVE_KEYPAD) ---- */

static void pin_reply(const char *command, const char *format, const char *keyLocator, const char *last4, int bypass, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, command, P, R)) return;
    if (!format || !*format || !keyLocator || !*keyLocator || (last4 && strlen(last4) != 4 && *last4)) {
        fail(&r, "InvalidParameters");
        answer(&r, R);
        return;
    }
    progress(P, PinEntryInProgress, NULL);
    const char *pin = keypad();
    if (bypass && !strcmp(pin, "0")) {
        put(&r, "OnlinePINBlock", "%s", "");
    } else {
        char clear[64];
        snprintf(clear, sizeof clear, "%s|%s|%s|%s|%u", format, keyLocator, last4 ? last4 : "", pin, S.ksn);
        put(&r, "OnlinePINBlock", "%016llX", (unsigned long long)fnv(clear, 0));
        put(&r, "OnlinePINBlockFormat", "%s", format);
        put(&r, "OnlinePINKeyLocator", "%s", keyLocator);
    }
    LOCK;
    put(&r, "KSN", "FFFF%s%08X", serial(), S.ksn++);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativepromptPinTDESBlockWithEncryptedPANwithPinByPass(int32_t language, const char *format, const char *keyLocator, const char *last4, const char *mac,
                                                                  int32_t clearLast, int32_t interDigit, int32_t bypass, P_cb P, R_cb R)
{
    pin_reply("KeyPadControl", format, keyLocator, last4 ? last4 : "", bypass, P, R);
}

EXPORT void nativePromptPinTDESBlockWithOnGuardEncryptedPAN(int32_t language, const char *format, const char *keyLocator, const char *mac, int32_t clearLast,
                                                            int32_t interDigit, int32_t bypass, P_cb P, R_cb R)
{
    pin_reply("KeyPadControl", format, keyLocator, NULL, bypass, P, R);
}

EXPORT void nativepromptPinMasterSessionKeyWithEncryptedPAN(const char *isoLanguage, const char *format, const char *keyLocator, const char *last4, int32_t clearLast,
                                                            int32_t interDigit, P_cb P, R_cb R)
{
    pin_reply("KeyPadControl", format, keyLocator, last4 ? last4 : "", 0, P, R);
}

static void keyed(const char *command, int keyedData, int onGuard, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, command, P, R)) return;
    if (keyedData < 0 || keyedData > 10) {
        fail(&r, "InvalidParameters");
        answer(&r, R);
        return;
    }
    progress(P, 88 /* EnterCardNumberOrSwipeCard */, NULL);
    const char *pan = CARD_PAN[0];
    int onlyCvv = keyedData == 3 || keyedData == 4, withCvv = keyedData == 0 || keyedData == 5 || onlyCvv;
    if (!onlyCvv) {
        if (onGuard) put(&r, "EncryptedTrack", "%016llX", (unsigned long long)fnv(pan, S.ksn + 1));
        else put(&r, "ManuallyEnteredPAN", "%s", pan);
        put(&r, "Last4PANDigits", "%s", pan + strlen(pan) - 4);
        put(&r, "ManuallyEnteredExpiryDate", "2812");
    }
    if (withCvv) put(&r, "CardSecurityCode", "%.*s", keyedData == 4 ? 4 : 3, keypad());
    answer(&r, R);
}

EXPORT void nativeCollectKeyedCardData(P_cb P, R_cb R) { keyed("KeyPadControl", 0, 0, P, R); }
EXPORT void nativeCollectKeyedCardDataWithKeyedData(int32_t keyedData, P_cb P, R_cb R) { keyed("KeyPadControl", keyedData, 0, P, R); }
EXPORT void nativeCollectKeyedCardDataOnGuard(P_cb P, R_cb R) { keyed("KeyPadControl", 0, 1, P, R); }
EXPORT void nativeCollectKeyedCardDataOnGuardWithKeyedData(int32_t keyedData, P_cb P, R_cb R) { keyed("KeyPadControl", keyedData, 1, P, R); }

EXPORT void nativeCollectZipCode(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "KeyPadControl", P, R)) return;
    put(&r, "ZipCode", "%.10s", keypad());
    answer(&r, R);
}

EXPORT void nativeCollectTipAmount(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "CollectTipAmount", P, R)) return;
    put(&r, "TipAmount", "%012lld", atoll(keypad()));
    answer(&r, R);
}

EXPORT void nativeCaptureKeyPress(int32_t timeout, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "KeyPadControl", P, R)) return;
    if (timeout <= 0) fail(&r, "TimeoutExpired");
    else put(&r, "CaptureKeyPress", "%c", keypad()[0]);
    answer(&r, R);
}

/* ---- keys, RKI, MAC, E2EE ---- */

EXPORT void nativeRetrieveKSN(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "RetrieveKSN", P, R)) return;
    LOCK;
    put(&r, "KSN", "FFFF%s%08X", serial(), S.ksn);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeRetrieveKSNExt(int32_t index, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "RetrieveKSN", P, R)) return;
    if (index < 0 || index > 9) fail(&r, "InvalidParameters");
    else {
        LOCK;
        put(&r, "KSN", "FF%02X%s%08X", index, serial(), S.ksn);
        UNLOCK;
    }
    answer(&r, R);
}

static const char *session_key(const char *locator)
{
    for (int i = 0; locator && i < S.sessionKeyCount; i++) if (!strcmp(S.sessionKeys[i][0], locator)) return S.sessionKeys[i][1];
    return NULL;
}

EXPORT void nativeLoadSessionKey(int32_t keyLength, int32_t usage, const char *sessionLocator, const char *masterLocator, const char *encryptedKey,
                                 const char *checkValue, const char *id, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "LoadSessionKey", P, R)) return;
    if (!sessionLocator || !*sessionLocator || strlen(sessionLocator) > 40 || !is_hex(encryptedKey) || (int)strlen(encryptedKey) != keyLength * 2) {
        fail(&r, "InvalidParameters");
        answer(&r, R);
        return;
    }
    char kcv[8];
    snprintf(kcv, sizeof kcv, "%06X", (unsigned)(fnv(encryptedKey, fnv(masterLocator, 0)) & 0xFFFFFF));
    if (checkValue && *checkValue && strcasecmp(checkValue, kcv)) {
        fail(&r, "MasterOrSessionKCVDoesnotMatch");
        answer(&r, R);
        return;
    }
    LOCK;
    int i = 0;
    while (i < S.sessionKeyCount && strcmp(S.sessionKeys[i][0], sessionLocator)) i++;
    if (i < 8) {
        snprintf(S.sessionKeys[i][0], sizeof S.sessionKeys[i][0], "%s", sessionLocator);
        snprintf(S.sessionKeys[i][1], sizeof S.sessionKeys[i][1], "%s", kcv);
        if (i == S.sessionKeyCount) S.sessionKeyCount++;
    }
    UNLOCK;
    put(&r, "MasterSessionKeyLocator", "%s", sessionLocator);
    put(&r, "KeyUsage", "%d", usage);
    answer(&r, R);
}

static void mac_of(char *out, const char *key, const char *data, int algorithm)
{
    snprintf(out, 17, "%016llX", (unsigned long long)fnv(data, fnv(key, (uint64_t)algorithm + 1)));
}

EXPORT void nativeComputeMacWithMasterSessionEncryption(int32_t algorithm, const char *locator, const char *data, P_cb P, R_cb R)
{
    Reply r;
    char mac[17];
    if (!begin(&r, "ComputeMacMasterSession", P, R)) return;
    LOCK;
    const char *key = session_key(locator);
    if (!key) fail(&r, "MasterOrSessionKeyNotFound");
    else if (!is_hex(data)) fail(&r, "InvalidParameters");
    else {
        mac_of(mac, key, data, algorithm);
        put(&r, "ComputedMac", "%s", mac);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeComputeMacWithMasterSessionEncryptionP106(int32_t algorithm, const char *locator, int32_t panIncluded, int32_t panOffset, int32_t panLength,
                                                            const char *data, P_cb P, R_cb R)
{
    Reply r;
    char mac[17];
    if (!begin(&r, "ComputeMacMasterSessionP106", P, R)) return;
    LOCK;
    const char *key = session_key(locator);
    if (!key) fail(&r, "MasterOrSessionKeyNotFound");
    else if (!is_hex(data) || (panIncluded && (panOffset < 0 || panLength < 0 || panOffset + panLength > (int)strlen(data)))) fail(&r, "InvalidParameters");
    else {
        mac_of(mac, key, data, algorithm);
        put(&r, "ComputedMac", "%s", mac);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeVerifyMacWithMasterSessionEncryption(int32_t algorithm, const char *locator, const char *mac, const char *data, P_cb P, R_cb R)
{
    Reply r;
    char expected[17];
    if (!begin(&r, "VerifyMacMasterSession", P, R)) return;
    LOCK;
    const char *key = session_key(locator);
    if (!key) fail(&r, "MasterOrSessionKeyNotFound");
    else if (!is_hex(data) || !mac) fail(&r, "InvalidParameters");
    else {
        mac_of(expected, key, data, algorithm);
        put(&r, "VerifyMacResult", "%s", strcasecmp(expected, mac) ? "False" : "True");
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeEnableRKIMode(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "EnableRKIMode", P, R)) return;
    LOCK;
    S.rki = S.rki ? S.rki : -1;
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeTriggerRKI(const char *rkms, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "TriggerRKI", P, R)) return;
    LOCK;
    if (!S.rki) fail(&r, "RkiModeNotEnabled");
    else if (!rkms || !*rkms) fail(&r, "TriggerRkiFailed");
    else {
        S.rki = S.rki < 0 ? 1 : S.rki + 1;
        S.ksn = 0;
        put(&r, "KSN", "FFFF%s%08X", serial(), S.ksn);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeGetRKIErrorCode(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetRKIErrorCode", P, R)) return;
    LOCK;
    /* RKIErrorCodes: EM_SUCCESS after an injection, EM_ERROR before */
    put(&r, "ErrorDetails", "%s", S.rki > 0 ? "EM_SUCCESS" : "EM_ERROR");
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeSetE2EKey(int32_t slot, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "SetE2EKey", P, R)) return;
    if (slot < 0 || slot > 9) fail(&r, "InvalidParameters");
    else {
        S.e2eSlot = slot;
        put(&r, "SetE2EKey", "%d", slot);
    }
    answer(&r, R);
}

static void put_e2ee(Reply *r)
{
    static const char *const keys[] = {"E2EEMode", "NBin", "ExtensiveFlag", "EncryptionPANEndType", "EncryptionType", "PaddingType", "MSRFormat", "EMVFormat"};
    for (int i = 0; i < 8; i++) put(r, keys[i], "%d", S.e2ee[i]);
}

EXPORT void nativeSetE2EECustomConfig(int32_t mode, int32_t nBin, int32_t extensive, int32_t panEnd, int32_t encryption, int32_t padding, int32_t msr,
                                      int32_t emv, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "SetE2EECustomConfig", P, R)) return;
    if (nBin < 0 || nBin > 8) fail(&r, "InvalidParameters");
    else {
        int values[8] = {mode, nBin, extensive ? 1 : 0, panEnd, encryption, padding, msr, emv};
        LOCK;
        memcpy(S.e2ee, values, sizeof values);
        put_e2ee(&r);
        UNLOCK;
    }
    answer(&r, R);
}

EXPORT void nativeResetE2EECustomConfigToDefault(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ResetE2EECustomConfigToDefault", P, R)) return;
    LOCK;
    memset(S.e2ee, 0, sizeof S.e2ee);
    S.obfuscation = 0;
    put_e2ee(&r);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeSetE2EEObfuscationLevel(int32_t level, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "SetE2EEObfuscationLevel", P, R)) return;
    if (level < 0 || level > 3) fail(&r, "InvalidParameters");
    else {
        S.obfuscation = level;
        put(&r, "RawResponse", "%d", level);
    }
    answer(&r, R);
}

EXPORT void nativeGetE2EECustomConfig(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "GetE2EECustomConfig", P, R)) return;
    LOCK;
    put_e2ee(&r);
    UNLOCK;
    answer(&r, R);
}

/* RSA-OAEP keys are kept by name, as "name;" entries. */
static char *rsa_find(const char *name, char *entry, size_t room)
{
    snprintf(entry, room, "%s;", name);
    char *p = S.rsa;
    while ((p = strstr(p, entry)) && p != S.rsa && p[-1] != ';') p++;
    return p;
}

EXPORT void nativeSelectRsaOaepPublicKey(const char *name, P_cb P, R_cb R)
{
    Reply r;
    char entry[80];
    if (!begin(&r, "SelectRsaOaepPublicKey", P, R)) return;
    LOCK;
    if (!name || !*name || strlen(name) > 64) fail(&r, "RsaOaepInvalidRequest");
    else if (!rsa_find(name, entry, sizeof entry)) fail(&r, "RsaOaepKeyNotFound");
    else put(&r, "RSAKeyIDOAEP", "%s", name);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeDeleteRsaOaepPublicKey(const char *name, P_cb P, R_cb R)
{
    Reply r;
    char entry[80], *at;
    if (!begin(&r, "DeleteRsaOaepPublicKey", P, R)) return;
    LOCK;
    if (!name || !*name || strlen(name) > 64) fail(&r, "RsaOaepInvalidRequest");
    else if (!(at = rsa_find(name, entry, sizeof entry))) fail(&r, "RsaOaepKeyNotFound");
    else memmove(at, at + strlen(entry), strlen(at + strlen(entry)) + 1);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeUpdateRsaOaepPublicKeyDynamically(const char *name, const char *keyFile, const char *signature, P_cb P, R_cb R)
{
    Reply r;
    char entry[80];
    if (!begin(&r, "UpdateRsaOaepPublicKeyDynamically", P, R)) return;
    long size = 0;
    char *key = read_file(keyFile, &size);
    free(key);
    LOCK;
    if (!name || !*name || strlen(name) > 64) fail(&r, "RsaOaepInvalidRequest");
    else if (!key || !size) fail(&r, "RsaOaepInvalidPublicKey");
    else if (!signature || !*signature) fail(&r, "RsaOaepSignatureCheckFailed");
    else if (rsa_find(name, entry, sizeof entry)) fail(&r, "RsaOaepKeyWithSameNameExists");
    else if (strlen(S.rsa) + strlen(entry) >= sizeof S.rsa) fail(&r, "RsaOaepFileSystemFailure");
    else {
        strcat(S.rsa, entry);
        put(&r, "RSAKeyIDOAEP", "%s", name);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeBluetoothPairing(int32_t mode, const char *pin, R_cb R)
{
    Reply r;
    if (!begin(&r, "BluetoothPairing", NULL, R)) return;
    if ((mode == 6 || mode == 7) && (!pin || strlen(pin) < 4)) fail(&r, "InvalidParameters");
    else if (S.commType != BLUETOOTH && mode != 1) fail(&r, "NOT_SUPPORTED_BY_READER");
    else put(&r, "RawResponse", "%d", mode);
    answer(&r, R);
}

/* ---- device log records ---- */

EXPORT void nativeStartLogRecord(int32_t transactionLogsOnly, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "StartLogRecord", P, R)) return;
    LOCK;
    S.recording = 1;
    S.txLogsOnly = transactionLogsOnly;
    S.deviceLog[0] = 0;
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeStopLogRecord(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "StopLogRecord", P, R)) return;
    LOCK;
    if (!S.recording) fail(&r, "CommandNotValidAtThisPoint");
    S.recording = 0;
    UNLOCK;
    answer(&r, R);
}

static void usb_log(const char *command, int start, P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, command, P, R)) return;
    LOCK;
    if (S.commType != USB) fail(&r, "NOT_SUPPORTED_BY_READER");
    else S.recording = start;
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeStartLogRecordViaUSB(P_cb P, R_cb R) { usb_log("StartLogRecordViaUSB", 1, P, R); }
EXPORT void nativeStopLogRecordViaUSB(P_cb P, R_cb R) { usb_log("StopLogRecordViaUSB", 0, P, R); }

EXPORT void nativeRetrieveLog(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "RetrieveLog", P, R)) return;
    LOCK;
    put(&r, "DeviceLogs", "%s", S.deviceLog);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeDeleteLog(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "DeleteLog", P, R)) return;
    LOCK;
    S.deviceLog[0] = 0;
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeResetLog(P_cb P, R_cb R)
{
    Reply r;
    if (!begin(&r, "ResetLog", P, R)) return;
    LOCK;
    S.deviceLog[0] = 0;
    S.recording = 0;
    UNLOCK;
    answer(&r, R);
}

/* ---- VAS (value-added services) ---- */

static int vas_begin(Reply *r, const char *command, R_cb R)
{
    if (!begin(r, command, NULL, R)) return 0;
    LOCK;
    size_t len = strlen(S.vasLog);
    if (len + strlen(command) + 2 < sizeof S.vasLog) snprintf(S.vasLog + len, sizeof S.vasLog - len, "%s%s", len ? "," : "", command);
    UNLOCK;
    return 1;
}

static void vas_fail(Reply *r, const char *error, const char *message)
{
    fail(r, error);
    snprintf(S.vasError, sizeof S.vasError, "%s", message);
}

EXPORT void nativeGetVASVersion(R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "GetVASVersion", R)) return;
    put(&r, "VASVersion", "%s", S.fw[2]);
    answer(&r, R);
}

EXPORT void nativeGetVASMerchantsCount(R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "GetVASMerchantCount", R)) return;
    put(&r, "VASMerchantsCount", "%d", S.vasCount);
    answer(&r, R);
}

EXPORT void nativeClearVASMerchants(R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "ClearVASMerchants", R)) return;
    LOCK;
    S.vasCount = 0;
    UNLOCK;
    put(&r, "VASMerchantsCount", "0");
    answer(&r, R);
}

EXPORT void nativeGetVASExchangedMessagesLog(R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "GetVASExchangedMessageLog", R)) return;
    LOCK;
    put(&r, "VASExchangedMessageLog", "%s", S.vasLog);
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeGetVASErrorMessage(R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "GetVASErrorMessage", R)) return;
    put(&r, "LastVASErrorMessage", "%s", S.vasError);
    answer(&r, R);
}

EXPORT void nativeEnableVASMode(int32_t mode, R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "EnableVASMode", R)) return;
    if (mode < 0 || mode > 4) vas_fail(&r, "VASBadValue", "bad VAS mode");
    else {
        S.vasMode = mode;
        put(&r, "VasSetMode", "%d", mode);
    }
    answer(&r, R);
}

EXPORT void nativeEnableVASPLSEState(int32_t enabled, R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "EnableVASPLSEState", R)) return;
    S.pls = enabled ? 1 : 0;
    put(&r, "RawResponse", "%s", enabled ? "True" : "False");
    answer(&r, R);
}

EXPORT void nativeAddVASMerchant(int32_t mode, const char *id, const char *url, const char *filter, R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "AddVASMerchant", R)) return;
    LOCK;
    if (!id || !*id || strlen(id) >= sizeof S.vasIds[0]) vas_fail(&r, "VASBadLength", "merchant id length");
    else if (S.vasCount == 8) vas_fail(&r, "VASMaxMerchantLimitReached", "8 merchants");
    else {
        snprintf(S.vasIds[S.vasCount++], sizeof S.vasIds[0], "%s", id);
        put(&r, "VASMerchantsCount", "%d", S.vasCount);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeEnableVASModeForMerchant(int32_t mode, const char *id, R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "EnableVASModeForMerchant", R)) return;
    LOCK;
    int found = 0;
    for (int i = 0; id && i < S.vasCount; i++) found |= !strcmp(S.vasIds[i], id);
    if (!found) vas_fail(&r, "VASParameterNotSet", "unknown merchant");
    else {
        S.vasMode = mode;
        put(&r, "VasSetMode", "%d", mode);
    }
    UNLOCK;
    answer(&r, R);
}

EXPORT void nativeGetVASDataforMerchant(int32_t index, R_cb R)
{
    Reply r;
    if (!vas_begin(&r, "GetVASData", R)) return;
    LOCK;
    if (index < 0 || index >= S.vasCount) vas_fail(&r, "VASBadValue", "merchant index");
    else put(&r, "VASData", "{\"vas_merchant_id\":\"%s\",\"vas_mobile_token\":\"%016llX\",\"vas_data\":\"%s\"}", S.vasIds[index],
             (unsigned long long)fnv(S.vasIds[index], fnv(S.address, 0)), serial());
    UNLOCK;
    answer(&r, R);
}
