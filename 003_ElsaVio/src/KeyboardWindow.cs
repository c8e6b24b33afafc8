/*
 * Shows a modal on-screen keyboard that edits a text box owned by the window that opens it. Each
 * button appends to or trims MyTextBox.Text directly, so any TextChanged handler the caller
 * attached runs after each press. The caller sees the final text once closing returns control from
 * ShowDialog. A digit grid and a letter grid share the window, and the switch buttons show one and
 * hide the other.
 */
namespace ElsaVio 
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class KeyboardWindow : Window 
    {
        /// <summary>
        /// The caller's text box itself, not a copy, so every edit here lands in the caller's
        /// window.
        /// </summary>
        internal TextBox MyTextBox;

        /// <summary>
        /// The window coordinates arrive as ints and are applied before the window is shown.
        /// </summary>
        public KeyboardWindow(ref TextBox textBox, int posTop, int posLeft) 
        {
            this.InitializeComponent();
            this.Top = posTop;
            this.Left = posLeft;
            this.MyTextBox = textBox;
            // Clearing starts a fresh entry. Any TextChanged handler the caller attached sees this
            // edit too, so in GratuityWindow it shows as "0,00".
            this.MyTextBox.Text = "";
        }

        /// <summary>
        /// Switches to the digit grid. Disabling its own button and enabling the other marks which
        /// layout is showing and blocks switching to the layout already shown.
        /// </summary>
        private void NumButton_Click(object sender, RoutedEventArgs e) 
        {
            this.NumButton.IsEnabled = false;
            this.LetterButton.IsEnabled = true;
            this.LetterGrid.Visibility = Visibility.Hidden;
            this.NumGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirror of NumButton_Click for the letter grid.
        /// </summary>
        private void LetterButton_Click(object sender, RoutedEventArgs e) 
        {
            this.LetterButton.IsEnabled = false;
            this.NumButton.IsEnabled = true;
            this.NumGrid.Visibility = Visibility.Hidden;
            this.LetterGrid.Visibility = Visibility.Visible;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e) 
        {
            // The length check keeps Substring from throwing on an empty box.
            if (this.MyTextBox.Text.Length > 0) 
            {
                this.MyTextBox.Text = this.MyTextBox.Text.Substring(0, this.MyTextBox.Text.Length - 1);
            }
        }

        /// <summary>
        /// Each digit button appends one character in a single Text change, so a listener reformats
        /// once per press.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "1"; }
        private void Button2_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "2"; }
        private void Button3_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "3"; }
        private void Button4_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "4"; }
        private void Button5_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "5"; }
        private void Button6_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "6"; }
        private void Button7_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "7"; }
        private void Button8_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "8"; }
        private void Button9_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "9"; }
        private void Button0_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "0"; }
        /// <summary>
        /// Appends both zeros in a single change. With GratuityWindow's reformatting, "0,12"
        /// becomes "0,1200", which is trimmed to "12,00".
        /// </summary>
        private void Button00_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "00"; }

        /// <summary>
        /// Closing ends the caller's ShowDialog, and the text stays as typed with no confirm step
        /// or undo.
        /// </summary>
        private void LukButton_Click(object sender, RoutedEventArgs e) 
        {
            this.Close();
        }

        /// <summary>
        /// Letter buttons append uppercase only. A numeric caller such as GratuityWindow receives
        /// these characters too and has to reject them itself, as its OK check does.
        /// </summary>
        private void ButtonA_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "A"; }
        private void ButtonB_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "B"; }
        private void ButtonC_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "C"; }
        private void ButtonD_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "D"; }
        private void ButtonE_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "E"; }
        private void ButtonF_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "F"; }
        private void ButtonG_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "G"; }
        private void ButtonH_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "H"; }
        private void ButtonI_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "I"; }
        private void ButtonJ_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "J"; }
        private void ButtonK_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "K"; }
        private void ButtonL_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "L"; }
        private void ButtonM_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "M"; }
        private void ButtonN_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "N"; }
        private void ButtonO_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "O"; }
        private void ButtonP_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "P"; }
        private void ButtonQ_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Q"; }
        private void ButtonR_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "R"; }
        private void ButtonS_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "S"; }
        private void ButtonT_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "T"; }
        private void ButtonU_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "U"; }
        private void ButtonV_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "V"; }
        private void ButtonW_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "W"; }
        private void ButtonX_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "X"; }
        private void ButtonY_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Y"; }
        private void ButtonZ_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Z"; }
        /// <summary>
        /// Æ, Ø and Å are appended as single characters, so one Delete press removes each.
        /// </summary>
        private void ButtonAE_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Æ"; }
        private void ButtonOE_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Ø"; }
        private void ButtonAA_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Å"; }
        /// <summary>
        /// Space and punctuation append like the letters, one character per press.
        /// </summary>
        private void ButtonSpace_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += " "; }
        private void ButtonDot_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "."; }
        private void ButtonSlash_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "/"; }
        private void ButtonBackslash_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += @"\"; }
        private void ButtonColon_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += ":"; }
    }
}
