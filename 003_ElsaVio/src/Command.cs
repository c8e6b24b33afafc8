/*
 * Drives a payment terminal through one shared user control held in static state, and turns the
 * control's asynchronous "finished" events into state that a WPF front end can watch. Each command
 * marks the terminal busy, attaches a completion handler and then starts the driver call. The
 * handler records the outcome in TerminalState or TransAdminResult, raises TerminalStateChanged or
 * TransResultChanged, clears the busy flag and detaches itself. The usual lifecycle runs connect
 * (WELCOME), open or load (OPEN), transactions and admin tasks, then close (WELCOME) and
 * disconnect or unload (CLOSED). Transaction results and terminal properties are written to the
 * log, and approved receipts can be copied into a separate folder.
 */
using PointTerminal;
using System;
using System.Windows;

namespace ElsaVio
{
    /// <summary>
    /// Static command layer: every member is static, so one terminal session and one set of
    /// transaction inputs are shared by the whole application.
    /// </summary>
    class Command
    {
        #region Properties

        /// <summary>
        /// The single control instance that every command in this class calls and whose completion
        /// events the handlers attach to and detach from.
        /// </summary>
        internal static PTUserControl PointTerminalUsercontrol = new PTUserControl();
        /// <summary>
        /// Starts CLOSED and is changed only by the Connect, Open, Load, Close, Disconnect and
        /// Unload finished handlers; DoTransaction refuses to run unless it is OPEN.
        /// </summary>
        public static TERMINALSTATE TerminalState = TERMINALSTATE.CLOSED;
        /// <summary>
        /// Busy flag set by each command before its driver call and cleared by its finished
        /// handler, or straight away when the call fails; DoTransaction is the only method here
        /// that checks it before starting.
        /// </summary>
        public static TERMINAL_IN_USE_STATE TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
        /// <summary>
        /// Written by both TransactionFinished and AdminFinished, so it always holds the outcome of
        /// whichever of the two completed last; CheckCardFinished does not change it.
        /// </summary>
        public static TRANSRESULT TransAdminResult = TRANSRESULT.EMPTY; // Result from last transaction or admin
        /// <summary>
        /// Both events are raised with a null sender and EventArgs.Empty, so listeners must read
        /// the new value from the static fields and not from the arguments.
        /// </summary>
        public static event EventHandler TerminalStateChanged;  // Events for WPF to track
        public static event EventHandler TransResultChanged;    // Events for WPF to track
        public static bool KeyEntryOn = false;          // Sets if Key Entry should be On. 
        public static bool GratuityOnRefund = false;    // Sets if Gratuity should be on Refund
        /// <summary>
        /// Passed unchanged as the amount argument of the driver's Transaction call; being uint, it
        /// cannot hold a negative value.
        /// </summary>
        public static uint TransactionAmount = 0;       // TransactionAmount is for setting the amount 
        public static uint FeeAmount = 0;               // Not used but remember to check if fee is allowed first
        public static uint GratuityAmount = 0;          // Not used but remember that the Terminal might want to be able to set gratuity for normal Transactions something different than zero.
        public static uint VatAmount = 0;               // Not used but remember that the amount will be allocated. 
        public static uint CashbackAmount = 0;          // Not used but added here for extra security
        /// <summary>
        /// Sent with every transaction and logged before the call, so a log line can be matched to
        /// the receipt afterwards.
        /// </summary>
        public static uint ReferenceNumber = 0;         // To Identify a Transaction, if possible then e.g: OrderID/ReceiptID to better be able to find RefNr manually
        public static string BarCode = null;            // Created barcode (Ask VelvaTia Support on how to create) If left open then terminal will ask for input
        public static string TokenPath = null;          // Path for Token.
        public static string AuthCode = "";             // AuthCode must be empty for EMV transactions, if set then always uploaded
        public static string Password = "";             // Password must be empty for EMV transactions, if set then always uploaded

        #endregion Properties

        #region Transaction

        /// <summary>
        /// Starts a card transaction from the static amount fields and the configured transaction
        /// type, currency and MI. Returns false without doing anything unless the terminal is OPEN
        /// and idle. Returns the driver's immediate answer; the real outcome arrives later in
        /// TransactionFinished.
        /// </summary>
        internal static bool DoTransaction()
        {
            Logger.DoLog("DoTransaction");
            // Guard against starting a second transaction while one is in progress or before open
            // or load has completed.
            if (TerminalState != TERMINALSTATE.OPEN || TerminalInUse != TERMINAL_IN_USE_STATE.NOT_IN_USE)    // Return false if Terminal is not ready
                return false;

            // The terminal is marked busy before the call, so the terminal counts as occupied for
            // the whole time the transaction runs.
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            // The handler is attached before the call starts, so the completion event cannot be
            // raised while nothing is listening.
            PointTerminalUsercontrol.TransactionFinished += TransactionFinished;

            Logger.DoLog("Transaction: " + ConfigurationParameters.TransType + ", " +
                TransactionAmount + ", " + FeeAmount + ", " + GratuityAmount + ", " + VatAmount + ", " + CashbackAmount + ", " + ConfigurationParameters.Currency + ", " +
                ConfigurationParameters.MI + ", " + BarCode + ", " + KeyEntryOn.ToString() + ", " + TokenPath + ", " + ReferenceNumber + ", " + AuthCode);

            // Enum settings are cast to int because the control's API takes plain integers; the
            // order of arguments must match the driver signature exactly.
            bool result = PointTerminalUsercontrol.Transaction(
                (int)ConfigurationParameters.TransType,
                TransactionAmount,
                FeeAmount,
                GratuityAmount,
                VatAmount,
                CashbackAmount,
                (int)ConfigurationParameters.Currency,
                (int)ConfigurationParameters.MI,
                BarCode,
                KeyEntryOn,
                TokenPath,
                ReferenceNumber,
                AuthCode);

            // A false result means no completion event will follow, so the busy flag is cleared
            // and the handler detached here instead of in TransactionFinished.
            if (!result)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (DoTransaction)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.TransactionFinished -= TransactionFinished;
            }

            return result;
        }

