/*
 * Plays the POS side of ZALVOTRA over loopback. StartService runs Program.Main once on a
 * background thread, and Init opens a fresh connection to the init port for each request. Start
 * takes the ports from the InitializeTerminal reply, listens on the device port and connects to
 * the request port. Outgoing XML is UTF-8 with a prolog and no length, while incoming replies are
 * read as a 4-digit length followed by ISO-8859-15 text. A background thread logs device requests
 * in DeviceRequests and answers them through Answer, which tests may swap at any time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Test helper: a POS on loopback. It initialises a terminal on ZALVOTRA's init port, sends
/// requests on the request port and answers the device requests ZALVOTRA sends to its device port.
/// </summary>
class Pos
{
    public const string Prolog = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
    public static int InitPort = 29500;
    static readonly Encoding Iso = Encoding.GetEncoding("ISO-8859-15");
    static bool started;

    public string PosID, InitResponse;
    public int RequestPort, DevicePort;
    public readonly List<string> DeviceRequests = new List<string>();
    public Func<string, string> Answer = request => "";
    NetworkStream requestStream;
    TcpListener device;

    /// <summary>Starts ZALVOTRA's Main once, with the test assembly's config, and waits until it set its root folder.</summary>
    public static void StartService()
    {
        // Locking on the shared static encoding makes concurrent test classes start Main only
        // once, and every caller waits for it.
        lock(Iso)
        {
            if(!started)
                new Thread(() => ZALVOTRA.Program.Main(new string[0])) { IsBackground = true }.Start();
            started = true;
            // StaticPath stops starting with C: once Main has set its root folder; until then
            // callers poll every 10 ms.
            while(ZALVOTRA.EnumeratedValues.StaticPath.StartsWith("C:"))
                Thread.Sleep(10);
        }
    }

    public static string Init(string body)
    {
        StartService();
        // Refused connections are retried up to 50 times, 100 ms apart, about 5 s while the
        // service starts; the 51st SocketException fails the filter and ends the test.
        for(int i = 0; ; i++)
        {
            try
            {
                using(TcpClient client = new TcpClient("127.0.0.1", InitPort))
                {
                    Write(client.GetStream(), body);
                    return Read(client.GetStream());
                }
            }
            catch(SocketException) when(i < 50)
            {
                Thread.Sleep(100);
            }
        }
    }

    public static Pos Start(string posID, string integration, string address, string port, bool networkTestOnly)
    {
        Pos pos = new Pos { PosID = posID };
        pos.InitResponse = Init("<InitTermRequest RequestType=\"InitializeTerminal\" PosID=\"" + posID + "\"><IntegrationType>" + integration +
            "</IntegrationType><ComType>IP</ComType><ComPortOrIPAddress>" + address + "</ComPortOrIPAddress><BAUDRATEorTCPIPPORT>" + port +
            "</BAUDRATEorTCPIPPORT><NetworkTestOnly>" + (networkTestOnly ? "Y" : "N") + "</NetworkTestOnly></InitTermRequest>");
        pos.RequestPort = int.Parse(Element("RequestPort", pos.InitResponse));
        pos.DevicePort = int.Parse(Element("DevicePort", pos.InitResponse));
        // The device listener is started before the request connection opens, so device requests
        // sent while serving the first request find it listening.
        pos.device = new TcpListener(IPAddress.Loopback, pos.DevicePort);
        pos.device.Start();
        new Thread(pos.ServeDevicePort) { IsBackground = true }.Start();
        for(int i = 0; pos.requestStream == null; i++)
        {
            try
            {
                pos.requestStream = new TcpClient("127.0.0.1", pos.RequestPort).GetStream();
                pos.requestStream.ReadTimeout = 60000; // a reply that never comes fails the test
            }
            catch(SocketException) when(i < 50)
            {
                Thread.Sleep(100);
            }
        }
        return pos;
    }

    /// <summary>Frees the ports for a later terminal.</summary>
    public void Close()
    {
        device.Stop();
        requestStream.Close();
    }

    void ServeDevicePort()
    {
        while(true)
        {
            using(TcpClient client = device.AcceptTcpClient())
            {
                string request;
                // Read returns null when ZALVOTRA closes the connection, and the loop goes back to
                // accept the next one.
                while((request = Read(client.GetStream())) != null)
                {
                    // Locked because tests read the list through Requests on their own thread.
                    lock(DeviceRequests)
                        DeviceRequests.Add(request);
                    string type = Attribute("RequestType", request);
                    // The reply repeats the request's RequestType and carries Answer's value,
                    // which is empty by default.
                    Write(client.GetStream(), "<DeviceResponse RequestType=\"" + type + "\"><Value>" + Answer(type) + "</Value></DeviceResponse>");
                }
            }
        }
    }

    public string Send(string request)
    {
        SendOnly(request);
        return Receive();
    }

    public void SendOnly(string request)
    {
        Write(requestStream, request);
    }

    public string Receive()
    {
        return Read(requestStream);
    }

    public List<string> Requests(string type)
    {
        lock(DeviceRequests)
            return DeviceRequests.FindAll(r => Attribute("RequestType", r) == type);
    }

    static void Write(Stream stream, string xml)
    {
        // No length prefix is written here; only what is read back carries one.
        byte[] data = Encoding.UTF8.GetBytes(Prolog + xml);
        stream.Write(data, 0, data.Length);
    }

    /// <summary>4 ASCII digits giving the whole length, then the XML; null when the other side closed.</summary>
    static string Read(Stream stream)
    {
        byte[] prefix = ReadBytes(stream, 4);
        // The length counts its own 4 digits, so a prefix of 0120 means 116 more bytes follow.
        return prefix == null ? null : Iso.GetString(ReadBytes(stream, int.Parse(Encoding.ASCII.GetString(prefix)) - 4));
    }

    static byte[] ReadBytes(Stream stream, int count)
    {
        byte[] data = new byte[count];
        // Stream.Read may return fewer bytes than asked, hence the loop; a 0 means the peer
        // closed, and the result is null.
        for(int read = 0, n; read < count; read += n)
            if((n = stream.Read(data, read, count - read)) == 0)
                return null;
        return data;
    }

    public static string Attribute(string name, string xml)
    {
        // The leading space keeps ID from matching inside PosID; adding 3 skips the space, the
        // equals sign and the opening quote, and the value runs to the next quote.
        int start = xml.IndexOf(" " + name + "=\"");
        return start < 0 ? null : xml.Substring(start + name.Length + 3, xml.IndexOf("\"", start + name.Length + 3) - start - name.Length - 3);
    }

    public static string Element(string name, string xml)
    {
        int start = xml.IndexOf("<" + name + ">");
        // Adding 2 skips the angle brackets; an element written with attributes is not found, and
        // only the first occurrence counts.
        return start < 0 ? null : xml.Substring(start + name.Length + 2, xml.IndexOf("</" + name + ">") - start - name.Length - 2);
    }
}
