/*
 * A TCP client for a terminal server. Initialize sends an InitTermRequest on the init port and
 * reads one reply. If OverallResult is Success, it takes the request and device ports from that
 * reply, starts a background thread accepting device connections, and connects to the request
 * port. Card and service requests are serialized by ToXml and written on the single requestClient
 * connection, and their replies come back through ReadPrefixed. Device requests are routed to
 * IDeviceAnswers by AnswerDeviceRequest. Outgoing XML is UTF-8 without a length prefix, while
 * incoming messages carry a 4-digit prefix and are decoded as ISO-8859-15. Replies are read by
 * plain string search through ReadAttribute and ReadElement.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Security;

namespace POSTestClient
{
    enum ComType
    {
        IP,
        RS232
    }

    enum IntegrationType
    {
        PSAM,
        FOS5
    }

    enum CardRequestTypes
    {
        Payment,
        Refund,
        BalanceQuery,
        Cancellation,
        Authorisation,
        SuppAuthorisation,
        CaptureAuthorisation,
        CancelAuthorisation,
        ScanBarcodePurchase,
        ScanBarcodeRefund,
        ScanBarcodeAuthorisation,
        Abort,
    }

    enum ServiceRequestTypes
    {
        Login,
        Logoff,
        Reconciliation,
        Diagnosis,
        SignatureOnOff,
        OfflineOnOff,
        AdminMenu,
        GetPreviousResult
    }

    enum DeviceRequestTypes
    {
        GetMenu = 0
    }

    enum TerminalState
    {
        DISCONNECTED,
        CONNECTED,
        OPEN,
        OPEN_NP
    }

    enum MerchantInitiative
    {
        Pin,
        Online,
        Offline,
        ForcedPin,
        ForcedSignature,
        ForcedOffline,
        Default
    }

    enum ConfirmationAnswer
    {
        Y,
        N
    }

    /// <summary>
    /// Answers ZALVOTRA's device requests and asks for a GetPreviousResult's TransactionID; the
    /// main window answers them with its four controls.
    /// </summary>
    interface IDeviceAnswers
    {
        void Show(string requestType, string text);
        ConfirmationAnswer GetConfirmation(string text);
        /// <summary>
        /// Receives the whole request XML, and the returned number becomes the reply's Value.
        /// </summary>
        uint GetMenu(string menuXml);
        string GetKeyInput(string text);
        /// <summary>
        /// Returning 0 cancels GetPreviousResult, and nothing is sent.
        /// </summary>
        uint GetTransID();
    }

    public class InitTermRequest
    {
        /// <summary>
        /// XmlSerializer writes the XmlAttribute fields as attributes of a root element named after
        /// the class, and the other fields as child elements; null fields are left out.
        /// </summary>
        [XmlAttribute] public string RequestType;
        [XmlAttribute] public string PosID;
        public string IntegrationType;
        public string ComType;
        public string ComPortOrIPAddress;
        public string BAUDRATEorTCPIPPORT;
        public string NetworkTestOnly;
    }

    public class CardRequest
    {
        [XmlAttribute] public string RequestType;
        [XmlAttribute] public string PosID;
        [XmlAttribute] public string RequestID;
        [XmlAttribute] public string TransactionID;
        public string TransactionAmount;
        public string CashbackAmount;
        public string VatAmount;
        public string TransactionCurrency;
        /// <summary>
        /// Set to "PIN" or "SIGNATURE" from MerchantInitiative, and otherwise left null and
        /// omitted.
        /// </summary>
        public string ForcedCVM;
        public string ForcedCapability;
        public string KeyEntered;
        public string ScanBarcode;
    }

    public class ServiceRequest
    {
        [XmlAttribute] public string RequestType;
        [XmlAttribute] public string PosID;
        [XmlAttribute] public string RequestID;
        [XmlAttribute] public string TransactionID;
    }

    public class DeviceResponse
    {
        [XmlAttribute] public string RequestType;
        [XmlAttribute] public string PosID;
        [XmlAttribute] public string RequestID;
        [XmlAttribute] public string SequenceID;
        public string Value;
        /// <summary>
        /// Filled only for GetCardConfirmation; every other reply uses Value.
        /// </summary>
        public string CardConfirmResult;
    }

    /// <summary>
    /// The POS side of ZALVOTRA: initialises a terminal on the init port, sends card and service
    /// requests to the request port and reads the 4-digit-prefixed replies, and answers the device
    /// requests ZALVOTRA sends to the device port.
    /// </summary>
    class POSClient
    {
        public string ServerAddress = "127.0.0.1";
        public int InitPort;
        public string PosID = "1";
        public int RequestPort;
        public int DevicePort;
        public TerminalState State;
        /// <summary>
        /// Shared counter for RequestID, incremented before every card and service request,
        /// including Abort.
        /// </summary>
        private uint requestID = 0;
        private IDeviceAnswers answers;
        private TcpClient requestClient;
        private TcpListener deviceListener;
        /// <summary>
        /// Decodes incoming messages only; outgoing XML is written as UTF-8.
        /// </summary>
        private static Encoding iso = Encoding.GetEncoding("ISO-8859-15");

        public POSClient(IDeviceAnswers answers)
        {
            this.answers = answers;
        }

        /// <summary>
        /// Asks ZALVOTRA for a terminal; on success listens on the device port it hands out and
        /// connects to its request port.
        /// </summary>
        public string Initialize(ComType comType, string comPortOrIPAddress, string baudrateOrTcpipPort, IntegrationType integrationType, bool networkTestOnly)
        {
            // Enums go as their names, for example ComType.IP as "IP", and the flag as "Y" or "N".
            InitTermRequest req = new InitTermRequest { RequestType = "InitializeTerminal", PosID = PosID, IntegrationType = integrationType.ToString(), ComType = comType.ToString(), ComPortOrIPAddress = comPortOrIPAddress, BAUDRATEorTCPIPPORT = baudrateOrTcpipPort, NetworkTestOnly = networkTestOnly ? "Y" : "N" };
            string response;
            byte[] data = ToXml(req);
            // The init connection carries one request and one reply and is then closed.
            using (TcpClient init = new TcpClient(ServerAddress, InitPort))
            {
                init.GetStream().Write(data, 0, data.Length);
                response = ReadPrefixed(init.GetStream());
            }
            // On failure the raw reply is returned and requestClient stays unset, so the send
            // methods need a successful Initialize first.
            if (ReadAttribute("OverallResult", response) != "Success")
                return response;
            RequestPort = Convert.ToInt32(ReadElement("RequestPort", response));
            DevicePort = Convert.ToInt32(ReadElement("DevicePort", response));
            // The device listener is started before the request connection, so it already accepts
            // connections when the first request goes out.
            deviceListener = new TcpListener(IPAddress.Any, DevicePort);
            deviceListener.Start();
            new Thread(ListenDevicePort) { IsBackground = true }.Start();
            // ZALVOTRA starts its request listener in a thread of its own, so it may not listen yet.
            for (int i = 0; ; i++)
            {
                try
                {
                    requestClient = new TcpClient(ServerAddress, RequestPort);
                    break;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
            return response;
        }

        /// <summary>
        /// Sends a card request and returns ZALVOTRA's CardResponse; its TransactionID is the time of
        /// day in milliseconds, for GetPreviousResult. Abort is sent on the same connection while
        /// another request runs, and the running request's reply answers it.
        /// </summary>
        public string SendCardRequest(CardRequestTypes type, uint amount, string currency, uint cashback, uint vat, MerchantInitiative initiative, bool keyEntered, string barcode)
        {
            requestID++;
            if (type == CardRequestTypes.Abort)
            {
                // Abort does not read a reply; the request already running picks up the reply from
                // the shared stream.
                Send(new CardRequest { RequestType = "Abort", PosID = PosID, RequestID = requestID.ToString() });
                return "";
            }
            // ScanBarcodeRefund becomes "PrepaidScanRefund". TransactionID is milliseconds since
            // midnight, for example 13:00:00.250 gives 46800250, so the value starts again each
            // day.
            CardRequest req = new CardRequest { RequestType = type.ToString().Replace("ScanBarcode", "PrepaidScan"), PosID = PosID, RequestID = requestID.ToString(), TransactionID = ((uint)DateTime.Now.TimeOfDay.TotalMilliseconds).ToString(), TransactionAmount = amount.ToString(), CashbackAmount = cashback.ToString(), VatAmount = vat.ToString(), TransactionCurrency = currency };
            // ForcedOffline sets both SIGNATURE and OFFLINE, while Pin and Default set neither
            // field.
            if (initiative == MerchantInitiative.ForcedPin)
                req.ForcedCVM = "PIN";
            else if (initiative == MerchantInitiative.ForcedSignature || initiative == MerchantInitiative.ForcedOffline)
                req.ForcedCVM = "SIGNATURE";
            if (initiative == MerchantInitiative.Online)
                req.ForcedCapability = "ONLINE";
            else if (initiative == MerchantInitiative.Offline || initiative == MerchantInitiative.ForcedOffline)
                req.ForcedCapability = "OFFLINE";
            if (keyEntered)
                req.KeyEntered = "Y";
            if (!string.IsNullOrEmpty(barcode))
                req.ScanBarcode = barcode;
            Send(req);
            // Blocks until a complete prefixed reply has been read from the request connection.
            return ReadPrefixed(requestClient.GetStream());
        }

        /// <summary>
        /// Sends a service request and returns ZALVOTRA's ServiceResponse; GetPreviousResult asks
        /// for the TransactionID first (0 = cancel, nothing is sent).
        /// </summary>
        public string SendServiceRequest(ServiceRequestTypes type)
        {
            // The ID is incremented here, so a GetPreviousResult cancelled with 0 still uses up
            // one number.
            ServiceRequest req = new ServiceRequest { RequestType = type.ToString(), PosID = PosID, RequestID = (++requestID).ToString() };
            if (type == ServiceRequestTypes.GetPreviousResult)
            {
                uint transID = answers.GetTransID();
                if (transID == 0)
                    return "";
                req.TransactionID = transID.ToString();
            }
            Send(req);
            string response = ReadPrefixed(requestClient.GetStream());
            TerminalState state;
            // If the element is missing, ReadElement gives "" and TryParse fails, leaving State
            // unchanged; the text must match a member name such as OPEN_NP.
            if (Enum.TryParse(ReadElement("TerminalConnectionState", response), out state))
                State = state;
            return response;
        }

        private void Send(object request)
        {
            // Written without a length prefix, unlike the replies read back.
            byte[] data = ToXml(request);
            requestClient.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Runs for the life of the process and serves one device connection at a time, until the
        /// server closes it.
        /// </summary>
        private void ListenDevicePort()
        {
            while (true)
            {
                using (TcpClient device = deviceListener.AcceptTcpClient())
                {
                    NetworkStream stream = device.GetStream();
                    string request;
                    try
                    {
                        // Each prefixed request gets exactly one reply before the next is read; a
                        // null read means the connection was closed.
                        while ((request = ReadPrefixed(stream)) != null)
                        {
                            byte[] reply = ToXml(AnswerDeviceRequest(request));
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                    catch (IOException) // ZALVOTRA closed the connection before the answer
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Display, Print and AdviceFlag are shown; the others are asked of the user. Each gets one
        /// reply, as ZALVOTRA waits for one.
        /// </summary>
        internal DeviceResponse AnswerDeviceRequest(string request)
        {
            // Echoes the request's identifying attributes, so the server can match the reply to
            // its request.
            DeviceResponse res = new DeviceResponse { RequestType = ReadAttribute("RequestType", request), PosID = ReadAttribute("PosID", request), RequestID = ReadAttribute("RequestID", request), SequenceID = ReadAttribute("SequenceID", request) };
            string text = "";
            // Joins the text after the last '>' of each TextLine piece. For example, <TextLine
            // Row="1">Insert card</TextLine><TextLine>PIN?</TextLine> gives "Insert card\nPIN?".
            // XML entities are left as written.
            foreach (string line in request.Split(new string[] { "</TextLine>" }, StringSplitOptions.None))
                if (line.Contains("<TextLine"))
                    text += (text.Length > 0 ? "\n" : "") + line.Substring(line.LastIndexOf(">") + 1);
            if (res.RequestType == DeviceRequestTypes.GetMenu.ToString())
                res.Value = answers.GetMenu(request).ToString();
            else if (res.RequestType == "GetConfirmation")
                res.Value = answers.GetConfirmation(text).ToString();
            else if (res.RequestType == "GetCardConfirmation")
                res.CardConfirmResult = answers.GetConfirmation(ReadElement("CardCircuit", request) + " " + ReadElement("CardNumber", request)).ToString();
            else if (res.RequestType == "GetKeyInput")
                res.Value = answers.GetKeyInput(text);
            else
                answers.Show(res.RequestType, text);
            return res;
        }

        private static byte[] ToXml(object request)
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapping keeps the xsi and xsd namespace declarations off the root
            // element.
            ns.Add("", "");
            // UTF8Encoding(false) writes no byte-order mark; disposing the writer flushes it
            // before ToArray.
            using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                new XmlSerializer(request.GetType()).Serialize(writer, request, ns);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads one message: 4 ASCII digits giving the whole length, then the XML. Null when the
        /// other side has closed the connection.
        /// </summary>
        private static string ReadPrefixed(Stream stream)
        {
            byte[] prefix = ReadBytes(stream, 4);
            if (prefix == null)
                return null;
            // The prefix counts its own 4 bytes, so "0123" means 119 bytes of XML follow. A prefix
            // that is not a number makes Convert.ToInt32 throw FormatException.
            return iso.GetString(ReadBytes(stream, Convert.ToInt32(Encoding.ASCII.GetString(prefix)) - 4));
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            // Read may return fewer bytes than asked, so this loops until count bytes have
            // arrived; a 0 result means end of stream and gives null.
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, count - read)) == 0)
                    return null;
            return data;
        }

        internal static string ReadAttribute(string name, string xml)
        {
            // Finds the first occurrence anywhere in the text, and the name must be preceded by a
            // space and followed by =". If absent, it returns "".
            int start = xml.IndexOf(" " + name + "=\"");
            if (start < 0)
                return "";
            // Skips the space, the name, '=' and the quote: for ' RequestID="7"' the value starts
            // at the 7.
            start += name.Length + 3;
            return xml.Substring(start, xml.IndexOf("\"", start) - start);
        }

        internal static string ReadElement(string name, string xml)
        {
            // Only a bare <name> opening tag matches, and both the first opening and first closing
            // tags are used; if either is missing, it returns "".
            int start = xml.IndexOf("<" + name + ">");
            int end = xml.IndexOf("</" + name + ">");
            if (start < 0 || end < 0)
                return "";
            // ReadElement("RequestPort", "<RequestPort>6001</RequestPort>") skips the 13
            // characters of "<RequestPort>" and returns "6001".
            return xml.Substring(start + name.Length + 2, end - start - name.Length - 2);
        }
    }
}
