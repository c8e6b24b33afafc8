using System;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// ZALVOTRA's PSAM integration as a POS on loopback sees it, running on the flxdrv stand-in
/// (stubs/flxdrv, copied beside ZALVOTRA.exe as flxdrv.dll) through the kernel32 stand-in.
/// </summary>
public class PsamTests
{
    static Pos Login(string posID)
    {
        Pos pos = Pos.Start(posID, "PSAM", "127.0.0.1", "9100", false);
        ZALVOTRA.CardResponse cr = ZALVOTRA.TerminalManager.findTerminal(posID).cr;
        // Set on the object TerminalManager returns after Start, so later replies for this
        // terminal include these fields.
        cr.Asw1Asw2InCardResponse = cr.CardCircuitInCardResponse = cr.StanInCardResponse = true;
        Assert.Equal("Success", Pos.Attribute("OverallResult", pos.Send("<ServiceRequest RequestType=\"Login\" PosID=\"" + posID + "\" RequestID=\"1\"/>")));
        return pos;
    }

    static string Card(string posID, string type, uint amount, string extra)
    {
        return "<CardRequest RequestType=\"" + type + "\" PosID=\"" + posID + "\" RequestID=\"2\" TransactionID=\"1\"><TransactionAmount>" + amount +
            "</TransactionAmount><TransactionCurrency>DKK</TransactionCurrency>" + extra + "</CardRequest>";
    }

    static string Admin(string posID, int command, string parameters)
    {
        return "<ServiceRequest RequestType=\"AdminFunction\" PosID=\"" + posID + "\" RequestID=\"3\"><AdminCommand>" + command + "</AdminCommand>" + parameters + "</ServiceRequest>";
    }

    [Fact]
    public void SignaturePaymentRunsThroughTheDriverAndAsksThePos()
    {
        Pos pos = Login("PSAM1");
        // Y accepts the signature prompt; every other device request gets an empty value.
        pos.Answer = type => type == "GetConfirmation" ? "Y" : "";

        string response = pos.Send(Card("PSAM1", "Payment", 12500, "<ForcedCVM>SIGNATURE</ForcedCVM>"));

        Assert.Equal("Success", Pos.Attribute("OverallResult", response));
        Assert.Equal("DANKORT", Pos.Element("CardCircuit", response));
        Assert.Equal("1", Pos.Element("Stan", response));
        Assert.Contains("Signatur korrekt?", pos.Requests("GetConfirmation")[0]);
        // The amount of 12500 in minor units is printed as 125,00.
        Assert.Contains(pos.Requests("Print"), r => r.Contains("BELØB DKK 125,00"));
        Assert.Contains(pos.Requests("Display"), r => r.Contains("Godkendt"));
    }

    [Fact]
    public void DriverFailuresAnswerFailureWithTheDriverError()
    {
        Pos pos = Login("PSAM3");

        string declined = pos.Send(Card("PSAM3", "Payment", 1051, ""));
        // Command 38 sets batch numbers, as RunAdministrationTests shows with DKK,12; here the
        // second parameter is x.
        string badBatch = pos.Send(Admin("PSAM3", 38, "<Parameter1>DKK</Parameter1><Parameter2>x</Parameter2>"));

        Assert.Equal("Failure", Pos.Attribute("OverallResult", declined));
        Assert.Equal("1051", Pos.Attribute("Asw1Asw2", declined));
        Assert.Equal("Failure", Pos.Attribute("OverallResult", badBatch));
        Assert.Equal("1", Pos.Attribute("SubCode", badBatch));
        Assert.Equal("2001", Pos.Attribute("Asw1Asw2", badBatch));
    }

    [Fact]
    public void AbortDuringPsamPaymentStopsTheDriver()
    {
        Pos pos = Login("PSAM4");
        pos.SendOnly(Card("PSAM4", "Payment", 5000, ""));
        // Waits until the payment is under way in the driver before Abort arrives on the same
        // request connection.
        Thread.Sleep(700);
        pos.SendOnly("<CardRequest RequestType=\"Abort\" PosID=\"PSAM4\" RequestID=\"4\"/>");

        // Only one reply is read, and it has to report Aborted.
        string response = pos.Receive();

        Assert.Equal("Aborted", Pos.Attribute("OverallResult", response));
        Assert.Equal("1001", Pos.Attribute("Asw1Asw2", response));
    }

    [Fact]
    public void PutTokenWithoutBufferHandsOverNoToken()
    {
        // Main must have set its root folder before a Terminal is built.
        Pos.StartService();
        ZALVOTRA.Terminal t = new ZALVOTRA.Terminal(ZALVOTRA.INTEGRATIONTYPE.PSAM, @"none\", false, "TOK");
        object[] args = { 5, null };
        // Invoke writes by-ref results back into args: the count goes in as 5 and, with a null
        // buffer, must come back as 0.
        typeof(ZALVOTRA.Terminal).GetMethod("PutToken", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(t, args);
        Assert.Equal(0, args[0]);
    }
}
