/* Stand-in for flxdrv.dll, the card terminal vendor's native driver, together with the PSAM
 * payment terminal behind it (no device here: the terminal is simulated in this file).
 * ZALVOTRA (005, Terminal.cs RegisterCallBacks) and PointTerminal (002) bind its stdcall "VB"
 * exports by name; each export below has the parameters of the delegate that binds it.
 * Built by stubs/build.sh as stubs/flxdrv/libflxdrv.so. Exports (C view of the delegates):
 *   int  _flxSetConfigurationVB@16(int cmd 1 connection|5 trace folder, int comtype 1 RS232|2 IP, char *port, int baud)
 *   void _flxSetTraceVB@4(int level 1-4, 5 none)      void _flxInitCallbackVB@8(int FLX_CALLBACK, fnptr)
 *   int  _flxConnectVB@4(int), _flxOpenVB@0(), _flxCloseVB@0(), _flxDisconnectVB@0()
 *   BSTR _flxTerminalPropertiesVB@16(int FLX_PROPSCOMMAND, byte data[1000], uint length, uint *error)
 *   int  _flxCardTransactionVB@24(int transtype | 0x80 keyed, uint amount, int currency, int mi, uint refno, uint *error)
 *   int  _flxAdministrationVB@8(int FLX_ADMIN_FUNCTION, uint *error)
 *   int  _flxGetDCPropertiesVB@12(int cmd, STAN *stan, DC_RESULT *result)
 *   int  _flxIdleIPforwardingVB@8(int sync, int *error)   int _flxDropIpVB@12(char *ip, char *ident, int to_do)
 *   int  _flxGetSetEcrExtendedFunctionsVB@8(byte 133 get|132 set, int *value)
 * Strings to and from the ECR are BSTRs (UTF-16 with a 4-byte length before them), as the
 * delegates marshal them; callbacks run on the caller's thread, during the call.
 *
 * Return codes: CONNECT_RETURN_VALUES (OK 0, NO_INIFILE 1, COMPORTINITFAILURE 3, COMPORTOPEN 6,
 * FUNCTION_NOT_POSSIBLE 8) for connect/open/close/disconnect; RETURN_VALUES (SUCCESS 0,
 * FAILURE 1, FUNCTION_NOT_POSSIBLE 8) for the others. On FAILURE the error (ASW1ASW2) says why:
 *   0x1001 aborted by the operator            0x1008 nothing to cancel
 *   0x1002 card refused by the ECR             0x1009 prepaid balance too low
 *   0x1003 amount missing or above 100000,00   0x100A keyed card not confirmed
 *   0x1004 offline above 500,00 without code   0x100B no barcode
 *   0x1005 signature refused                   0x100C unknown transaction type
 *   0x1006 no open authorisation               0x100D no answer to a prompt (60 s)
 *   0x1007 capture above the authorised amount 0x1051 declined by the issuer (amount ends in ,51)
 *   0x100E token missing or naming no authorisation
 *   0x2001 admin parameters missing or wrong   0x2002 record not found
 *   0x2003 admin function not supported        0x2004 no card in the reader
 * Admin parameters come before flxAdministration through flxTerminalProperties with
 * ADMIN_PROPS_SET / SETIP_SETTINGS / SETTELEDONE_SETTINGS, as text in the data buffer:
 * 28 "stan,file_id,file_type,psam_sub", 37 "file_id", 38 "[currency,]batch", 42 "ip",
 * 45 "ip,netmask,gateway,dns1,dns2,host" (all empty = DHCP), 49 "host,port".
 * With FLXDRV_TOKEN=1 in the environment the terminal is a token terminal (TOKEN property 1): an
 * approved authorisation hands the ECR its token (GET_TOKEN), and supplementary authorisation,
 * capture, reversal, post purchase and post refund ask for one (PUT_TOKEN). */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#if defined(__i386__)
#define API __attribute__((stdcall))
#else
#define API
#endif
/* GNU ld takes '@' in a symbol name for a version: the exports are linked as NAME_N and renamed
 * NAME@N afterwards by atnames.c (see stubs/build.sh). */
#define EXPORT(ret, name, sym, args) __attribute__((visibility("default"))) ret API name args __asm__(sym); ret API name args

typedef uint16_t *BSTR;
enum { ST_DISCONNECTED, ST_CONNECTED, ST_OPEN };
enum { CB_SET_CARDDATA = 100, CB_PRINT_RECEIPT, CB_DISPLAY_STATUS, CB_ABORT, CB_VERSIGCONFIRM = 105,
       CB_ADVICEFLAG, CB_MENU = 113, CB_MENURESULT, CB_GET_BINARY_RECEIPT, CB_EARLY_STAN_PAN,
       CB_BREAK_IP, CB_PUT_TOKEN = 119, CB_GET_TOKEN, CB_STOPLIST = 122, CB_PRE_RESULT, CB_HOSTADVICE = 125, CB_SET_EXTENDED_AMOUNT = 127,
       CB_GET_EXTENDED_AMOUNT, CB_PUT_SCAN_BAR_CODE = 131, CB_LAST = 140 };
enum { E_ABORTED = 0x1001, E_CARD, E_AMOUNT, E_AUTHCODE, E_SIGNATURE, E_NOAUTH, E_OVERAUTH, E_NOORIG,
       E_BALANCE, E_NOTCONFIRMED, E_BARCODE, E_TYPE, E_TIMEOUT, E_NOTOKEN, E_DECLINED = 0x1051,
       E_PARAM = 0x2001, E_NOTFOUND, E_UNSUPPORTED, E_NOCARD };
#define FLOOR_LIMIT 50000u
#define MAX_AMOUNT 10000000u

