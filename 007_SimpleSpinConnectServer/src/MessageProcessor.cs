/*
 * Parses semicolon-delimited requests and builds a reply string for each. Incomming takes the
 * three-character type code before the first ';' and passes the rest to one handler. On the RS232
 * link it first checks and strips a trailing checksum, then runs the reply through CRCcalculator.
 * Handlers share state in fields: a 001 request loads a receipt through LoadRecipet, and a later
 * 002 request logs and returns that receipt. An accepted 003 loyalty dialog queues extra text for
 * the next 002. Parse errors throw back to CommunicationsLink, which then sends no reply.
 */
using System;
using System.Linq;
using System.Timers;

namespace SimpleSpinConnectServer
{
    /// <summary>
    /// CommunicationsLink builds one instance, so every TCP client thread and the serial handler
    /// call Incomming on the same object and see the same fields.
    /// </summary>
    class MessageProcessor
    {
        private SpinConnectMainF Main;
        private CommunicationsLink Com;
        private LogCenter Log;
        private ConfermLoyaltyCard Loyalty;
        private CRCcalculator CRCC = new CRCcalculator();
        /// <summary>
        /// LoadRecipet sets TotalTemp to the total without its separator, ReceiptID to the 1-based
        /// receipt number and RecieptTemp to the column-formatted receipt text. LoyaltyRecipt holds
        /// text taken from the loyalty dialog.
        /// </summary>
        private string TotalTemp, ReceiptID, RecieptTemp = "", LoyaltyRecipt = "";
        /// <summary>
        /// Set by an accepted 003 request and cleared only when a 002 request with receipt type 0
        /// puts LoyaltyRecipt into its reply.
        /// </summary>
        private bool LoyaltyTrans = false;
        /// <summary>
        /// Public so CommunicationsLink.ResetCRC can set it back to true. Only the RS232 path in
        /// Incomming changes it, so on Ethernet it keeps its last value.
        /// </summary>
        public bool CRCtrue = true;
        /// <summary>
        /// Holds the checksum of the latest RS232 message. CheckResult logs it whatever link the
        /// 002 request arrived on.
        /// </summary>
        private int CRCcalculated = 0;

        public MessageProcessor(SpinConnectMainF MainT, CommunicationsLink ComT)
        {
            Main = MainT;
            Com = ComT;
            Log = new LogCenter(Main);
        }

        public string Incomming(string message)
        {
            Main.ConCounter();
            if (Com.conTyp == "RS232")
            {
                // getCRC works on its own copy, so message is still whole at this point.
                CRCcalculated = getCRC(message);

                // The input must end with the body fields, then the checksum, then ';'. For
                // "004;7;1.2;x;1234;" this step gives "004;7;1.2;x;1234". The next step reads 1234
                // from after the last ';', and the one after keeps "004;7;1.2;x;" for the
                // handlers.
                message = message.Substring(0, message.LastIndexOf(";"));
                int CRC = Convert.ToInt32(message.Substring(message.LastIndexOf(";") + 1, message.Length - message.LastIndexOf(";") - 1));
                if (CRCcalculated == CRC)
                { CRCtrue = true; }
                else
                { CRCtrue = false; }
                message = message.Substring(0, message.LastIndexOf(";") + 1);
            }
            
            
            // On a mismatch no handler runs and a fixed error reply is returned.
            if (CRCtrue)
            {
                // A message shorter than three characters makes Substring throw, and the exception
                // reaches the caller.
                string TyepeMess = message.Substring(0, 3);
                message = message.Substring((message.IndexOf(";") + 1), message.Length - message.IndexOf(";") - 1);
          
                switch (TyepeMess)
                {
                    case "001": message = GetCheckResponce(message); break;            
                    case "002": message = CheckResult(message); break;
                    case "003": message = MSCLoyaltyCard(message); break;
                    case "004": message = VersionInformation(message); break;
                    // An unknown type code is echoed back inside a fixed reply.
                    default: message = TyepeMess + ";0;2;"; break;
                }

            }
                //CRC fejl
            else
            { message = "401;0;30;"; }

            //beregning af CRC
            if (Com.conTyp == "RS232")
            { CRCC.calcCRC(ref message); }
            return message;
        }
        private string GetCheckResponce(string message)
        {
            // Reads four ';'-terminated integer fields in order. A missing ';' or non-numeric text
            // throws.
            int RequestID = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
 
            int ManuelSig = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);

