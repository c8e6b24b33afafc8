/*
 * Shows a menu of numbered admin functions parsed from a markup string and lets a worker thread
 * block until the user picks one or cancels. A caller shows the control with
 * SetVisibility(Visible), which clears the answer and the ready flag. It fills the list with
 * SetFunctions and then waits in GetAnswer. The OK click, Cancel click or SetVisibility(Hidden)
 * sets the flag and releases the waiter. GetAnswer must not run on the UI thread, because the
 * click handlers that set the flag could then never run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace POSTestClient
{
    /// <summary>
    /// Interaction logic for AdminMenu.xaml
    /// </summary>
    public partial class AdminMenu : UserControl
    {
        /// <summary>
        /// Stays 0 when the menu is cancelled or hidden.
        /// </summary>
        private UInt32 answer = 0;
        private volatile bool answerready = false;
        public AdminMenu()
        {
            InitializeComponent();
        }

        private void selectAdminFunc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToUInt32 throws on empty, non-numeric, negative or oversized input. The
                // catch then leaves answerready false, so the waiter keeps waiting.
                answer = Convert.ToUInt32(textSelectedAdminFunc.Text);
                answerready = true;
                Visibility = Visibility.Hidden;
            }
            catch (Exception)
            {
                MessageBox.Show("Input has to be positive number");
            }
        }
        private void listAdminFuncs_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        public void SetFunctions(string menuXml)
        {
            string listAdminFuncsStr = "";
            string[] textLines;
            // Each item ends in a closing TextLine tag, so the last piece is only trailing text
            // and the loop skips it. For example, <TextLine Command="3">Print</TextLine> gives cmd
            // "3" and name "Print", and adds the line "3: Print".
            textLines = Regex.Split(menuXml, "</TextLine>");
            for(int i = 0; i < textLines.Length - 1;i++)
            {
                string cmd = readPropertyValue("Command", textLines[i]);
                string cmdName = textLines[i].Substring(textLines[i].LastIndexOf(">")+1);
                listAdminFuncsStr = listAdminFuncsStr + cmd + ": " + cmdName + "\n";
                    
            }
            // Dispatcher.Invoke lets SetFunctions be called from the waiting worker thread.
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                listAdminFuncs.Text = listAdminFuncsStr;
            }));
            Console.WriteLine("text: " + menuXml);
        }
        private void textSelectedAdminFunc_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled once text is entered; nothing here disables it again.
            if (textSelectedAdminFunc.Text.Length > 0)
            {
                selectAdminFunc.IsEnabled = true;
            }
        }
        public UInt32 GetAnswer()
        {
            while (!answerready)
            { Thread.Sleep(10); }
            return answer;
        }
        public string readPropertyValue(string name, string inputXML)
        {
            // Matches the first occurrence anywhere in the string. The +2 skips the =" after the
            // name, and the value runs to the next quote. Without a following quote, end is -1 and
            // Substring throws.
            if (inputXML.Contains(name))
            {
                int start = inputXML.IndexOf(name) + name.Length + 2;
                int end = inputXML.IndexOf("\"", start);
                return inputXML.Substring(start, end - start);
            }
            return "";
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            answer = 0;
            answerready = true;
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                posAdminMenu.Visibility = Visibility.Hidden;
            }));
        }

        public void SetVisibility(Visibility visibility)
        {
            if (visibility.Equals(Visibility.Visible))
            {
                // Clearing the flag before showing keeps a later GetAnswer from returning a stale
                // answer.
                answer = 0;
                answerready = false;
                Dispatcher.Invoke(new MyDelegate(() =>
                {
                    textSelectedAdminFunc.Text = "";
                    posAdminMenu.Visibility = Visibility.Visible;
                }));
            }
            else if (visibility.Equals(Visibility.Hidden))
            {
                answer = 0;
                answerready = true;
                Dispatcher.Invoke(new MyDelegate(() =>
                    {
                        posAdminMenu.Visibility = Visibility.Hidden;
                    }));
            }
        }
        private delegate void MyDelegate();
    }
}