typedef void (API *cb_text_int)(BSTR, int);
typedef void (API *cb_int_text_pint)(int, BSTR, int *);
typedef void (API *cb_text_int_pint)(BSTR, int, int *);
typedef void (API *cb_pint)(int *);
typedef void (API *cb_void)(void);
typedef void (API *cb_text)(BSTR);
typedef void (API *cb_menu)(unsigned char, int, unsigned char, BSTR);
typedef void (API *cb_pint_pint)(int *, int *);
typedef void (API *cb_int_pint)(int, int *);
typedef void (API *cb_pbstr_pint)(BSTR *, int *);
typedef void (API *cb_amount)(unsigned *, int, int *);
typedef void (API *cb_pint_pbstr_pint)(int *, BSTR *, int *);
typedef void (API *cb_tag_text)(unsigned char, BSTR);

/* A one-dimensional SAFEARRAY of bytes, as the token callbacks take it. */
typedef struct {
    uint16_t dims, features;
    uint32_t element_size, locks;
    void *data;
    uint32_t count;
    int32_t lower;
} safearray_t;
typedef void (API *cb_get_token)(int, safearray_t **, BSTR, int *);
typedef void (API *cb_put_token)(int *, safearray_t **);

typedef struct {
    unsigned stan, amount, batch;
    int type, currency, ok, cancelled, open_auth, offline, in_store;
    unsigned error;
    char auth[8], pan[24], circuit[12];
    time_t when;
} txn_t;

static void *cb[CB_LAST - 100];
static int state = ST_DISCONNECTED, configured, com_type, baud, trace_level = 5;
static char port[256], trace_dir[1024], params[1000], last_receipt[4096];
static char ip[5][16], teledone[2][64];
static unsigned stan_no, batch_no = 1, ecr_ext, contrast = 5, backlight = 1, prepaid_balance = 100000;
static txn_t journal[128];
static int journal_len;
static char events[16][64];
static int event_count;
static BSTR props_result;

/* ---------- helpers ---------- */

static BSTR bstr(const char *utf8)
{
    size_t n = strlen(utf8), m = 0;
    uint32_t *p = malloc(4 + 2 * n + 2);
    uint16_t *w = (uint16_t *)(p + 1);
    const unsigned char *s = (const unsigned char *)utf8;
    while (*s) {
        unsigned c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0 && s[0]) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s++; }
        w[m++] = (uint16_t)c;
    }
    w[m] = 0;
    p[0] = (uint32_t)(m * 2);
    return w;
}

static void bstr_free(BSTR b)
{
    if (b != NULL)
        free((uint32_t *)b - 1);
}

static void bstr_to_ascii(BSTR b, char *out, size_t size)
{
    size_t i = 0;
    uint32_t n = b != NULL ? ((uint32_t *)b)[-1] / 2 : 0;
    for (; b != NULL && i < n && i + 1 < size; i++)
        out[i] = b[i] < 0x80 ? (char)b[i] : '?';
    out[i] = 0;
}

static void appendf(char *buf, size_t size, const char *fmt, ...)
{
    size_t len = strlen(buf);
    va_list ap;
    va_start(ap, fmt);
    if (len < size)
        vsnprintf(buf + len, size - len, fmt, ap);
    va_end(ap);
}

static void trace(const char *fmt, ...)
{
    char path[1100];
    FILE *f;
    va_list ap;
    if (trace_level > 4 || trace_dir[0] == 0)
        return;
    snprintf(path, sizeof path, "%sflxdrv.log", trace_dir);
    if ((f = fopen(path, "a")) == NULL)
        return;
    va_start(ap, fmt);
    fprintf(f, "%ld ", (long)time(NULL));
    vfprintf(f, fmt, ap);
    fputc('\n', f);
    va_end(ap);
    fclose(f);
}

static void event(const char *text)
{
    time_t t = time(NULL);
    char stamp[20];
    strftime(stamp, sizeof stamp, "%d-%m-%Y %H:%M", localtime(&t));
    snprintf(events[event_count % 16], 64, "%s %s", stamp, text);
    event_count++;
}

static const char *money(unsigned amount, char *buf)
{
    sprintf(buf, "%u,%02u", amount / 100, amount % 100);
    return buf;
}

static const char *currency_name(int code)
{
    switch (code) {
    case 208: return "DKK"; case 352: return "ISK"; case 392: return "JPY"; case 578: return "NOK";
    case 752: return "SEK"; case 756: return "CHF"; case 826: return "GBP"; case 840: return "USD";
    case 978: return "EUR"; default: return "???";
    }
}

static void display(const char *text, int line)
{
    if (cb[CB_DISPLAY_STATUS - 100]) {
        BSTR b = bstr(text);
        ((cb_text_int)cb[CB_DISPLAY_STATUS - 100])(b, line);
        bstr_free(b);
    }
}

static void print_receipt(int status, const char *text)
{
    int rc = 1;
    if (status != 3)
        snprintf(last_receipt, sizeof last_receipt, "%s", text);
    if (cb[CB_PRINT_RECEIPT - 100]) {
        BSTR b = bstr(text);
        ((cb_int_text_pint)cb[CB_PRINT_RECEIPT - 100])(status == 3 ? 0 : status, b, &rc);
        bstr_free(b);
    }
    trace("receipt status=%d rc=%d", status, rc);
}

static void send_text(int id, const char *text)
{
    if (cb[id - 100]) {
        BSTR b = bstr(text);
        ((cb_text)cb[id - 100])(b);
        bstr_free(b);
    }
}

/* The operator's wish to abort, as the ECR answers the abort poll. */
static int abort_wanted(void)
{
    int cmd = 2;
    if (cb[CB_ABORT - 100])
        ((cb_pint)cb[CB_ABORT - 100])(&cmd);
    return cmd == 1;
}

/* Waits ms milliseconds like a terminal waiting for the customer, polling the abort flag. */
static int wait_abortable(int ms)
{
    for (; ms > 0; ms -= 100) {
        if (abort_wanted())
            return 1;
        usleep(100000);
    }
    return abort_wanted();
}

