/*
 * The window asks the server for its initialised terminals and draws one button per terminal.
 * Clicking a button makes that terminal the target of every later request. Each request handler
 * reads its input on the UI thread and hands a helper call to RunOnTerminal. RunOnTerminal marks
 * the terminal busy and runs the call on a new thread. It then posts the reply or the error
 * message back through the Dispatcher, and both are shown on the Info tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace AlnoRia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the server address (Config), ZALVOTRA's initialised
    /// terminals (ActiveTerminals), the admin functions, log search, log files and update for the
    /// chosen terminal (Admin), and the replies (Info). Requests run on a worker thread while the
    /// terminal's button is disabled, since a terminal serves one request at a time.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One CommandHelper serves every request, including those whose calls run on worker
        /// threads.
        /// </summary>
        private CommandHelper helper = new CommandHelper();
        /// <summary>
        /// Each successful fetch replaces the whole list. After a failed fetch the old list stays
        /// and is drawn again.
        /// </summary>
        private List<ActiveTerminal> terminals = new List<ActiveTerminal>();
        /// <summary>
        /// This stays null until a terminal button is clicked, and RunOnTerminal refuses to run
        /// while it is null. It holds the object taken from the list, so a later fetch that
        /// replaces the list does not change it.
        /// </summary>
        private ActiveTerminal selectedTerminal;

        public MainWindow()
        {
            InitializeComponent();
            // The Pages values are cast straight to tab indices, so their order must match the
            // order of the tabs.
            PageTabs.SelectedIndex = (int)Pages.ActiveTerminals;
            foreach (Languages language in Enum.GetValues(typeof(Languages)))
            {
                LanguageBox.Items.Add(language);
            }
            LanguageBox.SelectedItem = Languages.DK;
        }

        /// <summary>
        /// The Info text is replaced, not appended to. Results and errors share this tab, so each
        /// message hides the one before it.
        /// </summary>
        private void ShowInfo(string text)
        {
            InfoText.Text = text;
            PageTabs.SelectedIndex = (int)Pages.Info;
        }

        private void LanguageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is cleared before reading, so a failed read leaves it empty rather than
            // showing the previous language.
            AdminFunctionList.Items.Clear();
            try
            {
                foreach (AdminFunction function in helper.ReadAdminFunctions(AppDomain.CurrentDomain.BaseDirectory + "AdminFunctions.xml", (Languages)LanguageBox.SelectedItem))
                {
                    // The AdminFunction is kept in Tag, and RunAdminFunction_Click reads it back
                    // from there.
                    AdminFunctionList.Items.Add(new ListBoxItem { Content = function.FunctionID + " " + function.MenuTitle, ToolTip = function.Description, Tag = function });
                }
            }
            catch (Exception ex)
            {
                ShowInfo("AdminFunctions.xml: " + ex.Message);
            }
        }

        private void GetInitializedTerminals_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Port text that is not a number makes Convert.ToInt32 throw. That exception is
                // caught below, together with network errors.
                terminals = helper.GetInitializedTerminals(ServerAddress.Text, Convert.ToInt32(InitPort.Text));
            }
            catch (Exception ex)
            {
                ShowInfo("GetInitializedTerminal: " + ex.Message);
            }
            // This also runs after a failure and redraws the list as it was.
            ShowTerminals();
        }

        private void ShowTerminals()
        {
            // The buttons are rebuilt from scratch, so each one's enabled state follows its
            // terminal's ButtonEnabled. This runs after every busy-state change.
            TerminalPanel.Children.Clear();
            foreach (ActiveTerminal terminal in terminals)
            {
                Button button = new Button { Content = terminal.PosID + " (" + terminal.RequestPort + ")", IsEnabled = terminal.ButtonEnabled, Tag = terminal, Margin = new Thickness(2), Padding = new Thickness(5) };
                button.Click += Terminal_Click;
                TerminalPanel.Children.Add(button);
            }
        }

        private void Terminal_Click(object sender, RoutedEventArgs e)
        {
            selectedTerminal = (ActiveTerminal)((Button)sender).Tag;
            SelectedTerminalLabel.Content = "Terminal " + selectedTerminal.PosID;
            PageTabs.SelectedIndex = (int)Pages.Admin;
        }

        /// <summary>Runs request for the selected terminal on a worker thread with its button disabled, then show with the result.</summary>
        private void RunOnTerminal<T>(Func<ActiveTerminal, T> request, Action<T> show)
        {
            // ButtonEnabled doubles as the busy flag. A second request on the same terminal is
            // refused, not queued.
            if (selectedTerminal == null || !selectedTerminal.ButtonEnabled)
            {
                ShowInfo(selectedTerminal == null ? "Select a terminal under ActiveTerminals." : "The terminal is busy.");
                return;
            }
            // A local copy is taken so the worker and the completion use the terminal chosen at
            // the start, even if the user selects another one meanwhile.
            ActiveTerminal terminal = selectedTerminal;
            // The flag is set on the UI thread before the thread starts, so a quick second click
            // already sees the terminal as busy.
            terminal.ButtonEnabled = false;
            ShowTerminals();
            new Thread(() =>
            {
                T result = default(T);
                string error = null;
                try
                {
                    result = request(terminal);
                }
                catch (Exception ex)
                {
                    // Only the message is kept. A non-null error is what sends the completion to
                    // ShowInfo instead of show.
                    error = ex.Message;
                }
                // WPF controls may only be touched on the thread that created them, so the
                // completion runs through the Dispatcher. Invoke blocks the worker until it
                // finishes.
                Dispatcher.Invoke(() =>
                {
                    // The terminal is re-enabled on both success and failure, so it never stays
                    // locked.
                    terminal.ButtonEnabled = true;
                    ShowTerminals();
                    if (error != null)
                        ShowInfo(error);
                    else
                        show(result);
                });
            }).Start();
        }

        private void RunAdminFunction_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, the cast gives null and the click does nothing.
            ListBoxItem item = AdminFunctionList.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            AdminFunction function = (AdminFunction)item.Tag;
            string[] labels = ParameterNames(function.FunctionID);
            // The request always carries six parameter slots. For a function without labels, no
            // dialog is shown and all six slots stay null.
            string[] parameters = new string[6];
            if (labels != null)
            {
                ArgumentWindow argumentWindow = new ArgumentWindow { Title = function.MenuTitle, Owner = this };
                argumentWindow.SetArguments(labels[0], labels[1], labels[2], labels[3], labels[4], labels[5]);
                argumentWindow.ShowDialog();
                if (argumentWindow.CancelOperation)
                    return;
                TextBox[] textBoxes = { argumentWindow.text1, argumentWindow.text2, argumentWindow.text3, argumentWindow.text4, argumentWindow.text5, argumentWindow.text6 };
                for (int i = 0; i < 6; i++)
                {
                    // A slot without a label stays null even if its box holds text. For example,
                    // function 38 sends its currency and batch number in slots 0 and 1, and slots
                    // 2 to 5 are null.
                    parameters[i] = labels[i] == null ? null : textBoxes[i].Text;
                }
            }
            // The address is read here, on the UI thread, because the worker thread must not read
            // the TextBox.
            string server = ServerAddress.Text;
            RunOnTerminal(terminal => helper.RunAdminFunction(server, terminal, function.FunctionID, parameters), ShowInfo);
        }

        /// <summary>The parameters ZALVOTRA reads for an admin function (Parameter1..6), null for none.</summary>
        private static string[] ParameterNames(int functionID)
        {
            // Any ID not listed gets null and runs without the argument dialog.
            switch (functionID)
            {
                case 28: return new string[] { "STAN", "File ID", "File type", "PSAM sub", null, null };
                case 37: return new string[] { "File ID", null, null, null, null, null };
                case 38: return new string[] { "Currency", "Batch number", null, null, null, null };
                case 42: return new string[] { "IP address", null, null, null, null, null };
                case 45: return new string[] { "IP (or DHCP)", "Subnet", "Gateway", "DNS 1", "DNS 2", "Domain" };
                default: return null;
            }
        }

        private void SearchLogFile_Click(object sender, RoutedEventArgs e)
        {
            SearchLogFileWindow searchWindow = new SearchLogFileWindow { Owner = this };
            searchWindow.ShowDialog();
            string searchString = searchWindow.SearchString;
            // Only an empty string stops the search at this point.
            if (searchString == "")
                return;
            string server = ServerAddress.Text;
            RunOnTerminal(terminal => helper.SearchLogFile(server, terminal, searchString),
                lines => ShowInfo(lines.Count + " lines with \"" + searchString + "\"\n" + string.Join("\n", lines)));
        }

        private void LogFiles_Click(object sender, RoutedEventArgs e)
        {
            string server = ServerAddress.Text;
            // The names go to a new GetSpecificLogFileWindow, created on the UI thread by the
            // completion.
            RunOnTerminal(terminal => helper.GetLogFileList(server, terminal), names => new GetSpecificLogFileWindow(names));
        }

        /// <summary>Fetches a log file chosen in GetSpecificLogFileWindow and shows it under Info.</summary>
        internal void ShowLogFile(string logFileName)
        {
            string server = ServerAddress.Text;
            // This uses the currently selected terminal and passes the same busy check as every
            // other request.
            RunOnTerminal(terminal => helper.GetSpecificLogFile(server, terminal, logFileName), text => ShowInfo(logFileName + "\n" + text));
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            UpdateWindow updateWindow = new UpdateWindow { Owner = this };
            updateWindow.ShowDialog();
            if (updateWindow.CancelOperation)
                return;
            try
            {
                // The date box and the time box are joined with a space and parsed in the current
                // culture. Text that does not parse throws the FormatException caught below.
                DateTime start = DateTime.Parse(updateWindow.startDate.Text + " " + updateWindow.startTime.Text);
                DateTime end = DateTime.Parse(updateWindow.endDate.Text + " " + updateWindow.endTime.Text);
                // Only the exact text "Y" turns the update on. "y" or "Yes" give false.
                bool doUpdate = updateWindow.DoUpdate.Text == "Y";
                string server = ServerAddress.Text;
                string zalvotraFile = updateWindow.NewZALVOTRAFilePath;
                string dllFile = updateWindow.NewDLLFilePath;
                // Errors from the worker reach ShowInfo through RunOnTerminal. The catch below
                // only covers parsing the interval.
                RunOnTerminal(terminal => helper.SetUpdateFlag(server, terminal, doUpdate, start, end, zalvotraFile, dllFile), ShowInfo);
            }
            catch (FormatException ex)
            {
                ShowInfo("Update interval: " + ex.Message);
            }
        }
    }
}
