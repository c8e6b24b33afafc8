/*
 * Carries text messages to and from a payment terminal over a TCP connection, framing each as a
 * two-byte big-endian length, the letters ECR, the payload and a semicolon. blOpenConnection must
 * succeed first. blSendMessage and iRecvMessage convert between strings and bytes with the
 * inherited encoding and delegate to blSendPacket and iRecvPacket. Receiving is a state machine
 * that waits for a length, reads exactly that many bytes, checks the markers and strips them. A
 * System.Timers.Timer bounds the waits through blSendRecvTimedOut, and each loop round also stops
 * on a closed socket or the inherited bAborting flag.
 */
using System;
using System.Net.Sockets;
using System.Timers;

namespace ZALVOTRA.FOS5
{
	/* ************* ZALVOTRA.FOS5.CL_PPCommTCPIP *************/
	internal class CL_PPCommTCPIP : CL_PPCommBase
	{
		/// <summary>
		/// States of iRecvPacket in the order a frame is read; CHECK_MSG_FORMAT moves to EXIT once
		/// the markers match.
		/// </summary>
		enum E_RecvState
		{
			WAIT_FOR_DATA,
			READ_MSG_LENGTH,
			READ_MSG_DATA,
			CHECK_MSG_FORMAT,
			EXIT
		}

		private string strIP;
		private int    iPort;
        private Socket TCPIPSocket = null;
        private bool blSendRecvTimedOut = false;

        /* Constructor */
		public CL_PPCommTCPIP ( string strInIP, int iInPort, Enums.E_Encoding eEncoding ) : base( eEncoding )
        {

			strIP	= strInIP;
			iPort	= iInPort;
		}

        /* Destructor */
		~CL_PPCommTCPIP()
        {
            vCloseConnection();
        }
		
		/* ************* Override methods *************/

		/* Get Communication Type */
		public override Enums.E_PPCommType eGetCommType()
        {
			return Enums.E_PPCommType.TCPIP;
		}

