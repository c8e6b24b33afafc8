using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>Starts the FOS5 terminal stand-in (stubs/Fos5Terminal) on 127.0.0.1:29600 and stops it after the tests.</summary>
public sealed class Fos5TerminalStandIn : IDisposable
{
    /// <summary>
    /// Started in the field initializer, so the process already runs when the constructor reads its
    /// output; the working directory is the test output folder, where mono looks for
    /// Fos5Terminal.exe.
    /// </summary>
    readonly Process process = Process.Start(new ProcessStartInfo("mono", "Fos5Terminal.exe 29600")
    {
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
        UseShellExecute = false,
        RedirectStandardOutput = true
    });

    public Fos5TerminalStandIn()
    {
        // Standard output is redirected, so it has to be drained; reading it asynchronously keeps
        // a full pipe from stalling the child.
        process.BeginOutputReadLine();
        System.Threading.Thread.Sleep(1000);
    }

    public void Dispose()
    {
        // Runs when xUnit disposes the fixture, after every test in the class has finished.
        process.Kill();
    }
}

/// <summary>
/// ZALVOTRA's FOS5 jobs on the FOS5 terminal stand-in, as a POS on loopback sees them.
/// </summary>
public class Fos5Tests : IClassFixture<Fos5TerminalStandIn>
{
    static Pos Login(string posID)
    {
        Pos pos = Pos.Start(posID, "FOS5", "127.0.0.1", "29600", false);
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send(Service(posID, "Login", ""))));
        return pos;
    }

    /// <summary>
    /// RequestID and TransactionID are fixed, and the amount is in minor units: in the payment test
    /// 10000 is printed as 100,00.
    /// </summary>
    static string Card(string posID, string type, uint amount)
    {
        return "<CardRequest RequestType=\"" + type + "\" PosID=\"" + posID + "\" RequestID=\"2\" TransactionID=\"7\"><TransactionAmount>" + amount +
            "</TransactionAmount><TransactionCurrency>DKK</TransactionCurrency></CardRequest>";
    }

    static string Service(string posID, string type, string body)
    {
        return "<ServiceRequest RequestType=\"" + type + "\" PosID=\"" + posID + "\" RequestID=\"3\">" + body + "</ServiceRequest>";
    }

    [Fact]
    public void PaymentShowsAndPrintsAndCancellationVoidsIt()
    {
        Pos pos = Login("F5PAY");

        string payment = pos.Send(Card("F5PAY", "Payment", 10000));
        Assert.Equal("Success", Pos.Attribute("OverallResult", payment));
        Assert.Equal("10000", Pos.Element("TotalAmount", payment));
        Assert.Contains(pos.Requests("Display"), r => r.Contains(">Indsæt kort<"));
        Assert.Contains(pos.Requests("Print"), r => r.Contains(">Beløb DKK: 100,00<"));
        Assert.Contains(pos.Requests("Print"), r => r.Contains(">KØB<")); // no CashbackAmount: a plain purchase

        // The first Cancellation voids the payment; the second, with the same amount, must answer
        // Failure.
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send(Card("F5PAY", "Cancellation", 10000))));
        Assert.Equal("Failure", Pos.Attribute("OverallResult", pos.Send(Card("F5PAY", "Cancellation", 10000))));
    }

    [Fact]
    public void TerminalPromptsAreAskedOfThePos()
    {
        Pos pos = Login("F5ASK");
        // Every GetConfirmation is answered N, and every other device request, key input included,
        // gets 123456.
        pos.Answer = type => type == "GetConfirmation" ? "N" : "123456";

        Assert.Equal("Failure", Pos.Attribute("OverallResult", pos.Send(Card("F5ASK", "Refund", 5000))));
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send(Card("F5ASK", "Payment", 10098))));
        // Across both transactions, exactly one confirmation prompt and one key input prompt reach
        // the POS.
        Assert.Single(pos.Requests("GetConfirmation"));
        Assert.Single(pos.Requests("GetKeyInput"));
    }

    [Fact]
    public void AdminCommandsAndMenuAnswer()
    {
        Pos pos = Login("F5ADM");
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send(Service("F5ADM", "Reconciliation", ""))));
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send(Service("F5ADM", "AdminFunction", "<AdminCommand>2</AdminCommand>"))));
        Assert.Equal("UnsupportedCommand", Pos.Attribute("OverallResult", pos.Send(Service("F5ADM", "AdminFunction", "<AdminCommand>5</AdminCommand>"))));
        // Command 0 is only checked for a reply, whatever its result.
        Assert.NotNull(pos.Send(Service("F5ADM", "AdminFunction", "<AdminCommand>0</AdminCommand>")));

        // The menu choice will be 3; clearing DeviceRequests makes the GetMenu and Print checks
        // see only this menu run.
        pos.Answer = type => "3";
        pos.DeviceRequests.Clear();
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send(Service("F5ADM", "AdminMenu", ""))));
        Assert.Contains("<TextLine Command=\"1\" Description=\"End of day\">Afstemning</TextLine>", Assert.Single(pos.Requests("GetMenu")));
        Assert.Contains(pos.Requests("Print"), r => r.Contains(">PROGRAMINFORMATION<"));
    }

    [Fact]
    public void DiagnosisAndSwitchesAnswer()
    {
        Pos pos = Login("F5DIA");
        Assert.Equal("FOS5", Pos.Element("IntegrationType", pos.Send(Service("F5DIA", "Diagnosis", ""))));
        // Each SignatureOnOff call flips the setting and reports the new state, first On and then
        // Off.
        Assert.Equal("On", Pos.Element("CurrentStatus", pos.Send(Service("F5DIA", "SignatureOnOff", ""))));
        Assert.Equal("Off", Pos.Element("CurrentStatus", pos.Send(Service("F5DIA", "SignatureOnOff", ""))));
        Assert.Equal("On", Pos.Element("CurrentStatus", pos.Send(Service("F5DIA", "OfflineOnOff", ""))));
    }

    [Fact]
    public void MessageWhoseBodyFollowsItsLengthLaterIsReceived()
    {
        // Port 0 lets the OS pick a free port, which is then read back from LocalEndpoint.
        TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        ZALVOTRA.FOS5.CL_PPCommTCPIP comm = new ZALVOTRA.FOS5.CL_PPCommTCPIP("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port, ZALVOTRA.FOS5.Enums.E_Encoding.ISO_8859_15);
        Assert.True(comm.blOpenConnection());
        using(Socket s = peer.AcceptSocket())
        {
            // The bytes 0 and 8 announce a body of 8 bytes, the length of ECR[00];, which another
            // thread sends 300 ms later, so the receive has to wait for a body that arrives after
            // its length.
            s.Send(new byte[] { 0, 8 });
            new Thread(() => { Thread.Sleep(300); s.Send(System.Text.Encoding.ASCII.GetBytes("ECR[00];")); }).Start();
            string message;
            Assert.Equal(0, comm.iRecvMessage(out message, 5));
            // Of the 8 body bytes, only [00] comes back as the message.
            Assert.Equal("[00]", message);
        }
        peer.Stop();
    }
}
