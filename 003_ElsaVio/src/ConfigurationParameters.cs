/*
 * Holds the program's settings as static fields with built-in defaults and fills them from an
 * XML-like configuration text. SetParameters strips line breaks and tabs and cuts the text up to
 * the declaration's closing ?>. It then scans the text tag by tag and hands each opening tag's
 * name and inner text to SetParameter. SetParameter matches the name against a fixed set of
 * setting names, converts the text and writes the matching static field. When conversion fails it
 * uses a fallback or leaves the field unchanged. Because the fields are static, one call updates
 * state shared by the whole process, and settings absent from the text keep their initializers or
 * earlier values.
 */
using System;
using System.Runtime;

namespace ElsaVio
{
    /// <summary>
    /// Has no instance data: every member is static, so it is used only through the class name.
    /// </summary>
    class ConfigurationParameters
    {
        //Default values
        public static FLX_TRANSTYPE TransType = FLX_TRANSTYPE.FLX_TRANS_PURCHASE;
        /// <summary>
        /// SetParameter has no case for MI or TransType, so they keep these initial values unless
        /// other code assigns them.
        /// </summary>
        public static FLX_MERCHANT_INITIATIVE MI = FLX_MERCHANT_INITIATIVE.MI_PIN;
        /// <summary>
        /// DKK is also the value Currency falls back to when a configured name cannot be parsed.
        /// </summary>
        public static FLX_CURR_CODES Currency = FLX_CURR_CODES.DKK;

        /// <summary>
        /// Starts true, but any configured value other than exactly 1 turns it off: true, or 1 with
        /// a trailing space, both give false.
        /// </summary>
        public static bool DeleteTokenAfterTransaction = true;
        public static bool SavingOfReceiptsInFolder = true;


        //Cashier Parameters
        //-------------------

        //Terminal Initialisation parameters
        public static TERMINALTYPE TerminalType = TERMINALTYPE.PSAM;
        /// <summary>
        /// Only the exact text IP selects COMTYPE.IP; any other value, including ip or an empty
        /// element, selects RS232.
        /// </summary>
        public static COMTYPE ComType = COMTYPE.RS232;
        /// <summary>
        /// Copied verbatim from the configuration; an empty element sets it to the empty string.
        /// </summary>
        public static string ComPortOrIPAddress = "";
        /// <summary>
        /// Keeps 0 until a configured value made only of the digits 0-9 is given; anything else is
        /// logged and ignored.
        /// </summary>
        public static uint BAUDRATEorTCPIPPORT = 0;
        public static bool FlexTraceEnabled = false;


        //Cashier behaviour
        public static bool AskMerchantAboutCardNumber = false;
        public static bool AcceptLocalCards = false;

        //Print receipt parameters
        //Printparameters
        public static string ReceiptPrinter = "";
        /// <summary>
        /// 24 is both the starting width and the value restored when the configured width is not a
        /// valid unsigned number, such as -5 or abc.
        /// </summary>
        public static uint PrintWidth = 24;
        public static PRINT_TYPE PrintType = PRINT_TYPE.SCREEN;
        public static string PrintFont = "Consolas";
        public static FONTSTYLE FontStyle = FONTSTYLE.NORMAL;
        /// <summary>
        /// A configured size that cannot be converted sets 12, not this starting value of 10.
        /// </summary>
        public static uint FontSize = 10;
        public static uint PrintMarginTop = 0;
        public static uint PrintMarginLeft = 0;

        //Window positions
        //Cashier
        public static uint ElsaVioPositionTop = 100;
        /// <summary>
        /// A configured position that cannot be converted sets 200 rather than the initial 100 or
        /// 350; the display window positions below work the same way.
        /// </summary>
        public static uint ElsaVioPositionLeft = 350;
        //Info window
        public static uint PointTerminalDisplayWindowPositionTop=100;
        public static uint PointTerminalDisplayWindowPositionLeft=810;

        //Authorisation passwords
        
