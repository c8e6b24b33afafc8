/*
 * Holds the string values shared by the XML builders and the rest of the program: result words,
 * request types, attribute and element names, setting keys and device names, plus the base path
 * and its separator mapping. Most members are static fields and not constants, so code in the
 * assembly can reassign them, and every later use sees the new value.
 */
namespace ZALVOTRA
{
	static class EnumeratedValues
	{
	    /// <summary>
	    /// Root folder for AdminFunctions.xml, the driver and the log directory; it must end with a
	    /// separator because paths are built by concatenation. Program sets it from the StaticPath
	    /// setting before the first log line.
	    /// </summary>
	    public static string StaticPath = @"C:\ZALVOTRA-EPS\";
	    /// <summary>
	    /// Paths are built with backslashes; this turns them into the separator of the running system.
	    /// </summary>
	    public static string MapPath(string path) { return path.Replace('\\', System.IO.Path.DirectorySeparatorChar); }
		/// <summary>
		/// Default is the only constant here. Its value differs in case from DEFAULT below, and
		/// ordinary string equality is case-sensitive, so the two cannot stand in for each other.
		/// </summary>
		public const string Default = "Default";
		/// <summary>
		/// Every Build method in CardResponse and DeviceRequest starts its output with this
		/// declaration, so the encoding it names applies to the whole document those methods
		/// produce.
		/// </summary>
		public static string XMLStart = "<?xml version=\"1.0\" encoding=\"ISO-8859-15\"?>";
		/// <summary>
		/// CardResponse's constructor sets OverallResult to Success, and clearData sets it to
		/// Failure.
		/// </summary>
		public static string Success = "Success";
		public static string Failure = "Failure";
		public static string Aborted = "Aborted";
		public static string NoData = "NoData";
		public static string UnsupportedCommand = "UnsupportedCommand";

		/// <summary>
		/// These are the header attribute names; the builders write the same words as literal text.
		/// </summary>
		public static string RequestType = "RequestType";
		public static string PosID = "PosID";
		public static string RequestID = "RequestID";
		public static string SequenceID = "SequenceID";
		public static string TransactionID = "TransactionID";

		//DeviceResponse/GetCardResponse
		public static string CardCircuit = "CardCircuit";
		public static string CardNumber = "CardNumber";
		public static string LocalCard = "LocalCard";
		public static string AdditionalCardInfo = "AdditionalCardInfo";
		public static string CardTrack1 = "CardTrack1";
		public static string CardTrack2 = "CardTrack2";
		public static string CardTrack3 = "CardTrack3";

		public static string AdminCommand = "AdminCommand";

		//CardReq/CardRes
		public static string BatchNo = "BatchNo";
		public static string ForcedCVM = "ForcedCVM";
		public static string ForcedCapability = "ForcedCapability";
		public static string VatAmount = "VatAmount";
		public static string TransactionAmount = "TransactionAmount";
		public static string CashbackAmount = "CashbackAmount";
		public static string TransactionCurrency = "TransactionCurrency";
		public static string KeyEntered = "KeyEntered";

		//SConnectReq
		public static string ComType = "ComType";
		public static string IPAddress = "IPAddress";
		public static string ComPortOrIPAddress = "ComPortOrIPAddress";
		public static string TerminalNumber = "TerminalNumber";
		public static string BAUDRATEorTCPIPPORT = "BAUDRATEorTCPIPPORT";
		public static string NetworkTestOnly = "NetworkTestOnly";

		//ServerReq
		public static string UninitializeTerminal = "UninitializeTerminal";
		public static string InitializeTerminal = "InitializeTerminal";
		public static string OpenTerminal = "OpenTerminal";
		public static string CloseTerminal = "CloseTerminal";
		public static string GetInitializedTerminal = "GetInitializedTerminal";
		public static string Standalone = "Standalone";
		public static string RequestPort = "RequestPort";
		public static string DevicePort = "DevicePort";

		//DevReq
		public static string OutDeviceTarget = "OutDeviceTarget";
		public static string CashierDisplay = "CashierDisplay";

		//Eps.ini parameters
		public static string PaymentMethod = "PaymentMethod";
		public static string AutoLogin = "AutoLogin";
		public static string FeeAmount = "FeeAmount";
		public static string CardConfirmResult = "CardConfirmResult";
		public static string ClientServerProperties = "ClientServerProperties";
		public static string TalkToLocalhost = "TalkToLocalhost";

		//Devices
		public static string Display = "Display";
		public static string Print = "Print";
		public static string Printer = "Printer";

		//SCPaymentMethod
		public static string DEFAULT = "DEFAULT";
		public static string SIGNATURE = "SIGNATURE";
		public static string FORCEDOFFLINESIGNATURE = "FORCEDOFFLINESIGNATURE";
		public static string FORCEDSIGNATURE = "FORCEDSIGNATURE";
		public static string FORCEDPIN = "FORCEDPIN";
		public static string FORCEDCVM = "FORCEDCVM";
		public static string OFFLINE = "OFFLINE";
		public static string ONLINE = "ONLINE";
		public static string PIN = "PIN";

		//FuncReq
		public static string Payment = "Payment";
		public static string Refund = "Refund";
		public static string BalanceQuery = "BalanceQuery";
		public static string Cancellation = "Cancellation";
		public static string Authorisation = "Authorisation";
		public static string SuppAuthorisation = "SuppAuthorisation";
		public static string CaptureAuthorisation = "CaptureAuthorisation";
		public static string CancelAuthorisation = "CancelAuthorisation";
		public static string PrepaidScanPurchase = "PrepaidScanPurchase";
		public static string PrepaidScanRefund = "PrepaidScanRefund";
		public static string PrepaidScanAuthorisation = "PrepaidScanAuthorisation";
		public static string PostPurchase = "PostPurchase";
		public static string PostRefund = "PostRefund";
		public static string Reconciliation = "Reconciliation";
		public static string Diagnosis = "Diagnosis";
		public static string Login = "Login";
		public static string Logoff = "Logoff";
		public static string AdminFunction = "AdminFunction";
		public static string SignatureOnOff = "SignatureOnOff";
		public static string OfflineOnOff = "OfflineOnOff";
		public static string AdminMenu = "AdminMenu";
		public static string GetPreviousResult = "GetPreviousResult";
		public static string SetUpdateFlag = "SetUpdateFlag";
		public static string GetUpdateFlag = "GetUpdateFlag";
		public static string GetUpdateFile = "GetUpdateFile";
		public static string SearchLogFile = "SearchLogFile";
		public static string GetLogFileList = "GetLogFileList";
		public static string GetSpecificLogFile = "GetSpecificLogFile";
		public static string CardRequest = "CardRequest";
		public static string ServiceRequest = "ServiceRequest";

		//false/true
		public static string True = "True";
		public static string False = "False";
	}
}
