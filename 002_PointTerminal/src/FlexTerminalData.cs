/*
 * Carries the terminal's properties to the POS, raised through TerminalDataFinished after a
 * successful load or open. PTUserControl.ReadTerminalData fills a new instance by reflection,
 * matching each driver label to a property name with '_' and case ignored. A renamed property
 * therefore stops receiving its value, and a driver label with no matching property is dropped.
 */
using System;

namespace PointTerminal
{
    /// <summary>
    /// The terminal properties read after load and open. The fields up to PSAMVERSION are the
    /// driver's comma-separated properties in this order; BUILD_DATE is the driver's build date.
    /// </summary>
    public class FlexTerminalData : EventArgs
    {
        /// <summary>
        /// A property whose label the driver does not send, or whose place lies past the returned
        /// values, stays null. TERMINALID also names saved token files as
        /// Tokens/&lt;TERMINALID&gt;-&lt;token id&gt;.tok.
        /// </summary>
        public string TERMINALID { get; set; }
        public string RECEIPTTYPE { get; set; }
        public string GRATUITYMODEL { get; set; }
        public string DCC { get; set; }
        public string TOKEN { get; set; }
        public string PREPAID { get; set; }
        public string KEYENTRY { get; set; }
        public string OFFLINE { get; set; }
        public string IP_ROUTING { get; set; }
        public string MERCHANTNUMBER { get; set; }
        public string MERCHANTNAME { get; set; }
        public string MERCHANTCITY { get; set; }
        public string MERCHANTADDRESS { get; set; }
        public string MERCHANTZIP { get; set; }
        public string MERCHANTPHONE { get; set; }
        public string MERCHANTBRN { get; set; }
        public string FLXTRACELEVEL { get; set; }
        public string LANGUAGE { get; set; }
        public string VAT { get; set; }
        public string USERINPUT { get; set; }
        public string COUNTRYCODE { get; set; }
        public string DEFAULTCURRENCY { get; set; }
        public string CONTACTLESSFLAGS { get; set; }
        public string TERMINAL_TYPE { get; set; }
        public string DCCMARKUP { get; set; }
        public string TCS { get; set; }
        public string SOFTWARE_VERSION { get; set; }
        public string CDP { get; set; }
        public string PSAM_CDP { get; set; }
        /// <summary>
        /// Matched like every other property, so this spelling must equal the driver's label once
        /// '_' and case are ignored.
        /// </summary>
        public string HARWARENAME { get; set; }
        public string EIE { get; set; }
        public string PSAM_EIE { get; set; }
        public string ISSUER_ENVELOPE_NON_EMV_SIZE { get; set; }
        public string ISSUER_ENVELOPE_EMV_SIZE { get; set; }
        public string TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE { get; set; }
        public string TOTAL_ISSUER_ENVELOPE_EMV_SIZE { get; set; }
        public string ERECEIPTSCHEMES { get; set; }
        public string PSAMVERSION { get; set; }
        /// <summary>
        /// Set only when the driver's label list holds a name matching BUILD_DATE; otherwise it
        /// stays null.
        /// </summary>
        public string BUILD_DATE { get; set; }
    }
}