static const char *terminal_id(void)
{
    static char id[9];
    unsigned h = 2166136261u;
    const char *p;
    for (p = port; *p; p++)
        h = (h ^ (unsigned char)*p) * 16777619u;
    sprintf(id, "%08u", h % 100000000u);
    return id;
}

static const char *labels =
    "TERMINALID;RECEIPTTYPE;GRATUITYMODEL;DCC;TOKEN;PREPAID;KEYENTRY;OFFLINE;IP_ROUTING;MERCHANTNUMBER;"
    "MERCHANTNAME;MERCHANTCITY;MERCHANTADDRESS;MERCHANTZIP;MERCHANTPHONE;MERCHANTBRN;FLXTRACELEVEL;"
    "LANGUAGE;VAT;USERINPUT;COUNTRYCODE;DEFAULTCURRENCY;CONTACTLESSFLAGS;TERMINALTYPE;DCCMARKUP;TCS;"
    "SOFTWARE_VERSION;CDP;PSAM_CDP;HARWARENAME;EIE;PSAM_EIE;ISSUER_ENVELOPE_NON_EMV_SIZE;"
    "ISSUER_ENVELOPE_EMV_SIZE;TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE;TOTAL_ISSUER_ENVELOPE_EMV_SIZE;"
    "ERECEIPTSCHEMES;PSAMVERSION;BUILD_DATE;IPADDRESS;NETMASK;GATEWAY;BATCHNUMBER;STAN;CONTRAST";

/* Named after the PointTerminal FlexTransactionData members they fill (Binary + name, '_' aside). */
static const char *ext_labels =
    "TERMINAL_ID;STAN;TRANSACTION_TIME;TIME;TRANSTYPE;AMOUNT_TOTAL;CURRENCY_CODE;PAN;CARDTYPE;PSAMID;"
    "AUTHORIZATION_CODE;STATUS;ASW1ASW2;CVM_STATUS;CARD_DATA_SOURCE;BATCH_NUMBER;AGREEMENT_NUMBER;NAME;"
    "REF_NUMBER;OFFLINE;BACK;VAT;AMOUNT_FEE;TOTAL;TCC;AID;CARD_NAME;LANGUAGE;COUNTRY;RECEIPTNO;"
    "E_RECEIPT;SIGNATURE";

static int token_terminal(void)
{
    const char *v = getenv("FLXDRV_TOKEN");
    return v != NULL && strcmp(v, "1") == 0;
}

static void props_values(char *out, size_t size)
{
    const char *own_ip = ip[0][0] ? ip[0] : (com_type == 2 ? port : "DHCP");
    snprintf(out, size,
             "%s,1,0,0,%d,1,1,1,%d,5512345,Testbutik,K\xc3\xb8" "benhavn,Vestergade 1,1456,33123456,12345678,%d,"
             "DA,25,0,208,208,%u,PSAM,0,1,flxdrv stand-in 1.0,1,1,stand-in,0,0,0,0,0,0,0,1.0,%s,%s,%s,%s,%u,%06u,%u",
             terminal_id(), token_terminal(), com_type == 2, trace_level, ecr_ext, __DATE__, own_ip, ip[1], ip[2], batch_no,
             stan_no, contrast);
}

/* ---------- connection ---------- */

EXPORT(int, flx_set_configuration, "_flxSetConfigurationVB_16", (int command, int type, const char *value, int baudrate))
{
    trace("SetConfiguration(%d, %d, %s, %d)", command, type, value ? value : "", baudrate);
    if (command == 5) {
        snprintf(trace_dir, sizeof trace_dir, "%s", value ? value : "");
        return 0;
    }
    if (command != 1)
        return 1;
    if (state != ST_DISCONNECTED)
        return 8;
    com_type = type;
    baud = baudrate;
    snprintf(port, sizeof port, "%s", value ? value : "");
    configured = 1;
    return 0;
}

EXPORT(void, flx_set_trace, "_flxSetTraceVB_4", (int level))
{
    trace_level = level;
    trace("SetTrace(%d)", level);
}

EXPORT(void, flx_init_callback, "_flxInitCallbackVB_8", (int id, void *function))
{
    if (id >= 100 && id < CB_LAST)
        cb[id - 100] = function;
}

EXPORT(int, flx_connect, "_flxConnectVB_4", (int flags))
{
    int rc = 0;
    if (!configured)
        rc = 1;
    else if (state != ST_DISCONNECTED)
        rc = 6;
    else if ((com_type != 1 && com_type != 2) || port[0] == 0)
        rc = 3;
    else {
        state = ST_CONNECTED;
        event("Forbundet");
    }
    trace("Connect(%d) = %d", flags, rc);
    return rc;
}

EXPORT(int, flx_open, "_flxOpenVB_0", (void))
{
    int rc = state == ST_CONNECTED ? 0 : 8;
    if (rc == 0) {
        state = ST_OPEN;
        event("Åbnet");
        display("Terminal klar", 1);
    }
    trace("Open() = %d", rc);
    return rc;
}

EXPORT(int, flx_close, "_flxCloseVB_0", (void))
{
    int rc = state == ST_OPEN ? 0 : 8;
    if (rc == 0) {
        state = ST_CONNECTED;
        event("Lukket");
    }
    trace("Close() = %d", rc);
    return rc;
}

EXPORT(int, flx_disconnect, "_flxDisconnectVB_0", (void))
{
    int rc = state == ST_CONNECTED ? 0 : 8;
    if (rc == 0) {
        state = ST_DISCONNECTED;
        event("Afbrudt");
    }
    trace("Disconnect() = %d", rc);
    return rc;
}

/* Drops (to_do 0) or only reports (other to_do) the IP link to the terminal at ip_addr:
 * 0 when that terminal is the one this driver is connected to, 1 when not. */
