/*
 * A user control that asks a Yes/No/Cancel question and hands the answer to a waiting worker
 * thread. Each button click stores its answer, sets the volatile ready flag and collapses the box.
 * getAnswer polls that flag, so a caller runs reset, shows the box with SetVisibility and
 * UpdateText, then blocks in getAnswer. UpdateText and SetVisibility go through Dispatcher.Invoke
 * so that non-UI threads can call them.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace POSTestClient
{
    public enum Answer
    {
        Yes,
        No,
        Cancel,
        Unknown,
    }

    public partial class POSMessageBox : System.Windows.Controls.UserControl
    {
        private Answer answer;
        public string text = "";
        /// <summary>
        /// Volatile so that the thread polling in getAnswer sees the flag set by a click on the UI
        /// thread.
        /// </summary>
        private volatile bool answerReady = false;

        public POSMessageBox()
        {
            InitializeComponent();
            // text is still "" here, so the label starts empty until UpdateText sets it.
            textMessage.Content = text;
        }

        private void textMessage_TextChanged(object sender, TextChangedEventArgs e)
        {

         }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            answer = Answer.Yes;
            // The answer is stored before the flag, so a poller that sees true also reads the new
            // answer.
            answerReady = true;
            MessageBox.Visibility = Visibility.Collapsed;
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            answer = Answer.No;
            answerReady = true;
            MessageBox.Visibility = Visibility.Collapsed;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            answer = Answer.Cancel;
            answerReady = true;
            MessageBox.Visibility = Visibility.Collapsed;
        }
        delegate void MyDelegate();
        public void UpdateText(string t)
        {
            this.Dispatcher.Invoke(new MyDelegate(() =>
            {
                textMessage.Content = t;
            }));

        }
        public Answer getAnswer()
        {
            // Blocks the calling thread in 10 ms steps with no timeout; called on the UI thread it
            // would also block the clicks it waits for.
            while (!answerReady) { Thread.Sleep(10); }
            return answer;
        }
        public void reset()
        {
            // Clears the flag so that a later getAnswer waits for a new click and does not return
            // the previous answer.
            answerReady = false;
            answer = Answer.Unknown;
        }
        public void SetVisibility(Visibility visibility)
        {
            this.Dispatcher.Invoke(new MyDelegate(() =>
            {
                MessageBox.Visibility = visibility;
            }));
        }
    }
}
