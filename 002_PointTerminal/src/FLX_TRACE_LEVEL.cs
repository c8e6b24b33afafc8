namespace PointTerminal
{
    /// <summary>
    /// These numbers are not the CONF_E ones: no trace is 5 here but 16 in CONF_E.
    /// </summary>
    public enum FLX_TRACE_LEVEL
    {
        FLX_CONF_PARAM			= 1,  /**< Trace parametric settings  */
        FLX_CONF_TRACE		= 2,  /**< Trace with some details */
        FLX_CONF_EXTTRACE	= 3,  /**< Trace with more details */
        FLX_CONF_EXTTRACE_PLUS	= 4,  /**< Trace with more details that 4 */
        FLX_NO_TRACE_AT_ALL		= 5   /**< No tracing */
    }
}
