namespace PointTerminal
{
    enum DISPLAY_STATE
    {
        /// <summary>
        /// MESSAGE is pinned at 0 and the rest follow in order up to SHOW = 6.
        /// </summary>
        MESSAGE = 0,	/**< normal display status message. e.g. PLEASE WAIT . . . AUTHORIZED */
        RECONCILATION,	/**< reconcilation in progress */
        VERIFYSIGNATURE,/**< verify signature in progress */
        GODKENDLOCALCARD,/**< localcard authorization in progress */
        AUTHORIZATIONCODE,/**< authorization code needed for advice confirm */
        MENU,			/**< Menu is drawn on ECR using displaystatus */
        SHOW			/**< show the last message again */
    };
}
