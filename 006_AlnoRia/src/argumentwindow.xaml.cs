/*
 * Shows up to six captioned fields and records whether the user dismissed the window with Cancel.
 * SetArguments fills label1 to label6 and hides each of text1 to text6 whose caption is null. OK
 * and Cancel both close the window, but only Cancel sets CancelOperation, which the caller can
 * read once the window has closed.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlnoRia
{
    /// <summary>
    /// Interaction logic for argumentwindow.xaml
    /// </summary>
    public partial class ArgumentWindow : Window
    {

        /// <summary>
        /// Stays false when the window closes through OK or any other route; only the Cancel
        /// handler sets it to true.
        /// </summary>
        public bool CancelOperation = false;

        public ArgumentWindow()
        {
            InitializeComponent();
        }

        internal void SetArguments(string arg1, string arg2, string arg3, string arg4, string arg5, string arg6)
        {
            // A null caption shows as empty text, and that null also hides the matching field
            // below.
            this.label1.Content = (arg1 == null) ? "" : arg1;
            this.label2.Content = (arg2 == null) ? "" : arg2;
            this.label3.Content = (arg3 == null) ? "" : arg3;
            this.label4.Content = (arg4 == null) ? "" : arg4;
            this.label5.Content = (arg5 == null) ? "" : arg5;
            this.label6.Content = (arg6 == null) ? "" : arg6;

            // Hidden rather than Collapsed, so unused fields still keep their layout space and the
            // remaining rows do not shift.
            this.text1.Visibility = (arg1 == null) ? Visibility.Hidden : Visibility.Visible;
            this.text2.Visibility = (arg2 == null) ? Visibility.Hidden : Visibility.Visible;
            this.text3.Visibility = (arg3 == null) ? Visibility.Hidden : Visibility.Visible;
            this.text4.Visibility = (arg4 == null) ? Visibility.Hidden : Visibility.Visible;
            this.text5.Visibility = (arg5 == null) ? Visibility.Hidden : Visibility.Visible;
            this.text6.Visibility = (arg6 == null) ? Visibility.Hidden : Visibility.Visible;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the flag is already true when the caller resumes after the
            // window closes.
            this.CancelOperation = true;
            this.Close();
        }
    }
}