        /// <summary>
        /// Completion handler for a transaction. It sets TransAdminResult, notifies listeners,
        /// frees the terminal, can copy the approved receipt, logs every field, and finally
        /// detaches itself so the next DoTransaction attaches it exactly once.
        /// </summary>
        private static void TransactionFinished(object sender, FlexTransactionData e)
        {
            Logger.DoLog("TransactionFinished: " + (RETURN_VALUES)e.Result + " Error: " + e.Error);

            // Only RETURN_VALUES.SUCCESS counts as success; any other driver result, including
            // one this code has no name for, maps to AFVIST.
            TransAdminResult = (e.Result == (uint)RETURN_VALUES.SUCCESS)
                ? TRANSRESULT.GODKENDT : TRANSRESULT.AFVIST;
            // The null check avoids a NullReferenceException when no listener has subscribed yet.
            if (TransResultChanged != null)
            {
                TransResultChanged(null, EventArgs.Empty);
            }
            // Cleared after the event is raised, so a listener that reads TerminalInUse inside its
            // handler still sees IN_USE.
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            // Copies the receipt only when the configuration flag is on and the transaction
            // succeeded; failed transactions never get a copy.
            if (ConfigurationParameters.WriteApprovedTransactionReceiptInSeperateFolder && e.Result == (uint)RETURN_VALUES.SUCCESS)
            {
                try
                {
                    // The path is relative to the process working directory, and CreateDirectory
                    // does nothing when the folder already exists.
                    System.IO.Directory.CreateDirectory("Kvitteringer/KopierAfGodkendteTransaktioner/");
                    // For STAN 42 the source is Kvitteringer/ID-42.txt and the copy is
                    // Kvitteringer/KopierAfGodkendteTransaktioner/ID-42.txt. File.Copy without
                    // overwrite throws when the target exists or the source is missing, and the
                    // empty catch below makes that skip the copy quietly.
                    System.IO.File.Copy("Kvitteringer/ID-" + e.STAN + ".txt", "Kvitteringer/KopierAfGodkendteTransaktioner/ID-" + e.STAN + ".txt");
                }
                catch (Exception)
                { /* Do Nothing */}
            }

            // Every result, approved or not, is logged field by field before the handler detaches.
            LogTransResult(e);
            LogApprovedResultToCSV(e);

            // Detaching here keeps repeated transactions from piling up handlers, which would make
            // each later completion run this code several times.
            PointTerminalUsercontrol.TransactionFinished -= TransactionFinished;
        }

        internal static string ApprovedTransactionsCSVFile = "GodkendteTransaktioner.csv";

        private static void LogApprovedResultToCSV(FlexTransactionData e)
        {
            if (e.Result != (uint)RETURN_VALUES.SUCCESS)
                return;

            string Header = "" +
                "\"Result\"," +
                "\"Error\"," +
                "\"Amount\"," +
                "\"AmountFee\"," +
                "\"AmountGratuity\"," +
                "\"AmountCashback\"," +
                "\"Currency\"," +
                "\"STAN\"," +
                "\"PAN\"," +
                "\"CRC\"," +
                "\"DTHR\"," +

                "\"BinaryTransactionTime\"," +
                "\"BinaryAmountTotal\"," +
                "\"BinaryAmountExtra\"," +
                "\"BinaryAmountFee\"," +
                "\"BinaryAmountGratuity\"," +
                "\"BinaryCurrencyCode\"," +
                "\"BinaryStan\"," +

                //Always STAN-1 - don't know why
                "\"BinaryAmountTotal\"," +
                "\"BinaryPSAMCreator\"," +

                //Always STAN-1 - don't know why
                "\"BinaryAmountTotal\"," +
                "\"BinaryPSAMID\"," +
                "\"BinaryStatus\"," +
                "\"BinaryASW1ASW2\"," +
                "\"BinaryCVMStatus\"," +
                "\"BinaryAuthorizationCode\"," +
                "\"BinaryCardName\"," +
                "\"BinaryTerminalID\"," +
                "\"BinaryAgreementNumber\"," +
                "\"BinaryName\"," +
                "\"BinaryCity\"," +
                "\"BinaryAddress\"," +
                "\"BinaryZip\"," +
                "\"BinaryPhone\"," +
                "\"BinaryCVR\"," +
                "\"BinaryRefNumber\"," +
                "\"BinaryDCCCurrency\"," +
                "\"BinaryDCCRate\"," +
                "\"BinaryCRC\"," +
                "\"BinaryBatchNumber\"," +
                "\"BinaryCancellationActive\"," +
                "\"BinaryVAT\"," +
                "\"BinaryEReceipt\"," +
                "\"BinaryBalance\"," +
                "\"BinaryBack\"," +
                "\"BinaryDCCTotal\"," +
                "\"BinaryDCCFee\"," +
                "\"BinaryDCCGratuity\"," +
                "\"BinaryCardDataSource\"," +
                "\"BinaryAID\"," +
                "\"BinaryATC\"," +
                "\"BinaryAED\"," +
                "\"BinaryARC\"," +
                "\"BinaryExpiryData\"," +

                "\"TransType\"," +
                "\"MI\"," +
                "\"Password\"," +
                "\"AuthCode\"," +
                "\"Token\"," +
                "\"RefNr\"," +
                "\"BarCode\"";

            string TransActionResult = "";

            TransActionResult += "\"" + e.Result + "\",";
            TransActionResult += "\"" + e.Error + "\",";

            TransActionResult += "\"" + e.Amount + "\",";
            TransActionResult += "\"" + e.AmountFee + "\",";
            TransActionResult += "\"" + e.AmountGratuity + "\",";
            TransActionResult += "\"" + e.AmountCashback + "\",";
            TransActionResult += "\"" + (FLX_CURR_CODES)e.Currency + "\",";

            TransActionResult += "\"" + e.STAN + "\",";
            TransActionResult += "\"" + e.PAN + "\",";
            TransActionResult += "\"" + e.CRC + "\",";
            TransActionResult += "\"" + e.DTHR + "\",";

            TransActionResult += "\"" + e.BinaryTransactionTime + "\",";
            TransActionResult += "\"" + e.BinaryAmountTotal + "\",";
            TransActionResult += "\"" + e.BinaryAmountExtra + "\",";
            TransActionResult += "\"" + e.BinaryAmountFee + "\",";
            TransActionResult += "\"" + e.BinaryAmountGratuity + "\",";
            TransActionResult += "\"" + e.BinaryCurrencyCode + "\",";
            TransActionResult += "\"" + e.BinaryStan + "\",";

            //Always STAN-1 - don't know why
            TransActionResult += "\"" + e.BinaryAmountTotal + "\",";
            TransActionResult += "\"" + e.BinaryPSAMCreator + "\",";

            //Always STAN-1 - don't know why
            TransActionResult += "\"" + e.BinaryAmountTotal + "\",";
            TransActionResult += "\"" + e.BinaryPSAMID + "\",";
            TransActionResult += "\"" + e.BinaryStatus + "\",";
            TransActionResult += "\"" + e.BinaryASW1ASW2 + "\",";
            TransActionResult += "\"" + e.BinaryCVMStatus + "\",";
            TransActionResult += "\"" + e.BinaryAuthorizationCode + "\",";
            TransActionResult += "\"" + e.BinaryCardName + "\",";
            TransActionResult += "\"" + e.BinaryTerminalID + "\",";
            TransActionResult += "\"" + e.BinaryAgreementNumber + "\",";
            TransActionResult += "\"" + e.BinaryName + "\",";
            TransActionResult += "\"" + e.BinaryCity + "\",";
            TransActionResult += "\"" + e.BinaryAddress + "\",";
            TransActionResult += "\"" + e.BinaryZip + "\",";
            TransActionResult += "\"" + e.BinaryPhone + "\",";
            TransActionResult += "\"" + e.BinaryCVR + "\",";
            TransActionResult += "\"" + e.BinaryRefNumber + "\",";
            TransActionResult += "\"" + e.BinaryDCCCurrency + "\",";
            TransActionResult += "\"" + e.BinaryDCCRate + "\",";
            TransActionResult += "\"" + e.BinaryCRC + "\",";
            TransActionResult += "\"" + e.BinaryBatchNumber + "\",";
            TransActionResult += "\"" + e.BinaryCancellationActive + "\",";
            TransActionResult += "\"" + e.BinaryVAT + "\",";
            TransActionResult += "\"" + e.BinaryEReceipt + "\",";
            TransActionResult += "\"" + e.BinaryBalance + "\",";
            TransActionResult += "\"" + e.BinaryBack + "\",";
            TransActionResult += "\"" + e.BinaryDCCTotal + "\",";
            TransActionResult += "\"" + e.BinaryDCCFee + "\",";
            TransActionResult += "\"" + e.BinaryDCCGratuity + "\",";
            TransActionResult += "\"" + e.BinaryCardDataSource + "\",";
            TransActionResult += "\"" + e.BinaryAID + "\",";
            TransActionResult += "\"" + e.BinaryATC + "\",";
            TransActionResult += "\"" + e.BinaryAED + "\",";
            TransActionResult += "\"" + e.BinaryARC + "\",";
            TransActionResult += "\"" + e.BinaryExpiryData + "\",";

            TransActionResult += "\"" + e.TransType + "\",";
            TransActionResult += "\"" + e.MI + "\",";
            TransActionResult += "\"" + e.Password + "\",";
            TransActionResult += "\"" + e.AuthCode + "\",";
            TransActionResult += "\"" + e.Token + "\",";
            TransActionResult += "\"" + e.RefNr + "\",";
            TransActionResult += "\"" + e.BarCode + "\"";

            // The header is written once, when the file is created; every approved transaction
            // adds one row below it.
            try
            {
                if (!System.IO.File.Exists(ApprovedTransactionsCSVFile))
                    System.IO.File.WriteAllText(ApprovedTransactionsCSVFile, Header + "\r\n");
                System.IO.File.AppendAllText(ApprovedTransactionsCSVFile, TransActionResult + "\r\n");
            }
            catch (Exception ex)
            {
                Logger.DoLog("Could not write " + ApprovedTransactionsCSVFile, ex);
            }
        }

