/*
 * Bundles the settings and results of one terminal exchange as public, mutable fields typed with
 * enums from the PointTerminal namespace. Its only behavior is a constructor that gives some of
 * the fields their starting values. Every other field keeps its initializer. Whatever reads and
 * writes the object shares it directly, with no copying or locking.
 */
using System;
using PointTerminal;

namespace ZALVOTRA
{
    public class CommunicationParams
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this value is always replaced by
        /// 123456 when an instance is built.
        /// </summary>
        public uint reference_number = 23423455;

        public UInt32 error;
        public uint amount;
        public FLX_CURR_CODES currency;
        public FLX_TRANSTYPE transtype;
        public FLX_MERCHANT_INITIATIVE mi;
        public CONNECT_RETURN_VALUES connect_result;
        public RETURN_VALUES result;
        public RETURN_VALUES admin_result;
        public FLX_ADMIN_FUNCTION admin_func;
        public int verifySignatureRunning = 0;
        public int menuResultRunning = 0;
        public int menuCommand = -1;
        public int menuLinesCnt = 0;
        public int menuselection = -1;
        public string menuLinesData = "";
        public int menuTimeout = 0;
        public CONNECTION_STATE terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
        public string selectedTokenPath = "None";
        public string authorizationCode = "      ,80";
        public int file_id = 0;
        public int file_type = 5;
        public int psam_sub = 2;
        public int stan = 0;
        public FLX_CARDNUMBER_CMD confirm_amt_action;
        public string admin_ip_addr = "0.0.0.0";
        public DC_RESULT dc;
        public char extra_app_no = '\0';
        public int extra_length = 0;
        public byte[] extra_app_reply_data = null;
        public UInt32 vat = 1000;
        public UInt32 gratuity = 2000;
        public UInt32 fee = 3000;
        public FLX_ECREXTCMD ecr_ext_cmd = FLX_ECREXTCMD.ADMIN_GET_ECR_EXTENDED_FUNCTIONS;
        public int EcrExtendedFunctions = 4;

        public string admin_params = "";
        public string admin_getip_params = "";

        public ExtraAppReply extraAppReplyData;
        public int extraAppReplyLength = 0;

        public bool waitForCardSwipe = false;

        public string[] tprops = null;
        public string[] tprops_labels = null;

        public string[] ext_receipt = null;
        public string[] ext_receipt_labels = null;

        public string ScanBarCode = "";
        public int ScanBarCodeLength = 0;
        public int ScanBarCodeRc = 0;

        //Autotester
        public int autoTesterLoops = -1;
        public int autoTesterRadio = -1;
        public int autoTesterState = 0;
        public string autoTesterNextValue = "0";

        /// <summary>
        /// Sets the amount to zero and selects DKK, a purchase, MI_PIN and the terminal-report
        /// admin function as the starting request. Both result fields start at RETURN_INIT_VALUE
        /// until a result is written into them.
        /// </summary>
        public CommunicationParams()
        {
            error = 0;
            reference_number = 123456;
            amount = 0;
            currency = FLX_CURR_CODES.DKK;
            transtype = FLX_TRANSTYPE.FLX_TRANS_PURCHASE;
            mi = FLX_MERCHANT_INITIATIVE.MI_PIN;
            admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_TERMINALREPORT;
            admin_result = RETURN_VALUES.RETURN_INIT_VALUE;
            result = RETURN_VALUES.RETURN_INIT_VALUE;
            confirm_amt_action = FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_NOTOK;
            // default(...) gives the type's default value: null for a class, or all-zero fields
            // for a struct.
            dc = default(DC_RESULT);
            extraAppReplyData = default(ExtraAppReply);
        }
    }
}
