/*
 * Carries text messages to and from a payment terminal over a serial port, wrapping each one in an
 * STX/ETX frame with byte escaping and an XOR check byte. blOpenConnection must succeed before
 * blSendMessage or iRecvMessage. Those two convert strings to and from bytes with the inherited
 * encoding and hand the bytes to blSendPacket or iRecvPacket. Sending repeats a frame up to three
 * times until the peer answers ACK; receiving answers each frame with ACK or NAK and allows up to
 * three attempts. Both packet loops use the port's 100 ms read timeout to re-check the inherited
 * bAborting flag and a System.Timers.Timer whose Elapsed handler sets blSendRecvTimedOut.
 */
using System;
using System.IO.Ports;
using System.Timers;

namespace ZALVOTRA.FOS5
{
	/* ************* ZALVOTRA.FOS5.CL_PPCommRS232 *************/
	internal class CL_PPCommRS232 : CL_PPCommBase
	{
		/// <summary>
		/// States of iRecvPacket: skip bytes until STX, collect and unescape bytes until ETX, then
		/// verify the check byte and reply.
		/// </summary>
		enum E_RecvState
		{
			WAIT_FOR_STX,
			READ_TILL_ETX,
			CHECK_LRC,
			EXIT
		}
		
        /// <summary>
        /// Control bytes 0x01-0x03 are sent as 0x01 followed by the byte OR 0x04, so 0x02 becomes
        /// 0x01 0x06. The receiver ANDs the second byte with RECV_MASK, and 0x06 &amp; 0x03 gives
        /// back 0x02.
        /// </summary>
        private const byte SEND_MASK = 0x04;
        private const byte RECV_MASK = 0x03;

        private string strCOM = null;
		private int    iBaud = 115200;
        private SerialPort RS232Port = null;
        /// <summary>
        /// Set only by vOnSendRecvTimerElapsed on a timer thread and cleared before each wait; the
        /// read loops poll it between 100 ms read timeouts.
        /// </summary>
        private bool blSendRecvTimedOut = false;

        /* Constructor */
		public CL_PPCommRS232 ( string strInCOM, int iInBaud, Enums.E_Encoding eEncoding) : base( eEncoding )
        {

			strCOM = strInCOM;
			iBaud = iInBaud;
		}

        /* Destructor */
		~CL_PPCommRS232()
        {
            // The finalizer closes the port if the owner never called vCloseConnection.
            vCloseConnection();
        }
		
		/* ************* Override methods *************/

		/* Get Communication Type */
		public override Enums.E_PPCommType eGetCommType()
        {
			return Enums.E_PPCommType.RS232;
		}