EXPORT(int, flx_drop_ip, "_flxDropIpVB_12", (const char *ip_addr, const char *ident, int to_do))
{
    int rc = state != ST_DISCONNECTED && com_type == 2 && ip_addr != NULL && strcmp(ip_addr, port) == 0 ? 0 : 1;
    if (rc == 0 && to_do == 0) {
        state = ST_DISCONNECTED;
        event("IP-forbindelse lukket");
    }
    trace("DropIp(%s, %s, %d) = %d", ip_addr ? ip_addr : "", ident ? ident : "", to_do, rc);
    return rc;
}

EXPORT(int, flx_idle_ip_forwarding, "_flxIdleIPforwardingVB_8", (int sync, int *error))
{
    int i, rc = 0;
    *error = 0;
    if (state != ST_OPEN)
        return 8;
    for (i = 0; i < 600 && rc != 1 && cb[CB_BREAK_IP - 100]; i++) {
        ((cb_int_pint)cb[CB_BREAK_IP - 100])(sync, &rc);
        if (rc != 1)
            usleep(100000);
    }
    return 0;
}

EXPORT(int, flx_ecr_extended, "_flxGetSetEcrExtendedFunctionsVB_8", (unsigned char command, int *value))
{
    if (command == 133)
        *value = (int)ecr_ext;
    else if (command == 132)
        ecr_ext = (unsigned)*value;
    else
        return 1;
    trace("EcrExtendedFunctions(%d) = %X", command, ecr_ext);
    return 0;
}

/* ---------- properties ---------- */

EXPORT(BSTR, flx_terminal_properties, "_flxTerminalPropertiesVB_16", (int command, char *data, unsigned length, unsigned *error))
{
    char out[4096] = "";
    size_t i;
    *error = 0;
    if (state != ST_OPEN)
        *error = 8;
    else if (command == 1)
        props_values(out, sizeof out);
    else if (command == 7)
        snprintf(out, sizeof out, "%s", labels);
    else if (command == 11)
        snprintf(out, sizeof out, "%s", ext_labels);
    else if (command == 2)
        snprintf(out, sizeof out, "%s", last_receipt);
    else if (command == 6)
        snprintf(out, sizeof out, "%u", batch_no);
    else if (command == 3 || command == 5) {
        unsigned count = 0, sum = 0;
        for (i = 0; i < (size_t)journal_len; i++)
            if (journal[i].in_store) {
                if (command == 3)
                    appendf(out, sizeof out, "%s%06u:%u", count ? "," : "", journal[i].stan, journal[i].amount);
                count++;
                sum += journal[i].amount;
            }
        if (command == 5)
            snprintf(out, sizeof out, "%u,%u", count, sum);
    } else if (command == 4 || command == 8 || command == 10 || command == 12) {
        size_t n = length < sizeof params ? length : sizeof params - 1;
        for (i = 0; i < n && data != NULL && data[i]; i++)
            params[i] = data[i];
        params[i] = 0;
        snprintf(out, sizeof out, "%s", params);
    } else
        *error = 1;
    if (data != NULL && length > 0 && command != 4 && command != 8 && command != 10 && command != 12)
        snprintf(data, length, "%s", out);
    bstr_free(props_result);
    props_result = bstr(out);
    trace("TerminalProperties(%d) error=%u %s", command, *error, out);
    return props_result;
}

/* ---------- card transactions ---------- */

static txn_t *find_open_auth(void)
{
    int i;
    for (i = journal_len - 1; i >= 0; i--)
        if (journal[i].open_auth)
            return &journal[i];
    return NULL;
}

static txn_t *record(void)
{
    if (journal_len == 128) {
        memmove(journal, journal + 1, sizeof journal[0] * 127);
        journal_len--;
    }
    memset(&journal[journal_len], 0, sizeof journal[0]);
    return &journal[journal_len++];
}

/* A token terminal asks the ECR for the transaction's token: the approved authorisation whose
 * STAN it names (its field 1), NULL when none comes or it names none. */
static txn_t *token_auth(void)
{
    char buf[512] = "", *f;
    safearray_t sa = { 1, 0x80, 1, 0, buf, sizeof buf - 1, 0 }, *p = &sa;
    int len = 0, i;
    if (cb[CB_PUT_TOKEN - 100])
        ((cb_put_token)cb[CB_PUT_TOKEN - 100])(&len, &p);
    if (len <= 0 || len >= (int)sizeof buf)
        return NULL;
    buf[len] = 0;
    if ((f = strchr(buf, ',')) == NULL)
        return NULL;
    for (i = journal_len - 1; i >= 0; i--)
        if (journal[i].type == 2 && journal[i].ok && journal[i].stan == strtoul(f + 1, NULL, 10))
            return &journal[i];
    return NULL;
}

static const char *type_name(int type)
{
    static const char *names[] = { "KØB", "RETUR", "RESERVATION", "TILLÆG RESERVATION", "INDFRIELSE",
        "ANNULLER RESERVATION", "KØB GAVEKORT", "RETUR GAVEKORT", "SALDO", "KØB SCAN", "RETUR SCAN",
        "RESERVATION SCAN", "ANNULLERING", "KORTTJEK", "EFTERKØB", "EFTERRETUR" };
    return type >= 0 && type < 16 ? names[type] : "UKENDT";
}

static int prompt_menu_result(void)
{
    int i, rc = 0, res = 0;
    for (i = 0; i < 600 && rc == 0; i++) {
        if (abort_wanted())
            return -2;
        if (cb[CB_MENURESULT - 100])
            ((cb_pint_pint)cb[CB_MENURESULT - 100])(&rc, &res);
        else
            rc = 1;
        if (rc == 0)
            usleep(100000);
    }
    return rc;
}

