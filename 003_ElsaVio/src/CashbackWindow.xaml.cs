/*
 * Lets the user add a cashback amount to an already set transaction amount, by typing either the
 * cashback or the total sum. All amounts are whole numbers of minor units shown with a comma
 * before the last two digits, so 1234 appears as "12,34". The cashback lives in the shared
 * Command.CashbackAmount, and the total is kept in this window. Every edit path recomputes one
 * value from the other and then calls SetCBAndTotalAmount, which caps the total and rewrites both
 * text boxes. OK sends the transaction through the owning main window, while Cancel resets the
 * cashback to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for CashbackWindow.xaml
    /// </summary>
    public partial class CashbackWindow : Window
    {
        /// <summary>
        /// True while the on-screen keyboard dialog is open; OK then shows a message and does
        /// nothing.
        /// </summary>
        private bool LockOkButton = false;
        private UInt32 TotalAmount = UInt32.MaxValue;

        /// <summary>
        /// Resets the cashback to zero first, so the total starts equal to the transaction amount.
        /// </summary>
        public CashbackWindow()
        {
            InitializeComponent();

            Top = ConfigurationParameters.ElsaVioPositionTop;
            Left = ConfigurationParameters.ElsaVioPositionLeft;

            Command.CashbackAmount = 0;

            TotalAmount = Command.TransactionAmount + Command.CashbackAmount;

            AmountLabel.Content = "Transaktionsbeløb (" + ConfigurationParameters.Currency + "):";
            AmountText.Text = GetAmountText(Command.TransactionAmount.ToString());
            CBLabel.Content = "Cashback beløb (" + ConfigurationParameters.Currency + "):";
            TotalLabel.Content = "Sum (" + ConfigurationParameters.Currency + "):";

            SetCBAndTotalAmount();

            // Puts the caret after the zero cashback that SetCBAndTotalAmount has just written.
            CashbackText.CaretIndex = CashbackText.Text.Length;
        }

        /// <summary>
        /// For JPY and ISK the comma and leading zeros are dropped, so "12,34" becomes "1234" and
        /// "0,05" becomes "5"; an empty result becomes "0". Other currencies pass through
        /// unchanged.
        /// </summary>
        private string SetAmountText(string text)
        {
            if (ConfigurationParameters.Currency == FLX_CURR_CODES.JPY || ConfigurationParameters.Currency == FLX_CURR_CODES.ISK)
            {
                text = text.Replace(",", "");
                while (text.StartsWith("0") && text.Length > 0)
                {
                    text = text.Substring(1);
                }

                if (text.Length == 0)
                {
                    text = "0";
                }
            }
            return text;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Command.CashbackAmount = 0;

            this.Close();
        }

        /// <summary>
        /// Owner must be a MainWindow before OK is used, or the cast below throws.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (LockOkButton)
            {
                MessageBox.Show("Luk hjælpevinduer før du kan fortsætte");
                return;
            }

            // The displayed comma is removed and leading zeros are stripped while keeping the last
            // digit, so "01,50" becomes "150" and "0,00" becomes "0".
            string s = CashbackText.Text.Replace(",", "");
            while (s.StartsWith("0") && s.Length > 1)
            {
                s = s.Substring(1);
            }

            if(Regex.IsMatch(s, @"^\d+$"))
            {
                Command.CashbackAmount = Convert.ToUInt32(s);
            }
            else
            {
                MessageBox.Show("Angiv beløb i tal");
                Command.CashbackAmount = 0;
                SetCBAndTotalAmount();
                return;
            }

            // The window is hidden rather than closed while the transaction runs and is closed
            // once DoTransaction returns.
            this.Hide();

            // Through the main window, so the DEMO limit counts this transaction too.
            ((MainWindow)Owner).DoTransaction();

            this.Close();
        }


        /// <summary>
        /// Called by the box itself, by the keyboard dialog through ChangeTextCB and once after the
        /// dialog closes. The arguments are not read, so null is accepted. Typing "123" shows
        /// "1,23"; appending 4 at the end gives "1,234", which parses as 1234 and is shown as
        /// "12,34".
        /// </summary>
        private void CashbackText_KeyUp(object sender, EventArgs e)
        {
            string s = CashbackText.Text.Replace(",", "");

            try
            {
                Command.CashbackAmount = Convert.ToUInt32(s);
                // The field is reformatted after every key, so the caret is moved back to the end.
                // The sum is taken in 64 bits, so a cashback near the 32-bit limit reaches the cap
                // in SetCBAndTotalAmount instead of wrapping to a small total.
                TotalAmount = (uint)Math.Min((ulong)Command.CashbackAmount + Command.TransactionAmount, UInt32.MaxValue);
                SetCBAndTotalAmount();
                CashbackText.CaretIndex = CashbackText.Text.Length;
                OKButton.IsEnabled = true;
            }
            catch (Exception)
            {
                // Empty or non-numeric text disables OK and zeroes the cashback; the total is left
                // as it was.
                OKButton.IsEnabled = false;

                Command.CashbackAmount = 0;
                SetCBAndTotalAmount();
            }
        }

        /// <summary>
        /// Leading zeros are stripped first, then the last two digits become the decimals: "" gives
        /// "0,00", "5" gives "0,05", "42" gives "0,42" and "12345" gives "123,45".
        /// </summary>
        private string GetAmountText(string Amount)
        {
            string t = "";
            while (Amount.StartsWith("0") && Amount.Length > 0)
            {
                Amount = Amount.Substring(1);
            }

            if (Amount.Length == 0)
            {
                t = "0,00";
            }
            else if (Amount.Length == 1)
            {
                t = "0,0" + Amount;
            }
            else if (Amount.Length == 2)
            {
                t = "0," + Amount;
            }
            else if (Amount.Length >= 3)
            {
                t = Amount.Substring(0, Amount.Length - 2) + "," + Amount.Substring(Amount.Length - 2, 2);
            }

            t = SetAmountText(t);

            return t;
        }

        internal uint GetCashback()
        {
            return Command.CashbackAmount;
        }

        /// <summary>
        /// With a transaction of 10000, typing a total of 12000 sets the cashback to 2000; a total
        /// below 10000 sets the cashback to 0 and disables OK, but the lower total stays on screen.
        /// </summary>
        private void TotalText_KeyUp(object sender, KeyEventArgs e)
        {
            string s = TotalText.Text.Replace(",", "");

            try
            {
                TotalAmount = Convert.ToUInt32(s);
                if (TotalAmount < Command.TransactionAmount)
                {
                    Command.CashbackAmount = 0;
                    OKButton.IsEnabled = false;
                }
                else
                {
                    Command.CashbackAmount = TotalAmount - Command.TransactionAmount;
                    OKButton.IsEnabled = true;
                }
                SetCBAndTotalAmount();

                TotalText.CaretIndex = TotalText.Text.Length;
            }
            catch (Exception)
            {
                OKButton.IsEnabled = false;
                TotalAmount = 0;
                Command.CashbackAmount = 0;
                SetCBAndTotalAmount();
            }
        }

        /// <summary>
        /// Caps the total at 1000000000 and derives the cashback from that cap, so a transaction of
        /// 5000 and a typed cashback of 999999999 give a total of 1000000000 and a cashback of
        /// 999995000.
        /// </summary>
        private void SetCBAndTotalAmount()
        {
            if (TotalAmount > 1000000000)
            {
                TotalAmount = 1000000000;
                Command.CashbackAmount = TotalAmount - Command.TransactionAmount;
            }

            CashbackText.Text = GetAmountText(Command.CashbackAmount.ToString());
            TotalText.Text = GetAmountText(TotalAmount.ToString());
        }

        private void CashbackWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms from anywhere in the window, including while a text box has focus,
            // but only while OK is enabled.
            if (e.Key == Key.Return)
            {
                if (OKButton.IsEnabled)
                    OKButton_Click(this, new RoutedEventArgs());
                return;
            }

            // While either box has keyboard focus, its own KeyUp handler parses the text, so the
            // digit handling below would count the same key twice.
            if (CashbackText.IsKeyboardFocused == true || TotalText.IsKeyboardFocused == true)
            {
                return;
            }

            // Digit keys shift the cashback one decimal place and append the digit, so 12 ("0,12")
            // followed by 5 becomes 125 ("1,25"); Back drops the last digit and Delete or Clear
            // sets it to zero.
            if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {
                Command.CashbackAmount *= 10;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D1 || e.Key == Key.NumPad1)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 1;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D2 || e.Key == Key.NumPad2)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 2;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D3 || e.Key == Key.NumPad3)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 3;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D4 || e.Key == Key.NumPad4)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 4;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D5 || e.Key == Key.NumPad5)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 5;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D6 || e.Key == Key.NumPad6)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 6;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D7 || e.Key == Key.NumPad7)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 7;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D8 || e.Key == Key.NumPad8)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 8;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.D9 || e.Key == Key.NumPad9)
            {
                Command.CashbackAmount = Command.CashbackAmount * 10 + 9;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.Back)
            {
                Command.CashbackAmount = Command.CashbackAmount / 10;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
            else if (e.Key == Key.Delete || e.Key == Key.Clear)
            {
                Command.CashbackAmount = 0;
                TotalAmount = Command.TransactionAmount + Command.CashbackAmount;
                SetCBAndTotalAmount();
            }
        }

        /// <summary>
        /// Clears the box so the user types a fresh amount; OK stays disabled until a KeyUp parses
        /// a valid value.
        /// </summary>
        private void TotalText_GotFocus(object sender, RoutedEventArgs e)
        {
            TotalText.Text = "";
            OKButton.IsEnabled = false;
        }

        private void CashbackText_GotFocus(object sender, RoutedEventArgs e)
        {
            CashbackText.Text = "";
            OKButton.IsEnabled = false;
        }

        /// <summary>
        /// The TextChanged handler is attached only while the modal keyboard dialog is open, so
        /// every change it makes to the box recomputes the amounts. The dialog opens 350 pixels to
        /// the right of this window. After it closes, one more parse runs on the final text, and
        /// then OK is unlocked and the handler is removed.
        /// </summary>
        private void EnterCashBack_Click(object sender, RoutedEventArgs e)
        {
            LockOkButton = true;

            CashbackText.TextChanged += ChangeTextCB;

            KeyboardWindow KeyboardWindow = new KeyboardWindow(ref CashbackText, Convert.ToInt32(this.Top), Convert.ToInt32(this.Left) + 350);
            KeyboardWindow.ShowDialog();

            CashbackText_KeyUp(this, null);

            LockOkButton = false;

            CashbackText.TextChanged -= ChangeTextCB;
        }

        private void ChangeTextCB(object sender, TextChangedEventArgs e)
        {
            CashbackText_KeyUp(null, null);
        }

        /// <summary>
        /// Same sequence as EnterCashBack_Click, applied to the total box and its parser.
        /// </summary>
        private void EnterSum_Click(object sender, RoutedEventArgs e)
        {
            LockOkButton = true;

            TotalText.TextChanged += ChangeTextTA;

            KeyboardWindow KeyboardWindow = new KeyboardWindow(ref TotalText, Convert.ToInt32(this.Top), Convert.ToInt32(this.Left) + 350);
            KeyboardWindow.ShowDialog();

            TotalText_KeyUp(this, null);

            LockOkButton = false;

            TotalText.TextChanged -= ChangeTextTA;
        }

        private void ChangeTextTA(object sender, TextChangedEventArgs e)
        {
            TotalText_KeyUp(null, null);
        }
    }
}