        public static string AdminPassword = "";
        /// <summary>
        /// Both passwords are stored as given; only their log output is masked, because their tag
        /// names end in Password.
        /// </summary>
        public static string UserPassword = "";

        /// <summary>
        /// Each group field starts at 0 and accepts only a single digit 0-3 from the configuration.
        /// </summary>
        public static uint PaymentPasswordGroup = 0;
        public static uint RefundPasswordGroup = 0;
        public static uint CancellationPasswordGroup = 0;
        public static uint AuthorisationPasswordGroup = 0;
        public static uint SuppAuthPasswordGroup = 0;
        public static uint CapturePasswordGroup = 0;
        public static uint CancelAuthPasswordGroup = 0;
        public static uint PrePaymentPasswordGroup = 0;
        public static uint PreReversalPasswordGroup = 0;
        public static uint PreAuthPasswordGroup = 0;
        public static uint PrePaymentBarCodePasswordGroup = 0;
        public static uint PreReversalBarCodePasswordGroup = 0;
        public static uint PreAuthBarCodePasswordGroup = 0;
        public static uint PostPurchaseRefundGroup = 0;

        //Maintenance groups
        public static uint EndOfDayPasswordGroup = 0;
        /// <summary>
        /// Maintenance groups follow the same single-digit 0-3 rule as the groups above.
        /// </summary>
        public static uint DownloadParamPasswordGroup = 0;
        public static uint DownloadTLCMDBPasswordGroup = 0;
        public static uint DownloadPANPasswordGroup = 0;
        public static uint DownloadBillederPasswordGroup = 0;
        public static uint DownloadDCCSatserPasswordGroup = 0;
        public static uint DownloadProgramPasswordGroup = 0;
        public static uint ReconPasswordGroup = 0;
        public static uint SetBatchNumberPasswordGroup = 0;
        public static uint UpdatePSAMPasswordGroup = 0;
        public static uint UpdateSaltPasswordGroup = 0;
        public static uint UpdateFeeTablePasswordGroup = 0;
        public static uint DeleteEventLogPasswordGroup = 0;
        public static uint SetIPConfigurationPasswordGroup = 0;
        public static uint RestoreTLCMDBPasswordGroup = 0;

        //PWE
        public static string PWECommandFile ="";
        public static string PWEAnswerFile ="";
        public static string PWEAnswerProgram="";

        //System parameters
        public static bool LoadAtStart = false;
        /// <summary>
        /// Like the other flags, these become true only when the configured text is exactly 1.
        /// </summary>
        public static bool MinimizeAtSuccessfulLoad = false;
        public static bool CloseTerminalAtLogoff = false;
        public static bool WriteApprovedTransactionReceiptInSeperateFolder = false;