EXPORT(int, flx_card_transaction, "_flxCardTransactionVB_24", (int transtype, unsigned amount, int currency, int mi, unsigned refno, unsigned *error))
{
    int type = transtype & 0x7F, keyed = transtype & 0x80, scan = type >= 9 && type <= 11;
    int prepaid = type >= 6 && type <= 11, offline = (mi & 0x70) == 0x60 || type == 14 || type == 15;
    int signature = (mi & 0x8F) == 0x82, needs_amount = type != 5 && type != 8 && type != 12 && type != 13;
    int debit = type == 0 || type == 3 || type == 4 || type == 6 || type == 9 || type == 14;
    unsigned cashback = 0, vat = 0, total, err = 0;
    int cur = currency, dankort = currency == 208, i, stored;
    char text[160], a[24], receipt[2048] = "", stamp[40], tcc[4], code_text[16] = "";
    txn_t *t, *auth = NULL;
    time_t now = time(NULL);

    *error = 0;
    trace("CardTransaction(%X, %u, %d, %X, %u)", transtype, amount, currency, mi, refno);
    if (state != ST_OPEN)
        return 8;
    if (type > 15) {
        *error = E_TYPE;
        return 1;
    }
    if (cb[CB_SET_EXTENDED_AMOUNT - 100]) {
        ((cb_amount)cb[CB_SET_EXTENDED_AMOUNT - 100])(&cashback, 4, &cur);
        ((cb_amount)cb[CB_SET_EXTENDED_AMOUNT - 100])(&vat, 3, &cur);
    }
    total = amount + (type == 0 ? cashback : 0);
    snprintf(text, sizeof text, "%s %s %s", type_name(type), currency_name(currency), money(total, a));
    display(text, 1);
    if ((needs_amount && total == 0) || total > MAX_AMOUNT || total < amount)
        err = E_AMOUNT;
    else if (token_terminal() && (type == 3 || type == 4 || type == 5 || type == 14 || type == 15) && (auth = token_auth()) == NULL)
        err = E_NOTOKEN;
    else if (type == 3 || type == 4 || type == 5) {
        if ((auth = auth != NULL ? auth : find_open_auth()) == NULL || !auth->open_auth)
            err = E_NOAUTH;
        else if (type == 4 && total > auth->amount)
            err = E_OVERAUTH;
    } else if (type == 12) {
        for (i = journal_len - 1; i >= 0 && !(journal[i].ok && !journal[i].cancelled && journal[i].type == 0); i--)
            ;
        if (i < 0)
            err = E_NOORIG;
        else
            auth = &journal[i];
    }
    /* The card: read, keyed in (the merchant confirms it) or a scanned barcode. */
    if (err == 0 && scan) {
        int len = 0, rc = 0;
        BSTR code = bstr("");
        display("Scan stregkode", 2);
        if (cb[CB_PUT_SCAN_BAR_CODE - 100])
            ((cb_pint_pbstr_pint)cb[CB_PUT_SCAN_BAR_CODE - 100])(&len, &code, &rc);
        bstr_to_ascii(code, code_text, sizeof code_text);
        bstr_free(code);
        if (rc != 1 || code_text[0] == 0)
            err = E_BARCODE;
    } else if (err == 0) {
        display(keyed ? "Indtast kortnummer" : "Indsæt kort", 2);
        if (wait_abortable(1500))
            err = E_ABORTED;
        else if (keyed && cb[CB_MENU - 100]) {
            BSTR b = bstr("Kort tilstede?;");
            ((cb_menu)cb[CB_MENU - 100])(2, 60, 1, b);
            bstr_free(b);
            i = prompt_menu_result();
            err = i == -2 ? E_ABORTED : i == 1 ? 0 : i == 0 ? E_TIMEOUT : E_NOTCONFIRMED;
        }
    }
    t = record();
    t->type = type;
    t->amount = total;
    t->currency = currency;
    t->batch = batch_no;
    t->when = now;
    if (scan)
        snprintf(t->pan, sizeof t->pan, "%s", code_text);
    else
        snprintf(t->pan, sizeof t->pan, dankort ? "5019XXXXXXXX%04u" : "4571XXXXXXXX%04u", refno % 10000);
    snprintf(t->circuit, sizeof t->circuit, scan ? "GAVEKORT" : dankort ? "DANKORT" : "VISA");
    if (err == 0) {
        int rc = 1;
        snprintf(text, sizeof text, "%s,%s", t->pan, t->circuit);
        if (cb[CB_SET_CARDDATA - 100]) {
            BSTR b = bstr(text);
            ((cb_text_int_pint)cb[CB_SET_CARDDATA - 100])(b, dankort ? 0 : 1, &rc);
            bstr_free(b);
        }
        if (rc == 0x80)
            err = E_ABORTED;
        else if (rc == 0)
            err = E_CARD;
    }
    t->stan = ++stan_no;
    snprintf(text, sizeof text, "%s;%06u", t->pan, t->stan);
    if (err == 0)
        send_text(CB_EARLY_STAN_PAN, text);
    /* Cardholder verification and authorisation. */
    if (err == 0 && !signature && !offline && debit) {
        display("Indtast PIN", 2);
        if (wait_abortable(500))
            err = E_ABORTED;
    }
    if (err == 0 && offline) {
        int rc = 0;
        BSTR code = bstr("      ,00");
        /* Polled, as the signature: rc 0 is "not answered yet". */
        for (i = 0; i < 600 && rc == 0 && !abort_wanted(); i++) {
            if (cb[CB_STOPLIST - 100])
                ((cb_pbstr_pint)cb[CB_STOPLIST - 100])(&code, &rc);
            else
                rc = 1;
            if (rc == 0)
                usleep(100000);
        }
        bstr_to_ascii(code, code_text, sizeof code_text);
        bstr_free(code);
        if (rc == 1 && strncmp(code_text, "      ", 6) != 0 && strlen(code_text) >= 6 && strstr(code_text, ",80") == NULL)
            snprintf(t->auth, sizeof t->auth, "%.6s", code_text);
        else if (total > FLOOR_LIMIT)
            err = E_AUTHCODE;
        else
            snprintf(t->auth, sizeof t->auth, "OFFLIN");
        t->offline = t->in_store = err == 0;
    }
    if (err == 0 && !offline) {
        display("Vent venligst...", 2);
        usleep(200000);
        if (total % 100 == 51)
            err = E_DECLINED;
        else if (prepaid && (type == 6 || type == 9) && total > prepaid_balance)
            err = E_BALANCE;
        else
            snprintf(t->auth, sizeof t->auth, "%06u", (t->stan * 7919u + total) % 1000000u);
    }
    strftime(stamp, sizeof stamp, "%d-%m-%Y %H:%M", localtime(&now));
    snprintf(tcc, sizeof tcc, "%c%c1", dankort ? 'D' : 'V', signature ? 'S' : offline ? 'O' : '@');
    if (err == 0 && signature) {
        int rc = 2;
        snprintf(receipt, sizeof receipt, "%s\n%s %s\n%s\n\nUnderskrift:\n\n______________________\n", type_name(type),
                 currency_name(currency), money(total, a), t->pan);
        print_receipt(2, receipt);
        receipt[0] = 0;
        for (i = 0; i < 600 && rc == 2; i++) {
            if (abort_wanted()) {
                rc = 0;
                err = E_ABORTED;
                break;
            }
            if (cb[CB_VERSIGCONFIRM - 100])
                ((cb_pint)cb[CB_VERSIGCONFIRM - 100])(&rc);
            else
                rc = 1;
            if (rc == 2)
                usleep(100000);
        }
        if (err == 0 && rc != 1)
            err = rc == 2 ? E_TIMEOUT : E_SIGNATURE;
    }
    if (cb[CB_PRE_RESULT - 100]) {
        int rc = 0;
        ((cb_int_pint)cb[CB_PRE_RESULT - 100])(err == 0 ? (signature ? 1 : 0) : err == E_SIGNATURE ? 0x81 : 0x82, &rc);
    }
    t->ok = err == 0;
    t->error = err;
    if (t->ok) {
        if (type == 2)
            t->open_auth = 1;
        else if (type == 3)
            auth->amount += total;
        else if (type == 4 || type == 5)
            auth->open_auth = 0;
        else if (type == 12)
            auth->cancelled = 1;
        if (type == 6 || type == 9)
            prepaid_balance -= total;
        else if (type == 7 || type == 10)
            prepaid_balance += total;
    }
    /* The token: type,stan,time,amount,currency,pan,auth code,terminal,merchant number,name,fee %,
     * response code (12: signature), handed over with the STAN as its id. */
    if (t->ok && type == 2 && token_terminal() && cb[CB_GET_TOKEN - 100]) {
        char token[512], id[8];
        safearray_t sa = { 1, 0x80, 1, 0, token, 0, 0 }, *p = &sa;
        int rc = 0;
        BSTR b;
        sa.count = (uint32_t)snprintf(token, sizeof token, "%s,%06u,%s,%u,%s,%s,%s,%s,5512345,Testbutik,0,%s", type_name(type),
                                      t->stan, stamp, total, currency_name(currency), t->pan, t->auth, terminal_id(), signature ? "12" : "00");
        snprintf(id, sizeof id, "%06u", t->stan);
        b = bstr(id);
        ((cb_get_token)cb[CB_GET_TOKEN - 100])((int)sa.count, &p, b, &rc);
        bstr_free(b);
    }
    /* The receipt, its fields for the ECR and the amount the terminal settled. */
    appendf(receipt, sizeof receipt, "Testbutik\nVestergade 1\n1456 K\xc3\xb8" "benhavn\n\n%s\n%s\n\n%s\n%s\n%s-%06u\n%s\n",
            stamp, type_name(type), t->circuit, t->pan, terminal_id(), t->stan, tcc);
    if (cashback && type == 0)
        appendf(receipt, sizeof receipt, "KONTANT %s %s\n", currency_name(currency), money(cashback, a));
    if (prepaid && t->ok)
        appendf(receipt, sizeof receipt, "SALDO %s\n", money(prepaid_balance, a));
    appendf(receipt, sizeof receipt, "BELØB %s %s\n", currency_name(currency), money(total, a));
    if (vat)
        appendf(receipt, sizeof receipt, "HERAF MOMS %s\n", money(vat, a));
    if (t->ok)
        appendf(receipt, sizeof receipt, "AUT.KODE %s  REF %u\n\nGODKENDT\n", t->auth, refno);
    else
        appendf(receipt, sizeof receipt, "FEJL %04X\n\nAFVIST\n", err);
    print_receipt(0, receipt);
    snprintf(receipt, sizeof receipt, "%s;%06u;%.16s;%.5s;%d;%u;%d;%s;%d;%s;%s;%d;%04X;%s;%s;%u;5512345;Testbutik;%u;%d;%u;%u;0;%u;%s;%s;%s;DA;208;%u;%s%06u;%d",
             terminal_id(), t->stan, stamp, stamp + 11, type, total, currency, t->pan, dankort ? 0 : 1,
             dankort ? "PSAM0001" : "PSAM0002", t->auth, t->ok ? 0 : 1, err, signature ? "SIGNATUR" : offline ? "INGEN" : "PIN",
             keyed ? "MANUEL" : scan ? "SCAN" : "CHIP", batch_no, refno, offline, cashback, vat, total, tcc,
             dankort ? "A0000001211010" : "A0000000031010", t->circuit, t->stan, terminal_id(), t->stan, signature);
    send_text(CB_GET_BINARY_RECEIPT, receipt);
    if (t->ok && cb[CB_GET_EXTENDED_AMOUNT - 100]) {
        unsigned value = total;
        int c = currency;
        ((cb_amount)cb[CB_GET_EXTENDED_AMOUNT - 100])(&value, 0, &c);
    }
    display(t->ok ? "Godkendt" : err == E_ABORTED ? "Afbrudt" : "Afvist", 1);
    for (i = 0, stored = 0; i < journal_len; i++)
        stored += journal[i].in_store;
    if (t->ok && offline && stored >= 3 && cb[CB_ADVICEFLAG - 100])
        ((cb_void)cb[CB_ADVICEFLAG - 100])();
    if (t->ok && offline && cb[CB_HOSTADVICE - 100]) {
        BSTR b = bstr("Offline transaktion gemt til afsendelse");
        ((cb_tag_text)cb[CB_HOSTADVICE - 100])('A', b);
        bstr_free(b);
    }
    *error = err;
    trace("CardTransaction = %d error=%X stan=%u", err ? 1 : 0, err, t->stan);
    return err ? 1 : 0;
}

