namespace ElsaVio
{
    /// <summary>
    /// Static holder for the values the terminal reports about itself. Every field starts as an
    /// empty string and stays so until something assigns it, so readers must handle "" as "not
    /// reported yet".
    /// </summary>
    class TerminalData
    {
        /// <summary>
        /// Version strings are kept apart from the numbered parameters below. The trailing numbers
        /// on those fields are the parameter ids as written in their comments.
        /// </summary>
        public static string FlexDriverVersion = "";
        public static string PointTerminalVersion = "";
        public static string MERCHANTPHONE = "";                   // 0  - Købmandens telefonnr.
        /// <summary>
        /// TokenWindow only lists token files whose path contains this value, so it has to be set
        /// before the window opens.
        /// </summary>
        public static string TERMINALID = "";                      // 1  - Terminalnr.: Nummer på POS
        public static string RECEIPTTYPE = "";                     // 11 - Kvitteringstype
        public static string GRATUITYMODEL = "";                   // 15 - Gratistableil
        public static string DCC = "";                             // 23 - DCC Valuta: private label
        public static string TOKEN = "";                           // 24 - Token
        public static string PREPAID = "";                         // 26 - Prepaid
        public static string KEYENTRY = "";                        // 27 - Tastatur
        public static string OFFLINE = "";                         // 29 - Offline
        public static string IP_ROUTING = "";                      // 31 - Ip-routing
        /// <summary>
        /// Parameter id 10 is listed out of numeric order. The order of these fields has no meaning
        /// for the code shown.
        /// </summary>
        public static string MERCHANTNUMBER = "";                  // 10 - Erstatter 'Concat type', sidste tal
        public static string MERCHANTNAME = "";                    // 12 - Købmandens navn
        public static string MERCHANTCITY = "";                    // 13 - Købmandens bynavn
        public static string MERCHANTADDRESS = "";                 // 14 - Købmandens adresse
        public static string MERCHANTZIP = "";                     // 16 - Købmandens postnr.
        public static string MERCHANTBRN = "";                     // 22 - Købmandens BRN
        public static string FLXTRACELEVEL = "";                   // 32 - FlexTrace niveau
        public static string LANGUAGE = "";                        // 35 - Sprog
        public static string VAT = "";                             // 43 - Moms
        public static string USERINPUT = "";                       // 45 - Betjeningsmuligheder
        public static string COUNTRYCODE = "";                     // 48 - ISO países código
        public static string DEFAULTCURRENCY = "";                 // 49 - Moeda padrão
        public static string CONTACTLESSFLAGS = "";                // 50 - Flag que indica si se debe realizar contactless VISA,MSTR,DEMO only,AMEX
        /// <summary>
        /// The fields from here on have no parameter id in their comments.
        /// </summary>
        public static string TERMINAL_TYPE = "";                   // Parâmetro associado ao canal, POS ou ATM
        public static string DCCMARKUP = "";                       // Indica se is seguro de tipo de cambio DCC está habilitado
        public static string TCS = "";                             // Transitional Card Scheme. Indica si se permite aceptar tarjetas externas
        public static string SOFTWARE_VERSION = "";                // Serve para identificar a versão do firmware do PPC30
        public static string CDP = "";                             // CDP Suportado
        public static string PSAM_CDP = "";                        // PSAM CDP Suportado
        public static string HARWARENAME = "";                     // Série do PPC30
        public static string EIE = "";                             // Serve para identificar se está habilitado ou não o EIE 
        public static string PSAM_EIE = "";                        // Serve para identificar se está habilitado ou não o EIE na PSAM
        /// <summary>
        /// The four envelope size fields are strings like the rest. Any numeric use needs parsing
        /// by the caller.
        /// </summary>
        public static string ISSUER_ENVELOPE_NON_EMV_SIZE = "";
        public static string ISSUER_ENVELOPE_EMV_SIZE = "";
        public static string TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE = "";
        public static string TOTAL_ISSUER_ENVELOPE_EMV_SIZE = "";
        public static string ERECEIPTSCHEMES = "";                 // Abilita o Não habilita o suporte para o eCR
        public static string PSAMVERSION = "";                     // Serve para dar a informação relativa à versão do software do PSAMmanager
        public static string BUILD_DATE = "";                      // Serve para identificar a data da build e timestap do PPC
    }

}
