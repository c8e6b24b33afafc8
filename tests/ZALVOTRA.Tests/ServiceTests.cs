/*
 * Drives ZALVOTRA over loopback as a POS does, mostly with terminals initialised with
 * NetworkTestOnly set and port 1. Each test uses its own PosID. It checks the replies, the device
 * requests Pos logged, the init port's terminal list, and open and close requests. The remaining
 * tests call ZALVOTRA types directly: an SNMP trap for a missing serial port, XML escaping in
 * replies and receipts, attribute and element lookup in ParseHelper, and cleanup of old log
 * folders.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

/// <summary>
/// ZALVOTRA's jobs as a POS on loopback sees them: Program.Main runs with this assembly's config
/// (init port 29500, ports from 29510).
/// </summary>
public class ServiceTests
{
    static string Payment(string posID, string transactionID, uint amount)
    {
        return "<CardRequest RequestType=\"Payment\" PosID=\"" + posID + "\" RequestID=\"1\" TransactionID=\"" + transactionID +
            "\"><TransactionAmount>" + amount + "</TransactionAmount><TransactionCurrency>DKK</TransactionCurrency></CardRequest>";
    }

    [Fact]
    public void NetworkTestOnlyPaymentDisplaysFourLinesAndPrintsOnce()
    {
        // With NetworkTestOnly set, InitializeTerminal answers Success even for port 1.
        Pos pos = Pos.Start("NTO1", "FOS5", "127.0.0.1", "1", true);
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.InitResponse));

        string response = pos.Send(Payment("NTO1", "101", 10000));

        Assert.Equal("Success", Pos.Attribute("OverallResult", response));
        Assert.Equal("10000", Pos.Element("TransactionAmount", response));
        // Takes the 16 characters after the first TextLine's closing bracket in each Display
        // request; 16 is the length of NetworkTestOnly1.
        Assert.Equal(new[] { "NetworkTestOnly1", "NetworkTestOnly2", "NetworkTestOnly3", "NetworkTestOnly4" },
            pos.Requests("Display").ConvertAll(r => r.Substring(r.IndexOf("\">", r.IndexOf("<TextLine")) + 2, 16)));
        Assert.Single(pos.Requests("Print"));
    }

    [Fact]
    public void WrongPosIdAnswersSubCode40AndTheNextRequestIsServed()
    {
        Pos pos = Pos.Start("NTO2", "FOS5", "127.0.0.1", "1", true);

        // A PosID that differs from the terminal's gets SubCode 40, yet the connection still
        // serves the next request with SubCode 0.
        Assert.Equal("40", Pos.Attribute("SubCode", pos.Send(Payment("OTHER", "201", 100))));
        Assert.Equal("0", Pos.Attribute("SubCode", pos.Send(Payment("NTO2", "202", 100))));
    }

    [Fact]
    public void AbortDuringPaymentAnswersAborted()
    {
        Pos pos = Pos.Start("NTO3", "FOS5", "127.0.0.1", "1", true);
        pos.SendOnly(Payment("NTO3", "301", 100));
        // Lets the payment get under way before Abort is sent on the same connection; the single
        // reply read must report Aborted.
        Thread.Sleep(800);
        pos.SendOnly("<CardRequest RequestType=\"Abort\" PosID=\"NTO3\" RequestID=\"2\"/>");

        Assert.Equal("Aborted", Pos.Attribute("OverallResult", pos.Receive()));
    }

    [Fact]
    public void GetPreviousResultReturnsTheEarlierResponseWithItsTransactionID()
    {
        Pos pos = Pos.Start("NTO4", "FOS5", "127.0.0.1", "1", true);
        // For example, 14:03:07.250 gives the ID 140307250.
        string id = DateTime.Now.ToString("HHmmssfff"); // each run its own: the earlier requests are sent again
        pos.Send(Payment("NTO4", id, 4200));
        Thread.Sleep(1000);

        string response = pos.Send("<ServiceRequest RequestType=\"GetPreviousResult\" PosID=\"NTO4\" RequestID=\"2\" TransactionID=\"" + id + "\"/>");

        // The reply carries the requested TransactionID together with the earlier payment's
        // amount.
        Assert.Equal(id, Pos.Attribute("TransactionID", response));
        Assert.Equal("Success", Pos.Attribute("OverallResult", response));
        Assert.Contains("<TransactionAmount>4200</TransactionAmount>", response);
    }

    [Fact]
    public void SecondTerminalGetsOtherPortsAndUninitializeRemovesIt()
    {
        Pos first = Pos.Start("TWO1", "FOS5", "127.0.0.1", "1", true);
        Pos second = Pos.Start("TWO2", "FOS5", "127.0.0.1", "1", true);
        Assert.NotEqual(first.RequestPort, second.RequestPort);
        Assert.NotEqual(first.DevicePort, second.DevicePort);
        // The list holds every initialised terminal, not only the PosID named in the request.
        string listed = Pos.Init("<InitTermRequest RequestType=\"GetInitializedTerminal\" PosID=\"TWO1\"/>");
        Assert.Contains("<Terminal PosID=\"TWO1\"><RequestPort>" + first.RequestPort + "</RequestPort>", listed);
        Assert.Contains("<Terminal PosID=\"TWO2\"><RequestPort>" + second.RequestPort + "</RequestPort>", listed);

        Assert.Equal("Success", Pos.Attribute("OverallResult", Pos.Init("<InitTermRequest RequestType=\"UninitializeTerminal\" PosID=\"TWO2\"/>")));
        second.Close();

        listed = Pos.Init("<InitTermRequest RequestType=\"GetInitializedTerminal\" PosID=\"TWO1\"/>");
        Assert.Contains("PosID=\"TWO1\"", listed);
        Assert.DoesNotContain("PosID=\"TWO2\"", listed);
    }

    [Fact]
    public void OpenAndCloseTerminalActOnTheNamedTerminalOnly()
    {
        Pos.Start("OPEN1", "FOS5", "127.0.0.1", "1", false);
        // Open and close act on OPEN1 alone; an unknown PosID such as NONE answers Failure.
        string open = Pos.Init("<InitTermRequest RequestType=\"OpenTerminal\" PosID=\"OPEN1\"/>");
        Assert.Equal(new[] { "OpenTerminal", "Success" }, new[] { Pos.Attribute("RequestType", open), Pos.Attribute("OverallResult", open) });
        Assert.Equal("Success", Pos.Attribute("OverallResult", Pos.Init("<InitTermRequest RequestType=\"CloseTerminal\" PosID=\"OPEN1\"/>")));
        Assert.Equal("Failure", Pos.Attribute("OverallResult", Pos.Init("<InitTermRequest RequestType=\"OpenTerminal\" PosID=\"NONE\"/>")));
    }

    [Fact]
    public void MissingRs232PortSendsAnSnmpTrap()
    {
        // Listens on UDP 162, the standard SNMP trap port, on loopback; the 5 s timeout makes a
        // missing trap fail the test rather than hang it.
        using(UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 162)))
        {
            receiver.Client.ReceiveTimeout = 5000;
            Pos.Init("<InitTermRequest RequestType=\"InitializeTerminal\" PosID=\"SNMP1\"><IntegrationType>FOS5</IntegrationType><ComType>RS232</ComType>" +
                "<ComPortOrIPAddress>COM77</ComPortOrIPAddress><BAUDRATEorTCPIPPORT>9600</BAUDRATEorTCPIPPORT></InitTermRequest>");
            IPEndPoint from = null;
            byte[] trap = receiver.Receive(ref from);

            Assert.Contains("Terminal disconnected from SNMP1", Encoding.ASCII.GetString(trap));
            // Uninitialises SNMP1 so it does not stay in the service's terminal list.
            Pos.Init("<InitTermRequest RequestType=\"UninitializeTerminal\" PosID=\"SNMP1\"/>");
        }
    }

    [Fact]
    public void ReplyAndReceiptTextWithAmpersandsAndQuotesStayWellFormed()
    {
        // XmlDocument throws on load unless the ampersand in the element text and the quotes in
        // the attribute were escaped.
        ZALVOTRA.CardResponse cr = new ZALVOTRA.CardResponse { Merchant = "Jensen & Søn", MerchantInCardResponse = true, SubCodeMessage = "Kort \"afvist\"" };
        XmlDocument reply = new XmlDocument();
        reply.LoadXml(cr.BuildXMLResponse());
        Assert.Equal("Jensen & Søn", reply.SelectSingleNode("//Merchant").InnerText);
        Assert.Equal("Kort \"afvist\"", reply.DocumentElement.GetAttribute("SubCodeMessage"));

        // The receipt is split at the newline into TextLines, so the second line is index 1, and
        // its angle brackets must be escaped too.
        ZALVOTRA.DeviceRequest print = new ZALVOTRA.DeviceRequest("Print") { Receipt = "Kaffe & kage\nRabat <10%>" };
        XmlDocument request = new XmlDocument();
        request.LoadXml(print.BuildXMLRequestPrint("1"));
        Assert.Equal("Rabat <10%>", request.SelectNodes("//TextLine")[1].InnerText);
    }

    [Fact]
    public void ValuesAreReadFromTheirOwnAttributeAndElementOnly()
    {
        // ID has to be read from its own attribute, not from the end of PosID.
        Assert.Equal("2", ZALVOTRA.ParseHelper.ReadPropertyValue("ID", "<Terminal PosID=\"1\" ID=\"2\"/>"));
        // A Value element written with an attribute is not matched, so the result is empty.
        Assert.Equal("", ZALVOTRA.ParseHelper.ReadXMLValue("Value", "<DeviceResponse RequestType=\"GetMenu\"><Value Line=\"1\">3</Value></DeviceResponse>"));
    }

    [Fact]
    public void OldLogFolderNamedWithoutDashesIsCleanedUp()
    {
        Pos.StartService();
        // The folder is named yyyyMMdd without dashes and is far older than the 30 days set below.
        string old = ZALVOTRA.EnumeratedValues.MapPath(ZALVOTRA.EnumeratedValues.StaticPath + @"log\20000101");
        Directory.CreateDirectory(old);
        // Cleanup is enabled only for this test; the finally block sets the value back to 0 even
        // when the assert fails.
        ZALVOTRA.Logger.LogCleanUpAfterDays = 30;
        try
        {
            // Logging starts the cleanup, and the folder is polled for up to 5 s because removal
            // may finish later.
            ZALVOTRA.Logger.DoLog("cleanup", "CLEAN");
            for(int i = 0; i < 50 && Directory.Exists(old); i++)
                Thread.Sleep(100);
            Assert.False(Directory.Exists(old));
        }
        finally
        {
            ZALVOTRA.Logger.LogCleanUpAfterDays = 0;
        }
    }
}
