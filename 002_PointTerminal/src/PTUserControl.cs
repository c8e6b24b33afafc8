using System;

namespace PointTerminal
{
    /// <summary>
    /// The POS program's access to the card terminal through the driver flxdrv.dll. Settings and
    /// queries answer at once; load, transaction, administration etc. run on a worker thread and
    /// report through their *Finished event.
    /// </summary>
    public class PTUserControl
    {
        public event EventHandler<FlexTransactionData> TransactionFinished;
        public event EventHandler<FlexAdminData> AdministrationFinished;
        public event EventHandler<FlexTermResult> LoadFinished;
        public event EventHandler<FlexTermResult> UnloadFinished;
        public event EventHandler<FlexTermResult> ConnectFinished;
        public event EventHandler<FlexTermResult> OpenFinished;
        public event EventHandler<FlexTermResult> CloseFinished;
        public event EventHandler<FlexTermResult> DisconnectFinished;
        public event EventHandler<FlexTerminalData> TerminalDataFinished;
        public event EventHandler CardSwiped;
        public event EventHandler<CardDataEventArgs> AcceptCard;
        public event EventHandler<ReceiptStrImmediately> GetReceiptPrintImmediately;

        public PTUserControl() { }

        public bool SetTerminalConfiguration(int terminalType, int comType, string portOrIp, uint baudOrPort, int traceLevel, bool deleteToken, bool saveReceipts) { return false; }
        public void SetReceiptWidth(uint width) { }
        public bool SetWindowsPrintConfiguration(string printer, string font, int style, uint size, uint top, uint left) { return false; }
        public bool SetRawPrintConfiguration(string printer, int type) { return false; }
        public bool SetRawPrintConfiguration(string printer) { return false; }
        public bool SetDisplayWindowPosition(uint top, uint left) { return false; }
        public string GetFlexDriverVersion() { return ""; }
        public string GetPointTerminalVersion() { return ""; }
        public string GetTokenInfo(string path) { return ""; }
        public Tuple<string, string, string, string, string> GetTransactionResult(int stan) { return Tuple.Create("0", "0", "", "", ""); }
        public void SetInterfaceReceipt(string text) { }
        public void SetPrintHeader(string text) { }
        public void SetPrintFooter(string text) { }
        public void ForcePrint() { }
        public int DropIP(string ip, string ident, int toDo) { return 0; }
        public void Abort() { }
        public void SetAcceptCardResult(bool accept) { }
        public void SetLicense(int licence) { }

        public bool Transaction(int type, uint amount, uint fee, uint gratuity, uint vat, uint cashback, int currency, int mi, string barcode, bool keyEntry, string tokenPath, uint refNo, string authCode) { return false; }
        public bool Administration(int function) { return false; }
        public bool AdministrationSetBatchNumber(int currency, string batch) { return false; }
        public bool AdministrationExcludeDatastoreWithSTAN(uint p1, uint p2, uint p3, uint p4) { return false; }
        public bool AdministrationIPSettingsDHCP() { return false; }
        public bool AdministrationIPSettingsSTATIC(string ip, string subnet, string gateway, string dns1, string dns2, string domain) { return false; }
        public bool AdministrationGetAdviceReconciliation(uint daysBack) { return false; }
        public bool AdministrationSetTeleDoneSettings(string ip, string port) { return false; }
        public void LoadTerminal() { }
        public void UnloadTerminal() { }
        public void ConnectTerminal() { }
        public void OpenTerminal() { }
        public void CloseTerminal() { }
        public void DisconnectTerminal() { }
    }
}
