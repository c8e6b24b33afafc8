/*
 * Builds the request payloads that an ECR simulator sends to a payment terminal and hands each one
 * to a PPMessages instance, along with the shared communication object, for transfer. The
 * constructor subscribes to every PPMessages event and re-raises each under this class's own
 * public events, so that callers only need to subscribe here. Sale, refund, cashback and
 * withdrawal requests, and reversals, are fixed-width strings built from a test case object. Admin
 * commands and the device-attribute message are also fixed-width strings. The returned bool comes
 * straight from the message layer.
 */
using System;
using System.Linq;
using System.Text;

namespace ZALVOTRA.FOS5
{
    internal class PPCommands
    {
        // Events to inform PC-ECR (SI)
        public event EvtDisplay EvtDisplayECR = null;
        /// <summary>
        /// Raises EvtDisplayECR only when it has a subscriber, so text from the message layer is
        /// dropped when nobody listens; the private helpers below follow the same pattern for their
        /// own events.
        /// </summary>
        private void Display(string text)
        {
            if (EvtDisplayECR != null)
            {
                EvtDisplayECR(text);
            }
        }

        public event EvtAddPrintText EvtAddPrintTextECR = null;
        private void vAddPrintText(string text)
        {
            if (EvtAddPrintTextECR != null)
            {
                EvtAddPrintTextECR(text);
            }
        }

        public event EvtPrintReceipt EvtPrintReceiptECR = null;
        private void vPrintReceipt()
        {
            if (EvtPrintReceiptECR != null)
            {
                EvtPrintReceiptECR();
            }
        }

        public event EvtSaveTransData EvtSaveTransDataECR = null;
        private void vSaveTransData(string strDateTime,string strRefNr)
        {
            if (EvtSaveTransDataECR != null)
            {
                EvtSaveTransDataECR(strDateTime,strRefNr);
            }
        }

        public event EvtEndTest EvtEndOfTest = null;
        private void vEndOfTest()
        {
            if (EvtEndOfTest != null)
            {
                EvtEndOfTest();
            }
        }

        public event DlgTextInput EvtTextInput = null;
        private void vTextInput(string strText)
        {
            if (EvtTextInput != null)
            {
                EvtTextInput(strText);
            }
        }

        public event DlgYesNoSelection EvtYesNoSelection = null;
        private void vYesNoSelection(string strText)
        {
            if (EvtYesNoSelection != null)
            {
                EvtYesNoSelection(strText);
            }
        }

        public event EvtTransStarted EvtTransactionStarted = null;
        private void TransactionStarted()
        {
            if (EvtTransactionStarted != null)
            {
                EvtTransactionStarted();
            }
        }

        public event EvtTransFinished EvtTransactionFinished = null;
        private void TransactionFinished()
        {
            if (EvtTransactionFinished != null)
            {
                EvtTransactionFinished();
            }
        }

        /// <summary>
        /// Communication object supplied by the caller and shared with it; every transfer and
        /// vAbort work through this reference.
        /// </summary>
        private CL_PPCommBase CommBase = null;
        /// <summary>
        /// Created in the constructor and never replaced, so every command in this class goes
        /// through the same message layer and its event wiring.
        /// </summary>
        private PPMessages payPointMessage = null;


        public delegate void EvtDisplay(string text);
        public delegate void EvtAddPrintText(string text);
        public delegate void EvtPrintReceipt();
        public delegate void EvtSaveTransData(string strDateTime, string strRefNr);
        public delegate void EvtEndTest();
        public delegate void DlgTextInput(string text);
        public delegate void DlgYesNoSelection(string text);
        public delegate void EvtTransStarted();
        public delegate void EvtTransFinished();

        /// <summary>
        /// Keeps the caller's communication object and chains each PPMessages event to the matching
        /// private helper above. Subscribing before any command is sent ensures that no early
        /// display, print or save-data callback is missed.
        /// </summary>
        public PPCommands(ref CL_PPCommBase InCommBase)
        {
            CommBase = InCommBase;
            payPointMessage = new PPMessages();
            payPointMessage.EvtDisplayECR += new PPMessages.EvtDisplay(Display);
            payPointMessage.EvtAddPrintTextECR += new PPMessages.EvtAddPrintText(vAddPrintText);
            payPointMessage.EvtPrintReceiptECR += new PPMessages.EvtPrintReceipt(vPrintReceipt);
            payPointMessage.EvtSaveTransDataECR += new PPMessages.EvtSaveTransData(vSaveTransData);
            payPointMessage.EvtEndOfTest += new PPMessages.EvtEndTest(vEndOfTest);
            payPointMessage.EvtTextInput += new PPMessages.DlgTextInput(vTextInput);
            payPointMessage.EvtYesNoSelection += new PPMessages.DlgYesNoSelection(vYesNoSelection);
            payPointMessage.EvtTransactionStarted += new PPMessages.EvtTransStarted(TransactionStarted);
            payPointMessage.EvtTransactionFinished += new PPMessages.EvtTransFinished(TransactionFinished);
        }
        ~PPCommands()
        { }