/* Transaction and DCC data of a transaction (command 128: the approved one with the STAN given, other
 * commands: the last one, its STAN written back), as UTF-16 "amount,currency,type,authcode,stan". */
EXPORT(int, flx_get_dc_properties, "_flxGetDCPropertiesVB_12", (int command, char *stan, uint16_t *result))
{
    unsigned wanted = command == 128 && stan != NULL ? (unsigned)strtoul(stan, NULL, 10) : 0;
    char out[64] = "0,0,,,";
    int i, rc = 1;
    for (i = journal_len - 1; i >= 0; i--)
        if (command != 128 || (journal[i].stan == wanted && journal[i].ok)) {
            snprintf(out, sizeof out, "%u,%d,%d,%s,%06u", journal[i].amount, journal[i].currency, journal[i].type,
                     journal[i].auth, journal[i].stan);
            if (command != 128 && stan != NULL)
                snprintf(stan, 20, "%06u", journal[i].stan);
            rc = 0;
            break;
        }
    for (i = 0; result != NULL && i < 64; i++)
        result[i] = i < 63 ? (unsigned char)out[i] : 0;
    trace("GetDCProperties(%d, %u) = %d %s", command, wanted, rc, out);
    return rc;
}

/* ---------- administration ---------- */

static const char *admin_titles[] = { "", "AFSTEMNING", "AFSTEMNING MED LOG", "TERMINALRAPPORT", "TOTALER",
    "LOG", "GAMMEL LOG", "SIDSTE KVITTERING", "FRIGIV KVITTERING", "UR SYNK PBS", "UR SYNK POINT", "SEND LOG",
    "SLET DATALAGER", "HENT PROGRAM", "HENT PARAMETRE", "HENT PAN", "HENT TLCMDB", "GENDAN TLCMDB",
    "KONTRAST OP", "KONTRAST NED", "GENSTART TERMINAL", "UDKAST KORT", "MSC", "BAGGRUNDSLYS TIL",
    "BAGGRUNDSLYS FRA", "NETVÆRKSRAPPORT", "KURSRAPPORT", "DRIKKEPENGE KVITTERING", "UDELAD POST MED STAN",
    "VIDERESEND ADVICES", "FIL5 STATUS", "RESERVERET", "PCT RAPPORT", "HENT DCC KURSER", "OPDATER PSAM",
    "OPDATER GEBYRTABEL", "OPDATER SALT", "ADVICE AFSTEMNING", "SÆT BATCHNUMMER", "TCS RAPPORT",
    "TERMINALEGENSKABER", "UDSKRIV HÆNDELSESLOG", "SEND HÆNDELSESLOG", "SLET HÆNDELSESLOG",
    "HENT IP INDSTILLINGER", "SÆT IP INDSTILLINGER", "HENT BILLEDER", "KORTTJEK", "HENT TELEDONE",
    "SÆT TELEDONE", "KONTAKTLØS RAPPORT", "BRUGERINPUT" };

