// Stand-in for the payment hosts that DnsCheck (001_DnsCheck) checks: listens on the loopback
// addresses that the hosts file (first argument) gives the 12 names. Daytime on 13 sends the
// current time; the APACS clock service on 19000/22000 reads the clock request and answers a time
// response built from the current clock; the other ports accept and close.
// Further arguments name hosts whose listener is left out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PaymentHosts
{
    class Program
    {
        static readonly Dictionary<string, int> Ports = new Dictionary<string, int>
        {
            { "time.payhost.example", 13 },
            { "pbs1.payhost.example", 19000 }, { "pbs2.payhost.example", 19000 },
            { "test.payhost.example", 22000 }, { "test2.payhost.example", 22000 },
            { "param.payhost.example", 24000 }, { "rtl.payhost.example", 5214 },
            { "dcc.payhost.example", 1003 }, { "lp.payhost.example", 10760 },
            { "pplp.payhost.example", 10960 }, { "tnss.payhost.example", 443 },
            { "mobilepaypos2.danskebank.dk", 443 },
        };

        static void Main(string[] args)
        {
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 2 || f[0].StartsWith("#"))
                    continue;
                foreach (string name in f.Skip(1).Where(n => Ports.ContainsKey(n) && !args.Contains(n)))
                {
                    TcpListener l = new TcpListener(IPAddress.Parse(f[0]), Ports[name]);
                    l.Start();
                    Console.WriteLine("{0} listens on {1}:{2}", name, f[0], Ports[name]);
                    new Thread(() => Serve(l)) { IsBackground = true }.Start();
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        static void Serve(TcpListener l)
        {
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            while (true)
            {
                using (Socket s = l.AcceptSocket())
                {
                    try
                    {
                        if (port == 13)
                            s.Send(Encoding.ASCII.GetBytes(DateTime.Now.ToString("dddd, MMMM d, yyyy HH:mm:ss") + "\r\n"));
                        else if (port == 19000 || port == 22000)
                            AnswerClockRequest(s);
                        s.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException e)
                    {
                        Console.WriteLine("port {0}: {1}", port, e.Message);
                    }
                }
            }
        }

        // Request: "A601", E0 container (one-byte length) whose first item is C0 (2-byte length of
        // the APACS message that follows the container) and which holds C1 = message type "0804".
        static void AnswerClockRequest(Socket s)
        {
            byte[] req = ReadExactly(s, 6);
            if (req == null || Encoding.ASCII.GetString(req, 0, 4) != "A601" || req[4] != 0xE0)
                return;
            byte[] container = ReadExactly(s, req[5]);
            if (container == null || container[0] != 0xC0 || ReadExactly(s, (container[2] << 8) + container[3]) == null
                || !Encoding.ASCII.GetString(container).Contains("0804"))
                return;

            DateTime now = DateTime.Now;
            byte[] apacs = new byte[] { 0x30, 0x38, 0x31, 0x34,             // message type 0814
                0x00, 0x1A, 0x00, 0x00, 0x02, 0x00, 0x00, 0x00,               // bitmap: fields 12, 13, 15, 39
                Bcd(now.Hour), Bcd(now.Minute), Bcd(now.Second),             // 12 time hhmmss
                Bcd(now.Month), Bcd(now.Day),                                 // 13 date MMDD
                (byte)(now.IsDaylightSavingTime() ? 0x04 : 0x02), (byte)(now.IsDaylightSavingTime() ? 0x08 : 0x04), // 15 GMT offset
                0x80, 0x00 };                                                 // 39 action code: approved
            byte[] head = new byte[] { 0x41, 0x36, 0x30, 0x31, 0xE0, 0x0E,
                0xC0, 0x02, 0x00, (byte)apacs.Length, 0xC1, 0x04, 0x30, 0x38, 0x31, 0x34, 0xC2, 0x02, 0x08, 0x52 };
            s.Send(head.Concat(apacs).ToArray());
        }

        static byte Bcd(int v)
        {
            return (byte)((v / 10 << 4) | v % 10);
        }

        static byte[] ReadExactly(Socket s, int count)
        {
            byte[] b = new byte[count];
            for (int got = 0, n; got < count; got += n)
                if ((n = s.Receive(b, got, count - got, SocketFlags.None)) == 0)
                    return null;
            return b;
        }
    }
}
