using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for TokenWindow.xaml
    /// </summary>
    public partial class TokenWindow : Window
    {
        /// <summary>
        /// Full path of the chosen .tok file. It is null after Cancel, after OK with no selection,
        /// or when the window is closed another way.
        /// </summary>
        private string SelectedToken;

        /// <summary>
        /// Same order as TokenListBox.Items, because both are filled in one loop by the same index.
        /// OKButton_Click depends on this to map a list position back to a file.
        /// </summary>
        private string[] Files;

        /// <summary>
        /// Lists the .tok files under the Tokens folder of the current working directory, not the
        /// exe folder, limited to the current terminal id.
        /// </summary>
        public TokenWindow()
        {
            InitializeComponent();

            // Set the position of the token window
            this.Top = ConfigurationParameters.ElsaVioPositionTop;
            this.Left = ConfigurationParameters.ElsaVioPositionLeft;

            // Clear the token list box
            TokenListBox.Items.Clear();

            // Every token file must give at least 12 comma-separated fields (index 0 to 11). A
            // shorter one raises an index error and ends the whole listing in the catch below.
            try
            {
                // Get a list of token files
                Files = Directory.GetFiles(Directory.GetCurrentDirectory() + @"\Tokens").Where(s => s.Contains(TerminalData.TERMINALID) && s.EndsWith(".tok")).ToArray();

                // Add all token file names to the list box
                for (int i = 0; i < Files.Length; i++)
                {
                    // get the contents of the token file
                    string TokenInfo = Command.GetTokenInfo(Files[i]);

                    // Log information
                    Logger.DoLog("TokenInfo: " + Files[i] + " " + TokenInfo);

                    // Parse the file contents
                    string[] Info = TokenInfo.Split(new char[] { ',' });

                    // Transaction type
                    string TransType = Info[0];

                    // Check if the terminal has changed ResponseCode to 12 (approved)
                    string PacketAborted = Info[11] == "12" ? "Ja" : "Nej";

                    // POS fee in percent
                    string Fee = Info[10];

                    // POS business name
                    string POS = Info[9];

                    // Transaction currency
                    string Currency = Info[4];

                    // Get the transaction amount
                    string Amount = Info[3];

                    // Check if the currency is not JPY
                    if (Currency != "JPY")
                    {
                        // The amount is stored in minor units without a separator. It gets a comma
                        // before the last two digits: "" gives "0,00", "5" gives "0,05", "42"
                        // gives "0,42", "12345" gives "123,45". JPY amounts are shown as stored.
                        if (Amount.Length == 0)
                            Amount = "0,00";
                        else if (Amount.Length == 1)
                            Amount = "0,0" + Amount;
                        else if (Amount.Length == 2)
                            Amount = "0," + Amount;
                        else if (Amount.Length > 2)
                            Amount = Amount.Substring(0, Amount.Length - 2) + ',' + Amount.Substring(Amount.Length - 2);
                    }

                    // Get the token file creation time
                    DateTime TokTime = File.GetCreationTime(Files[i]);

                    // Create a string with transaction details
                    string Trans = Files[i].Substring(Files[i].LastIndexOf("\\") + 1) + " - " + TokTime + " - " + Amount + " " + Currency + " - " + TransType + " - Signatur: " + PacketAborted + " - Gebyr: " + Fee + " % - Forretning: " + POS;

                    // Insert the transaction details into the TokenListBox
                    TokenListBox.Items.Add(Trans);
                }
            }
            catch (Exception e)
            {
                Logger.DoLog("Token window error", e);

                // Callers get a bare Exception with no message or inner exception. The cause is
                // only in the log written just above.
                throw new Exception();
            }
        }

        /// <summary>
        /// Read this after the window has closed to get the chosen file path, or null.
        /// </summary>
        internal string GetSelectedToken()
        {
            return SelectedToken;
        }

        private void CancelTransactionButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedToken = null;

            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is picked. The array index then throws, and the
                // catch keeps the window open.
                SelectedToken = Files[TokenListBox.SelectedIndex];
            }
            catch (Exception ex)
            {
                SelectedToken = null;

                MessageBox.Show("Vælg en token");

                Logger.DoLog("No token selected", ex);

                return;
            }

            Close();
        }
    }
}
