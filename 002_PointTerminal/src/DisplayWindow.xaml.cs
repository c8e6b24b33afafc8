/*
 * Drives a small always-on-top terminal display window: background code pushes text and a
 * DISPLAY_STATE into it through Dispatcher.Invoke, which runs each change on the UI thread and
 * waits for it to finish. Button handlers do not return values; they store the user's choice in
 * answer fields (VerSigAnswer, AuthAnswer with AuthSelect, MenuAnswer with MenuSelection) that
 * callers read. Abort requests from the abort button, the Escape key or closing during a
 * transaction all set FlexLayer.abort_transaction_selected to 1. SetState switches between
 * message, reconciliation, signature or card confirmation, authorization-code and menu layouts,
 * and entering AUTHORIZATIONCODE locks out later state changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace PointTerminal
{
    /// <summary>
    /// Interaction logic for DisplayWindow.xaml
    /// </summary>
    public partial class DisplayWindow : Window
    {
        internal event EventHandler LoadTerminal;
        internal event EventHandler StopLoadOfTerminal;

        /// <summary>
        /// Wraps the lambdas given to Dispatcher.Invoke so they run on the window's UI thread.
        /// </summary>
        private delegate void MyDelegate();

        /// <summary>
        /// While false, SetState ignores every request except SHOW; it turns false when
        /// AUTHORIZATIONCODE is entered, and nothing in this class sets it back to true.
        /// </summary>
        internal bool AllowDisplayStateChange = true;
        private  DISPLAY_STATE State;
        private string AuthCode = "";
        internal string AuthSelect = "";
        internal DISPLAY_ANSWER VerSigAnswer;
        internal DISPLAY_ANSWER AuthAnswer;
        internal DISPLAY_ANSWER MenuAnswer;
        internal int MenuSelection;
        /// <summary>
        /// Filled from FlexLayer.menuLinesData when the MENU layout is shown; OkButton_Click turns
        /// the combo box index into a 1-based MenuSelection.
        /// </summary>
        public string[] MenuItems;
        /// <summary>
        /// When false, UpdateText still writes the text and moves the window but does not show it.
        /// </summary>
        internal bool ShowWindow = true;
        /// <summary>
        /// Decides whether closing the window or the MESSAGE layout offers an abort instead of
        /// simply hiding.
        /// </summary>
        internal bool CurrentlyInTransaction = false;

        public DisplayWindow()
        {
            InitializeComponent();
        }
           
        public void UpdateText(string txt, int line)
        {
            // This makes a separate, earlier Dispatcher.Invoke, so every text update also hides
            // the retry button.
            SetRetryButtonVisible(false);
            Dispatcher.Invoke(new MyDelegate( () =>
            {
                if (line == 1)
                {
                    Line1.Content = "";
                    Line2.Content = "";
                    Line3.Content = "";
                    Line4.Content = "";
                    Line1.Content = txt;
                }
                else if (line == 2)
                {
                    Line2.Content = "";
                    Line3.Content = "";
                    Line4.Content = "";
                    Line2.Content = txt;
                }
                else if (line == 3)
                {
                    Line3.Content = "";
                    Line4.Content = "";
                    Line3.Content = txt;
                }
                else if (line == 4)
                {
                    Line4.Content = txt;
                }
                // LineAuth always mirrors the most recent text, whatever line number was given.
                LineAuth.Content = txt;
                // The position is read again on every update, so a value stored by SetPosition
                // takes effect on the next UpdateText.
                Top = ConfigurationParameters.PTDisplayWindowPositionTop;
                Left = ConfigurationParameters.PTDisplayWindowPositionLeft;
                if (ShowWindow)
                {
                    Topmost = true;
                    Show();
                }
                return;
            }));
        }

        internal void ResetText()
        {
            // Only the four message lines are cleared; LineAuth keeps its last text.
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                Line1.Content = "";
                Line2.Content = "";
                Line3.Content = "";
                Line4.Content = "";
                return;
            }));
        }
        
        private void AbortTransactionButton_Click(object sender, RoutedEventArgs e)
        {
            FlexLayer.abort_transaction_selected = 1;
            // Hiding the button after one press keeps it from setting the abort flag again.
            AbortTransactionButton.Visibility = Visibility.Hidden;
        }

        internal void HideAfter(int ms)
        {
            // Blocks the calling thread, not the UI thread, for ms milliseconds. The hide then
            // runs synchronously through the dispatcher. From Window_Closing the delay is 0 and
            // the call is already on the UI thread.
            Thread.Sleep(ms);
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                Hide();
                return;
            }));
        }


        internal void SetPosition(uint top, uint left)
        {
            // Only stores the coordinates; the window itself does not move until UpdateText runs.
            ConfigurationParameters.PTDisplayWindowPositionTop = top;
            ConfigurationParameters.PTDisplayWindowPositionLeft = left;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled in both branches, so the user can never close this window.
            // During a transaction closing becomes an abort request; otherwise the window is only
            // hidden.
            if (CurrentlyInTransaction)
            {
                FlexLayer.abort_transaction_selected = 1;
                e.Cancel = true;
            }
            else
            {
                e.Cancel = true;
                HideAfter(0);
            }

        }

        internal void SetState(DISPLAY_STATE state)
        {
            // While locked, a SHOW request only makes LineAuth visible and changes neither State
            // nor the layout.
            if (!AllowDisplayStateChange)
            {
                if (state == DISPLAY_STATE.SHOW)
                {
                    Dispatcher.Invoke(new MyDelegate(() =>
                        {
                            LineAuth.Visibility = Visibility.Visible;
                            return;
                        }));
                }

                return;
            }
            // The lock is set before the dispatcher call, so the AUTHORIZATIONCODE layout itself
            // is still applied below.
            if (state == DISPLAY_STATE.AUTHORIZATIONCODE)
            {
                AllowDisplayStateChange = false;
                
            }
            
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                State = state;
                // The line layout runs first and hides OkButton for every state, so the MENU
                // branch below must show OkButton again afterwards. Swapping this order would
                // leave the menu without an OK button.
                SetDisplayLineVisibility(state);
                if (State.Equals(DISPLAY_STATE.MESSAGE))
                {
                    // The abort button is offered in a message only while a transaction is
                    // running.
                    if (CurrentlyInTransaction)
                    {
                        AbortTransactionButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        AbortTransactionButton.Visibility = Visibility.Hidden;
                    }
                    JaButton.Visibility = Visibility.Hidden;
                    NejButton.Visibility = Visibility.Hidden;
                    return;
                }
                if (State.Equals(DISPLAY_STATE.RECONCILATION))
                {
                    AbortTransactionButton.Visibility = Visibility.Hidden;
                    JaButton.Visibility = Visibility.Hidden;
                    NejButton.Visibility = Visibility.Hidden;
                    OkButton.Visibility = Visibility.Hidden;
                    return;
                }
                if (State.Equals(DISPLAY_STATE.VERIFYSIGNATURE) || State.Equals(DISPLAY_STATE.GODKENDLOCALCARD))
                {
                    AbortTransactionButton.Visibility = Visibility.Hidden;
                    JaButton.Visibility = Visibility.Visible;
                    // Focus goes to Ja so pressing Enter answers yes.
                    JaButton.Focus();
                    NejButton.Visibility = Visibility.Visible;
                    OkButton.Visibility = Visibility.Hidden;
                    return;
                }
                if (State.Equals(DISPLAY_STATE.AUTHORIZATIONCODE))
                {
                    AbortTransactionButton.Visibility = Visibility.Hidden;
                    JaButton.Visibility = Visibility.Hidden;
                    NejButton.Visibility = Visibility.Hidden;
                    OkButton.Visibility = Visibility.Hidden;
                    AuthText.Text = "";
                    return;
                }
                if (State.Equals(DISPLAY_STATE.MENU))
                {
                    AbortTransactionButton.Visibility = Visibility.Hidden;
                    JaButton.Visibility = Visibility.Hidden;
                    NejButton.Visibility = Visibility.Hidden;
                    OkButton.Visibility = Visibility.Visible;
                    return;
                }
                // Any other state, such as SHOW, only gets the line layout from
                // SetDisplayLineVisibility.
                return;
            }));
        }
       
        private void SetDisplayLineVisibility(DISPLAY_STATE state)
        {
            // AUTHORIZATIONCODE swaps the four message lines for the code text box and the five
            // code buttons. LineAuth is not touched here, so it keeps whatever visibility it had.
            if (state.Equals(DISPLAY_STATE.AUTHORIZATIONCODE))
            {
                Line1.Visibility = Visibility.Hidden;
                Line2.Visibility = Visibility.Hidden;
                Line3.Visibility = Visibility.Hidden;
                Line4.Visibility = Visibility.Hidden;
                AuthText.Visibility = Visibility.Visible;
                AuthLabel.Visibility = Visibility.Visible;
                Button00.Visibility = Visibility.Visible;
                Button01.Visibility = Visibility.Visible;
                Button02.Visibility = Visibility.Visible;
                Button03.Visibility = Visibility.Visible;
                Button80.Visibility = Visibility.Visible;
                OkButton.Visibility = Visibility.Hidden;
                MenuComboBox.Visibility = Visibility.Hidden;
                return;
            }
            if (state.Equals(DISPLAY_STATE.MENU))
            {
                Line1.Visibility = Visibility.Hidden;
                Line2.Visibility = Visibility.Hidden;
                Line3.Visibility = Visibility.Hidden;
                Line4.Visibility = Visibility.Hidden;
                AuthText.Visibility = Visibility.Hidden;
                AuthLabel.Visibility = Visibility.Hidden;
                Button00.Visibility = Visibility.Hidden;
                Button01.Visibility = Visibility.Hidden;
                Button02.Visibility = Visibility.Hidden;
                Button03.Visibility = Visibility.Hidden;
                Button80.Visibility = Visibility.Hidden;
                OkButton.Visibility = Visibility.Hidden;
                MenuComboBox.Visibility = Visibility.Visible;
                // Each ';'-separated entry becomes one combo box item; "A;B;C" gives three items,
                // and a trailing ';' adds an empty last item.
                MenuItems = FlexLayer.menuLinesData.Split(';');
                MenuComboBox.ItemsSource = MenuItems;
          
                return;
            }
            // Every other state shows the four message lines and hides LineAuth and all
            // authorization and menu controls.
            Line1.Visibility = Visibility.Visible;
            Line2.Visibility = Visibility.Visible;
            Line3.Visibility = Visibility.Visible;
            Line4.Visibility = Visibility.Visible;
            AuthText.Visibility = Visibility.Hidden;
            AuthLabel.Visibility = Visibility.Hidden;
            Button00.Visibility = Visibility.Hidden;
            Button01.Visibility = Visibility.Hidden;
            Button02.Visibility = Visibility.Hidden;
            Button03.Visibility = Visibility.Hidden;
            Button80.Visibility = Visibility.Hidden;
            LineAuth.Visibility = Visibility.Hidden;
            OkButton.Visibility = Visibility.Hidden;
            MenuComboBox.Visibility = Visibility.Hidden;
        }

        private void JaButton_Click(object sender, RoutedEventArgs e)
        {
            // VerSigAnswer is set only here and in NejButton_Click; this class never resets it.
            VerSigAnswer = DISPLAY_ANSWER.JA;
        }

        private void NejButton_Click(object sender, RoutedEventArgs e)
        {
            VerSigAnswer = DISPLAY_ANSWER.NEJ;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is 0-based, so the first item gives 1; with nothing selected, -1 gives
            // 0.
            MenuSelection = MenuComboBox.SelectedIndex +1;
            MenuAnswer = DISPLAY_ANSWER.JA;
        }
                
        private void Button00_Click(object sender, RoutedEventArgs e)
        {
            // Each code button stores its own two-character code and marks AuthAnswer as JA; a
            // later press overwrites AuthSelect.
            AuthSelect = "00";
            AuthAnswer = DISPLAY_ANSWER.JA;
        }

        private void Button01_Click(object sender, RoutedEventArgs e)
        {
            AuthSelect = "01";
            AuthAnswer = DISPLAY_ANSWER.JA;
        }

        private void Button02_Click(object sender, RoutedEventArgs e)
        {
            AuthSelect = "02";
            AuthAnswer = DISPLAY_ANSWER.JA;
        }

        private void Button03_Click(object sender, RoutedEventArgs e)
        {
            AuthSelect = "03";
            AuthAnswer = DISPLAY_ANSWER.JA;
        }

        private void Button80_Click(object sender, RoutedEventArgs e)
        {
            AuthSelect = "80";
            AuthAnswer = DISPLAY_ANSWER.JA;
        }

        private void AuthText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // AuthCode keeps the text box content exactly as typed, with no length or character
            // check.
            AuthCode = AuthText.Text;
        }

        internal string GetAuthCode()
        {
            // With no code entered, six spaces are returned instead of an empty string; typed text
            // is returned unchanged.
            if (AuthCode.Length == 0)
            {
                return "      ";
            }
            return AuthCode;
        }
       
        private void RetryLoadOfTerminal_Click(object sender, RoutedEventArgs e)
        {
            // Raises LoadTerminal with a null sender, and only when something has subscribed.
            if (LoadTerminal != null)
                LoadTerminal(null, EventArgs.Empty);
        }

        internal void SetRetryButtonVisible(bool visible)
        {
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                if (visible)
                {
                    // Hidden rather than Collapsed, so the button keeps its space in the layout.
                    RetryLoadOfTerminal.Visibility = Visibility.Visible;
                }
                else
                {
                    RetryLoadOfTerminal.Visibility = Visibility.Hidden;
                }
                return;
            }));
        }

        internal void SetStopButtonVisible(bool visible)
        {
            Dispatcher.Invoke(new MyDelegate(() =>
            {
                StopButton.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                return;
            }));
        }

        private void StopButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Raises StopLoadOfTerminal with a null sender, and only when a subscriber exists.
            if (StopLoadOfTerminal != null) StopLoadOfTerminal(null, EventArgs.Empty);
        }

        private void DisplayWindow_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape requests an abort whether or not a transaction is running.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                FlexLayer.abort_transaction_selected = 1;
            }
        }
    }
}
