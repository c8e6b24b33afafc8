using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.IO.Ports;

namespace SimpleSpinConnectServer
{
    class CommunicationsLink
    {
        private int IPport = 0;

        private TcpListener watch;
        private Thread listenwatcher;

        private string comPort = "";
        private int comBaud = 0;
        private SerialPort RS232;

        private SpinConnectMainF Main;
        private MessageProcessor Processor;

        public string conTyp = "";
        
        public CommunicationsLink(SpinConnectMainF MainT)
        {
            Main = MainT; 
            Processor = new MessageProcessor(Main, this);
        }

        /// <summary>
        /// Returnerer false, når serveren ikke kunne startes.
        /// </summary>
        public bool ServerStartStop(bool StartStop)
        {
            bool started = false;
            if (StartStop)
            {
                 
                if (conTyp == "Ethernet")
                {
                    try
                    {
                        IPport = Convert.ToInt32(Main.IpPort.Text);
                        started = IPServStarter();
                    }
                    catch
                    {
                        Main.ShowMessage("Porten skal være et tal");
                        Main.ActivaterMenuConnectionsParam();
                    }
                }
                else
                {
                    comPort = Main.ComPort.Text;
                    try
                    {
                        comBaud = Convert.ToInt32(Main.ComBaud.Text);
                        started = SerialServStart();
                    }
                    catch
                    {
                        Main.ShowMessage("Baud er ikke et tal");
                        Main.ActivaterMenuConnectionsParam();
                    }
                }
            }
            else
            {
                if (conTyp == "Ethernet") 
                {
                    IPServStop();
                }
                else
                {
                    SerialServStop();
                }
            }
            return started;
        }

        private void IPListen()
        {
            while (true) // holdes kørende i evigheder 
            {
                TcpClient TCPclient = watch.AcceptTcpClient();

                //en tråd for hver client
                Thread ClientThread = new Thread(HandleClientComm);
                ClientThread.Start(TCPclient);
            }
        }
        private bool IPServStarter()
        {
            try
            {
                IPAddress IP = IPAddress.Any;
                watch = new TcpListener(IP, IPport);

                // tildel den anden tråd til vente funktion
                listenwatcher = new Thread(IPListen);

                //start TCP oplystent
                watch.Start();

                //start den anden tråd
                listenwatcher.Start();
                return true;
            }
            catch (Exception ex)
            {
                Main.ShowMessage(ex.Message + "\n" + ex.Source.ToString());
                Main.ActivaterMenuConnectionsParam();
                return false;
            }
        }
        private void IPServStop()
        {
            try
            {
                listenwatcher.Abort();
                watch.Stop();
            }
            catch (Exception ex)
            {
                Main.ShowMessage(ex.Message + "\n" + ex.Source.ToString());
            }
        }
        private void HandleClientComm(object client)
        {
            TcpClient TCPclient = (TcpClient)client;    // caste klienten
            NetworkStream clientStream = TCPclient.GetStream(); // få stream fra TCP klienten

            byte[] message = new byte[4096];
            int bytesTotal = 0;

            while (true) // holdes kørende i evigheder 
            {
                int bytesRead = 0;

                //vi overvåger eventuelle fejl ved read funktionen
                try
                {
                    //blokere indtil der er indkommende data, der lægges efter det allerede læste
                    bytesRead = clientStream.Read(message, bytesTotal, 4096 - bytesTotal);
                    bytesTotal += bytesRead;
                }
                catch (Exception ex)
                {
                    Main.ShowMessage(ex.Message);
                    //en socket fejl forhindre os i at læse
                    break;
                }
                //hvis clienten afbryder, eller bufferen er fuld
                if (!clientStream.DataAvailable || bytesTotal == 4096)
                { break; }
            }
            clientStream.Flush();

            //omgøre den indkommende byte data til en stream. 
            // convert byte to string (stream)
            string ClientSTR = System.Text.Encoding.GetEncoding("ISO-8859-15").GetString(message, 0, bytesTotal);

            try
            {
                //vi sender den i add til Processing og får retuneret en svar streng
                string returnstr = Processor.Incomming(ClientSTR)+'\0';

                //svar streng sendes
                retunmessage(returnstr, clientStream);
            }
            catch (Exception)
            {
                //meddelelsen kunne ikke læses, der sendes intet svar
            }
            finally
            {
                //TCP socket forbindelsen lukkes
                TCPclient.Close();
            }
            
        }
        
        private void retunmessage(string message, NetworkStream clientStreamt)
        {
            //lave stream til bytes
            byte[] buffer = System.Text.Encoding.GetEncoding("ISO-8859-15").GetBytes(message);

            try
            {
                //skriv data til klienten
                clientStreamt.Write(buffer, 0, buffer.Length);


            }
            catch(Exception ex)
            {
                Main.ShowMessage(ex.Message);
            }
        }
      
        private bool SerialServStart()
        {
            try
            {
                //vi aktivere seriel porten 
                RS232 = new SerialPort(comPort, comBaud, Parity.None, 8, StopBits.One);
                RS232.Encoding = System.Text.Encoding.GetEncoding("ISO-8859-15");
                RS232.DataReceived += new SerialDataReceivedEventHandler (DataRecived);
                RS232.Open();
                return true;
            }
            catch (Exception ex)
            {
                Main.ShowMessage(ex.Message);
                Main.ActivaterMenuConnectionsParam();
                return false;
            }
        }
        private void SerialServStop()
        {
            RS232.Dispose();
            RS232.Close();
        }
        
        //vi læser data efter ; og afsener svar
        private void DataRecived(object sender, SerialDataReceivedEventArgs ed)
        {
            string serialIn = "";
            while (true)
            {
                if(serialIn.Contains("\0"))
                {
                    serialIn = serialIn.Replace("\0", "");
                    break;
                }
               serialIn = serialIn + RS232.ReadExisting();
            }

            if (serialIn.Contains("004"))
            {
                serialIn = serialIn.Substring(serialIn.IndexOf("004"));
            }
            if (serialIn.Contains(";"))
            {
                try
                {
                    serialIn = Processor.Incomming(serialIn);
                }
                catch (Exception)
                {
                    //meddelelsen kunne ikke læses, der sendes intet svar
                    return;
                }
                RS232.Write(serialIn + '\0');
            }
        }
        public void ResetCRC()
        {
            Processor.CRCtrue = true;
        }
  
    }
}