		/* Open Connection */
		public override bool blOpenConnection()
        {

			TcpClient tcpClient = null;

            // A still-connected socket is reused. Otherwise a new TcpClient connects
            // synchronously, and only its underlying Socket is kept.
            if ((TCPIPSocket != null) && TCPIPSocket.Connected)
            {
                return true;
            }

			// Init connection
            try
            {
                tcpClient = new TcpClient(strIP, iPort);

                if (tcpClient.Connected)
                {
                    TCPIPSocket = tcpClient.Client;
                    // The 100 ms send and receive timeouts make a blocking Receive throw rather
                    // than hang, and the receive loop treats that as failure.
                    TCPIPSocket.SendTimeout = 100;
                    TCPIPSocket.ReceiveTimeout = 100;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

		/* Close Connection */
		public override void vCloseConnection()
        {   
			if ( TCPIPSocket != null)
            { 
                try
                {
                    TCPIPSocket.Close ();
                }
                catch (Exception)
                { 
                    /*ignore*/ 
                }
                // Clearing the field makes later sends and receives fail their null check until
                // blOpenConnection runs again.
                TCPIPSocket  = null;
            }
		}
	
		/* Send Message */
		public override bool blSendMessage ( ref string strInMsg )
        {
			byte[] bTmp = null;

            // check prerequisites: connected?
            if (TCPIPSocket == null)
            {
                return false;
            }
            if (!TCPIPSocket.Connected) 
            {
                return false;
            }

            // For 255 single-byte characters the length field is 255 + 4 = 259, sent as 0x01 0x03.
            if ((strInMsg.Length <= 0) || (strInMsg.Length > 255))
            {
                return false;
            }

            bTmp = Utils.Str2Bytes(strInMsg, m_eEncoding);
            return blSendPacket(ref bTmp );
		}
	
		/* Receive Message */
		public override int iRecvMessage ( out string strOutMsg, int iTimeoutSec )
        {
			int       iRetRecv = -1;
			byte[]    bTmp     = null;

            // check prerequisites: connected?
            if (TCPIPSocket == null)
            {
                strOutMsg = "";
                return -1;
            }
            if (!TCPIPSocket.Connected)
            {
                strOutMsg = "";
                return -1;
            }

			// Returns 0 with the payload, -2 if fewer than two bytes arrived within iTimeoutSec,
			// or -1 for any other failure, with strOutMsg empty.
			iRetRecv = this.iRecvPacket(out bTmp, iTimeoutSec);
			if (iRetRecv == 0)
            {
				strOutMsg = ZALVOTRA.Utils.Bytes2Str(bTmp, 0, bTmp.Length, m_eEncoding);
            }
            else
            {
				strOutMsg = "";
            }
			return iRetRecv;
		}
		
		/* ************* Private methods *************/
		
		/* Send ISO Packet */
		private bool blSendPacket ( ref byte[] btInMsg )
        {

			byte[] bBuffer = null;
			int    iLen	   = 0;

			/* Create message */
			bBuffer = new byte[btInMsg.Length + 6];
			bBuffer[0] = (byte)( ( btInMsg.Length + 4 ) / 256 );
			bBuffer[1] = (byte)( ( btInMsg.Length + 4 ) % 256 );
			bBuffer[2] = (byte)'E';
			bBuffer[3] = (byte)'C';
			bBuffer[4] = (byte)'R';
			Array.Copy ( btInMsg, 0, bBuffer, 5, btInMsg.Length );
			bBuffer[bBuffer.Length - 1] = (byte)';';

			/* Send Message */
			try
            {
				iLen = TCPIPSocket.Send ( bBuffer );
			}
            catch (Exception)
            {
				return false;
			}

			// A partial send returns false, and the rest of the frame is not sent again.
			if (iLen != bBuffer.Length)
            {
				return false;
			}
            else
            {
				return true;
			}			
		}
	
		/* Receive ISO Packet */
		private int iRecvPacket ( out byte[] btOutMsg, int iTimeoutSec )
        {
            bool  bStatus     = true;
			E_RecvState eState = E_RecvState.WAIT_FOR_DATA;
			byte[] bTmp			        = null;
			byte[] bMsgLengthBuf        = null;
			byte[] bRecvBuffer          = null;
			int    iRetRecv             = 0;
			int    iRetRecvLen          = 0;
			int    iRetExpectedRecvLen = 0;
            // Math.Max keeps the interval positive. For an iTimeoutSec of zero or less the timer
            // never starts, and the wait lasts until abort or disconnect.
            System.Timers.Timer TimerSendRecvTimeOut = new System.Timers.Timer(Math.Max(iTimeoutSec, 1) * 1000);
            TimerSendRecvTimeOut.Elapsed += new ElapsedEventHandler(this.vOnSendRecvTimerElapsed);
            TimerSendRecvTimeOut.AutoReset = false;
            blSendRecvTimedOut = false;
            if (iTimeoutSec > 0)
            {
                TimerSendRecvTimeOut.Start();
            }

            while (eState != E_RecvState.EXIT)
            {
				switch ( eState )
                {
                    case E_RecvState.WAIT_FOR_DATA:
                        {
                            // Nothing is read until both length bytes are buffered. This state
                            // loops without pausing and is left only by data, the timer, a
                            // disconnect or an abort.
                            if (TCPIPSocket.Available >= 2)
                            {
                                // Stopping here limits iTimeoutSec to the wait for the header; the
                                // timer is started again for the body.
                                TimerSendRecvTimeOut.Stop();
                                blSendRecvTimedOut = false;
                                eState = E_RecvState.READ_MSG_LENGTH;
                            }
                            else if (blSendRecvTimedOut)
                            {
                                TimerSendRecvTimeOut.Stop();
                                btOutMsg = new byte[0];
                                return -2;
                            }
                        }
                        break;

                    case E_RecvState.READ_MSG_LENGTH:
                        {
                            if (bMsgLengthBuf == null)
                            {
                                bMsgLengthBuf = new byte[2];
                                iRetRecvLen = 0;
                            }
                            try
                            {
                                // Asking only for the bytes still missing keeps Receive from
                                // reading into the payload; a return of 0 means the peer closed
                                // the connection.
                                bTmp = new byte[bMsgLengthBuf.Length - iRetRecvLen];
                                iRetRecv = TCPIPSocket.Receive(bTmp);
                            }
                            catch (Exception)
                            {
                                btOutMsg = new byte[0];
                                return -1;
                            }
                            if (iRetRecv > 0)
                            {
                                Array.Copy(bTmp, 0, bMsgLengthBuf, iRetRecvLen, iRetRecv);
                                iRetRecvLen += iRetRecv;
                            }
                            else
                            { // connection closed by peer
                                bStatus = false;
                            }
                            if (iRetRecvLen == bMsgLengthBuf.Length)
                            {
                                iRetExpectedRecvLen = bMsgLengthBuf[0] * 256 + bMsgLengthBuf[1];
                                // A length under 4 cannot hold ECR and ';', so the frame is
                                // rejected; otherwise up to 65535 body bytes are expected.
                                if (iRetExpectedRecvLen < 4)
                                {
                                    bStatus = false;
                                }
                                else
                                {
                                    eState = E_RecvState.READ_MSG_DATA;
                                }
                            }
                        }
                        break;
                    
                    case E_RecvState.READ_MSG_DATA:
                        {
                            if (bRecvBuffer == null)
                            {
                                bRecvBuffer = new byte[iRetExpectedRecvLen];
                                iRetRecvLen = 0;
                                // The body gets the caller's timeout too.
                                if (iTimeoutSec > 0)
                                    TimerSendRecvTimeOut.Start();
                            }
                            // No bytes within 100 ms: round again through the abort check until the
                            // caller's timeout.
                            if (!TCPIPSocket.Poll(100000, SelectMode.SelectRead) && !blSendRecvTimedOut)
                                break;
                            try
                            {
                                // Partial receives are appended at iRetRecvLen until exactly
                                // iRetExpectedRecvLen bytes are held, so bytes of a following
                                // frame stay in the socket.
                                bTmp = new byte[bRecvBuffer.Length - iRetRecvLen];
                                iRetRecv = TCPIPSocket.Receive(bTmp);
                            }
                            catch (Exception)
                            {
                                TimerSendRecvTimeOut.Stop();
                                btOutMsg = new byte[0];
                                return -1;
                            }
                            if (iRetRecv > 0)
                            {
                                Array.Copy(bTmp, 0, bRecvBuffer, iRetRecvLen, iRetRecv);
                                iRetRecvLen += iRetRecv;
                            }
                            else
                            { // connection closed by peer
                                bStatus = false;
                            }
                            if (iRetRecvLen == bRecvBuffer.Length)
                            {
                                eState = E_RecvState.CHECK_MSG_FORMAT;
                            }
                        }
                        break;

                    case E_RecvState.CHECK_MSG_FORMAT:
                        {
                            // The body must be ECR, payload, ';'; any other bytes at those
                            // positions make the call return -1.
                            if ((bRecvBuffer[0] != (byte)'E') || (bRecvBuffer[1] != (byte)'C') || (bRecvBuffer[2] != (byte)'R') || (bRecvBuffer[iRetExpectedRecvLen - 1] != (byte)';'))
                            {
                                bStatus = false;
                            }
                            else
                            {
                                eState = E_RecvState.EXIT;
                            }

						}
						break;
					
					default:
                        eState = E_RecvState.EXIT;
						break;
				}

                // Checked after each step, in this order: lost connection, rejected data, then
                // abort, each ending with -1.
                if (!TCPIPSocket.Connected)
                {
                    TimerSendRecvTimeOut.Stop();
                    btOutMsg = new byte[0];
                    return -1;
                }

                if (!bStatus)
                {
                    TimerSendRecvTimeOut.Stop();
                    btOutMsg = new byte[0];
                    return -1;
                }

                if (bAborting)
                {
                    TimerSendRecvTimeOut.Stop();
                    btOutMsg = new byte[0];
                    return -1;
                }
			}
			
			TimerSendRecvTimeOut.Stop();
			// Strips the three leading and one trailing marker bytes. A 14-byte body yields 10
			// payload bytes, and a 4-byte body yields an empty payload.
			btOutMsg = new byte[bRecvBuffer.Length - 4];
			Array.Copy ( bRecvBuffer, 3, btOutMsg, 0, bRecvBuffer.Length-4 );

			return 0;
		}

        /// <summary>
        /// Called on a thread-pool thread when the timer fires, and only sets the flag.
        /// </summary>
        private void vOnSendRecvTimerElapsed(object Obj, ElapsedEventArgs Args)
        {
            blSendRecvTimedOut = true;
        }
	}
}
