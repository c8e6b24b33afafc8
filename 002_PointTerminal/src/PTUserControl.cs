/*
 * Drives a card terminal for a POS program through the FlexLayer driver binding. Setters store
 * print and connection settings or pass them straight to the driver. Long calls go through Run,
 * which admits one job at a time on a background thread, registers the driver callbacks on first
 * use, then raises the matching *Finished event. During a job the driver calls the private
 * callbacks, which read the request in data, write card, STAN and receipt fields into it, and poll
 * the display window for the clerk's answers. Receipt text collects in one locked buffer and goes
 * to the screen event, a Windows printer or a raw path.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace PointTerminal
{
    /// <summary>
    /// The POS program's access to the card terminal through the driver flxdrv.dll. Settings and
    /// queries answer at once; load, transaction, administration etc. run on a worker thread and
    /// report through their *Finished event, raised on that thread. The display window shows the
    /// terminal's texts and asks the clerk the driver's questions.
    /// </summary>
    public class PTUserControl
    {
        /// <summary>
        /// Raised from the worker thread that Run starts or from inside driver callbacks, never on
        /// the thread that started the job.
        /// </summary>
        public event EventHandler<FlexTransactionData> TransactionFinished;
        public event EventHandler<FlexAdminData> AdministrationFinished;
        public event EventHandler<FlexTermResult> LoadFinished;
        public event EventHandler<FlexTermResult> UnloadFinished;
        public event EventHandler<FlexTermResult> ConnectFinished;
        public event EventHandler<FlexTermResult> OpenFinished;
        public event EventHandler<FlexTermResult> CloseFinished;
        public event EventHandler<FlexTermResult> DisconnectFinished;
        public event EventHandler<FlexTerminalData> TerminalDataFinished;
        /// <summary>
        /// CardSwiped and AcceptCard are raised inside the card-data callback. An AcceptCard
        /// handler refuses the card by calling SetAcceptCardResult(false) before it returns,
        /// because the answer is read right after the event.
        /// </summary>
        public event EventHandler CardSwiped;
        public event EventHandler<CardDataEventArgs> AcceptCard;
        /// <summary>
        /// Raised only when the print type is SCREEN; with no subscriber the text is dropped.
        /// </summary>
        public event EventHandler<ReceiptStrImmediately> GetReceiptPrintImmediately;

        /// <summary>
        /// Used for every text file here: saved receipts, raw printer output and GetTokenInfo.
        /// </summary>
        private static readonly Encoding Latin9 = Encoding.GetEncoding(28605);

        // The DisplayWindow, held as object so this class also loads where WPF is missing (Mono);
        // only the Window* methods name its type.
        private object window;
        /// <summary>
        /// The question the window currently shows, so that WindowAsk changes the window state only
        /// on the first poll; MESSAGE means none.
        /// </summary>
        private DISPLAY_STATE asked = DISPLAY_STATE.MESSAGE;
        /// <summary>
        /// 1 while a job runs. Run claims it atomically, so a second start returns false rather
        /// than waiting. The worker sets it back to 0 before the finished action.
        /// </summary>
        private int busy;
        /// <summary>
        /// Set once all fourteen callbacks are registered, on the first job's worker thread.
        /// </summary>
        private bool registered;
        /// <summary>
        /// Passed to flxConnect by LoadTerminal and ConnectTerminal.
        /// </summary>
        private int licence;

        /// <summary>
        /// deleteToken removes a token file once its bytes are handed to the driver; saveReceipts
        /// writes each finished receipt under Kvitteringer.
        /// </summary>
        private bool deleteToken, saveReceipts;
        private PRINT_TYPE printType = PRINT_TYPE.SCREEN;
        private string printer = "", font = "Consolas", printHeader = "", printFooter = "";
        private int fontStyle;
        private uint fontSize = 10, printTop, printLeft;

        /// <summary>
        /// Names the ';'-separated fields of binary receipts. It is empty until a load or open
        /// succeeds, so a binary receipt that comes earlier fills nothing.
        /// </summary>
        private string[] extLabels = new string[0];
        /// <summary>
        /// Replaced by a new object on each read, so an instance passed to an earlier event is
        /// never changed afterwards.
        /// </summary>
        private FlexTerminalData terminalData = new FlexTerminalData();
        // Receipt text of the running job; the part up to printed has been printed.
        private readonly StringBuilder receipt = new StringBuilder();
        /// <summary>
        /// Example: with 120 characters buffered and printed at 80, Flush prints characters 80 to
        /// 119 and sets printed to 120.
        /// </summary>
        private int printed;

        // The running transaction and what the driver asks for while it runs.
        private FlexTransactionData data = new FlexTransactionData();
        /// <summary>
        /// Kept apart from data only so SetExtendedAmount can answer FLX_AMOUNT_VAT.
        /// </summary>
        private uint vat;
        /// <summary>
        /// File whose bytes PutToken hands to the driver; null or empty sends no token.
        /// </summary>
        private string tokenPath;
        /// <summary>
        /// Reset to true before AcceptCard is raised, so a card is accepted unless a handler
        /// refuses it.
        /// </summary>
        private bool acceptCard;

        /// <summary>
        /// When window creation fails, window stays null, every Window* call is skipped, and the
        /// driver's questions get the no-window defaults.
        /// </summary>
        public PTUserControl()
        {
            try
            {
                CreateWindow();
            }
            catch (Exception)
            {
                // No WPF here (Mono): the terminal runs without the display window.
            }
        }

        #region Configuration

        /// <summary>
        /// The token and receipt flags are stored even when the driver call fails. The result is
        /// true only when flxSetConfiguration returns SUCCESS. The trace level is set first, so it
        /// applies to the configuration call.
        /// </summary>
        public bool SetTerminalConfiguration(int terminalType, int comType, string portOrIp, uint baudOrPort, int traceLevel, bool deleteToken, bool saveReceipts)
        {
            this.deleteToken = deleteToken;
            this.saveReceipts = saveReceipts;
            try
            {
                FlexLayer.flxSetTrace((FLX_TRACE_LEVEL)traceLevel);
                return FlexLayer.flxSetConfiguration((int)CONF_E.CONF_PARAM, comType, portOrIp, (int)baudOrPort) == RETURN_VALUES.SUCCESS;
            }
            catch (Exception)
            {
                // The driver could not be loaded.
                return false;
            }
        }

        /// <summary>
        /// The driver's result and any exception are ignored.
        /// </summary>
        public void SetReceiptWidth(uint width)
        {
            try
            {
                FlexLayer.flxSetConfiguration((int)CONF_E.CONF_RECEIPT_WIDTH, 0, "", (int)width);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Switches to WINDOWS printing even when the printer is unknown; the return value only
        /// reports whether the named printer is valid.
        /// </summary>
        public bool SetWindowsPrintConfiguration(string printer, string font, int style, uint size, uint top, uint left)
        {
            this.printer = printer;
            this.font = font;
            fontStyle = style;
            fontSize = size;
            printTop = top;
            printLeft = left;
            printType = PRINT_TYPE.WINDOWS;
            return new PrinterSettings { PrinterName = printer }.IsValid;
        }

        /// <summary>
        /// Raw printing writes the receipt text to the printer's path (a port, share or capture file).
        /// </summary>
        public bool SetRawPrintConfiguration(string printer, int type)
        {
            this.printer = printer;
            printType = (PRINT_TYPE)type;
            // The type is stored even when this returns false. Print treats every type other than
            // SCREEN and WINDOWS as a raw path.
            return printType >= PRINT_TYPE.RAW_EPSON && printer.Length > 0;
        }

        /// <summary>
        /// Receipts are handed to the POS to show (GetReceiptPrintImmediately).
        /// </summary>
        public bool SetRawPrintConfiguration(string printer)
        {
            this.printer = printer;
            printType = PRINT_TYPE.SCREEN;
            return true;
        }

        public bool SetDisplayWindowPosition(uint top, uint left)
        {
            // Static fields, so the position is shared by every PTUserControl in the process.
            ConfigurationParameters.PTDisplayWindowPositionTop = top;
            ConfigurationParameters.PTDisplayWindowPositionLeft = left;
            return true;
        }

        /// <summary>
        /// The value handed to the driver on connect.
        /// </summary>
        public void SetLicense(int licence)
        {
            this.licence = licence;
        }

        public void SetPrintHeader(string text)
        {
            // The header ends in a newline and the footer starts with one, and both wrap each
            // Print call rather than once per receipt; empty text adds nothing.
            printHeader = text.Length > 0 ? text + "\n" : "";
        }

        public void SetPrintFooter(string text)
        {
            printFooter = text.Length > 0 ? "\n" + text : "";
        }

        #endregion

        #region Queries

        public string GetFlexDriverVersion()
        {
            // Looks only for flxdrv.dll in the application base directory and returns "" when it
            // is missing.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flxdrv.dll");
            return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : "";
        }

        public string GetPointTerminalVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// The contents of a token file the driver handed over (GetToken).
        /// </summary>
        public string GetTokenInfo(string path)
        {
            return File.ReadAllText(path, Latin9);
        }

        /// <summary>
        /// The terminal's record of a transaction: amount, numeric currency, type, authorisation
        /// code, STAN; "0","0" when the terminal does not know the STAN.
        /// </summary>
        public unsafe Tuple<string, string, string, string, string> GetTransactionResult(int stan)
        {
            // The STAN goes in as six zero-padded digits, so 42 becomes "000042"; at most 19
            // characters are copied. The driver's return code is ignored.
            STAN refStan = new STAN();
            DC_RESULT result = new DC_RESULT();
            string text = stan.ToString("D6");
            for (int i = 0; i < text.Length && i < 19; i++)
                refStan.data[i] = (byte)text[i];
            FlexLayer.flxGetDCProperties((int)FLX_ADMIN_FUNCTION.ADMIN_GET_DC_PROPERTIES_STAN, ref refStan, &result);
            // Four commas are appended so that f[0] to f[4] always exist. An answer "0,0" gives
            // ("0","0","","","").
            string[] f = (new string(result.data) + ",,,,").Split(',');
            return Tuple.Create(f[0], f[1], f[2], f[3], f[4]);
        }

        public int DropIP(string ip, string ident, int toDo)
        {
            return FlexLayer.flxDropIp(ip, ident, toDo);
        }

        #endregion

        #region Receipts

        /// <summary>
        /// Adds a receipt text from the POS interface to the receipt that is printed next.
        /// </summary>
        public void SetInterfaceReceipt(string text)
        {
            // Printed by the next Flush, which means ForcePrint or the end of a job.
            lock (receipt) receipt.Append(text);
        }

        /// <summary>
        /// Prints the receipt text not printed yet at once.
        /// </summary>
        public void ForcePrint()
        {
            // Also called from PrintReceipt during a job. There busy is 1, so the buffer is kept
            // and EndReceipt can still save the whole receipt.
            Flush(true);
            // Outside a driver job the printed text is not part of the next job's receipt.
            if (busy == 0) lock (receipt) { receipt.Clear(); printed = 0; }
        }

        private void Flush(bool immediately)
        {
            lock (receipt)
            {
                // Printing happens while the lock is held, so a slow printer or screen handler
                // holds up other appends until it finishes.
                if (receipt.Length > printed) Print(receipt.ToString(printed, receipt.Length - printed), immediately);
                printed = receipt.Length;
            }
        }

        // A printer fault is traced; it does not change the result of the driver's job.
        private void Print(string text, bool immediately)
        {
            text = printHeader + text + printFooter;
            try
            {
                // SCREEN goes to the event, WINDOWS to PrintWindows, and any other type appends
                // the text and a newline to the printer path.
                if (printType == PRINT_TYPE.SCREEN)
                {
                    if (GetReceiptPrintImmediately != null) GetReceiptPrintImmediately(this, new ReceiptStrImmediately { Receipt = text, PrintImmediately = immediately });
                }
                else if (printType == PRINT_TYPE.WINDOWS)
                    PrintWindows(text);
                else
                    File.AppendAllText(printer, text + "\n", Latin9);
            }
            catch (Exception e)
            {
                // Any exception from the printer or the event handler ends up here and is not
                // passed on.
                Trace.WriteLine("PointTerminal: " + e);
            }
        }

        private void PrintWindows(string text)
        {
            PrintDocument document = new PrintDocument();
            document.PrinterSettings.PrinterName = printer;
            // FONTSTYLE has KURSIV = 1 and FED = 2, System.Drawing.FontStyle Bold = 1 and Italic = 2.
            FontStyle style = (FontStyle)(((fontStyle & 1) << 1) | ((fontStyle & 2) >> 1));
            // Example of the swap above: fontStyle 1 becomes Italic and 3 stays Bold|Italic. The
            // whole text is drawn with one DrawString call on the first page.
            document.PrintPage += (s, e) => e.Graphics.DrawString(text, new Font(font, fontSize, style), Brushes.Black, printLeft, printTop);
            document.Print();
        }

        /// <summary>
        /// Prints what is left of the job's receipt and saves all of it as Kvitteringer/name.txt
        /// (admin receipts as Adm-n.txt), then starts a new receipt.
        /// </summary>
        private void EndReceipt(string name)
        {
            // Prints the tail with immediately false. The buffer is cleared whether or not a file
            // is saved. Paths are relative to the current directory.
            Flush(false);
            lock (receipt)
            {
                if (saveReceipts && receipt.Length > 0)
                {
                    Directory.CreateDirectory("Kvitteringer");
                    // Example: with Adm-1 and Adm-2 already present, the next admin receipt is
                    // Adm-3.
                    if (name == null) name = "Adm-" + (Directory.GetFiles("Kvitteringer", "Adm-*").Length + 1);
                    File.WriteAllText("Kvitteringer/" + name + ".txt", receipt.ToString(), Latin9);
                }
                receipt.Clear();
                printed = 0;
            }
        }

        #endregion

        #region Terminal

        public void LoadTerminal()
        {
            // If a job is already running, nothing starts and no event is raised; the same holds
            // for the other void job methods.
            Run(null, () =>
            {
                uint r = (uint)FlexLayer.flxConnect(licence);
                // If open fails, the driver is disconnected again and open's code is returned.
                // Example: connect 0 and open 5 disconnect, return 5 and raise no
                // TerminalDataFinished.
                if (r == 0 && (r = (uint)FlexLayer.flxOpen()) != 0) FlexLayer.flxDisconnect();
                if (r == 0) ReadTerminalData();
                return r;
            }, r =>
            {
                // TerminalDataFinished comes before LoadFinished, so the properties are in place
                // when load is reported.
                if (r == 0 && TerminalDataFinished != null) TerminalDataFinished(this, terminalData);
                if (LoadFinished != null) LoadFinished(this, new FlexTermResult { Result = r });
                if (window != null) WindowLoaded(r == 0);
            });
        }

        public void UnloadTerminal()
        {
            Run(null, () =>
            {
                // Close's result is ignored; the result reported is disconnect's.
                FlexLayer.flxClose();
                return (uint)FlexLayer.flxDisconnect();
            }, r => { if (UnloadFinished != null) UnloadFinished(this, new FlexTermResult { Result = r }); });
        }

        public void ConnectTerminal()
        {
            Run(null, () => (uint)FlexLayer.flxConnect(licence),
                r => { if (ConnectFinished != null) ConnectFinished(this, new FlexTermResult { Result = r }); });
        }

        public void OpenTerminal()
        {
            Run(null, () =>
            {
                uint r = (uint)FlexLayer.flxOpen();
                // Properties are re-read after each successful open, which replaces terminalData
                // and extLabels.
                if (r == 0) ReadTerminalData();
                return r;
            }, r =>
            {
                if (r == 0 && TerminalDataFinished != null) TerminalDataFinished(this, terminalData);
                if (OpenFinished != null) OpenFinished(this, new FlexTermResult { Result = r });
            });
        }

        public void CloseTerminal()
        {
            Run(null, () => (uint)FlexLayer.flxClose(),
                r => { if (CloseFinished != null) CloseFinished(this, new FlexTermResult { Result = r }); });
        }

        public void DisconnectTerminal()
        {
            Run(null, () => (uint)FlexLayer.flxDisconnect(),
                r => { if (DisconnectFinished != null) DisconnectFinished(this, new FlexTermResult { Result = r }); });
        }

        private void ReadTerminalData()
        {
            uint error = 0;
            // Three calls return the labels (';'), the extended labels (';') and the values (',').
            // error is overwritten by each call and not read.
            string[] labels = FlexLayer.TerminalProperties(FLX_PROPSCOMMAND.ADMIN_PROPS_GET_LABELS, "", ref error).Split(';');
            extLabels = FlexLayer.TerminalProperties(FLX_PROPSCOMMAND.ADMIN_PROPS_GET_EXT_LABELS, "", ref error).Split(';');
            terminalData = new FlexTerminalData();
            Fill(terminalData, "", labels, FlexLayer.TerminalProperties(FLX_PROPSCOMMAND.ADMIN_PROPS_GET, "", ref error).Split(','));
        }

        /// <summary>
        /// Sets each property of target named prefix + a driver label ('_' and case aside) to the
        /// value in the label's place.
        /// </summary>
        private static void Fill(object target, string prefix, string[] names, string[] values)
        {
            // Pairs stop at the shorter array and the first matching property wins. Example: label
            // "TERMINAL_ID" or "terminalid" fills TERMINALID; with prefix "Binary", "STAN" fills
            // BinaryStan. Labels with no match are skipped.
            for (int i = 0; i < names.Length && i < values.Length; i++)
            {
                PropertyInfo p = target.GetType().GetProperties().FirstOrDefault(x => string.Equals(x.Name.Replace("_", ""),
                    prefix + names[i].Trim().Replace("_", ""), StringComparison.OrdinalIgnoreCase));
                if (p != null) p.SetValue(target, values[i]);
            }
        }

        /// <summary>
        /// Starts work on a worker thread unless a job runs already, then raises finished with the
        /// driver's result (CONNECT_SYSTEM_ERROR when the driver could not be called). state is the
        /// display state of a transaction (MESSAGE) or admin function (RECONCILATION), else null.
        /// </summary>
        private bool Run(DISPLAY_STATE? state, Func<uint> work, Action<uint> finished)
        {
            // Claims busy from 0 to 1 atomically; if it was already 1, the call returns false and
            // nothing is started.
            if (Interlocked.CompareExchange(ref busy, 1, 0) != 0) return false;
            // Cleared for each job, so an Abort from an earlier job does not cancel this one.
            FlexLayer.abort_transaction_selected = 0;
            if (window != null) WindowStart(state ?? DISPLAY_STATE.SHOW);
            new Thread(() =>
            {
                uint result;
                try
                {
                    // Registration runs inside the try, so a driver that fails to load is reported
                    // as CONNECT_SYSTEM_ERROR.
                    if (!registered) RegisterCallbacks();
                    result = work();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("PointTerminal: " + ex);
                    // Example: a missing flxdrv makes the first call throw, and the finished event
                    // gets CONNECT_SYSTEM_ERROR.
                    result = (uint)RETURN_VALUES.CONNECT_SYSTEM_ERROR;
                }
                // Cleared before finished, so an event handler can start the next job right away.
                busy = 0;
                // A failed load, connect etc. leaves the driver's last message showing.
                if (window != null && (state != null || result == 0)) WindowEnd();
                finished(result);
            }) { IsBackground = true }.Start();
            return true;
        }

        #endregion

        #region Transaction and administration

        public bool Transaction(int type, uint amount, uint fee, uint gratuity, uint vat, uint cashback, int currency, int mi, string barcode, bool keyEntry, string tokenPath, uint refNo, string authCode)
        {
            // A new object per call, so each TransactionFinished carries its own instance.
            FlexTransactionData d = new FlexTransactionData
            {
                Amount = amount, AmountFee = fee, AmountGratuity = gratuity, AmountCashback = cashback, Currency = currency,
                TransType = type, MI = mi, BarCode = barcode ?? "", AuthCode = authCode ?? "", RefNr = refNo, Password = ""
            };
            uint error = 0;
            return Run(DISPLAY_STATE.MESSAGE, () =>
            {
                // data is replaced only once the job has started. A refused start therefore leaves
                // the running job's data alone, and this job's callbacks write into d.
                data = d;
                this.vat = vat;
                this.tokenPath = tokenPath;
                // Key entry ORs the manual flag onto the type the POS gave.
                FLX_TRANSTYPE transType = (FLX_TRANSTYPE)type | (keyEntry ? FLX_TRANSTYPE.FLX_TRANS_MANUALLY : 0);
                uint r = (uint)FlexLayer.flxCardTransaction(transType, amount, (FLX_CURR_CODES)currency, (FLX_MERCHANT_INITIATIVE)mi, refNo, ref error);
                // Example: with no early STAN/PAN callback, the binary receipt's STAN names the
                // receipt. If neither is known, the file is ID-.txt.
                if (d.STAN == null) d.STAN = d.BinaryStan;
                EndReceipt("ID-" + d.STAN);
                return r;
            }, r =>
            {
                // error is written by the driver on the worker thread and read here after the call
                // has returned.
                d.Result = r;
                d.Error = error;
                if (TransactionFinished != null) TransactionFinished(this, d);
            });
        }

        public bool Administration(int function)
        {
            return Administration((FLX_ADMIN_FUNCTION)function, FLX_PROPSCOMMAND.ADMIN_PROPS_NONE, null);
        }

        public bool AdministrationSetBatchNumber(int currency, string batch)
        {
            // Example: currency 208 and batch "12" give "208,12".
            return Administration(FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS, FLX_PROPSCOMMAND.ADMIN_PROPS_SET, currency + "," + batch);
        }

        // The driver takes "stan,file_id,file_type,psam_sub".
        public bool AdministrationExcludeDatastoreWithSTAN(uint psamSlot, uint fileId, uint fileType, uint stan)
        {
            // The string order (stan, file id, file type, slot) differs from the parameter order.
            return Administration(FLX_ADMIN_FUNCTION.ADMIN_EXCLUDE_DATASTORE_RECORD_WITH_STAN, FLX_PROPSCOMMAND.ADMIN_PROPS_SET, stan + "," + fileId + "," + fileType + "," + psamSlot);
        }

        public bool AdministrationIPSettingsDHCP()
        {
            // Six empty fields select DHCP.
            return Administration(FLX_ADMIN_FUNCTION.ADMIN_SETIP_SETTINGS, FLX_PROPSCOMMAND.ADMIN_PROPS_SETIP_SETTINGS, ",,,,,");
        }

        public bool AdministrationIPSettingsSTATIC(string ip, string subnet, string gateway, string dns1, string dns2, string domain)
        {
            return Administration(FLX_ADMIN_FUNCTION.ADMIN_SETIP_SETTINGS, FLX_PROPSCOMMAND.ADMIN_PROPS_SETIP_SETTINGS, string.Join(",", ip, subnet, gateway, dns1, dns2, domain));
        }

        public bool AdministrationGetAdviceReconciliation(uint daysBack)
        {
            return Administration(FLX_ADMIN_FUNCTION.ADMIN_GETADVICERECON, FLX_PROPSCOMMAND.ADMIN_PROPS_SET, daysBack.ToString());
        }

        public bool AdministrationSetTeleDoneSettings(string ip, string port)
        {
            return Administration(FLX_ADMIN_FUNCTION.ADMIN_SETTELEDONE_SETTINGS, FLX_PROPSCOMMAND.ADMIN_PROPS_SETTELEDONE_SETTINGS, ip + "," + port);
        }

        /// <summary>
        /// Hands the parameters to the driver (a props set command) and runs the admin function.
        /// </summary>
        private bool Administration(FLX_ADMIN_FUNCTION function, FLX_PROPSCOMMAND command, string parameters)
        {
            uint error = 0;
            return Run(DISPLAY_STATE.RECONCILATION, () =>
            {
                // The parameters are set before the admin function runs. The props result is
                // ignored and error is then overwritten by flxAdministration.
                if (parameters != null) FlexLayer.TerminalProperties(command, parameters, ref error);
                uint r = (uint)FlexLayer.flxAdministration(function, ref error);
                // A null name saves the receipt as the next Adm-n.
                EndReceipt(null);
                return r;
            }, r => { if (AdministrationFinished != null) AdministrationFinished(this, new FlexAdminData { Result = r, Error = error }); });
        }

        public void Abort()
        {
            // Only raises the flag; the driver sees it when it polls the abort callback, and the
            // next Run clears it.
            FlexLayer.abort_transaction_selected = 1;
        }

        public void SetAcceptCardResult(bool accept)
        {
            // Has effect only while an AcceptCard handler runs, because the card-data callback
            // sets it to true just before.
            acceptCard = accept;
        }

        #endregion

        #region Driver callbacks

        private void RegisterCallbacks()
        {
            // FlexLayer.InitCallback keeps each delegate in its list, so these instance delegates
            // stay alive for as long as the driver may call them.
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, new FlexLayer.DisplayStatusDelegate(DisplayStatus));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_PRINT_RECEIPT, new FlexLayer.PrintReceiptDelegate(PrintReceipt));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_ABORT, new FlexLayer.PcbAbortDelegate(FlexLayer.PcbAbort));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_SET_CARDDATA, new FlexLayer.SetCarddataDelegate(SetCardData));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_EARLY_STAN_PAN, new FlexLayer.BStrDelegate(EarlyStanPan));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_GET_BINARY_RECEIPT, new FlexLayer.BStrDelegate(GetBinaryReceipt));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_VERSIGCONFIRM, new FlexLayer.PcbVerSigConfirmDelegate(VerSigConfirm));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_MENU, new FlexLayer.PcbMenuDelegate(Menu));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_MENURESULT, new FlexLayer.PcbMenuResultDelegate(MenuResult));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_STOPLIST, new FlexLayer.PcbStopListDelegate(StopList));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_SET_EXTENDED_AMOUNT, new FlexLayer.PcbSetExtendedAmountDelegate(SetExtendedAmount));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_PUT_SCAN_BAR_CODE, new FlexLayer.PcbPutScanBarCode(PutScanBarCode));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_GET_TOKEN, new FlexLayer.PcbGetTokenDelegate(GetToken));
            FlexLayer.InitCallback(FLX_CALLBACK.FLX_CALLBACK_PUT_TOKEN, new FlexLayer.PcbPutTokenDelegate(PutToken));
            registered = true;
        }

        private void DisplayStatus(string text, int line)
        {
            // Without a window the driver's texts are dropped.
            if (window != null) WindowText(text, line);
        }

        /// <summary>
        /// Status 2: the receipt is printed at once (e.g. for the signature); the rest is printed
        /// when the job ends.
        /// </summary>
        private void PrintReceipt(int status, string text, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc)
        {
            // Status 2 prints at once through ForcePrint; because busy is 1, the text stays in the
            // buffer for EndReceipt to save.
            lock (receipt) receipt.Append(text);
            if (status == 2) ForcePrint();
            rc = FLX_RECEIPT_CALLBACK_RETURN_VALUE.FLX_RECEIPT_OK;
        }

        /// <summary>
        /// "PAN,circuit[,hash1..hash10]": the POS may refuse the card (AcceptCard).
        /// </summary>
        private void SetCardData(string card, FLX_CARDTYPE cardType, ref FLX_CARDNUMBER_CMD rc)
        {
            // Eleven commas make f[0] to f[11] always exist; fields past the twelfth are ignored.
            // Example: "1234,5" gives PAN "1234", CRC "5" and empty hashes.
            string[] f = (card + ",,,,,,,,,,,").Split(',');
            data.PAN = f[0];
            data.CRC = f[1];
            data.Hash1 = f[2]; data.Hash2 = f[3]; data.Hash3 = f[4]; data.Hash4 = f[5]; data.Hash5 = f[6];
            data.Hash6 = f[7]; data.Hash7 = f[8]; data.Hash8 = f[9]; data.Hash9 = f[10]; data.Hash10 = f[11];
            // CardSwiped is raised before AcceptCard.
            if (CardSwiped != null) CardSwiped(this, EventArgs.Empty);
            acceptCard = true;
            if (AcceptCard != null) AcceptCard(this, new CardDataEventArgs
            {
                CardNumber = f[0], CardGroup = f[1], CardType = cardType.ToString(),
                Hash1 = f[2], Hash2 = f[3], Hash3 = f[4], Hash4 = f[5], Hash5 = f[6],
                Hash6 = f[7], Hash7 = f[8], Hash8 = f[9], Hash9 = f[10], Hash10 = f[11]
            });
            rc = acceptCard ? FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_OK : FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_NOTOK;
        }

        // "PAN;STAN" as soon as the terminal has given the transaction its number.
        private void EarlyStanPan(string text)
        {
            // Example: "1234;000042" gives PAN "1234" and STAN "000042". Without ';', i is -1, so
            // PAN is "" and STAN is the first six characters. STAN is never longer than six
            // characters.
            int i = text.IndexOf(';');
            data.PAN = text.Substring(0, Math.Max(i, 0));
            data.STAN = text.Substring(i + 1, Math.Min(6, text.Length - i - 1));
        }

        // The transaction's fields, ';'-separated, named by the driver's extended labels.
        private void GetBinaryReceipt(string text)
        {
            // Fills Binary* properties by extended label and copies the time into DTHR.
            string[] values = text.Split(';');
            Fill(data, "Binary", extLabels, values);
            data.DTHR = data.BinaryTransactionTime;
            int tcc = Array.IndexOf(extLabels, "TCC");
            if (tcc >= 0 && tcc < values.Length) data.TCC = values[tcc];
        }

        private void VerSigConfirm(ref FLX_SIGNATURE rc)
        {
            // With no window the answer is NEJ, so the signature is refused. While the clerk has
            // not answered, SIGNATURE_NOTKNOWNYET tells the driver to ask again.
            DISPLAY_ANSWER answer = window != null ? WindowAsk(DISPLAY_STATE.VERIFYSIGNATURE) : DISPLAY_ANSWER.NEJ;
            rc = answer == DISPLAY_ANSWER.JA ? FLX_SIGNATURE.SIGNATURE_OK : answer == DISPLAY_ANSWER.NEJ ? FLX_SIGNATURE.SIGNATURE_NOTOK : FLX_SIGNATURE.SIGNATURE_NOTKNOWNYET;
        }

        private void Menu(char command, int timeout, char lines, string menuLines)
        {
            // The lines go into a static field where the window can read them; the window is
            // switched to MENU on the first call.
            FlexLayer.menuLinesData = menuLines;
            if (window != null) WindowAsk(DISPLAY_STATE.MENU);
        }

        // rc 0 while the clerk has not answered, 1 with the line chosen (from 1) in res, -1 for none.
        private void MenuResult(ref int rc, ref int res)
        {
            DISPLAY_ANSWER answer = window != null ? WindowAsk(DISPLAY_STATE.MENU) : DISPLAY_ANSWER.NEJ;
            res = answer == DISPLAY_ANSWER.JA ? menuSelection : 0;
            rc = answer == DISPLAY_ANSWER.IKKEKLARENDNU ? 0 : res > 0 ? 1 : -1;
        }

        // The authorisation code as "cccccc,ss": the POS's code, else the clerk's answer.
        private void StopList(ref string code, ref int rc)
        {
            // A code from the POS is padded to six characters: "123" gives "123   ,00". With the
            // window, WindowAsk stores the clerk's code in authorisation. Any answer other than
            // JA, including not yet answered, gives rc 0 and leaves code unchanged.
            DISPLAY_ANSWER answer = DISPLAY_ANSWER.JA;
            if (data.AuthCode.Length > 0)
                authorisation = data.AuthCode.PadRight(6) + ",00";
            else if (window != null)
                answer = WindowAsk(DISPLAY_STATE.AUTHORIZATIONCODE);
            else
                authorisation = "      ,00";
            rc = answer == DISPLAY_ANSWER.JA ? 1 : 0;
            if (rc == 1) code = authorisation;
        }

        private void SetExtendedAmount(ref uint value, FLX_AMOUNT_TYPE type, ref FLX_CURR_CODES currencyCode)
        {
            // The currency is always the transaction's. An amount type not listed gets 0.
            currencyCode = (FLX_CURR_CODES)data.Currency;
            value = type == FLX_AMOUNT_TYPE.FLX_AMOUNT_AMOUNT ? data.Amount : type == FLX_AMOUNT_TYPE.FLX_AMOUNT_FEE ? data.AmountFee :
                type == FLX_AMOUNT_TYPE.FLX_AMOUNT_GRATUITY ? data.AmountGratuity : type == FLX_AMOUNT_TYPE.FLX_AMOUNT_VAT ? vat :
                type == FLX_AMOUNT_TYPE.FLX_AMOUNT_BACK ? data.AmountCashback : 0;
        }

        private void PutScanBarCode(ref int length, ref string barCode, ref int rc)
        {
            // With no bar code, rc is 0 and length and barCode are left as the driver passed them.
            rc = data.BarCode.Length > 0 ? 1 : 0;
            if (rc == 1)
            {
                barCode = data.BarCode;
                length = barCode.Length;
            }
        }

        // The driver hands over a token: saved as Tokens/<TERMINALID>-<token id>.tok.
        private void GetToken(int length, ref IntPtr tokenData, string tokenID, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc)
        {
            Directory.CreateDirectory("Tokens");
            // Only the first length bytes of the driver's array are saved, and an existing file of
            // the same name is overwritten. Token then holds the id.
            File.WriteAllBytes("Tokens/" + terminalData.TERMINALID + "-" + tokenID + ".tok", FlexLayer.SafeArrayData(tokenData).Take(length).ToArray());
            data.Token = tokenID;
            rc = FLX_RECEIPT_CALLBACK_RETURN_VALUE.FLX_RECEIPT_OK;
        }

        // The driver asks for the token of the transaction (tokenPath); none gives length 0.
        private void PutToken(ref int length, ref IntPtr tokenData)
        {
            // length is the count actually copied, limited by the driver's array size. The file is
            // deleted only when deleteToken is set and something was copied.
            length = string.IsNullOrEmpty(tokenPath) ? 0 : FlexLayer.SetSafeArrayData(tokenData, File.ReadAllBytes(tokenPath));
            if (length > 0 && deleteToken) File.Delete(tokenPath);
        }

        #endregion

        #region Display window (WPF: only these methods name its type)

        /// <summary>
        /// Snapshots taken from the window when any answer arrives; authorisation keeps six blanks
        /// and ",00" until then.
        /// </summary>
        private int menuSelection;
        private string authorisation = "      ,00";

        private void CreateWindow()
        {
            DisplayWindow w = new DisplayWindow();
            // The window's retry action starts a new load; Stop hides both buttons and the window
            // at once.
            w.LoadTerminal += (s, e) => LoadTerminal();
            w.StopLoadOfTerminal += (s, e) =>
            {
                w.SetRetryButtonVisible(false);
                w.SetStopButtonVisible(false);
                w.HideAfter(0);
            };
            window = w;
        }

        private void WindowStart(DISPLAY_STATE state)
        {
            DisplayWindow w = (DisplayWindow)window;
            // Only transactions (MESSAGE) count as in transaction; admin and terminal jobs do not.
            w.CurrentlyInTransaction = state == DISPLAY_STATE.MESSAGE;
            // Clears answers from an earlier job, so a stale answer is never taken.
            w.VerSigAnswer = w.MenuAnswer = w.AuthAnswer = DISPLAY_ANSWER.IKKEKLARENDNU;
            w.AllowDisplayStateChange = true;
            w.SetRetryButtonVisible(false);
            w.SetStopButtonVisible(false);
            asked = DISPLAY_STATE.MESSAGE;
            w.SetState(state);
        }

        // While the auth code is asked for, SHOW keeps the newest text visible beside it.
        private void WindowText(string text, int line)
        {
            DisplayWindow w = (DisplayWindow)window;
            w.UpdateText(text, line);
            if (!w.AllowDisplayStateChange) w.SetState(DISPLAY_STATE.SHOW);
        }

        /// <summary>
        /// Shows the driver's question once and gives the clerk's answer, IKKEKLARENDNU until the
        /// clerk has answered; an answer is taken once.
        /// </summary>
        private DISPLAY_ANSWER WindowAsk(DISPLAY_STATE question)
        {
            DisplayWindow w = (DisplayWindow)window;
            // The window state is set only on the first poll of a question, so repeated polls do
            // not reset what the clerk is entering.
            if (asked != question)
            {
                asked = question;
                w.SetState(question);
            }
            DISPLAY_ANSWER answer = question == DISPLAY_STATE.VERIFYSIGNATURE ? w.VerSigAnswer : question == DISPLAY_STATE.MENU ? w.MenuAnswer : w.AuthAnswer;
            if (answer != DISPLAY_ANSWER.IKKEKLARENDNU)
            {
                // The menu selection and auth code are both copied whatever the question was. Then
                // every answer is cleared and the window goes back to MESSAGE.
                menuSelection = w.MenuSelection;
                authorisation = w.GetAuthCode() + "," + w.AuthSelect;
                w.VerSigAnswer = w.MenuAnswer = w.AuthAnswer = DISPLAY_ANSWER.IKKEKLARENDNU;
                w.AllowDisplayStateChange = true;
                asked = DISPLAY_STATE.MESSAGE;
                w.SetState(DISPLAY_STATE.MESSAGE);
            }
            return answer;
        }

        private void WindowEnd()
        {
            DisplayWindow w = (DisplayWindow)window;
            w.CurrentlyInTransaction = false;
            w.AllowDisplayStateChange = true;
            w.SetState(DISPLAY_STATE.MESSAGE);
            // Hides after three seconds only when no new job has started; a job begun within that
            // time keeps the window visible.
            new Thread(() => { Thread.Sleep(3000); if (busy == 0) w.HideAfter(0); }) { IsBackground = true }.Start();
        }

        // A failed load leaves the window open with "Prøv igen" and "Stop".
        private void WindowLoaded(bool loaded)
        {
            DisplayWindow w = (DisplayWindow)window;
            if (!loaded) w.UpdateText("Terminalen kunne ikke indlæses", 1);
            w.SetRetryButtonVisible(!loaded);
            w.SetStopButtonVisible(!loaded);
        }

        #endregion
    }
}
