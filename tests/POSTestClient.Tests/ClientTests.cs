/*
 * Drives the ZALVOTRA server end to end through POSClient. The first Initialize starts ZALVOTRA's
 * Main once on a background thread and waits until its init port accepts connections. Every test
 * then initializes its own client with a distinct PosID and an Answers object that plays the
 * operator. Requests block until the server answers, so the abort test runs its payment on a
 * separate task.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace POSTestClient.Tests
{
    /// <summary>
    /// POSTestClient's client code driving ZALVOTRA, whose Main runs in this process with this
    /// assembly's config (init port 39500): NetworkTestOnly terminals, and a PSAM terminal on the
    /// flxdrv stand-in.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Set once Main is up, and read and written only under the lock in Initialize.
        /// </summary>
        static bool started;

        /// <summary>Records the device requests and answers them as an operator would.</summary>
        class Answers : IDeviceAnswers
        {
            /// <summary>
            /// Each entry is the request type and the text joined by ": ", in arrival order. Show
            /// adds entries under a lock on the list.
            /// </summary>
            public List<string> Shown = new List<string>();
            public List<string> Asked = new List<string>();
            /// <summary>
            /// Set by every Show. The abort test waits on it so the abort goes out only after the
            /// payment has reached the display.
            /// </summary>
            public ManualResetEvent FirstDisplay = new ManualResetEvent(false);
            public uint TransID;

            public void Show(string requestType, string text)
            {
                lock (Shown)
                    Shown.Add(requestType + ": " + text);
                FirstDisplay.Set();
            }

            public ConfirmationAnswer GetConfirmation(string text)
            {
                Asked.Add(text);
                // Every confirmation is accepted.
                return ConfirmationAnswer.Y;
            }

            public uint GetMenu(string menuXml)
            {
                Asked.Add(menuXml);
                // Answers every menu with 0 and records its XML so a test can check what was
                // offered.
                return 0;
            }

            public string GetKeyInput(string text)
            {
                Asked.Add(text);
                return "";
            }

            public uint GetTransID()
            {
                // Returns whatever a test last stored in TransID, which is 0 until then.
                return TransID;
            }
        }

        static POSClient Initialize(string posID, Answers answers, IntegrationType integration, bool networkTestOnly)
        {
            // The lock makes concurrent first callers start Main only once.
            lock (typeof(ClientTests))
            {
                if (!started)
                {
                    MethodInfo main = Assembly.Load("ZALVOTRA").GetType("ZALVOTRA.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                    // Main is private and takes an empty argument array. Running it on a
                    // background thread lets the test process exit without stopping it.
                    new Thread(() => main.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
                    for (int i = 0; ; i++)
                    {
                        try
                        {
                            // This is a probe connection, closed at once. The filter lets attempts
                            // 0 to 99 retry after 100 ms; the 101st failure throws and fails the
                            // test after about 10 seconds.
                            new TcpClient("127.0.0.1", 39500).Close();
                            break;
                        }
                        catch (SocketException) when (i < 100)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    started = true;
                }
            }
            POSClient client = new POSClient(answers) { InitPort = 39500, PosID = posID };
            string response = client.Initialize(ComType.IP, "127.0.0.1", "9100", integration, networkTestOnly);
            Assert.Equal("Success", POSClient.ReadAttribute("OverallResult", response));
            return client;
        }

        static string Payment(POSClient client, CardRequestTypes type, uint amount, MerchantInitiative initiative)
        {
            // Only the type, amount and initiative vary. The currency is always DKK and the
            // remaining arguments are fixed.
            return client.SendCardRequest(type, amount, "DKK", 0, 0, initiative, false, "");
        }

        [Fact]
        public void PaymentShowsTheDisplayLinesAndTheReceipt()
        {
            Answers answers = new Answers();
            POSClient client = Initialize("PTC1", answers, IntegrationType.FOS5, true);

            string response = Payment(client, CardRequestTypes.Payment, 10000, MerchantInitiative.Default);

            Assert.Equal("Success", POSClient.ReadAttribute("OverallResult", response));
            Assert.Equal("10000", POSClient.ReadElement("TransactionAmount", response));
            // The whole list is compared, so any extra or reordered request fails the test.
            Assert.Equal(new[] { "Display: NetworkTestOnly1", "Display: NetworkTestOnly2", "Display: NetworkTestOnly3", "Display: NetworkTestOnly4",
                "Print: Receipt\nLine1\nLine2\nLine3\næøå" }, answers.Shown);
        }

        [Fact]
        public void AbortDuringPaymentAnswersAborted()
        {
            Answers answers = new Answers();
            POSClient client = Initialize("PTC2", answers, IntegrationType.FOS5, true);
            Task<string> payment = Task.Run(() => Payment(client, CardRequestTypes.Payment, 100, MerchantInitiative.Default));
            answers.FirstDisplay.WaitOne(10000);

            // The abort itself answers with an empty string; the outcome is reported on the
            // payment's response instead.
            Assert.Equal("", client.SendCardRequest(CardRequestTypes.Abort, 0, "", 0, 0, MerchantInitiative.Default, false, ""));

            Assert.Equal("Aborted", POSClient.ReadAttribute("OverallResult", payment.Result));
        }

        [Fact]
        public void ServiceRequestsAskForTheMenuAndTheTransactionID()
        {
            Answers answers = new Answers();
            POSClient client = Initialize("PTC3", answers, IntegrationType.FOS5, true);
            string payment = Payment(client, CardRequestTypes.Payment, 4200, MerchantInitiative.Default);
            // The payment's TransactionID is stored so that GetTransID returns it when asked.
            answers.TransID = uint.Parse(POSClient.ReadAttribute("TransactionID", payment));

            string menu = client.SendServiceRequest(ServiceRequestTypes.AdminMenu);
            string previous = client.SendServiceRequest(ServiceRequestTypes.GetPreviousResult);

            Assert.Equal("Success", POSClient.ReadAttribute("OverallResult", menu));
            // Assert.Single confirms the menu was the only question asked and that it offered the
            // entry checked here.
            Assert.Contains("<TextLine Command=\"1\" Description=\"End of day\">Afstemning</TextLine>", Assert.Single(answers.Asked));
            Assert.Equal(answers.TransID.ToString(), POSClient.ReadAttribute("TransactionID", previous));
            Assert.Equal("Success", POSClient.ReadAttribute("OverallResult", previous));
            Assert.Equal("4200", POSClient.ReadElement("TransactionAmount", previous));
        }

        [Fact]
        public void PsamRequestsUseZalvotrasNames()
        {
            Answers answers = new Answers();
            POSClient client = Initialize("PTC4", answers, IntegrationType.PSAM, false);
            // PSAM with networkTestOnly set to false goes to the flxdrv terminal, which is logged
            // in before any card request.
            Assert.Equal("Success", POSClient.ReadAttribute("OverallResult", client.SendServiceRequest(ServiceRequestTypes.Login)));

            string signature = Payment(client, CardRequestTypes.Payment, 12500, MerchantInitiative.ForcedSignature);
            string scan = client.SendCardRequest(CardRequestTypes.ScanBarcodePurchase, 100, "DKK", 0, 0, MerchantInitiative.Default, false, "5701234567892");

            Assert.Equal("Success", POSClient.ReadAttribute("OverallResult", signature));
            // ForcedSignature produces exactly one confirmation question, which Answers accepts.
            Assert.Equal("Signatur korrekt?", Assert.Single(answers.Asked));
            Assert.Equal("0", POSClient.ReadAttribute("SubCode", scan));
        }
    }
}
