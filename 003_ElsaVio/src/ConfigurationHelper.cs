/*
 * Loads the application's settings from an XML file, checks that its tags nest correctly, and
 * writes the current settings back out. Every setting lives in static members of
 * ConfigurationParameters. ReadConfiguration reads the file, runs ValidateXML on non-empty text
 * and then passes it to ConfigurationParameters.SetParameters. An empty file instead triggers
 * SaveConfiguration, which writes whatever values ConfigurationParameters holds at that moment,
 * serialized by GetParameterXML. SetDefaultParameters gives those members fixed starting values,
 * so whether it ran beforehand decides what an empty file gets filled with. FindPOSIPAddress
 * stands apart and looks up a dotted-quad address of the local machine.
 */
using System;
using System.IO;
using System.Windows;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

namespace ElsaVio
{
    /// <summary>
    /// Reads, checks and writes ElsaVioConfig.xml. Access goes through static members of
    /// ConfigurationParameters.
    /// </summary>
    class ConfigurationHelper
    {
        /// <summary>
        /// A relative path, so File.ReadAllText and File.WriteAllText resolve it against the
        /// process's current working directory, not the executable's folder.
        /// </summary>
        internal static string ConfigFile = "ElsaVioConfig.xml";
        /// <summary>
        /// Character class for text allowed between a closing '&gt;' and the next '&lt;': letters,
        /// digits, dot, whitespace, plus, underscore, hyphen, slash, backslash, colon and
        /// parentheses. ValidateXML only splits at a value made wholly of these characters.
        /// </summary>
        internal static string ConfigDataPattern = "[A-Za-z0-9\\.\\s\\+_\\-/\\\\\\:\\(\\)]";

        /// <summary>
        /// Returns 0x00 on success, 0x01 when the file cannot be read and 0x02 when tag validation
        /// fails. Exceptions thrown by SaveConfiguration on the empty-file path are not caught here
        /// and reach the caller.
        /// </summary>
        internal static int ReadConfiguration()
        {
            string Config = null;

            // Read config xml file
            try
            {
                // Reads the whole file at once. A missing file, a locked file or a bad path all
                // end in the catch below.
                Config = File.ReadAllText(ConfigFile);
            }
            catch (Exception ex)
            {
                Logger.DoLog("Could not open config file", ex);

                // Config stays null on this path, so the early return also keeps the Length check
                // below from running on a null string.
                return 0x01;
            }

            // Check if we are not using default settings
            if (Config.Length > 0)
            {
                // Validate configuration file
                if (!ValidateXML(Config))
                    return 0x02;

                // Set the Point Terminal parameters
                ConfigurationParameters.SetParameters(Config);
            }
            else
            {
                // Save the default settings
                SaveConfiguration();
            }

            // Also returned when an empty file has just been filled with the current settings, so
            // callers cannot tell a fresh file from a loaded one.
            return 0x00;
        }

        /// <summary>
        /// Overwrites the whole file each time. Nothing is merged with what the file held before.
        /// </summary>
        public static void SaveConfiguration()
        {
            // Get the configuration parameters in a string
            string Parameters = GetParameterXML();

            // Write to the XML configuration file
            File.WriteAllText(ConfigFile, Parameters);
        }

