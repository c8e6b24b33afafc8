/*
 * Collects a gratuity as a digit string shown with a comma before the last two digits, and turns
 * it into a whole number when OK is pressed. Digits arrive by typing in the box (KeyUp), by key
 * presses while the box lacks focus (KeyDown), or from the modal KeyboardWindow (TextChanged while
 * it is open). Each path ends in AmountChanged, which reformats the text, and then SetAmountText
 * drops the comma and leading zeros for JPY and ISK. The caller reads the result through
 * GetGratuity after the window closes.
 */
namespace ElsaVio 
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class GratuityWindow : Window 
    {
        /// <summary>
        /// True only while EnterGratuity_Click's keyboard dialog is open, and OKButton_Click
        /// refuses to finish while it is set.
        /// </summary>
        private bool LockOkButton;
        /// <summary>
        /// Amount with the comma removed, so "12,34" is stored as 1234. It stays 0 until OK
        /// succeeds and becomes uint.MaxValue on Cancel.
        /// </summary>
        private uint Gratuity;

        public GratuityWindow() 
        {
            this.InitializeComponent();
            this.Top = ConfigurationParameters.ElsaVioPositionTop;
            this.Left = ConfigurationParameters.ElsaVioPositionLeft;
            this.Gratuity = 0;
            this.GratuityText.Text = "0,00";
            this.GratuityLabel.Content = "Drikkepenge (" + ConfigurationParameters.Currency + "):";
            this.OKButton.Focus();
            this.SetAmountText();
        }

        private void SetAmountText() 
        {
            if (ConfigurationParameters.Currency == FLX_CURR_CODES.JPY || ConfigurationParameters.Currency == FLX_CURR_CODES.ISK) 
            {
                this.GratuityText.Text = this.GratuityText.Text.Replace(",", "");
                // Strips every leading zero, so "0,05" becomes "005" and then "5", while "0,00"
                // becomes empty and the next check resets it to "0".
                while (this.GratuityText.Text.StartsWith("0") && this.GratuityText.Text.Length > 0) 
                {
                    this.GratuityText.Text = this.GratuityText.Text.Substring(1);
                }
                if (this.GratuityText.Text.Length == 0) 
                {
                    this.GratuityText.Text = "0";
                }
            }
        }

        private void GratuityText_KeyUp(object sender, EventArgs e) 
        {
            this.AmountChanged();
        }

        /// <summary>
        /// Rebuilds the display from the digits alone, so adding or removing a digit shifts the
        /// amount. For example, "0,05" plus "7" gives "0057", which is trimmed to "57" and shown as
        /// "0,57".
        /// </summary>
        private void AmountChanged() 
        {
            string text = this.GratuityText.Text.Replace(",", "");
            // Keeps at least one character, so a lone "0" survives and is shown as "0,00".
            while (text.StartsWith("0") && text.Length > 1) 
            {
                text = text.Substring(1);
            }
            if (text.Length == 0) 
            {
                this.GratuityText.Text = "0,00";
                // Moves the caret to the end so the next typed digit lands after the reformatted
                // text.
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            } 
            else if (text.Length == 1) 
            {
                this.GratuityText.Text = "0,0" + text;
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            } 
            else if (text.Length == 2) 
            {
                this.GratuityText.Text = "0," + text;
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            } 
            else if (text.Length >= 3) 
            {
                // Three or more digits put the comma before the last two, so "1234" becomes
                // "12,34".
                this.GratuityText.Text = text.Substring(0, text.Length - 2) + "," + text.Substring(text.Length - 2);
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            }
            // Runs after the two-decimal formatting, so for JPY and ISK the comma is removed
            // again.
            this.SetAmountText();
        }

        internal uint GetGratuity() 
        {
            return this.Gratuity;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) 
        {
            // Cancel leaves uint.MaxValue rather than 0, so GetGratuity returns something
            // different from an OK on the untouched "0,00".
            this.Gratuity = uint.MaxValue;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) 
        {
            if (this.LockOkButton) 
            {
                MessageBox.Show("Luk hjælpevinduer før du kan fortsætte");
                return;
            }
            string text = this.GratuityText.Text.Replace(",", "");
            while (text.StartsWith("0") && text.Length > 1) 
            {
                text = text.Substring(1);
            }
            // The regex rejects letters or signs left by the keyboard window, and TryParse rejects
            // digit strings too large for uint, such as eleven digits.
            if (!Regex.IsMatch(text, "^\\d+$") || !uint.TryParse(text, out _)) 
            {
                MessageBox.Show("Angiv beløb i tal");
                this.Gratuity = 0;
                this.GratuityText.Text = "0,00";
                this.SetAmountText();
                return;
            }
            // The window closes only on a parsed amount: "12,34" yields 1234, and for JPY "500"
            // yields 500.
            this.Gratuity = Convert.ToUInt32(text);
            this.Close();
        }

        /// <summary>
        /// Empties the box, and AmountChanged treats empty text as zero and shows "0,00".
        /// </summary>
        private void GratuityText_Event(object sender, EventArgs e) 
        {
            this.GratuityText.Text = "";
        }

        private void GratuityWindow_KeyDown(object sender, KeyEventArgs e) 
        {
            if (e.Key == Key.Return) 
            {
                this.OKButton_Click(this, new RoutedEventArgs());
                return;
            }
            // When the box itself has focus it edits its own text and KeyUp reformats it, so the
            // digit handling below would add each key a second time.
            if (this.GratuityText.IsKeyboardFocused) 
            {
                return;
            }
            if (e.Key == Key.D0 || e.Key == Key.NumPad0) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "0";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D1 || e.Key == Key.NumPad1) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "1";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D2 || e.Key == Key.NumPad2) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "2";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D3 || e.Key == Key.NumPad3) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "3";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D4 || e.Key == Key.NumPad4) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "4";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D5 || e.Key == Key.NumPad5) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "5";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D6 || e.Key == Key.NumPad6) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "6";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D7 || e.Key == Key.NumPad7) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "7";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D8 || e.Key == Key.NumPad8) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "8";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D9 || e.Key == Key.NumPad9) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "9";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.Back) 
            {
                if (this.GratuityText.Text.Length > 0) 
                {
                    // Removes the last character and reformats, so "12,34" becomes "12,3" and then
                    // "1,23".
                    this.GratuityText.Text = this.GratuityText.Text.Substring(0, this.GratuityText.Text.Length - 1);
                    this.AmountChanged();
                }
                return;
            }
            if (e.Key == Key.Delete || e.Key == Key.Clear) 
            {
                // Delete and Clear reset the text to "0", which AmountChanged shows as "0,00".
                this.GratuityText.Text = "0";
                this.AmountChanged();
            }
        }

        private void EnterGratuity_Click(object sender, RoutedEventArgs e) 
        {
            // Hooked only for the dialog's lifetime so each keyboard button press is reformatted
            // at once. The KeyboardWindow constructor clears the text, and this handler turns that
            // into "0,00".
            this.GratuityText.TextChanged += new TextChangedEventHandler(this.GratuityText_TextChanged);
            this.LockOkButton = true;
            // Passes the text box itself, so the keyboard writes straight into it. ShowDialog
            // blocks until the keyboard closes, which is placed 330 units to the right of this
            // window.
            new KeyboardWindow(ref this.GratuityText, Convert.ToInt32(this.Top), Convert.ToInt32(this.Left + 330.0)).ShowDialog();
            this.LockOkButton = false;
            // A new delegate for the same method on the same instance matches the one added, so
            // this removes it.
            this.GratuityText.TextChanged -= new TextChangedEventHandler(this.GratuityText_TextChanged);
        }

        private void GratuityText_TextChanged(object sender, TextChangedEventArgs e) 
        {
            this.AmountChanged();
        }

        private delegate void MyDelegate();
    }
}
