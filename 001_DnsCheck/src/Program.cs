/*
 * Checks that a fixed set of host names resolve to expected IPv4 addresses and that services on
 * those hosts accept TCP connections, printing one coloured console line per check. Main first
 * runs CheckOneDNS for every host and stores each result (0 OK, 1 no DNS data, 2 wrong address) in
 * the shared DnsStatus list. The connection phase then reads that list and skips any host with a
 * nonzero status, so the DNS phase must run first. The connection checks come in three kinds: a
 * daytime read on port 13, request-reply exchanges whose replies are handed to TLVstuff, and plain
 * connects through testOpenOneDNS. Socket failures go through DisplayError, which looks the code
 * up in the ErrorText table and prints the long description only the first time that code occurs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;

namespace DnsCheck
{
    /// <summary>
    /// All state is static: the ErrorText table, whose UsedOnce flags change as errors are printed,
    /// and DnsStatus, which the DNS phase fills and the connection phase reads.
    /// </summary>
    class Program
    {
        /// <summary>
        /// One table row mapping a Winsock error number to its symbolic name and long description,
        /// plus a flag recording whether the long text has been printed. Because this is a struct,
        /// setUsedOnce only changes the table when it is called on the array element itself, as
        /// FindErrorText does through ErrorText[i]. Calling it on a copy, such as a foreach
        /// variable or a local assigned from the array, would leave the table unchanged.
        /// </summary>
        public struct WinSocketError2Text
        {
            int number;
            string ShortText;
            string LongText;
            bool UsedOnce; // this is set, when the message has been shown once, it is only shown once

            /// <summary>
            /// Every row starts as not yet shown. The shown code only ever calls setUsedOnce with
            /// true, so a long text is printed at most once per run.
            /// </summary>
            public WinSocketError2Text(int num, string ST, string LT)
            {
                number = num;
                ShortText = ST;
                LongText = LT;
                UsedOnce = false;
            }

            /// <summary>
            /// Copies all four fields out through ref parameters in one call. The caller's
            /// variables are overwritten on every call, so after a search loop they hold the values
            /// of the last row read.
            /// </summary>
            public void get(ref int num, ref string ST, ref string LT, ref bool UO)
            {
                num = number;
                ST = ShortText;
                LT = LongText;
                UO = UsedOnce;
            }

            public void setUsedOnce(bool state)
            {
                UsedOnce = state;
            }

        }

        // the contents of the array below has been taken from http://msdn.microsoft.com/en-us/library/windows/desktop/ms740668(v=vs.85).aspx
        // error "19 - Operation now in progress" seems not to be included in the system error codes.
        private static WinSocketError2Text[] ErrorText = new WinSocketError2Text[] {
            new WinSocketError2Text(10004,"WSAEINTR","Interrupted function call. This error is returned when a socket is closed or a process is terminated, on a pending Winsock operation for that socket."),
            new WinSocketError2Text(10013,"WSAEACCES","Permission denied. An attempt was made to access a socket in a way forbidden by its access permissions."),
            new WinSocketError2Text(10014,"WSAEFAULT","Bad address. The system detected an invalid pointer address in attempting to use a pointer argument of a call. This error occurs if an application passes an invalid pointer value, or if the length of the buffer is too small. For instance, if the length of an argument, which is a sockaddr structure, is smaller than the sizeof(SOCKADDR)."),
            new WinSocketError2Text(10022,"WSAEINVAL","Invalid argument. Some invalid argument was supplied (for example, specifying an invalid level to the setsockopt (Windows Sockets) function). In some instances, it also refers to the current state of the socket — for instance, calling accept (Windows Sockets) on a socket that is not listening."),
            new WinSocketError2Text(10024,"WSAEMFILE","Too many open files. Too many open sockets. Each implementation may have a maximum number of socket handles available, either globally, per process, or per thread."),
            new WinSocketError2Text(10035,"WSAEWOULDBLOCK","Resource temporarily unavailable. This error is returned from operations on nonblocking sockets that cannot be completed immediately, for example recv when no data is queued to be read from the socket. It is a nonfatal error, and the operation should be retried later. It is normal for WSAEWOULDBLOCK to be reported as the result from calling connect (Windows Sockets) on a nonblocking SOCK_STREAM socket, since some time must elapse for the connection to be established."),
            new WinSocketError2Text(10036,"WSAEINPROGRESS","Operation now in progress. A blocking operation is currently executing. Windows Sockets only allows a single blocking operation — per task or thread — to be outstanding, and if any other function call is made (whether or not it references that or any other socket) the function fails with the WSAEINPROGRESS error."),
            new WinSocketError2Text(10037,"WSAEALREADY","Operation already in progress. An operation was attempted on a nonblocking socket with an operation already in progress — that is, calling connect a second time on a nonblocking socket that is already connecting, or canceling an asynchronous request (WSAAsyncGetXbyY) that has already been canceled or completed."),
            new WinSocketError2Text(10038,"WSAENOTSOCK","Socket operation on nonsocket. An operation was attempted on something that is not a socket. Either the socket handle parameter did not reference a valid socket, or for the select function, a member of an fd_set structure was not valid."),
            new WinSocketError2Text(10039,"WSAEDESTADDRREQ","Destination address required. A required address was omitted from an operation on a socket. For example, this error is returned if sendto is called with the remote address of ADDR_ANY."),
            new WinSocketError2Text(10040,"WSAEMSGSIZE","Message too long. A message sent on a datagram socket was larger than the internal message buffer or some other network limit, or the buffer used to receive a datagram was smaller than the datagram itself."),
            new WinSocketError2Text(10041,"WSAEPROTOTYPE","Protocol wrong type for socket. A protocol was specified in the socket function call that does not support the semantics of the socket type requested. For example, the ARPA Internet UDP protocol cannot be specified with a socket type of SOCK_STREAM."),
            new WinSocketError2Text(10042,"WSAENOPROTOOPT","Bad protocol option. An unknown, invalid or unsupported option or level was specified in a getsockopt (Windows Sockets) or setsockopt (Windows Sockets) call."),
            new WinSocketError2Text(10043,"WSAEPROTONOSUPPORT","Protocol not supported. The requested protocol has not been configured into the system, or no implementation for it exists. For example, a socket call requests a SOCK_DGRAM socket, but specifies a stream protocol."),
            new WinSocketError2Text(10044,"WSAESOCKTNOSUPPORT","Socket type not supported. The support for the specified socket type does not exist in this address family. For example, the optional type SOCK_RAW might be selected in a socket call, and the implementation does not support SOCK_RAW sockets at all. Also, this error code maybe returned for SOCK_RAW if the caller application is not privileged."),
            new WinSocketError2Text(10045,"WSAEOPNOTSUPP","Operation not supported. The attempted operation is not supported for the type of object referenced. Usually this occurs when a socket descriptor to a socket that cannot support this operation is trying to accept a connection on a datagram socket."),
            new WinSocketError2Text(10046,"WSAEPFNOSUPPORT","Protocol family not supported. The protocol family has not been configured into the system or no implementation for it exists. This message has a slightly different meaning from WSAEAFNOSUPPORT. However, it is interchangeable in most cases, and all Windows Sockets functions that return one of these messages also specify WSAEAFNOSUPPORT."),
            new WinSocketError2Text(10047,"WSAEAFNOSUPPORT","Address family not supported by protocol family. An address incompatible with the requested protocol was used. All sockets are created with an associated address family (that is, AF_INET for Internet protocols) and a generic protocol type (that is, SOCK_STREAM). This error is returned if an incorrect protocol is explicitly requested in the socket call, or if an address of the wrong family is used for a socket, for example, in sendto."),
            new WinSocketError2Text(10048,"WSAEADDRINUSE","Address already in use. Typically, only one usage of each socket address (protocol/IP address/port) is permitted. This error occurs if an application attempts to bind a socket to an IP address/port that has already been used for an existing socket, or a socket that was not closed properly, or one that is still in the process of closing. For server applications that need to bind multiple sockets to the same port number, consider using setsockopt (Windows Sockets)(SO_REUSEADDR). Client applications usually need not call bind at all — connect chooses an unused port automatically. When bind is called with a wildcard address (involving ADDR_ANY), a WSAEADDRINUSE error could be delayed until the specific address is committed. This could happen with a call to another function later, including connect, listen, WSAConnect, or WSAJoinLeaf."),
            new WinSocketError2Text(10049,"WSAEADDRNOTAVAIL","Cannot assign requested address. The requested address is not valid in its context. This normally results from an attempt to bind to an address that is not valid for the local machine. This can also result from connect (Windows Sockets), sendto, WSAConnect, WSAJoinLeaf, or WSASendTo when the remote address or port is not valid for a remote machine (for example, address or port 0)."),
            new WinSocketError2Text(10050,"WSAENETDOWN","Network is down. A socket operation encountered a dead network. This could indicate a serious failure of the network system (that is, the protocol stack that the Windows Sockets DLL runs over), the network interface, or the local network itself."),
            new WinSocketError2Text(10051,"WSAENETUNREACH","Network is unreachable. A socket operation was attempted to an unreachable network. This usually means the local software knows no route to reach the remote host."),
            new WinSocketError2Text(10052,"WSAENETRESET","Network dropped connection on reset. The connection has been broken due to keep-alive activity detecting a failure while the operation was in progress. It can also be returned by setsockopt (Windows Sockets) if an attempt is made to set SO_KEEPALIVE on a connection that has already failed."),
            new WinSocketError2Text(10053,"WSAECONNABORTED","Software caused connection abort. An established connection was aborted by the software in your host machine, possibly due to a data transmission time-out or protocol error."),
            new WinSocketError2Text(10054,"WSAECONNRESET","Connection reset by peer. An existing connection was forcibly closed by the remote host. This normally results if the peer application on the remote host is suddenly stopped, the host is rebooted, or the remote host uses a hard close (see setsockopt (Windows Sockets) for more information on the SO_LINGER option on the remote socket.) This error may also result if a connection was broken due to keep-alive activity detecting a failure while one or more operations are in progress. Operations that were in progress fail with WSAENETRESET. Subsequent operations fail with WSAECONNRESET."),
            new WinSocketError2Text(10055,"WSAENOBUFS","No buffer space available. An operation on a socket could not be performed because the system lacked sufficient buffer space or because a queue was full."),
            new WinSocketError2Text(10056,"WSAEISCONN","Socket is already connected. A connect request was made on an already-connected socket. Some implementations also return this error if sendto is called on a connected SOCK_DGRAM socket (for SOCK_STREAM sockets, the to parameter in sendto is ignored) although other implementations treat this as a legal occurrence."),
            new WinSocketError2Text(10056,"WSAEISCONN","Socket is already connected. A connect request was made on an already-connected socket. Some implementations also return this error if sendto is called on a connected SOCK_DGRAM socket (for SOCK_STREAM sockets, the to parameter in sendto is ignored) although other implementations treat this as a legal occurrence."),
            new WinSocketError2Text(10057,"WSAENOTCONN","Socket is not connected. A request to send or receive data was disallowed because the socket is not connected and (when sending on a datagram socket using sendto) no address was supplied. Any other type of operation might also return this error — for example, setsockopt (Windows Sockets) setting SO_KEEPALIVE if the connection has been reset."),
            new WinSocketError2Text(10058,"WSAESHUTDOWN","Cannot send after socket shutdown. A request to send or receive data was disallowed because the socket had already been shut down in that direction with a previous shutdown call. By calling shutdown a partial close of a socket is requested, which is a signal that sending or receiving, or both have been discontinued."),
            new WinSocketError2Text(10060,"WSAETIMEDOUT","Connection timed out. A connection attempt failed because the connected party did not properly respond after a period of time, or the established connection failed because the connected host has failed to respond."),
            new WinSocketError2Text(10060,"WSAETIMEDOUT","Connection timed out. A connection attempt failed because the connected party did not properly respond after a period of time, or the established connection failed because the connected host has failed to respond."),
            new WinSocketError2Text(10061,"WSAECONNREFUSED","Connection refused. No connection could be made because the target machine actively refused it. This usually results from trying to connect to a service that is inactive on the foreign host — that is, one with no server application running."),
            new WinSocketError2Text(10064,"WSAEHOSTDOWN","Host is down. A socket operation failed because the destination host is down. A socket operation encountered a dead host. Networking activity on the local host has not been initiated. These conditions are more likely to be indicated by the error WSAETIMEDOUT."),
            new WinSocketError2Text(10065,"WSAEHOSTUNREACH","No route to host. A socket operation was attempted to an unreachable host. See WSAENETUNREACH."),
            new WinSocketError2Text(10067,"WSAEPROCLIM","Too many processes. A Windows Sockets implementation may have a limit on the number of applications that can use it simultaneously. WSAStartup may fail with this error if the limit has been reached."),
            new WinSocketError2Text(10091,"WSASYSNOTREADY","Network subsystem is unavailable. This error is returned by WSAStartup if the Windows Sockets implementation cannot function at because the underlying system it uses to provide network services is currently unavailable. Users should check: That the appropriate Windows Sockets DLL file is in the current path. That they are not trying to use more than one Windows Sockets implementation simultaneously. If there is more than one Winsock DLL on your system, be sure the first one in the path is appropriate for the network subsystem currently loaded. The Windows Sockets implementation documentation to be sure all necessary components are currently installed and configured correctly."),
            new WinSocketError2Text(10092,"WSAVERNOTSUPPORTED","Winsock.dll version out of range. The current Windows Sockets implementation does not support the Windows Sockets specification version requested by the application. Check that no old Windows Sockets DLL files are being accessed."),
            new WinSocketError2Text(10093,"WSANOTINITIALISED","Successful WSAStartup not yet performed. Either the application has not called WSAStartup or WSAStartup failed. The application may be accessing a socket that the current active task does not own (that is, trying to share a socket between tasks), or WSACleanup has been called too many times."),
            new WinSocketError2Text(10101,"WSAEDISCON","Graceful shutdown in progress. Returned by WSARecv and WSARecvFrom to indicate that the remote party has initiated a graceful shutdown sequence."),
            new WinSocketError2Text(10109,"WSATYPE_NOT_FOUND","Class type not found. The specified class was not found."),
            new WinSocketError2Text(11001,"WSAHOST_NOT_FOUND","Host not found. No such host is known. The name is not an official host name or alias, or it cannot be found in the database(s) being queried. This error may also be returned for protocol and service queries, and means that the specified name could not be found in the relevant database."),
            new WinSocketError2Text(11002,"WSATRY_AGAIN","Nonauthoritative host not found. This is usually a temporary error during host name resolution and means that the local server did not receive a response from an authoritative server. A retry at some time later may be successful."),
            new WinSocketError2Text(11003,"WSANO_RECOVERY","This is a nonrecoverable error. This indicates some sort of nonrecoverable error occurred during a database lookup. This may be because the database files (for example, BSD-compatible HOSTS, SERVICES, or PROTOCOLS files) could not be found, or a DNS request was returned by the server with a severe error."),
            new WinSocketError2Text(11004,"WSANO_DATA","Valid name, no data record of requested type. The requested name is valid and was found in the database, but it does not have the correct associated data being resolved for.")
            };

        /// <summary>
        /// Searches ErrorText linearly for errcode, and the first matching row wins. There are
        /// three results: no match gives "Unknown socket error"; the first hit for a code gives
        /// "SHORT - long text" and marks the row as shown; later hits give "SHORT - see above". For
        /// example, 11001 yields "WSAHOST_NOT_FOUND - Host not found. ..." the first time and
        /// "WSAHOST_NOT_FOUND - see above" after that. DisplayError picks its layout from the
        /// "above" suffix, so the repeat wording must keep ending in "above".
        /// </summary>
        static private string FindErrorText(int errcode)
        {
            string txt = "";
            int num = 0;
            string ST = "";
            string LT = "";
            bool UO = false;
            int i;

            // The loop breaks right after reading the matching row. It therefore leaves i at the
            // match, or at ErrorText.Length when nothing matched, and the next test uses that
            // value as the not-found marker.
            for (i = 0; i < ErrorText.Length; i++)
            {
                ErrorText[i].get(ref num, ref ST, ref LT, ref UO);
                if (errcode == num)
                {
                    break;
                }
            }
            // An unknown code sets no flag, so it is reported with the same text every time it
            // occurs.
            if (i == ErrorText.Length)
            {
                txt = "Unknown socket error";
            }
            else
            {
                // UO still holds the flag of the matched row, because get was last called on that
                // row just before the break.
                if (!UO)
                {
                    // The error text has not been shown before, we can write the error
                    // message. We will also flag that it has been shown
                    ErrorText[i].setUsedOnce(true);
                    // The long text is joined to the short name with " - ", and DisplayError
                    // prints it on its own line beneath the red error line.
                    txt = ST + " - " + LT;
                }
                else
                {
                    // We have shown the error text once, no reason to do it again. Just
                    // state that the text was shown above.
                    txt = ST + " - see above";
                }
            }
            return txt;
        }


        /// <summary>
        /// Prints a socket failure in red together with its numeric code. A repeated code gives one
        /// red line, for example "host: desc ERROR  - 10061 - WSAECONNREFUSED - see above". A first
        /// or unknown code gives a red "ErrTxt - code" line followed by the description in the
        /// default colour. FindErrorText is called exactly once per error, because that call both
        /// builds the text and marks the row as shown.
        /// </summary>
        static private void DisplayError(string ErrTxt, int ErrCode)
        {
            string errT = "";

            errT = FindErrorText(ErrCode);
            // "Unknown socket error" does not end in "above", so unknown codes always take the
            // two-line branch below.
            if (errT.EndsWith("above"))
            {
                // This was a long error text, that has been shown before.
                // the full line has been in red, we will also write this one in red
                string resString = string.Format("{0} - {1} - {2}", ErrTxt, ErrCode, errT);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(resString);
                // The colour is reset after every red write so that the next output line starts in
                // the console's default colour.
                Console.ResetColor();
            }
            else
            {
                string resString = string.Format("{0} - {1}", ErrTxt, ErrCode);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(resString);
                Console.ResetColor();
                // This line is written after ResetColor, so the long description appears in the
                // default colour under the red header.
                Console.WriteLine(errT);
            }
        }

        /// <summary>
        /// Keyed by host name; each value is the boxed int from CheckOneDNS (0 OK, 1 no DNS data, 2
        /// wrong or no IPv4 address). Main fills it once during the DNS phase, and the connection
        /// checks read it back with an (int) unboxing cast. SortedList.Add throws if the key is
        /// already present, so each host can be added only once.
        /// </summary>
        static public SortedList DnsStatus = new SortedList();

        static private string GetIPofHost(string HostName)
        {
            string resString = "Empty";
            System.Net.IPAddress[] matchAddr;
            string allIPs;

            try
            {
                // Host lookup
                matchAddr = System.Net.Dns.GetHostEntry(HostName).AddressList;
                // allIPs starts empty so that the first address added gets no leading separator.
                allIPs = "";
                // Only IPv4 addresses are listed, separated by ", ": the sockets below are IPv4.
                for (int j = 0; j < matchAddr.Length; j++)
                {
                    // IPv6 entries are skipped, so a host with both address families reports only
                    // its IPv4 part.
                    if (matchAddr[j].AddressFamily == AddressFamily.InterNetwork)
                        allIPs += (allIPs.Length > 0 ? ", " : "") + matchAddr[j];
                }
                // resString is only replaced after the whole list has been built, so a throw
                // anywhere in the try block leaves "Empty".
                resString = allIPs;
            }
            catch (System.Net.Sockets.SocketException)
            {
                // The host cannot be found, don't return anything.
                // this is caught elsewhere.
            }
            // An AddressList without an IPv4 address returns "", not "Empty", so callers see it as
            // a wrong address rather than missing data.
            return resString;
        }

        /// <summary>
        /// Reverse lookup: parses IP, asks DNS for the matching entry and returns "IP hostname". On
        /// a SocketException it prints the error through DisplayError, labelled with "Unknown", and
        /// returns "IP Unknown". IPAddress.Parse throws a FormatException for text that is not an
        /// address, and this method does not catch that.
        /// </summary>
        static private string GetHost_withIP(string IP)
        {
            string resString = "Unknown";
            System.Net.IPHostEntry ip;


            try
            {
                ip = System.Net.Dns.GetHostEntry(System.Net.IPAddress.Parse(IP));
                resString = ip.HostName;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // resString still holds "Unknown" at this point, so that word is both the label of
                // the printed error and the host part of the returned string.
                DisplayError(resString, e.ErrorCode);
            }
            return IP + " " + resString;
        }

        /// <summary>
        /// Resolves HostName, compares the result with the expected address string, prints one
        /// coloured line and returns 0, 1 or 2 for DnsStatus. The host is correct when one of its
        /// addresses equals the expected address.
        /// </summary>
        static private int CheckOneDNS(string HostName, string IPname)
        {
            // Pads the host name to 20 columns so that the result columns line up. Longer names
            // are not shortened; they push the rest of the line to the right.
            string resString = string.Format("{0} DNS lookup ", HostName.PadRight(20));
            // res is overwritten in every branch below, so its starting value is never returned.
            int res = 0;
            // The expected address is the appSettings entry keyed by the host name, else IPname.
            IPname = System.Configuration.ConfigurationManager.AppSettings[HostName] ?? IPname;

            string hostIP = GetIPofHost(HostName);
            // Only the exact sentinel counts as "no data". A host that resolves but has no IPv4
            // address gives "", which goes on to the comparison below and normally ends as status
            // 2.
            if (hostIP.CompareTo("Empty") == 0)
            {
                // There is no data for this host
                res = 1;
                resString += "ERROR - No DNS data for this host";
                Console.ForegroundColor = ConsoleColor.Red;
            }
            else
            {
                if (Array.IndexOf(hostIP.Split(new string[] { ", " }, StringSplitOptions.None), IPname) >= 0)
                {
                    // This DNS is correct
                    res = 0;
                    resString += "OK";
                    Console.ForegroundColor = ConsoleColor.Green;
                }
                else
                {
                    // It resolved to the wrong IP address
                    res = 2;
                    // The wrong-address line shows the expected address first, then the full list
                    // that DNS actually returned.
                    resString += string.Format("ERROR - lookup DNS IP:{0}, received Host DNS IP:{1}", IPname, hostIP);
                    Console.ForegroundColor = ConsoleColor.Red;
                }
            }
            // Each branch has already set the colour, so the result is written once and the colour
            // is then reset.
            Console.WriteLine(resString);
            Console.ResetColor();
            return res;
        }

        /// <summary>
        /// Builds "host padded to 20: result " with a trailing space. Every connection-check line
        /// goes through this method, so host names line up in one column.
        /// </summary>
        static private string FormatResult(string HostName, string Result)
        {
            return string.Format("{0}: {1} ", HostName.PadRight(20), Result);
        }

        /// <summary>
        /// Opens a TCP connection to URL on testPortNo and reports OK or the socket error. No data
        /// is sent. Hosts whose DnsStatus is nonzero are not contacted; the others are connected
        /// on their first IPv4 address.
        /// </summary>
        static private void testOpenOneDNS(string URL, string description, int testPortNo)
        {
            // The unboxing cast needs URL to have been added to DnsStatus during Main's DNS phase.
            // Status 1 and status 2 select the two reasons, and "\n    - " puts the reason on an
            // indented second line.
            if ((int)DnsStatus[URL] > 0)
            {
                // there is a problem, we don't test anything
                string resString = FormatResult(URL, description + " ERROR\n    - ") +
                    ((int)DnsStatus[URL] == 1 ? "No DNS data for this host" : "Wrong DNS data for this host");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(resString);
                Console.ResetColor();
            }
            else
            {
                try
                {
                    // We start with real time check
                    // ------------------------------------------
                    TcpClient client = new TcpClient();
                    // This we use Linger to avoid the TIMEWAIT at closing
                    client.Client.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.DontLinger, 0);
                    // GetIPofHost runs a second lookup here, and Split(',')[0] takes the first
                    // IPv4 address from it. If this lookup now fails, the text "Empty" reaches
                    // IPAddress.Parse, which throws a FormatException; the general catch below
                    // handles it with a plain ERROR line.
                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse(GetIPofHost(URL).Split(',')[0]), testPortNo);
                    // Connect blocks until the connection is made or fails. A refusal or a timeout
                    // arrives as a SocketException carrying the Winsock code.
                    client.Connect(ep);
                    // OK is printed as soon as the connection opens; no data is sent or read on
                    // it.
                    string resString = FormatResult(URL, description + " OK");
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine(resString);
                    Console.ResetColor();
                    // Disconnect(false) ends the connection without keeping the socket for reuse,
                    // and Close then releases it.
                    client.Client.Disconnect(false);
                    client.Client.Close();
                }
                catch (SocketException e)
                {
                    // The Winsock code goes to DisplayError, so the long description appears the
                    // first time that code is seen in the run.
                    DisplayError(FormatResult(URL, description + " ERROR"), e.ErrorCode);
                }
                catch (System.Exception)
                {
                    // this is an unknown error, write that down
                    Console.ForegroundColor = ConsoleColor.Red;
                    // Exceptions other than SocketException get only a red ERROR line, with no
                    // code and no message.
                    Console.WriteLine(FormatResult(URL, description + " ERROR"));
                    Console.ResetColor();
                }
            }

        }



        /// <summary>
        /// Runs the DNS phase, prints the DNS error count when it is nonzero, then runs the
        /// connection phase in a fixed order: the daytime check, four request-reply checks, and the
        /// plain connects through testOpenOneDNS. The DNS phase must finish first, because every
        /// connection check unboxes its host's DnsStatus entry.
        /// </summary>
        static void Main(string[] args)
        {
            // One 2048-byte receive buffer is shared by every check in Main. Each APACS check
            // clears it before receiving, so no reply is parsed with an earlier reply's bytes.
            byte[] Buf = new byte[2048];
            string outs;
            int errorCount;
            // ep is reused by each of the inline checks below, and every check assigns it before
            // connecting.
            IPEndPoint ep;

            // Counts the hosts whose DNS check returned nonzero, plus one if the DNS block throws.
            errorCount = 0;

            // This is the packet string that is sent to the Nets servers to check if the connection works
            byte[] clockRequest = {0x41, 0x36, 0x30, 0x31, 0xE0, 0x1B, 0xC0, 0x02, 0x00, 0x21
			,0xC1, 0x04, 0x30, 0x38, 0x30, 0x34, 0xC2, 0x02, 0x08, 0x52
			,0xCB, 0x01, 0x00, 0xCC, 0x08, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30
			,0x30, 0x30, 0x38, 0x30, 0x34, 0x00, 0x00, 0x01, 0x00, 0x00, 0x04
			,0x00, 0x00, 0x08, 0x52, 0x12, 0x54, 0x33, 0x00, 0x08, 0x30
			,0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x54, 0x39, 0x00
			,0x02, 0x01, 0x10};

            // retVal carries one host's status from CheckOneDNS into DnsStatus and into the count.
            int retVal = 0;

            Console.WriteLine("DnsCheck 2018-07-13");
            Console.WriteLine("Check DNS ------------------------------------------------------->");
            try
            {
                // Every host is checked, stored and counted in the same three steps, and this
                // order sets the order of the output lines. The second argument is the expected
                // address used when appSettings has no entry for that host.
                retVal = CheckOneDNS("pbs1.payhost.example", "203.0.113.10");
                DnsStatus.Add("pbs1.payhost.example", retVal);
                // Status 1 and status 2 each add one, so errorCount is the number of failing
                // hosts, not the sum of their codes.
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("pbs2.payhost.example", "203.0.113.20");
                DnsStatus.Add("pbs2.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("test.payhost.example", "203.0.113.10");
                DnsStatus.Add("test.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("test2.payhost.example", "203.0.113.20");
                DnsStatus.Add("test2.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("time.payhost.example", "203.0.113.30");
                DnsStatus.Add("time.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("param.payhost.example", "203.0.113.30");
                DnsStatus.Add("param.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("rtl.payhost.example", "203.0.113.30");
                DnsStatus.Add("rtl.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("dcc.payhost.example", "203.0.113.40");
                DnsStatus.Add("dcc.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("lp.payhost.example", "203.0.113.30");
                DnsStatus.Add("lp.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("pplp.payhost.example", "203.0.113.30");
                DnsStatus.Add("pplp.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                retVal = CheckOneDNS("tnss.payhost.example", "203.0.113.50");
                DnsStatus.Add("tnss.payhost.example", retVal);
                errorCount += retVal > 0 ? 1 : 0;

                // Mobile pay
                retVal = CheckOneDNS("mobilepaypos2.danskebank.dk", "203.0.113.60");
                // This host takes its expected address from the same appSettings-or-default rule
                // as the others.
                DnsStatus.Add("mobilepaypos2.danskebank.dk", retVal);
                errorCount += retVal > 0 ? 1 : 0;
            }
            catch (Exception e)
            {
                // An exception that escapes CheckOneDNS ends the DNS phase at that host. It counts
                // as one error and only its message is printed. GetIPofHost catches
                // SocketException, so this path is for any other exception.
                errorCount += 1;
                outs = e.Message;
                Console.WriteLine(outs);
            }

            // The count line appears only when at least one error was counted; a clean run prints
            // nothing here.
            if (errorCount != 0)
            {
                outs = string.Format("DNS error count: {0}", errorCount);
                Console.WriteLine(outs);
            }


            Console.WriteLine();
            Console.WriteLine("Check connections ----------------------------------------------->");

            // All these connect telegrams a kind of real time checks that actually tries to open a connection on trhe specified port
            // If that port is unavailable, the telegram comes back with an error.
            // DNS checks are done elsewere, no need to check DNS here.
            if ((int)DnsStatus["time.payhost.example"] > 0)
            {
                // there is a problem, therefor we don't test anything
                outs = FormatResult("time.payhost.example", "Point clock sync  ERROR\n    - ");
                // Status 1 and status 2 choose the reason text, following the same pattern as
                // testOpenOneDNS.
                outs += (int)DnsStatus["time.payhost.example"] == 1 ? "No DNS data for this host" : "Wrong DNS data for this host";
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(outs);
                Console.ResetColor();
            }
            else
            {
                try
                {
                    // We start with real time check
                    // ------------------------------------------
                    TcpClient client = new TcpClient();
                    client.Client.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.DontLinger, 0);

                    // Port 13 is the standard daytime port. This check sends nothing; the server's
                    // greeting is the reply.
                    ep = new IPEndPoint(IPAddress.Parse(GetIPofHost("time.payhost.example").Split(',')[0]), 13);
                    client.Connect(ep);

                    // Receive returns the number of bytes received; 0 means the peer closed the
                    // connection without sending anything.
                    int received = client.Client.Receive(Buf);

                    // A nonzero count means some data arrived. Receive can return before the whole
                    // reply is in, so only this first chunk is decoded.
                    if (received != 0)
                    {
                        // The last two received bytes (the line end) are dropped; the string holds
                        // only the characters decoded.
                        char[] decChars = new char[received + 1];
                        Decoder theDecoder = Encoding.ASCII.GetDecoder();
                        // Math.Max keeps the count at zero or more. For example, 26 received bytes
                        // decode to 24 characters, while a 1-byte reply gives a count of 0 and an
                        // empty time text that is still reported as OK.
                        int decoded = theDecoder.GetChars(Buf, 0, Math.Max(received - 2, 0), decChars, 0);

                        // Only the decoded count is used, and the unused tail of decChars is
                        // ignored.
                        String theString = new String(decChars, 0, decoded);
                        outs = FormatResult("time.payhost.example", "Verifone clock sync  OK - " + theString);
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(outs);
                        Console.ResetColor();
                    }
                    else
                    {
                        // The read seems to be blokking. something is wrong
                        outs = FormatResult("time.payhost.example", "Verifone clock sync  ERROR");
                        // The failure line names no cause; it only shows that the read returned
                        // zero bytes.
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(outs);
                        Console.ResetColor();
                    }
                    // The connection is closed only after the result has been printed, whichever
                    // branch ran.
                    client.Client.Disconnect(false);
                    client.Client.Close();
                }
                catch (SocketException e)
                {
                    // Connection refusals and timeouts on port 13 end up here with their Winsock
                    // code.
                    DisplayError(FormatResult("time.payhost.example", "Verifone clock sync ERROR"), e.ErrorCode);
                }
                catch (System.Exception)
                {
                    // this is an unknown error, write that down
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(FormatResult("time.payhost.example", "Verifone clock sync ERROR"));
                    Console.ResetColor();
                }
            }

            // This block and the next three follow one pattern for different hosts and ports:
            // 19000 for the two pbs hosts and 22000 for the two test hosts. Each one sends
            // clockRequest, reads one reply into the shared buffer and passes it to TLVstuff.
            if ((int)DnsStatus["pbs1.payhost.example"] > 0)
            {
                // there is a problem, we don't test anything
                outs = FormatResult("pbs1.payhost.example", "Nets Sync ur ERROR\n    - ");
                outs += (int)DnsStatus["pbs1.payhost.example"] == 1 ? "No DNS data for this host" : "Wrong DNS data for this host";
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(outs);
                Console.ResetColor();
            }
            else
            {
                try
                {
                    // We start with real time check
                    // ------------------------------------------
                    TcpClient client = new TcpClient();
                    client.Client.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.DontLinger, 0);
                    // Port 19000 is used for the first pbs host; the connection goes to its first
                    // IPv4 address from a fresh lookup.
                    ep = new IPEndPoint(IPAddress.Parse(GetIPofHost("pbs1.payhost.example").Split(',')[0]), 19000);
                    client.Connect(ep);

                    // The whole fixed request is sent first, and the reply is read afterwards on
                    // the same connection.
                    client.Client.Send(clockRequest, SocketFlags.None);
                    // The byte count returned by Receive is ignored. Parsing runs over the whole
                    // buffer, cleared first, so a host that sends nothing gives APACS Error.
                    Array.Clear(Buf, 0, Buf.Length);
                    // This is a single Receive call, so a reply that arrives in several pieces or
                    // is longer than 2048 bytes is only partly in Buf when parsing starts.
                    client.Client.Receive(Buf);
                    string errorString = "";
                    // A new TLVstuff instance and a new root element are made for each check.
                    TLVstuff myTLV = new TLVstuff();

                    TLVstuff.TLV_element baseElement = new TLVstuff.TLV_element();
                    // BaseElem is assigned before TLV_parse_container is called with the same
                    // element by ref and a start offset of 4. APACS_parse then receives the whole
                    // buffer, and this order is kept in all four checks.
                    myTLV.BaseElem = baseElement;
                    myTLV.TLV_parse_container(Buf, 4, ref baseElement);
                    myTLV.APACS_parse(Buf);
                    outs = FormatResult("pbs1.payhost.example", "Nets Sync ur - ");
                    // Only a return of 1 counts as success. errorString is appended in both
                    // branches, so it carries the detail shown after "APACS OK" or "APACS Error".
                    if (myTLV.APACS_Time_Response_validate(ref errorString) == 1)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        outs += "APACS OK - " + errorString;
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        outs += "APACS Error - " + errorString;
                    }
                    Console.WriteLine(outs);
                    Console.ResetColor();

                    client.Client.Disconnect(false);
                    client.Client.Close();
                }
                catch (SocketException e)
                {
                    // Socket failures during connect, send or receive all land here; the line is
                    // labelled ERROR with the Winsock code.
                    DisplayError(FormatResult("pbs1.payhost.example", "Nets Sync ur ERROR"), e.ErrorCode);
                }
                catch (System.Exception)
                {
                    // this is an unknown error, write that down
                    Console.ForegroundColor = ConsoleColor.Red;
                    // Other exceptions, including a FormatException from parsing "Empty" as an
                    // address, print a red ERROR line with no detail.
                    Console.WriteLine(FormatResult("pbs1.payhost.example", "Nets Sync ur ERROR"));
                    Console.ResetColor();
                }
            }

            if ((int)DnsStatus["pbs2.payhost.example"] > 0)
            {
                // there is a problem, we don't test anything
                outs = FormatResult("pbs2.payhost.example", "nets Sync ur ERROR\n    - ");
                // Status 1 and status 2 choose the reason, as in the first pbs block.
                outs += (int)DnsStatus["pbs2.payhost.example"] == 1 ? "No DNS data for this host" : "Wrong DNS data for this host";
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(outs);
                Console.ResetColor();
            }
            else
            {
                try
                {
                    // We  now continue with PBS2 check
                    // ------------------------------------------
                    TcpClient client = new TcpClient();
                    client.Client.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.DontLinger, 0);
                    // This block uses the second pbs host on the same port 19000, with the same
                    // request.
                    ep = new IPEndPoint(IPAddress.Parse(GetIPofHost("pbs2.payhost.example").Split(',')[0]), 19000);
                    client.Connect(ep);

                    client.Client.Send(clockRequest, SocketFlags.None);
                    // Buf still holds the previous host's reply, so it must be cleared here or old
                    // bytes would be parsed as part of this reply.
                    Array.Clear(Buf, 0, Buf.Length);
                    client.Client.Receive(Buf);

                    string errorString = "";
                    TLVstuff myTLV = new TLVstuff();

                    TLVstuff.TLV_element baseElement = new TLVstuff.TLV_element();
                    myTLV.BaseElem = baseElement;
                    myTLV.TLV_parse_container(Buf, 4, ref baseElement);
                    myTLV.APACS_parse(Buf);
                    outs = FormatResult("pbs2.payhost.example", "Nets Sync ur - ");
                    // Success is judged by the same rule as the first pbs block: a return of
                    // exactly 1.
                    if (myTLV.APACS_Time_Response_validate(ref errorString) == 1)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        outs += "APACS OK - " + errorString;
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        outs += "APACS Error - " + errorString;
                    }
                    Console.WriteLine(outs);
                    Console.ResetColor();



                    client.Client.Disconnect(false);
                    client.Client.Close();
                }
                catch (SocketException e)
                {
                    // The Winsock description is printed in full only if no earlier check has
                    // already shown it.
                    DisplayError(FormatResult("pbs2.payhost.example", "Nets Sync ur ERROR"), e.ErrorCode);
                }
                catch (System.Exception)
                {
                    // this is an unknown error, write that down
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(FormatResult("pbs2.payhost.example", "Nets Sync ur ERROR"));
                    Console.ResetColor();
                }
            }

            if ((int)DnsStatus["test.payhost.example"] > 0)
            {
                // there is a problem, we don't test anything
                outs = FormatResult("test.payhost.example", "Nets Sync ur ERROR\n    - ");
                // Same reason selection as the other blocks, applied to the first test host.
                outs += (int)DnsStatus["test.payhost.example"] == 1 ? "No DNS data for this host" : "Wrong DNS data for this host";
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(outs);
                Console.ResetColor();
            }
            else
            {
                try
                {
                    // We now continue with TEST check
                    // ------------------------------------------
                    TcpClient client = new TcpClient();
                    client.Client.SetSocketOption(SocketOptionLevel.Socket,
                        SocketOptionName.DontLinger, 0);

                    // The test hosts use port 22000 but send the same request and use the same
                    // parsing as the pbs hosts.
                    ep = new IPEndPoint(IPAddress.Parse(GetIPofHost("test.payhost.example").Split(',')[0]), 22000);
                    client.Connect(ep);

                    client.Client.Send(clockRequest, SocketFlags.None);
                    // Clearing again here keeps the second pbs host's reply from leaking into this
                    // one.
                    Array.Clear(Buf, 0, Buf.Length);
                    client.Client.Receive(Buf);

                    string errorString = "";
                    TLVstuff myTLV = new TLVstuff();

                    TLVstuff.TLV_element baseElement = new TLVstuff.TLV_element();
                    myTLV.BaseElem = baseElement;
                    myTLV.TLV_parse_container(Buf, 4, ref baseElement);
                    myTLV.APACS_parse(Buf);
                    outs = FormatResult("test.payhost.example", "Nets Sync ur - ");
                    // The result text comes from the fresh TLVstuff instance made just above.
                    if (myTLV.APACS_Time_Response_validate(ref errorString) == 1)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        outs += "APACS OK - " + errorString;
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        outs += "APACS Error - " + errorString;
                    }
                    Console.WriteLine(outs);
                    Console.ResetColor();


                    client.Client.Disconnect(false);
                    client.Client.Close();
                }
                catch (SocketException e)
                {
                    DisplayError(FormatResult("test.payhost.example", "Nets Sync ur ERROR"), e.ErrorCode);
                }
                catch (System.Exception)
                {
                    // this is an unknown error, write that down
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(FormatResult("test.payhost.example", "Nets Sync ur ERROR"));
                    Console.ResetColor();
                }
            }

            if ((int)DnsStatus["test2.payhost.example"] > 0)
            {
                // there is a problem, we don't test anything
                outs = FormatResult("test2.payhost.example", "Nets Sync ur ERROR\n    - ");
                // Same reason selection as the other blocks, applied to the second test host.
                outs += (int)DnsStatus["test2.payhost.example"] == 1 ? "No DNS data for this host" : "Wrong DNS data for this host";
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(outs);
                Console.ResetColor();
            }
            else
            {
                try
                {
                    // We now continue with TEST2 check
                    // ------------------------------------------
                    TcpClient client = new TcpClient();
                    client.Client.SetSocketOption(SocketOptionLevel.Socket,
                        SocketOptionName.DontLinger, 0);

                    // Port 22000 is used for the second test host, with the first IPv4 address
                    // from a fresh lookup.
                    ep = new IPEndPoint(IPAddress.Parse(GetIPofHost("test2.payhost.example").Split(',')[0]), 22000);
                    client.Connect(ep);
                    client.Client.Send(clockRequest, SocketFlags.None);
                    // The buffer is cleared once more, so this parse sees only this host's bytes.
                    Array.Clear(Buf, 0, Buf.Length);
                    client.Client.Receive(Buf);

                    string errorString = "";
                    TLVstuff myTLV = new TLVstuff();

                    TLVstuff.TLV_element baseElement = new TLVstuff.TLV_element();
                    myTLV.BaseElem = baseElement;
                    myTLV.TLV_parse_container(Buf, 4, ref baseElement);
                    myTLV.APACS_parse(Buf);
                    outs = FormatResult("test2.payhost.example", "Nets Sync ur - ");
                    // A return of 1 gives the green OK line, and any other value gives the red
                    // error line.
                    if (myTLV.APACS_Time_Response_validate(ref errorString) == 1)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        outs += "APACS OK - " + errorString;
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        outs += "APACS Error - " + errorString;
                    }
                    Console.WriteLine(outs);
                    Console.ResetColor();


                    client.Client.Disconnect(false);
                    client.Client.Close();
                }
                catch (SocketException e)
                {
                    // This is the last request-reply check; after it only plain connects remain.
                    DisplayError(FormatResult("test2.payhost.example", "Nets Sync ur ERROR"), e.ErrorCode);
                }
                catch (System.Exception)
                {
                    // this is an unknown error, write that down
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(FormatResult("test2.payhost.example", "Nets Sync ur ERROR"));
                    Console.ResetColor();
                }
            }

            // Plain connect checks, one per host, each on its own port. Each prints OK or the
            // reason for failure, and none of them adds to errorCount.
            testOpenOneDNS("param.payhost.example", "Verifone Param Download", 24000);
            testOpenOneDNS("rtl.payhost.example", "Verifone Program Download System (Xenturion)", 5214);
            testOpenOneDNS("dcc.payhost.example", "DCC - Dynamic Currency Conversion", 1003);
            testOpenOneDNS("lp.payhost.example", "Verifone Program Download System (Loadpoint)", 10760);
            testOpenOneDNS("pplp.payhost.example", "Verifone Program Download System (Loadpoint)", 10960);

            // Port 443 is used here only for a TCP connect; no TLS handshake or request is sent.
            testOpenOneDNS("mobilepaypos2.danskebank.dk", "MobilePay", 443);

            // This host also uses port 443 and gets the same connect-only check.
            testOpenOneDNS("tnss.payhost.example", "Notification server", 443);

            Console.WriteLine();
            Console.WriteLine("Tryk på retur for at afslutte");
            // Console.Read blocks until input is available (with line-buffered input, until Enter
            // is pressed), so the results stay on screen until Main returns.
            Console.Read();
        }
    }
}