            int IntegraSort = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);

            int ListReciptT = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);

            // Any remaining text is discarded and the reply is built from scratch.
            message = "";
            int ReceiptCount = Main.ReceiptCount;

            // Is Integra
            if (IntegraSort == 0 && ListReciptT == 0 && Main.LIST)
            {
                // When LIST is on and both selectors are 0, the reply carries the result, the
                // receipt count and one entry per receipt from ReceiptList.
                message = "102;" + RequestID + ";" + Main.GetResult() + ";" + ReceiptCount + ";" + ReceiptList();
            }
            // Integra No 0?
            else if (Main.LIST)
            {
                // ska det sorteres efter dagen
                if (IntegraSort == 0)
                {
                    // With IntegraSort 0 the receipt number comes from ListReciptT, otherwise from
                    // IntegraSort, and it must lie in 1..ReceiptCount. Example: with ReceiptCount
                    // 3, ListReciptT 2 loads receipt 2, while 0 or 5 gives the short reply with
                    // code 14.
                    if (ListReciptT <= ReceiptCount && ListReciptT > 0)
                    {
                        // LoadRecipet must run before the reply is built. It sets ReceiptID and
                        // TotalTemp, and also RecieptTemp, which a later 002 request returns.
                        LoadRecipet(ListReciptT);
                        message = "101;" + RequestID + ";" + ManuelSig + ";" + ReceiptID + ";" + Main.GetResult() + ";" + Main.GetTransactionType() + ";" + TotalTemp + ";250;" + Main.Currency + ";";
                    }
                                   
                    //der er ikke en kundkvit.
                    else
                    {
                        message = "101;" + RequestID + ";14;";
                    }
                }
                else
                {
                    if (IntegraSort <= ReceiptCount && IntegraSort > 0)
                    {
                        LoadRecipet(IntegraSort);
                        message = "101;" + RequestID + ";" + ManuelSig + ";" + ReceiptID + ";" + Main.GetResult() + ";" + Main.GetTransactionType() + ";" + TotalTemp + ";250;" + Main.Currency + ";";
                    }
                    //der er ikke en kundkvit.
                    else
                    {
                        message = "101;" + RequestID + ";14;";
                    }
                }
            }

            // sidste transaction
            else if (ReceiptCount > 0)
            {
                // With LIST off, both selectors are ignored and the newest receipt, number
                // ReceiptCount, is served.
                LoadRecipet(ReceiptCount);
                message = "101;" + RequestID + ";" + ManuelSig + ";" + ReceiptID + ";" + Main.GetResult() + ";" + Main.GetTransactionType() + ";" + TotalTemp + ";250;" + Main.Currency + ";";
            }
            //der er ikke en kundkvit.
            else
            {
                message = "101;" + RequestID + ";14;";
            }
        
            return message;
        }
        private string CheckResult(string message)
        {

            //variable
            int RequestID, API, ReciptType, LFreceipt, AuthCode, NumberOfLines, ErrorPrint, 
                CashRounding, POSlAnguage, DateOffidenceSupport, PrintChoiseSupport, ExcryptSupport, ServerIP, ExcryptData;
            // This local ReceiptID hides the field set by LoadRecipet, so parsing it here leaves
            // the field unchanged.
            string Resultset, LanguageSelect, LocalCurrency, Host, ReceiptID, DateOfTransaction, CashRoundingAmount, 
                AdditionalData, Information, ManualEntry, PrintCheckSum, IDCode;

            //modtagelsen
            RequestID = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            // Each pair of lines takes the text up to the next ';' and then drops that text and
            // its ';'. All 26 fields must be present and ';'-terminated, and the integer ones must
            // parse, or an exception ends the request.
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            API = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            Resultset = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ReciptType = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            LanguageSelect = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            LocalCurrency = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            Host = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ReceiptID = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            LFreceipt = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            DateOfTransaction = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            AuthCode = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            NumberOfLines = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            CashRounding = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ErrorPrint = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            CashRoundingAmount = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            POSlAnguage = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            DateOffidenceSupport = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            PrintChoiseSupport = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ExcryptSupport = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ServerIP = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            AdditionalData = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ExcryptData = Convert.ToInt32(message.Substring(0, message.IndexOf(";")));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            Information = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            ManualEntry = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            PrintCheckSum = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);
            IDCode = message.Substring(0, message.IndexOf(";"));
            message = message.Substring(message.IndexOf(";") + 1, message.Length - message.IndexOf(";") - 1);

            // RecieptTemp comes from the latest LoadRecipet and CRCcalculated from the latest
            // RS232 message, not from this request.
            Log.ReciptResponceLog(RequestID, API, Resultset, ReciptType, LanguageSelect, LocalCurrency, Host, ReceiptID,
                LFreceipt, DateOfTransaction, AuthCode, NumberOfLines, CashRounding, ErrorPrint, CashRoundingAmount, POSlAnguage,
                DateOffidenceSupport, PrintChoiseSupport, ExcryptSupport, ServerIP, AdditionalData, RecieptTemp, ExcryptData, 
                CRCcalculated, IDCode, Information, ManualEntry, PrintCheckSum);
            message = "";
            // Only receipt type 0 carries receipt text. Any other type returns an empty receipt
            // field.
            if (ReciptType == 0)
            {
                if (LoyaltyTrans)
                {
                    // Loyalty text comes first, then a blank line, then the receipt. Clearing the
                    // flag means the loyalty text appears in one reply only.
                    message = "201;" + RequestID + ";" + API + ";" + Main.GetResult() + ";;" + LoyaltyRecipt + "\n\n" + RecieptTemp + ";";
                    LoyaltyTrans = false;
                }
                else
                { message = "201;" + RequestID + ";" + API + ";" + Main.GetResult() + ";;" + RecieptTemp + ";"; }
            }
            else
            { message = "201;" + RequestID + ";" + API + ";" + Main.GetResult() + ";;;"; }
            return message; 
        }
        private string MSCLoyaltyCard(string message)
        {
            //variabel
            int RequestID, API, CustomerCardLength, CardNumberLength, Track1Length;
            string CustomerCardData, ExpirityDate, CardName;
            long Track2, TrackTag;

            // læser meddelelsen ind
            string[] Fields = message.Split(';');
            // Fields are taken by position after Split, so fewer than nine fields throws.
            RequestID = Convert.ToInt32(Fields[0]);
            API = Convert.ToInt32(Fields[1]);
            CustomerCardData = Fields[2];
            ExpirityDate = Fields[3];
            CardName = Fields[4];
            CustomerCardLength = Convert.ToInt32(Fields[5]);
            CardNumberLength = Convert.ToInt32(Fields[6]);
            Track1Length = Convert.ToInt32(Fields[7]);
            // Field 8 must be two integers joined by '=': "123=456" gives TrackTag 123 and Track2
            // 456. Converting to long drops leading zeros before the values are passed on as
            // strings.
            TrackTag = Convert.ToInt64(Fields[8].Substring(0, Fields[8].IndexOf("=")));
            Track2 = Convert.ToInt64(Fields[8].Substring(Fields[8].IndexOf("=") + 1, Fields[8].Length - Fields[8].IndexOf("=") - 1));


            //åbner loyalty kortet
            Loyalty = new ConfermLoyaltyCard(TrackTag.ToString(), Track2.ToString(), CardName, CustomerCardLength);
            // ShowDialog is modal, so the communication thread that called in waits here until the
            // dialog closes.
            Loyalty.ShowDialog();
            message = "";
            // An accepted dialog stores its receipt text, read before Dispose, and sets
            // LoyaltyTrans for the next 002 reply. A declined dialog leaves both unchanged.
            if (Loyalty.Ok)
            {
                message = "301;" + RequestID + ";" + API + ";16;";
                LoyaltyRecipt = Loyalty.LoyaltyReciept;
                Loyalty.Dispose();
                LoyaltyTrans = true;
            }
            else
            {
                message = "301;" + RequestID + ";" + API + ";17;";
                Loyalty.Dispose();
            }
            return message;
        }
        private string VersionInformation(string message)
        {
            //variabel
            int RequestID, PCsortware, Model;
            string PCsortwareTyp, VersionInformation;
            //læser meddelelsen ind
            string[] Fields = message.Split(';');
            RequestID = Convert.ToInt32(Fields[0]);
            PCsortwareTyp = Fields[1];
            VersionInformation = Fields[2];


            // Field 1 is split at its first '.': "1.3" gives 1 and 3 and a reply with 0, while
            // "2.0" gives a reply with 1. Text without a '.' makes Substring throw.
            PCsortware = Convert.ToInt16(PCsortwareTyp.Substring(0, PCsortwareTyp.IndexOf(".")));
            Model = Convert.ToInt16(PCsortwareTyp.Substring(PCsortwareTyp.IndexOf(".") + 1, PCsortwareTyp.Length - (PCsortwareTyp.IndexOf(".") + 1)));
            
            message = "";
            if (PCsortware == 1 && Model >= 0)
            {
                message = "401;" + RequestID + ";" + 0 + ";";
            }
            else
            {
                message = "401;" + RequestID + ";" + 1 + ";";
            }
            return message; 
        }
        private string ReceiptList()
        {
            string StringConnect = "";
            int i = 0;
            // For ReceiptCount 3 this builds "1;Receipt 1;2;Receipt 2;3;Receipt 3;". For 0 it
            // returns an empty string.
            while (i < Main.ReceiptCount)
            {
                i++;
                StringConnect = StringConnect +i +";Receipt " + i + ";";
            }
            return StringConnect;
        }
        private void LoadRecipet(int Recipt)
        {
            ReceiptID = Recipt.ToString();
            // Recipt is 1-based. Row Recipt-1 holds the name lines, the price lines and the total
            // text in columns 0, 1 and 2.
            string ProductsListString = Main.Reciepts[Recipt - 1, 0];
            string RecieptListString = Main.Reciepts[Recipt - 1, 1];
            TotalTemp = Main.Reciepts[Recipt - 1, 2];
            string TempTotal ="";
            RecieptTemp = "";

            // TempTotal becomes the printed total with two decimals, and TotalTemp the same digits
            // without a separator. "15,5" gives "15,50" and "1550"; "15,567" gives "15,56" and
            // "1556", cut rather than rounded; "15" gives "15,00" and "1500". A '.' separator is
            // handled the same way and is kept in TempTotal.
            if (TotalTemp.Contains(","))
            {
                if ((TotalTemp.Length - TotalTemp.IndexOf(",")) > 2)
                {
                    TempTotal = TotalTemp.Substring(0, TotalTemp.IndexOf(",")+3);
                    TotalTemp = TotalTemp.Substring(0, TotalTemp.IndexOf(",")) + TotalTemp.Substring(TotalTemp.IndexOf(",") + 1, 2);
                }
                else
                {
                    TempTotal = TotalTemp + "0";
                    TotalTemp = TotalTemp.Substring(0, TotalTemp.IndexOf(",")) + TotalTemp.Substring(TotalTemp.IndexOf(",")+ 1, 1) + "0";
                }
            }
            else if (TotalTemp.Contains("."))
            {
                if ((TotalTemp.Length - TotalTemp.IndexOf(".")) > 2)
                {
                    TempTotal = TotalTemp.Substring(0, TotalTemp.IndexOf(".")+3);
                    TotalTemp = TotalTemp.Substring(0, TotalTemp.IndexOf(".")) + TotalTemp.Substring(TotalTemp.IndexOf(".") + 1, 2);
                }
                else
                {
                    TempTotal = TotalTemp + "0";
                    TotalTemp = TotalTemp.Substring(0, TotalTemp.IndexOf(".")) + TotalTemp.Substring(TotalTemp.IndexOf(".") + 1, 1) + "0";
                }
            }
            else
            {
                TempTotal = TotalTemp + ",00";
                TotalTemp += "00";
            }
            //vi sørger for kvitteringen passer til pincards formatet. 
            while (ProductsListString.Contains("\r\n"))
            {
                // Names and prices are paired line by line. Each name line needs a CRLF-terminated
                // price line, or Substring throws.
                string Product = ProductsListString.Substring(0, ProductsListString.IndexOf("\r\n"));
                ProductsListString = ProductsListString.Substring(ProductsListString.IndexOf("\r\n") + 2, ProductsListString.Length - ProductsListString.IndexOf("\r\n") - 2);
                // Names longer than ten characters are cut to nine plus '.', so a name uses at
                // most ten columns.
                if (Product.Length > 10)
                {
                    Product = Product.Substring(0, 9) +".";
                    RecieptTemp += Product;
                }
                 else
                {
                
                RecieptTemp += Product; 
                }

                string Price = RecieptListString.Substring(0, RecieptListString.IndexOf("\r\n"));
                RecieptListString = RecieptListString.Substring(RecieptListString.IndexOf("\r\n") + 2, RecieptListString.Length - RecieptListString.IndexOf("\r\n") - 2);
                // The name is padded to 12 columns, followed by the currency, a space and the
                // price right-aligned in 8 columns. "Milk" gets 8 spaces and "12,50" gets 3.
                RecieptTemp = RecieptTemp + NumberOfSpaces(Product.Length, 12) + Main.Currency + " " + NumberOfSpaces(Price.Length, 8) + Price + "\n";
            }
            // The separator and total lines use the same columns, with the transaction label in
            // place of a name. The last line has no trailing newline.
            RecieptTemp += "               ---------\n";
            RecieptTemp += getPurchasType() + NumberOfSpaces(getPurchasType().Length, 12) + Main.Currency + " " + NumberOfSpaces(TempTotal.Length, 8) + TempTotal + "\n";
            RecieptTemp += "               ---------";
        }

        private string getPurchasType()
        {
            // Maps the single-letter code from GetTransactionType to the label on the total line.
            // Any other value gives "Purchase".
            string ButtonText = Main.GetTransactionType();
            switch (ButtonText)
            {
                case "P": { ButtonText = "Card Pur."; break; }
                case "R": { ButtonText = "Card Refund"; break; }
                case "S": { ButtonText = "Card Sig."; break; }
                case "O": { ButtonText = "Offline"; break; }
                case "M": { ButtonText = "Cash Pur."; break; }
                case "B": { ButtonText = "Cash Refund"; break; }
                default: { ButtonText = "Purchase"; break; }
            }
            return ButtonText;
        }
        private string NumberOfSpaces(int Prodlength, int TotalSpace)
        {
            string NOS = "";
            // Returns TotalSpace minus Prodlength spaces, so 4 and 12 give 8. A length at or above
            // TotalSpace gives an empty string.
            if (Prodlength < TotalSpace)
            {
                int j = TotalSpace - Prodlength;
                while (j >= 1)
                {
                    j--;
                    NOS += " ";
                }
            }
            return NOS;
        }

        private int getCRC(string message)
        {
            string TempMsg = message;
            // Uses the same stripping as Incomming: the trailing ';' and the received checksum are
            // removed, and the body keeps its final ';'.
            TempMsg = TempMsg.Substring(0, TempMsg.LastIndexOf(";"));
            TempMsg = TempMsg.Substring(0, TempMsg.LastIndexOf(";") + 1);
            CRCC.calcCRC(ref TempMsg);
            // After calcCRC has changed the copy, this reads the element before the last one in
            // the Split. When the string ends in ';', that element is its last field.
            string[] Fields = TempMsg.Split(';');
            return Convert.ToInt32(Fields[Fields.Count() - 2]);
        }
    }
}
