using System;

namespace ZALVOTRA.FOS5
{
	/// <summary>
	/// Zusammenfassung für CL_PPMessages.
	/// </summary>
	internal class PPMessages
	{
		/// <summary>
		/// Set by vSendCancel, vAbort or the vSend*Result methods; eWaitTillLocalMode acts on it
		/// once per loop pass and resets it to PENDING_NONE only after the matching request was
		/// sent successfully.
		/// </summary>
		private ENUM_PENDING_MSG_TYPE	ePendingRequest		= ENUM_PENDING_MSG_TYPE.PENDING_NONE;
		/// <summary>
		/// Payload appended to the SEND_DATA request for a pending text or yes/no result; cleared
		/// together with ePendingRequest once that request is sent.
		/// </summary>
		private string					strPendingRequestData	= null;
		
		/// <summary>
		/// Set by vOnWaitTimerElapsed on a timer thread; eWaitTillLocalMode only reports a timeout
		/// when it finds this flag set after a receive attempt that returned neither 0 nor -1.
		/// </summary>
		private bool					blWaitTimedOut		= false;

		/// <summary>
		/// Delegates, that handle the different message types
		/// </summary>
		public delegate void DlgTextInput(string text);
		public delegate void DlgYesNoSelection(string text);

		/// <summary>
		/// Defines the possible kind of messages.
		/// This enumeration is only for interal use
		/// </summary>
		public enum ENUM_MESSAGE_TYPE
		{
			GENERAL_RESPONSE,	
			START_TRANSACTION,
			ADMIN_COMMAND,
			SEND_DATA,
			DEVICE_ATTRIBUTE
		}

		/// <summary>
		/// Defines the possible pending types.
		/// This enumeration is only for interal use
		/// </summary>
		public enum ENUM_PENDING_MSG_TYPE
		{
			PENDING_NONE,
			PENDING_ABORT,
			PENDING_CANCEL,
			PENDING_TEXT_INPUT_RESULT,
			PENDING_YES_NO_INPUT_RESULT
		}

		/// <summary>
		/// Defines the possible results.
		/// This enumeration is only for interal use
		/// </summary>
		public enum ENUM_RESULT
		{
			RESULT_SUCCESS,
			RESULT_ERROR,
			RESULT_TRY_AGAIN,
			RESULT_BUSY,
			RESULT_TIMEOUT
		}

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

		public event DlgTextInput EvtTextInput = null;
		public event DlgYesNoSelection EvtYesNoSelection = null;

		public delegate void EvtTransStarted();
		public event EvtTransStarted EvtTransactionStarted = null;

		public delegate void EvtTransFinished();
		/// <summary>
		/// Event handler that will be fired when the PaymentTerminal has finished a transaction. This also
		/// is the case when a transaction was aborted by the user or another error has occurred
		/// </summary>
		public static event EventHandler<TransResult> TransFinished;
		/// <summary>
		/// Raised by blMessageTransfer right after eWaitTillLocalMode returns; unlike the static
		/// TransFinished it carries no result and also fires after a timeout or an error.
		/// </summary>
		public event EvtTransFinished EvtTransactionFinished = null;

		#region PPMessages Interface

		//***********************************
		//* PPMessages Interface
		//***********************************

