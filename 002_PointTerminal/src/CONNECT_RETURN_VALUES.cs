namespace PointTerminal
{
    public enum CONNECT_RETURN_VALUES
    {
        /// <summary>
        /// Codes 7 to 12 have the same numbers in RETURN_VALUES, so a value can be compared across the
        /// two enums.
        /// </summary>
        CONNECT_OK = 0 ,
        CONNECT_NO_INIFILE = 1 ,
        CONNECT_INIFILE_READ_ERROR = 2 ,
        CONNECT_COMPORTINITFAILURE = 3 ,
        CONNECT_SW_NOTCOMPATIBLE = 4 ,
        CONNECT_TERM_NOT_RESP = 5 ,
        CONNECT_COMPORTOPEN = 6 ,
        DATA_LINK_ERROR = 7 ,
        FUNCTION_NOT_POSSIBLE = 8 ,
        TIMEOUT_IN_COMMUNICATION = 9 ,
        CONNECT_NO_LICENCE = 10 ,
        CONNECT_INTERNAL_ERROR = 11 ,
        CONNECT_SYSTEM_ERROR = 12 ,
        OPEN_NO_RECEIPT = 19,
        CONNECT_INIT_VALUE	= 0xffff
    }
}
