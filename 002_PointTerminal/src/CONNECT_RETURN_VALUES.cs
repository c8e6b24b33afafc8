namespace PointTerminal
{
    enum CONNECT_RETURN_VALUES
    {
        /// <summary>
        /// These numbers differ from the matching names in RETURN_VALUES, for example
        /// FUNCTION_NOT_POSSIBLE is 6 here and 8 there.
        /// </summary>
        CONNECT_OK = 0 ,
        CONNECT_COMPORTINITFAILURE = 1 ,
        CONNECT_SW_NOTCOMPATIBLE = 2 ,
        CONNECT_TERM_NOT_RESP = 3 ,
        CONNECT_COMPORTOPEN = 4 ,
        DATA_LINK_ERROR = 5 ,
        FUNCTION_NOT_POSSIBLE = 6 ,
        TIMEOUT_IN_COMMUNICATION = 7 ,
        CONNECT_NO_LICENCE = 8 ,
        CONNECT_INTERNAL_ERROR = 9 ,
        CONNECT_SYSTEM_ERROR = 10 ,
        OPEN_NO_RECEIPT = 11,
        CONNECT_INIT_VALUE	= 12
    }
}