static int valid_ip(const char *s)
{
    unsigned a, b, c, d;
    char rest;
    return sscanf(s, "%u.%u.%u.%u%c", &a, &b, &c, &d, &rest) == 4 && a < 256 && b < 256 && c < 256 && d < 256;
}

static void totals(char *out, size_t size, unsigned batch, int list)
{
    unsigned count[16] = { 0 }, sum[16] = { 0 };
    char a[24], stamp[20];
    int i;
    for (i = 0; i < journal_len; i++) {
        txn_t *t = &journal[i];
        if (t->batch != batch)
            continue;
        if (list) {
            strftime(stamp, sizeof stamp, "%d-%m %H:%M", localtime(&t->when));
            appendf(out, size, "%s %06u %s %s %s %s\n", stamp, t->stan, type_name(t->type), currency_name(t->currency),
                    money(t->amount, a), t->ok ? (t->cancelled ? "ANNULLERET" : "OK") : "AFVIST");
        }
        if (t->ok && !t->cancelled && t->type != 2 && t->type != 5 && t->type != 8 && t->type != 13) {
            count[t->type]++;
            sum[t->type] += t->amount;
        }
    }
    for (i = 0; i < 16; i++)
        if (count[i])
            appendf(out, size, "%-22s %3u %s\n", type_name(i), count[i], money(sum[i], a));
}

