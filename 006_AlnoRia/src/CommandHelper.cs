using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;

namespace AlnoRia
{
    /// <summary>
    /// Builds AlnoRia's requests to ZALVOTRA and reads its replies. Holds no state and has only an
    /// empty constructor.
    /// </summary>
    internal class CommandHelper
    {
        internal const string XMLStart = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        public CommandHelper()
        {
        }

        /// <summary>
        /// Sends one request in UTF-8 on its own connection and returns ZALVOTRA's ISO-8859-15
        /// reply without its length prefix. The prefix gives the reply's length plus 4 in four
        /// digits, or more digits for a longer reply. ZALVOTRA restarts a terminal's listener when
        /// a client leaves, so a connection made in that moment is refused or reset before any
        /// reply: the request is then sent again.
        /// </summary>
        internal string SendRequest(string serverIP, int port, string request)
        {
            for (int attempt = 1; ; attempt++)
            {
                string prefix = "";
                try
                {
                    using (TcpClient client = new TcpClient(serverIP, port))
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] data = Encoding.UTF8.GetBytes(request);
                        stream.Write(data, 0, data.Length);

                        int next;
                        while ((next = stream.ReadByte()) != '<')
                        {
                            if (next == -1)
                                throw new IOException("ZALVOTRA closed the connection without a reply");
                            prefix += (char)next;
                        }
                        byte[] reply = new byte[Convert.ToInt32(prefix) - 4];
                        reply[0] = (byte)'<';
                        for (int read = 1, n; read < reply.Length; read += n)
                        {
                            n = stream.Read(reply, read, reply.Length - read);
                            if (n == 0)
                                throw new IOException("ZALVOTRA closed the connection in the middle of its reply");
                        }
                        return Encoding.GetEncoding("ISO-8859-15").GetString(reply);
                    }
                }
                catch (Exception e) when ((e is SocketException || e is IOException) && prefix == "" && attempt < 10)
                {
                    Thread.Sleep(100);
                }
            }
        }

        internal string BuildServiceRequest(string requestType, string posID, string body)
        {
            return XMLStart + "<ServiceRequest RequestType=\"" + requestType + "\" PosID=\"" + posID + "\" RequestID=\"1\">" + body + "</ServiceRequest>";
        }

        /// <summary>The terminals ZALVOTRA has initialised, from a GetInitializedTerminal request to its init port.</summary>
        internal List<ActiveTerminal> GetInitializedTerminals(string serverIP, int initPort)
        {
            string reply = SendRequest(serverIP, initPort, XMLStart + "<InitTermRequest RequestType=\"GetInitializedTerminal\" PosID=\"\"></InitTermRequest>");
            List<ActiveTerminal> terminals = new List<ActiveTerminal>();
            foreach (string entry in Split(reply, "<Terminal "))
            {
                terminals.Add(new ActiveTerminal(ParseHelper.ReadPropertyValue("PosID", entry), Convert.ToInt32(ParseHelper.ReadXMLValue("RequestPort", entry))));
            }
            return terminals;
        }

        /// <summary>
        /// Reads the entries for one language from an AdminFunctions.xml (self-closing elements with
        /// FctId, Description, MenuTitle, MenuActive and Country); ID numbers them in file order.
        /// </summary>
        internal List<AdminFunction> ReadAdminFunctions(string path, Languages language)
        {
            List<AdminFunction> functions = new List<AdminFunction>();
            string all = File.ReadAllText(path, Encoding.GetEncoding("ISO-8859-15"));
            string[] entries = all.Substring(all.IndexOf("<AdminFunctions>") + "<AdminFunctions>".Length).Split(new string[] { "/>" }, StringSplitOptions.None);
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i].Trim();
                if (!entry.StartsWith("<") || entry.StartsWith("</") || ParseHelper.ReadPropertyValue("Country", entry) != language.ToString())
                    continue;
                string elementType = entry.Substring(1, entry.IndexOf(" ") - 1);
                functions.Add(new AdminFunction(elementType, ParseHelper.ReadPropertyValue("Description", entry), ParseHelper.ReadPropertyValue("MenuTitle", entry),
                    Convert.ToInt32(ParseHelper.ReadPropertyValue("FctId", entry)), ParseHelper.ReadPropertyValue("MenuActive", entry) == "1", language.ToString(), i));
            }
            return functions;
        }

        /// <summary>
        /// Runs an admin function on the terminal; parameters[i] goes as Parameter(i+1), a null
        /// one is left out. Returns ZALVOTRA's ServiceResponse.
        /// </summary>
        internal string RunAdminFunction(string serverIP, ActiveTerminal terminal, int functionID, string[] parameters)
        {
            string body = "<AdminCommand>" + functionID + "</AdminCommand>";
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i] != null)
                    body += "<Parameter" + (i + 1) + ">" + parameters[i] + "</Parameter" + (i + 1) + ">";
            }
            return SendRequest(serverIP, terminal.RequestPort, BuildServiceRequest("AdminFunction", terminal.PosID, body));
        }

        /// <summary>
        /// The log lines holding the search string, as "file (line): text". The search string goes
        /// inside ZALVOTRALogFile so ZALVOTRA logs the request outside the searchable logs.
        /// </summary>
        internal List<string> SearchLogFile(string serverIP, ActiveTerminal terminal, string searchString)
        {
            string reply = SendRequest(serverIP, terminal.RequestPort, BuildServiceRequest("SearchLogFile", terminal.PosID,
                "<ZALVOTRALogFile><SearchString>" + searchString + "</SearchString></ZALVOTRALogFile>"));
            List<string> lines = new List<string>();
            foreach (string entry in Split(reply, "<ZALVOTRALogFile>"))
            {
                lines.Add(ParseHelper.ReadXMLValue("LogFileName", entry) + " (" + ParseHelper.ReadXMLValue("LogFileLineNumber", entry) + "): " +
                    ParseHelper.ReadXMLValue("LogFileLineString", entry));
            }
            return lines;
        }

        /// <summary>The names of ZALVOTRA's log files, relative to its log folder.</summary>
        internal List<string> GetLogFileList(string serverIP, ActiveTerminal terminal)
        {
            string reply = SendRequest(serverIP, terminal.RequestPort, BuildServiceRequest("GetLogFileList", terminal.PosID, ""));
            List<string> names = new List<string>();
            foreach (string entry in Split(reply, "<ZALVOTRALogFile>"))
            {
                names.Add(ParseHelper.ReadXMLValue("LogFileName", entry));
            }
            return names;
        }

        /// <summary>The text of one log file of the list; empty when ZALVOTRA sends none.</summary>
        internal string GetSpecificLogFile(string serverIP, ActiveTerminal terminal, string logFileName)
        {
            string reply = SendRequest(serverIP, terminal.RequestPort, BuildServiceRequest("GetSpecificLogFile", terminal.PosID,
                "<ZALVOTRALogFile><LogFileName>" + logFileName + "</LogFileName></ZALVOTRALogFile>"));
            return Encoding.UTF8.GetString(Convert.FromBase64String(ParseHelper.ReadXMLValue("FileStream", reply)));
        }

        /// <summary>
        /// Sets the terminal's update flag, interval and files; an empty path sends no file and an
        /// empty hash. A hash is the file's SHA-256 in hex.
        /// </summary>
        internal string SetUpdateFlag(string serverIP, ActiveTerminal terminal, bool doUpdate, DateTime start, DateTime end, string zalvotraFilePath, string dllFilePath)
        {
            string body = "<DoUpdate>" + (doUpdate ? "Y" : "N") + "</DoUpdate>" +
                "<UpdateIntervalStart>" + start.ToString("yyyy-MM-dd HH:mm:ss") + "</UpdateIntervalStart>" +
                "<UpdateIntervalEnd>" + end.ToString("yyyy-MM-dd HH:mm:ss") + "</UpdateIntervalEnd>" +
                FileElements("ZALVOTRA", zalvotraFilePath) + FileElements("DLL", dllFilePath);
            return SendRequest(serverIP, terminal.RequestPort, BuildServiceRequest("SetUpdateFlag", terminal.PosID, body));
        }

        private static string FileElements(string name, string path)
        {
            string hash = "";
            string file = "";
            if (path != "")
            {
                byte[] content = File.ReadAllBytes(path);
                using (SHA256 sha = SHA256.Create())
                {
                    hash = BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "");
                }
                file = Convert.ToBase64String(content);
            }
            return "<" + name + "Hash>" + hash + "</" + name + "Hash><" + name + "File>" + file + "</" + name + "File>";
        }

        /// <summary>The pieces of a reply that follow each occurrence of the marker.</summary>
        private static List<string> Split(string reply, string marker)
        {
            List<string> pieces = new List<string>(reply.Split(new string[] { marker }, StringSplitOptions.None));
            pieces.RemoveAt(0);
            return pieces;
        }
    }
}
