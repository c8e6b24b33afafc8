/*
 * Asks for up to six labelled text values and lets a caller block until OK is pressed.
 * SetArguments labels and shows one text box per non-null argument, and GetAnswer then polls
 * answerReady every 10 ms. The entered values stay in the text boxes for the caller to read. This
 * control has no Dispatcher calls, so SetArguments and ClearElements must run on the UI thread.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace POSTestClient
{
    /// <summary>
    /// Interaction logic for ArgumentBox.xaml
    /// </summary>
    public partial class ArgumentBox : UserControl
    {
        public volatile bool answerReady = false;
        public ArgumentBox()
        {
            InitializeComponent();
        }
        internal void SetArguments(string arg1, string arg2, string arg3, string arg4, string arg5, string arg6)
        {
            // Resetting here means SetArguments must be called before each wait, or GetAnswer
            // returns at once after the previous OK.
            answerReady = false;
            label1.Content = (arg1 == null)?"":arg1;
            label2.Content = (arg2 == null) ? "" : arg2;
            label3.Content = (arg3 == null) ? "" : arg3;
            label4.Content = (arg4 == null) ? "" : arg4;
            label5.Content = (arg5 == null) ? "" : arg5;
            label6.Content = (arg6 == null) ? "" : arg6;
            // Only null hides a box; an empty string shows it with a blank label.
            text1.Visibility = (arg1 == null) ? Visibility.Hidden : Visibility.Visible;
            text2.Visibility = (arg2 == null) ? Visibility.Hidden : Visibility.Visible;
            text3.Visibility = (arg3 == null) ? Visibility.Hidden : Visibility.Visible;
            text4.Visibility = (arg4 == null) ? Visibility.Hidden : Visibility.Visible;
            text5.Visibility = (arg5 == null) ? Visibility.Hidden : Visibility.Visible;
            text6.Visibility = (arg6 == null) ? Visibility.Hidden : Visibility.Visible;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            answerReady = true;
        }
        public void GetAnswer()
        {
            // Returns nothing; OK is the only way out of this loop.
            while(!answerReady)
            { Thread.Sleep(10); }
            return;
        }

        internal void ClearElements()
        {
            
            // Only labels and text are cleared; box visibility and answerReady keep their values.
            label1.Content = "";
            label2.Content = "";
            label3.Content = "";
            label4.Content = "";
            label5.Content = "";
            label6.Content = "";
            text1.Text = "";
            text2.Text = "";
            text3.Text = "";
            text4.Text = "";
            text5.Text = "";
            text6.Text = "";
        }
    }
}
