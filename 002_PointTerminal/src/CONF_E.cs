namespace PointTerminal
{
    /// <summary>
    /// The values are sent to the driver as is, so keep the numbers fixed; 7 to 15 are not defined
    /// here.
    /// </summary>
    enum CONF_E
    {
        CONF_PARAM = 1,                       /* Parametric configurations */
        CONF_TRACE = 2,                       /* Some trace messages */
        CONF_EXTTRACE = 3,                    /* More trace messages */
        CONF_EXTTRACE_PLUS = 4,               /* Even more trace messages */
        CONF_FILEPATH = 5,                    /* Selecting trace file */
        CONF_KISSPARAM = 6,
        /// <summary>
        /// This value is 16 and breaks the run that ends at 6, so it must not be renumbered along
        /// with the others.
        /// </summary>
        CONF_NO_TRACE_AT_ALL = 16,            /* No traces, for certification purposes */
        CONF_RESETPORT = 17,                  /* If Cancel does not work, specific COM ports might need to have a "hard" reset before executeCommand, please contact PBS for more details. TRUE = Reset port before execute command*/
        CONF_GUARDTIME = 18,                  /* Guardtime in ms between swipes. Default 100ms  */
        /// <summary>
        /// Example: with a line width of 94, 94 + 6 = 100, which divides evenly by the default of
        /// 100, so endReceiptLine adds no padding.
        /// </summary>
        CONF_RECEIPT_WIDTH = 19,              /* Six characters is put in the front of each receipt line, this parameter defines the width. endReceiptLine() will pad with spaces to make the (line width + 6) dividable on this value. (default 100 characters). If the receipt is printed on FOS paper, CONF_RECEIPT_WIDTH has to be 25 */
        CONF_PIP_TIMEOUT = 20,                /* The message host retransmit time (default 3 seconds) */
        /// <summary>
        /// Set this and the block size before the download list starts; changing them afterwards
        /// has no effect on that download.
        /// </summary>
        CONF_DOWNLOAD_TIMEOUT = 21,           /* Download timeout in sec. Must be set before starting download list. */
        CONF_DOWNLOAD_BLOCK_SIZE = 22,        /* Download blocksize 64/128/256/512/1024/2048 bytes. Must be set before starting download list. */
        CONF_DOWNLOAD_TIMEOUT_NEXT = 23,      /* Download timeout in sec that needs to be set for the next download. Sets after downloading need to be set with separate command. If not set by the client, the last download is used. */
        CONF_DOWNLOAD_BLOCK_SIZE_NEXT = 24,   /* Download blocksize that needs to be set for the next download. Sets after down loading need to be set with separate command. If not set by the client, the last download is used. */
        CONF_DOWNLOAD_METODE = 25,            /* Get or set the downloadmethod in use. */
        CONF_IP_ROUTING_RECV_BUFFER_SIZE = 26,/* Sets the receive buffer size in routing mode. Default is 4096. */
        CONF_USE_GETTIMEOFDAY = 27             /* If defined, do not use gettimeofday() to get time in msec, used to allow SIGSTOP and SIGCONT on application level*/
    }


}