        /// <summary>
        /// Only checks that tags nest and close correctly. It does not check tag names, values or
        /// the order of elements. Returns true when the tag stack ends up empty, false when it does
        /// not or the text cannot be split into tags.
        /// </summary>
        private static bool ValidateXML(string Config)
        {
            bool Ret = false;

            // Use a stack to make sure the 'begin' and 'end' tags match
            Stack<string> s = new Stack<string>();

            // Worked example: "<?xml ...?>\r\n<config>\r\n\t<A>x</A>\r\n</config>" becomes
            // "config><A>x</A></config" after the strips. The regex then splits it into "config",
            // "A", "/A" and "/config". These push, push, pop and pop, leaving the stack empty, so
            // the result is true.
            try
            {
                // Remove the posible leading identification '<?xml version="1.0" encoding="utf-8"?>'
                Config = Config.Replace("\r", "");
                Config = Config.Replace("\n", "");
                Config = Config.Replace("\t", "");
                // If no "?>" is present, IndexOf gives -1 and the +2 yields 1. Only the first
                // character is dropped, and the next Substring then cuts a second one.
                Config = Config.Substring(Config.IndexOf("?>") + 0x02);

                // Remove the leading and trailing '<config>'
                Config = Config.Substring(0x01, Config.Length - 0x02);

                // Split the config string based on the pattern '<>'
                string[] Items = Regex.Split(Config, "[>]" + ConfigurationHelper.ConfigDataPattern + "*[<]");

                // Each item is a bare tag name. Text values vanish inside the separators, and "*"
                // lets empty elements such as "<X></X>" split on "><" as well. A value containing
                // a character outside ConfigDataPattern is not matched, so its whole element stays
                // one item, is pushed, and leaves the stack non-empty.
                foreach (string Elm in Items)
                {
                    // A closing tag that does not match the top of the stack is pushed rather than
                    // rejected at once. It can never be popped, so it still makes the final count
                    // non-zero.
                    if (!Elm.StartsWith("/"))
                        s.Push(Elm);
                    else if (s.Peek().Equals(Elm.Substring(0x01)))
                        s.Pop();
                    else
                        s.Push(Elm);
                }
            }
            catch (Exception ex)
            {
                // A file too short to split, or a closing tag met with no open tag, is not valid.
                Logger.DoLog("Error when reading config file", ex);
                // Skips the stack check entirely, so any exception in splitting or matching counts
                // as invalid.
                return false;
            }

            // Check if the stack is empty
            if (s.Count == 0x00)
                Ret = true;
            else
                Ret = false;

            return Ret;
        }

