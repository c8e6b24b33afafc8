/*
 * Builds and shows a read-only text block of diagnostic information about the program, its folder,
 * its runtime and the connected payment terminal. The constructor places the window at the
 * configured position, fills the text once and shows the window without blocking the caller. The
 * reload button rebuilds the whole text by running the same method again. The terminal fields come
 * from static TerminalData values read at call time, so a reload shows values that were filled in
 * after the window opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using System.Text.RegularExpressions;

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {

        /// <summary>
        /// Top and Left come from the shared configuration, so this window opens where the other
        /// windows of the program are placed.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();

            Top = ConfigurationParameters.ElsaVioPositionTop;
            Left = ConfigurationParameters.ElsaVioPositionLeft;

            LoadContent();

            this.Show();
        }

        /// <summary>
        /// Rebuilds the text in place, for example after the terminal has been opened and
        /// TerminalData has been filled.
        /// </summary>
        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            LoadContent();
        }

        /// <summary>
        /// Starts from an empty text on every call, so a reload replaces the text rather than
        /// appending to it.
        /// </summary>
        private void LoadContent()
        {
            // The first line tells the user to open the terminal and press the reload button if
            // information is missing, which ties it to Reload_Click.
            string info = "Åbn terminal og tryk på \"Genindlæs\" hvis der mangler info." + Environment.NewLine + Environment.NewLine;

            // The relative path is resolved against the current directory, which is the same
            // folder printed a few lines below.
            string p = "ElsaVioBuildTimeStamp.txt";
            if (File.Exists(p))
            {
                // Line breaks are removed so that a trailing line break in the file does not stop
                // the anchored pattern from matching.
                string s = File.ReadAllText(p).Replace("\r", "").Replace("\n", "");
                // The build time is shown only when the file holds four digits, dash, two digits,
                // dash, two digits, a double dash and then hours, minutes and seconds joined by
                // colons; any other content, or a missing file, leaves the line out silently.
                if (Regex.IsMatch(s, @"^\d{4}\-\d{2}\-\d{2}\-\-\d{2}\:\d{2}\:\d{2}$"))
                {
                    info += "VelvaTia Expedient build time: " + s + Environment.NewLine + Environment.NewLine;
                }
            }

            info += "Mappe: " + Environment.CurrentDirectory + Environment.NewLine + Environment.NewLine;

            // Joins the operating system version with the version of the running .NET runtime.
            info += "Windows version: " + Environment.OSVersion.ToString() + " - " + Environment.Version.ToString() + Environment.NewLine + Environment.NewLine;

            info += "VelvaTia Expedient version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + Environment.NewLine;

            // These two versions are queried from Command on each load, so they can change between
            // reloads.
            info += "UserControl (PointTerminal.dll) version: " + Command.GetPointTerminalVersion() + Environment.NewLine + Environment.NewLine;

            info += "FlexDriver version: " + Command.GetFlexDriverVersion() + Environment.NewLine + Environment.NewLine;

            info += "Terminal info:" + Environment.NewLine;
            
            info += "MERCHANTPHONE: " + TerminalData.MERCHANTPHONE + Environment.NewLine;
            info += "TERMINALID: " + TerminalData.TERMINALID + Environment.NewLine;
            info += "RECEIPTTYPE: " + TerminalData.RECEIPTTYPE + Environment.NewLine;
            info += "GRATUITYMODEL: " + TerminalData.GRATUITYMODEL + Environment.NewLine;
            info += "DCC: " + TerminalData.DCC + Environment.NewLine;
            info += "TOKEN: " + TerminalData.TOKEN + Environment.NewLine;
            info += "PREPAID: " + TerminalData.PREPAID + Environment.NewLine;
            info += "KEYENTRY: " + TerminalData.KEYENTRY + Environment.NewLine;
            info += "OFFLINE: " + TerminalData.OFFLINE + Environment.NewLine;
            info += "IP_ROUTING: " + TerminalData.IP_ROUTING + Environment.NewLine;
            info += "MERCHANTNUMBER: " + TerminalData.MERCHANTNUMBER + Environment.NewLine;
            
            info += "MERCHANTNAME: " + TerminalData.MERCHANTNAME + Environment.NewLine;
            info += "MERCHANTCITY: " + TerminalData.MERCHANTCITY + Environment.NewLine;
            info += "MERCHANTADDRESS: " + TerminalData.MERCHANTADDRESS + Environment.NewLine;
            info += "MERCHANTZIP: " + TerminalData.MERCHANTZIP + Environment.NewLine;
            info += "MERCHANTBRN: " + TerminalData.MERCHANTBRN + Environment.NewLine;
            info += "FLXTRACELEVEL: " + TerminalData.FLXTRACELEVEL + Environment.NewLine;
            info += "LANGUAGE: " + TerminalData.LANGUAGE + Environment.NewLine;
            info += "VAT: " + TerminalData.VAT + Environment.NewLine;
            info += "USERINPUT: " + TerminalData.USERINPUT + Environment.NewLine;
            info += "COUNTRYCODE: " + TerminalData.COUNTRYCODE + Environment.NewLine;
            info += "DEFAULTCURRENCY: " + TerminalData.DEFAULTCURRENCY + Environment.NewLine;
            info += "CONTACTLESSFLAGS: " + TerminalData.CONTACTLESSFLAGS + Environment.NewLine;

            info += "TERMINAL_TYPE: " + TerminalData.TERMINAL_TYPE + Environment.NewLine;
            info += "DCCMARKUP: " + TerminalData.DCCMARKUP + Environment.NewLine;
            info += "TCS: " + TerminalData.TCS + Environment.NewLine;
            info += "SOFTWARE_VERSION: " + TerminalData.SOFTWARE_VERSION + Environment.NewLine;
            info += "BUILD_DATE: " + TerminalData.BUILD_DATE + Environment.NewLine;
            info += "CDP: " + TerminalData.CDP + Environment.NewLine;
            info += "PSAM_CDP: " + TerminalData.PSAM_CDP + Environment.NewLine;
            info += "HARWARENAME: " + TerminalData.HARWARENAME + Environment.NewLine;

            info += "EIE: " + TerminalData.EIE + Environment.NewLine;
            info += "PSAM_EIE: " + TerminalData.PSAM_EIE + Environment.NewLine;
            info += "ISSUER_ENVELOPE_NON_EMV_SIZE: " + TerminalData.ISSUER_ENVELOPE_NON_EMV_SIZE + Environment.NewLine;
            info += "ISSUER_ENVELOPE_EMV_SIZE: " + TerminalData.ISSUER_ENVELOPE_EMV_SIZE + Environment.NewLine;
            info += "TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE: " + TerminalData.TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE + Environment.NewLine;
            info += "TOTAL_ISSUER_ENVELOPE_EMV_SIZE: " + TerminalData.TOTAL_ISSUER_ENVELOPE_EMV_SIZE + Environment.NewLine;
            info += "ERECEIPTSCHEMES: " + TerminalData.ERECEIPTSCHEMES + Environment.NewLine;
            // The last field has no trailing line break, so the text ends without a blank line.
            info += "PSAMVERSION: " + TerminalData.PSAMVERSION;

            AboutContent.Text = info;
        }
    }
}
