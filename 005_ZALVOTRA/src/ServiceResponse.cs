/*
 * Collects the outcome of one service request in public fields and turns it into a single XML
 * reply string. The constructor starts the result as a success with signature status "On". Callers
 * then fill the fields and call BuildXMLResponse, which always writes the same header attributes
 * and picks child elements by matching RequestType against EnumeratedValues constants. clearData
 * blanks the result, status, transaction, diagnosis and configuration fields so one instance can
 * be refilled, but it keeps the request identity, integration type and update-file data. Boolean
 * fields go out as Y or N, and update files go out as Base64.
 */
using System;
using System.Security;
using PointTerminal;

namespace ZALVOTRA
{
    class ServiceResponse
    {        
	/// <summary>
	/// Written to the reply only for GetUpdateFlag and only when DoUpdate is true, so the default
	/// DateTime is not emitted otherwise; neither this nor UpdateIntervalEnd is reset by clearData.
	/// </summary>
	public DateTime UpdateIntervalStart = new DateTime();
        public DateTime UpdateIntervalEnd = new DateTime();
        /// <summary>
        /// Emitted through the enum's ToString in both the Diagnosis and GetUpdateFile replies;
        /// clearData does not reset it.
        /// </summary>
        public INTEGRATIONTYPE IntegrationType;
        /// <summary>
        /// Selects which child elements BuildXMLResponse adds. It is compared case-insensitively in
        /// the child chain, but case-sensitively when choosing the header form for
        /// GetPreviousResult. clearData leaves it, PosID and RequestID unchanged.
        /// </summary>
        public string RequestType = "";
        public string PosID = "";
        public string RequestID = "";
        /// <summary>
        /// For an AdminFunction reply, only the exact string "2" adds HostTimeStamp; any other
        /// value gives that reply no child elements.
        /// </summary>
        public string AdminCommand = "";
        public string OverallResult = "";
        /// <summary>
        /// Written as its decimal value in the SubCode attribute; it is 0 when nothing has set it.
        /// </summary>
        public uint SubCode = 0;
        /// <summary>
        /// The only header value passed through SecurityElement.Escape, so characters such as &amp;
        /// and &lt; in it become entity references; the other attribute values are inserted as they
        /// stand.
        /// </summary>
        public string SubCodeMessage = "";
        public string Asw1Asw2 = "";
        /// <summary>
        /// Set to "On" by the constructor and emptied by clearData.
        /// </summary>
        public string SignatureCurrentStatus = "";
        public string TerminalCurrentStatus = "";      
        /// <summary>
        /// In the GetPreviousResult header the TransactionID attribute is always written, even when
        /// empty; for other request types it is left out when empty.
        /// </summary>
        public string TransactionID = "";
        public string HostTimeStamp = "";
        public string SystemState = "";
        public string Error = "";
        public string TerminalConnectionState = "";
        /// <summary>
        /// This field and ForceOfflineOnOffCurrentStatus are both written under the same element
        /// name, CurrentStatus; RequestType decides which one is used.
        /// </summary>
        public string ForceSignatureCurrentStatus = "";
        public string ForceOfflineOnOffCurrentStatus = "";
        /// <summary>
        /// Concatenated into the GetPreviousResult reply unescaped, so any markup it holds becomes
        /// part of the XML.
        /// </summary>
        public string ResponseDetails = "";        
        /// <summary>
        /// Controls both the Y/N DoUpdate element and whether the interval dates are written;
        /// clearData does not reset it.
        /// </summary>
        public bool DoUpdate = false;
        /// <summary>
        /// A non-empty value makes BuildXMLResponse send ZALVOTRAFile Base64-encoded, while an
        /// empty or null value sends an empty file element. clearData resets neither the hashes nor
        /// the file arrays.
        /// </summary>
        public string ZALVOTRAHash = "";
        public string DLLHash = "";
        public byte[] ZALVOTRAFile = null;
        public byte[] DLLFile = null;
        public string TerminalID = "";
        public string RefNo = "";
        public string PSAMID = "";
        public string Merchant = "";
        public string TotalAmount = "";
        public string TransactionAmount = "";
        public string FeeAmount = "";
        public string VatAmount = "";
        public string CashBackAmount = "";
        public string AcquirerID = "";
        public string CardPAN = "";
        public string CardCircuit = "";
        public string ApprovalCode = "";
        public string TCC = "";
        public string EReceiptToken = "";
        public string TransactionCurrency = "";
        // SendStatus:
        public bool SendAdviceFlag = false;
        public bool SendGetCardConfirmation = false;
        public bool AskForAuthCode = false;
        // TraceLevelStatus:
        public FLX_TRACE_LEVEL TerminalTraceLevel = FLX_TRACE_LEVEL.FLX_CONF_EXTTRACE;
        public bool DailyLog = false;        
        /// <summary>
        /// Written to the Diagnosis reply as a plain integer; it is 0 after construction or
        /// clearData.
        /// </summary>
        public int LogCleanUpAfterDays = 0;
        public bool ForceSignatureOn = false;
        public bool ForceOfflineOn = false;
	public bool EnableSNMP = false;
        public string SNMPIP = "";
        public string SNMPOid = "";
        /// <summary>
        /// Reported as Y or N in the InCardOrServiceRequest element of a Diagnosis reply.
        /// </summary>
        public bool inCardOrServiceRequest = false;
        /// <summary>
        /// The configuration strings from here through OTHER are written only in the Diagnosis
        /// reply, each unescaped in an element named after the field.
        /// </summary>
        public string ComType = "";
        public string ComPortOrIPAddress = "";
        public string BAUDRATEorTCPIPPORT = "";
        public string TERMINALID = "";
        public string RECEIPTTYPE = "";
        public string GRATUITYMODEL = "";
        public string DCC = "";
        public string TOKEN = "";
        public string PREPAID = "";
        public string KEYENTRY = "";
        public string OFFLINE = "";
        public string IP_ROUTING = "";
        public string MERCHANTNUMBER = "";
        public string MERCHANTNAME = "";
        public string MERCHANTCITY = "";
        public string MERCHANTADDRESS = "";
        public string MERCHANTZIP = "";
        public string MERCHANTPHONE = "";
        public string MERCHANTBRN = "";
        public string FLXTRACELEVEL = "";
        public string LANGUAGE = "";
        public string VAT = "";
        public string USERINPUT = "";
        public string COUNTRYCODE = "";
        public string DEFAULTCURRENCY = "";
        public string CONTACTLESSFLAGS = "";
        public string TERMINALTYPE = "";
        public string DCCMARKUP = "";
        public string TCS = "";
        public string SOFTWARE_VERSION = "";
        public string CDP = "";        
	public string PSAM_CDP = "";
        public string HARWARENAME = "";
        public string EIE = "";
        public string PSAM_EIE = "";
        public string ISSUER_ENVELOPE_NON_EMV_SIZE = "";
        public string ISSUER_ENVELOPE_EMV_SIZE = "";
        public string TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE = "";
        public string TOTAL_ISSUER_ENVELOPE_EMV_SIZE = "";
        public string ERECEIPTSCHEMES = "";
        public string PSAMVERSION = "";
        public string OTHER = "";
    
