/*
 * Lists saved receipt files and looks up transaction results on the payment terminal. The
 * constructor fills ReceiptList with the files of the Kvitteringer folder under the current
 * directory, newest first, and adds a ListBox line for each one in the same order; the selection
 * handler relies on those indexes matching. A receipt whose name contains "ID-" carries a STAN,
 * which is padded to six digits and queried through Command when the terminal is open and not in
 * use. Other receipts can only be printed. CurrentSTANOrFilePath holds either a STAN or a full
 * file path, and printing tells the two apart by length.
 */
using System.Windows;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Text;

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for PreviousTransactionsWindow.xaml
    /// </summary>
    public partial class PreviousTransactionsWindow : Window
    {
        private List<string> ReceiptList = new List<string>();
        /// <summary>
        /// Holds a STAN padded to six digits from a selection or the STAN field, "0" for an empty
        /// STAN field, or a full receipt path. PrintReceiptButton_Click treats a length of six as a
        /// STAN.
        /// </summary>
        private string CurrentSTANOrFilePath;

        public PreviousTransactionsWindow(Double topPosition, Double leftPosition)
		{
            InitializeComponent();
			// Opens 100 units down and to the right of the position the caller passes.
			Top = topPosition + 100;
            Left = leftPosition + 100;
            PrintReceiptButton.Visibility = Visibility.Hidden;

			try
            {
            	DirectoryInfo KvitteringsMappe = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Kvitteringer");
            	FileInfo[] KvitteringsFiler = KvitteringsMappe.GetFiles();

            	// Sorted oldest first by creation time; the loop below walks the array backwards
            	// so that ReceiptList is newest first.
            	Array.Sort(KvitteringsFiler, delegate(FileInfo f1, FileInfo f2) { return f1.CreationTime.CompareTo(f2.CreationTime); });

            	for (int i = KvitteringsFiler.Length - 1; i >= 0; i--)
            	{
                	this.ReceiptList.Add(KvitteringsFiler[i].FullName);
            	}
            
            	for (int i = 0; i < this.ReceiptList.Count; i++)
            	{
                	string temp_transaction = this.ReceiptList[i].Substring(KvitteringsFiler[i].FullName.LastIndexOf("\\") + 1);
	                // Example: "ID-123.txt" gives STAN "123", the text from after "ID-" up to the
	                // first dot.
	                if (temp_transaction.StartsWith("ID-"))
    	            {
        	            string Transaction = temp_transaction.Substring(3, temp_transaction.IndexOf(".") - 3);
            	        DateTime CreationTime = File.GetCreationTime(this.ReceiptList[i]);
                	    this.ReceiptListBox.Items.Add(("STAN: " + Transaction + " - " + CreationTime.ToString()));
                	}
	                else
    	            {
        	            // Other names drop their first four characters, so "abcd17.txt" is listed
        	            // as "Admin nr. 17". A name without a dot makes Substring throw, and the
        	            // catch below then ends the listing at that file.
        	            string Kvittering = temp_transaction.Substring(4, temp_transaction.IndexOf(".") - 4);
            	        DateTime CreationTime = File.GetCreationTime(this.ReceiptList[i]);
                	    this.ReceiptListBox.Items.Add(("Admin nr. " + Kvittering + " - " + CreationTime.ToString()));
                	}
            	}            
        	}
	        catch (Exception e)
    	    {
        	    // Also reached when the folder does not exist, because GetFiles then throws.
        	    Logger.DoLog("Could not find any receipts", e);
            	MessageBox.Show("Kunne ikke finde nogen kvitteringer");
        	}
			// The window shows itself, so callers only need to construct it.
			Show();
		}
		

        private void ReceiptListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ReceiptList[this.ReceiptListBox.SelectedIndex].Contains("ID-"))
            {
                // Adding 4 skips the backslash and the three characters of "ID-". For example,
                // "...\ID-123.txt" gives "123", which is then padded to "000123".
                int tempint = this.ReceiptList[this.ReceiptListBox.SelectedIndex].LastIndexOf("\\") + 4;
                this.CurrentSTANOrFilePath = this.ReceiptList[this.ReceiptListBox.SelectedIndex].Substring(tempint, this.ReceiptList[this.ReceiptListBox.SelectedIndex].IndexOf(".txt") - tempint);
                this.CurrentSTANOrFilePath = this.CurrentSTANOrFilePath.PadLeft(6, '0');
                Logger.DoLog("Selected STAN: " + this.CurrentSTANOrFilePath);
                GetResult();
            }
            else
            {  // filepath to selected receipt
                // For a receipt without a STAN, the path itself is kept, old results are cleared
                // and printing is offered straight away without asking the terminal.
                this.CurrentSTANOrFilePath = this.ReceiptList[this.ReceiptListBox.SelectedIndex];
                this.ResultSTAN.Content = "";
                this.ResultTransaction.Content = "";
                this.ResultAmount.Content = "";
                this.ResultCurrency.Content = "";
                PrintReceiptButton.Visibility = Visibility.Visible;            
            }
        }

        private void GetResult()
        {
            int iSTAN = 0;
            try
            {
                // Fails for text that is not a whole number, such as letters typed in the STAN
                // field. The method then stops without touching the labels or the print button.
                iSTAN = Convert.ToInt32(this.CurrentSTANOrFilePath);
            }
            catch (Exception ex)
            {
                Logger.DoLog("GetResult (PTW)", ex);
                MessageBox.Show("Fejl i indtastning");
                return;
            }

            // The terminal is asked only when it is open and idle. Otherwise the labels are
            // cleared and the user is told that saved receipts can still be printed.
            if (Command.TerminalState == TERMINALSTATE.OPEN && Command.TerminalInUse == TERMINAL_IN_USE_STATE.NOT_IN_USE)
            {
                Tuple<string, string, string, string, string> transactionResult = Command.GetTransactionResult(iSTAN);
                Logger.DoLog("ReceiptListBox: " + transactionResult);
                // An amount of "0" together with a currency of "0" is shown as unknown. Any other
                // result is shown as approved, with Item5 in the STAN label and Item2 used as the
                // currency code.
                if (transactionResult.Item1 == "0" && transactionResult.Item2 == "0")
                {
                    this.ResultSTAN.Content = "";
                    this.ResultTransaction.Content = "Ikke kendt";
                    this.ResultAmount.Content = "";
                    this.ResultCurrency.Content = "";
                }
                else
                {
                    this.ResultSTAN.Content = transactionResult.Item5;
                    this.ResultTransaction.Content = "Godkendt";
                    // The numeric code is cast to FLX_CURR_CODES, so the label shows the enum name
                    // where one is defined and the number itself otherwise.
                    this.ResultCurrency.Content = (FLX_CURR_CODES)Convert.ToInt32(transactionResult.Item2);
                    // JPY and ISK get no decimal separator inserted; every other currency is
                    // shown with two decimals.
                    if (Convert.ToInt32(transactionResult.Item2) != (int)FLX_CURR_CODES.JPY && Convert.ToInt32(transactionResult.Item2) != (int)FLX_CURR_CODES.ISK)
                    {
                        this.ResultAmount.Content = SetAmount(transactionResult.Item1);
                    }
                    else
                    {
                        this.ResultAmount.Content = transactionResult.Item1;
                    }
                    
                }
            }
            else
            {
                this.ResultSTAN.Content = "";
                this.ResultTransaction.Content = "";
                this.ResultAmount.Content = "";
                this.ResultCurrency.Content = "";
                MessageBox.Show("Du skal indlæse terminalen før du kan hente transaktionsresultatet fra terminalen.\n\nDu kan dog stadig udskrive de kvitteringer der er gemt på kassen.");
            }

            // Runs whether or not the terminal was asked, so a saved receipt for the STAN can
            // still be printed. An empty STAN field gives "0", so the file looked for is ID-0.txt.
            if (File.Exists(Directory.GetCurrentDirectory() + "\\Kvitteringer\\" + "ID-" + this.CurrentSTANOrFilePath + ".txt"))
            {
                PrintReceiptButton.Visibility = Visibility.Visible;
            }
            else
            {
                PrintReceiptButton.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Turns an amount in minor units into a string with a decimal comma: leading zeros are
        /// stripped, then a comma is placed before the last two digits. Examples: "000123" gives
        /// "1,23", "5" gives "0,05", and "" or "000" gives "0,00".
        /// </summary>
        private string SetAmount(string Amount)
        {
            while (Amount.StartsWith("0") && Amount.Length > 0)
            {
                Amount = Amount.Substring(1);
            }
            if (Amount.Length == 0)
            {
                return "0,00";
            }
            if (Amount.Length == 1)
            {
                return "0,0" + Amount;
            }
            if (Amount.Length == 2)
            {
                return "0," + Amount;
            }
            if (Amount.Length >= 3)
            {
                return Amount.Substring(0, Amount.Length - 2) + "," + Amount.Substring(Amount.Length - 2);
            }
            return "0,00";
        }

        private void LukButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GetResultButton_Click(object sender, RoutedEventArgs e)
        {
            
            if (Command.TerminalState == TERMINALSTATE.OPEN && Command.TerminalInUse == TERMINAL_IN_USE_STATE.NOT_IN_USE)
            {
                // An empty field is sent as STAN 0. Other text is padded to six digits, and text
                // that is already longer stays as typed.
                if (this.STANText.Text.Length == 0)
                    this.CurrentSTANOrFilePath = "0";
                else
                    this.CurrentSTANOrFilePath = this.STANText.Text.PadLeft(6,'0');

                GetResult();
                return;
            }
            MessageBox.Show("Terminal ikke tilgængelig. Indlæs terminal.");
        }

        private void PrintReceiptButton_Click(object sender, RoutedEventArgs e)
		{
            string TransactionFilePath = "";
            // Six characters means a STAN from a selection or the STAN field, which names the file
            // ID-<STAN>.txt. Any other value is used as the path itself, which is what a selection
            // of a receipt without a STAN stores.
            if (this.CurrentSTANOrFilePath.Length == 6)
            {
                TransactionFilePath = Directory.GetCurrentDirectory() + "\\Kvitteringer\\" + "ID-" + this.CurrentSTANOrFilePath + ".txt";
            }
            else
            {
                TransactionFilePath = this.CurrentSTANOrFilePath;
            }


            if (this.CurrentSTANOrFilePath != null && File.Exists(TransactionFilePath))
            {
                // The receipt is read as ISO-8859-15 text, passed to Command as the receipt
                // content and then printed with ForcePrint.
                Command.SetInterfaceReceipt(File.ReadAllText(TransactionFilePath,Encoding.GetEncoding("ISO-8859-15")));
                Command.ForcePrint();
            }
		}

        private void EnterSTAN_Click(object sender, RoutedEventArgs e)
        {
            // The STAN field is passed to the keyboard window by reference, and
            // GetResultButton_Click later reads whatever text that field holds. The dialog opens
            // 310 units to the right of this window.
            KeyboardWindow K = new KeyboardWindow(ref STANText, Convert.ToInt32(this.Top), Convert.ToInt32(this.Left + 310));
            K.ShowDialog();
        }
	}
}