EXPORT(int, flx_administration, "_flxAdministrationVB_8", (int function, unsigned *error))
{
    char out[4096] = "", a[24], stamp[40], p[1000];
    char f[6][64] = { "", "", "", "", "", "" };
    unsigned err = 0, i, count;
    int n;
    time_t now = time(NULL);

    *error = 0;
    snprintf(p, sizeof p, "%s", params);
    params[0] = 0;
    trace("Administration(%d) params=%s", function, p);
    if (state != ST_OPEN)
        return 8;
    if (function < 1 || function > 51 || function == 31) {
        *error = E_UNSUPPORTED;
        return 1;
    }
    n = sscanf(p, "%63[^,],%63[^,],%63[^,],%63[^,],%63[^,],%63s", f[0], f[1], f[2], f[3], f[4], f[5]);
    strftime(stamp, sizeof stamp, "%d-%m-%Y %H:%M:%S", localtime(&now));
    display(admin_titles[function], 1);
    snprintf(out, sizeof out, "%s\nTerminal %s\n%s\n\n", admin_titles[function], terminal_id(), stamp);
    switch (function) {
    case 1: case 2:
        appendf(out, sizeof out, "Batch %u\n", batch_no);
        totals(out, sizeof out, batch_no, function == 2);
        for (i = 0, count = 0; i < (unsigned)journal_len; i++)
            if (journal[i].in_store) {
                journal[i].in_store = 0;
                count++;
            }
        appendf(out, sizeof out, "Advices sendt: %u\nVærtstid %s\n", count, stamp);
        batch_no++;
        break;
    case 4: case 5: case 6:
        appendf(out, sizeof out, "Batch %u\n", function == 6 ? batch_no - 1 : batch_no);
        totals(out, sizeof out, function == 6 ? batch_no - 1 : batch_no, function != 4);
        break;
    case 3: case 40: {
        char values[2048], *v, *l, *vs, *ls;
        props_values(values, sizeof values);
        if (function == 40) {
            snprintf(out, sizeof out, "%s", values);
            break;
        }
        snprintf(p, sizeof p, "%s", labels);
        for (l = strtok_r(p, ";", &ls), v = strtok_r(values, ",", &vs); l && v; l = strtok_r(NULL, ";", &ls), v = strtok_r(NULL, ",", &vs))
            appendf(out, sizeof out, "%s: %s\n", l, v);
        break;
    }
    case 7:
        if (last_receipt[0] == 0)
            err = E_NOTFOUND;
        else {
            snprintf(out, sizeof out, "KOPI\n%.4000s", last_receipt);
            print_receipt(3, out);
            out[0] = 0;
        }
        break;
    case 9: case 10:
        appendf(out, sizeof out, "Ur sat til %s\n", stamp);
        break;
    case 12: case 29: case 37:
        if (function == 37 && (n < 1 || atoi(f[0]) < 0)) {
            err = E_PARAM;
            break;
        }
        for (i = 0, count = 0; i < (unsigned)journal_len; i++)
            if (journal[i].in_store) {
                if (function == 37)
                    appendf(out, sizeof out, "%06u %s\n", journal[i].stan, money(journal[i].amount, a));
                else
                    journal[i].in_store = 0;
                count++;
            }
        appendf(out, sizeof out, "%s: %u\n", function == 12 ? "Slettet" : function == 29 ? "Sendt" : "Advices", count);
        break;
    case 18: case 19:
        contrast = function == 18 ? (contrast < 10 ? contrast + 1 : 10) : (contrast > 0 ? contrast - 1 : 0);
        appendf(out, sizeof out, "Kontrast %u\n", contrast);
        break;
    case 23: case 24:
        backlight = function == 23;
        appendf(out, sizeof out, "Baggrundslys %s\n", backlight ? "til" : "fra");
        break;
    case 25: case 44:
        if (ip[0][0])
            appendf(out, sizeof out, "IP %s\nNetmaske %s\nGateway %s\nDNS %s %s\n", ip[0], ip[1], ip[2], ip[3], ip[4]);
        else
            appendf(out, sizeof out, "DHCP\nForbundet via %s\n", port);
        break;
    case 28:
        err = E_PARAM;
        if (n == 4 && strtoul(f[0], NULL, 10) > 0) {
            err = E_NOTFOUND;
            for (i = 0; i < (unsigned)journal_len; i++)
                if (journal[i].in_store && journal[i].stan == strtoul(f[0], NULL, 10)) {
                    journal[i].in_store = 0;
                    appendf(out, sizeof out, "Post %06u udeladt\n", journal[i].stan);
                    err = 0;
                }
        }
        break;
    case 38: {
        const char *b = n == 2 ? f[1] : f[0];
        if (n < 1 || n > 2 || strlen(b) == 0 || strlen(b) > 12 || strspn(b, "0123456789") != strlen(b) || strtoul(b, NULL, 10) == 0)
            err = E_PARAM;
        else {
            batch_no = (unsigned)strtoul(b, NULL, 10);
            appendf(out, sizeof out, "Batch %u %s\n", batch_no, n == 2 ? f[0] : "");
        }
        break;
    }
    case 41:
        for (i = event_count > 16 ? event_count - 16 : 0; i < (unsigned)event_count; i++)
            appendf(out, sizeof out, "%s\n", events[i % 16]);
        break;
    case 42:
        if (!valid_ip(f[0]))
            err = E_PARAM;
        else
            appendf(out, sizeof out, "%d hændelser sendt til %s\n", event_count < 16 ? event_count : 16, f[0]);
        break;
    case 43:
        event_count = 0;
        appendf(out, sizeof out, "Hændelseslog slettet\n");
        break;
    case 45:
        if (p[0] != 0 && strspn(p, ",") == strlen(p))
            memset(ip, 0, sizeof ip);
        else if (n < 3 || !valid_ip(f[0]) || !valid_ip(f[1]) || !valid_ip(f[2]))
            err = E_PARAM;
        else {
            for (i = 0; i < 5; i++)
                snprintf(ip[i], sizeof ip[i], "%s", (int)i < n ? f[i] : "");
        }
        if (err == 0)
            appendf(out, sizeof out, "%s %s %s\n", ip[0][0] ? "IP" : "DHCP", ip[0], ip[1]);
        break;
    case 47:
        err = E_NOCARD;
        break;
    case 48: case 49:
        if (function == 49) {
            if (n != 2)
                err = E_PARAM;
            else
                for (i = 0; i < 2; i++)
                    snprintf(teledone[i], sizeof teledone[i], "%s", f[i]);
        }
        appendf(out, sizeof out, "Teledone %s:%s\n", teledone[0], teledone[1]);
        break;
    default:
        appendf(out, sizeof out, "Udført\n");
        break;
    }
    if (err)
        appendf(out, sizeof out, "FEJL %04X\n", err);
    if (out[0])
        print_receipt(0, out);
    display(err ? "Fejl" : "Udført", 2);
    snprintf(out, sizeof out, "Admin %d %s", function, err ? "fejl" : "ok");
    event(out);
    *error = err;
    trace("Administration(%d) = %d error=%X", function, err ? 1 : 0, err);
    return err ? 1 : 0;
}