        /// <summary>
        /// Writes each field of the transaction data to the log as its own line, in a fixed order,
        /// so log lines from different transactions can be compared line by line.
        /// </summary>
        private static void LogTransResult(FlexTransactionData e)
        {
            Logger.DoLog("Transaction Result: " + e.Result);
            Logger.DoLog("Transaction Error: " + e.Error);

            Logger.DoLog("Transaction Amount: " + e.Amount);
            Logger.DoLog("Transaction AmountFee: " + e.AmountFee);
            Logger.DoLog("Transaction AmountGratuity: " + e.AmountGratuity);
            Logger.DoLog("Transaction AmountCashback: " + e.AmountCashback);
            Logger.DoLog("Transaction Currency: " + (FLX_CURR_CODES)e.Currency);
            Logger.DoLog("Transaction STAN: " + e.STAN);
            Logger.DoLog("Transaction PAN: " + e.PAN);
            Logger.DoLog("Transaction CRC: " + e.CRC);
            Logger.DoLog("Transaction DTHR: " + e.DTHR);

            Logger.DoLog("Transaction BinaryTransactionTime: " + e.BinaryTransactionTime);
            Logger.DoLog("Transaction BinaryAmountTotal: " + e.BinaryAmountTotal);
             Logger.DoLog("Transaction BinaryAmountExtra: " + e.BinaryAmountExtra);
            Logger.DoLog("Transaction BinaryAmountFee: " + e.BinaryAmountFee);
             Logger.DoLog("Transaction BinaryAmountGratuity: " + e.BinaryAmountGratuity);
             Logger.DoLog("Transaction BinaryCurrencyCode: " + e.BinaryCurrencyCode);
             Logger.DoLog("Transaction BinaryStan: " + e.BinaryStan); //Always STAN-1 - don't know why

             Logger.DoLog("Transaction BinaryAmountTotal: " + e.BinaryAmountTotal);
             Logger.DoLog("Transaction BinaryPSAMCreator: " + e.BinaryPSAMCreator);
             Logger.DoLog("Transaction BinaryAmountTotal: " + e.BinaryAmountTotal); //Always STAN-1 - don't know why

             Logger.DoLog("Transaction BinaryPSAMID: " + e.BinaryPSAMID);
             Logger.DoLog("Transaction BinaryStatus: " + e.BinaryStatus);
             Logger.DoLog("Transaction BinaryASW1ASW2: " + e.BinaryASW1ASW2);
             Logger.DoLog("Transaction BinaryCVMStatus: " + e.BinaryCVMStatus);
             Logger.DoLog("Transaction BinaryAuthorizationCode: " + e.BinaryAuthorizationCode);
             Logger.DoLog("Transaction BinaryCardName: " + e.BinaryCardName);
             Logger.DoLog("Transaction BinaryTerminalID: " + e.BinaryTerminalID);
             Logger.DoLog("Transaction BinaryAgreementNumber: " + e.BinaryAgreementNumber);
             Logger.DoLog("Transaction BinaryName: " + e.BinaryName);
             Logger.DoLog("Transaction BinaryCity: " + e.BinaryCity);
             Logger.DoLog("Transaction BinaryAddress: " + e.BinaryAddress);
            Logger.DoLog("Transaction BinaryZip: " + e.BinaryZip);
             Logger.DoLog("Transaction BinaryPhone: " + e.BinaryPhone);
             Logger.DoLog("Transaction BinaryCVR: " + e.BinaryCVR);
             Logger.DoLog("Transaction BinaryRefNumber: " + e.BinaryRefNumber);
             Logger.DoLog("Transaction BinaryDCCCurrency: " + e.BinaryDCCCurrency);
             Logger.DoLog("Transaction BinaryDCCRate: " + e.BinaryDCCRate);
             Logger.DoLog("Transaction BinaryCRC: " + e.BinaryCRC);
             Logger.DoLog("Transaction BinaryBatchNumber: " + e.BinaryBatchNumber);
             Logger.DoLog("Transaction BinaryCancellationActive: " + e.BinaryCancellationActive);
             Logger.DoLog("Transaction BinaryVAT: " + e.BinaryVAT);
             Logger.DoLog("Transaction BinaryEReceipt: " + e.BinaryEReceipt);
             Logger.DoLog("Transaction BinaryBalance: " + e.BinaryBalance);
            Logger.DoLog("Transaction BinaryBack: " + e.BinaryBack);
            Logger.DoLog("Transaction BinaryDCCTotal: " + e.BinaryDCCTotal);
            Logger.DoLog("Transaction BinaryDCCFee: " + e.BinaryDCCFee);
            Logger.DoLog("Transaction BinaryDCCGratuity: " + e.BinaryDCCGratuity);
            Logger.DoLog("Transaction BinaryCardDataSource: " + e.BinaryCardDataSource);
            Logger.DoLog("Transaction BinaryAID: " + e.BinaryAID);
            Logger.DoLog("Transaction BinaryATC: " + e.BinaryATC);
            Logger.DoLog("Transaction BinaryAED: " + e.BinaryAED);
            Logger.DoLog("Transaction BinaryARC: " + e.BinaryARC);
            Logger.DoLog("Transaction BinaryExpiryData: " + e.BinaryExpiryData);

            Logger.DoLog("Transaction TransType: " + e.TransType);
            Logger.DoLog("Transaction MI: " + e.MI);
            // The password is never written to the log: a non-empty value appears as four
            // asterisks and an empty or null one as an empty string.
            Logger.DoLog("Transaction Password: " + (string.IsNullOrEmpty(e.Password) ? "" : "****"));
            Logger.DoLog("Transaction AuthCode: " + e.AuthCode);
            Logger.DoLog("Transaction Token: " + e.Token);
            Logger.DoLog("Transaction RefNr: " + e.RefNr);
            Logger.DoLog("Transaction BarCode: " + e.BarCode);

            Logger.DoLog("Transaction NETS-STOREBOX.DK: " + e.Hash1);
            Logger.DoLog("Transaction NETS-EKVITTERING.DK: " + e.Hash2);
            Logger.DoLog("Transaction Hash3: " + e.Hash3);
            Logger.DoLog("Transaction STOREBOX.DK: " + e.Hash4);
            Logger.DoLog("Transaction Hash5: " + e.Hash5);
            Logger.DoLog("Transaction Hash6: " + e.Hash6);
            Logger.DoLog("Transaction Hash7: " + e.Hash7);
            Logger.DoLog("Transaction Hash8: " + e.Hash8);
            Logger.DoLog("Transaction Hash9: " + e.Hash9);
            Logger.DoLog("Transaction Hash10: " + e.Hash10);
            Logger.DoLog("Transaction JsonResult: " + e.JsonResult);
            Logger.DoLog("Transaction TCC: " + e.TCC);
        }