        /// <summary>
        /// Parses the whole configuration text and applies each setting through SetParameter, in
        /// the order the opening tags appear. Elements must be written without attributes and must
        /// not be self-closing, because the closing tag is searched as &lt;/ plus the exact text
        /// found between &lt; and &gt;.
        /// </summary>
        internal static void SetParameters(string Config)
        {
            // Removing carriage returns, line feeds and tabs lets indented multi-line XML be
            // scanned as one string. Spaces are kept, so a value written as 1 with a surrounding
            // space no longer equals 1.
            Config = Config.Replace("\r", "");
            Config = Config.Replace("\n", "");
            Config = Config.Replace("\t", "");
            // Expects an XML declaration; the text up to and including its ?> is dropped, so the
            // declaration is not read as a tag.
            Config = Config.Substring(Config.IndexOf("?>") + 2);

            // i is not advanced in the for header; the body sets it to the index just after the
            // last < found.
            for (int i = 0; i < Config.Length; )
            {
               
                // tagbeg is the index just after the next <, so the tag name begins there.
                int tagbeg = Config.IndexOf("<", i) + 1;
                int tagend = Config.IndexOf(">", tagbeg);
                // For <PrintWidth> this yields PrintWidth, and for </PrintWidth> it yields
                // /PrintWidth.
                string tag = Config.Substring(tagbeg, tagend - tagbeg);
                // Closing tags carry no value and are only stepped over.
                if (!tag.StartsWith("/"))
                {
                    // Both searches start at index 0, so for a tag that appears twice, the first
                    // occurrence's value is applied each time. Example: for
                    // <FontSize>11</FontSize> at index 0, valuebeg = 0 + 8 + 2 = 10, the first
                    // character of 11, and valueend = 12.
                    int valuebeg = Config.IndexOf("<" + tag + ">") + tag.Length + 2;
                    int valueend = Config.IndexOf("</" + tag + ">");
                    // With no matching closing tag, as for a self-closing <Tag/> or a tag with
                    // attributes, parsing stops here and later settings are not applied.
                    if (valueend == -1) break;
                    // For an enclosing element the value is its whole inner text; SetParameter
                    // ignores it unless the element's name matches a setting name.
                    string value = Config.Substring(valuebeg, valueend - valuebeg);
                    SetParameter(tag, value);
                }
                // Continuing from just after this tag's < rather than after its value means
                // elements nested inside an enclosing element are still visited one by one.
                i = tagbeg;
            }
            
            Logger.DoLog("Finished setting parameters");

        }

