/*
 * Tests the ElsaVio terminal program's configuration file, password and amount helpers, card-check
 * refusal and file interface. Most state lives in static classes, so each test first points
 * ConfigurationHelper.ConfigFile, or the command and answer files, at fresh paths under the temp
 * folder. Parameters are reset with SetDefaultParameters before anything is written or read.
 */
using System.IO;
using System.Reflection;
using PointTerminal;
using Xunit;

namespace ElsaVio.Tests
{
    // The classes under test keep their state in static fields; xunit runs one class's tests one at a time.
    public class ElsaVioTests
    {
        static string TempFile(string name)
        {
            // All tests share one folder. Deleting the file up front means each test starts
            // without a leftover from an earlier run, and File.Delete does not throw when the file
            // is missing.
            string dir = Path.Combine(Path.GetTempPath(), "ElsaVio.Tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.Delete(path);
            return path;
        }

        [Fact]
        public void ConfigurationIsReadBackAsSaved()
        {
            ConfigurationHelper.ConfigFile = TempFile("ElsaVioConfig.xml");
            ConfigurationHelper.SetDefaultParameters();
            ConfigurationParameters.ComType = COMTYPE.IP;
            ConfigurationParameters.ComPortOrIPAddress = "127.0.0.1";
            ConfigurationParameters.AcceptLocalCards = true;
            ConfigurationParameters.PrintType = PRINT_TYPE.RAW_EPSON;
            ConfigurationParameters.FontStyle = FONTSTYLE.FEDKURSIV;
            ConfigurationParameters.Currency = FLX_CURR_CODES.EUR;
            ConfigurationParameters.AdminPassword = Crypto.Encrypt("1234");
            ConfigurationParameters.RefundPasswordGroup = 2;
            ConfigurationParameters.PWECommandFile = @"C:\POS\kommando.txt";
            ConfigurationParameters.CloseTerminalAtLogoff = false;
            ConfigurationHelper.SaveConfiguration();

            // Defaults are restored and AcceptLocalCards is flipped to false before reading, so
            // each value asserted below can only have come from the saved file.
            ConfigurationHelper.SetDefaultParameters();
            ConfigurationParameters.AcceptLocalCards = false;
            // ReadConfiguration returns 0 on success. The next test shows 1 for a missing file and
            // 2 for a file that is not well-formed XML.
            Assert.Equal(0, ConfigurationHelper.ReadConfiguration());

            Assert.Equal(COMTYPE.IP, ConfigurationParameters.ComType);
            Assert.Equal("127.0.0.1", ConfigurationParameters.ComPortOrIPAddress);
            Assert.True(ConfigurationParameters.AcceptLocalCards);
            Assert.Equal(PRINT_TYPE.RAW_EPSON, ConfigurationParameters.PrintType);
            Assert.Equal(FONTSTYLE.FEDKURSIV, ConfigurationParameters.FontStyle);
            Assert.Equal(FLX_CURR_CODES.EUR, ConfigurationParameters.Currency);
            // The password is kept as its Encrypt value, which is deterministic, so encrypting the
            // same text again gives the stored string.
            Assert.Equal(Crypto.Encrypt("1234"), ConfigurationParameters.AdminPassword);
            Assert.Equal(2u, ConfigurationParameters.RefundPasswordGroup);
            Assert.Equal(@"C:\POS\kommando.txt", ConfigurationParameters.PWECommandFile);
            Assert.False(ConfigurationParameters.CloseTerminalAtLogoff);
        }

        [Fact]
        public void MissingOrBrokenConfigurationIsReported()
        {
            ConfigurationHelper.ConfigFile = TempFile("ElsaVioConfig.xml");
            Assert.Equal(1, ConfigurationHelper.ReadConfiguration());
            // The end tag does not match, so the file exists but cannot be parsed.
            File.WriteAllText(ConfigurationHelper.ConfigFile, "<?xml version=\"1.0\"?><config><LoadAtStart>1</Load></config>");
            Assert.Equal(2, ConfigurationHelper.ReadConfiguration());
            // A file cut off right after the declaration.
            File.WriteAllText(ConfigurationHelper.ConfigFile, "<?xml version=\"1.0\"?>\r\n<");
            Assert.Equal(2, ConfigurationHelper.ReadConfiguration());
        }

        [Fact]
        public void RefusedCardCheckFreesTheTerminal()
        {
            // A job already runs in the control, so the driver call is refused.
            FieldInfo busy = typeof(PTUserControl).GetField("busy", BindingFlags.NonPublic | BindingFlags.Instance);
            // busy is a private field on the shared control. It is reset to 0 in finally so later
            // tests can use the control again.
            busy.SetValue(Command.PointTerminalUsercontrol, 1);
            try
            {
                Assert.False(Command.DoAdministrationCheckCard());
                Assert.Equal(TERMINAL_IN_USE_STATE.NOT_IN_USE, Command.TerminalInUse);
                // The event's backing field is null, so the refused call leaves no
                // AdministrationFinished handler attached.
                Assert.Null(typeof(PTUserControl).GetField("AdministrationFinished", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Command.PointTerminalUsercontrol));
            }
            finally
            {
                busy.SetValue(Command.PointTerminalUsercontrol, 0);
            }
        }

        [Fact]
        public void PasswordRules()
        {
            // Stored passwords are compared as Encrypt values; they must survive the config file.
            string stored = Crypto.Encrypt("1234");
            Assert.Equal(stored, Crypto.Encrypt("1234"));
            Assert.NotEqual(stored, Crypto.Encrypt("1235"));
            // Every character of the encrypted value must match ConfigDataPattern.
            Assert.Matches("^" + ConfigurationHelper.ConfigDataPattern + "+$", stored);
            Assert.Matches("^[0-9]{4}$", Crypto.CalculateDailyPassword());

            // A password group outside 0-3 is not taken from the file.
            ConfigurationHelper.ConfigFile = TempFile("ElsaVioConfig.xml");
            ConfigurationHelper.SetDefaultParameters();
            File.WriteAllText(ConfigurationHelper.ConfigFile, "<?xml version=\"1.0\"?><config><EndOfDayPasswordGroup>7</EndOfDayPasswordGroup><ReconPasswordGroup>3</ReconPasswordGroup></config>");
            Assert.Equal(0, ConfigurationHelper.ReadConfiguration());
            // 7 is rejected and the group keeps its value from SetDefaultParameters (0). 3, the
            // top of the range, is read, and the read as a whole still reports success.
            Assert.Equal(0u, ConfigurationParameters.EndOfDayPasswordGroup);
            Assert.Equal(3u, ConfigurationParameters.ReconPasswordGroup);
        }

        [Fact]
        public void AmountRules()
        {
            // For DKK, "0,05" and "7" give "0,57". For JPY, with an empty first string, "1250"
            // comes back unchanged.
            Assert.Equal("0,57", ParseHelper.GetAmount("0,05", "7", FLX_CURR_CODES.DKK));
            Assert.Equal("1250", ParseHelper.GetAmount("", "1250", FLX_CURR_CODES.JPY));
        }

        [Fact]
        public void CommandFileIsAnsweredWhenTheTransactionFinishes()
        {
            ConfigurationHelper.SetDefaultParameters();
            ConfigurationParameters.PWECommandFile = TempFile("kommando.txt");
            ConfigurationParameters.PWEAnswerFile = TempFile("svar.txt");
            File.WriteAllText(ConfigurationParameters.PWECommandFile, "AMOUNT=12,50\r\nREFNR=42\r\nAUTHCODE=123456\r\n");

            // Reading the command file deletes it and converts AMOUNT=12,50 to 1250 in
            // TransactionAmount. REFNR and AUTHCODE are read into ReferenceNumber and AuthCode.
            FileInterface.CheckCommandFile();

            Assert.False(File.Exists(ConfigurationParameters.PWECommandFile));
            Assert.Equal(1250u, Command.TransactionAmount);
            Assert.Equal(42u, Command.ReferenceNumber);
            Assert.Equal("123456", Command.AuthCode);

            // Finishing writes the answer file with one KEY=value line per field. AUTHCODE carries
            // BinaryAuthorizationCode (048213), not the AuthCode passed in, and Command.AuthCode
            // is emptied afterwards.
            FileInterface.TransactionFinished(null, new FlexTransactionData { Result = 0, Amount = 1250, STAN = "000017", AuthCode = "123456", BinaryAuthorizationCode = "048213", RefNr = 42 });

            Assert.Equal("RESULT=0\r\nERROR=0\r\nAMOUNT=1250\r\nSTAN=000017\r\nAUTHCODE=048213\r\nREFNR=42\r\n",
                File.ReadAllText(ConfigurationParameters.PWEAnswerFile));
            Assert.Equal("", Command.AuthCode);
        }
    }
}
