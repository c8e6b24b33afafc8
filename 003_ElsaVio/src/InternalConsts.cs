/*
 * Declares the integer constants the ElsaVio code uses for terminal and connection state, call
 * results, printing, admin functions, callbacks, tracing, transaction types and currencies. None
 * of it holds state or runs code. Each enum only fixes numbers. Where a value is written out, that
 * number is what a cast to int yields, so changing or reordering members changes what gets
 * compared or passed.
 */
namespace ElsaVio
{
    /// <summary>
    /// The members are unnumbered, so CLOSED is 0, WELCOME is 1 and OPEN is 2, and CLOSED is also
    /// the default value.
    /// </summary>
    internal enum TERMINALSTATE
    {
        CLOSED,
        WELCOME,
        OPEN
    };

    /// <summary>
    /// Numbering starts at 1, so the default value 0 has no name here.
    /// </summary>
    internal enum COMTYPE
    {
        RS232 = 1,
        IP = 2
    };

    /// <summary>
    /// GODKENDT is 0, so an unassigned field of this type reads as GODKENDT, not EMPTY.
    /// </summary>
    internal enum TRANSRESULT
    {
        GODKENDT,
        AFVIST,
        EMPTY
    }

    /// <summary>
    /// Values 13 to 18 have no member, so casting such a number gives an unnamed value.
    /// </summary>
    internal enum CONNECT_RETURN_VALUES
    {
        CONNECT_OK = 0,
        CONNECT_NO_INIFILE = 1,
        CONNECT_INIFILE_READ_ERROR = 2,
        CONNECT_COMPORTINITFAILURE = 3,
        CONNECT_SW_NOTCOMPATIBLE = 4,
        CONNECT_TERM_NOT_RESP = 5,
        CONNECT_COMPORTOPEN = 6,
        /// <summary>
        /// Values 7 to 12 match the like-named members of RETURN_VALUES, so a cast between the two
        /// enums lands on the same names.
        /// </summary>
        DATA_LINK_ERROR = 7,
        FUNCTION_NOT_POSSIBLE = 8,
        TIMEOUT_IN_COMMUNICATION = 9,
        CONNECT_NO_LICENCE = 10,
        CONNECT_INTERNAL_ERROR = 11,
        CONNECT_SYSTEM_ERROR = 12,
        OPEN_NO_RECEIPT = 19,
        /// <summary>
        /// 0xffff is 65535, the same number as RETURN_INIT_VALUE.
        /// </summary>
        CONNECT_INIT_VALUE = 0xffff
    }

    /// <summary>
    /// Values 3 to 6 and 13 to 15 have no member here.
    /// </summary>
    internal enum RETURN_VALUES
    {
        SUCCESS = 0,
        FAILURE = 1,
        FILE_ERROR = 2,
        DATALINKERROR = 7,
        FUNCTION_NOT_POSSIBLE = 8,
        TIMEOUT_IN_COMMUNICATION = 9,
        CONNECT_NO_LICENCE = 10,
        CONNECT_INTERNAL_ERROR = 11,
        CONNECT_SYSTEM_ERROR = 12,

        LOCALCARD_OK = 16,
        LOCALCARD_NOT_OK = 17,

        RETURN_INIT_VALUE = 0xffff
    }

    /// <summary>
    /// The members run in order from 0x00 to 0x06, with no gaps.
    /// </summary>
    internal enum PRINT_TYPE
    {
        SCREEN = 0x00,
        WINDOWS = 0x01,
        RAW_EPSON = 0x02,
        RAW_AXIOHM = 0x03,
        RAW_IBM = 0x04,
        RAW_BIXOLON = 0x05,
        RAW_EXTENDEDASCIIFILE = 0x06
    }

    internal enum FONTSTYLE
    {
        NORMAL = 0,
        KURSIV = 1,
        FED = 2,
        /// <summary>
        /// 3 is the bitwise OR of KURSIV (1) and FED (2).
        /// </summary>
        FEDKURSIV = 3
    }

    /// <summary>
    /// The function codes run from 1 to 50 with no gaps. ADMIN_MAX is one past the last of them.
    /// </summary>
    internal enum FLX_ADMIN_FUNCTION
    {
        ADMIN_ENDOFDAY = 1,
        ADMIN_ENDOFDAYLOG = 2,
        ADMIN_REPORT_TERMINALREPORT = 3,
        ADMIN_REPORT_TOTALS = 4,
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
        ADMIN_RATES_REPORT = 26,
        ADMIN_GRATUITY_RECEIPT = 27,
        ADMIN_EXCLUDE_DATASTORE_RECORD_WITH_STAN = 28,
        ADMIN_ADVICEFORWARDING = 29,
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
        ADMIN_MAX = 51,
        /// <summary>
        /// 128 lies above ADMIN_MAX, outside the 1 to 50 run.
        /// </summary>
        ADMIN_GET_DC_PROPERTIES_STAN = 128
    }

    /// <summary>
    /// These are numbered implicitly: PSAM 0, FOS5 1, SIRIUS 2.
    /// </summary>
    internal enum TERMINALTYPE
    {
        PSAM = 0,
        FOS5,
        SIRIUS
    }

