// Stand-in for a FOS5 payment terminal on TCP, the device ZALVOTRA's FOS5 integration drives
// (005_ZALVOTRA/src/FOS5). Start: mono Fos5Terminal.exe <port>; it listens on 127.0.0.1:<port>.
// One command per connection. Each frame: 2-byte big-endian length (payload + 4), "ECR", payload, ";".
// A request is acknowledged with [00]; then display (A), print (B) and the closing D message
// follow, each sent after the ECR's [00] for the one before.
//   Q transaction (type 0 purchase, 1 refund, 3 purchase with cashback, 9 cash withdrawal):
//     approved unless the amount ends in 99 øre (declined: D!0). A refund asks the cashier
//     "Underskrift godkendt?" (A?3 yes/no) first, an amount ending in 98 øre asks for an
//     authorisation code (A?2 text); a "no" or a cancel (S..12) declines.
//   Q type 2 void: approved when its date/time (C2) and reference (C1) name an approved
//     transaction not voided before, else declined.
//   S admin: 10 reconciliation (totals since the last one), 16 X report (the same, kept),
//     83 program information, 80 copy of the last transaction receipt, 90 send logs, 91 software load,
//     12 interrupt: each prints a receipt and ends with D 0. Other codes get [03].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Fos5Terminal
{
    class Program
    {
        static readonly Encoding Enc = Encoding.GetEncoding("ISO-8859-15");
        static readonly CultureInfo Da = new CultureInfo("da-DK");

        class Trans { public string Type; public long Amount, Cashback, Net; public bool Voided; }

        // Approved transactions by date/time + reference, as the ECR names them in a void.
        static readonly Dictionary<string, Trans> Approved = new Dictionary<string, Trans>();
        static readonly List<Trans> SinceReconciliation = new List<Trans>();
        static List<string> LastReceipt = new List<string>();
        static int Stan = 0;

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("FOS5 terminal listens on 127.0.0.1:" + args[0]);
            while (true)
            {
                using (Socket s = listener.AcceptSocket())
                {
                    s.ReceiveTimeout = 60000;
                    try
                    {
                        string req = Read(s);
                        if (req != null)
                            Answer(s, req);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Fejl: " + e.Message);
                    }
                }
            }
        }

        static void Answer(Socket s, string req)
        {
            if (req.StartsWith("Q") && req.Length >= 74)
            {
                Send(s, "[00]");
                if (req[26] == '2')
                    Void(s, req.Substring(74));
                else
                    Transaction(s, req[26], req.Substring(27, 11), req.Substring(39, 11));
            }
            else if (req.StartsWith("S") && req.Length >= 27 && new[] { "10", "16", "83", "80", "90", "91", "12" }.Contains(req.Substring(25, 2)))
            {
                Send(s, "[00]");
                Admin(s, req.Substring(25, 2));
            }
            else
                Send(s, "[03]");
        }

        static void Transaction(Socket s, char type, string total, string sale)
        {
            long amount, saleAmount;
            string name = type == '0' ? "KØB" : type == '1' ? "REFUNDERING" : type == '3' ? "KØB MED KONTANT" : type == '9' ? "KONTANT UDBETALING" : null;
            if (name == null || !long.TryParse(total, out amount) || !long.TryParse(sale, out saleAmount))
            {
                Finish(s, null, "7", "Datafejl");
                return;
            }
            Trans t = new Trans { Type = name, Amount = amount, Cashback = amount - saleAmount, Net = type == '1' ? -amount : amount };
            if (!Message(s, "A000Indsæt kort") || !Message(s, "A000Indtast PIN") || !Message(s, "A000Vent venligst"))
                return;
            string refusal = amount % 100 == 99 ? "Kort afvist" : null;
            if (refusal == null && type == '1' && Ask(s, "A030Underskrift godkendt?") != "1")
                refusal = "Underskrift afvist";
            if (refusal == null && amount % 100 == 98 && (Ask(s, "A020Indtast autorisationskode") ?? "") == "")
                refusal = "Ingen autorisationskode";
            Finish(s, t, "0", refusal);
        }

        static void Void(Socket s, string records)
        {
            // Two records, each: 4 hex digits line length, tag, 2 hex digits size, data; C2 date/time
            // in hex, then C1 reference as text.
            string key = null;
            try
            {
                int size = Convert.ToInt32(records.Substring(6, 2), 16);
                byte[] dateTime = Enumerable.Range(0, size).Select(i => Convert.ToByte(records.Substring(8 + 2 * i, 2), 16)).ToArray();
                string rest = records.Substring(8 + 2 * size);
                if (records.Substring(4, 2) == "C2" && rest.Substring(4, 2) == "C1")
                    key = Enc.GetString(dateTime) + ";" + rest.Substring(8, Convert.ToInt32(rest.Substring(6, 2), 16));
            }
            catch (Exception)
            {
            }
            Trans t;
            if (key == null || !Approved.TryGetValue(key, out t) || t.Voided || t.Type == "ANNULLERING")
            {
                Finish(s, null, "7", "Ukendt transaktion");
                return;
            }
            if (!Message(s, "A000Annullerer"))
                return;
            Trans v = new Trans { Type = "ANNULLERING", Amount = t.Amount, Cashback = t.Cashback, Net = -t.Net };
            if (Finish(s, v, "0", null))
                t.Voided = true;
        }

        // Receipt, then D: approved "D  0;yyyyMMddHHmmss;amount;card;auth code (STAN + time)",
        // declined "D!0code;yyyyMMddHHmmss;text".
        static bool Finish(Socket s, Trans t, string code, string refusal)
        {
            DateTime now = DateTime.Now;
            string when = now.ToString("yyyyMMddHHmmss");
            List<string> receipt = new List<string>();
            if (t != null)
            {
                Stan++;
                receipt.Add(t.Type);
                receipt.Add("Dato: " + now.ToString("dd-MM-yyyy HH:mm"));
                receipt.Add("Kort: XXXX XXXX XXXX 0001");
                if (t.Cashback != 0)
                {
                    receipt.Add("Køb DKK: " + Kr(t.Amount - t.Cashback));
                    receipt.Add("Kontant DKK: " + Kr(t.Cashback));
                }
                receipt.Add("Beløb DKK: " + Kr(t.Amount));
                receipt.Add("Ref: " + Stan.ToString("000000"));
                receipt.Add(refusal == null ? "GODKENDT" : "AFVIST - " + refusal);
                LastReceipt = receipt;
                if (!Print(s, receipt))
                    return false;
            }
            string auth = Stan.ToString("000000") + now.ToString("HHmmss");
            bool ok = refusal == null && code == "0";
            if (!Message(s, ok ? "A000Godkendt" : "A000Afvist")
                || !Message(s, ok ? "D  0;" + when + ";" + t.Amount.ToString("00000000000") + ";XXXXXXXXXXXX0001;" + auth
                                  : "D!0" + code + ";" + when + ";" + (refusal ?? "Afvist")))
                return false;
            if (ok)
            {
                Approved[when + ";00" + auth.Substring(0, 6)] = t;
                SinceReconciliation.Add(t);
            }
            return true;
        }

        static void Admin(Socket s, string code)
        {
            List<string> receipt = new List<string>();
            if (code == "10" || code == "16")
            {
                receipt.Add(code == "10" ? "AFSTEMNING" : "X-RAPPORT");
                foreach (var g in SinceReconciliation.GroupBy(t => t.Type))
                    receipt.Add(string.Format("{0}: {1} stk. DKK {2}", g.Key, g.Count(), Kr(g.Sum(t => t.Net))));
                receipt.Add("Total DKK: " + Kr(SinceReconciliation.Sum(t => t.Net)));
            }
            else if (code == "83")
                receipt.AddRange(new[] { "PROGRAMINFORMATION", "FOS5 terminal (stand-in) 1.0", "Protokol: FOS5 over TCP" });
            else if (code == "80")
                receipt = new[] { "KOPI" }.Concat(LastReceipt.Count > 0 ? LastReceipt : new List<string> { "Ingen kvittering" }).ToList();
            else if (code == "90")
                receipt.AddRange(new[] { "SEND LOG", "Log sendt: " + Approved.Count + " transaktioner" });
            else if (code == "91")
                receipt.AddRange(new[] { "SOFTWARE", "Ingen ny software" });
            else
                receipt.AddRange(new[] { "AFBRYD", "Ingen transaktion i gang" });
            receipt.Insert(1, "Dato: " + DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
            if (!Message(s, "A000" + receipt[0]) || !Print(s, receipt) || !Message(s, "D 0"))
                return;
            if (code == "10")
                SinceReconciliation.Clear();
        }

        static bool Print(Socket s, List<string> receipt)
        {
            return receipt.All(line => Message(s, "B0A0" + line + "\n"));
        }

        static string Kr(long ore)
        {
            return (ore / 100m).ToString("N2", Da);
        }

        // A prompt: the ECR answers with I4<01|02>20000000<data>, or S...12 to cancel (null).
        static string Ask(Socket s, string prompt)
        {
            if (!Message(s, prompt))
                return null;
            string answer = Read(s);
            if (answer == null)
                return null;
            Send(s, "[00]");
            return answer.StartsWith("I4") && answer.Length >= 11 ? answer.Substring(11) : null;
        }

        // Sends one message and waits for the ECR's acknowledgement.
        static bool Message(Socket s, string msg)
        {
            Send(s, msg);
            string ack = Read(s);
            return ack != null && ack.StartsWith("[00]");
        }

        static void Send(Socket s, string payload)
        {
            Console.WriteLine("> " + payload.TrimEnd('\n'));
            byte[] p = Enc.GetBytes(payload);
            byte[] frame = new byte[p.Length + 6];
            frame[0] = (byte)((p.Length + 4) >> 8);
            frame[1] = (byte)(p.Length + 4);
            Encoding.ASCII.GetBytes("ECR").CopyTo(frame, 2);
            p.CopyTo(frame, 5);
            frame[frame.Length - 1] = (byte)';';
            s.Send(frame);
        }

        static string Read(Socket s)
        {
            byte[] len = ReadExactly(s, 2);
            byte[] body = len == null ? null : ReadExactly(s, (len[0] << 8) + len[1]);
            if (body == null || body.Length < 4 || Encoding.ASCII.GetString(body, 0, 3) != "ECR" || body[body.Length - 1] != ';')
                return null;
            string msg = Enc.GetString(body, 3, body.Length - 4);
            Console.WriteLine("< " + msg);
            return msg;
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
