/*
 * Tests SimpleSpinConnectServer through its real main window. FormFixture runs SpinConnectMainF on
 * its own STA thread and offers OnUi and Item for reaching it from test threads. Each test starts
 * the server on a free loopback port unless it is already open. It then sends semicolon-separated
 * messages over TCP and checks the replies, the log file and the window's status texts; ClickStart
 * closes and reads back any message boxes the server opens.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace SimpleSpinConnectServer.Tests
{
    /// <summary>The main window on its own UI thread, as Program.Main runs it.</summary>
    public class FormFixture : IDisposable
    {
        public SpinConnectMainF Form;
        private readonly Thread ui;

        public FormFixture()
        {
            var shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                // Form is created on the UI thread and assigned before Shown can fire, so it is
                // set by the time the constructor's wait returns.
                Form = new SpinConnectMainF();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // Windows Forms needs a single-threaded apartment. As a background thread, it cannot
            // keep the test process alive.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(30000), "window did not open");
        }

        public T OnUi<T>(Func<T> f) { return (T)Form.Invoke(f); }

        public ToolStripItem Item(string name)
        {
            // Searches the ToolStrips placed directly on the form, including all nested drop-down
            // items. First throws if no item has the given name.
            return OnUi(() => Form.Controls.OfType<ToolStrip>().SelectMany(t => All(t.Items)).First(i => i.Name == name));
        }

        private static System.Collections.Generic.IEnumerable<ToolStripItem> All(ToolStripItemCollection items)
        {
            foreach (ToolStripItem i in items)
            {
                yield return i;
                if (i is ToolStripDropDownItem d)
                    foreach (var c in All(d.DropDownItems)) yield return c;
            }
        }

        public void Dispose()
        {
            // BeginInvoke keeps disposal from blocking on the UI thread. Closing the main form
            // ends Application.Run, and the join waits up to 10 seconds.
            Form.BeginInvoke(new Action(Form.Close));
            ui.Join(10000);
        }
    }

    public class ServerTests : IClassFixture<FormFixture>
    {
        private static readonly Encoding Latin9 = Encoding.GetEncoding("ISO-8859-15");
        private readonly FormFixture f;
        /// <summary>
        /// Static because xunit creates a new ServerTests instance per test while the server stays
        /// open on one port across them.
        /// </summary>
        private static int port;

        public ServerTests(FormFixture fixture) { f = fixture; }

        private static int FreePort()
        {
            // Port 0 makes the system pick an unused port, which is released again so the server
            // can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        private string Status()
        {
            // Reads as "Start/Server Closed" or "Stop/Server Open": the start item's caption
            // followed by the status label.
            return f.OnUi(() => f.Item("startToolStripMenuItem").Text + "/" + f.Item("toolStripStaStoLBL").Text);
        }

        /// <summary>Clicks Server Set &gt; Start with the given port text; closes the message boxes and returns their texts.</summary>
        private string ClickStart(string portText)
        {
            f.OnUi(() => f.Form.IpPort.Text = portText);
            var start = f.Item("startToolStripMenuItem");
            // BeginInvoke is used rather than Invoke because a message box shown by the click
            // would keep Invoke from returning until the box closed.
            f.Form.BeginInvoke(new Action(start.PerformClick));
            string shown = "";
            // Fifteen passes of 100 ms, about 1.5 seconds in all; each pass closes every open form
            // other than the main window and collects its text.
            for (int i = 0; i < 15; i++)
            {
                Thread.Sleep(100);
                shown += f.OnUi(() =>
                {
                    string texts = "";
                    foreach (var o in Application.OpenForms.Cast<Form>().Where(o => o != f.Form).ToList())
                    {
                        // Mono's message box keeps its text in msgbox_text
                        texts += o.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o) ?? o.Text;
                        o.Close();
                    }
                    return texts;
                });
            }
            return shown;
        }

        private void EnsureStarted()
        {
            if (Status() == "Stop/Server Open") return;
            port = FreePort();
            Assert.Equal("", ClickStart(port.ToString()));
            Assert.Equal("Stop/Server Open", Status());
        }

        private static string Send(string message)
        {
            using (var c = new TcpClient())
            {
                c.Connect(IPAddress.Loopback, port);
                var s = c.GetStream();
                byte[] b = Latin9.GetBytes(message);
                s.Write(b, 0, b.Length);
                var answer = new StringBuilder();
                var buf = new byte[4096];
                int n;
                while ((n = s.Read(buf, 0, buf.Length)) > 0) answer.Append(Latin9.GetString(buf, 0, n));
                Assert.EndsWith("\0", answer.ToString());
                return answer.ToString().TrimEnd('\0');
            }
        }

        [Fact]
        public void VersionRequestIsAnswered()
        {
            EnsureStarted();
            // The second field is echoed back. Version 1.0 answers 0 in the third field and 2.0
            // answers 1.
            Assert.Equal("401;1;0;", Send("004;1;1.0;x;"));
            Assert.Equal("401;2;1;", Send("004;2;2.0;x;"));
        }

        [Fact]
        public void BillRequestGivesListAndBill()
        {
            EnsureStarted();
            // The last field selects the request: 0 gives the list of three receipts, 1 gives the
            // bill, and 9 gives an answer with 14 in place of a bill.
            Assert.Equal("102;2;0;3;1;Receipt 1;2;Receipt 2;3;Receipt 3;", Send("001;2;0;0;0;"));
            Assert.Equal("101;3;0;1;0;P;13450;250;DKK;", Send("001;3;0;0;1;"));
            Assert.Equal("101;4;14;", Send("001;4;0;0;9;"));
        }

        [Fact]
        public void OneToOneGivesLastBillOrNoBill()
        {
            EnsureStarted();
            var mode = (ToolStripComboBox)f.Item("ConnectionTypeSelection");
            int count = f.Form.ReceiptCount;
            f.OnUi(() => mode.SelectedIndex = 1); // ONE-TO-ONE
            try
            {
                Assert.Equal("101;3;0;3;0;P;20900;250;DKK;", Send("001;3;0;0;1;"));
                // With ReceiptCount at 0, the one-to-one bill request gets the same 14 answer as
                // an unknown bill.
                f.Form.ReceiptCount = 0; // no bill open
                Assert.Equal("101;4;14;", Send("001;4;0;0;1;"));
            }
            finally
            {
                f.Form.ReceiptCount = count;
                f.OnUi(() => mode.SelectedIndex = 0);
            }
        }

        private const string Result002 = "002;9;1;P;0;0000;ABC123;457112XXXXXX1234;DKK;13450;000123;0;2690;0;0;;0;0;0;12345;42;00;7;h1;h2;h3;;";

        [Fact]
        public void TransactionResultIsLoggedAndGetsReceipt()
        {
            EnsureStarted();
            Send("001;3;0;0;1;");
            string reply = Send(Result002);
            Assert.StartsWith("201;9;1;0;;Bøf", reply);
            Assert.Contains("Card Pur.", reply);

            var logs = new XmlDocument();
            logs.Load(System.IO.Path.Combine(f.Form.HomePath, "Logs.xml"));
            var all = logs.GetElementsByTagName("Log");
            // LogCount must match the number of Log elements. The last Log is the transaction just
            // sent, with its amount stored as the currency followed by the amount.
            Assert.Equal(logs.GetElementsByTagName("LogCount")[0].InnerText, all.Count.ToString());
            var last = all[all.Count - 1];
            Assert.Equal("457112XXXXXX1234", last["MaskedPan"].InnerText);
            Assert.Equal("DKK13450", last["Amount"].InnerText);
        }

        [Fact]
        public async Task LoyaltyCardOkIsApprovedAndPrintedOnNextReceipt()
        {
            EnsureStarted();
            // Runs on a task because the server holds the reply until the confirmation dialog is
            // answered.
            var reply = Task.Run(() => Send("003;5;1;0;0;DKK;13450;16;0;1234567890123456=4912;"));
            Form dialog = null;
            for (int i = 0; i < 100 && dialog == null; i++)
            {
                Thread.Sleep(100);
                dialog = Application.OpenForms.OfType<ConfermLoyaltyCard>().FirstOrDefault();
            }
            Assert.NotNull(dialog);
            // The button is clicked on the dialog's own thread.
            dialog.Invoke(new Action(((Button)dialog.Controls["LoyaltyOK"]).PerformClick));
            Assert.Equal("301;5;1;16;", await reply);

            Send("001;3;0;0;1;");
            Assert.StartsWith("201;9;1;0;;Loyalty Card\n", Send(Result002));
        }

        [Fact]
        public void Rs232MessageNeedsItsCrc()
        {
            var link = new CommunicationsLink(f.Form) { conTyp = "RS232" };
            var processor = new MessageProcessor(f.Form, link);
            var crc = new CRCcalculator();
            string check = "123456789";
            // calcCRC appends the CRC in decimal plus a ";" to the string in place, so "123456789"
            // gains "10673;".
            crc.calcCRC(ref check);
            Assert.Equal("12345678910673;", check); // CRC-16, poly 0x1021, start 0xFFFF

            string request = "004;1;1.0;x;";
            crc.calcCRC(ref request);
            string expected = "401;1;0;";
            crc.calcCRC(ref expected);
            Assert.Equal(expected, processor.Incomming(request));

            // Here "1;" stands where the CRC belongs and does not match, so the answer is
            // "401;0;30;" with its own CRC appended.
            string bad = "004;1;1.0;x;1;";
            string crcError = "401;0;30;";
            crc.calcCRC(ref crcError);
            Assert.Equal(crcError, processor.Incomming(bad));
        }

        [Fact]
        public void FailedStartLeavesServerClosed()
        {
            if (Status() == "Stop/Server Open")
            {
                // If an earlier test left the server open, one click stops it so this test begins
                // from the closed state.
                f.Form.Invoke(new Action(f.Item("startToolStripMenuItem").PerformClick));
            }
            // A non-numeric port is refused with this message, and the server stays closed.
            Assert.Equal("Porten skal være et tal", ClickStart("abc"));
            Assert.Equal("Start/Server Closed", Status());

            var blocker = new TcpListener(IPAddress.Loopback, 0);
            blocker.Start();
            try
            {
                // Starting on a port already in use shows a message, leaves the server closed and
                // makes the port field editable again.
                Assert.NotEqual("", ClickStart(((IPEndPoint)blocker.LocalEndpoint).Port.ToString()));
                Assert.Equal("Start/Server Closed", Status());
                Assert.True(f.OnUi(() => f.Form.IpPort.Enabled));
            }
            finally { blocker.Stop(); }
        }
    }
}