		/* Open Connection */
		public override bool blOpenConnection()
        {
            // Calling again while the port is open returns true without reopening it.
            if ((RS232Port != null) && RS232Port.IsOpen)
            {
                return true;
            }

            // Init Serial Port
            try
            {
                // Baud, 8, Even, 1
                this.RS232Port = new SerialPort(this.strCOM, iBaud, Parity.Even, 8, StopBits.One);
                // Short timeouts make each Read or Write give up after 100 ms, which is what lets
                // the packet loops check for abort and for their own timers.
                this.RS232Port.WriteTimeout = 100;
                this.RS232Port.ReadTimeout  = 100;
            }
            catch (Exception)
            {
                return false;
            }

			// Open Serial Port
            try
            {
                RS232Port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
		}

		/* Close Connection */
		public override void vCloseConnection()
        { 
            if (RS232Port != null)
            { 
                if (RS232Port.IsOpen)
                {
                    try
                    {
                        RS232Port.Close();
                    }
                    catch (Exception)
                    { 
                        /*ignore*/
                    }
                }
                else
                { 
                    /*allready closed, continue*/
                }
                
                // Dropping the reference means the next blOpenConnection builds a fresh
                // SerialPort.
                RS232Port = null;
            }
            else
            {
                /*allready closed, continue*/ 
            }
		}
	
		/* Send Message */
		public override bool blSendMessage ( ref string strInMsg )
        {

			byte[] bTmp = null;

            // check prerequisites: connected?
            if (RS232Port == null)
            {
                return false;
            }
            if (!RS232Port.IsOpen) 
            {
                return false;
            }

            // Length is checked in characters before encoding; empty strings and those over 255
            // characters are refused without touching the port.
            if (strInMsg.Length <= 0 || strInMsg.Length > 255)
            {
                return false;
            }

            bTmp = Utils.Str2Bytes(strInMsg, m_eEncoding);
            return this.blSendPacket(ref bTmp);
        }
	
		/* Receive Message */
		public override int iRecvMessage ( out string strOutMsg, int iTimeoutSec )
        {
			int iRetRecv=-1;
			byte[] bTmp = null;
            // check prerequisites: connected?
            if (RS232Port == null)
            {
                strOutMsg = "";
                return -1;
            }
            if (!RS232Port.IsOpen)
            {
                strOutMsg = "";
                return -1;
            }

			// Returns 0 with the decoded payload, -2 when no frame start arrived within
			// iTimeoutSec, or -1 for any other failure, in which case strOutMsg is empty.
			iRetRecv = this.iRecvPacket(out bTmp, iTimeoutSec);
			if(iRetRecv == 0)
            {
				strOutMsg = ZALVOTRA.Utils.Bytes2Str  ( bTmp, 0, bTmp.Length, m_eEncoding );
			}
            else
            {
				strOutMsg = "";
			}
			return iRetRecv;
		}
		
		/* ************* Private methods *************/
		
		/* Send ISO Packet */
		private bool blSendPacket ( ref byte[] bIntMsg )
        {

			int iCnt  = 0;

			byte[] bBuffer = null;
			
			byte btLRC = 0;

            // One 3 s timer covers the ACK wait of each attempt; AutoReset false makes it fire
            // once per Start.
            System.Timers.Timer TimerSendRecvTimeOut = new System.Timers.Timer(3000);
            TimerSendRecvTimeOut.Elapsed += new ElapsedEventHandler(this.vOnSendRecvTimerElapsed );
            TimerSendRecvTimeOut.AutoReset = false;

            // Up to three attempts: a NAK or 3 s of silence sends the whole frame again, an ACK
            // ends with true, and a write or read error ends with false at once.
            while ( !bAborting && ( iCnt < 3 ) )
            {
				iCnt++;


                // create message in buffer
				// - STX
				bBuffer = new byte[] { 2 };
		        
                try
                {
                    RS232Port.Write( bBuffer, 0, bBuffer.Length );
                }
                catch (Exception)
                {
					return false;
				}
		
				// - Data
				bBuffer = new byte[0];
				// Escapes in one pass, growing the buffer a byte or two at a time; a payload of
				// 0x41 0x02 goes out as 0x41 0x01 0x06.
				for ( int i = 0; i < bIntMsg.Length; i++ ) {
					if ( (bIntMsg[i] == 0x01) || (bIntMsg[i] == 0x02) || (bIntMsg[i] == 0x03) ) {
						Array.Resize( ref bBuffer, bBuffer.Length + 2 );
						bBuffer[bBuffer.Length - 2] = 0x01;
						bBuffer[bBuffer.Length - 1] = (byte)(bIntMsg[i] | SEND_MASK);
					}
					else {
						Array.Resize( ref bBuffer, bBuffer.Length + 1 );
						bBuffer[bBuffer.Length - 1] = bIntMsg[i];
					}
				}

                try
                {
                    RS232Port.Write( bBuffer, 0, bBuffer.Length );
                }
                catch (Exception)
                {
					return false;
				}
		
				// - LRC
				btLRC = btCalcLRC ( ref bIntMsg, bIntMsg.Length );

				if ( (btLRC == 0x01) || (btLRC == 0x02) || (btLRC == 0x03) ) {
					bBuffer = new byte[] { 0x01, btLRC };
					bBuffer[bBuffer.Length - 1] |= SEND_MASK;
				}
				else {
					bBuffer = new byte[] { btLRC };
				}


                try
                {
                    RS232Port.Write(bBuffer, 0, bBuffer.Length);
                }
                catch (Exception)
                {
                    return false;
                }

				// - ETX
				bBuffer = new byte[] {3};
                try
                {
                    RS232Port.Write(bBuffer, 0, bBuffer.Length);
                }
                catch (Exception)
                {
                    return false;
                }

                // Wait for ACK/NACK
                blSendRecvTimedOut = false;
                TimerSendRecvTimeOut.Start();
                while ( !bAborting )
                {

                    // bBuffer here is the one-byte ETX array, so each read takes a single byte;
                    // bytes other than ACK (0x06) and NAK (0x15) are ignored.
                    try
                    {
                        // Read times out periodically so the stop flag can be checked
                        RS232Port.Read( bBuffer, 0, bBuffer.Length );
                    }
                    catch (TimeoutException)
                    {
                        if (blSendRecvTimedOut)
                        {
                            TimerSendRecvTimeOut.Stop();
                            break;
                        }
                        continue;
                    }
                    catch (Exception)
                    {
                        TimerSendRecvTimeOut.Stop();
                        return false;
                    }

                    if (bBuffer[0] == 0x06)
                    {
                        TimerSendRecvTimeOut.Stop();
                        return true;
                    }
                    else if (bBuffer[0] == 0x15)
                    {
                        TimerSendRecvTimeOut.Stop();
                        break;
                    }
                }
            
            }
            TimerSendRecvTimeOut.Stop();

			return false;
		}
	
		/* Receive ISO Packet */
		private int iRecvPacket ( out byte[] btOutMsg, int iTimeoutSec )
        {
			E_RecvState eState = E_RecvState.WAIT_FOR_STX;

			// Counts frame attempts: the first two bad frames get a NAK and a fresh wait, and the
			// third ends the call with -1.
			int   iRetry   = 1;
			int   iRecvLen = 0;
			bool  blRecvPrevMSB = false;
			
			byte[] bBuffer = new byte[1];
 			// Holds the unescaped payload plus its check byte, 2049 bytes in all; a frame that
 			// would overflow it fails with -1.
 			byte[] bRecvBuf = new byte[2*1024 + 1];

            // Math.Max keeps the interval positive for a zero or negative timeout. In that case
            // the timer is never started, and the wait for STX lasts until abort.
            System.Timers.Timer TimerSendRecvTimeOut = new System.Timers.Timer( Math.Max(iTimeoutSec, 1) * 1000 );
            TimerSendRecvTimeOut.Elapsed += new ElapsedEventHandler(this.vOnSendRecvTimerElapsed);
            TimerSendRecvTimeOut.AutoReset = false;
            blSendRecvTimedOut = false;
            if (iTimeoutSec > 0)
            {
                TimerSendRecvTimeOut.Start();
            }

            while (eState != E_RecvState.EXIT)
            {
				switch ( eState ) {
					case E_RecvState.WAIT_FOR_STX:
						{
                            try
                            {
                                // Read times out periodically so the stop flag can be checked
                                RS232Port.Read( bBuffer, 0, bBuffer.Length );
                            }
                            catch (TimeoutException) //no data received check for outer timeout
                            {
                                if (blSendRecvTimedOut)
                                {
                                    TimerSendRecvTimeOut.Stop();
                                    btOutMsg = new byte[0];
                                    return -2;//comm timeout
                                }
                                break; 
                            }
                            catch (Exception)
                            {
                                TimerSendRecvTimeOut.Stop();
                                btOutMsg = new byte[0];
                                return -1;
                            }

							// Reaching STX stops the timer, so iTimeoutSec limits only the wait
							// for a frame to begin. After that each byte must arrive within the
							// port's 100 ms read timeout, or the call returns -1.
							if ( bBuffer[0] == 0x02 )
                            {
                                TimerSendRecvTimeOut.Stop();
                                blSendRecvTimedOut = false;
                                eState = E_RecvState.READ_TILL_ETX;
							}
                            else
                            {
							}
						}
						break;
					
					case E_RecvState.READ_TILL_ETX:
						{
                            try
                            {
                                RS232Port.Read( bBuffer, 0, bBuffer.Length );
							}
                            catch (TimeoutException)
                            {
								btOutMsg = new byte[0];
								return -1;
							}
                            catch (Exception)
                            {
								btOutMsg = new byte[0];
								return -1;
							}
							
							// A second STX inside a frame discards what was collected and starts
							// the payload again.
							if ( bBuffer[0] == 0x02 )
                            { // STX
								iRecvLen = 0;
							}
                            else if ( bBuffer[0] == 0x03 )
                            { // ETX
								eState = E_RecvState.CHECK_LRC;
							}
                            else if ( blRecvPrevMSB ) {
								if ( iRecvLen >= bRecvBuf.Length )
								{
									btOutMsg = new byte[0];
									return -1;
								}
								//mask out the 2 MSB
								bRecvBuf[iRecvLen] = (byte)(bBuffer[0] & RECV_MASK);
								iRecvLen++;
								blRecvPrevMSB = false;
							}
                            else if ( bBuffer[0] == 0x01 )
                            { // 2 Bit Mask
								blRecvPrevMSB = true;
							}
                            else
                            { // normal character
								if ( iRecvLen >= bRecvBuf.Length )
								{
									btOutMsg = new byte[0];
									return -1;
								}
								bRecvBuf[iRecvLen] = bBuffer[0];
								iRecvLen++;
							}
						}
						break;
					
					case E_RecvState.CHECK_LRC:
						{
							// The last collected byte is the sender's check byte; for payload 0x41
							// it must equal 0x02^0x41^0x03 = 0x40. An empty frame gets a NAK.
							if ( ( iRecvLen > 0 ) && ( btCalcLRC(ref bRecvBuf, iRecvLen - 1) == bRecvBuf[iRecvLen - 1] ) ) {
								bBuffer[0] = 0x06;
							}
							else {
								bBuffer[0] = 0x15;
							}
							
                            try
                            {
                                // Send ACK/NACK
                                RS232Port.Write ( bBuffer, 0, 1 );
                            }
                            catch (Exception)
                            {
                                btOutMsg = new byte[0];
								return -1;
							}
							
							if ( bBuffer[0] == 0x06 )
                            { // ACK
								eState = E_RecvState.EXIT;
							}
                            else if (iRetry < 3)
                            { // NACK and retry
								iRetry++;
								iRecvLen = 0;
                                blSendRecvTimedOut = false;
                                // A retry re-arms the caller's timeout for the next frame's STX.
                                if (iTimeoutSec > 0)
                                {
                                    TimerSendRecvTimeOut.Start();
                                }
								eState = E_RecvState.WAIT_FOR_STX;
							}
                            else
                            { // NACK and no more retries, return what we got
								eState = E_RecvState.EXIT;
							}
						}
						break;
					
					default:
                        eState = E_RecvState.EXIT;
						break;
				}

				// Checked after every state step, so an abort ends the loop within about one 100
				// ms read.
				if (bAborting)
                {
					TimerSendRecvTimeOut.Stop();
					btOutMsg = new byte[0];
					return -1;
				}
			}

			// bBuffer still holds the reply just sent. After an ACK, iRecvLen is at least 1, and
			// the trailing check byte is dropped from the output.
			if ( bBuffer[0] == 0x06 )
            { // Last ACK received?
				btOutMsg = new byte[iRecvLen-1];
				Array.Copy( bRecvBuf, btOutMsg, iRecvLen-1 );
				return 0;
			}
            else
            { // No
				btOutMsg = new byte[0];
				return -1;
			}
			
		}
		
		/* Calculate LRC */
		private byte btCalcLRC ( ref byte [] btBuff, int iLen ) {
			// XOR of STX, the first iLen bytes and ETX; the framing bytes are included even though
			// they are not stored in the buffers.
			byte btLRC = 0;
			int iCnt;
			btLRC ^= 0x02; // STX
			for ( iCnt = 0; iCnt < iLen; iCnt++ ) {
				btLRC ^= btBuff[iCnt];
			}
			btLRC ^= 0x03; // ETX
			return btLRC;
		}

        /// <summary>
        /// Runs on a thread-pool thread and only sets the flag that the read loops test.
        /// </summary>
        private void vOnSendRecvTimerElapsed(object Obj, ElapsedEventArgs Args)
        {
            blSendRecvTimedOut = true;
        }

	}
}
