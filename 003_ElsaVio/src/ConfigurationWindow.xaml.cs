/*
 * Loads every ConfigurationParameters value into the window's controls when it is built, and
 * writes them back on Save only after all numeric fields parse and all text fields pass the
 * character check. A valid save is then written to the file through
 * ConfigurationHelper.SaveConfiguration, ConfigurationSaved is raised, and the window closes. The
 * per-function password groups are edited on a separate PasswordFunctionSettings window that this
 * window creates, shows, hides and finally closes. GroupCombos, GetGroups and SetGroups must list
 * the same functions in the same order, because they are paired by array index. ScanARPWindow can
 * fill the address field and calls back into ValueIsValidIPAddress.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ElsaVio
{
    /// <summary>
    /// Edits every setting of ElsaVioConfig.xml. The fields are filled from ConfigurationParameters
    /// and written back to it, and to the file, only when every value is valid.
    /// </summary>
    public partial class ConfigurationWindow : Window
    {
        /// <summary>
        /// Static, so a handler stays attached across every ConfigurationWindow instance until it
        /// is removed; it is raised only after a save has succeeded.
        /// </summary>
        public static event EventHandler ConfigurationSaved;

        /// <summary>
        /// One instance per configuration window; the button only shows or hides it, and
        /// Window_Closed is where it is really closed.
        /// </summary>
        private PasswordFunctionSettings PasswordGroups = new PasswordFunctionSettings();

        public ConfigurationWindow()
        {
            InitializeComponent();
            // The title-bar X hides the password-group window too, so its button can show it again.
            PasswordGroups.Closing += (s, e) => { if (IsVisible) { e.Cancel = true; PasswordGroups.Hide(); } };
            // The window opens at the stored position; the position text boxes below edit that
            // same position for the next opening.
            Top = ConfigurationParameters.ElsaVioPositionTop;
            Left = ConfigurationParameters.ElsaVioPositionLeft;

            // Each enum combo lists all values of its enum, and the stored value is preselected.
            SetCombo(TerminalTypeCombo, typeof(TERMINALTYPE), ConfigurationParameters.TerminalType);
            SetCombo(ComTypeCombo, typeof(COMTYPE), ConfigurationParameters.ComType);
            SetCombo(CurrencyCombo, typeof(FLX_CURR_CODES), ConfigurationParameters.Currency);
            SetCombo(PrintTypeCombo, typeof(PRINT_TYPE), ConfigurationParameters.PrintType);
            SetCombo(FontStyleCombo, typeof(FONTSTYLE), ConfigurationParameters.FontStyle);

            // Numbers are shown as plain decimal text so that ReadNumber can parse them back with
            // uint.TryParse on Save.
            ComPortOrIPAddressText.Text = ConfigurationParameters.ComPortOrIPAddress;
            BAUDRATEorTCPIPPORTText.Text = ConfigurationParameters.BAUDRATEorTCPIPPORT.ToString();
            FlexTraceEnabledCheck.IsChecked = ConfigurationParameters.FlexTraceEnabled;
            AskMerchantAboutCardNumberCheck.IsChecked = ConfigurationParameters.AskMerchantAboutCardNumber;
            AcceptLocalCardsCheck.IsChecked = ConfigurationParameters.AcceptLocalCards;
            DeleteTokenAfterTransactionCheck.IsChecked = ConfigurationParameters.DeleteTokenAfterTransaction;
            SavingOfReceiptsInFolderCheck.IsChecked = ConfigurationParameters.SavingOfReceiptsInFolder;

            ReceiptPrinterText.Text = ConfigurationParameters.ReceiptPrinter;
            PrintWidthText.Text = ConfigurationParameters.PrintWidth.ToString();
            PrintFontText.Text = ConfigurationParameters.PrintFont;
            FontSizeText.Text = ConfigurationParameters.FontSize.ToString();
            PrintMarginTopText.Text = ConfigurationParameters.PrintMarginTop.ToString();
            PrintMarginLeftText.Text = ConfigurationParameters.PrintMarginLeft.ToString();

            ElsaVioPositionTopText.Text = ConfigurationParameters.ElsaVioPositionTop.ToString();
            ElsaVioPositionLeftText.Text = ConfigurationParameters.ElsaVioPositionLeft.ToString();
            PointTerminalDisplayWindowPositionTopText.Text = ConfigurationParameters.PointTerminalDisplayWindowPositionTop.ToString();
            PointTerminalDisplayWindowPositionLeftText.Text = ConfigurationParameters.PointTerminalDisplayWindowPositionLeft.ToString();

            PWECommandFileText.Text = ConfigurationParameters.PWECommandFile;
            PWEAnswerFileText.Text = ConfigurationParameters.PWEAnswerFile;
            PWEAnswerProgramText.Text = ConfigurationParameters.PWEAnswerProgram;
            LoadAtStartCheck.IsChecked = ConfigurationParameters.LoadAtStart;
            MinimizeAtSuccessfulLoadCheck.IsChecked = ConfigurationParameters.MinimizeAtSuccessfulLoad;
            CloseTerminalAtLogoffCheck.IsChecked = ConfigurationParameters.CloseTerminalAtLogoff;
            WriteApprovedTransactionReceiptInSeperateFolderCheck.IsChecked = ConfigurationParameters.WriteApprovedTransactionReceiptInSeperateFolder;

            // Group 0: no password, 1: user, 2: admin, 3: daily password (see CheckPassword).
            foreach (ComboBox c in GroupCombos())
            {
                // The item at index n stands for group n, so SelectedIndex and the group number
                // are the same value in both directions.
                c.ItemsSource = new string[] { "0 - Intet password", "1 - Bruger", "2 - Admin", "3 - Daily password" };
            }
            // Both arrays hold 29 entries in the same order, so groups[i] is the stored group of
            // the function edited by combos[i].
            uint[] groups = GetGroups();
            ComboBox[] combos = GroupCombos();
            for (int i = 0; i < combos.Length; i++)
                combos[i].SelectedIndex = (int)groups[i];
        }

        /// <summary>
        /// Enum.GetValues yields boxed enum values, and WPF selects the item that equals the boxed
        /// value passed in; a value missing from the enum leaves nothing selected.
        /// </summary>
        private static void SetCombo(ComboBox combo, Type enumType, object value)
        {
            combo.ItemsSource = Enum.GetValues(enumType);
            combo.SelectedItem = value;
        }

        /// <summary>
        /// Called from ScanARPWindow on a worker thread, so it touches no control.
        /// </summary>
        internal bool ValueIsValidIPAddress(string value)
        {
            IPAddress address;
            return value != null && Regex.IsMatch(value, @"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$") && IPAddress.TryParse(value, out address);
        }

        /// <summary>
        /// The same control instances come back on every call, since PasswordGroups is created only
        /// once; the order must match GetGroups and SetGroups.
        /// </summary>
        private ComboBox[] GroupCombos()
        {
            PasswordFunctionSettings p = PasswordGroups;
            return new ComboBox[] { p.PaymentCombo, p.RefundCombo, p.CancellationCombo, p.AuthorisationCombo, p.SuppAuthCombo,
                p.CaptureCombo, p.CancelAuthCombo, p.PrePaymentCombo, p.PreReversalCombo, p.PreAuthCombo, p.PrePaymentBarCodeCombo,
                p.PreReversalBarCodeCombo, p.PreAuthBarCodecombo, p.PostPurchaseRefundCombo,
                p.EndOfDayCombo, p.DownloadParamCombo, p.DownloadTLCMDBCombo, p.DownloadPANCombo, p.DownloadBillederCombo,
                p.DownloadDCCSatserCombo, p.DownloadProgramCombo, p.ReconCombo, p.SetBatchNumberCombo, p.UpdatePSAMCombo,
                p.UpdateSaltCombo, p.UpdateFeeTableCombo, p.DeleteEventLogCombo, p.SetIPConfigurationCombo, p.RestoreTLCMDBCombo };
        }

        /// <summary>
        /// Reads the current settings in GroupCombos order; the constructor uses it to preselect
        /// the combos.
        /// </summary>
        private static uint[] GetGroups()
        {
            return new uint[] { ConfigurationParameters.PaymentPasswordGroup, ConfigurationParameters.RefundPasswordGroup,
                ConfigurationParameters.CancellationPasswordGroup, ConfigurationParameters.AuthorisationPasswordGroup,
                ConfigurationParameters.SuppAuthPasswordGroup, ConfigurationParameters.CapturePasswordGroup,
                ConfigurationParameters.CancelAuthPasswordGroup, ConfigurationParameters.PrePaymentPasswordGroup,
                ConfigurationParameters.PreReversalPasswordGroup, ConfigurationParameters.PreAuthPasswordGroup,
                ConfigurationParameters.PrePaymentBarCodePasswordGroup, ConfigurationParameters.PreReversalBarCodePasswordGroup,
                ConfigurationParameters.PreAuthBarCodePasswordGroup, ConfigurationParameters.PostPurchaseRefundGroup,
                ConfigurationParameters.EndOfDayPasswordGroup, ConfigurationParameters.DownloadParamPasswordGroup,
                ConfigurationParameters.DownloadTLCMDBPasswordGroup, ConfigurationParameters.DownloadPANPasswordGroup,
                ConfigurationParameters.DownloadBillederPasswordGroup, ConfigurationParameters.DownloadDCCSatserPasswordGroup,
                ConfigurationParameters.DownloadProgramPasswordGroup, ConfigurationParameters.ReconPasswordGroup,
                ConfigurationParameters.SetBatchNumberPasswordGroup, ConfigurationParameters.UpdatePSAMPasswordGroup,
                ConfigurationParameters.UpdateSaltPasswordGroup, ConfigurationParameters.UpdateFeeTablePasswordGroup,
                ConfigurationParameters.DeleteEventLogPasswordGroup, ConfigurationParameters.SetIPConfigurationPasswordGroup,
                ConfigurationParameters.RestoreTLCMDBPasswordGroup };
        }

        /// <summary>
        /// g must hold at least 29 values; g[i] goes to the setting at position i in GetGroups, so
        /// all three lists change together.
        /// </summary>
        private void SetGroups(uint[] g)
        {
            ConfigurationParameters.PaymentPasswordGroup = g[0];
            ConfigurationParameters.RefundPasswordGroup = g[1];
            ConfigurationParameters.CancellationPasswordGroup = g[2];
            ConfigurationParameters.AuthorisationPasswordGroup = g[3];
            ConfigurationParameters.SuppAuthPasswordGroup = g[4];
            ConfigurationParameters.CapturePasswordGroup = g[5];
            ConfigurationParameters.CancelAuthPasswordGroup = g[6];
            ConfigurationParameters.PrePaymentPasswordGroup = g[7];
            ConfigurationParameters.PreReversalPasswordGroup = g[8];
            ConfigurationParameters.PreAuthPasswordGroup = g[9];
            ConfigurationParameters.PrePaymentBarCodePasswordGroup = g[10];
            ConfigurationParameters.PreReversalBarCodePasswordGroup = g[11];
            ConfigurationParameters.PreAuthBarCodePasswordGroup = g[12];
            ConfigurationParameters.PostPurchaseRefundGroup = g[13];
            ConfigurationParameters.EndOfDayPasswordGroup = g[14];
            ConfigurationParameters.DownloadParamPasswordGroup = g[15];
            ConfigurationParameters.DownloadTLCMDBPasswordGroup = g[16];
            ConfigurationParameters.DownloadPANPasswordGroup = g[17];
            ConfigurationParameters.DownloadBillederPasswordGroup = g[18];
            ConfigurationParameters.DownloadDCCSatserPasswordGroup = g[19];
            ConfigurationParameters.DownloadProgramPasswordGroup = g[20];
            ConfigurationParameters.ReconPasswordGroup = g[21];
            ConfigurationParameters.SetBatchNumberPasswordGroup = g[22];
            ConfigurationParameters.UpdatePSAMPasswordGroup = g[23];
            ConfigurationParameters.UpdateSaltPasswordGroup = g[24];
            ConfigurationParameters.UpdateFeeTablePasswordGroup = g[25];
            ConfigurationParameters.DeleteEventLogPasswordGroup = g[26];
            ConfigurationParameters.SetIPConfigurationPasswordGroup = g[27];
            ConfigurationParameters.RestoreTLCMDBPasswordGroup = g[28];
        }

        /// <summary>
        /// The scan window receives this window so it can use ValueIsValidIPAddress; an empty
        /// SelectedIP means no address was chosen and the fields stay unchanged.
        /// </summary>
        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            ScanARPWindow scan = new ScanARPWindow(this);
            scan.ShowDialog();
            if (scan.SelectedIP.Length > 0)
            {
                ComPortOrIPAddressText.Text = scan.SelectedIP;
                // A scanned address is an IP address, so the connection type is switched too,
                // which makes Save check the address with ValueIsValidIPAddress.
                ComTypeCombo.SelectedItem = COMTYPE.IP;
            }
        }

        private void PasswordGroupsButton_Click(object sender, RoutedEventArgs e)
        {
            // Show is not modal, so both windows stay usable; its Closing handler hides it, which
            // lets this button bring it back with the earlier choices kept.
            PasswordGroups.Show();
        }

        /// <summary>
        /// Returns false and names the field on the first failure; for example, "-5", "" or
        /// "4294967296" all fail uint.TryParse, and value is then 0.
        /// </summary>
        private bool ReadNumber(TextBox box, string name, out uint value)
        {
            if (!uint.TryParse(box.Text, out value))
            {
                MessageBox.Show("Ugyldigt tal: " + name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A value with a character outside ConfigurationHelper.ConfigDataPattern would make the
        /// saved file fail ValidateXML, so it is refused here.
        /// </summary>
        private bool ValidText(TextBox box, string name)
        {
            // The pattern is repeated with * between anchors, so the whole text must consist of
            // matches of it, and an empty box passes.
            if (!Regex.IsMatch(box.Text, "^" + ConfigurationHelper.ConfigDataPattern + "*$"))
            {
                MessageBox.Show("Ugyldige tegn i " + name);
                return false;
            }
            return true;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            uint baud, width, fontSize, marginTop, marginLeft, top, left, displayTop, displayLeft;
            // The || chain stops at the first bad field, so only one message is shown. Nothing is
            // written to ConfigurationParameters until every check in this method has passed, so a
            // refused save leaves the settings untouched.
            if (!ReadNumber(BAUDRATEorTCPIPPORTText, "Baudrate eller TCP/IP port", out baud) ||
                !ReadNumber(PrintWidthText, "Bredde", out width) ||
                !ReadNumber(FontSizeText, "Skriftstørrelse", out fontSize) ||
                !ReadNumber(PrintMarginTopText, "Margin top", out marginTop) ||
                !ReadNumber(PrintMarginLeftText, "Margin venstre", out marginLeft) ||
                !ReadNumber(ElsaVioPositionTopText, "Ekspedient top", out top) ||
                !ReadNumber(ElsaVioPositionLeftText, "Ekspedient venstre", out left) ||
                !ReadNumber(PointTerminalDisplayWindowPositionTopText, "Terminalvindue top", out displayTop) ||
                !ReadNumber(PointTerminalDisplayWindowPositionLeftText, "Terminalvindue venstre", out displayLeft))
                return;
            if (!ValidText(ComPortOrIPAddressText, "COM port eller IP adresse") || !ValidText(ReceiptPrinterText, "Kvitteringsprinter") ||
                !ValidText(PrintFontText, "Skrifttype") || !ValidText(PWECommandFileText, "Kommandofil") ||
                !ValidText(PWEAnswerFileText, "Svarfil") || !ValidText(PWEAnswerProgramText, "Svarprogram"))
                return;
            // Only an IP connection checks the address format; a COM port value only has to pass
            // ValidText.
            if ((COMTYPE)ComTypeCombo.SelectedItem == COMTYPE.IP && !ValueIsValidIPAddress(ComPortOrIPAddressText.Text))
            {
                MessageBox.Show("Ugyldig IP adresse");
                return;
            }

            // From here on every value is valid, and the settings are replaced in one pass before
            // the file is written.
            ConfigurationParameters.TerminalType = (TERMINALTYPE)TerminalTypeCombo.SelectedItem;
            ConfigurationParameters.ComType = (COMTYPE)ComTypeCombo.SelectedItem;
            ConfigurationParameters.ComPortOrIPAddress = ComPortOrIPAddressText.Text;
            ConfigurationParameters.BAUDRATEorTCPIPPORT = baud;
            ConfigurationParameters.Currency = (FLX_CURR_CODES)CurrencyCombo.SelectedItem;
            ConfigurationParameters.FlexTraceEnabled = FlexTraceEnabledCheck.IsChecked == true;
            ConfigurationParameters.AskMerchantAboutCardNumber = AskMerchantAboutCardNumberCheck.IsChecked == true;
            ConfigurationParameters.AcceptLocalCards = AcceptLocalCardsCheck.IsChecked == true;
            ConfigurationParameters.DeleteTokenAfterTransaction = DeleteTokenAfterTransactionCheck.IsChecked == true;
            ConfigurationParameters.SavingOfReceiptsInFolder = SavingOfReceiptsInFolderCheck.IsChecked == true;

            ConfigurationParameters.ReceiptPrinter = ReceiptPrinterText.Text;
            ConfigurationParameters.PrintType = (PRINT_TYPE)PrintTypeCombo.SelectedItem;
            ConfigurationParameters.PrintWidth = width;
            ConfigurationParameters.PrintFont = PrintFontText.Text;
            ConfigurationParameters.FontStyle = (FONTSTYLE)FontStyleCombo.SelectedItem;
            ConfigurationParameters.FontSize = fontSize;
            ConfigurationParameters.PrintMarginTop = marginTop;
            ConfigurationParameters.PrintMarginLeft = marginLeft;

            ConfigurationParameters.ElsaVioPositionTop = top;
            ConfigurationParameters.ElsaVioPositionLeft = left;
            ConfigurationParameters.PointTerminalDisplayWindowPositionTop = displayTop;
            ConfigurationParameters.PointTerminalDisplayWindowPositionLeft = displayLeft;

            // Passwords are kept only as Crypto.Encrypt values; an empty box keeps the stored one.
            if (RemoveAdminPasswordCheck.IsChecked == true)
                ConfigurationParameters.AdminPassword = "";
            else if (AdminPasswordText.Password.Length > 0)
                ConfigurationParameters.AdminPassword = Crypto.Encrypt(AdminPasswordText.Password);
            // Same rule as for the admin password: a ticked remove box wins over any typed text.
            if (RemoveUserPasswordCheck.IsChecked == true)
                ConfigurationParameters.UserPassword = "";
            else if (UserPasswordText.Password.Length > 0)
                ConfigurationParameters.UserPassword = Crypto.Encrypt(UserPasswordText.Password);

            ComboBox[] combos = GroupCombos();
            uint[] groups = new uint[combos.Length];
            for (int i = 0; i < combos.Length; i++)
                groups[i] = (uint)Math.Max(0, combos[i].SelectedIndex);
            SetGroups(groups);

            ConfigurationParameters.PWECommandFile = PWECommandFileText.Text;
            ConfigurationParameters.PWEAnswerFile = PWEAnswerFileText.Text;
            ConfigurationParameters.PWEAnswerProgram = PWEAnswerProgramText.Text;
            ConfigurationParameters.LoadAtStart = LoadAtStartCheck.IsChecked == true;
            ConfigurationParameters.MinimizeAtSuccessfulLoad = MinimizeAtSuccessfulLoadCheck.IsChecked == true;
            ConfigurationParameters.CloseTerminalAtLogoff = CloseTerminalAtLogoffCheck.IsChecked == true;
            ConfigurationParameters.WriteApprovedTransactionReceiptInSeperateFolder = WriteApprovedTransactionReceiptInSeperateFolderCheck.IsChecked == true;

            // The file is written before ConfigurationSaved is raised, so handlers see the saved
            // values on disk.
            ConfigurationHelper.SaveConfiguration();
            // The event is null when nothing has subscribed, so it is raised only when a handler
            // is attached.
            if (ConfigurationSaved != null)
                ConfigurationSaved(this, EventArgs.Empty);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// IsVisible is false by the time this runs, so the Closing handler added in the
        /// constructor lets this close go through instead of hiding the window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The hidden password-group window would otherwise stay open after this one.
            PasswordGroups.Close();
        }
    }
}