        /// <summary>
        /// Builds the file text by plain string concatenation, in the same fixed element order
        /// every time. Each value goes in as its default string form with no escaping. The written
        /// file therefore only passes ValidateXML again on re-read when every value uses characters
        /// from ConfigDataPattern.
        /// </summary>
        internal static string GetParameterXML()
        {
            string Ret = "";

            // Append XML version and xsi reference
            Ret += @"<?xml version=""1.0"" encoding=""utf-8""?>" + "\r\n";
            // ValidateXML removes the character right after "?>" and the last character of the
            // text, so the output must begin its body with "<config>" and end exactly with
            // "</config>".
            Ret += @"<config>" + "\r\n";

            // Append TerminalSettings
            Ret += "\t" + @"<TerminalSettings>" + "\r\n";
            // Enum-typed settings such as TerminalType, ComType, Currency and FontStyle are
            // written through their ToString form, which is the member name unless the enum
            // overrides it.
            Ret += "\t\t" + @"<TerminalType>" + ConfigurationParameters.TerminalType + @"</TerminalType>" + "\r\n";
            Ret += "\t\t" + @"<ComType>" + ConfigurationParameters.ComType + @"</ComType>" + "\r\n";
            Ret += "\t\t" + @"<ComPortOrIPAddress>" + ConfigurationParameters.ComPortOrIPAddress + @"</ComPortOrIPAddress>" + "\r\n";
            Ret += "\t\t" + @"<BAUDRATEorTCPIPPORT>" + ConfigurationParameters.BAUDRATEorTCPIPPORT + @"</BAUDRATEorTCPIPPORT>" + "\r\n";
            // Booleans are stored as "1" or "0", not as "True" or "False".
            Ret += "\t\t" + @"<FlexTraceEnabled>" + (ConfigurationParameters.FlexTraceEnabled == true ? "1" : "0") + @"</FlexTraceEnabled>" + "\r\n";
            Ret += "\t\t" + @"<Currency>" + ConfigurationParameters.Currency + @"</Currency>" + "\r\n";
            Ret += "\t\t" + @"<AskMerchantAboutCardNumber>" + (ConfigurationParameters.AskMerchantAboutCardNumber == true ? "1" : "0") + @"</AskMerchantAboutCardNumber>" + "\r\n";
            Ret += "\t\t" + @"<DeleteTokenAfterTransaction>" + (ConfigurationParameters.DeleteTokenAfterTransaction == true ? "1" : "0") + @"</DeleteTokenAfterTransaction>" + "\r\n";
            Ret += "\t\t" + @"<SavingOfReceiptsInFolder>" + (ConfigurationParameters.SavingOfReceiptsInFolder == true ? "1" : "0") + @"</SavingOfReceiptsInFolder>" + "\r\n";
            Ret += "\t\t" + @"<AcceptLocalCards>" + (ConfigurationParameters.AcceptLocalCards == true ? "1" : "0") + @"</AcceptLocalCards>" + "\r\n";

            Ret += "\t" + @"</TerminalSettings>" + "\r\n";

            // Append ElsaVioSettings
            Ret += "\t" + @"<ElsaVioSettings>" + "\r\n";
            Ret += "\t\t" + @"<PrintSettings>" + "\r\n";
            Ret += "\t\t\t" + @"<ReceiptPrinter>" + ConfigurationParameters.ReceiptPrinter + @"</ReceiptPrinter>" + "\r\n";
            Ret += "\t\t\t" + @"<PrintWidth>" + ConfigurationParameters.PrintWidth + @"</PrintWidth>" + "\r\n";
            // PrintType alone is cast to int, so it is written as its numeric value rather than
            // its name.
            Ret += "\t\t\t" + @"<PrintType>" + (int)ConfigurationParameters.PrintType + @"</PrintType>" + "\r\n";
            Ret += "\t\t\t" + @"<PrintFont>" + ConfigurationParameters.PrintFont + @"</PrintFont>" + "\r\n";
            Ret += "\t\t\t" + @"<FontStyle>" + ConfigurationParameters.FontStyle + @"</FontStyle>" + "\r\n";
            Ret += "\t\t\t" + @"<FontSize>" + ConfigurationParameters.FontSize + @"</FontSize>" + "\r\n";
            Ret += "\t\t\t" + @"<PrintMarginTop>" + ConfigurationParameters.PrintMarginTop + @"</PrintMarginTop>" + "\r\n";
            Ret += "\t\t\t" + @"<PrintMarginLeft>" + ConfigurationParameters.PrintMarginLeft + @"</PrintMarginLeft>" + "\r\n";
            Ret += "\t\t" + @"</PrintSettings>" + "\r\n";

            // WindowSettings
            Ret += "\t\t" + @"<WindowSettings>" + "\r\n";
            Ret += "\t\t\t" + @"<ElsaVioPositionTop>" + ConfigurationParameters.ElsaVioPositionTop + @"</ElsaVioPositionTop>" + "\r\n";
            Ret += "\t\t\t" + @"<ElsaVioPositionLeft>" + ConfigurationParameters.ElsaVioPositionLeft + @"</ElsaVioPositionLeft>" + "\r\n";
            Ret += "\t\t\t" + @"<PointTerminalDisplayWindowPositionTop>" + ConfigurationParameters.PointTerminalDisplayWindowPositionTop + @"</PointTerminalDisplayWindowPositionTop>" + "\r\n";
            Ret += "\t\t\t" + @"<PointTerminalDisplayWindowPositionLeft>" + ConfigurationParameters.PointTerminalDisplayWindowPositionLeft + @"</PointTerminalDisplayWindowPositionLeft>" + "\r\n";
            Ret += "\t\t" + @"</WindowSettings>" + "\r\n";

            // Append PasswordSettings
            Ret += "\t\t" + @"<PasswordSettings>" + "\r\n";

            // Passwords
            Ret += "\t\t\t" + @"<Passwords>" + "\r\n";
            // Both passwords are written exactly as held in ConfigurationParameters, with no
            // encoding applied.
            Ret += "\t\t\t\t" + @"<AdminPassword>" + ConfigurationParameters.AdminPassword + @"</AdminPassword>" + "\r\n";
            Ret += "\t\t\t\t" + @"<UserPassword>" + ConfigurationParameters.UserPassword + @"</UserPassword>" + "\r\n";
            Ret += "\t\t\t" + @"</Passwords>" + "\r\n";

            // Password groups
            Ret += "\t\t\t" + @"<PasswordsGroups>" + "\r\n";

            Ret += "\t\t\t\t" + @"<PaymentPasswordGroup>" + ConfigurationParameters.PaymentPasswordGroup + @"</PaymentPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<RefundPasswordGroup>" + ConfigurationParameters.RefundPasswordGroup + @"</RefundPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<CancellationPasswordGroup>" + ConfigurationParameters.CancellationPasswordGroup + @"</CancellationPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<AuthorisationPasswordGroup>" + ConfigurationParameters.AuthorisationPasswordGroup + @"</AuthorisationPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<SuppAuthPasswordGroup>" + ConfigurationParameters.SuppAuthPasswordGroup + @"</SuppAuthPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<CapturePasswordGroup>" + ConfigurationParameters.CapturePasswordGroup + @"</CapturePasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<CancelAuthPasswordGroup>" + ConfigurationParameters.CancelAuthPasswordGroup + @"</CancelAuthPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PrePaymentPasswordGroup>" + ConfigurationParameters.PrePaymentPasswordGroup + @"</PrePaymentPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PreReversalPasswordGroup>" + ConfigurationParameters.PreReversalPasswordGroup + @"</PreReversalPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PreAuthPasswordGroup>" + ConfigurationParameters.PreAuthPasswordGroup + @"</PreAuthPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PrePaymentBarCodePasswordGroup>" + ConfigurationParameters.PrePaymentBarCodePasswordGroup + @"</PrePaymentBarCodePasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PreReversalBarCodePasswordGroup>" + ConfigurationParameters.PreReversalBarCodePasswordGroup + @"</PreReversalBarCodePasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PreAuthBarCodePasswordGroup>" + ConfigurationParameters.PreAuthBarCodePasswordGroup + @"</PreAuthBarCodePasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<PostPurchaseRefundGroup>" + ConfigurationParameters.PostPurchaseRefundGroup + @"</PostPurchaseRefundGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<EndOfDayPasswordGroup>" + ConfigurationParameters.EndOfDayPasswordGroup + @"</EndOfDayPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DownloadParamPasswordGroup>" + ConfigurationParameters.DownloadParamPasswordGroup + @"</DownloadParamPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DownloadTLCMDBPasswordGroup>" + ConfigurationParameters.DownloadTLCMDBPasswordGroup + @"</DownloadTLCMDBPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DownloadPANPasswordGroup>" + ConfigurationParameters.DownloadPANPasswordGroup + @"</DownloadPANPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DownloadBillederPasswordGroup>" + ConfigurationParameters.DownloadBillederPasswordGroup + @"</DownloadBillederPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DownloadDCCSatserPasswordGroup>" + ConfigurationParameters.DownloadDCCSatserPasswordGroup + @"</DownloadDCCSatserPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DownloadProgramPasswordGroup>" + ConfigurationParameters.DownloadProgramPasswordGroup + @"</DownloadProgramPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<ReconPasswordGroup>" + ConfigurationParameters.ReconPasswordGroup + @"</ReconPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<SetBatchNumberPasswordGroup>" + ConfigurationParameters.SetBatchNumberPasswordGroup + @"</SetBatchNumberPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<UpdatePSAMPasswordGroup>" + ConfigurationParameters.UpdatePSAMPasswordGroup + @"</UpdatePSAMPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<UpdateSaltPasswordGroup>" + ConfigurationParameters.UpdateSaltPasswordGroup + @"</UpdateSaltPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<UpdateFeeTablePasswordGroup>" + ConfigurationParameters.UpdateFeeTablePasswordGroup + @"</UpdateFeeTablePasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<DeleteEventLogPasswordGroup>" + ConfigurationParameters.DeleteEventLogPasswordGroup + @"</DeleteEventLogPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<SetIPConfigurationPasswordGroup>" + ConfigurationParameters.SetIPConfigurationPasswordGroup + @"</SetIPConfigurationPasswordGroup>" + "\r\n";
            Ret += "\t\t\t\t" + @"<RestoreTLCMDBPasswordGroup>" + ConfigurationParameters.RestoreTLCMDBPasswordGroup + @"</RestoreTLCMDBPasswordGroup>" + "\r\n";

            Ret += "\t\t\t" + @"</PasswordsGroups>" + "\r\n";
            Ret += "\t\t" + @"</PasswordSettings>" + "\r\n";

            // Append IntegrationSettings
            Ret += "\t\t" + @"<IntegrationSettings>" + "\r\n";
            // Paths written here must stay within ConfigDataPattern, or re-reading fails.
            // Backslashes, colons and spaces are allowed, so a path such as C:\Data\cmd.txt passes
            // the check.
            Ret += "\t\t\t" + @"<PWECommandFile>" + ConfigurationParameters.PWECommandFile + @"</PWECommandFile>" + "\r\n";
            Ret += "\t\t\t" + @"<PWEAnswerFile>" + ConfigurationParameters.PWEAnswerFile + @"</PWEAnswerFile>" + "\r\n";
            Ret += "\t\t\t" + @"<PWEAnswerProgram>" + ConfigurationParameters.PWEAnswerProgram + @"</PWEAnswerProgram>" + "\r\n";
            Ret += "\t\t" + @"</IntegrationSettings>" + "\r\n";

            // Append ProcessSettings
            Ret += "\t\t" + @"<ProcessSettings>" + "\r\n";
            Ret += "\t\t\t" + @"<LoadAtStart>" + (ConfigurationParameters.LoadAtStart == true ? "1" : "0") + @"</LoadAtStart>" + "\r\n";
            Ret += "\t\t\t" + @"<MinimizeAtSuccessfulLoad>" + (ConfigurationParameters.MinimizeAtSuccessfulLoad == true ? "1" : "0") + @"</MinimizeAtSuccessfulLoad>" + "\r\n";
            Ret += "\t\t\t" + @"<CloseTerminalAtLogoff>" + (ConfigurationParameters.CloseTerminalAtLogoff == true ? "1" : "0") + @"</CloseTerminalAtLogoff>" + "\r\n";
            Ret += "\t\t\t" + @"<WriteApprovedTransactionReceiptInSeperateFolder>" + (ConfigurationParameters.WriteApprovedTransactionReceiptInSeperateFolder == true ? "1" : "0") + @"</WriteApprovedTransactionReceiptInSeperateFolder>" + "\r\n";
            Ret += "\t\t" + @"</ProcessSettings>" + "\r\n";

            Ret += "\t" + @"</ElsaVioSettings>" + "\r\n";

            // No trailing line break. ValidateXML removes the final character and expects it to be
            // this tag's '>'.
            Ret += "</config>";

            // The tabs and CR/LF line breaks make the file readable only. ValidateXML strips them
            // all before checking tags.
            return Ret;
        }

