namespace PointTerminal
{
    /// <summary>
    /// The numbers jump from 2 to 7 and the local card codes are 0x10 and 0x11.
    /// </summary>
    public enum RETURN_VALUES
    {
        SUCCESS = 0,	/**< Operation done ok */
        FAILURE = 1,	/**< Failure in operation */
        FILE_ERROR = 2,	/**< A given file cannot be found */
        DATALINKERROR = 7,	/**< No communication between Terminal and Client. Try to close down the Terminal and ECR. */
        FUNCTION_NOT_POSSIBLE = 8,	/**< Function not possible at this stage. i.e. Display status is used when no transactions is in progress*/
        TIMEOUT_IN_COMMUNICATION = 9,	/**< Timeout in communication between ECR and Terminal */
        CONNECT_NO_LICENCE = 10,	/**< No Licence has been executed */
        CONNECT_INTERNAL_ERROR = 11, /**< There are some problem with the network connection */
        CONNECT_SYSTEM_ERROR = 12,	/**< There are some problem with the network connection */
        LOCALCARD_OK = 0x00000010,
        LOCALCARD_NOT_OK = 0x00000011,
        /// <summary>
        /// The starting value before any result is set, chosen outside every real code.
        /// </summary>
        RETURN_INIT_VALUE = 0x0000FFFF
    };
}
