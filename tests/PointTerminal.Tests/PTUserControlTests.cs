using System;
using System.IO;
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
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PointTerminal.Tests-" + Guid.NewGuid())).FullName);
            Assert.True(Terminal.SetTerminalConfiguration((int)TERMINALTYPE.PSAM, (int)COM_TYPE.IP, "127.0.0.1", 9999, (int)FLX_TRACE_LEVEL.FLX_NO_TRACE_AT_ALL, false, true));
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
            subscribe((s, e) => done.TrySetResult(e));
            start();
            Assert.True(done.Task.Wait(30000), "no event");
            return done.Task.Result;
        }

        private FlexTransactionData Pay(uint amount, uint cashback)
        {
            return Wait<FlexTransactionData>(h => terminal.TransactionFinished += h, () => Assert.True(terminal.Transaction(
                (int)FLX_TRANSTYPE.FLX_TRANS_PURCHASE, amount, 0, 0, 0, cashback, (int)FLX_CURR_CODES.DKK,
                (int)FLX_MERCHANT_INITIATIVE.MI_PIN, "", false, "", 17, "")));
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
            FlexTransactionData e1 = Pay(12500, 2000);

            Assert.Equal((uint)RETURN_VALUES.SUCCESS, e1.Result);
            Assert.Equal(0u, e1.Error);
            Assert.Equal(12500u, e1.Amount);
            Assert.Equal(2000u, e1.AmountCashback);
            Assert.Equal("PBS_CARD", card.CardType);
            Assert.Equal(card.CardNumber, e1.PAN);
            Assert.Matches("^[0-9]{6}$", e1.STAN);
            Assert.Equal(e1.STAN, e1.BinaryStan);
            Assert.Equal(loaded.Data.TERMINALID, e1.BinaryTerminalID);
            Assert.Contains("GODKENDT", File.ReadAllText("Kvitteringer/ID-" + e1.STAN + ".txt"));
            Tuple<string, string, string, string, string> stored = terminal.GetTransactionResult(int.Parse(e1.STAN));
            Assert.Equal(new[] { "14500", "208", e1.STAN }, new[] { stored.Item1, stored.Item2, stored.Item5 });
        }

        [Fact]
        public void AdministrationHandsItsParametersToTheDriver()
        {
            FlexAdminData ok = Wait<FlexAdminData>(h => terminal.AdministrationFinished += h, () => Assert.True(terminal.AdministrationSetBatchNumber(208, "42")));

            Assert.Equal((uint)RETURN_VALUES.SUCCESS, ok.Result);
            Assert.Contains(Directory.GetFiles("Kvitteringer", "Adm-*"), f => File.ReadAllText(f).Contains("Batch 42"));
        }
    }
}
