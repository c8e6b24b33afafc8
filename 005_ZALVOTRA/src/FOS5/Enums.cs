/*
 * Groups the enumerations shared by the FOS5 classes inside one class, so code names them as
 * Enums.E_PPCommType and so on. The constructor does nothing, and the nested types need no
 * instance.
 */
namespace ZALVOTRA.FOS5
{
	/* ************* ZALVOTRA.FOS5.Enums *************/
	internal class Enums
	{
		public Enums ()
        {
		}

		/* ************* ZALVOTRA.FOS5.Enums.E_PPCommType *************/
		public enum E_PPCommType {
			/// <summary>
			/// Each enum here starts with NONE = 0, which is also the default value of an
			/// uninitialized field of that type.
			/// </summary>
			NONE = 0,
			RS232,		// RS232 cable (via some port)
			TCPIP		// TCP/IP cable
		}

        /// <summary>
        /// Passed to the base class by each constructor shown; the comm classes use it as
        /// m_eEncoding with Utils.Str2Bytes and Utils.Bytes2Str.
        /// </summary>
        public enum E_Encoding
        {
            NONE = 0,
            ISO_8859_15,
            ISO_R646,
			UTF_8
        }

        /* ************* ZALVOTRA.FOS5.Enums.E_TestCase *************/
        public enum E_TestCase
        {
			NONE = 0,
			/// <summary>
			/// Members after NONE take consecutive values from 1 in declaration order, so inserting
			/// one renumbers all that follow.
			/// </summary>
			TC_00_00_SEND_DEV_ATTR,
			TC_00_01_START_PRESWIPE,
			TC_00_02_END_TRANS,
			TC_00_03_START_TRANS,
            TC_00_04_START_VOID,
            TC_00_05_START_BATCH,
            TC_00_06_PRINT_X_REP,
            TC_01_00_LOGON,
            TC_01_01_PRINT_LAST_TICKET_COPY,
            TC_01_02_PRINT_LAST_BATCH_COPY,
            TC_01_03_PRINT_PARAM_LIST,
            TC_01_04_PRINT_PROG_INFO,
			TC_01_05_SEND_LOGS,
			TC_01_06_LOAD_SOFTWARE,
			TC_02_00_PRINT_STORED_REP,
            TC_02_01_BALANCE_INQ,
			TC_02_02_PRINT_Z_REP,
            TC_02_03_SEND_OFFLINE_TRANS,
            TC_02_04_PRINT_TURNOVER_REP,
            TC_02_05_PRINT_ERROR_LOG,
            TC_02_06_PRINT_ACTIVE_CARDS,
            TC_02_07_PRINT_EOT_INFO,
            TC_02_08_PRINT_COMM_STATUS,
            TC_02_09_PRINT_ECR_STATUS,
            TC_02_10_CONNECT_TO_HELPDESK,
            TC_02_11_CHECK_LAST_BATCH_STATUS,
			TC_02_12_CHECK_CARD_STATUS,
			TC_02_13_PREPARE_OTHER,
			TC_02_14_SEND_PP_REP,
            TC_03_00_AMOUNTS_AFTER_PRESWIPE,
			TC_03_01_PRESWIPE_START_STOP_LOOP,
			TC_03_02_TRANSACTION_LOOP,
            TC_03_03_ECR_SIM,
            TC_04_00_CUSTOM
        }


		/* ************* ZALVOTRA.FOS5.Enums.E_InputType *************/
		public enum E_InputType {
			NONE = 0,
			VOICE_AUTH,
			PAYMENT_CODE,
			MANUAL_APPR,
			FORCE_MAG
		}

		/* ************* ZALVOTRA.FOS5.Enums.E_TransType *************/
		public enum E_TransType {
			NONE = 0,
			PURCHASE,
			REFUND,
			PURCHASE_WITH_CASHBACK,
			CASH_WITHDRAWAL
		}

		/* ************* ZALVOTRA.FOS5.Enums.ST_TransData *************/
		public struct ST_TransData {
			/// <summary>
			/// A plain pair of two strings; copying the struct copies both references.
			/// </summary>
			public string strDateTime;
			public string strRefNr;
		}
	}
}