        /// <summary>
        /// Assigns every member listed here, but TransType and MI are never written by
        /// GetParameterXML. After a restart, those two come only from this method or from other
        /// code.
        /// </summary>
        internal static void SetDefaultParameters()
        {
            ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PURCHASE;
            ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_PIN;
            ConfigurationParameters.Currency = FLX_CURR_CODES.DKK;
            ConfigurationParameters.TerminalType = TERMINALTYPE.PSAM;
            ConfigurationParameters.ComType = COMTYPE.RS232;
            ConfigurationParameters.ComPortOrIPAddress = "";
            ConfigurationParameters.BAUDRATEorTCPIPPORT = 0;
            ConfigurationParameters.FlexTraceEnabled = false;
            ConfigurationParameters.AskMerchantAboutCardNumber = false;
            ConfigurationParameters.DeleteTokenAfterTransaction = true;
            ConfigurationParameters.SavingOfReceiptsInFolder = true;
            ConfigurationParameters.ReceiptPrinter = "";
            // With PrintType left as SCREEN below, these print values matter only once a printer
            // output is chosen.
            ConfigurationParameters.PrintWidth = 24;
            ConfigurationParameters.PrintType = PRINT_TYPE.SCREEN;
            ConfigurationParameters.PrintFont = "Consolas";
            ConfigurationParameters.FontStyle = FONTSTYLE.NORMAL;
            ConfigurationParameters.FontSize = 10;
            ConfigurationParameters.PrintMarginTop = 0;
            ConfigurationParameters.PrintMarginLeft = 0;
            // The main window starts at (100, 100) and the terminal display window at top 100,
            // left 600, placing the two side by side.
            ConfigurationParameters.ElsaVioPositionTop = 100;
            ConfigurationParameters.ElsaVioPositionLeft = 100;
            ConfigurationParameters.PointTerminalDisplayWindowPositionTop = 100;
            ConfigurationParameters.PointTerminalDisplayWindowPositionLeft = 600;
            ConfigurationParameters.AdminPassword = "";
            ConfigurationParameters.UserPassword = "";
            // Every password group starts at 0, and the same value is written to and read from the
            // file.
            ConfigurationParameters.PaymentPasswordGroup = 0;
            ConfigurationParameters.RefundPasswordGroup = 0;
            ConfigurationParameters.CancellationPasswordGroup = 0;
            ConfigurationParameters.AuthorisationPasswordGroup = 0;
            ConfigurationParameters.SuppAuthPasswordGroup = 0;
            ConfigurationParameters.CapturePasswordGroup = 0;
            ConfigurationParameters.CancelAuthPasswordGroup = 0;
            ConfigurationParameters.PrePaymentPasswordGroup = 0;
            ConfigurationParameters.PreReversalPasswordGroup = 0;
            ConfigurationParameters.PreAuthPasswordGroup = 0;
            ConfigurationParameters.PrePaymentBarCodePasswordGroup = 0;
            ConfigurationParameters.PreReversalBarCodePasswordGroup = 0;
            ConfigurationParameters.PreAuthBarCodePasswordGroup = 0;
            ConfigurationParameters.PostPurchaseRefundGroup = 0;
            ConfigurationParameters.EndOfDayPasswordGroup = 0;
            ConfigurationParameters.DownloadParamPasswordGroup = 0;
            ConfigurationParameters.DownloadTLCMDBPasswordGroup = 0;
            ConfigurationParameters.DownloadPANPasswordGroup = 0;
            ConfigurationParameters.DownloadBillederPasswordGroup = 0;
            ConfigurationParameters.DownloadDCCSatserPasswordGroup = 0;
            ConfigurationParameters.DownloadProgramPasswordGroup = 0;
            ConfigurationParameters.ReconPasswordGroup = 0;
            ConfigurationParameters.SetBatchNumberPasswordGroup = 0;
            ConfigurationParameters.UpdatePSAMPasswordGroup = 0;
            ConfigurationParameters.UpdateSaltPasswordGroup = 0;
            ConfigurationParameters.UpdateFeeTablePasswordGroup = 0;
            ConfigurationParameters.DeleteEventLogPasswordGroup = 0;
            ConfigurationParameters.SetIPConfigurationPasswordGroup = 0;
            ConfigurationParameters.RestoreTLCMDBPasswordGroup = 0;
            ConfigurationParameters.PWECommandFile = "";
            ConfigurationParameters.PWEAnswerFile = "";
            ConfigurationParameters.PWEAnswerProgram = "";
            ConfigurationParameters.LoadAtStart = false;
            ConfigurationParameters.MinimizeAtSuccessfulLoad = false;
            ConfigurationParameters.CloseTerminalAtLogoff = true;
            ConfigurationParameters.WriteApprovedTransactionReceiptInSeperateFolder = false;
        }

        /// <summary>
        /// Returns the first matching address in the order DNS resolution lists them, or null if
        /// none matches. Exceptions from the DNS lookup propagate to the caller.
        /// </summary>
        internal static string FindPOSIPAddress()
        {
            IPAddress[] host = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

            // The pattern is not anchored. It matches any address text that contains four
            // dot-separated groups of one to three digits, and it does not check that each group
            // is 255 or less.
            string Pattern = @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}";
            for (int i = 0; i < host.Length; i++)
            {
                if (Regex.IsMatch(host[i].ToString(), Pattern) && !host[i].ToString().Equals("127.0.0.1"))
                    return host[i].ToString();
            }

            return null;
        }
    }
}
