using System.Linq;


namespace PointTerminal
{
    /// <summary>
    /// These members get implicit values from 0 upward in this order, so add new ones only at the
    /// end to keep the existing numbers stable.
    /// </summary>
    enum CALLBACK
    {
        /// <summary>
        /// raised if the callback function get empty pan string. 
        /// </summary>
        CARDPAN,
        /// <summary>
        /// raised if the callback function get empty circuit string from terminal.
        /// </summary>
        CARDCIRCUIT,
        /// <summary>
        /// raised if the app wants and receives DTHR and does not yet have one in memory.
        /// </summary>
        DTHR,
        /// <summary>
        /// raised if the callback function get any status updates from terminal e.g. PLEASE INSERT CARD, PLEASE WAITE etc.
        /// </summary>
        DISPLAYSTATUS,
        /// <summary>
        /// raise after a specific transaction when there is a need for printing a receipt. 
        /// </summary>
        PRINTRECEIPT,
        /// <summary>
        /// raised if the terminal is requesting signature verification.
        /// </summary>
        VERIFYSIGNATURE,
        /// <summary>
        /// raised if any binary receipt from administration transaction is recieved.
        /// </summary>
        BINARYRECEIPT,
        /// <summary>
        /// raised if a final result of a transaction has been executed unsuccessfully and an advice to bank is issued. 
        /// </summary>
        ADVICEFLAG,
        /// <summary>
        /// Before handling transaction methods
        /// </summary>
        EARLYSTANPAN,
        /// <summary>
        /// raised if the callback function get empty auth code.
        /// </summary>
        AUTHORIZATIONCODE,
        /// <summary>
        /// raised if the card holder needs to set the card correctly
        /// </summary>
        CARDPLACEDCORRECTLY,
        /// <summary>
        /// raised if the stan is requested from the terminal.
        /// </summary>
        CARDSTAN,
        /// <summary>
        /// raised when the calback function get secondary applications(apps).
        /// </summary>
        SELECTTOKEN,
        /// <summary>
        /// raised after the card is swiped.
        /// </summary>
        CARDSWIPE,
        /// <summary>
        /// raised after the card is removed.
        /// </summary>
        CARDREMOVED,
        /// <summary>
        /// raised after detecting the menu.
        /// </summary>
        SETCARDDATA,
        /// <summary>
        /// raised ixsys menu selection done information.
        /// </summary>
        MENU,
        /// <summary>
        /// Last member; it has the highest implicit value.
        /// </summary>
        SETEXTENDEDAMOUNT
    }
}
