/*
 * Asks for a numeric transaction ID and lets a worker thread block until the user confirms or
 * cancels. SetVisibility(Visible) clears the field, answer and flag, and then GetTransID polls
 * every 10 ms. OK parses the text and releases the waiter. Cancel or SetVisibility(Hidden)
 * releases it with 0. All UI changes go through Dispatcher.Invoke so the methods can be called off
 * the UI thread, but GetTransID itself must not run there.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace POSTestClient
{
    /// <summary>
    /// Interaction logic for TransIDBox.xaml
    /// </summary>
    public partial class TransIDBox : UserControl
    {
        private UInt32 answer = 0;
        private volatile bool answerready = false;
        public TransIDBox()
        {
            InitializeComponent();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            answer = 0;
            answerready = true;
            Dispatcher.Invoke(new MyDelegate(() =>
                {
                    posTransIDBox.Visibility = Visibility.Hidden;
                }));
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Non-numeric, negative or oversized input throws here before the flag is set, so
                // the box stays open.
                answer = Convert.ToUInt32(textTransID.Text);
                answerready = true;
                Dispatcher.Invoke(new MyDelegate(() =>
                {
                    posTransIDBox.Visibility = Visibility.Hidden;
                }));
            }
            catch (Exception)
            {
                MessageBox.Show("Transaction ID has to be positive number");
            }
        }

        public UInt32 GetTransID()
        {
            // The volatile flag makes writes from the UI thread visible to this polling thread.
            while (!answerready)
            {
                Thread.Sleep(10);
            }
            return answer;
        }

        public void SetVisibility(Visibility visibility)
        {
            if (visibility.Equals(Visibility.Visible))
            {
                answer = 0;
                answerready = false;
                Dispatcher.Invoke(new MyDelegate(() =>
                {
                    textTransID.Text = "";
                    posTransIDBox.Visibility = Visibility.Visible;
                }));
            }
            else if (visibility.Equals(Visibility.Hidden))
            {
                // Hiding from code counts as a cancel and returns 0 to any waiter.
                answer = 0;
                answerready = true;
                Dispatcher.Invoke(new MyDelegate(() =>
                    {
                        posTransIDBox.Visibility = Visibility.Hidden;
                    }));
            }
        }
        private delegate void MyDelegate();
    }
}
