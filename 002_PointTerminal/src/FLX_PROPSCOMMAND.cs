namespace PointTerminal
{
    /// <summary>
    /// The comments state which data format each command expects; sending the wrong format is not
    /// covered here.
    /// </summary>
    public enum FLX_PROPSCOMMAND
    {
        ADMIN_PROPS_NONE = 0,                     /* No data needed */
        ADMIN_PROPS_GET = 1,                      /* Get in xml, text or properties format */
        ADMIN_PROPS_PREPECEIPT = 2,               /* Get in properties format */
        ADMIN_PROPS_DATASTORE = 3,                /* Get in properties format */
        ADMIN_PROPS_SET = 4,                      /* Set in properties format */
        ADMIN_PROPS_ADVICERECON = 5,              /* Get in properties format */
        ADMIN_PROPS_BATCH = 6,                    /* Get in properties format */
        ADMIN_PROPS_GET_LABELS = 7,               /* Get in binary format */
        ADMIN_PROPS_EVENTLOG_SEND = 8,            /* Used by the eventlog admin command, do not use */
        ADMIN_PROPS_EVENTLOG_DELETE = 9,          /* Used by the eventlog admin command, do not use */
        ADMIN_PROPS_SETIP_SETTINGS = 10,
        ADMIN_PROPS_GET_EXT_LABELS = 11,
        ADMIN_PROPS_SETTELEDONE_SETTINGS = 12
    }
}
