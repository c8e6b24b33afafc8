/*
 * Keeps a growing XML log of payment-terminal responses in Logs.xml under the main form's
 * HomePath. The constructor loads that file, first writing an empty skeleton if it is missing, and
 * reads the stored count into memory. Each ReciptResponceLog call builds one Log element from the
 * response fields, turns the type and result codes into readable text through GetType and
 * GetResult, appends the element, bumps the count and saves the whole document back to disk. The
 * in-memory XmlDocument and the counter field are shared by every call, so the file on disk always
 * mirrors the document after a call finishes.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace SimpleSpinConnectServer
{
    class LogCenter
    {
        /// <summary>
        /// Source of HomePath, the folder that holds Logs.xml.
        /// </summary>
        private SpinConnectMainF Main;
        /// <summary>
        /// The whole log lives in memory and is rewritten to disk on every call.
        /// </summary>
        private XmlDocument LogsXML;
        /// <summary>
        /// Mirrors the LogCount element and is copied back into it after each new entry.
        /// </summary>
        private int LogCounter= 0;

        public LogCenter(SpinConnectMainF MainT)
        {
            Main = MainT;
            LogsXML = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities that the file
            // might reference.
            LogsXML.XmlResolver = null;
            if (File.Exists(Path.Combine(Main.HomePath, "Logs.xml")))
            {
                LogsXML.Load(Path.Combine(Main.HomePath, "Logs.xml"));
            }
            else
            {
                // The skeleton must be fully written and the writer closed before the Load below
                // opens the same path.
                CreateLogFile();
                LogsXML.Load(Path.Combine(Main.HomePath, "Logs.xml"));
            }
            // Runs only after a document is loaded, because it reads LogCount from it.
            InitLogCounter();
        }
        /// <summary>
        /// Writes the minimal document: a Logs root whose first child is LogCount set to 0.
        /// ReciptResponceLog relies on LogCount being the first child.
        /// </summary>
        private void CreateLogFile()
        {
            StreamWriter LogFile = new StreamWriter(Path.Combine(Main.HomePath, "Logs.xml"));
            LogFile.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            LogFile.WriteLine("<Logs>");
            LogFile.WriteLine("  <LogCount>0</LogCount>");
            LogFile.WriteLine("</Logs>");
            LogFile.Dispose();
            LogFile.Close();
        }
        /// <summary>
        /// Throws if no LogCount element exists, because LogList[0] is then null, or if its text is
        /// not a whole number. Only the first LogCount element is read.
        /// </summary>
        private void InitLogCounter()
        {
            XmlNodeList LogList = LogsXML.GetElementsByTagName("LogCount");
            LogCounter = Convert.ToInt32(LogList[0].InnerText);
        }
        public void ReciptResponceLog(int terminalID, int checkID, string Type, int Result, 
            string ASW1ASW2, string CRCID, 
            string MaskedPan, string Currency, int Amount, string BatchID, int Fee, 
            int Vat, int Extra, int CashBack,
            string CurrencyDCC, int AmountDCC, int FeeDCC, int ExtraDCC,
            int PsamID, int Stan, string ConditionCode, string Receipt, int ClerkID, int CRCCalculated, string vasJsonResult, string Hash1, string Hash2, string Hash3)
        {
            // The document root; every new Log element is appended under it, after LogCount and
            // earlier entries.
            XmlNode Logs= LogsXML.SelectSingleNode("Logs");
            XmlNode Log = LogsXML.CreateNode(XmlNodeType.Element, "Log", null);
            XmlNode TerminalID = LogsXML.CreateNode(XmlNodeType.Element, "TerminaID", null);
            XmlNode TransactionType = LogsXML.CreateNode(XmlNodeType.Element, "TransactionType", null);
            XmlNode CheckID = LogsXML.CreateNode(XmlNodeType.Element, "CheckID", null);
            XmlNode ReceiptData = LogsXML.CreateNode(XmlNodeType.Element, "Receipt", null);
            XmlNode MaskedPanData = LogsXML.CreateNode(XmlNodeType.Element, "MaskedPan", null);
            XmlNode AmountData = LogsXML.CreateNode(XmlNodeType.Element, "Amount", null);
            XmlNode VatData = LogsXML.CreateNode(XmlNodeType.Element, "VAT", null);
            XmlNode FeeData = LogsXML.CreateNode(XmlNodeType.Element, "FEE", null);
            XmlNode GratuityData = LogsXML.CreateNode(XmlNodeType.Element, "Gratuity", null);
            XmlNode TotalData = LogsXML.CreateNode(XmlNodeType.Element, "Total", null);
            XmlNode ClerkId = LogsXML.CreateNode(XmlNodeType.Element, "ClerkID", null);
            XmlNode ResultData = LogsXML.CreateNode(XmlNodeType.Element, "Result", null);
            XmlNode ASW1ASW2Data = LogsXML.CreateNode(XmlNodeType.Element, "ASW1ASW2", null);
            XmlNode BatchIDData = LogsXML.CreateNode(XmlNodeType.Element, "BatchID", null);
            XmlNode PsamIdData = LogsXML.CreateNode(XmlNodeType.Element, "PsamID", null);
            XmlNode CRCIDData = LogsXML.CreateNode(XmlNodeType.Element, "CRCID", null);
            XmlNode StanData = LogsXML.CreateNode(XmlNodeType.Element, "Stan", null);
            XmlNode ConditionCodeData = LogsXML.CreateNode(XmlNodeType.Element, "ConditionCode", null);
            XmlNode CRCCalculatedData = LogsXML.CreateNode(XmlNodeType.Element, "RS232CRC", null);

            
            // The three hash strings are stored under these fixed element names, in the order
            // Hash1, Hash2, Hash3.
            XmlNode HashData1 = LogsXML.CreateNode(XmlNodeType.Element, "KVITTERINGDK", null);
            XmlNode HashData2 = LogsXML.CreateNode(XmlNodeType.Element, "EKVITTERINGDK", null);
            XmlNode HashData3 = LogsXML.CreateNode(XmlNodeType.Element, "NETDSDK", null);

            TerminalID.InnerText = terminalID.ToString();
            TransactionType.InnerText = GetType(Type);
            CheckID.InnerText = checkID.ToString();
            // The leading newline and trailing newline plus tabs put the multi-line receipt on its
            // own lines inside the element in the saved file.
            ReceiptData.InnerText = "\r\n" + Receipt + "\r\n\t\t";
            MaskedPanData.InnerText = MaskedPan;
            // Money values are stored as the currency text followed by the integer with no
            // separator, for example Currency "EUR" and Amount 1500 give "EUR1500".
            AmountData.InnerText = Currency + Amount.ToString();
            VatData.InnerText = Currency + Vat.ToString();
            FeeData.InnerText = Currency + Fee.ToString();
            GratuityData.InnerText = Currency + Extra.ToString();
            // The total is Amount + Fee + Extra; Vat and CashBack are not added. For example, 1000
            // + 50 + 200 is stored as Currency followed by "1250".
            TotalData.InnerText = Currency + Convert.ToString(Amount + Fee + Extra);
            ClerkId.InnerText = ClerkID.ToString();
            ResultData.InnerText = GetResult(Result);
            ASW1ASW2Data.InnerText = ASW1ASW2;
            BatchIDData.InnerText = BatchID;
            PsamIdData.InnerText = PsamID.ToString();
            CRCIDData.InnerText = CRCID.ToString();
            StanData.InnerText = Stan.ToString();
            ConditionCodeData.InnerText = ConditionCode;
            CRCCalculatedData.InnerText = CRCCalculated.ToString();
            
            HashData1.InnerText = Hash1;
            HashData2.InnerText = Hash2;
            HashData3.InnerText = Hash3;


            // Append order fixes the child order in the file: the base amounts, then the optional
            // DCC block, then clerk and technical fields, the hashes, and RS232CRC last.
            Log.AppendChild(TerminalID);
            Log.AppendChild(TransactionType);
            Log.AppendChild(CheckID);
            Log.AppendChild(ReceiptData);
            Log.AppendChild(MaskedPanData);
            Log.AppendChild(AmountData);
            Log.AppendChild(VatData);
            Log.AppendChild(FeeData);
            Log.AppendChild(GratuityData);
            Log.AppendChild(TotalData);
            // The DCC elements go between Total and ClerkID only when a DCC currency string is
            // supplied. DCCTotal is summed the same way as Total.
            if (CurrencyDCC != "")
            {
                XmlNode DCCRateData = LogsXML.CreateNode(XmlNodeType.Element, "DCCAmount", null);
                XmlNode DCCFeeData = LogsXML.CreateNode(XmlNodeType.Element, "DCCFee", null);
                XmlNode DCCGratuityData = LogsXML.CreateNode(XmlNodeType.Element, "DCCGratuity", null);
                XmlNode DCCTotalData = LogsXML.CreateNode(XmlNodeType.Element, "DCCTotal", null);
                DCCRateData.InnerText = CurrencyDCC + AmountDCC.ToString();
                DCCFeeData.InnerText = CurrencyDCC + FeeDCC.ToString();
                DCCGratuityData.InnerText = CurrencyDCC + ExtraDCC.ToString();
                DCCTotalData.InnerText = CurrencyDCC + Convert.ToString(AmountDCC + FeeDCC + ExtraDCC);
                Log.AppendChild(DCCRateData);
                Log.AppendChild(DCCFeeData);
                Log.AppendChild(DCCGratuityData);
                Log.AppendChild(DCCTotalData);
            }
            Log.AppendChild(ClerkId);
            Log.AppendChild(ResultData);
            Log.AppendChild(ASW1ASW2Data);
            Log.AppendChild(BatchIDData);
            Log.AppendChild(PsamIdData);
            Log.AppendChild(CRCIDData);
            Log.AppendChild(StanData);
            Log.AppendChild(ConditionCodeData);
            Log.AppendChild(HashData1);
            Log.AppendChild(HashData2);
            Log.AppendChild(HashData3);
            Log.AppendChild(CRCCalculatedData);

            // The VAS text is wrapped in a VasResponse element with a nested Result child. Setting
            // InnerText stores the JSON as escaped text, not as XML markup.
            if (!String.IsNullOrEmpty(vasJsonResult)) // we have a json string
            {
                XmlNode VasResponseData1 = LogsXML.CreateNode(XmlNodeType.Element, "VasResponse", null);
                XmlNode VasResponseData2 = LogsXML.CreateNode(XmlNodeType.Element, "Result", null);
                VasResponseData2.InnerText = vasJsonResult;
                Log.AppendChild(VasResponseData1);
                VasResponseData1.AppendChild(VasResponseData2);
            }

            // The entry is attached before the count changes, so the saved count matches the
            // number of Log elements added through this instance.
            Logs.AppendChild(Log);
            LogCounter++;
            // Assumes LogCount is still the first child of Logs, as CreateLogFile writes it. A
            // file with a different first child would have that node's text overwritten.
            XmlNode LogCounterData = Logs.FirstChild;
            LogCounterData.InnerText = LogCounter.ToString();
            // Each call saves the entire document, so the cost of a call grows with the number of
            // stored entries.
            LogsXML.Save(Path.Combine(Main.HomePath, "Logs.xml"));
        }
        /// <summary>
        /// Maps the one-letter transaction code to a label. Matching is case-sensitive, and any
        /// other value, including null, gives "Unknown".
        /// </summary>
        private string GetType(string TerminalType)
        {
            switch (TerminalType)
            {
                case "P":
                    TerminalType = "Card Purchase"; break;
                case "R":
                    TerminalType = "Card Refund"; break;
                case "S":
                    TerminalType = "Forced Signatur"; break;
                case "O":
                    TerminalType = "Forced Offline"; break;
                case "C":
                    TerminalType = "Cancellation"; break;
                case "M":
                    TerminalType = "Cash Purchase"; break;
                case "B":
                    TerminalType = "Cash Refund"; break;
                default:
                    TerminalType = "Unknown"; break;
            }
            return TerminalType;
        }
        /// <summary>
        /// Maps the numeric result code to a label. Codes not listed, such as 3 or 15, give
        /// "Unknown Result".
        /// </summary>
        private string GetResult(int result)
        {
            string Result;
            switch (result)
            {
                case 0:
                    Result="Approved";break;
                case 1:
                    Result = "Declined"; break;
                case 2:
                    Result = "Syntax Error"; break;
                case 10:
                    Result = "Bill Found"; break;
                case 11:
                    Result = "Lock by another Terminal"; break;
                case 12:
                    Result = "Bill isn't Ready"; break;
                case 13:
                    Result = "Unknown Terminal ID"; break;
                case 14:
                    Result = "Unknown Bill"; break;
                case 16:
                    Result = "Approved Loyalty Card"; break;
                case 17:
                    Result = "Declined Loyalty Card"; break;
                case 20:
                    Result = "No more Transactions"; break;
                case 21:
                    Result = "New transaktion on same waiter should follow"; break;
                case 22:
                    Result = "New transaction on same check should follow"; break;
                case 23:
                    Result = "End of Day"; break;
                case 30:
                    Result = "CRC Error"; break;
                case 40:
                    Result = "Start \"End of Day\""; break;
                case 41:
                    Result = "Start \"Clean Terminal\""; break;
                default:
                    Result = "Unknown Result"; break;
            }
            return Result;
        }
    }
}