        #endregion Transaction

        #region Administration

        /// <summary>
        /// Runs a general admin function through the same pattern as DoTransaction, but without the
        /// OPEN and idle check. Returns the driver's immediate answer, and the outcome arrives in
        /// AdminFinished.
        /// </summary>
        internal static bool DoAdministration(FLX_ADMIN_FUNCTION adminFunction)
        {
            Logger.DoLog("Admin started: " + adminFunction);
            // Set busy before attaching the handler and making the call, the same order every
            // admin wrapper below uses.
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            // The enum is cast to int for the control's integer-based API.
            bool result = PointTerminalUsercontrol.Administration((int)adminFunction);
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (DoAdministration)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }

        /// <summary>
        /// Shared completion handler for all admin wrappers except the card check. It writes
        /// TransAdminResult, so after it runs that field no longer reflects the last transaction.
        /// </summary>
        private static void AdminFinished(object sender, FlexAdminData e)
        {
            Logger.DoLog("AdminFinished: " + (RETURN_VALUES)e.Result);

            // Same mapping as for transactions: only SUCCESS becomes GODKENDT.
            TransAdminResult = (e.Result == (uint)RETURN_VALUES.SUCCESS)
                ? TRANSRESULT.GODKENDT : TRANSRESULT.AFVIST;
            if (TransResultChanged != null)
            {
                TransResultChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            // Detaches itself so that the next admin call, which attaches AdminFinished again, is
            // not handled twice.
            PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
        }

        #endregion Administration

        #region Load terminal

        /// <summary>
        /// Pushes terminal type, connection, trace level and token and receipt settings to the
        /// control in one synchronous call. It raises no event, and the busy flag is cleared at the
        /// end whether the call worked or not.
        /// </summary>
        internal static void SetTerminalConfiguration()
        {
            Logger.DoLog("SetTerminalConfiguration");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            // The boolean FlexTraceEnabled picks between only two trace levels: FLX_CONF_EXTTRACE
            // when it is on and FLX_NO_TRACE_AT_ALL when it is off.
            FLX_TRACE_LEVEL tr = ConfigurationParameters.FlexTraceEnabled ? FLX_TRACE_LEVEL.FLX_CONF_EXTTRACE : FLX_TRACE_LEVEL.FLX_NO_TRACE_AT_ALL;
            // ComPortOrIPAddress and BAUDRATEorTCPIPPORT are each read as a serial or a network
            // value depending on ComType.
            bool result = PointTerminalUsercontrol.SetTerminalConfiguration(
                (int)ConfigurationParameters.TerminalType,
                (int)ConfigurationParameters.ComType,
                ConfigurationParameters.ComPortOrIPAddress,
                ConfigurationParameters.BAUDRATEorTCPIPPORT,
                (int)tr,
                ConfigurationParameters.DeleteTokenAfterTransaction,
                ConfigurationParameters.SavingOfReceiptsInFolder);

            if (!result)
            {
                MessageBox.Show("Konfiguration kunne ikke sættes. Tjek konfigurationsparametre.");
            }
            // Reached on both success and failure, because this call has no completion event to
            // clear the flag later.
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
        }

        /// <summary>
        /// Loads the terminal as one operation, as an alternative to connect followed by open.
        /// LoadFinished decides whether the terminal becomes OPEN, and TerminalDataFinished
        /// receives its properties.
        /// </summary>
        internal static void LoadTerminal()
        {
            PointTerminalUsercontrol.SetLicense(0);

            Logger.DoLog("LoadTerminal");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            // Both handlers are attached before LoadTerminal starts, so neither completion event
            // can be missed.
            PointTerminalUsercontrol.LoadFinished += LoadFinished;
            // The same TerminalDataFinished handler is attached by OpenTerminal, and it detaches
            // itself after one call.
            PointTerminalUsercontrol.TerminalDataFinished += TerminalDataFinished;
            PointTerminalUsercontrol.LoadTerminal();
        }

        /// <summary>
        /// Starts an unload without exiting; UnloadFinished then marks the terminal CLOSED.
        /// </summary>
        internal static void UnloadTerminal()
        {
            Logger.DoLog("UnloadTerminal");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.UnloadFinished += UnloadFinished;
            PointTerminalUsercontrol.UnloadTerminal();
        }

        /// <summary>
        /// Sets CLOSED whatever the result, so after any unload attempt DoTransaction refuses to
        /// run until the terminal is loaded or opened again.
        /// </summary>
        private static void UnloadFinished(object sender, FlexTermResult e)
        {
            Logger.DoLog("UnloadFinished result: " + e.Result);

            // The result is only logged here, so a failed unload still shows as CLOSED.
            TerminalState = TERMINALSTATE.CLOSED;
            if (TerminalStateChanged != null)
            {
                Logger.DoLog("TerminalStateChanged started");
                TerminalStateChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.UnloadFinished -= UnloadFinished;
        }

        /// <summary>
        /// Copies every property reported by the terminal into the static TerminalData holder and
        /// logs each one. It also derives GratuityOnRefund and can override the configured
        /// currency. It detaches itself at the end, so Load and Open can each attach it again.
        /// </summary>
        private static void TerminalDataFinished(object sender, FlexTerminalData e)
        {
            TerminalData.TERMINALID = e.TERMINALID;
            Logger.DoLog("TERMINALID: " + e.TERMINALID);
            TerminalData.RECEIPTTYPE = e.RECEIPTTYPE;
            Logger.DoLog("RECEIPTTYPE: " + e.RECEIPTTYPE);
            TerminalData.GRATUITYMODEL = e.GRATUITYMODEL;
            // Only the exact string "1" turns gratuity on refund on; any other value, including
            // null or "01", turns it off.
            GratuityOnRefund = (e.GRATUITYMODEL == "1") ? true : false;
            Logger.DoLog("GRATUITYMODEL: " + e.GRATUITYMODEL);
            TerminalData.DCC = e.DCC;
            Logger.DoLog("DCC: " + e.DCC);
            TerminalData.TOKEN = e.TOKEN;
            Logger.DoLog("TOKEN: " + e.TOKEN);
            TerminalData.PREPAID = e.PREPAID;
            Logger.DoLog("PREPAID: " + e.PREPAID);
            TerminalData.KEYENTRY = e.KEYENTRY;
            Logger.DoLog("KEYENTRY: " + e.KEYENTRY);
            TerminalData.OFFLINE = e.OFFLINE;
            Logger.DoLog("OFFLINE: " + e.OFFLINE);
            TerminalData.IP_ROUTING = e.IP_ROUTING;
            Logger.DoLog("IP_ROUTING: " + e.IP_ROUTING);
            TerminalData.MERCHANTNUMBER = e.MERCHANTNUMBER;
            Logger.DoLog("MERCHANTNUMBER: " + e.MERCHANTNUMBER);
            TerminalData.MERCHANTNAME = e.MERCHANTNAME;
            Logger.DoLog("MERCHANTNAME: " + e.MERCHANTNAME);
            TerminalData.MERCHANTCITY = e.MERCHANTCITY;
            Logger.DoLog("MERCHANTCITY: " + e.MERCHANTCITY);
            TerminalData.MERCHANTADDRESS = e.MERCHANTADDRESS;
            Logger.DoLog("MERCHANTADDRESS: " + e.MERCHANTADDRESS);
            TerminalData.MERCHANTZIP = e.MERCHANTZIP;
            Logger.DoLog("MERCHANTZIP: " + e.MERCHANTZIP);
            TerminalData.MERCHANTPHONE = e.MERCHANTPHONE;
            Logger.DoLog("MERCHANTPHONE: " + e.MERCHANTPHONE);
            TerminalData.MERCHANTBRN = e.MERCHANTBRN;
            Logger.DoLog("MERCHANTBRN: " + e.MERCHANTBRN);
            TerminalData.FLXTRACELEVEL = e.FLXTRACELEVEL;
            Logger.DoLog("FLXTRACELEVEL: " + e.FLXTRACELEVEL);
            TerminalData.LANGUAGE = e.LANGUAGE;
            Logger.DoLog("LANGUAGE: " + e.LANGUAGE);
            TerminalData.VAT = e.VAT;
            Logger.DoLog("VAT: " + e.VAT);
            TerminalData.USERINPUT = e.USERINPUT;
            Logger.DoLog("USERINPUT: " + e.USERINPUT);
            TerminalData.COUNTRYCODE = e.COUNTRYCODE;
            Logger.DoLog("COUNTRYCODE: " + e.COUNTRYCODE);
            TerminalData.DEFAULTCURRENCY = e.DEFAULTCURRENCY;
            Logger.DoLog("DEFAULTCURRENCY: " + e.DEFAULTCURRENCY);
            try
            {
                // Enum.Parse accepts a member name or a number in a string, and throws for null,
                // empty or unknown names; any such failure is logged and leaves Currency as it
                // was.
                FLX_CURR_CODES defaultCurrency = (FLX_CURR_CODES)Enum.Parse(typeof(FLX_CURR_CODES), TerminalData.DEFAULTCURRENCY);
                // A numeric string with no matching member parses without error, so this check
                // keeps such a value out of ConfigurationParameters.Currency.
                if (Enum.IsDefined(typeof(FLX_CURR_CODES), defaultCurrency))
                {
                    ConfigurationParameters.Currency = defaultCurrency;
                }
            }
            catch (Exception ex)
            {
                Logger.DoLog("Could not parse currency from terminal properties", ex);
            }
            
            TerminalData.CONTACTLESSFLAGS = e.CONTACTLESSFLAGS;
            Logger.DoLog("CONTACTLESSFLAGS: " + e.CONTACTLESSFLAGS);
            TerminalData.TERMINAL_TYPE = e.TERMINAL_TYPE;
            Logger.DoLog("TERMINAL_TYPE: " + e.TERMINAL_TYPE);
            TerminalData.DCCMARKUP = e.DCCMARKUP;
            Logger.DoLog("DCCMARKUP: " + e.DCCMARKUP);
            TerminalData.TCS = e.TCS;
            Logger.DoLog("TCS: " + e.TCS);
            TerminalData.SOFTWARE_VERSION = e.SOFTWARE_VERSION;
            Logger.DoLog("SOFTWARE_VERSION: " + e.SOFTWARE_VERSION);
            TerminalData.BUILD_DATE = e.BUILD_DATE;
            Logger.DoLog("BUILD_DATE: " + e.BUILD_DATE);
            TerminalData.CDP = e.CDP;
            Logger.DoLog("CDP: " + e.CDP);
            TerminalData.PSAM_CDP = e.PSAM_CDP;
            Logger.DoLog("PSAM_CDP: " + e.PSAM_CDP);
            TerminalData.HARWARENAME = e.HARWARENAME;
            Logger.DoLog("HARWARENAME: " + e.HARWARENAME);
            TerminalData.EIE = e.EIE;
            Logger.DoLog("EIE: " + e.EIE);
            TerminalData.PSAM_EIE = e.PSAM_EIE;
            Logger.DoLog("PSAM_EIE: " + e.PSAM_EIE);
            TerminalData.ISSUER_ENVELOPE_NON_EMV_SIZE = e.ISSUER_ENVELOPE_NON_EMV_SIZE;
            Logger.DoLog("ISSUER_ENVELOPE_NON_EMV_SIZE: " + e.ISSUER_ENVELOPE_NON_EMV_SIZE);
            TerminalData.ISSUER_ENVELOPE_EMV_SIZE = e.ISSUER_ENVELOPE_EMV_SIZE;
            Logger.DoLog("ISSUER_ENVELOPE_EMV_SIZE: " + e.ISSUER_ENVELOPE_EMV_SIZE);
            TerminalData.TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE = e.TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE;
            Logger.DoLog("TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE: " + e.TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE);
            TerminalData.TOTAL_ISSUER_ENVELOPE_EMV_SIZE = e.TOTAL_ISSUER_ENVELOPE_EMV_SIZE;
            Logger.DoLog("TOTAL_ISSUER_ENVELOPE_EMV_SIZE: " + e.TOTAL_ISSUER_ENVELOPE_EMV_SIZE);
            TerminalData.ERECEIPTSCHEMES = e.ERECEIPTSCHEMES;
            Logger.DoLog("ERECEIPTSCHEMES: " + e.ERECEIPTSCHEMES);
            TerminalData.PSAMVERSION = e.PSAMVERSION;
            Logger.DoLog("PSAMVERSION: " + e.PSAMVERSION);

            PointTerminalUsercontrol.TerminalDataFinished -= TerminalDataFinished;
        }

        /// <summary>
        /// Completion handler for LoadTerminal. It uses CONNECT_RETURN_VALUES, not RETURN_VALUES,
        /// to judge success.
        /// </summary>
        private static void LoadFinished(object sender, FlexTermResult e)
        {
            Logger.DoLog("LoadFinished: PWE (" + (CONNECT_RETURN_VALUES)e.Result + ")");

            // Only CONNECT_OK opens the terminal; every other result leaves it CLOSED.
            TerminalState = (e.Result == (uint)CONNECT_RETURN_VALUES.CONNECT_OK) ? TERMINALSTATE.OPEN : TERMINALSTATE.CLOSED;

            if (TerminalStateChanged != null)
            {
                Logger.DoLog("TerminalStateChanged started");
                TerminalStateChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            // A failed load raises no TerminalDataFinished, so that handler is detached here too.
            PointTerminalUsercontrol.LoadFinished -= LoadFinished;
            PointTerminalUsercontrol.TerminalDataFinished -= TerminalDataFinished;
        }

        #endregion Load terminal

        #region Exit

        /// <summary>
        /// Unloads the terminal and then ends the whole process from UnloadFinishedWtihExit. It
        /// attaches a different handler than UnloadTerminal, so TerminalState is not changed and
        /// TerminalStateChanged is not raised on this path.
        /// </summary>
        internal static void UnloadTerminalAndExitApplication()
        {
            PointTerminalUsercontrol.SetLicense(0);
            Logger.DoLog("UnloadTerminalAndExitApplication");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;

            PointTerminalUsercontrol.UnloadFinished += UnloadFinishedWtihExit;
            PointTerminalUsercontrol.UnloadTerminal();
        }

        /// <summary>
        /// Runs on any unload result, so the application exits whether or not the unload succeeded.
        /// </summary>
        private static void UnloadFinishedWtihExit(object sender, FlexTermResult e)
        {
            Logger.DoLog("UnloadFinishedWtihExit result: " + e.Result);

            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.UnloadFinished -= UnloadFinishedWtihExit;

            // Blocks the thread that raised the event for two seconds, after which
            // Environment.Exit ends the process with exit code 0 and nothing after it runs.
            System.Threading.Thread.Sleep(2000);
            Environment.Exit(0);
        }

        #endregion Exit

        #region Print and Display

        /// <summary>
        /// Applies receipt settings in two steps: the receipt width first, for every print type,
        /// then the printer setup chosen by PrintType. The busy flag is always cleared at the end.
        /// </summary>
        internal static void SetPrintConfiguration()
        {
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;

            // Applied before the switch, so the width is set even when PrintType matches no case
            // below.
            PointTerminalUsercontrol.SetReceiptWidth(ConfigurationParameters.PrintWidth);
            // A PrintType value not listed here runs none of the cases and only the width is
            // configured.
            switch (ConfigurationParameters.PrintType)
            {
                // Windows printing passes the font as its string form and the style as an int,
                // along with size and top and left margins.
                case PRINT_TYPE.WINDOWS:
                    Logger.DoLog("SetWindowsPrintConfiguration: " + ConfigurationParameters.ReceiptPrinter + ", " + ConfigurationParameters.PrintFont + ", " + ConfigurationParameters.FontStyle + ", " + ConfigurationParameters.FontSize + ", " + ConfigurationParameters.PrintMarginTop + ", " + ConfigurationParameters.PrintMarginLeft);
                    if (!PointTerminalUsercontrol.SetWindowsPrintConfiguration(ConfigurationParameters.ReceiptPrinter,
                        ConfigurationParameters.PrintFont.ToString(),
                        (int)ConfigurationParameters.FontStyle,
                        ConfigurationParameters.FontSize,
                        ConfigurationParameters.PrintMarginTop,
                        ConfigurationParameters.PrintMarginLeft))
                    {
                        MessageBox.Show("Funktion fejlede (SetPrintConfiguration PrintType)");
                        TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                    }
                    break;
                // The three raw types share one call and are told apart only by the PrintType
                // value cast to int.
                case PRINT_TYPE.RAW_EPSON:
                case PRINT_TYPE.RAW_AXIOHM:
                case PRINT_TYPE.RAW_EXTENDEDASCIIFILE:
                    Logger.DoLog("SetRawPrintConfiguration: " + ConfigurationParameters.ReceiptPrinter);
                    if (!PointTerminalUsercontrol.SetRawPrintConfiguration(ConfigurationParameters.ReceiptPrinter, (int)ConfigurationParameters.PrintType))
                    {
                        MessageBox.Show("Funktion fejlede (SetPrintConfiguration not PrintType)");
                        TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                    }
                    break;
                // Screen output uses the single-argument raw overload with an empty printer name.
                case PRINT_TYPE.SCREEN:
                    Logger.DoLog("Set screen print");
                    if (!PointTerminalUsercontrol.SetRawPrintConfiguration(""))
                    {
                        MessageBox.Show("Set screen print fejlede");
                        TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                    }
                    break;
            }
            // Also clears the flag after the failure branches, which have already cleared it, so
            // every path ends in NOT_IN_USE.
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
        }

        /// <summary>
        /// Sets where the terminal's display window appears, using the configured top and left
        /// values. It is synchronous and only shows a message box on failure.
        /// </summary>
        internal static void SetDisplayWindowsPosition()
        {
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;

            Logger.DoLog("SetDisplayWindowPosition" +
                ConfigurationParameters.PointTerminalDisplayWindowPositionTop + "," +
                ConfigurationParameters.PointTerminalDisplayWindowPositionLeft);
            // The top coordinate comes before the left one, in the same order as in the log line
            // above.
            if (!PointTerminalUsercontrol.SetDisplayWindowPosition(
                ConfigurationParameters.PointTerminalDisplayWindowPositionTop,
                ConfigurationParameters.PointTerminalDisplayWindowPositionLeft))
            {
                MessageBox.Show("Position på display vindue blev ikke sat");
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
        }

        #endregion Print and Display

        #region Other Administration functions

        /// <summary>
        /// Sends a batch number for one currency as an admin call; its outcome goes through
        /// AdminFinished like any other admin function.
        /// </summary>
        internal static bool DoAdministrationSetBatchNumber(FLX_CURR_CODES Currency, string Batch)
        {
            Logger.DoLog("DoAdministrationSetBatchNumber: " + Currency + ", " + Batch);
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            bool result = PointTerminalUsercontrol.AdministrationSetBatchNumber((int)Currency, Batch);
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (SetBatchNumber)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }


        /// <summary>
        /// Passes the PSAM slot, file ID, file type and STAN to the driver unchanged after logging
        /// them; the result arrives through AdminFinished.
        /// </summary>
        internal static bool DoAdministrationExcludeDatastoreWithSTAN(uint psamSlot,
                                                                      uint fileId, 
                                                                      uint fileType, 
                                                                      uint stan)

        {
            Logger.DoLog("DoAdministrationExcludeDatastoreWithSTAN: " + psamSlot + ", " + fileId + ", " + fileType + ", " + stan);
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            bool result = PointTerminalUsercontrol.AdministrationExcludeDatastoreWithSTAN(psamSlot, fileId, fileType, stan);
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (ExcludeDatastoreWithSTAN)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }

        /// <summary>
        /// Switches the terminal's network setup to DHCP as an admin call that completes in
        /// AdminFinished.
        /// </summary>
        internal static bool DoAdministrationSetIpSettingsDHCP()
        {
            Logger.DoLog("DoAdministrationSetIpSettingsDHCP");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            bool result = PointTerminalUsercontrol.AdministrationIPSettingsDHCP();
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (SetIpSettingsDHCP)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }

        /// <summary>
        /// Sends a fixed network setup; the six strings are passed and logged as given, with no
        /// checks here.
        /// </summary>
        internal static bool DoAdministrationSetIpSettingsSTATIC(string IPAddress, string Subnet, string Gateway, string DNS1, string DNS2, string Domain)
        {
            Logger.DoLog("DoAdministrationSetIpSettingsSTATIC: " + IPAddress + ", " + Subnet + ", " + Gateway + ", " + DNS1 + ", " + DNS2 + ", " + Domain);
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            bool result = PointTerminalUsercontrol.AdministrationIPSettingsSTATIC(IPAddress, Subnet, Gateway, DNS1, DNS2, Domain);
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (SetIpSettingsSTATIC)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }

        /// <summary>
        /// Requests reconciliation data going back DaysBack days; because the type is uint, the
        /// value cannot be negative.
        /// </summary>
        internal static bool DoAdministrationReconciliation(uint DaysBack)
        {
            Logger.DoLog("DoAdministrationReconciliation: " + DaysBack);
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            bool result = PointTerminalUsercontrol.AdministrationGetAdviceReconciliation(DaysBack);
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (Reconciliation)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }

        #endregion Other Administration functions

        #region Connect and Open

        /// <summary>
        /// First step of the connect-then-open sequence; ConnectFinished moves the terminal to
        /// WELCOME on success.
        /// </summary>
        internal static void ConnectTerminal()
        {
            PointTerminalUsercontrol.SetLicense(0);

            Logger.DoLog("ConnectTerminal started");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.ConnectFinished += ConnectFinished;
            PointTerminalUsercontrol.ConnectTerminal();
        }

        /// <summary>
        /// Completion handler for ConnectTerminal; it detaches itself after one call.
        /// </summary>
        private static void ConnectFinished(object sender, FlexTermResult e)
        {
            Logger.DoLog("ConnectFinished: " + e.Result);
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
            // Success gives WELCOME, not OPEN, so DoTransaction still refuses to run until
            // OpenTerminal has completed.
            TerminalState = (e.Result == (uint)RETURN_VALUES.SUCCESS) ? TERMINALSTATE.WELCOME : TERMINALSTATE.CLOSED;
            if (TerminalStateChanged != null)
            {
                TerminalStateChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.ConnectFinished -= ConnectFinished;
        }

        /// <summary>
        /// Second step after ConnectTerminal; it also attaches TerminalDataFinished so the terminal
        /// properties are refreshed on open.
        /// </summary>
        internal static void OpenTerminal()
        {
            PointTerminalUsercontrol.SetLicense(0);

            Logger.DoLog("OpenTerminal started");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.OpenFinished += OpenFinished;
            // The same handler is attached by LoadTerminal; each path attaches it once, and it
            // detaches itself after one call.
            PointTerminalUsercontrol.TerminalDataFinished += TerminalDataFinished;

            PointTerminalUsercontrol.OpenTerminal();
        }

        /// <summary>
        /// Completion handler for OpenTerminal; it sets the only state in which DoTransaction will
        /// run.
        /// </summary>
        private static void OpenFinished(object sender, FlexTermResult e)
        {
            Logger.DoLog("OpenFinished: " + e.Result);
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
            // Any result other than SUCCESS falls back to CLOSED, not to WELCOME.
            TerminalState = (e.Result == (uint)RETURN_VALUES.SUCCESS) ? TERMINALSTATE.OPEN : TERMINALSTATE.CLOSED;
            if (TerminalStateChanged != null)
            {
                TerminalStateChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.OpenFinished -= OpenFinished;
        }

        #endregion Connect and Open

        #region Close and Disconnect

        /// <summary>
        /// Closes an open terminal; on success it goes back to WELCOME, from which OpenTerminal can
        /// be called again.
        /// </summary>
        internal static void CloseTerminal()
        {
            PointTerminalUsercontrol.SetLicense(0);

            Logger.DoLog("CloseTerminal started");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.CloseFinished += CloseFinished;
            PointTerminalUsercontrol.CloseTerminal();
        }

        /// <summary>
        /// Completion handler for CloseTerminal; it detaches itself after one call.
        /// </summary>
        private static void CloseFinished(object sender, FlexTermResult e)
        {
            Logger.DoLog("CloseFinished: " + e.Result);
            // A successful close leaves the terminal connected in WELCOME, while a failed close is
            // treated as CLOSED.
            TerminalState = (e.Result == (uint)RETURN_VALUES.SUCCESS) ? TERMINALSTATE.WELCOME : TERMINALSTATE.CLOSED;
            if (TerminalStateChanged != null)
            {
                TerminalStateChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.CloseFinished -= CloseFinished;
        }

        /// <summary>
        /// Disconnects the terminal; DisconnectFinished always ends in CLOSED.
        /// </summary>
        internal static void DisconnectTerminal()
        {
            PointTerminalUsercontrol.SetLicense(0);
            Logger.DoLog("DisconnectTerminal started");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.DisconnectFinished += DisconnectFinished;
            PointTerminalUsercontrol.DisconnectTerminal();
        }

        /// <summary>
        /// Completion handler for DisconnectTerminal; it detaches itself after one call.
        /// </summary>
        private static void DisconnectFinished(object sender, FlexTermResult e)
        {
            Logger.DoLog("DisconnectFinished: " + e.Result);
            // Set whatever the result is, which is only logged here.
            TerminalState = TERMINALSTATE.CLOSED;
            if (TerminalStateChanged != null)
            {
                TerminalStateChanged(null, EventArgs.Empty);
            }
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.DisconnectFinished -= DisconnectFinished;
        }

        #endregion Close and Disconnect

        #region Other commands

        /// <summary>
        /// Synchronous pass-through that logs the driver version string before and after the call.
        /// </summary>
        internal static string GetFlexDriverVersion()
        {
            Logger.DoLog("GetFlexDriverVersion started");
            String result = PointTerminalUsercontrol.GetFlexDriverVersion();
            Logger.DoLog("GetFlexDriverVersion result: " + result);
            return result;
        }

        /// <summary>
        /// Synchronous pass-through for the control's own version string, logged the same way.
        /// </summary>
        internal static String GetPointTerminalVersion()
        {
            Logger.DoLog("GetPointTerminalVersion started");
            String result = PointTerminalUsercontrol.GetPointTerminalVersion();
            Logger.DoLog("GetPointTerminalVersion result: " + result);
            return result;
        }

        /// <summary>
        /// Starts a CHECKCARD admin function with its own handler instead of AdminFinished. It
        /// returns the driver's immediate answer without showing a message; when the driver
        /// refuses, the busy flag is cleared and the handler detached here.
        /// </summary>
        internal static bool DoAdministrationCheckCard()
        {
            Logger.DoLog("DoAdministrationCheckCard started");
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += CheckCardFinished;
            bool result = PointTerminalUsercontrol.Administration((int)FLX_ADMIN_FUNCTION.ADMIN_CHECK_CARD);
            if (!result)
            {
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= CheckCardFinished;
            }
            return result;
        }

        /// <summary>
        /// Only logs and clears the busy flag; unlike AdminFinished, it leaves TransAdminResult
        /// unchanged and raises no TransResultChanged.
        /// </summary>
        static void CheckCardFinished(object sender, FlexAdminData e)
        {
            Logger.DoLog("CheckCardFinished: " + e.Result + ", " + e.Error);
            TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;

            PointTerminalUsercontrol.AdministrationFinished -= CheckCardFinished;
        }

        /// <summary>
        /// The parameter hides the static TokenPath field, so the argument is used and the field is
        /// not read.
        /// </summary>
        internal static String GetTokenInfo(String TokenPath)
        {
            Logger.DoLog("GetTokenInfo started: " + TokenPath);
            String result = PointTerminalUsercontrol.GetTokenInfo(TokenPath);
            Logger.DoLog("GetTokenInfo result: " + result);
            return result;
        }

        /// <summary>
        /// Looks up a stored transaction by STAN and logs all five items of the tuple before
        /// returning it unchanged.
        /// </summary>
        internal static Tuple<string, string, string, string, string> GetTransactionResult(int SelectedSTAN)
        {
            Logger.DoLog("GetTransactionResult: " + SelectedSTAN);
            Tuple<String, String, String, String, String> result = PointTerminalUsercontrol.GetTransactionResult(SelectedSTAN);
            Logger.DoLog("GetTransactionResult: " + result.Item1 + ", " + result.Item2 + ", " + result.Item3 + ", " + result.Item4 + ", " + result.Item5);
            return result;
        }

        /// <summary>
        /// Hands receipt text to the control and logs the full text first.
        /// </summary>
        internal static void SetInterfaceReceipt(String text)
        {
            Logger.DoLog("SetInterfaceReceipt: " + text);
            PointTerminalUsercontrol.SetInterfaceReceipt(text);
        }

        /// <summary>
        /// Sets receipt header text; it is synchronous and changes no state in this class.
        /// </summary>
        internal static void SetPrintHeader(string p)
        {
            Logger.DoLog("SetPrintHeader: " + p);
            PointTerminalUsercontrol.SetPrintHeader(p);
        }

        /// <summary>
        /// Sets receipt footer text; it is synchronous and changes no state in this class.
        /// </summary>
        internal static void SetPrintFooter(string p)
        {
            Logger.DoLog("SetPrintFooter: " + p);
            PointTerminalUsercontrol.SetPrintFooter(p);
        }

        /// <summary>
        /// Asks the control to print now; it changes no state in this class.
        /// </summary>
        internal static void ForcePrint()
        {
            Logger.DoLog("ForcePrint");
            PointTerminalUsercontrol.ForcePrint();
        }

        /// <summary>
        /// Same admin pattern as the other wrappers, but it writes no log line before the call; its
        /// result arrives in AdminFinished.
        /// </summary>
        internal static bool DoAdministrationSetTeleDoneSettings(string _IP, string port)
        {
            TerminalInUse = TERMINAL_IN_USE_STATE.IN_USE;
            PointTerminalUsercontrol.AdministrationFinished += AdminFinished;

            bool result = PointTerminalUsercontrol.AdministrationSetTeleDoneSettings(_IP, port);
            if (result == false)    // if not true then transaction failed
            {
                MessageBox.Show("Funktion fejlede (Reconciliation)");
                TerminalInUse = TERMINAL_IN_USE_STATE.NOT_IN_USE;
                PointTerminalUsercontrol.AdministrationFinished -= AdminFinished;
            }
            return result;
        }

        /// <summary>
        /// Direct pass-through that returns the driver's integer result unchanged, with no logging
        /// or busy flag.
        /// </summary>
        internal static int DropIp(string ip_addr, string terminal_ident, int to_do)
        {
            return PointTerminalUsercontrol.DropIP(ip_addr, terminal_ident, to_do);
        }

        /// <summary>
        /// Asks the control to abort; no state here is changed, so TerminalInUse is cleared only if
        /// a finished handler later runs.
        /// </summary>
        internal static void Abort()
        {
            PointTerminalUsercontrol.Abort();
        }

        #endregion Other commands
    }
}
