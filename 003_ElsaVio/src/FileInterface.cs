using PointTerminal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ElsaVio
{
    /// <summary>
    /// Lets a POS drive ElsaVio through files (README, ElsaVio): it writes PWECommandFile, ElsaVio
    /// reads and deletes it, shows the amount, and when the clerk's transaction has finished it
    /// writes PWEAnswerFile and starts PWEAnswerProgram. Lines are NAME=value.
    /// </summary>
    class FileInterface
    {
        /// <summary>
        /// Both events are raised on the listening thread, not on the UI thread.
        /// </summary>
        internal static event EventHandler MinimizeWindow;
        internal static event EventHandler NormalizeWindow;

        private static Thread Listener;

        internal static void StartListening()
        {
            if (Listener != null)
                return;
            Listener = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                    CheckCommandFile();
                }
            });
            Listener.IsBackground = true;
            Listener.Start();
        }

        /// <summary>
        /// The settings are read on every poll, so a saved configuration takes effect at once.
        /// A file that cannot be read yet (the POS still writing) is tried again on the next poll.
        /// </summary>
        internal static void CheckCommandFile()
        {
            string commandFile = ConfigurationParameters.PWECommandFile;
            if (commandFile.Length == 0 || !File.Exists(commandFile))
                return;
            string text;
            try
            {
                text = File.ReadAllText(commandFile);
                File.Delete(commandFile);
            }
            catch (IOException)
            {
                return;
            }
            Logger.DoLog("FileInterface command: " + text.Replace("\r", "").Replace("\n", "; "));
            RunCommand(ReadCommand(text));
        }

        internal static Dictionary<string, string> ReadCommand(string text)
        {
            Dictionary<string, string> command = new Dictionary<string, string>();
            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    command[line.Substring(0, i).Trim().ToUpperInvariant()] = line.Substring(i + 1).Trim();
            }
            return command;
        }

        private static void RunCommand(Dictionary<string, string> command)
        {
            string value;
            if (command.TryGetValue("HEADER", out value))
                Command.SetPrintHeader(value);
            if (command.TryGetValue("FOOTER", out value))
                Command.SetPrintFooter(value);

            if (command.TryGetValue("DROPIP", out value))
            {
                string[] p = value.Split(';');
                int toDo;
                int result = (p.Length == 3 && int.TryParse(p[2], out toDo)) ? Command.DropIp(p[0], p[1], toDo) : (int)RETURN_VALUES.FAILURE;
                WriteAnswer("RESULT=" + result + "\r\n");
            }

            if (command.TryGetValue("AMOUNT", out value))
            {
                try
                {
                    // Øre (or whole JPY/ISK), with or without the comma; "12,50" and "1250" are the same.
                    Command.TransactionAmount = Convert.ToUInt32(ParseHelper.GetAmount(value, "", ConfigurationParameters.Currency).Replace(",", ""));
                    Command.ReferenceNumber = command.TryGetValue("REFNR", out value) ? Convert.ToUInt32(value) : 0;
                }
                catch (Exception e)
                {
                    Logger.DoLog("FileInterface: wrong amount or reference number", e);
                    WriteAnswer("RESULT=" + (int)RETURN_VALUES.FAILURE + "\r\n");
                    return;
                }
                Command.AuthCode = command.TryGetValue("AUTHCODE", out value) ? value : "";

                // The clerk approves with Godkend, so password groups and the DEMO limit apply.
                Command.PointTerminalUsercontrol.TransactionFinished -= TransactionFinished;
                Command.PointTerminalUsercontrol.TransactionFinished += TransactionFinished;
                if (NormalizeWindow != null)
                    NormalizeWindow(null, EventArgs.Empty);
            }
        }

        internal static void TransactionFinished(object sender, FlexTransactionData e)
        {
            Command.PointTerminalUsercontrol.TransactionFinished -= TransactionFinished;
            Command.ReferenceNumber = 0;
            Command.AuthCode = "";
            WriteAnswer(AnswerText(e));
            if (MinimizeWindow != null)
                MinimizeWindow(null, EventArgs.Empty);
        }

        internal static string AnswerText(FlexTransactionData e)
        {
            return "RESULT=" + e.Result + "\r\n" +
                "ERROR=" + e.Error + "\r\n" +
                "AMOUNT=" + e.Amount + "\r\n" +
                "STAN=" + e.STAN + "\r\n" +
                "AUTHCODE=" + e.BinaryAuthorizationCode + "\r\n" +
                "REFNR=" + e.RefNr + "\r\n";
        }

        /// <summary>
        /// Writes the answer file, then starts the answer program when one is configured.
        /// </summary>
        internal static void WriteAnswer(string answer)
        {
            try
            {
                if (ConfigurationParameters.PWEAnswerFile.Length > 0)
                    File.WriteAllText(ConfigurationParameters.PWEAnswerFile, answer);
                if (ConfigurationParameters.PWEAnswerProgram.Length > 0)
                    System.Diagnostics.Process.Start(ConfigurationParameters.PWEAnswerProgram);
            }
            catch (Exception e)
            {
                Logger.DoLog("FileInterface: could not answer", e);
            }
        }
    }
}
