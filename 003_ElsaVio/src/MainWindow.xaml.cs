/*
 * Runs the main window of a point-of-sale front end for a payment terminal. It reads the
 * configuration, loads the terminal and listens to it through the static Command object, and lets
 * the user key an amount, pick a merchant-initiative (MI) mode and a transaction type from menus,
 * and start transactions or administration functions. Terminal events can arrive off the UI
 * thread, so each handler that touches controls goes through Dispatcher.Invoke. Shared state lives
 * in Command and ConfigurationParameters: the amount fields, TransType and MI set here are what
 * the terminal calls read. Most user actions first call TerminalInActionCheck, and DoTransaction
 * refuses new transactions once ten have finished.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Win32;


namespace ElsaVio
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Tray icon shown in place of the window when it is minimised with both PWE file settings
    /// filled in. Clicking the icon restores the window through notifyIcon_Click.
    /// </summary>
    System.Windows.Forms.NotifyIcon notifyIcon;
    /// <summary>
    /// Base window title. TerminalDataFinished appends " - " and the terminal id to it, and the
    /// version log line uses it as a prefix.
    /// </summary>
    String WindowTitle = "VelvaTia Expedient DEMO";
    /// <summary>
    /// One receipt window is kept for the whole run. Every receipt event appends to it, and closing
    /// the main window hides it.
    /// </summary>
    ScreenPrintWindow ScrPrintWindow = new ScreenPrintWindow();
    /// <summary>
    /// Counts finished transactions and is incremented once per TransactionFinished event.
    /// DoTransaction refuses further transactions once this reaches maxDemoTransactions.
    /// </summary>
    Int32 demoTransactions = 0;
    /// <summary>
    /// Demo ceiling. With 10, the tenth finish raises the count to 10, and the next attempt is
    /// refused with a message.
    /// </summary>
    Int32 maxDemoTransactions = 10;


    /// <summary>
    /// Builds the window and starts the terminal session. The terminal and result handlers are
    /// attached before LoadAtStart loads the terminal, so state and result changes raised by that
    /// load reach the display.
    /// </summary>
    public MainWindow()
    {
      InitializeComponent();
      AddDemoLabels();

      // Applies the positions held before configuration is read. They are applied again after
      // ReadConfiguration has run.
      Top = ConfigurationParameters.ElsaVioPositionTop;
      Left = ConfigurationParameters.ElsaVioPositionLeft;

      // Exits the process here when another instance is found, before any logging or terminal
      // calls.
      CheckIfPWEAlreadyRunning();
      
      Logger.DoLog(WindowTitle + " version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

      // The driver and terminal versions are read before the configuration and kept in
      // TerminalData.
      TerminalData.FlexDriverVersion = Command.GetFlexDriverVersion();
      TerminalData.PointTerminalVersion = Command.GetPointTerminalVersion();

      Logger.DoLog("Flexdriver version: " + TerminalData.FlexDriverVersion);

      Title = WindowTitle;
      // A result of 0 means the configuration was read, and only then are print settings and
      // display position pushed. SetConfiguration treats 1 as a file that could not be opened and
      // 2 as a wrong format; here any non-zero result just skips the push.
      Int32 configurationSuccessfull = ConfigurationHelper.ReadConfiguration();
      Logger.DoLog("ReadConfiguration: " + configurationSuccessfull);
      if (configurationSuccessfull == 0)
      {
        Command.SetPrintConfiguration();
        Command.SetDisplayWindowsPosition();
      }
      
      Top = ConfigurationParameters.ElsaVioPositionTop;
      Left = ConfigurationParameters.ElsaVioPositionLeft;
      DisplayCurrency.Content = ConfigurationParameters.Currency.ToString();
      Logger.DoLog("DisplayCurrency: " + DisplayCurrency.Content);

      // State changes drive the display colour, the default menu choices and a refresh of
      // currency, position and amount. Result changes drive the result label.
      Command.TerminalStateChanged += UpdateDisplayStateAndSetDefaultTransactionSettings;
      Command.TransResultChanged += SetTransactionResultLabel;

      // The terminal control reports the terminal id, card insertion, card acceptance questions
      // and receipts. Each is handled by a method below.
      Command.PointTerminalUsercontrol.TerminalDataFinished += TerminalDataFinished;
      Command.PointTerminalUsercontrol.CardSwiped += CardSwiped;
      Command.PointTerminalUsercontrol.AcceptCard += AcceptCard;
      Command.PointTerminalUsercontrol.GetReceiptPrintImmediately += PointTerminalUsercontrol_GetReceiptPrintImmediately;
      Logger.DoLog("Assigned for events");

      // Shows whatever amount Command already holds: 0,00 when nothing has been keyed.
      SetAmountText();
      Logger.DoLog("Amount set");

      // PrepareCommunication pushes terminal, print and display settings before the load, in the
      // same order the load menu item uses.
      if (ConfigurationParameters.LoadAtStart)
      {
        Logger.DoLog("LoadAtStart started");
        PrepareCommunication();
        Command.LoadTerminal();
        Logger.DoLog("LoadAtStart ok");
      }
      Logger.DoLog("StartListening");
      // The file interface can later minimise or restore this window through the two events
      // subscribed next.
      FileInterface.StartListening();
      Logger.DoLog("StartListening ok");
      FileInterface.MinimizeWindow += MinimizeWindow;
      FileInterface.NormalizeWindow += NormalizeWindow;

      Logger.DoLog("notifyIcon");
      // The icon file is opened by a relative path, so it is resolved against the process's
      // current directory. The icon stays hidden until Window_StateChanged shows it.
      notifyIcon = new System.Windows.Forms.NotifyIcon();
      notifyIcon.Click += new EventHandler(notifyIcon_Click);
      notifyIcon.Icon = new System.Drawing.Icon("VelvaTia.ico");
      notifyIcon.Visible = false;
      Logger.DoLog("notifyIcon ok");

      // Writes the headers of the ticked menu items into the info label, so the label matches the
      // menu state at start.
      SetTransactionInfo();

      // Registers for the Windows session-ending notification handled below.
      SetupSessionEvents();
    }

    private void SetupSessionEvents()
    {
      Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
    }

    /// <summary>
    /// On logoff or shutdown, does nothing unless CloseTerminalAtLogoff is set. Otherwise it starts
    /// the unload and exit on a separate thread, waits ten seconds, then ends the process with code
    /// 0 whether or not the unload has finished.
    /// </summary>
    private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
    {
      Logger.DoLog("Logoff event executing");
      if (!ConfigurationParameters.CloseTerminalAtLogoff) return;
      // The unload runs on its own thread, so this handler's wait is bounded by the sleep below
      // instead of by the unload call.
      Thread t = new Thread(() =>
        {
          Command.UnloadTerminalAndExitApplication();
        });
      t.Start();

      Thread.Sleep(10000);
      Environment.Exit(0);
    }

    /// <summary>
    /// Parameterless delegate type used to hand anonymous methods to Dispatcher.Invoke, which takes
    /// a Delegate.
    /// </summary>
    private delegate void MyDelegate();

    /// <summary>
    /// Receipt event from the terminal control. It marshals to the UI thread and appends the
    /// receipt to the shared print window, passing this window's Top and Left along with the
    /// print-immediately flag.
    /// </summary>
    private void PointTerminalUsercontrol_GetReceiptPrintImmediately(object sender, PointTerminal.ReceiptStrImmediately e)
    {
      Dispatcher.Invoke(new MyDelegate(delegate
      {

        ScrPrintWindow.AppendPrint(e.Receipt, e.PrintImmediately, Top, Left);
        
      }));
    }

    /// <summary>
    /// GetProcessesByName also counts this process, so a length above 1 means another process of
    /// the same name is running. The user gets a Danish message that the program is already
    /// running, and the process exits with code 0.
    /// </summary>
    private void CheckIfPWEAlreadyRunning()
    {
      if (Process.GetProcessesByName("ElsaVio").Length > 1)
      {
        MessageBox.Show(
          "VelvaTia Expedient kører allerede.\nAfslutter program",
          "Program allerede startet", MessageBoxButton.OK);

        Environment.Exit(0);
      }
    }

    /// <summary>
    /// Keeps only the last four characters visible for the log. Example: a 16-character number
    /// gives 12 asterisks followed by its last four characters. Null, empty strings and strings of
    /// four or fewer characters are returned unchanged.
    /// </summary>
    private static String MaskCardNumber(String cardNumber)
    {
      if (String.IsNullOrEmpty(cardNumber) || cardNumber.Length <= 4)
        return cardNumber;
      return new String('*', cardNumber.Length - 4) + cardNumber.Substring(cardNumber.Length - 4);
    }

    /// <summary>
    /// The terminal asks whether to accept the presented card. The card details are logged with the
    /// number masked, and the answer goes back through SetAcceptCardResult on the UI thread.
    /// </summary>
    private void AcceptCard(object sender, PointTerminal.CardDataEventArgs e)
    {
      Logger.DoLog("AcceptCard CardNumber " + MaskCardNumber(Convert.ToString(e.CardNumber)));
      Logger.DoLog("AcceptCard CardGroup " + e.CardGroup);
      Logger.DoLog("AcceptCard CardType " + e.CardType);
      Logger.DoLog("AcceptCard Hash1: " + e.Hash1);
      Logger.DoLog("AcceptCard Hash2: " + e.Hash2);
      Logger.DoLog("AcceptCard Hash3: " + e.Hash3);
      Logger.DoLog("AcceptCard Hash4: " + e.Hash4);
      Logger.DoLog("AcceptCard Hash5: " + e.Hash5);
      Logger.DoLog("AcceptCard Hash6: " + e.Hash6);
      Logger.DoLog("AcceptCard Hash7: " + e.Hash7);
      Logger.DoLog("AcceptCard Hash8: " + e.Hash8);
      Logger.DoLog("AcceptCard Hash9: " + e.Hash9);
      Logger.DoLog("AcceptCard Hash10: " + e.Hash10);


      // With AskMerchantAboutCardNumber set, the window is first brought forward from the tray.
      // The merchant then answers a Yes/No prompt showing card number, group and type; Yes sends
      // true and No sends false. Without the setting the card is accepted at once.
      Dispatcher.Invoke(new MyDelegate(delegate
          {
            if (ConfigurationParameters.AskMerchantAboutCardNumber)
            {
              notifyIcon_Click(null, null);
              if (MessageBox.Show(this,
                "Kan du godkende dette kort?" +
                "\nKortnummer: " + e.CardNumber +
                "\nKortgruppe: " + e.CardGroup +
                "\nKort type: " + e.CardType,
                "Godkend kort", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
              {
                Command.PointTerminalUsercontrol.SetAcceptCardResult(true);
              }
              else
                Command.PointTerminalUsercontrol.SetAcceptCardResult(false);
            }
            else
              Command.PointTerminalUsercontrol.SetAcceptCardResult(true);
          }));

      // Dispatcher.Invoke waits for the first dispatch to finish, so this runs after it. For card
      // type "OTHER_CARD" with AcceptLocalCards off, a second result of false is sent after the
      // one above.
      Dispatcher.Invoke(new MyDelegate(delegate
        {
          if (e.CardType.Equals("OTHER_CARD") && !ConfigurationParameters.AcceptLocalCards)
          {
            Command.PointTerminalUsercontrol.SetAcceptCardResult(false);
          }
        }));
      
    }



    #region Miminize to tray

    /// <summary>
    /// Restores the window from the tray or from the minimised state and hides the tray icon. Other
    /// code calls it directly with null or dummy arguments, and neither argument is used.
    /// </summary>
    internal void notifyIcon_Click(object sender, EventArgs e)
    {
      Show();
      // Sets the state on App.Current.MainWindow first. The same state is set again on this window
      // below if it is still minimised.
      App.Current.MainWindow.WindowState = WindowState.Normal;

      Activate();
      Visibility = Visibility.Visible;
      if (this.WindowState == WindowState.Minimized)
      {
        this.WindowState = WindowState.Normal;
      }

      this.ShowInTaskbar = true;
      this.Focus();

      notifyIcon.Visible = false;
    }

    /// <summary>
    /// Hides the window to the tray only when it is minimised and both PWECommandFile and
    /// PWEAnswerFile are non-empty. With either path empty, a minimised window stays in the
    /// taskbar.
    /// </summary>
    private void Window_StateChanged(object sender, EventArgs e)
    {
      if (WindowState == WindowState.Minimized && ConfigurationParameters.PWEAnswerFile != string.Empty && ConfigurationParameters.PWECommandFile != string.Empty)
      {
        Hide();
        ShowInTaskbar = false;
        notifyIcon.Visible = true;
      }

    }

    /// <summary>
    /// Runs on the UI thread through the dispatcher. The tray check is called right after the state
    /// is set, inside the same dispatched call.
    /// </summary>
    private void MinimizeWindow(object sender, EventArgs e)
    {
      Dispatcher.Invoke(new MyDelegate(delegate
      {
        this.WindowState = WindowState.Minimized;
        Window_StateChanged(new object(), new EventArgs());
      }));
    }

    /// <summary>
    /// Restores the window with the same code as a tray click, on the UI thread.
    /// </summary>
    private void NormalizeWindow(object sender, EventArgs e)
    {
      Dispatcher.Invoke(new MyDelegate(delegate
      {
        notifyIcon_Click(new object(), new EventArgs());
        // The file interface sets the amount before it raises this event.
        SetAmountText();
      }));
    }
    #endregion

    /// <summary>
    /// Shows "KORT ISAT" at once and clears the label after two seconds on a separate thread.
    /// SetDisplayInfoText dispatches to the UI thread, so the worker thread can call it.
    /// </summary>
    private void CardSwiped(object sender, EventArgs e)
    {
      SetDisplayInfoText("KORT ISAT");
      Thread t = new Thread((() =>
      {
        Thread.Sleep(2000);
        SetDisplayInfoText("");
      }));
      t.Start();
    }

    #region Communication events

    #region TermianlStateChanged Events
    /// <summary>
    /// Appends the terminal id to the title once the terminal data is known, on the UI thread.
    /// </summary>
    private void TerminalDataFinished(object sender, PointTerminal.FlexTerminalData e)
    {
      Dispatcher.Invoke(new MyDelegate(delegate
      {
        Title = WindowTitle + " - " + e.TERMINALID;
      }));
    }
    #endregion

    #region TransResultChanged Events

    /// <summary>
    /// Shows the current result at once. After six seconds, a separate thread resets
    /// TransAdminResult to EMPTY and shows it again, which blanks the label. That thread is set to
    /// a single-threaded apartment before it starts.
    /// </summary>
    private void SetTransactionResultLabel(object sender, EventArgs e)
    {
      SetTransactionResultLabel();
      Thread t = new Thread((() =>
      {
        Thread.Sleep(6000);
        Command.TransAdminResult = TRANSRESULT.EMPTY;
        SetTransactionResultLabel();
      }));
      t.SetApartmentState(ApartmentState.STA);
      t.Start();
    }

    /// <summary>
    /// Turns the shared result into label text and clears amounts. Any result other than EMPTY
    /// clears fee, gratuity, VAT and cashback. GODKENDT also zeroes TransactionAmount, while AFVIST
    /// leaves the keyed amount in place. A non-empty result that is neither of these gets blank
    /// text but still clears the extras.
    /// </summary>
    private void SetTransactionResultLabel()
    {
      String text = "";
      TRANSRESULT transactionsResult = Command.TransAdminResult;
      if (transactionsResult == TRANSRESULT.EMPTY)
      {
        text = "";
      }
      else
      {
        Command.FeeAmount = 0;
        Command.GratuityAmount = 0;
        Command.VatAmount = 0;
        Command.CashbackAmount = 0;
      }
      if (transactionsResult == TRANSRESULT.GODKENDT)
      {
        text = "GODKENDT";
        Command.TransactionAmount = 0;
      }
      else if (transactionsResult == TRANSRESULT.AFVIST)
        text = "AFVIST";


      // Label and amount are updated through the dispatcher because this method also runs on the
      // six-second reset thread.
      Dispatcher.Invoke(new MyDelegate(delegate
      {
        TransactionResultLabel.Content = text;
        SetAmountText();
      }));
    }


    /// <summary>
    /// Colours the display grid by terminal state: one colour for OPEN, one for WELCOME and one for
    /// every other state. It then makes sure an MI and a transaction type are ticked, and refreshes
    /// currency, position and amount.
    /// </summary>
    private void UpdateDisplayStateAndSetDefaultTransactionSettings(object sender, EventArgs e)
    {
      if (Command.TerminalState == TERMINALSTATE.OPEN)
      {
        Dispatcher.Invoke(new MyDelegate(delegate
        {
          DisplayGrid.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#00b200"));
          // Minimising after a successful load hides the window to the tray when both PWE files
          // are set. The nested Dispatcher.Invoke inside MinimizeWindow runs directly, because
          // this code is already on the UI thread.
          if (ConfigurationParameters.MinimizeAtSuccessfulLoad)
            MinimizeWindow(null, null);
        }));
      }
      else if (Command.TerminalState == TERMINALSTATE.WELCOME)
      {
        Dispatcher.Invoke(new MyDelegate(delegate
        {
          DisplayGrid.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFF00"));
        }));
      }
      else
      {
        Dispatcher.Invoke(new MyDelegate(delegate
        {
          DisplayGrid.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FC1501"));
        }));
      }
      // UpdatePWEDisplay zeroes TransactionAmount, so every terminal state change also clears a
      // keyed amount.
      Dispatcher.Invoke(new MyDelegate(delegate
      {
        SetDefaultMI();
        SetDefaultTransactionType();
      }));
      Dispatcher.Invoke(new MyDelegate(delegate
      {
        UpdatePWEDisplay();
      }));
    }

    #endregion

    #endregion


    #region Menuitem clicks

    #region Terminal Menu

    /// <summary>
    /// Load from the menu: busy check, then push the configuration, then load the terminal.
    /// </summary>
    private void LoadTerminal(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      PrepareCommunication();
      Command.LoadTerminal();
    }

    /// <summary>
    /// Unloads the terminal when it is idle. No configuration push is done first.
    /// </summary>
    private void UnloadTerminal_OnClick(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.UnloadTerminal();
    }

    #region Konfiguration

    /// <summary>
    /// The busy check is repeated inside SetConfiguration, which calls itself again after defaults
    /// are saved.
    /// </summary>
    private void Configuration(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      SetConfiguration();
    }

    /// <summary>
    /// Asks for the admin password (group 2) only when one is set. It then re-reads the
    /// configuration and acts on the result. 0 opens the configuration window. 1 offers to save the
    /// current parameters as a new file and try again. 2 offers to reset to defaults, save and try
    /// again. Declining either prompt ends without a window.
    /// </summary>
    private void SetConfiguration()
    {
      if (TerminalInActionCheck()) return;

      if (ConfigurationParameters.AdminPassword.Length > 0)
      {
        if (!CheckPassword(2)) return;
      }

      // This subscription is removed in UpdatePWEDisplay after the first save, and any left from
      // an opening without a save is removed here first, so only one handler is ever attached.
      ConfigurationWindow.ConfigurationSaved -= ConfigurationSaved;
      ConfigurationWindow.ConfigurationSaved += ConfigurationSaved;

      Int32 configurationSucess = ConfigurationHelper.ReadConfiguration();

      if (configurationSucess == 0)
      {
        ConfigurationWindow cw = new ConfigurationWindow();
        cw.Show();
      }
      else if (configurationSucess == 1)
      {
        if (
            MessageBox.Show("Kunne ikke åbne konfigurationsfil.\nVil du tilpasse standardopsætningen?", "",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          // Writes the parameters held in memory to the file, then calls this method again so the
          // new file is read back.
          ConfigurationHelper.SaveConfiguration();
          SetConfiguration();
        }
      }
      else if (configurationSucess == 2)
      {
        if (
            MessageBox.Show("Konfigurationsfil er i forkert format.\nVil du starte forfra?", "",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
          // Defaults replace the values first, so the call that follows reads a file written from
          // defaults.
          ConfigurationHelper.SetDefaultParameters();
          ConfigurationHelper.SaveConfiguration();
          SetConfiguration();
        }
      }

    }

    /// <summary>
    /// Handles a save from the configuration window. UpdatePWEDisplay removes this handler again.
    /// </summary>
    private void ConfigurationSaved(object sender, EventArgs e)
    {
      UpdatePWEDisplay();
    }

    /// <summary>
    /// Applies the saved settings to the window: currency label, position and a zeroed amount. It
    /// also runs on every terminal state change.
    /// </summary>
    private void UpdatePWEDisplay()
    {
      DisplayCurrency.Content = ConfigurationParameters.Currency.ToString();
      UpdatePosition();
      Command.TransactionAmount = 0;
      SetAmountText();
      ConfigurationWindow.ConfigurationSaved -= ConfigurationSaved;
    }

    private void UpdatePosition()
    {
      Top = ConfigurationParameters.ElsaVioPositionTop;
      Left = ConfigurationParameters.ElsaVioPositionLeft;
    }

    #endregion

    /// <summary>
    /// Exit from the menu unloads the terminal and ends the application through Command, only when
    /// the terminal is idle.
    /// </summary>
    private void Exit(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.UnloadTerminalAndExitApplication();
    }

    #region Rapport

    /// <summary>
    /// Report items each run one administration function after the busy check. End of day also asks
    /// for the password of its configured group.
    /// </summary>
    private void LastReceipt(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_LASTRECEIPT);
    }

    private void EndOfDay(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.EndOfDayPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_ENDOFDAY);
    }

    private void TerminalReport(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_TERMINALREPORT);
    }

    /// <summary>
    /// Starts the system calculator by name.
    /// </summary>
    private void OpenCalc(object sender, RoutedEventArgs e)
    {
      Process.Start("calc");
    }

    /// <summary>
    /// Only constructs the about window; nothing here calls Show on it.
    /// </summary>
    private void About(object sender, RoutedEventArgs e)
    {
      new AboutWindow();
    }

    #region Tidligere transaktioner

    /// <summary>
    /// Passes this window's Top and Left to the previous-transactions window.
    /// </summary>
    private void PreviousTransactions(object sender, RoutedEventArgs e)
    {
      new PreviousTransactionsWindow(Top, Left);
    }

    #endregion

    #endregion

    #endregion

    #endregion

    #region Button clicks

    /// <summary>
    /// Prints the terminal event log after the busy check.
    /// </summary>
    private void EventLogReport(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_PRINT);

    }

    /// <summary>
    /// Digit buttons 1 to 9 and 0 each append one digit to the amount, in minor units, through
    /// AddToAmount after the busy check.
    /// </summary>
    private void Button1_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(1);
    }
    private void Button2_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(2);
    }
    private void Button3_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(3);
    }
    private void Button4_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(4);
    }
    private void Button5_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(5);
    }
    private void Button6_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(6);
    }
    private void Button7_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(7);
    }
    private void Button8_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(8);
    }
    private void Button9_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(9);
    }
    private void Button0_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(0);
    }
    /// <summary>
    /// Appends two zeros, so 12 becomes 1200, shown as 12,00. Each AddToAmount call checks the
    /// limit and redraws separately, so the first zero can be accepted while the second is refused.
    /// </summary>
    private void Button00_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      AddToAmount(0);
      AddToAmount(0);
    }
    /// <summary>
    /// Clears the keyed amount and every extra added to it: fee, gratuity, VAT and cashback.
    /// </summary>
    private void SletAltButton_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.TransactionAmount = 0;
      Command.FeeAmount = 0;
      Command.GratuityAmount = 0;
      Command.VatAmount = 0;
      Command.CashbackAmount = 0;
      SetAmountText();
    }
    /// <summary>
    /// Acts as backspace only when no extras are set, so 1234 becomes 123. When any extra is
    /// non-zero, everything is cleared instead.
    /// </summary>
    private void SletButton_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (Command.FeeAmount == 0 && Command.GratuityAmount == 0 && Command.VatAmount == 0 && Command.CashbackAmount == 0)
      {
        Command.TransactionAmount = Command.TransactionAmount / 10;
      }
      else
      {
        SletAltButton_Click(this, null);
      }

      SetAmountText();
    }
    /// <summary>
    /// Opens the cashback dialog after the busy check.
    /// </summary>
    private void InfoButton_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      SetCashBack();
    }
    /// <summary>
    /// Starts a transaction of the selected type after the busy check and the password check for
    /// that type.
    /// </summary>
    private void GodkendButton_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPasswordForTransaction()) return;
      DoOverallTransaction();
    }

    /// <summary>
    /// Maps the selected TransType to its configured password group and asks CheckPassword. Post
    /// purchase and post refund share PostPurchaseRefundGroup. Any type not listed returns false,
    /// so neither the Godkend button nor the Return key starts it.
    /// </summary>
    private bool CheckPasswordForTransaction()
    {
      if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PURCHASE)
        return CheckPassword(ConfigurationParameters.PaymentPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_REFUND)
        return CheckPassword(ConfigurationParameters.RefundPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_CANCELLATION)
        return CheckPassword(ConfigurationParameters.CancellationPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_ORIGINAL_AUTH)
        return CheckPassword(ConfigurationParameters.AuthorisationPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_SUPP_AUTH)
        return CheckPassword(ConfigurationParameters.SuppAuthPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_CAPTURE)
        return CheckPassword(ConfigurationParameters.CapturePasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_REVERSAL_AUTH)
        return CheckPassword(ConfigurationParameters.CancelAuthPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_PURCHASE)
        return CheckPassword(ConfigurationParameters.PrePaymentPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_REFUND)
        return CheckPassword(ConfigurationParameters.PreReversalPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_ORIGINAL_AUTH)
        return CheckPassword(ConfigurationParameters.PreAuthPasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE)
        return CheckPassword(ConfigurationParameters.PrePaymentBarCodePasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_REFUND)
        return CheckPassword(ConfigurationParameters.PreReversalBarCodePasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_ORIGINAL_AUTH)
        return CheckPassword(ConfigurationParameters.PreAuthBarCodePasswordGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_POST_PURCHASE)
        return CheckPassword(ConfigurationParameters.PostPurchaseRefundGroup);
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_POST_REFUND)
        return CheckPassword(ConfigurationParameters.PostPurchaseRefundGroup);
      return false;
    }

    #endregion

    /// <summary>
    /// Chooses how to collect extra input before DoTransaction, based on TransType and the menu
    /// ticks. The order of the tests matters. Swipp and MobilePay both use
    /// FLX_TRANS_PREPAID_SCAN_PURCHASE, so they must be caught before the general scan branch.
    /// Capture with GratuityOnRefund must be tested before the general token branch, which also
    /// matches capture.
    /// </summary>
    private void DoOverallTransaction()
    {
      if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE && SwippMenuItem.IsChecked)
      {
        SetSwippParam();
      }
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE && MobilePayMenuItem.IsChecked)
      {
        SetMobilePayParam();
      }
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_ORIGINAL_AUTH ||
        ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE ||
        ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_REFUND)
      {
        // Scan authorisation, scan refund, and scan purchase without Swipp or MobilePay all ask
        // for a barcode.
        SetBarCodeParam();
      }
      else if (Command.GratuityOnRefund && ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_CAPTURE)
      {
        SetTokenParamAndGratuity();
      }
      else if (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_SUPP_AUTH ||
        ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_CAPTURE || ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_REVERSAL_AUTH ||
        ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_POST_PURCHASE ||
        ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_POST_REFUND)
      {
        // Supplementary authorisation, capture, authorisation reversal and post purchase/refund
        // ask for a stored token first.
        SetTokenParam();
      }
      else if (Command.GratuityOnRefund && (ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_REFUND || ConfigurationParameters.TransType == FLX_TRANSTYPE.FLX_TRANS_PREPAID_REFUND))
      {
        // Refund and prepaid refund ask for a gratuity only when GratuityOnRefund is set.
        // Otherwise they fall through to a plain transaction.
        SetGratuity();
      }
      else
      {
        DoTransaction();
      }
    }

    /// <summary>
    /// Final gate before the terminal call. It refuses, with a message box, once the demo count is
    /// reached or while the terminal state is CLOSED.
    /// </summary>
    internal void DoTransaction()
    {

      if (demoTransactions >= maxDemoTransactions)
      {
        MessageBox.Show("Transaktions limit ramt i DEMO version");
        return;
      }

      if (Command.TerminalState == TERMINALSTATE.CLOSED)
      {
        MessageBox.Show("Indlæs terminal for at lave en betaling.");
        return;
      }
      // Subscribing here and unsubscribing inside TransactionFinished, or here when the start
      // fails, ties each completion to one started transaction, so the demo counter rises once per
      // run. If the handler were never removed, a later transaction would add a second
      // subscription and count twice.
      Command.PointTerminalUsercontrol.TransactionFinished += TransactionFinished;
      // A false return from Command.DoTransaction is shown to the user as an input error.
      if (!Command.DoTransaction())
      {
        Command.PointTerminalUsercontrol.TransactionFinished -= TransactionFinished;
        MessageBox.Show("Fejl i input ved transaktion");
      }
    }

    /// <summary>
    /// Counts the finished run and detaches itself. It returns early only when both Result and
    /// Error are non-zero. Otherwise it waits three seconds and, when neither PWE file is
    /// configured, starts polling whether the card is still in the terminal.
    /// </summary>
    private void TransactionFinished(object sender, PointTerminal.FlexTransactionData e)
    {
      demoTransactions++;
      Command.PointTerminalUsercontrol.TransactionFinished -= TransactionFinished;

      if (e.Result != 0 && e.Error != 0)
        return;


      // This sleep blocks, for three seconds, whichever thread raised the event.
      Thread.Sleep(3000);
      if (ConfigurationParameters.PWECommandFile.Length == 0 && ConfigurationParameters.PWEAnswerFile.Length == 0)
      {
        CheckIfCardIsInTerminal();
      } 
    }

    /// <summary>
    /// Subscribes before starting the check, so a finish raised during the call is still handled.
    /// It unsubscribes when the check cannot be started.
    /// </summary>
    private void CheckIfCardIsInTerminal()
    {
      Logger.DoLog("CheckIfCardIsInTerminal");
      Command.PointTerminalUsercontrol.AdministrationFinished += CheckCardFinished;
      if (!Command.DoAdministrationCheckCard())
        Command.PointTerminalUsercontrol.AdministrationFinished -= CheckCardFinished;
    }

    /// <summary>
    /// Result 0 is treated as the card still being present: "HUSK KORT" is shown and the check
    /// starts again. This repeats until a check returns non-zero, which clears the text. Each round
    /// detaches first, so only one handler is attached at a time.
    /// </summary>
    private void CheckCardFinished(object sender, PointTerminal.FlexAdminData e)
    {
      Logger.DoLog("CheckCardFinished");
      Command.PointTerminalUsercontrol.AdministrationFinished -= CheckCardFinished;

      if (e.Result == 0)
      {
        SetDisplayInfoText("HUSK KORT");
        CheckIfCardIsInTerminal();
      }
      else
        SetDisplayInfoText("");
    }

    /// <summary>
    /// Sets the info label on the UI thread, so worker threads such as the card-swipe timer can
    /// call it.
    /// </summary>
    private void SetDisplayInfoText(String p)
    {
      this.Dispatcher.Invoke(new MyDelegate(delegate
      {
        DisplayInfoLabel.Content = p;
      }));
    }

    /// <summary>
    /// Appends one digit to the amount in minor units: 1234 and digit 5 give 12345, shown as
    /// 123,45. The test widens to ulong, so the multiplication cannot wrap before the comparison.
    /// The largest accepted value is 999999999 (9999999,99). A further digit shows a Danish "amount
    /// too high" message and leaves the amount unchanged.
    /// </summary>
    private void AddToAmount(uint p)
    {
      if (((ulong)Command.TransactionAmount * 10 + p) < 1000000000)
        Command.TransactionAmount = (Command.TransactionAmount * 10 + p);
      else
      {
        MessageBox.Show("Beløbet er for højt");
      }
      SetAmountText();
    }

    /// <summary>
    /// Shows the sum of transaction, cashback, fee, gratuity and VAT amounts as units and two
    /// decimals with a comma. Examples: 7 gives "0,07", 45 gives "0,45", and 12345 gives "123,45".
    /// </summary>
    private void SetAmountText()
    {
      UInt32 amount = Command.TransactionAmount + Command.CashbackAmount + Command.FeeAmount + Command.GratuityAmount + Command.VatAmount;
      if (amount < 10)
        AmountLabel.Content = "0,0" + amount;
      else if (amount < 100)
        AmountLabel.Content = "0," + amount;
      else
      {
        String amountStr = amount.ToString();
        AmountLabel.Content = amountStr.Substring(0, amountStr.Length - 2) + "," + amountStr.Substring(amountStr.Length - 2, 2);
      }

      // JPY and ISK are shown without the comma, and leading zeros are stripped. So "0,07" becomes
      // "7", "123,45" becomes "12345", and "0,00" becomes "" and then "0".
      if (ConfigurationParameters.Currency == FLX_CURR_CODES.JPY || ConfigurationParameters.Currency == FLX_CURR_CODES.ISK)
      {
        AmountLabel.Content = AmountLabel.Content.ToString().Replace(",", "");
        while (AmountLabel.Content.ToString().StartsWith("0") && AmountLabel.Content.ToString().Length > 0)
        {
          AmountLabel.Content = AmountLabel.Content.ToString().Substring(1);
        }
        if (AmountLabel.Content.ToString().Length == 0)
          AmountLabel.Content = "0";
      }
    }

    /// <summary>
    /// Returns true and shows a Danish "terminal in use, please wait" message when Command reports
    /// the terminal busy. Callers return at once on true.
    /// </summary>
    private bool TerminalInActionCheck()
    {
      if (Command.TerminalInUse.Equals(TERMINAL_IN_USE_STATE.IN_USE))
      {
        MessageBox.Show("Terminalen er i brug. Vent venligst.");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Rebuilds the info label with the headers of ticked MI items on the first line and the
    /// headers of ticked transaction-type items on the second. Several ticked items in one group
    /// are joined with no separator.
    /// </summary>
    private void SetTransactionInfo()
    {
      String infoText = "";
      MenuItem[] MIitems = {TransactionsDefaultMenuItem, TransactionsOnlineMenuItem, TransactionsOfflineMenuItem,
      TransactionsPINMenuItem, TransactionsSignatureMenuItem};
      foreach (var item in MIitems)
      {
        if (item.IsChecked)
          infoText += item.Header;
      }

      infoText += Environment.NewLine;

      MenuItem[] transTypeItems = {PaymentMenuItem, RefundMenuItem, CancellationMenuItem, OriginalAuthMenuItem,
      SuppAuthMenuItem, CaptupeAuthMenuItem, ReversalAuthMenuItem, PrepaidPurchaseMenuItem, PrepaidRefundMenuItem,
      PrepaidAuthMenuItem, PrepaidScanPurchaseMenuItem, PrepaidScanRefundMenuItem, PrepaidScanAuthMenuItem,
      PostPurchaseMenuItem, PostRefundMenuItem, SwippMenuItem, MobilePayMenuItem};
      foreach (var item in transTypeItems)
      {
        if (item.IsChecked)
          infoText += item.Header;
      }

      TransInfoLabel.Content = infoText;
    }
    #region Transaction Type

    /// <summary>
    /// Every MI handler follows this pattern. When the terminal is busy, it unticks the clicked
    /// item and stops. Otherwise it makes sure a transaction type is chosen, stores the mode in
    /// ConfigurationParameters.MI, unticks all MI items, ticks this one and refreshes the label.
    /// The default item maps to MI_PIN.
    /// </summary>
    private void TransactionsDefaultMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        TransactionsDefaultMenuItem.IsChecked = false;
        return;
      }
      SetDefaultTransactionType();
      ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_PIN;
      UncheckMIs();
      TransactionsDefaultMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern, storing MI_ONLINE.
    /// </summary>
    private void TransactionsOnlineMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        TransactionsOnlineMenuItem.IsChecked = false;
        return;
      }
      SetDefaultTransactionType();
      ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_ONLINE;
      UncheckMIs();
      TransactionsOnlineMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern, storing MI_OFFLINE.
    /// </summary>
    private void TransactionsOfflineMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        TransactionsOfflineMenuItem.IsChecked = false;
        return;
      }
      SetDefaultTransactionType();
      ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_OFFLINE;
      UncheckMIs();
      TransactionsOfflineMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern, storing MI_FORCED_PIN.
    /// </summary>
    private void TransactionsPINMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        TransactionsPINMenuItem.IsChecked = false;
        return;
      }
      SetDefaultTransactionType();
      ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_FORCED_PIN;
      UncheckMIs();
      TransactionsPINMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern, storing MI_FORCED_SIGNATURE.
    /// </summary>
    private void TransactionsSignatureMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        TransactionsSignatureMenuItem.IsChecked = false;
        return;
      }
      SetDefaultTransactionType();
      ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_FORCED_SIGNATURE;
      UncheckMIs();
      TransactionsSignatureMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// One-shot card check. It saves MI and transaction type, runs FLX_TRANS_CARDCHECK with MI_PIN
    /// and a zero amount, then restores both once DoOverallTransaction returns. The menu ticks are
    /// left as they were, and the keyed amount stays zero afterwards.
    /// </summary>
    private void TransactionsCardCheckMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      var tmp = ConfigurationParameters.MI;
      var tmpTransType = ConfigurationParameters.TransType;

      ConfigurationParameters.MI = FLX_MERCHANT_INITIATIVE.MI_PIN;
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_CARDCHECK;
      Command.TransactionAmount = 0;
      SetAmountText();
      DoOverallTransaction();

      ConfigurationParameters.MI = tmp;
      ConfigurationParameters.TransType = tmpTransType;
      SetTransactionInfo();
    }

    /// <summary>
    /// Unticks every MI item, including the card-check item, so the caller can tick a single one.
    /// </summary>
    private void UncheckMIs()
    {
      TransactionsDefaultMenuItem.IsChecked = false;
      TransactionsOnlineMenuItem.IsChecked = false;
      TransactionsOfflineMenuItem.IsChecked = false;
      TransactionsPINMenuItem.IsChecked = false;
      TransactionsSignatureMenuItem.IsChecked = false;
      TransactionsCardCheckMenuItem.IsChecked = false;
    }

    /// <summary>
    /// Every transaction-type handler follows this pattern. When the terminal is busy, it unticks
    /// the clicked item. Otherwise it makes sure an MI is ticked, sets TransType, unticks all type
    /// items, ticks this one and refreshes the label.
    /// </summary>
    private void PaymentMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PaymentMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PURCHASE;
      UnCheckTransTypes();
      PaymentMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern for FLX_TRANS_REFUND.
    /// </summary>
    private void RefundMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        RefundMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_REFUND;
      UnCheckTransTypes();
      RefundMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern for FLX_TRANS_CANCELLATION.
    /// </summary>
    private void CancellationMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        CancellationMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_CANCELLATION;
      UnCheckTransTypes();
      CancellationMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern for FLX_TRANS_ORIGINAL_AUTH.
    /// </summary>
    private void OriginalAuthMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        OriginalAuthMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_ORIGINAL_AUTH;
      UnCheckTransTypes();
      OriginalAuthMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern for FLX_TRANS_SUPP_AUTH.
    /// </summary>
    private void SuppAuthMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        SuppAuthMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_SUPP_AUTH;
      UnCheckTransTypes();
      SuppAuthMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same pattern for FLX_TRANS_CAPTURE.
    /// </summary>
    private void CaptupeAuthMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        CaptupeAuthMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_CAPTURE;
      UnCheckTransTypes();
      CaptupeAuthMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Runs an authorisation reversal immediately instead of selecting it. The type is set only for
    /// this call, its password group is checked, and MI and type are then restored with the item
    /// unticked. The earlier selection stays in force.
    /// </summary>
    private void ReversalAuthMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        ReversalAuthMenuItem.IsChecked = false;
        return;
      }
      var tmp = ConfigurationParameters.MI;
      var tmpTransType = ConfigurationParameters.TransType;

      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_REVERSAL_AUTH;
      if (CheckPasswordForTransaction())
        DoOverallTransaction();

      ConfigurationParameters.MI = tmp;
      ConfigurationParameters.TransType = tmpTransType;
      ReversalAuthMenuItem.IsChecked = false;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_PREPAID_PURCHASE.
    /// </summary>
    private void PrepaidPurchaseMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PrepaidPurchaseMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_PURCHASE;
      UnCheckTransTypes();
      PrepaidPurchaseMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_PREPAID_REFUND.
    /// </summary>
    private void PrepaidRefundMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PrepaidRefundMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_REFUND;
      UnCheckTransTypes();
      PrepaidRefundMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_PREPAID_ORIGINAL_AUTH.
    /// </summary>
    private void PrepaidAuthMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PrepaidAuthMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_ORIGINAL_AUTH;
      UnCheckTransTypes();
      PrepaidAuthMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_PREPAID_SCAN_PURCHASE without Swipp or MobilePay.
    /// </summary>
    private void PrepaidScanPurchaseMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PrepaidScanPurchaseMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE;
      UnCheckTransTypes();
      PrepaidScanPurchaseMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_PREPAID_SCAN_REFUND.
    /// </summary>
    private void PrepaidScanRefundMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PrepaidScanRefundMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_REFUND;
      UnCheckTransTypes();
      PrepaidScanRefundMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// The same one-shot pattern as the reversal, for a scan authorisation. The keyed amount is
    /// zeroed and redrawn first.
    /// </summary>
    private void PrepaidScanAuthMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PrepaidScanAuthMenuItem.IsChecked = false;
        return;
      }
      var tmp = ConfigurationParameters.MI;
      var tmpTransType = ConfigurationParameters.TransType;

      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_ORIGINAL_AUTH;
      Command.TransactionAmount = 0;
      SetAmountText();
      if (CheckPasswordForTransaction())
        DoOverallTransaction();

      ConfigurationParameters.MI = tmp;
      ConfigurationParameters.TransType = tmpTransType;
      PrepaidScanAuthMenuItem.IsChecked = false;
      SetTransactionInfo();
    }

    /// <summary>
    /// When no MI item is ticked, ticks the default one through its click handler, which also sets
    /// MI_PIN. The card-check item is not counted here.
    /// </summary>
    private void SetDefaultMI()
    {
      if (!TransactionsDefaultMenuItem.IsChecked && !TransactionsOnlineMenuItem.IsChecked &&
        !TransactionsOfflineMenuItem.IsChecked && !TransactionsPINMenuItem.IsChecked && !TransactionsSignatureMenuItem.IsChecked)
      {
        TransactionsDefaultMenuItem_Click(new object(), new RoutedEventArgs());
        Logger.DoLog("Setting default transaction type");
      }
    }

    /// <summary>
    /// When none of the 17 transaction-type items is ticked, selects payment through its click
    /// handler.
    /// </summary>
    private void SetDefaultTransactionType()
    {
      if (!PaymentMenuItem.IsChecked && !RefundMenuItem.IsChecked && !CancellationMenuItem.IsChecked &&
        !OriginalAuthMenuItem.IsChecked && !SuppAuthMenuItem.IsChecked && !CaptupeAuthMenuItem.IsChecked && !ReversalAuthMenuItem.IsChecked &&
        !PrepaidPurchaseMenuItem.IsChecked && !PrepaidRefundMenuItem.IsChecked && !PrepaidAuthMenuItem.IsChecked &&
        !PrepaidScanPurchaseMenuItem.IsChecked && !PrepaidScanRefundMenuItem.IsChecked && !PrepaidScanAuthMenuItem.IsChecked &&
        !PostPurchaseMenuItem.IsChecked && !PostRefundMenuItem.IsChecked && !SwippMenuItem.IsChecked && !MobilePayMenuItem.IsChecked)
      {
        PaymentMenuItem_Click(new object(), new RoutedEventArgs());
      }
    }

    /// <summary>
    /// Unticks all 17 transaction-type items and the card-check item.
    /// </summary>
    private void UnCheckTransTypes()
    {
      PaymentMenuItem.IsChecked = false;
      RefundMenuItem.IsChecked = false;
      CancellationMenuItem.IsChecked = false;
      OriginalAuthMenuItem.IsChecked = false;
      SuppAuthMenuItem.IsChecked = false;
      CaptupeAuthMenuItem.IsChecked = false;
      ReversalAuthMenuItem.IsChecked = false;
      PrepaidPurchaseMenuItem.IsChecked = false;
      PrepaidRefundMenuItem.IsChecked = false;
      PrepaidAuthMenuItem.IsChecked = false;
      PrepaidScanPurchaseMenuItem.IsChecked = false;
      PrepaidScanRefundMenuItem.IsChecked = false;
      PrepaidScanAuthMenuItem.IsChecked = false;
      PostPurchaseMenuItem.IsChecked = false;
      PostRefundMenuItem.IsChecked = false;
      SwippMenuItem.IsChecked = false;
      MobilePayMenuItem.IsChecked = false;
      TransactionsCardCheckMenuItem.IsChecked = false;
    }

    #endregion

    #region Administration

    #region Indstillinger

    #region Update Terminal

    /// <summary>
    /// Each administration handler checks that the terminal is idle before running one
    /// administration function. Where a password group is configured for that function, it also
    /// asks for that password first.
    /// </summary>
    private void RestartTerm(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_RESTARTTERMINAL);
    }

    /// <summary>
    /// Downloading parameters, TLC MDB, PAN, images, DCC rates and program each require their own
    /// configured password group.
    /// </summary>
    private void DownloadParam(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DownloadParamPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADPARAM);
    }

    private void DownloadTLCMDB(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DownloadTLCMDBPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADTLCMDB);
    }

    private void DownloadPAN(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DownloadPANPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADPAN);
    }

    private void DownloadBilleder(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DownloadBillederPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_DOWNLOAD_IMAGES);
    }

    private void DownloadDCCRates(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DownloadDCCSatserPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADDCCRATES);
    }

    private void DownloadProgram(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DownloadProgramPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADPROGRAM);
    }

    #endregion

    #region Rapport

    /// <summary>
    /// The end-of-day log requires the reconciliation password group.
    /// </summary>
    private void DagsAfslutningLog(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.ReconPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_ENDOFDAYLOG);
    }

    /// <summary>
    /// These reports need only the busy check.
    /// </summary>
    private void RapportTotaler(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_TOTALS);
    }

    private void RapportPCILog(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_LOG);
    }

    private void RapportDrikkepenge(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_GRATUITY_RECEIPT);
    }

    private void RapportFile5Status(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_FILE5STATUS);
    }

    private void RapportPCT(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_PCT);
    }

    private void RapportTCS(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_TCS);
    }

    private void RapportCVS(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_TPROPS_CVS);
    }
    private void RapportMSC(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_MSC);
    }
    private void ForrigeAfstemning(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_REPORT_OLDLOG);
    }

    /// <summary>
    /// Reconciliation items 0 to 12 each pass their index to DoAdministrationReconciliation.
    /// </summary>
    private void RapportAfstemning0(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(0);
    }
    private void RapportAfstemning1(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(1);
    }
    private void RapportAfstemning2(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(2);
    }
    private void RapportAfstemning3(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(3);
    }
    private void RapportAfstemning4(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(4);
    }
    private void RapportAfstemning5(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(5);
    }
    private void RapportAfstemning6(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(6);
    }
    private void RapportAfstemning7(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(7);
    }
    private void RapportAfstemning8(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(8);
    }
    private void RapportAfstemning9(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(9);
    }
    private void RapportAfstemning10(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(10);
    }
    private void RapportAfstemning11(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(11);
    }

    private void RapportAfstemning12(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministrationReconciliation(12);
    }

    private void RapportTeleDone(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_GETTELEDONE_SETTINGS);
    }

    private void RapportCTLS(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CTLS_REPORT);
    }

    private void RapportNetwork(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_NETWORK_REPORT);
    }

    private void RapportEventLog(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_SEND);

    }
    #endregion

    #region Settings

    /// <summary>
    /// Clock synchronisation, backlight and contrast items each run one administration function
    /// after the busy check, with no password.
    /// </summary>
    private void SettingsClockNets(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CLOCKSYNCPBS);
    }

    private void SettingsClockPoint(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CLOCKSYNCPOINT);
    }

    private void SettingsLysOn(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_BACKLIGHT_ON);
    }

    private void SettingsLysOff(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_BACKLIGHT_OFF);
    }

    private void SettingsContrastUp(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CONTRASTUP);
    }

    private void SettingsContrastDown(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CONTRASTDOWN);
    }

    /// <summary>
    /// Shows the batch-number dialog modally. The batch number is sent only when the dialog's
    /// second value is not null.
    /// </summary>
    private void SettingsBatchNumber(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.SetBatchNumberPasswordGroup)) return;
      SetBatchNumberWindow setBatchNumberWindow = new SetBatchNumberWindow();
      setBatchNumberWindow.ShowDialog();
      var currStr = setBatchNumberWindow.GetParams();
      if (currStr.Item2 != null)
        Command.DoAdministrationSetBatchNumber(currStr.Item1, currStr.Item2);
    }

    private void SettingsUpdatePSAM(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.UpdatePSAMPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_UPDATEPSAM);
    }

    private void SettingsUpdateSalt(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.UpdateSaltPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_UPDATESALT);
    }

    private void SettingsUpdateFee(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.UpdateFeeTablePasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_UPDATEFEETABLE);
    }

    private void SettingsDeleteEventLog(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.DeleteEventLogPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_DELETE);
    }

    private void SettingsGetIP(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_GETIP_SETTINGS);
    }

    /// <summary>
    /// After the modal dialog, nothing is sent unless SetIP is true. DHCP sends no values, STATIC
    /// passes the six values from the dialog, and any other mode sends nothing.
    /// </summary>
    private void SettingsSetIP(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.SetIPConfigurationPasswordGroup)) return;
      SetIPSettingsWindow ipSettingsWindow = new SetIPSettingsWindow();
      ipSettingsWindow.ShowDialog();
      var ipSettings = ipSettingsWindow.GetIPSettings();
      if (ipSettingsWindow.SetIP)
      {
        if (ipSettings.Item1 == IPCONFIG.DHCP)
          Command.DoAdministrationSetIpSettingsDHCP();
        else if (ipSettings.Item1 == IPCONFIG.STATIC)
          Command.DoAdministrationSetIpSettingsSTATIC(ipSettings.Item2, ipSettings.Item3, ipSettings.Item4,
                                                      ipSettings.Item5, ipSettings.Item6, ipSettings.Item7);
      }
    }

    /// <summary>
    /// Sends IP and port only when the dialog sets SetTeleDoneSettings. No password is asked.
    /// </summary>
    private void SettingsSetTeleDone(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      SetTeleDoneWindow setTeleDone = new SetTeleDoneWindow();
      setTeleDone.ShowDialog();
      if (setTeleDone.SetTeleDoneSettings)
        Command.DoAdministrationSetTeleDoneSettings(setTeleDone.IP, setTeleDone.Port);
    }

    #endregion

    private void SendLog(object sender, RoutedEventArgs e)
    {
        if (TerminalInActionCheck()) return;
        Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_SENDLOG);
    }

    private void AdviceForwarding(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_ADVICEFORWARDING);
    }

    /// <summary>
    /// Asks for group 3, which is none of 0, 1 or 2, so CheckPassword shows the prompt in every
    /// case.
    /// </summary>
    private void ClearDatastore(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(3)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CLEARDATASTORE);
    }

    private void RestoreTLCMDB(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      if (!CheckPassword(ConfigurationParameters.RestoreTLCMDBPasswordGroup)) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_RESTORETLCMDB);
    }

    private void CheckCard(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      Command.DoAdministration(FLX_ADMIN_FUNCTION.ADMIN_CHECK_CARD);
    }

    /// <summary>
    /// Sends the exclusion only when neither of the first two values equals UInt32.MaxValue, which
    /// is treated here as no value.
    /// </summary>
    private void ExcludeDataStoreWithStan(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;

      ExcludeDatastoreWithStanWindow excludeDatastoreWindow = new ExcludeDatastoreWithStanWindow();
      excludeDatastoreWindow.ShowDialog();
      var excludeParams = excludeDatastoreWindow.GetParams();
      if (excludeParams.Item1 != UInt32.MaxValue && excludeParams.Item2 != UInt32.MaxValue)
        Command.DoAdministrationExcludeDatastoreWithSTAN(excludeParams.Item1, excludeParams.Item2, excludeParams.Item3, excludeParams.Item4);
    }
    #endregion

    #region Transactions

    #region Prepaid

    /// <summary>
    /// Reads a barcode from a modal dialog into Command.BarCode. The transaction starts only when a
    /// barcode came back, and BarCode is cleared afterwards so later transactions do not carry it.
    /// </summary>
    private void SetBarCodeParam()
    {
      ScanBarCodeWindow sbcw = new ScanBarCodeWindow();
      sbcw.ShowDialog();
      Command.BarCode = sbcw.GetBarCode();
      if (Command.BarCode != null)
      {
        DoTransaction();
      }
      Command.BarCode = null;
    }

    #endregion

    #region Swipp

    /// <summary>
    /// The Swipp phone number from the dialog travels in Command.BarCode, with the same null check
    /// and clearing.
    /// </summary>
    private void SetSwippParam()
    {
      SwippTransactionWindow swippWindow = new SwippTransactionWindow();
      swippWindow.ShowDialog();
      Command.BarCode = swippWindow.GetSwippPhoneNumber();
      if (Command.BarCode != null)
      {
        DoTransaction();
      }
      Command.BarCode = null;
    }

    #endregion

    #region MobilePay

    /// <summary>
    /// MobilePay passes the fixed marker "mp:" in BarCode, with no dialog.
    /// </summary>
    private void SetMobilePayParam()
    {
      Command.BarCode = "mp:";
      DoTransaction();
      Command.BarCode = null;
    }

    #endregion

    #region Tokenpayments
    /// <summary>
    /// Token capture with gratuity. Once a token is chosen, the gratuity from the dialog is added
    /// to the displayed total before the transaction. UInt32.MaxValue from the dialog skips the
    /// transaction. Gratuity and token are reset afterwards in both cases.
    /// </summary>
    private void SetTokenParamAndGratuity()
    {
      if (SetToken())
      {
        GratuityWindow gw = new GratuityWindow();
        gw.ShowDialog();
        Command.GratuityAmount = gw.GetGratuity();
        if (Command.TokenPath != null && Command.GratuityAmount != UInt32.MaxValue)
        {
          SetAmountText();
          DoTransaction();
        }
        Command.GratuityAmount = 0;
        Command.TokenPath = null;
      }
    }

    /// <summary>
    /// Returns true only when the token dialog yields a path. Any exception while creating or
    /// showing the dialog shows "token transaction not possible" in Danish and returns false.
    /// </summary>
    private Boolean SetToken()
    {
      try
      {
        TokenWindow tokenWindow = new TokenWindow();
        tokenWindow.ShowDialog();
        Command.TokenPath = tokenWindow.GetSelectedToken();
        return (Command.TokenPath != null);
      }
      catch (Exception)
      {
        MessageBox.Show("Token transaktion ikke mulig");
      }
      return false;
    }

    /// <summary>
    /// Starts the transaction when a token was chosen, then clears TokenPath.
    /// </summary>
    private void SetTokenParam()
    {
      if (SetToken())
      {
        if (Command.TokenPath != null)
        {
          DoTransaction();
        }
        Command.TokenPath = null;
      }
    }
    #endregion

    #region Cashbak
    /// <summary>
    /// The cashback dialog is owned by this window. The amount is redrawn afterwards because the
    /// displayed total includes CashbackAmount.
    /// </summary>
    private void SetCashBack()
    {
      CashbackWindow cashbackWindow = new CashbackWindow { Owner = this };
      cashbackWindow.ShowDialog();
      SetAmountText();
    }
    #endregion

    #region Drikkepenge
    /// <summary>
    /// Gratuity for refunds. UInt32.MaxValue from the dialog skips the transaction, and the
    /// gratuity is reset to 0 afterwards either way.
    /// </summary>
    private void SetGratuity()
    {
      GratuityWindow gw = new GratuityWindow();
      gw.ShowDialog();
      Command.GratuityAmount = gw.GetGratuity();
      if (Command.GratuityAmount != UInt32.MaxValue)
      {
        SetAmountText();
        DoTransaction();
      }
      Command.GratuityAmount = 0;
    }
    #endregion
    #endregion

    #endregion

    #region Password

    /// <summary>
    /// Group 0 always passes. Group 1 passes without a prompt when no user password is set, and
    /// group 2 when no admin password is set. Every other case shows the dialog modally for that
    /// group and returns its verdict. For example, group 1 with a user password set prompts, and
    /// group 3 always prompts.
    /// </summary>
    private bool CheckPassword(UInt32 GroupLevel)
    {
      if ((GroupLevel == 2 && ConfigurationParameters.AdminPassword.Length == 0) ||
        (GroupLevel == 1 && ConfigurationParameters.UserPassword.Length == 0) ||
        (GroupLevel == 0))
      {
        return true;
      }

      PasswordWindow passwordWindow = new PasswordWindow();
      passwordWindow.SetCorrectText(GroupLevel);
      passwordWindow.ShowDialog();

      return passwordWindow.CorrectPassword(GroupLevel);
    }
    
    #endregion

    #region Port Menu

    /// <summary>
    /// Each port-menu handler pushes the current configuration through PrepareCommunication before
    /// its terminal call.
    /// </summary>
    private void ConnectTerminal_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      PrepareCommunication();
      Command.ConnectTerminal();
    }
    private void OpenTerminal_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      PrepareCommunication();
      Command.OpenTerminal();
    }
    private void CloseTerminal_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      PrepareCommunication();
      Command.CloseTerminal();
    }

    private void DisconnectTerminal_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck()) return;
      PrepareCommunication();
      Command.DisconnectTerminal();
    }

    /// <summary>
    /// Sends terminal settings first, then print settings, then the display window position.
    /// </summary>
    private void PrepareCommunication()
    {
      Command.SetTerminalConfiguration();
      Command.SetPrintConfiguration();
      Command.SetDisplayWindowsPosition();
    }

    #endregion

    #region KeyBoardPressed
    /// <summary>
    /// Keyboard entry mirrors the buttons. Ctrl alone is ignored. Ctrl+F12 ends the process at
    /// once, before the busy check and without unloading the terminal.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
        return;
      if (e.Key == Key.F12)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl)|| Keyboard.IsKeyDown(Key.RightCtrl))
        {
          Environment.Exit(0);
        }
      }
      // Every other key is ignored while the terminal is busy.
      if (TerminalInActionCheck()) return;
      if (e.Key == Key.D0 || e.Key == Key.NumPad0)
        AddToAmount(0);
      else if (e.Key == Key.D1 || e.Key == Key.NumPad1)
        AddToAmount(1);
      else if (e.Key == Key.D2 || e.Key == Key.NumPad2)
        AddToAmount(2);
      else if (e.Key == Key.D3 || e.Key == Key.NumPad3)
        AddToAmount(3);
      else if (e.Key == Key.D4 || e.Key == Key.NumPad4)
        AddToAmount(4);
      else if (e.Key == Key.D5 || e.Key == Key.NumPad5)
        AddToAmount(5);
      else if (e.Key == Key.D6 || e.Key == Key.NumPad6)
        AddToAmount(6);
      else if (e.Key == Key.D7 || e.Key == Key.NumPad7)
        AddToAmount(7);
      else if (e.Key == Key.D8 || e.Key == Key.NumPad8)
        AddToAmount(8);
      else if (e.Key == Key.D9 || e.Key == Key.NumPad9)
        AddToAmount(9);
      else if (e.Key == Key.Back)
      {
        // Drops the last digit of the keyed amount, so 1234 becomes 123. Unlike the Slet button,
        // it leaves the extras untouched.
        Command.TransactionAmount = (Command.TransactionAmount / 10);
        SetAmountText();
      }
      else if (e.Key == Key.Delete || e.Key == Key.Clear)
      {
        // Delete and Clear zero only the keyed amount, not the extras.
        Command.TransactionAmount = 0;
        SetAmountText();
      }
      else if (e.Key == Key.Return)
      {
        // Return behaves like the Godkend button.
        if (!CheckPasswordForTransaction()) return;
        DoOverallTransaction();
      }
      else if (e.Key == Key.Escape)
      {
        // Escape unloads the terminal and exits.
        Command.UnloadTerminalAndExitApplication();
      }
    }
    #endregion

    #region Close application
    /// <summary>
    /// Closing while the terminal is busy aborts the current operation and cancels the close. When
    /// the terminal state is CLOSED, the process ends at once. Otherwise the unload is started,
    /// given two seconds, and the process ends.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        Command.Abort();
        e.Cancel = true;
        return;
      }
      // The shared print window is hidden before the process ends.
      ScrPrintWindow.Hide();
      if (Command.TerminalState == TERMINALSTATE.CLOSED)
      {
        Environment.Exit(0);
      }
      else
      {
        Command.UnloadTerminalAndExitApplication();
        Thread.Sleep(2000);
        Environment.Exit(0);
      }
    }
    #endregion

    /// <summary>
    /// Copies the menu tick into Command.KeyEntryOn.
    /// </summary>
    private void KeyEntry_Click(object sender, RoutedEventArgs e)
    {
      Command.KeyEntryOn = KeyEntry.IsChecked;
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_POST_PURCHASE.
    /// </summary>
    private void PostPurchaseMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PostPurchaseMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_POST_PURCHASE;
      UnCheckTransTypes();
      PostPurchaseMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Same selection pattern for FLX_TRANS_POST_REFUND.
    /// </summary>
    private void PostRefundMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        PostRefundMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_POST_REFUND;
      UnCheckTransTypes();
      PostRefundMenuItem.IsChecked = true;
      SetTransactionInfo();
    }

    /// <summary>
    /// Swipp and MobilePay both set FLX_TRANS_PREPAID_SCAN_PURCHASE. DoOverallTransaction tells
    /// them apart by which item is ticked.
    /// </summary>
    private void SwippMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        SwippMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE;
      UnCheckTransTypes();
      SwippMenuItem.IsChecked = true;
      SetTransactionInfo();

    }

    private void MobilePayMenuItem_Click(object sender, RoutedEventArgs e)
    {
      if (TerminalInActionCheck())
      {
        MobilePayMenuItem.IsChecked = false;
        return;
      }
      SetDefaultMI();
      ConfigurationParameters.TransType = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE;
      UnCheckTransTypes();
      MobilePayMenuItem.IsChecked = true;
      SetTransactionInfo();
    }



    /// <summary>
    /// Adds four large red labels, "D", "E", "M" and "O", to buttonGrid. They sit at left margins
    /// of 266 to 270 and tops of 12, 97, 180 and 265, so they read top to bottom down the button
    /// area.
    /// </summary>
    private void AddDemoLabels()
    {
      Label lab = new Label();
      lab.Content = "D";
      lab.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
      lab.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      lab.Margin = new System.Windows.Thickness(270, 12, 0, 0);
      lab.FontSize = 36;
      lab.Foreground = new SolidColorBrush(Colors.Red);

      Label lab2 = new Label();
      lab2.Content = "E";
      lab2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
      lab2.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      lab2.Margin = new System.Windows.Thickness(270, 97, 0, 0);
      lab2.FontSize = 36;
      lab2.Foreground = new SolidColorBrush(Colors.Red);

      Label lab3 = new Label();
      lab3.Content = "M";
      lab3.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
      lab3.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      lab3.Margin = new System.Windows.Thickness(266, 180, 0, 0);
      lab3.FontSize = 36;
      lab3.Foreground = new SolidColorBrush(Colors.Red);

      Label lab4 = new Label();
      lab4.Content = "O";
      lab4.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
      lab4.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      lab4.Margin = new System.Windows.Thickness(268, 265, 0, 0);
      lab4.FontSize = 36;
      lab4.Foreground = new SolidColorBrush(Colors.Red);

      buttonGrid.Children.Add(lab);
      buttonGrid.Children.Add(lab2);
      buttonGrid.Children.Add(lab3);
      buttonGrid.Children.Add(lab4);
    }

  }
}
