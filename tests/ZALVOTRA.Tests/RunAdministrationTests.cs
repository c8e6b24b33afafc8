/*
 * Tests Terminal.DoAdminFunction without the real driver. Driver replaces the Terminal's private
 * flxAdministration and flxTerminalProperties delegates with this instance's Administration and
 * Properties. These record the function, the property command and the property text into fields
 * that the asserts then read.
 */
using System;
using System.Reflection;
using System.Text;
using PointTerminal;
using Xunit;
using ZALVOTRA;

/// <summary>
/// RunAdministration against a driver whose two calls are replaced by this class's methods.
/// </summary>
public class RunAdministrationTests
{
    FLX_ADMIN_FUNCTION ran;
    FLX_PROPSCOMMAND propsCommand;
    string props;

    RETURN_VALUES Administration(FLX_ADMIN_FUNCTION func, ref uint error)
    {
        ran = func;
        error = 0;
        return RETURN_VALUES.SUCCESS;
    }

    /// <summary>
    /// Copies exactly length bytes of the buffer as ASCII, so props holds the text the Terminal
    /// prepared.
    /// </summary>
    unsafe IntPtr Properties(FLX_PROPSCOMMAND command, ref TerminalPropertiesData data, uint length, ref uint error)
    {
        propsCommand = command;
        fixed(byte* p = data.data)
            props = Encoding.ASCII.GetString(p, (int)length);
        return IntPtr.Zero;
    }

    Terminal Driver()
    {
        Pos.StartService();
        Terminal t = new Terminal(INTEGRATIONTYPE.PSAM, @"none\", false, "ADM");
        foreach(string name in new[] { "Administration", "Properties" })
        {
            // Properties maps to flxTerminalProperties and Administration to flxAdministration;
            // each delegate is bound to this test instance by method name.
            FieldInfo field = typeof(Terminal).GetField("flx" + (name == "Properties" ? "TerminalProperties" : name), BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(t, Delegate.CreateDelegate(field.FieldType, this, name));
        }
        return t;
    }

    [Fact]
    public void DriverResultFillsTheResponse()
    {
        Terminal t = Driver();
        ServiceResponse ok = new ServiceResponse();
        t.DoAdminFunction("2", "", ok);
        Assert.Equal(FLX_ADMIN_FUNCTION.ADMIN_ENDOFDAYLOG, ran);
        // After the stub returns SUCCESS with error 0, the response holds Success, subcode 0,
        // Asw1Asw2 0 and a 14-character HostTimeStamp.
        Assert.Equal(new object[] { "Success", 0u, "0", 14 }, new object[] { ok.OverallResult, ok.SubCode, ok.Asw1Asw2, ok.HostTimeStamp.Length });
    }

    [Fact]
    public void PreparedParametersGoToTheDriverBeforeTheFunction()
    {
        Terminal t = Driver();
        t.DoAdminFunction("38", "<Parameter1>DKK</Parameter1><Parameter2>12</Parameter2>", new ServiceResponse());
        // Parameters are joined in order with commas, so DKK and 12 become DKK,12.
        Assert.Equal(new object[] { FLX_PROPSCOMMAND.ADMIN_PROPS_SET, "DKK,12", FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS }, new object[] { propsCommand, props, ran });

        t.DoAdminFunction("28", "<Parameter1>7</Parameter1><Parameter2>1</Parameter2><Parameter3>5</Parameter3><Parameter4>2</Parameter4>", new ServiceResponse());
        Assert.Equal(new object[] { "7,1,5,2", FLX_ADMIN_FUNCTION.ADMIN_EXCLUDE_DATASTORE_RECORD_WITH_STAN }, new object[] { props, ran });
    }
}
