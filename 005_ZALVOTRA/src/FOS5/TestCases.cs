namespace ZALVOTRA.FOS5
{
	/// <summary>
	/// Zusammenfassung für TestCases.
	/// </summary>
	internal class TestCases
	{
		/// <summary>
		/// Created once in the constructor and used by vRun and the forwarding methods for the
		/// whole lifetime of this object.
		/// </summary>
		private PPCommands		payPointCommands		= null;
		private CL_TestCaseBase	TestCaseBase			= null;

		/// <summary>
		/// Defines the events of this class
		/// </summary>
		public delegate void EvtDisplay(string text);
		public event EvtDisplay EvtDisplayECR = null;

		public delegate void EvtAddPrintText(string text);
		public event EvtAddPrintText EvtAddPrintTextECR = null;

		public delegate void EvtPrintReceipt();
		public event EvtPrintReceipt EvtPrintReceiptECR = null;

		public delegate void EvtSaveTransData(string strDateTime, string strRefNr);
		public event EvtSaveTransData EvtSaveTransDataECR = null;

		public delegate void EvtEndTest();
		public event EvtEndTest EvtEndOfTest = null;

		public delegate void DlgTextInput(string text);
		public event DlgTextInput EvtTextInput = null;

		public delegate void DlgYesNoSelection(string text);
		public event DlgYesNoSelection EvtYesNoSelection = null;

		public delegate void EvtTransStarted();
		public event EvtTransStarted EvtTransactionStarted = null;

		public delegate void EvtTransFinished();
		public event EvtTransFinished EvtTransactionFinished = null;

		#region PPMessages Interface

		//***********************************
		//* PPMessages Interface
		//***********************************

		private void Display(string text)
		{
			// These forwarders re-raise the PPCommands events of the same name, each only when a
			// handler is attached here.
			if (EvtDisplayECR != null)
				EvtDisplayECR(text);
		}

		private void vAddPrintText(string text)
		{
			if (EvtAddPrintTextECR != null)
				EvtAddPrintTextECR(text);
		}

		private void vPrintReceipt()
		{
			if (EvtPrintReceiptECR != null)
				EvtPrintReceiptECR();
		}

		private void vSaveTransData(string strDateTime, string strRefNr)
		{
			if (EvtSaveTransDataECR != null)
				EvtSaveTransDataECR(strDateTime, strRefNr);
		}

		private void vEndOfTest()
		{
			if (EvtEndOfTest != null)
				EvtEndOfTest();
		}
		private void vTextInput(string strText)
		{
			if (EvtTextInput != null)
				EvtTextInput(strText);
		}
		private void vYesNoSelection(string strText)
		{
			if (EvtYesNoSelection != null)
				EvtYesNoSelection(strText);
		}
		private void TransactionStarted()
		{
			if ( EvtTransactionStarted != null)
				EvtTransactionStarted();
		}
		private void TransactionFinished()
		{
			if ( EvtTransactionFinished != null)
				EvtTransactionFinished();
		}

		#endregion


		/// <summary>
		/// The communication object goes only to PPCommands; this class keeps just the test case
		/// source.
		/// </summary>
		public TestCases(ref CL_TestCaseBase InTestCaseBase, ref CL_PPCommBase InCommBase)
		{
			payPointCommands		= new PPCommands(ref InCommBase);

			// connect out-references to GUI
			payPointCommands.EvtDisplayECR +=new PPCommands.EvtDisplay(Display);
			payPointCommands.EvtAddPrintTextECR +=new PPCommands.EvtAddPrintText(vAddPrintText);
			payPointCommands.EvtPrintReceiptECR +=new PPCommands.EvtPrintReceipt(vPrintReceipt);
			payPointCommands.EvtSaveTransDataECR +=new PPCommands.EvtSaveTransData(vSaveTransData);
			payPointCommands.EvtEndOfTest +=new PPCommands.EvtEndTest(vEndOfTest);
			payPointCommands.EvtTextInput +=new PPCommands.DlgTextInput(vTextInput);
			payPointCommands.EvtYesNoSelection += new PPCommands.DlgYesNoSelection(vYesNoSelection);
			payPointCommands.EvtTransactionStarted +=new PPCommands.EvtTransStarted(TransactionStarted);
			payPointCommands.EvtTransactionFinished +=new PPCommands.EvtTransFinished(TransactionFinished);

			// Kept for vRun, which reads the selected case on each run and passes the object by
			// reference to the device-attribute and transaction operations.
			TestCaseBase = InTestCaseBase;
		}

		~TestCases()
		{
		}

		/// <summary>
		/// Blocks until the selected case finishes. Once the switch completes, EvtEndOfTest is
		/// raised for every case, including NONE and TC_04_00_CUSTOM, which do nothing.
		/// </summary>
		public void vRun()
		{
			switch(TestCaseBase.eGetCase())
			{
				case Enums.E_TestCase.NONE:
					// nothing to do
					break;

				case Enums.E_TestCase.TC_00_00_SEND_DEV_ATTR:
					payPointCommands.bSendDeviceAttribute(ref TestCaseBase);
					break;

				case Enums.E_TestCase.TC_00_01_START_PRESWIPE:
					payPointCommands.Admin_PrepareForTransaction();
					break;

				case Enums.E_TestCase.TC_00_02_END_TRANS:
					payPointCommands.Admin_EndTransaction();
					break;

				case Enums.E_TestCase.TC_00_03_START_TRANS:
					payPointCommands.Transaction(ref TestCaseBase);
					break;

				case Enums.E_TestCase.TC_00_04_START_VOID:
					payPointCommands.Reversal(ref TestCaseBase);
					break;

				case Enums.E_TestCase.TC_00_05_START_BATCH:
					payPointCommands.Admin_StartReconciliation();
					break;

				case Enums.E_TestCase.TC_00_06_PRINT_X_REP:
					payPointCommands.Admin_PrintXReport();
					break;

				case Enums.E_TestCase.TC_01_00_LOGON:
					payPointCommands.Admin_StartCommunicationTest();
					break;

				case Enums.E_TestCase.TC_01_01_PRINT_LAST_TICKET_COPY:
					payPointCommands.Admin_StartCopyOfLastReceipt();
					break;

				case Enums.E_TestCase.TC_01_02_PRINT_LAST_BATCH_COPY:
					payPointCommands.Admin_StartCopyOfLastReconsilation();
					break;

				case Enums.E_TestCase.TC_01_03_PRINT_PARAM_LIST:
					payPointCommands.Admin_PrintParameterList();
					break;

				case Enums.E_TestCase.TC_01_04_PRINT_PROG_INFO:
					payPointCommands.Admin_PrintProgramInformation();
					break;

				case Enums.E_TestCase.TC_01_05_SEND_LOGS:
					payPointCommands.Admin_SendLogs();
					break;

				case Enums.E_TestCase.TC_01_06_LOAD_SOFTWARE:
					payPointCommands.Admin_StartSoftwareLoading();
					break;

				case Enums.E_TestCase.TC_02_00_PRINT_STORED_REP:
					payPointCommands.Admin_PrintStoredReports();
					break;

				case Enums.E_TestCase.TC_02_01_BALANCE_INQ:
					payPointCommands.Admin_StartBalanceInquiry();
					break;

				case Enums.E_TestCase.TC_02_02_PRINT_Z_REP:
					payPointCommands.Admin_PrintZReport();
					break;

				case Enums.E_TestCase.TC_02_03_SEND_OFFLINE_TRANS:
					payPointCommands.Admin_SendOfflineTransactionsToHost();
					break;

				case Enums.E_TestCase.TC_02_04_PRINT_TURNOVER_REP:
					payPointCommands.Admin_PrintTurnoverReport();
					break;

				case Enums.E_TestCase.TC_02_05_PRINT_ERROR_LOG:
					payPointCommands.Admin_PrintErrorLog();
					break;

				case Enums.E_TestCase.TC_02_06_PRINT_ACTIVE_CARDS:
					payPointCommands.Admin_PrintActiveCards();
					break;

				case Enums.E_TestCase.TC_02_07_PRINT_EOT_INFO:
					payPointCommands.Admin_PrintStoredEOTInformation();
					break;

				case Enums.E_TestCase.TC_02_08_PRINT_COMM_STATUS:
					payPointCommands.Admin_PrintCommunicationStatus();
					break;

				case Enums.E_TestCase.TC_02_09_PRINT_ECR_STATUS:
					payPointCommands.Admin_PrintECRStatus();
					break;

				case Enums.E_TestCase.TC_02_10_CONNECT_TO_HELPDESK:
					payPointCommands.Admin_ConnectToHelpdesk();
					break;

				case Enums.E_TestCase.TC_02_11_CHECK_LAST_BATCH_STATUS:
					payPointCommands.Admin_CheckStatusOfLastbatchTrans();
					break;

				case Enums.E_TestCase.TC_02_12_CHECK_CARD_STATUS:
					payPointCommands.Admin_CheckCardStatusForUnattended();
					break;

				case Enums.E_TestCase.TC_02_13_PREPARE_OTHER:
					payPointCommands.Admin_PrepareForOtherTransaction();
					break;

				case Enums.E_TestCase.TC_02_14_SEND_PP_REP:
					payPointCommands.Admin_StartSendingPayPointReport();
					break;

				case Enums.E_TestCase.TC_03_00_AMOUNTS_AFTER_PRESWIPE:
					// After each successful prepare, transactions repeat until one returns false,
					// then a new prepare follows; the case ends only when a prepare returns false.
					while(payPointCommands.Admin_PrepareForTransaction())
					{
						while(payPointCommands.Transaction(ref TestCaseBase)) {}
					}
					break;

				case Enums.E_TestCase.TC_03_01_PRESWIPE_START_STOP_LOOP:
					// Alternates prepare and end-transaction and stops at the first of either that
					// returns false.
					while(payPointCommands.Admin_PrepareForTransaction())
					{
						if (payPointCommands.Admin_EndTransaction() == false)
							break;
					}
					break;

				case Enums.E_TestCase.TC_03_02_TRANSACTION_LOOP:
					// Repeats transactions until one returns false.
					while(payPointCommands.Transaction(ref TestCaseBase)) {}
					break;

				case Enums.E_TestCase.TC_03_03_ECR_SIM:
					// Exactly one prepare and one transaction per pass, stopping at the first
					// false result.
					while (true)
					{
						// Prepare 
						if (payPointCommands.Admin_PrepareForTransaction() == false)
							break;

						// Transaction
						if (payPointCommands.Transaction(ref TestCaseBase) == false)
							break;
					}
					break;

				case Enums.E_TestCase.TC_04_00_CUSTOM:
					break;
			}
			vEndOfTest();
		}


		/// <summary>
		/// These four forward the user's request unchanged to payPointCommands.
		/// </summary>
		public void vSendCancel()
		{
			payPointCommands.vSendCancel();
		}

		public void vAbort()
		{
			payPointCommands.vAbort();
		}

		public void vSendTextInputResult(string strAuthCode)
		{
			payPointCommands.vSendTextInputResult(strAuthCode);
		}

		public void vSendYesNoSelectionResult(bool bApproved)
		{
			payPointCommands.vSendYesNoSelectionResult(bApproved);
		}
	}
}