        public void vSendCancel()
        {
            payPointMessage.vSendCancel();
        }

        /// <summary>
        /// Aborts the communication object first and then tells the message layer to abort, so that
        /// both layers are stopped.
        /// </summary>
        public void vAbort()
        {
            CommBase.vAbort();
            payPointMessage.vAbort();
        }

        public void vSendTextInputResult(string strAuthCode)
        {
            payPointMessage.vSendTextInputResult(strAuthCode);
        }

        public void vSendYesNoSelectionResult(bool bApproved)
        {
            payPointMessage.vSendYesNoSelectionResult(bApproved);
        }


        /// <summary>
        /// Builds a START_TRANSACTION payload from a CL_TestCaseTrans; a test case of any other
        /// type throws InvalidCastException at the first cast. The cashier, till, till number,
        /// transaction number and currency fields are fixed values.
        /// </summary>
        public bool Transaction(ref CL_TestCaseBase InTestCaseBase)
        {
            string strCashierId = "000000";
            string strTillId = "0000";
            string strTillNumber = "123456";
            string strTransNr = "0012";
            string strCurrencyCode = "0000";
            // Flag "4" marks a forced-offline test; any other test sends "0".
            string strTransFlags = ((CL_TestCaseTrans)InTestCaseBase).bIsForcedOffline() ? "4" : "0";
            string strTransType = "";
            string strAmount = "";
            string strOptAmnt = "";
            string strOptSiFlag = "";

            // All four cases share one layout and differ only in the type digit. For a transaction
            // type not listed, the type, amount, separator and optional amount stay empty, so the
            // payload is shorter and the fields after it move forward.
            switch (((CL_TestCaseTrans)InTestCaseBase).eGetTransType())
            {
                case Enums.E_TransType.PURCHASE:
                    strTransType = "0";
                    // The total amount is the transaction amount plus cashback, zero-padded to 11
                    // digits, while the optional amount after ";" is the transaction amount alone.
                    // For example, 1000 plus 500 cashback gives "00000001500", followed by
                    // ";00000001000".
                    strAmount = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount() + ((CL_TestCaseTrans)InTestCaseBase).lGetCbkAmount()).ToString("00000000000");
                    strOptSiFlag = ";";
                    strOptAmnt = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount()).ToString("00000000000");
                    break;
                case Enums.E_TransType.REFUND:
                    strTransType = "1";
                    strAmount = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount() + ((CL_TestCaseTrans)InTestCaseBase).lGetCbkAmount()).ToString("00000000000");
                    strOptSiFlag = ";";
                    strOptAmnt = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount()).ToString("00000000000");
                    break;
                case Enums.E_TransType.PURCHASE_WITH_CASHBACK:
                    strTransType = "3";
                    strAmount = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount() + ((CL_TestCaseTrans)InTestCaseBase).lGetCbkAmount()).ToString("00000000000");
                    strOptSiFlag = ";";
                    strOptAmnt = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount()).ToString("00000000000");
                    break;
                case Enums.E_TransType.CASH_WITHDRAWAL:
                    strTransType = "9";
                    strAmount = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount() + ((CL_TestCaseTrans)InTestCaseBase).lGetCbkAmount()).ToString("00000000000");
                    strOptSiFlag = ";";
                    strOptAmnt = (((CL_TestCaseTrans)InTestCaseBase).lGetTrnAmount()).ToString("00000000000");
                    break;
            }

            string strWgtSiFlag = ":";
            // The VAT amount goes after the ":" separator and is zero-padded to 11 digits like the
            // other amounts.
            string strWgtAmount = ((CL_TestCaseTrans)InTestCaseBase).lGetVATAmount().ToString("00000000000");
            string strOptSISeperator = ";";
            // An override field of 11 spaces and a restart field of "0000" are sent as fixed
            // values; the three empty strings add nothing to the payload.
            string strOverride = "           ";
            string strRestart = "0000";

            string strRfu1 = "";
            string strRfu2 = "";
            string strRfu3 = "";
       
            return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.START_TRANSACTION,
                                                    strCashierId + strTillId + strTillNumber + strTransNr + strCurrencyCode +
                                                    strTransFlags + strTransType + strAmount + strOptSiFlag + strOptAmnt +
                                                    strWgtSiFlag + strWgtAmount + strOptSISeperator + strOverride + strRestart + strRfu1 + strRfu2 + strRfu3 );
        }

        /// <summary>
        /// Sends a reversal as a START_TRANSACTION with type "2", zero amounts and a blank weighted
        /// amount. The date-time and reference number of a CL_TestCaseVoid are then appended as two
        /// tagged lines, "C2" and "C1", each with a length prefix.
        /// </summary>
        public bool Reversal(ref CL_TestCaseBase InTestCaseBase)
        {
            string strCashierId = "000000";
            string strTillId = "0000";
            string strTillNumber = "123456";
            string strTransNr = "0012";
            string strCurrencyCode = "0000";
            string strTransFlags = "0";
            string strTransType = "2";
            string strAmount = "00000000000";
            string strOptSiFlag = ";";
            string strOptAmnt = "00000000000";
            string strWgtSiFlag = ":";
            string strWgtAmount = "           ";
            string strOptSISeperator = ";";
            string strOverride = "           ";
            string strDateTime = ((CL_TestCaseVoid)InTestCaseBase).strGetDateTime();
            // The date-time is turned into bytes using the test case's own encoding and then into
            // hex text, so its size is counted in bytes and not in characters.
            byte[] bytArray = Utils.Str2Bytes(strDateTime, InTestCaseBase.m_eEncoding);
            string strDateTimeHex = Utils.hex2str(bytArray,true);
            int iDateTimeHexSize = bytArray.Length;
            // BitConverter gives the four bytes of the count in the machine's byte order.
            // Reversing them on a little-endian machine puts the most significant byte first, and
            // Substring(6) keeps only the text after the first six characters, which is the low
            // end of the number.
            byte[] bytDateTimeHexSize = System.BitConverter.GetBytes(iDateTimeHexSize);
            Array.Reverse(bytDateTimeHexSize);
            string strDateTimeHexSize = Utils.hex2str(bytDateTimeHexSize, true);
            strDateTimeHexSize = strDateTimeHexSize.Substring(6);
            // The line length counts the characters of the size text and of the hex data, plus 2,
            // the length of the "C2" tag that follows. Substring(4) then drops the first four
            // characters of the four-byte value's text.
            byte[] bDateTimeLineLen = BitConverter.GetBytes(strDateTimeHexSize.Length + strDateTimeHex.Length + 2);
            Array.Reverse(bDateTimeLineLen);
            string strDateTimeLineLen = Utils.hex2str(bDateTimeLineLen, true);
            strDateTimeLineLen = strDateTimeLineLen.Substring(4);

            // Unlike the date-time, the reference number is appended as plain text, and its size
            // is its character count, not its encoded byte count.
            string strRefNr = ((CL_TestCaseVoid)InTestCaseBase).strGetRefNr();
            int iRefNrHexSize = strRefNr.Length;
            byte[] bytRefNrHexSize = System.BitConverter.GetBytes(iRefNrHexSize);
            Array.Reverse(bytRefNrHexSize);
            string strRefNrHexSize = Utils.hex2str(bytRefNrHexSize, true);
            strRefNrHexSize = strRefNrHexSize.Substring(6);
            // This is the same length rule as for the date-time line: size text plus data plus 2
            // for the "C1" tag. With two characters per byte, a four-character reference gives a
            // size of 4 and a line length of 2 + 4 + 2 = 8.
            byte[] bRefNrLineLen = BitConverter.GetBytes(strRefNrHexSize.Length + strRefNr.Length + 2);
            Array.Reverse(bRefNrLineLen);
            string strRefLineLen= Utils.hex2str(bRefNrLineLen, true);
            strRefLineLen = strRefLineLen.Substring(4);


            // The reversal has no restart field. Its two tagged lines follow the override field
            // directly, date-time first and reference second.
            return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.START_TRANSACTION,
                                        strCashierId + strTillId + strTillNumber + strTransNr + strCurrencyCode +
                                        strTransFlags + strTransType + strAmount + strOptSiFlag + strOptAmnt +
                                        strWgtSiFlag + strWgtAmount + strOptSISeperator + strOverride + strDateTimeLineLen + "C2" + strDateTimeHexSize + strDateTimeHex + strRefLineLen + "C1" + strRefNrHexSize + strRefNr);
        }

        /// <summary>
        /// Each admin command sends a fixed ADMIN_COMMAND payload that ends in the ASCII
        /// file-separator character (U+001C). The commands differ only in the two digits before
        /// that separator, and nothing in these payloads depends on test case data.
        /// </summary>
        public bool Admin_PrintStoredReports()  { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000000\u001C"); }
        public bool Admin_StartCommunicationTest() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000001\u001C"); }
        public bool Admin_StartCopyOfLastReconsilation(){ return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000002\u001C"); }
        public bool Admin_StartReconciliation() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000010\u001C"); }
        public bool Admin_InteruptRequest()     { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000012\u001C"); }
        public bool Admin_StartBalanceInquiry() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000015\u001C"); }
        public bool Admin_PrintXReport()        { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000016\u001C"); }
        public bool Admin_PrintZReport()        { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000017\u001C"); }
        public bool Admin_SendOfflineTransactionsToHost() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000018\u001C"); }
        public bool Admin_PrintTurnoverReport() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000019\u001C"); }
        public bool Admin_StartCopyOfLastReceipt() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000080\u001C"); }
        public bool Admin_PrintErrorLog()       { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000081\u001C"); }
        public bool Admin_PrintParameterList()  { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000082\u001C"); }
        public bool Admin_PrintProgramInformation() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000083\u001C"); }
        public bool Admin_PrintActiveCards()    { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000084\u001C"); }
        public bool Admin_PrintStoredEOTInformation()       { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000085\u001C"); }
        public bool Admin_PrintCommunicationStatus(){ return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000086\u001C"); }
        public bool Admin_PrintECRStatus()      { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000087\u001C"); }
        public bool Admin_SendLogs()            { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000090\u001C"); }
        public bool Admin_StartSoftwareLoading()      { return payPointMessage.blMessageTransfer(ref CommBase, 
                                                                                                PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND,
                                                                                                "00000000001234561234000091\u001C"); }
        public bool Admin_ConnectToHelpdesk()         { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000092\u001C"); }
        public bool Admin_CheckStatusOfLastbatchTrans() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000093\u001C"); }
        public bool Admin_CheckCardStatusForUnattended() { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000094\u001C"); }
        public bool Admin_PrepareForTransaction()   { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000095\u001C"); }
        public bool Admin_PrepareForOtherTransaction()  { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000096\u001C"); }
        public bool Admin_EndTransaction()          { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000097\u001C"); }
        public bool Admin_StartSendingPayPointReport()  { return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000098\u001C"); }
        /// <summary>
        /// Builds the DEVICE_ATTRIBUTE payload from a CL_TestCaseDevAtr; another test case type
        /// throws InvalidCastException. Apart from the print line length and receive-buffer code,
        /// every field is a fixed value.
        /// </summary>
        public bool bSendDeviceAttribute(ref CL_TestCaseBase InTestCaseBase)
        {
            string strManufacturer = "PAYPOINTTESTTOOL";
            string strTermModel = "ECRSIM";
            string strTermNumber = "123456";
            string strSftVersion = "2.20 14.01.27";
            string strReservedField = " ";
            // The "00" format keeps this field at two characters only for values from 0 to 99; a
            // larger value produces more digits and pushes the fields after it along.
            string strPRLineLen = ((CL_TestCaseDevAtr)InTestCaseBase).iGetPrintLineLen().ToString("00");
            string strPRMaxChar = "20";
            string strRecvBuffSize = "";
            // The 255-byte buffer maps to "1" and the 1024-byte buffer to "2". Any other setting
            // sends a single space, so the field stays one character wide.
            switch(((CL_TestCaseDevAtr)InTestCaseBase).eGetRecvBuffSize())
            {
                case CL_TestCaseDevAtr.E_RecvBuffSize.RBS_255:
                    strRecvBuffSize = "1";
                    break;
                case CL_TestCaseDevAtr.E_RecvBuffSize.RBS_1024:
                    strRecvBuffSize = "2";
                    break;
                default:
                    strRecvBuffSize = " ";
                    break;
            }
            string strRdbSetting = " ";
            string strLineFeed = " ";
            string strTCPMode = " ";
            // The fields are joined without separators, so each value's width must match the
            // position the terminal expects.
            return payPointMessage.blMessageTransfer(ref CommBase, PPMessages.ENUM_MESSAGE_TYPE.DEVICE_ATTRIBUTE,strManufacturer + strTermModel + strTermNumber + strSftVersion + strReservedField + strPRLineLen + strPRMaxChar + strRecvBuffSize + strRdbSetting + strLineFeed + strTCPMode);
        }

    }
}