        /// <summary>
        /// Applies one setting by name. Names are matched case-sensitively, and an unknown name
        /// falls through the switch with no effect.
        /// </summary>
        private static void SetParameter(string tag, string value)
        {
            // Values of tags ending in Password, such as AdminPassword, are logged as ****. The
            // PasswordGroup tags end in Group, so their values are logged in clear.
            Logger.DoLog("SetParameter: (" + tag + ") = (" + (tag.EndsWith("Password") ? "****" : value) + ")");
            switch (tag)
            {
                case "TerminalType":
                    // As for Currency and PrintType, an unknown terminal name falls back to the
                    // default, so the remaining tags are still applied.
                    try
                    {
                        // Enum.Parse is case-sensitive here, and an unknown name throws and is
                        // caught below.
                        TerminalType = (TERMINALTYPE)System.Enum.Parse(typeof(TERMINALTYPE), value);
                    }
                    catch (Exception e)
                    {
                        TerminalType = TERMINALTYPE.PSAM;
                        Logger.DoLog("Terminal type set to PSAM: ", e);
                    }
                    break;
                case "ComType":
                    ComType = (value == "IP")?COMTYPE.IP:COMTYPE.RS232;
                    break;
                case "ComPortOrIPAddress":
                    ComPortOrIPAddress = value;
                    break;
                case "BAUDRATEorTCPIPPORT":
                    // Only digits are accepted, so signs, spaces or an empty value leave the
                    // current setting unchanged.
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-9]+$", System.Text.RegularExpressions.RegexOptions.None))
                        BAUDRATEorTCPIPPORT = System.Convert.ToUInt32(value);
                    else
                        Logger.DoLog("Baudrate (" + value + ") was not set");
                    break;
                case "FlexTraceEnabled":
                    // Only 1 enables tracing; 0, true or anything else disables it.
                    if (value == "1") FlexTraceEnabled = true;
                    else FlexTraceEnabled = false;
                    break;
                case ("Currency"):
                    try
                    {
                        // Enum.Parse matches member names exactly, so dkk throws and the catch
                        // sets DKK.
                        Currency = (FLX_CURR_CODES)System.Enum.Parse(typeof(FLX_CURR_CODES), value);
                    }
                    catch (Exception e)
                    {
                        Logger.DoLog("Could not set currency. Using default DKK", e);
                        Currency = FLX_CURR_CODES.DKK;
                    }
                    break; 
                case "AskMerchantAboutCardNumber":
                    // These three flags log their new value; AcceptLocalCards and the system flags
                    // below are set without logging.
                    AskMerchantAboutCardNumber = value == "1" ? true : false;
                    Logger.DoLog("AskMerchantAboutCardNumber set (" + AskMerchantAboutCardNumber.ToString() + ")");
                    break;
                case "DeleteTokenAfterTransaction":
                    DeleteTokenAfterTransaction = value == "1" ? true : false;
                    Logger.DoLog("DeleteTokenAfterTransaction set (" + DeleteTokenAfterTransaction.ToString() + ")");
                    break;
                case "AcceptLocalCards":
                    AcceptLocalCards = value == "1" ? true : false;
                    break;
                case "SavingOfReceiptsInFolder":
                    SavingOfReceiptsInFolder = value == "1" ? true : false;
                    Logger.DoLog("SavingOfReceiptsInFolder set (" + SavingOfReceiptsInFolder.ToString() + ")");
                    break;
                // Printer and font names are stored verbatim, with no check that they exist.
                case "ReceiptPrinter":
                    ReceiptPrinter = value;
                    break;
                case "PrintWidth":
                    try
                    {
                        // Convert.ToUInt32 throws on text that is not a number or is negative, and
                        // the catch restores the width to 24.
                        PrintWidth = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        PrintWidth = 24;
                        Logger.DoLog("Print width not allowed ", e);
                    }
                    break;
                // The fallback is SCREEN, which is also the initial value.
                case "PrintType":
                    try
                    {
                        PrintType = (PRINT_TYPE)System.Enum.Parse(typeof(PRINT_TYPE), value);
                    }
                    catch (Exception e)
                    {
                        PrintType = PRINT_TYPE.SCREEN;
                        Logger.DoLog("Print type set to screen print: ", e);
                    }
                    break;
                case "PrintFont":
                    PrintFont = value;
                    break;
                case "FontStyle":
                    // Upper-casing first lets bold or Normal match member names written in upper
                    // case, such as NORMAL; the other enum settings are parsed without this step.
                    value = value.ToUpper();
                    try
                    {
                        FontStyle = (FONTSTYLE)System.Enum.Parse(typeof(FONTSTYLE), value);
                    }
                    catch (Exception e)
                    {
                        FontStyle = FONTSTYLE.NORMAL;
                        Logger.DoLog("Font style set to normal: ", e);
                    }
                    break;
                case "FontSize":
                    try
                    {
                        // A parse failure sets 12, which differs from the field's initial 10.
                        FontSize = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        FontSize = 12;
                        Logger.DoLog("Default fontsize set to 12", e);
                    }
                    break;
                case "PrintMarginTop":
                    try
                    {
                        // A value that cannot be converted resets the margin to 0; the left margin
                        // below behaves the same way.
                        PrintMarginTop = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        PrintMarginTop = 0;
                        Logger.DoLog("Default PrintMarginTop set to 10", e);
                    }
                    break;
                case "PrintMarginLeft":
                    try
                    {
                        PrintMarginLeft = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        PrintMarginLeft = 0;
                        Logger.DoLog("Default PrintMarginLeft set to 10", e);
                    }
                    break;
                case "ElsaVioPositionTop":
                    try
                    {
                        ElsaVioPositionTop = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        ElsaVioPositionTop = 200;
                        Logger.DoLog("Default window top position set ("+ElsaVioPositionTop+")", e);
                    }
                    break;
                case "ElsaVioPositionLeft":
                    try
                    {
                        ElsaVioPositionLeft = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        ElsaVioPositionLeft = 200;
                        Logger.DoLog("Default window left position set (" + ElsaVioPositionLeft + ")", e);
                    }
                    break;
                // Same conversion and 200 fallback as the main window position.
                case "PointTerminalDisplayWindowPositionTop":
                    try
                    {
                        PointTerminalDisplayWindowPositionTop = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        PointTerminalDisplayWindowPositionTop = 200;
                        Logger.DoLog("PointTerminalDisplayWindowPositionTop window position set (" + PointTerminalDisplayWindowPositionTop + ")", e);
                    }
                    break;
                case "PointTerminalDisplayWindowPositionLeft":
                    try
                    {
                        PointTerminalDisplayWindowPositionLeft = System.Convert.ToUInt32(value);
                    }
                    catch (Exception e)
                    {
                        PointTerminalDisplayWindowPositionLeft = 200;
                        Logger.DoLog("PointTerminalDisplayWindowPositionLeft window position set (" + PointTerminalDisplayWindowPositionLeft + ")", e);
                    }
                    break;
                // Stored exactly as configured; only the log line is masked.
                case "AdminPassword":
                    AdminPassword = value;
                    break;
                case "UserPassword":
                    UserPassword = value;
                    break;
                case "PaymentPasswordGroup":
                    // The group value is applied only when it is a single digit 0-3. Otherwise
                    // the field keeps its initial 0 or an earlier value. The same check is used
                    // for every PasswordGroup setting below.
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PaymentPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "RefundPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        RefundPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "CancellationPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        CancellationPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "AuthorisationPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        AuthorisationPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "SuppAuthPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        SuppAuthPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "CapturePasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        CapturePasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "CancelAuthPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        CancelAuthPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "PrePaymentPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PrePaymentPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "PreReversalPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PreReversalPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "PreAuthPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PreAuthPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "PrePaymentBarCodePasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PrePaymentBarCodePasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "PreReversalBarCodePasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PreReversalBarCodePasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "PreAuthBarCodePasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PreAuthBarCodePasswordGroup = System.Convert.ToUInt32(value);
                    break;
                // This tag name lacks the word Password, but the same 0-3 check applies.
                case "PostPurchaseRefundGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        PostPurchaseRefundGroup = System.Convert.ToUInt32(value);
                    break;
                case "EndOfDayPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        EndOfDayPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "DownloadParamPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DownloadParamPasswordGroup  = System.Convert.ToUInt32(value);
                    break;
                case "DownloadTLCMDBPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DownloadTLCMDBPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "DownloadPANPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DownloadPANPasswordGroup  = System.Convert.ToUInt32(value);
                    break;
                case "DownloadBillederPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DownloadBillederPasswordGroup  = System.Convert.ToUInt32(value);
                    break;
                case "DownloadDCCSatserPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DownloadDCCSatserPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "DownloadProgramPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DownloadProgramPasswordGroup  = System.Convert.ToUInt32(value);
                    break;
                case "ReconPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        ReconPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "SetBatchNumberPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        SetBatchNumberPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "UpdatePSAMPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        UpdatePSAMPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "UpdateSaltPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        UpdateSaltPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "UpdateFeeTablePasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        UpdateFeeTablePasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "DeleteEventLogPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        DeleteEventLogPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "SetIPConfigurationPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        SetIPConfigurationPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                case "RestoreTLCMDBPasswordGroup":
                    if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-3]$"))
                        RestoreTLCMDBPasswordGroup = System.Convert.ToUInt32(value);
                    break;
                // The three PWE paths are stored verbatim; an empty element gives an empty string.
                case "PWECommandFile":
                    PWECommandFile = value;
                    break;
                case "PWEAnswerFile":
                    PWEAnswerFile = value;
                    break;
                case "PWEAnswerProgram":
                    PWEAnswerProgram = value;
                    break;
                case "LoadAtStart":
                    LoadAtStart = value == "1" ? true : false;
                    break;
                case "MinimizeAtSuccessfulLoad":
                    MinimizeAtSuccessfulLoad = value == "1" ? true : false;
                    break;
                case "CloseTerminalAtLogoff":
                    CloseTerminalAtLogoff = value == "1" ? true : false;
                    break;
                // The configuration tag must use exactly this spelling and case to match.
                case "WriteApprovedTransactionReceiptInSeperateFolder":
                    WriteApprovedTransactionReceiptInSeperateFolder = value == "1" ? true : false;
                    break;
            }
        }
    }
}