        /// <summary>
        /// Starts every new response as a success with signature status On; all other fields keep
        /// their initializers until the caller fills them.
        /// </summary>
        public ServiceResponse()
        {
            OverallResult = EnumeratedValues.Success;
            SignatureCurrentStatus = "On";
        }

        /// <summary>
        /// Builds the reply as one string: the XML header, then a ServiceResponse element whose
        /// attributes carry the common result fields, then child elements chosen by RequestType.
        /// SubCodeMessage is XML-escaped; the request's own fields go back as they came, already XML
        /// text, and the child elements' values are concatenated as they stand.
        /// </summary>
        public string BuildXMLResponse()
        {
            // Starts from the XMLStart constant, and each later step appends with +=, so the order
            // of the statements is the order of the elements in the reply.
            string xmlResponse = EnumeratedValues.XMLStart;
            // This check is ordinal and case-sensitive, unlike the OrdinalIgnoreCase checks below,
            // so a GetPreviousResult request in different case takes the else header but still
            // gets ResponseDetails.
            if (RequestType.Equals(EnumeratedValues.GetPreviousResult))
            {                
                // For GetPreviousResult the attribute set is fixed: TransactionID is written even
                // when empty, so this reply always carries it.
                xmlResponse += @"<ServiceResponse RequestType=""" + RequestType + @""" PosID=""" +
                                PosID + @"""" + @" RequestID=""" + RequestID + @"""" +
                                @" TransactionID=""" + TransactionID + @"""" +
                                " OverallResult=\"" + OverallResult + "\"" + " SubCode=\"" + SubCode + "\"" +
                                " SubCodeMessage=\"" + SecurityElement.Escape(SubCodeMessage) + "\"" + " Asw1Asw2=\"" + Asw1Asw2 + "\">";
            }
            else
            {
                xmlResponse += @"<ServiceResponse RequestType=""" + RequestType + @""" PosID=""" +
                                PosID + @"""" + @" RequestID=""" + RequestID + @"""";
                // Example: with TransactionID empty, a Login reply has only the attributes
                // RequestType, PosID, RequestID, OverallResult, SubCode, SubCodeMessage and
                // Asw1Asw2.
                if (TransactionID != "")
                {
                    xmlResponse += @" TransactionID=""" + TransactionID + @"""";
                }
                xmlResponse += " OverallResult=\"" + OverallResult + "\"" + " SubCode=\"" + SubCode + "\"" +
                                " SubCodeMessage=\"" + SecurityElement.Escape(SubCodeMessage) + "\"" + " Asw1Asw2=\"" + Asw1Asw2 + "\">";
            }

            // Only one branch of this chain runs. Reconciliation, Login, Logoff and SetUpdateFlag
            // match with empty bodies, so their replies are just the header element, and an
            // unmatched RequestType gives the same result.
            if (RequestType.Equals(EnumeratedValues.Reconciliation, StringComparison.OrdinalIgnoreCase))
            {
                
            }
            else if (RequestType.Equals(EnumeratedValues.Login, StringComparison.OrdinalIgnoreCase))
            {
                
            }
            else if (RequestType.Equals(EnumeratedValues.Logoff, StringComparison.OrdinalIgnoreCase))
            {
                
            }
            else if (RequestType.Equals(EnumeratedValues.SetUpdateFlag, StringComparison.OrdinalIgnoreCase))
            {
                
            }
            else if (RequestType.Equals(EnumeratedValues.Diagnosis, StringComparison.OrdinalIgnoreCase))
            {
                // The Diagnosis reply lists state, connection and terminal settings in a fixed
                // order, with values concatenated without escaping.
                xmlResponse += @"<SystemState>" + SystemState + @"</SystemState>";
                xmlResponse += @"<Error>" + Error + @"</Error>";
                xmlResponse += @"<TerminalConnectionState>" + TerminalConnectionState + @"</TerminalConnectionState>";                
                xmlResponse += @"<IntegrationType>" + IntegrationType + @"</IntegrationType>";
                xmlResponse += @"<LogCleanUpAfterDays>" + LogCleanUpAfterDays + @"</LogCleanUpAfterDays>";
                // Maps the trace enum to a digit: FLX_CONF_TRACE gives 1, FLX_CONF_EXTTRACE gives
                // 2, FLX_CONF_EXTTRACE_PLUS gives 3, and any other value keeps the starting 1.
                string traceLevel = "1";
                if (TerminalTraceLevel == FLX_TRACE_LEVEL.FLX_CONF_TRACE)
                {
                    traceLevel = "1";
                }
                else if (TerminalTraceLevel == FLX_TRACE_LEVEL.FLX_CONF_EXTTRACE)
                {
                    traceLevel = "2";
                }
                else if (TerminalTraceLevel == FLX_TRACE_LEVEL.FLX_CONF_EXTTRACE_PLUS)
                {
                    traceLevel = "3";
                }                
                xmlResponse += @"<TerminalTraceLevel>" + traceLevel + @"</TerminalTraceLevel>";
                // Booleans are written as Y for true and N for false, here and in the flag
                // elements that follow.
                xmlResponse += @"<SendAdviceFlag>" + (SendAdviceFlag == true ? "Y" : "N") + @"</SendAdviceFlag>";
                xmlResponse += @"<SendGetCardConfirmation>" + (SendGetCardConfirmation == true ? "Y" : "N") +
                                @"</SendGetCardConfirmation>";
                xmlResponse += @"<AskForAuthCode>" + (AskForAuthCode == true ? "Y" : "N") + @"</AskForAuthCode>";
                xmlResponse += @"<ComType>" + ComType + @"</ComType>";
                xmlResponse += @"<ComPortOrIPAddress>" + ComPortOrIPAddress + @"</ComPortOrIPAddress>";
                xmlResponse += @"<BAUDRATEorTCPIPPORT>" + BAUDRATEorTCPIPPORT + @"</BAUDRATEorTCPIPPORT>";
                // The element name SNMPEnabled differs from the field name EnableSNMP, so the two
                // are not interchangeable when matching reply to field.
                xmlResponse += @"<SNMPEnabled>" + (EnableSNMP == true ? "Y" : "N") + @"</SNMPEnabled>";
                xmlResponse += @"<SNMPIP>" + SNMPIP + @"</SNMPIP>";
                xmlResponse += @"<SNMPOid>" + SNMPOid + @"</SNMPOid>";
                xmlResponse += @"<InCardOrServiceRequest>" + (inCardOrServiceRequest == true ? "Y" : "N") +
                                @"</InCardOrServiceRequest>";
                xmlResponse += @"<ForceSignatureOn>" + (ForceSignatureOn == true ? "Y" : "N") + @"</ForceSignatureOn>";
                xmlResponse += @"<ForceOfflineOn>" + (ForceOfflineOn == true ? "Y" : "N") + @"</ForceOfflineOn>";
                xmlResponse += @"<TERMINALID>" + TERMINALID + @"</TERMINALID>";
                xmlResponse += @"<RECEIPTTYPE>" + RECEIPTTYPE + @"</RECEIPTTYPE>";
                xmlResponse += @"<GRATUITYMODEL>" + GRATUITYMODEL + @"</GRATUITYMODEL>";
                xmlResponse += @"<DCC>" + DCC + @"</DCC>";
                xmlResponse += @"<TOKEN>" + TOKEN + @"</TOKEN>";
                xmlResponse += @"<PREPAID>" + PREPAID + @"</PREPAID>";
                xmlResponse += @"<KEYENTRY>" + KEYENTRY + @"</KEYENTRY>";
                xmlResponse += @"<OFFLINE>" + OFFLINE + @"</OFFLINE>";
                xmlResponse += @"<IP_ROUTING>" + IP_ROUTING + @"</IP_ROUTING>";
                xmlResponse += @"<MERCHANTNUMBER>" + MERCHANTNUMBER + @"</MERCHANTNUMBER>";
                xmlResponse += @"<MERCHANTNAME>" + MERCHANTNAME + @"</MERCHANTNAME>";
                xmlResponse += @"<MERCHANTCITY>" + MERCHANTCITY + @"</MERCHANTCITY>";
                xmlResponse += @"<MERCHANTADDRESS>" + MERCHANTADDRESS + @"</MERCHANTADDRESS>";
                xmlResponse += @"<MERCHANTZIP>" + MERCHANTZIP + @"</MERCHANTZIP>";
                xmlResponse += @"<MERCHANTPHONE>" + MERCHANTPHONE + @"</MERCHANTPHONE>";
                xmlResponse += @"<MERCHANTBRN>" + MERCHANTBRN + @"</MERCHANTBRN>";
                xmlResponse += @"<FLXTRACELEVEL>" + FLXTRACELEVEL + @"</FLXTRACELEVEL>";
                xmlResponse += @"<LANGUAGE>" + LANGUAGE + @"</LANGUAGE>";
                xmlResponse += @"<VAT>" + VAT + @"</VAT>";
                xmlResponse += @"<USERINPUT>" + USERINPUT + @"</USERINPUT>";
                xmlResponse += @"<COUNTRYCODE>" + COUNTRYCODE + "</COUNTRYCODE>";
                xmlResponse += @"<DEFAULTCURRENCY>" + DEFAULTCURRENCY + "</DEFAULTCURRENCY>";
                xmlResponse += @"<CONTACTLESSFLAGS>" + CONTACTLESSFLAGS + "</CONTACTLESSFLAGS>";
                xmlResponse += @"<TERMINALTYPE>" + TERMINALTYPE + "</TERMINALTYPE>";
                xmlResponse += @"<DCCMARKUP>" + DCCMARKUP + "</DCCMARKUP>";
                xmlResponse += @"<TCS>" + TCS + "</TCS>";
                xmlResponse += @"<SOFTWARE_VERSION>" + SOFTWARE_VERSION + "</SOFTWARE_VERSION>";
                xmlResponse += @"<CDP>" + CDP + "</CDP>";
                xmlResponse += @"<PSAM_CDP>" + PSAM_CDP + "</PSAM_CDP>";                
                xmlResponse += @"<HARWARENAME>" + HARWARENAME + "</HARWARENAME>";
                xmlResponse += @"<EIE>" + EIE + "</EIE>";
                xmlResponse += @"<PSAM_EIE>" + PSAM_EIE + "</PSAM_EIE>";
                xmlResponse += @"<ISSUER_ENVELOPE_NON_EMV_SIZE>" + ISSUER_ENVELOPE_NON_EMV_SIZE + "</ISSUER_ENVELOPE_NON_EMV_SIZE>";
                xmlResponse += @"<ISSUER_ENVELOPE_EMV_SIZE>" + ISSUER_ENVELOPE_EMV_SIZE + "</ISSUER_ENVELOPE_EMV_SIZE>";
                xmlResponse += @"<TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE>" + TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE + "</TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE>";
                xmlResponse += @"<TOTAL_ISSUER_ENVELOPE_EMV_SIZE>" + TOTAL_ISSUER_ENVELOPE_EMV_SIZE + "</TOTAL_ISSUER_ENVELOPE_EMV_SIZE>";
                xmlResponse += @"<ERECEIPTSCHEMES>" + ERECEIPTSCHEMES + "</ERECEIPTSCHEMES>";
                xmlResponse += @"<PSAMVERSION>" + PSAMVERSION + "</PSAMVERSION>";
                xmlResponse += @"<OTHER>" + OTHER + "</OTHER>";                                              
            }
            else if (RequestType.Equals(EnumeratedValues.AdminFunction, StringComparison.OrdinalIgnoreCase))
            {
                if (AdminCommand == "2")
                {
                    xmlResponse += @"<HostTimeStamp>" + HostTimeStamp + @"</HostTimeStamp>";
                }
            }
            else if (RequestType.Equals(EnumeratedValues.SignatureOnOff, StringComparison.OrdinalIgnoreCase))
            {
                xmlResponse += @"<CurrentStatus>" + ForceSignatureCurrentStatus + @"</CurrentStatus>";                
            }
            else if (RequestType.Equals(EnumeratedValues.OfflineOnOff, StringComparison.OrdinalIgnoreCase))
            {
                xmlResponse += @"<CurrentStatus>" + ForceOfflineOnOffCurrentStatus + @"</CurrentStatus>";
            }
            else if (RequestType.Equals(EnumeratedValues.GetPreviousResult, StringComparison.OrdinalIgnoreCase))
            {
                xmlResponse += @"<ResponseDetails>" + ResponseDetails + @"</ResponseDetails>";
            }
            else if (RequestType.Equals(EnumeratedValues.GetUpdateFlag, StringComparison.OrdinalIgnoreCase))
            {
                // Example: when DoUpdate is false the reply is <DoUpdate>N</DoUpdate> followed by
                // empty UpdateIntervalStart and UpdateIntervalEnd elements, whatever dates are
                // stored.
                string doUpDate = (DoUpdate == true) ? "Y" : "N";
                xmlResponse += @"<DoUpdate>" + doUpDate + @"</DoUpdate>";
                // DateTime.ToString without a format uses the current culture, so the date text in
                // the reply follows the machine's culture settings.
                string updateStart = DoUpdate == true ? UpdateIntervalStart.ToString() : "";
                string updateEnd = DoUpdate == true ? UpdateIntervalEnd.ToString() : "";
                xmlResponse += @"<UpdateIntervalStart>" + updateStart + @"</UpdateIntervalStart>";
                xmlResponse += @"<UpdateIntervalEnd>" + updateEnd + @"</UpdateIntervalEnd>";
            }
            else if (RequestType.Equals(EnumeratedValues.GetUpdateFile, StringComparison.OrdinalIgnoreCase))
            {
                // Each hash element is always written; the matching file element carries Base64
                // content only when its hash is non-empty.
                xmlResponse += @"<IntegrationType>" + IntegrationType + @"</IntegrationType>";
                xmlResponse += @"<ZALVOTRAHash>" + ZALVOTRAHash + @"</ZALVOTRAHash>";
                if (ZALVOTRAHash != null && ZALVOTRAHash.Length > 0)
                {
                    // Convert.ToBase64String throws ArgumentNullException when ZALVOTRAFile is
                    // null, so a non-empty ZALVOTRAHash needs the file bytes set as well.
                    xmlResponse += @"<ZALVOTRAFile>" + Convert.ToBase64String(ZALVOTRAFile) + @"</ZALVOTRAFile>";
                }
                else
                    xmlResponse += @"<ZALVOTRAFile>" + @"</ZALVOTRAFile>";
                xmlResponse += @"<DLLHash>" + DLLHash + @"</DLLHash>";
                if (DLLHash != null && DLLHash.Length > 0)
                {
                    // Same rule as the ZALVOTRA file: a non-empty DLLHash needs a non-null
                    // DLLFile, or the encoding call throws.
                    xmlResponse += @"<DLLFile>" + Convert.ToBase64String(DLLFile) + @"</DLLFile>";
                }
                else
                    xmlResponse += @"<DLLFile>" + @"</DLLFile>";                
            }
            // Close XML response back to client
            xmlResponse += "</ServiceResponse>";
            // The closing tag is appended for every request type, so the result is always the
            // XMLStart text followed by one ServiceResponse element.
            return xmlResponse;
        }

        /// <summary>
        /// Blanks the result and payload fields so the instance can be refilled. Afterwards
        /// OverallResult and SignatureCurrentStatus are empty strings rather than the constructor's
        /// Success and On. RequestType, PosID, RequestID, IntegrationType, the update interval,
        /// DoUpdate, the hashes, the file arrays, TerminalID, PSAMID and Merchant are left as they
        /// were.
        /// </summary>
        public void clearData()
        {
            OverallResult = EnumeratedValues.Failure;   
            AdminCommand = "";
            OverallResult = "";
            SubCode = 0;
            SubCodeMessage = "";
            Asw1Asw2 = "";
            SignatureCurrentStatus = "";
            TerminalCurrentStatus = "";
            TransactionID = "";
            HostTimeStamp = "";
            SystemState = "";
            Error = "";
            TerminalConnectionState = "";
            ForceSignatureCurrentStatus = "";
            ForceOfflineOnOffCurrentStatus = "";
            ResponseDetails = "";
            RefNo = "";
            TotalAmount = "";
            TransactionAmount = "";
            FeeAmount = "";
            VatAmount = "";
            CashBackAmount = "";
            AcquirerID = "";
            CardPAN = "";
            CardCircuit = "";
            ApprovalCode = "";
            TCC = "";
            EReceiptToken = "";
            TransactionCurrency = "";
            SendAdviceFlag = false;
            SendGetCardConfirmation = false;
            AskForAuthCode = false;
            // Restores the field initializer's trace level, so a Diagnosis reply built after
            // clearData reports 2 unless the level is set again.
            TerminalTraceLevel = FLX_TRACE_LEVEL.FLX_CONF_EXTTRACE;
            DailyLog = false;  
            // Back to 0, the same as the initializer, so a cleared Diagnosis reply shows
            // <LogCleanUpAfterDays>0</LogCleanUpAfterDays>.
            LogCleanUpAfterDays = 0;
            ForceSignatureOn = false;
            ForceOfflineOn = false;
	    EnableSNMP = false;
            SNMPIP = "";
            SNMPOid = "";
            // The flags reset here all go back to false, so a Diagnosis reply built straight after
            // clearData shows N for each of them.
            inCardOrServiceRequest = false;
            ComType = "";
            ComPortOrIPAddress = "";
            BAUDRATEorTCPIPPORT = "";
            TERMINALID = "";
            RECEIPTTYPE = "";
            GRATUITYMODEL = "";
            DCC = "";
            TOKEN = "";
            PREPAID = "";
            KEYENTRY = "";
            OFFLINE = "";
            IP_ROUTING = "";
            MERCHANTNUMBER = "";
            MERCHANTNAME = "";
            MERCHANTCITY = "";
            MERCHANTADDRESS = "";
            MERCHANTZIP = "";
            MERCHANTPHONE = "";
            MERCHANTBRN = "";
            FLXTRACELEVEL = "";
            LANGUAGE = "";
            VAT = "";
            USERINPUT = "";
            COUNTRYCODE = "";
            DEFAULTCURRENCY = "";
            CONTACTLESSFLAGS = "";
            TERMINALTYPE = "";
            DCCMARKUP = "";
            TCS = "";
            SOFTWARE_VERSION = "";
            CDP = "";
            PSAM_CDP = "";            
            HARWARENAME = "";
            EIE = "";
            PSAM_EIE = "";
            ISSUER_ENVELOPE_NON_EMV_SIZE = "";
            ISSUER_ENVELOPE_EMV_SIZE = "";
            TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE = "";
            TOTAL_ISSUER_ENVELOPE_EMV_SIZE = "";
            ERECEIPTSCHEMES = "";
            PSAMVERSION = "";
            // The configuration strings end empty, so their Diagnosis elements are written as
            // empty pairs until they are filled again.
            OTHER = "";
        }
    
    } 
    
}