		private void Display(string text)
		{
			// Each of these helpers raises its event only when a handler is attached, so an
			// unsubscribed event is skipped without effect.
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
		#endregion PPMessages Interface


		/// <summary>
		/// Constructor
		/// </summary>
		public PPMessages()
		{
		}

		~PPMessages()
		{
		}

		/// <summary>
		/// Only records the request; the cancel admin command is sent when eWaitTillLocalMode next
		/// reaches the end of a loop pass.
		/// </summary>
		public void vSendCancel()
		{
			ePendingRequest = ENUM_PENDING_MSG_TYPE.PENDING_CANCEL;
		}

		/// <summary>
		/// Makes the wait loop stop its timer, close the connection, raise EvtEndOfTest and abort
		/// its own thread on its next pass.
		/// </summary>
		public void vAbort()
		{
			ePendingRequest = ENUM_PENDING_MSG_TYPE.PENDING_ABORT;
		}

		public void vSendTextInputResult(string strAuthCode)
		{
			strPendingRequestData	= strAuthCode;
			ePendingRequest			= ENUM_PENDING_MSG_TYPE.PENDING_TEXT_INPUT_RESULT;
		}

		public void vSendYesNoSelectionResult(bool bApproved)
		{
			// Encoded as "1" or "0" and appended to the SEND_DATA request built in
			// eWaitTillLocalMode.
			strPendingRequestData	= bApproved ? "1" : "0";
			ePendingRequest			= ENUM_PENDING_MSG_TYPE.PENDING_YES_NO_INPUT_RESULT;
		}


		/// <summary>
		/// Returns true for DEVICE_ATTRIBUTE when the terminal acknowledged with code 00 or 06 or
		/// sent a 21-character 'b' reply; for other types, when the wait ended in success, timeout
		/// or error. RESULT_TRY_AGAIN and any failed send or acknowledgement leave it false. The
		/// connection is closed on every return path after a successful open.
		/// </summary>
		public bool blMessageTransfer(ref CL_PPCommBase		InCommBase, 
										ENUM_MESSAGE_TYPE	eType, 
										string				strRequest)
		{
			bool			blRet					= false;
			ENUM_RESULT		eRetCode				= ENUM_RESULT.RESULT_SUCCESS;

			if(!InCommBase.blOpenConnection())
			{
				return false;
			}

			while(true)
			{
				if(blSendPayPointRequest(ref InCommBase, eType, strRequest))
				{
					if(eType == ENUM_MESSAGE_TYPE.DEVICE_ATTRIBUTE)
					{
						if(blRecvPayPointResponse(ref InCommBase, true))
						{
							blRet = true;
						}
					}
					else
					{
						if(blRecvPayPointResponse(ref InCommBase, false))
						{
							TransactionStarted();
							eRetCode = eWaitTillLocalMode(ref InCommBase);
							TransactionFinished();

							if(eRetCode == ENUM_RESULT.RESULT_SUCCESS)
							{
								blRet = true;
							}
							else if(eRetCode == ENUM_RESULT.RESULT_BUSY)
							{
								// RESULT_BUSY comes from a '!0' local-mode message with code 6; it
								// sends the same request again on the still open connection and
								// waits once more.
								continue;
							}
							else if(eRetCode == ENUM_RESULT.RESULT_TIMEOUT)
							{
								blRet = true;
							}
							else if(eRetCode == ENUM_RESULT.RESULT_ERROR)
							{
								blRet = true;
							}
						}
					}
				}

				// Leaves the loop after one pass in every case other than RESULT_BUSY.
				break;
			}
			InCommBase.vCloseConnection();
			return blRet;
		}


		#region Interne Funktionen

		//***********************************
		//* Interne Funktionen
		//***********************************
		private string MessageType2String(ENUM_MESSAGE_TYPE type)
		{
			// Maps each message type to its leading protocol character; a value outside the five
			// listed throws.
			switch(type)
			{
				case ENUM_MESSAGE_TYPE.GENERAL_RESPONSE: 
					return "[";
				case ENUM_MESSAGE_TYPE.START_TRANSACTION: 
					return "Q";
				case ENUM_MESSAGE_TYPE.ADMIN_COMMAND: 
					return "S";
				case ENUM_MESSAGE_TYPE.SEND_DATA: 
					return "I";
				case ENUM_MESSAGE_TYPE.DEVICE_ATTRIBUTE: 
					return "a";
				default:
					throw(new Exception("Unknown message type!"));
			}
		}
		private string strBuildMessage(ENUM_MESSAGE_TYPE eInType, string strInReq)
		{
			string strOutMsg = null;

			// For example, START_TRANSACTION with request "X" gives "QX", while GENERAL_RESPONSE
			// with "00" gives "[00]", because only that type gets the closing bracket.
			strOutMsg = MessageType2String(eInType) + strInReq;

			if(eInType == ENUM_MESSAGE_TYPE.GENERAL_RESPONSE)
				strOutMsg += "]";

			return strOutMsg;
		}


		/// <summary>
		/// Receives one message and, unless it is itself a '[' acknowledgement, answers it with
		/// "[00]". A failed answer turns the result into -1 so the caller treats it as an error;
		/// any other non-zero code from iRecvMessage is passed through unchanged.
		/// </summary>
		private int iWaitPayPointMessage(ref CL_PPCommBase InCommBase, int iTimeout, out string strOutMsg)
		{
			int		iRetCode	= -1;
			string	strSendMsg	= null;

			iRetCode = InCommBase.iRecvMessage(out strOutMsg, iTimeout);

			if(iRetCode == 0)
			{
				if(strOutMsg[0] != '[')
				{
					strSendMsg = strBuildMessage(ENUM_MESSAGE_TYPE.GENERAL_RESPONSE, "00");

					if(!InCommBase.blSendMessage(ref strSendMsg))
					{
						iRetCode = -1;
					}
				}
			}

			return iRetCode;
		}

		/// <summary>
		/// Reads terminal messages after a transaction has started. The 60-second one-shot timer is
		/// restarted after every message handled without returning, so it measures silence, not
		/// total duration. A 'D' (local mode) message returns SUCCESS or ERROR, and a '!0' decline
		/// returns BUSY or TRY_AGAIN. A receive or send failure returns ERROR, and 60 s without
		/// messages returns TIMEOUT.
		/// </summary>
		private ENUM_RESULT eWaitTillLocalMode(ref CL_PPCommBase InCommBase)
		{
			string			strRecvMsg			= null;
			System.Timers.Timer timerTimeout	= null;

			timerTimeout = new System.Timers.Timer(60 * 1000);
			timerTimeout.Elapsed += new System.Timers.ElapsedEventHandler(vOnWaitTimerElapsed);
			timerTimeout.AutoReset = false;
			blWaitTimedOut = false;

			timerTimeout.Start();

			// wait till local modus has been indicated
			while(true)
			{
				// Polls with a timeout of 1 so the loop keeps checking the timeout flag and
				// pending requests even while the terminal is silent.
				int iRetCode = iWaitPayPointMessage(ref InCommBase, 1, out strRecvMsg);

				if(iRetCode == -1)
				{
					timerTimeout.Stop();
					return ENUM_RESULT.RESULT_ERROR;
				}
				else if(iRetCode == 0)
				{
					// Stopped while the message is handled so it cannot expire meanwhile;
					// restarted further down if the loop continues.
					timerTimeout.Stop();

					switch(strRecvMsg[0])
					{
						// Acknowledgements from the terminal are accepted whatever their code and
						// never end the wait.
						case '[':	
							if(strRecvMsg.Length == 4)
							{
								switch(strRecvMsg.Substring(1, 2))
								{
									case "00":	// RESPONSE_OK;
										// ignore it
										break;
									case "01":	// EEROR_COMMON_ERROR:
										break;
									case "03":	// EEROR_UNKNOWN_COMMAND:
										break;
									case "06":	// EEROR_DEVICE_BUSY:
										break;
								}
							}
							break;

						case 'A':	// [AXXXX] display
							// The third character picks the action, and text from the fifth
							// character on goes to the display, the text input prompt or the
							// yes/no prompt; for example, "AX2XEnter code" asks for input with
							// "Enter code".
							if(strRecvMsg[2] == '0')
							{
								Display(strRecvMsg.Substring(4));	// fifth and any following character
							}
							else if(strRecvMsg[2] == '1')
							{
								// ignore clear display
							}
							else if(strRecvMsg[2] == '2')
							{
								vTextInput(strRecvMsg.Substring(4));
							}
							else if(strRecvMsg[2] == '3')
							{
								vYesNoSelection(strRecvMsg.Substring(4));
							}
							break;

						case 'C':	// [CXX]  clear display
							break;

						case 'B':	// [BXAX"*** Parameter ***\x0a"]  print
							// Each 'B' message is forwarded as one chunk of receipt text;
							// iWaitPayPointMessage has already acknowledged it.
							vAddPrintText(strRecvMsg.Substring(4));	// fifth and any following character
							break;

						case 'D':	// [D  ] local mode
							// The receipt is printed for every 'D' message before any of its
							// content is checked, so also for declines and malformed messages.
							vPrintReceipt();
							// A bare "D" or "D " counts as success without raising TransFinished.
							if(strRecvMsg.Length < 3)
							{
								return PPMessages.ENUM_RESULT.RESULT_SUCCESS;
							}
							// The second character gives the outcome: ' ' raises TransFinished
							// with true and '!' with false. Any other character raises nothing and
							// ends in RESULT_ERROR below.
							if(strRecvMsg[1] == ' ')	// second character
							{
								if(TransFinished != null)
								{
									TransFinished(null, new TransResult(true));
								}
								
							}
							else if(strRecvMsg[1] == '!')
							{
								if(TransFinished != null)
								{
									TransFinished(null, new TransResult(false));
								}
							}

							// Fields after the three-character header, separated by ';'.
							string[] strFields = strRecvMsg.Substring(3).Split(';');

							// Headers "D  " and "D \"" pass the fields to VerifyLocalModeFields,
							// which always returns true, so both end in success.
							if((strRecvMsg[1] == ' ') && (strRecvMsg[2] == ' '))
							{
								// print receipt

								if(VerifyLocalModeFields(strFields))
								{
									return PPMessages.ENUM_RESULT.RESULT_SUCCESS;
								}
								else
								{
									return PPMessages.ENUM_RESULT.RESULT_ERROR;
								}
							}
							else if((strRecvMsg[1] == ' ') && (strRecvMsg[2] == '"'))
							{
								// print own receipt

								if(VerifyLocalModeFields(strFields))
								{
									return PPMessages.ENUM_RESULT.RESULT_SUCCESS;
								}
								else
								{
									return PPMessages.ENUM_RESULT.RESULT_ERROR;
								}
							}
							else if((strRecvMsg[1] == ' ') && (strRecvMsg[2] == '0'))
							{
								// don't print receipt

								if(strRecvMsg.Length == 3)
								{
									return PPMessages.ENUM_RESULT.RESULT_SUCCESS;
								}
								else
								{
									return PPMessages.ENUM_RESULT.RESULT_ERROR;
								}
							}
							else if((strRecvMsg[1] == '!') && (strRecvMsg[2] == '0'))
							{
							// A decline must carry exactly three fields, the first being the error
							// code; the switch below only names the codes and changes nothing.
							if(strFields.Length != 3)
								{
									return PPMessages.ENUM_RESULT.RESULT_ERROR;
								}
								else
								{
									switch(strFields[0])
									{
										case "0":	// TRANSERR_AUTHORISATION_DECLINED
											break;

										case "1":	// TRANSERR_INVALID_MERCHANT
											break;

										case "2":	// TRANSERR_SYSTEM_ERROR
											break;

										case "3":	// TRANSERR_INVALID_CARD_DATA
											break;

										case "4":	// TRANSERR_INTERMEDIATE_ERROR
											break;

										case "5":	// TRANSERR_REFERRAL
											break;

										case "6":	// TRANSERR_FLOOR_LIMIT_EXCEEDED
											break;

										case "7":	// TRANSERR_DATA_ERROR
											break;

										case "8":	// TRANSERR_APPLICATION_ERROR	
											break;
									}

									// Code "6" gives RESULT_BUSY, which makes blMessageTransfer
									// resend the original request; every other code gives
									// RESULT_TRY_AGAIN, which makes blMessageTransfer return
									// false.
									if(strFields[0] == "6")
									{
										// Limit failure, don't send software errors
										// to host
										return PPMessages.ENUM_RESULT.RESULT_BUSY;
									}

									// all other failures are send to host as system
									// error
									return PPMessages.ENUM_RESULT.RESULT_TRY_AGAIN;
								}
							}
							else
							{
								return PPMessages.ENUM_RESULT.RESULT_ERROR;
							}
					}

					// Reached for every message that did not end the wait; the flag is cleared
					// before restarting so an expiry during handling is not counted.
					blWaitTimedOut = false;
					timerTimeout.Start();
				}
				else
				{
					// Any return code other than 0 and -1 counts as nothing received.
					if(blWaitTimedOut)
					{
						// timeout
						timerTimeout.Stop();
						return PPMessages.ENUM_RESULT.RESULT_TIMEOUT;
					}
				}

				// Requests from other threads are handled after each receive attempt. The
				// terminal's acknowledgement is read but its result is ignored, and the pending
				// state is cleared only when the send succeeds.
				switch(ePendingRequest)
				{
					case ENUM_PENDING_MSG_TYPE.PENDING_CANCEL:
						// Sent as an ADMIN_COMMAND, so on the wire it is prefixed with 'S'.
						if(blSendPayPointRequest(ref InCommBase, ENUM_MESSAGE_TYPE.ADMIN_COMMAND, "00000000001234561234000012\u001c"))
						{
							ePendingRequest = ENUM_PENDING_MSG_TYPE.PENDING_NONE;

							blRecvPayPointResponse(ref InCommBase, false);
						}
						else
						{
							timerTimeout.Stop();
							return PPMessages.ENUM_RESULT.RESULT_ERROR;
						}
						break;

					case ENUM_PENDING_MSG_TYPE.PENDING_TEXT_INPUT_RESULT:
						// The result payload follows a fixed prefix; the text-input prefix and the
						// yes/no prefix below differ only in their second character.
						if(blSendPayPointRequest(ref InCommBase, ENUM_MESSAGE_TYPE.SEND_DATA, "4\u000120000000"+strPendingRequestData))
						{
							strPendingRequestData	= null;
							ePendingRequest			= ENUM_PENDING_MSG_TYPE.PENDING_NONE;

							blRecvPayPointResponse(ref InCommBase, false);
						}
						else
						{
							timerTimeout.Stop();
							return PPMessages.ENUM_RESULT.RESULT_ERROR;
						}
						break;

					case ENUM_PENDING_MSG_TYPE.PENDING_YES_NO_INPUT_RESULT:
						if(blSendPayPointRequest(ref InCommBase, ENUM_MESSAGE_TYPE.SEND_DATA, "4\u000220000000"+strPendingRequestData))
						{
							strPendingRequestData	= null;
							ePendingRequest			= ENUM_PENDING_MSG_TYPE.PENDING_NONE;

							blRecvPayPointResponse(ref InCommBase, false);
						}
						else
						{
							timerTimeout.Stop();
							return PPMessages.ENUM_RESULT.RESULT_ERROR;
						}
						break;

					case ENUM_PENDING_MSG_TYPE.PENDING_ABORT:
						// The timer is stopped, the connection closed and end of test raised first,
						// because the thread abort stops this method and its callers.
						timerTimeout.Stop();
						InCommBase.vCloseConnection();
						vEndOfTest();
						System.Threading.Thread.CurrentThread.Abort();
						break;
				}
			}
		}
		#endregion


		#region Events

		//***********************************
		//* Events
		//***********************************
		private void vOnWaitTimerElapsed(Object Obj, System.Timers.ElapsedEventArgs Args)
		{
			// Runs on a timer thread and only sets the flag that the wait loop polls.
			blWaitTimedOut = true;
		}

		#endregion


		/// <summary>
		/// Passes data to EvtSaveTransDataECR and always returns true. A 14-character second field
		/// becomes the date-time string. A 12-character fifth field whose first six characters
		/// parse as a number gives the reference "00" plus those six, e.g. "123456789012" gives
		/// "00123456". Missing or malformed fields are passed on as empty strings.
		/// </summary>
		private bool VerifyLocalModeFields(string[] fields)
		{
			// clear all data, so data will be ignored
			string		strRefNr	= "";
			string		strDateTime	= "";

			// TRACE_NUMBER
			if(fields.Length >= 2)
			{
				if(fields[1].Length == 14)
				{
					strDateTime = fields[1];
				}
			}

			// authorisation code
			if(fields.Length >= 5)
			{
				if(fields[4].Length == 12)
				{
					try
					{
						// Used only as a numeric check; a parse failure is swallowed and leaves
						// the reference number empty.
						long.Parse(fields[4].Substring(0, 6));
						strRefNr = @"00"+fields[4].Substring(0, 6);
					}
					catch
					{
					}
				}
			}
			vSaveTransData(strDateTime, strRefNr);

			return true;
		}


		#region Funktionen zur besseren Lesbarkeit

		//***********************************
		//* Funktionen zur besseren Lesbarkeit
		//***********************************
		private bool blSendPayPointRequest(ref CL_PPCommBase InCommBase, ENUM_MESSAGE_TYPE eInType, string strInReq)
		{
			string strMsg = null;
				
			// Framing is done by strBuildMessage; the result only reports whether CL_PPCommBase
			// accepted the message.
			strMsg = strBuildMessage(eInType, strInReq);

			if(InCommBase.blSendMessage(ref strMsg))
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Reads with a timeout of 5 per read until an acknowledgement arrives, or a 'b'
		/// device-attribute reply when bHandleDevAttrResponse is set; every other message is
		/// skipped unacknowledged. A '[' reply must be 4 characters, such as "[00]", and a 'b'
		/// reply 21; codes "00" and "06" count as success. A receive failure or empty message
		/// returns false.
		/// </summary>
		private bool blRecvPayPointResponse(ref CL_PPCommBase InCommBase, bool bHandleDevAttrResponse)
		{
			string strMsg = null;

			while(true)
			{
				int iRetCode = InCommBase.iRecvMessage(out strMsg, 5);

				if(iRetCode != 0 ||
					strMsg.Length <= 0)
					return false;

				if( (strMsg[0] != '[') && 
					((bHandleDevAttrResponse == false) || (strMsg[0] != 'b')) )
				{
					continue;
				}

				if(strMsg[0] == '[')
				{
					if(strMsg.Length != 4)
						return false;
				}
				else if(strMsg[0] == 'b')
				{
					if(strMsg.Length != 21)
						return false;
				}

				if(strMsg[0] == '[')
				{
					switch(strMsg.Substring(1, 2))
					{
						case "00":	// RESPONSE_OK;
							return true;

						case "01":	// EEROR_COMMON_ERROR:
							return false;

						case "03":	// EEROR_UNKNOWN_COMMAND:
							return false;

						case "06":	// EEROR_DEVICE_BUSY:
							return true;

						default:
							// error case
							return false;
					}
				}
				else if(strMsg[0] == 'b')
				{
					return true;
				}
				return false;
			}
		}
		#endregion
	}
}
