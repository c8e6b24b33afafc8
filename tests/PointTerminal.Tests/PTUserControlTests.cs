/*
 * Runs PTUserControl against flxdrv. LoadedTerminal, an xunit class fixture, configures and loads
 * the terminal once, and every test reuses it. Wait turns the control's completion events into
 * blocking calls by subscribing before it starts the operation, and Pay wraps Transaction with it.
 * The tests then check the event data against the receipts and token files the control writes
 * under the working directory.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PointTerminal;
using Xunit;

namespace PointTerminal.Tests
{
    // Loads the terminal on the flxdrv stand-in once; the driver is one per process.
    public class LoadedTerminal
    {
        internal readonly PTUserControl Terminal = new PTUserControl();
        internal readonly FlexTermResult Loaded;
        internal FlexTerminalData Data;

        public LoadedTerminal()
        {
            // The stand-in's terminal hands over and takes tokens.
            Environment.SetEnvironmentVariable("FLXDRV_TOKEN", "1");
            // A fresh working directory for each run means receipt and token files from earlier
            // runs cannot satisfy the assertions.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PointTerminal.Tests-" + Guid.NewGuid())).FullName);
            Assert.True(Terminal.SetTerminalConfiguration((int)TERMINALTYPE.PSAM, (int)COM_TYPE.IP, "127.0.0.1", 9999, (int)FLX_TRACE_LEVEL.FLX_NO_TRACE_AT_ALL, false, true));
            // Data is filled from TerminalDataFinished. Subscribing before LoadTerminal lets the
            // tests read the properties reported during the load.
            Terminal.TerminalDataFinished += (s, e) => Data = e;
            Loaded = PTUserControlTests.Wait<FlexTermResult>(h => Terminal.LoadFinished += h, () => Terminal.LoadTerminal());
        }
    }

    public class PTUserControlTests : IClassFixture<LoadedTerminal>
    {
        private readonly PTUserControl terminal;
        private readonly LoadedTerminal loaded;

        public PTUserControlTests(LoadedTerminal loaded)
        {
            this.loaded = loaded;
            terminal = loaded.Terminal;
        }

        internal static T Wait<T>(Action<EventHandler<T>> subscribe, Action start)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            // Subscribing before start catches an event raised synchronously inside start.
            // Handlers are never removed, so when the same event is raised later, the earlier
            // handlers call TrySetResult on completed sources, which does nothing.
            subscribe((s, e) => done.TrySetResult(e));
            start();
            // Waits up to 30 seconds; a timeout fails with "no event" instead of blocking forever.
            Assert.True(done.Task.Wait(30000), "no event");
            return done.Task.Result;
        }

        private FlexTransactionData Pay(FLX_TRANSTYPE type, uint amount, uint cashback, string tokenPath)
        {
            // Transaction must return true; the result itself comes through TransactionFinished.
            return Wait<FlexTransactionData>(h => terminal.TransactionFinished += h, () => Assert.True(terminal.Transaction(
                (int)type, amount, 0, 0, 0, cashback, (int)FLX_CURR_CODES.DKK,
                (int)FLX_MERCHANT_INITIATIVE.MI_PIN, "", false, tokenPath, 17, "")));
        }

        [Fact]
        public void LoadConnectsOpensAndReadsTheTerminalProperties()
        {
            Assert.Equal((uint)CONNECT_RETURN_VALUES.CONNECT_OK, loaded.Loaded.Result);
            Assert.Equal(8, loaded.Data.TERMINALID.Length);
            Assert.Equal("208", loaded.Data.DEFAULTCURRENCY);
            Assert.Equal("PSAM", loaded.Data.TERMINAL_TYPE);
        }

        [Fact]
        public void PaymentRaisesTransactionFinishedWithTheAmountsAndSavesTheReceipt()
        {
            CardDataEventArgs card = null;
            terminal.AcceptCard += (s, e) => card = e;
            FlexTransactionData payment = Pay(FLX_TRANSTYPE.FLX_TRANS_PURCHASE, 12500, 2000, "");
            // Receipts are saved as Kvitteringer/ID-<STAN>.txt in code page 28605, which must be
            // used here so that Ø in BELØB decodes correctly.
            string receipt = File.ReadAllText("Kvitteringer/ID-" + payment.STAN + ".txt", Encoding.GetEncoding(28605));

            Assert.Equal((uint)RETURN_VALUES.SUCCESS, payment.Result);
            Assert.Equal(0u, payment.Error);
            Assert.Equal(12500u, payment.Amount);
            Assert.Equal(2000u, payment.AmountCashback);
            Assert.Equal("PBS_CARD", card.CardType);
            Assert.Equal(card.CardNumber, payment.PAN);
            Assert.Matches("^[0-9]{6}$", payment.STAN);
            Assert.Equal(payment.STAN, payment.BinaryStan);
            Assert.Equal(loaded.Data.TERMINALID, payment.BinaryTerminalID);
            Assert.Contains("GODKENDT", receipt);
            Assert.All(new[] { payment.BinaryAuthorizationCode, payment.DTHR, payment.TCC }, Assert.NotEmpty);
            Assert.Contains("AUT.KODE " + payment.BinaryAuthorizationCode + " ", receipt);
            Assert.Contains("\n" + payment.DTHR + "\n", receipt);
            Assert.Contains("\n" + payment.TCC + "\n", receipt);
            // The total is the amount plus the cashback: 12500 + 2000 = 14500, printed as 145,00
            // on the receipt.
            Assert.Equal("14500", payment.BinaryAmountTotal);
            Assert.Contains("BELØB DKK 145,00", receipt);
            Tuple<string, string, string, string, string> stored = terminal.GetTransactionResult(int.Parse(payment.STAN));
            // Item1 is the total, Item2 the currency code 208 and Item5 the STAN.
            Assert.Equal(new[] { "14500", "208", payment.STAN }, new[] { stored.Item1, stored.Item2, stored.Item5 });
        }

        [Fact]
        public void AuthorisationHandsOverTheTokenThatACaptureTakes()
        {
            FlexTransactionData authorisation = Pay(FLX_TRANSTYPE.FLX_TRANS_ORIGINAL_AUTH, 30000, 0, "");
            // The authorisation's token file is Tokens/<TERMINALID>-<STAN>.tok, and its token
            // equals the STAN.
            string token = Path.Combine("Tokens", loaded.Data.TERMINALID + "-" + authorisation.STAN + ".tok");
            FlexTransactionData withoutToken = Pay(FLX_TRANSTYPE.FLX_TRANS_CAPTURE, 25000, 0, "");
            FlexTransactionData capture = Pay(FLX_TRANSTYPE.FLX_TRANS_CAPTURE, 25000, 0, token);

            Assert.Equal(authorisation.STAN, authorisation.Token);
            string[] info = terminal.GetTokenInfo(token).Split(',');
            Assert.True(info.Length >= 12);
            // Fields 3 and 4 of the token info are the authorised amount and the currency.
            Assert.Equal(new[] { "30000", "DKK" }, new[] { info[3], info[4] });
            // A capture with no token path fails, while the same capture with the token file
            // succeeds.
            Assert.Equal((uint)RETURN_VALUES.FAILURE, withoutToken.Result);
            Assert.Equal((uint)RETURN_VALUES.SUCCESS, capture.Result);
        }

        [Fact]
        public void AdministrationHandsItsParametersToTheDriver()
        {
            FlexAdminData ok = Wait<FlexAdminData>(h => terminal.AdministrationFinished += h, () => Assert.True(terminal.AdministrationSetBatchNumber(208, "42")));

            Assert.Equal((uint)RETURN_VALUES.SUCCESS, ok.Result);
            // The administration receipt is written to an Adm-* file in Kvitteringer and carries
            // the batch number.
            Assert.Contains(Directory.GetFiles("Kvitteringer", "Adm-*"), f => File.ReadAllText(f).Contains("Batch 42"));
        }
    }
}
