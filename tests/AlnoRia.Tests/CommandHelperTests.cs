/*
 * The tests start the server program inside the test process by reflection and register two
 * terminals through its init port. They then drive it with CommandHelper, the same way the window
 * does. Lazy runs the start once, on first use by any test, and every test shares the two
 * terminals it returns. Replies are checked by reading values and attributes out of the XML with
 * ParseHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Xunit;

namespace AlnoRia.Tests
{
    /// <summary>
    /// AlnoRia's CommandHelper driving ZALVOTRA, whose Main runs in this process with this
    /// assembly's config (init port 49500), on two NetworkTestOnly terminals.
    /// </summary>
    public class CommandHelperTests
    {
        const string Server = "127.0.0.1";
        const int InitPort = 49500;
        static CommandHelper helper = new CommandHelper();
        /// <summary>
        /// In Lazy's default thread-safe mode, Start runs at most once. If Start throws, that
        /// exception is cached and rethrown in every test that uses the terminals.
        /// </summary>
        static Lazy<ActiveTerminal[]> terminals = new Lazy<ActiveTerminal[]>(Start);

        static ActiveTerminal[] Start()
        {
            // Main is found as a non-public static method and invoked with an empty argument
            // array. It runs on a background thread, so a server loop that never returns does not
            // keep the test host alive.
            MethodInfo main = Assembly.Load("ZALVOTRA").GetType("ZALVOTRA.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            new Thread(() => main.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
            // This polls the init port until it accepts a connection. Each failure waits 100 ms.
            // Once i reaches 100, the filter is false and the SocketException escapes, so Start
            // gives up after about ten seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient(Server, InitPort).Close();
                    break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
            ActiveTerminal[] started = new ActiveTerminal[2];
            for (int i = 0; i < 2; i++)
            {
                // The terminals register as AR0 and AR1. Each reply's RequestPort gives the port
                // used for that terminal's later requests.
                string reply = helper.SendRequest(Server, InitPort, CommandHelper.XMLStart + "<InitTermRequest RequestType=\"InitializeTerminal\" PosID=\"AR" + i +
                    "\"><IntegrationType>PSAM</IntegrationType><ComType>IP</ComType><ComPortOrIPAddress>127.0.0.1</ComPortOrIPAddress><BAUDRATEorTCPIPPORT>9100</BAUDRATEorTCPIPPORT><NetworkTestOnly>Y</NetworkTestOnly></InitTermRequest>");
                started[i] = new ActiveTerminal("AR" + i, Convert.ToInt32(ParseHelper.ReadXMLValue("RequestPort", reply)));
            }
            return started;
        }

        [Fact]
        public void GetInitializedTerminalsListsBothTerminalsWithTheirRequestPorts()
        {
            ActiveTerminal[] started = terminals.Value;

            List<ActiveTerminal> listed = helper.GetInitializedTerminals(Server, InitPort);

            // The comparison is ordered, so the server must list exactly these two terminals, in
            // registration order.
            Assert.Equal(new[] { "AR0 " + started[0].RequestPort, "AR1 " + started[1].RequestPort },
                listed.ConvertAll(t => t.PosID + " " + t.RequestPort));
            Assert.True(listed.TrueForAll(t => t.ButtonEnabled));
        }

        [Fact]
        public void AdminFunctionRunsTheCommandWithItsParameters()
        {
            AdminFunction function = helper.ReadAdminFunctions(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdminFunctions.xml"), Languages.DK).Find(f => f.FunctionID == 38);

            // The two values fill the slots that MainWindow labels Currency and Batch number for
            // function 38. The other four slots stay null.
            string reply = helper.RunAdminFunction(Server, terminals.Value[1], function.FunctionID, new string[] { "208", "5", null, null, null, null });

            Assert.Equal("AdminFunction", ParseHelper.ReadPropertyValue("RequestType", reply));
            Assert.Equal("AR1", ParseHelper.ReadPropertyValue("PosID", reply));
            Assert.Contains("ADMIN_SET_BATCH_NUMBERS", ParseHelper.ReadPropertyValue("SubCodeMessage", reply));
        }

        [Fact]
        public void SearchReturnsTheMatchingLinesAndNotItsOwnRequests()
        {
            ActiveTerminal terminal = terminals.Value[0];
            // The trailing space keeps, for example, "Ports: 5000 " from matching a line with
            // "Ports: 50001".
            string ports = "Ports: " + terminal.RequestPort + " ";
            List<string> found = new List<string>();
            // The search is retried up to 50 times, 100 ms apart, because the registration line
            // may not be in the log yet.
            for (int i = 0; i < 50 && found.Count == 0; i++, Thread.Sleep(100))
                found = helper.SearchLogFile(Server, terminal, ports);
            // A fresh GUID cannot be in the log beforehand. The first search's own request may get
            // logged, so the second search, 500 ms later, checks that such a request line is not
            // reported as a hit.
            string absent = Guid.NewGuid().ToString();

            List<string> first = helper.SearchLogFile(Server, terminal, absent);
            Thread.Sleep(500);
            List<string> second = helper.SearchLogFile(Server, terminal, absent);

            Assert.NotEmpty(found);
            Assert.All(found, line => Assert.Contains(ports, line));
            // Each hit is expected to start with today's date folder, the PosID and log.log,
            // followed by " (".
            Assert.Contains(found, line => line.StartsWith(Path.Combine(DateTime.Now.ToString("yyyy-MM-dd"), "AR0", "log.log") + " ("));
            Assert.Empty(first);
            Assert.Empty(second);
        }

        [Fact]
        public void LogFilesAreListedAndFetched()
        {
            ActiveTerminal terminal = terminals.Value[1];
            string name = Path.Combine(DateTime.Now.ToString("yyyy-MM-dd"), "AR1", "log.log");

            List<string> names = helper.GetLogFileList(Server, terminal);
            string text = helper.GetSpecificLogFile(Server, terminal, name);

            Assert.Contains(name, names);
            Assert.Contains("Ports: " + terminal.RequestPort, text);
        }

        [Fact]
        public void AnElementWithAttributesReadsAsMissingAndNotAsTheTextBeforeIt()
        {
            // The start tag here carries an attribute, so the expected result is the empty string
            // and not text from elsewhere in the document.
            Assert.Equal("", ParseHelper.ReadXMLValue("LogFileName", "<ZALVOTRALogFile><LogFileName Type=\"log\">log.log</LogFileName></ZALVOTRALogFile>"));
        }

        [Fact]
        public void SetUpdateFlagIsReadBackWithItsIntervalAndFile()
        {
            ActiveTerminal terminal = terminals.Value[0];
            string file = Path.GetTempFileName();
            // 20000 copies of an 11-character line give 220000 ASCII bytes.
            string content = string.Concat(Enumerable.Repeat("ZALVOTRA 2\n", 20000)); // larger than one socket read
            File.WriteAllText(file, content);
            DateTime start = new DateTime(2026, 12, 18, 7, 0, 0);

            // An empty DLL path means no DLL file is sent, so DLLHash is expected to be empty.
            string set = helper.SetUpdateFlag(Server, terminal, true, start, start.AddHours(16), file, "");
            string flag = helper.SendRequest(Server, terminal.RequestPort, helper.BuildServiceRequest("GetUpdateFlag", terminal.PosID, ""));
            string update = helper.SendRequest(Server, terminal.RequestPort, helper.BuildServiceRequest("GetUpdateFile", terminal.PosID, ""));
            // The file is deleted before the asserts, so a failing assert does not leave it
            // behind.
            File.Delete(file);

            Assert.Equal("Success", ParseHelper.ReadPropertyValue("OverallResult", set));
            Assert.Equal("Y", ParseHelper.ReadXMLValue("DoUpdate", flag));
            Assert.Equal(start, DateTime.Parse(ParseHelper.ReadXMLValue("UpdateIntervalStart", flag)));
            Assert.Equal(start.AddHours(16), DateTime.Parse(ParseHelper.ReadXMLValue("UpdateIntervalEnd", flag)));
            // BitConverter.ToString gives uppercase hex pairs joined by dashes. Removing the
            // dashes gives the plain uppercase SHA-256 hex expected from the server.
            Assert.Equal(BitConverter.ToString(SHA256.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes(content))).Replace("-", ""), ParseHelper.ReadXMLValue("ZALVOTRAHash", update));
            // The file comes back as base64 and must decode to exactly the content written, so the
            // large file has to arrive whole.
            Assert.Equal(content, System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(ParseHelper.ReadXMLValue("ZALVOTRAFile", update))));
            Assert.Equal("", ParseHelper.ReadXMLValue("DLLHash", update));
        }
    }
}