    internal enum TERMINAL_IN_USE_STATE
    {
        IN_USE = 0,
        NOT_IN_USE
    }

    /// <summary>
    /// Only the first member is numbered; each later one adds 1, so FLX_CALLBACK_SPARE01 is 126 and
    /// FLX_CALLBACK_PUT_SCAN_BAR_CODE is 131. Inserting a member shifts every value after it.
    /// </summary>
    public enum FLX_CALLBACK
    {
        FLX_CALLBACK_SET_CARDDATA = 100,
        FLX_CALLBACK_PRINT_RECEIPT,
        FLX_CALLBACK_DISPLAY_STATUS,
        FLX_CALLBACK_ABORT,
        FLX_CALLBACK_EXTCARDCONFIRM,
        FLX_CALLBACK_VERSIGCONFIRM,
        FLX_CALLBACK_ADVICEFLAG,
        FLX_CALLBACK_SET_AMOUNT,
        FLX_CALLBACK_SET_AMOUNT_FEE,
        FLX_CALLBACK_GET_AMOUNT_FEE,
        FLX_CALLBACK_STATUSTRACE,
        FLX_CALLBACK_STATETRACE,
        FLX_CALLBACK_ADVICELOG,
        FLX_CALLBACK_MENU,
        FLX_CALLBACK_MENURESULT,
        FLX_CALLBACK_GET_BINARY_RECEIPT,
        FLX_CALLBACK_EARLY_STAN_PAN,
        FLX_CALLBACK_BREAK_IP,
        FLX_CALLBACK_TIMER,
        FLX_CALLBACK_PUT_TOKEN,
        FLX_CALLBACK_GET_TOKEN,
        FLX_CALLBACK_SET_AMOUNT_GRATUITY,
        FLX_CALLBACK_STOPLIST,
        FLX_CALLBACK_PRE_RESULT,
        FLX_CALLBACK_SET_ECR_EXTENDED_FUNCTIONS,
        FLX_CALLBACK_HOSTADVICE,
        FLX_CALLBACK_SPARE01,
        FLX_CALLBACK_SET_EXTENDED_AMOUNT,
        FLX_CALLBACK_GET_EXTENDED_AMOUNT,
        FLX_CALLBACK_EIE_DATA_RECEIVED,
        FLX_CALLBACK_EIE_DATA2HOST,
        FLX_CALLBACK_PUT_SCAN_BAR_CODE
    }

    /// <summary>
    /// The levels run from 1 to 5, so the default value 0 has no name.
    /// </summary>
    internal enum FLX_TRACE_LEVEL
    {
        FLX_CONF_PARAM = 0x01,
        FLX_CONF_TRACE = 0x02,
        FLX_CONF_EXTTRACE = 0x03,
        FLX_CONF_EXTTRACE_PLUS = 0x04,
        FLX_NO_TRACE_AT_ALL = 0x05
    }

    /// <summary>
    /// The members are numbered implicitly from 0 (FLX_TRANS_PURCHASE) to 15
    /// (FLX_TRANS_POST_REFUND), so their order fixes their values.
    /// </summary>
    internal enum FLX_TRANSTYPE
    {
        FLX_TRANS_PURCHASE,
        FLX_TRANS_REFUND,
        FLX_TRANS_ORIGINAL_AUTH,
        FLX_TRANS_SUPP_AUTH,
        FLX_TRANS_CAPTURE,
        FLX_TRANS_REVERSAL_AUTH,
        FLX_TRANS_PREPAID_PURCHASE,
        FLX_TRANS_PREPAID_REFUND,
        FLX_TRANS_PREPAID_ORIGINAL_AUTH,
        FLX_TRANS_PREPAID_SCAN_PURCHASE,
        FLX_TRANS_PREPAID_SCAN_REFUND,
        FLX_TRANS_PREPAID_SCAN_ORIGINAL_AUTH,
        FLX_TRANS_CANCELLATION,
        FLX_TRANS_CARDCHECK,
        FLX_TRANS_POST_PURCHASE,
        FLX_TRANS_POST_REFUND
    }

    internal enum FLX_MERCHANT_INITIATIVE
    {
        MI_PIN = 0x00,
        MI_ONLINE = 0x50,
        MI_OFFLINE = 0x60,
        /// <summary>
        /// The three forced values share the high bit 0x80 and differ only in the low bits.
        /// </summary>
        MI_FORCED_CVM = 0x80,
        MI_FORCED_PIN = 0x81,
        MI_FORCED_SIGNATURE = 0x82
    }

    /// <summary>
    /// The first nine members carry ISO 4217 numeric currency codes, for example DKK 208 and EUR
    /// 978. DCC is set to 999.
    /// </summary>
    public enum FLX_CURR_CODES
    {
        DKK = 208,
        ISK = 352,
        JPY = 392,
        NOK = 578,
        SEK = 752,
        CHF = 756,
        GBP = 826,
        USD = 840,
        EUR = 978,
        DCC = 999
    }

    public enum IPCONFIG
    {
        /// <summary>
        /// DHCP is 0, so it is also the default value.
        /// </summary>
        DHCP = 0,
        STATIC = 1
    }
}
