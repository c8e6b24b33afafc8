/*
 * Numbers the administrative functions a caller can request. Codes 1 to 51 run without gaps,
 * ADMIN_MAX = 52 sits one past the last of them, and ADMIN_GET_DC_PROPERTIES_STAN stands apart at
 * 128.
 */
using System.Linq;

namespace PointTerminal
{
    public enum FLX_ADMIN_FUNCTION
    {
        /// <summary>
        /// Numbering starts at 1, so 0, the enum's default value, names no function.
        /// </summary>
        ADMIN_ENDOFDAY = 1,
        ADMIN_ENDOFDAYLOG = 2,
        ADMIN_REPORT_TERMINALREPORT = 3,
        ADMIN_REPORT_TOTALS = 4 ,
        ADMIN_REPORT_LOG = 5,
        ADMIN_REPORT_OLDLOG = 6,
        ADMIN_LASTRECEIPT = 7,
        ADMIN_UNLOCK_RECEIPT = 8,
        ADMIN_CLOCKSYNCPBS = 9,
        ADMIN_CLOCKSYNCPOINT = 10,
        ADMIN_SENDLOG = 11,
        ADMIN_CLEARDATASTORE = 12,
        ADMIN_DOWNLOADPROGRAM = 13,
        ADMIN_DOWNLOADPARAM = 14,
        ADMIN_DOWNLOADPAN = 15,
        ADMIN_DOWNLOADTLCMDB = 16,
        ADMIN_RESTORETLCMDB = 17,
        ADMIN_CONTRASTUP = 18,
        ADMIN_CONTRASTDOWN = 19,
        ADMIN_RESTARTTERMINAL = 20,
        ADMIN_EJECTCARD = 21,
        ADMIN_MSC = 22,
        ADMIN_BACKLIGHT_ON = 23,
        ADMIN_BACKLIGHT_OFF = 24,
        ADMIN_NETWORK_REPORT = 25,
        ADMIN_RATES_REPORT  = 26,
        ADMIN_GRATUITY_RECEIPT = 27,
        ADMIN_EXCLUDE_DATASTORE_RECORD_WITH_STAN = 28,   /* Exclude record with stan from datastore */
        ADMIN_ADVICEFORWARDING = 29 ,
        ADMIN_REPORT_FILE5STATUS = 30,
        ADMIN_RESERVED_FOR_OCX = 31,
        ADMIN_REPORT_PCT = 32,
        ADMIN_DOWNLOADDCCRATES = 33,
        ADMIN_UPDATEPSAM = 34,
        ADMIN_UPDATEFEETABLE = 35,
        ADMIN_UPDATESALT = 36,
        ADMIN_GETADVICERECON = 37,
        ADMIN_SET_BATCH_NUMBERS = 38,
        ADMIN_REPORT_TCS = 39,
        ADMIN_REPORT_TPROPS_CVS = 40,
        ADMIN_EVENTLOG_PRINT = 41,
        ADMIN_EVENTLOG_SEND = 42,
        ADMIN_EVENTLOG_DELETE = 43,
        ADMIN_GETIP_SETTINGS = 44,
        ADMIN_SETIP_SETTINGS = 45,
        ADMIN_DOWNLOAD_IMAGES = 46,
        ADMIN_CHECK_CARD = 47,
        ADMIN_GETTELEDONE_SETTINGS = 48,
        ADMIN_SETTELEDONE_SETTINGS = 49,
        ADMIN_CTLS_REPORT = 50,
        ADMIN_USER_INPUT = 51,
        /// <summary>
        /// An array of ADMIN_MAX = 52 entries can be indexed directly by any code from 1 to 51,
        /// with slot 0 left unused.
        /// </summary>
        ADMIN_MAX = 52,   /* for calculating array sizes, always last enumerator in list, but can be used in code as length of the enum excluding 'max'.*/
        /// <summary>
        /// At 128 this code lies above ADMIN_MAX, so it cannot index an array sized by ADMIN_MAX,
        /// and code that loops from 1 to ADMIN_MAX never reaches it.
        /// </summary>
        ADMIN_GET_DC_PROPERTIES_STAN = 128,
    };
}
