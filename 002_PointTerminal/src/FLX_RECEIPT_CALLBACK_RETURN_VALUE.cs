namespace PointTerminal
{
    /// <summary>
    /// Handlers return one of these to the driver; 1 means the print succeeded.
    /// </summary>
    public enum FLX_RECEIPT_CALLBACK_RETURN_VALUE
    {
        FLX_RECEIPT_NOTOK = 0,	/**< The receipt print has failed  */
        FLX_RECEIPT_OK = 1	    /**< The receipt print completed without a problem  */
    }
}
