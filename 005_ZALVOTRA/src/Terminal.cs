/*
 * Bridges a point-of-sale system, which talks XML over TCP, to a payment terminal that is driven
 * either through a native driver DLL (PSAM) or through FOS5 test-case objects. ReceiveData starts
 * a listener thread that accepts one POS connection on RequestPort and reads each request. Each
 * request other than an abort runs on its own ProcessInput thread. ProcessInputData opens a second
 * TCP connection back to the POS on DevicePort, parses the request into the shared
 * CardResponse/ServiceResponse objects and runs the card or service operation. While that runs,
 * driver callbacks and FOS5 events push display, print and confirmation DeviceRequests to the POS
 * through SendDeviceData. The finished response goes back on the request socket with an optional
 * four-digit length prefix. State is shared across threads through cr, sr, cParam,
 * abort_transaction_selected, sequenceID and inCardOrServiceRequest. For PSAM, the constructor
 * must register the driver callbacks before any connect or open call.
 */
using System;
using PointTerminal;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SnmpSharpNet;

using ZALVOTRA.FOS5;
using static ZALVOTRA.FOS5.Enums;

namespace ZALVOTRA
{
    partial class Terminal
    {
        #region Declarations

        #region Properties

        // Common properties
        public DateTime UpdateIntervalStart;
        /// <summary>
        /// End of the update window that pairs with UpdateIntervalStart; both are plain public
        /// fields that are set and read from outside this class.
        /// </summary>
        public DateTime UpdateIntervalEnd;
        public INTEGRATIONTYPE IntegrationType;
        public string ServerIP;
        public bool Standalone;
        public bool TalkToLocalhost;
        public bool EnableCTLSPayments;
        /// <summary>
        /// When true, connectDevice, openDevice, disconnectDevice and closeDevice do nothing. Card
        /// requests then replay fixed display and receipt messages instead of calling a terminal,
        /// and the listener marks aborts directly in cr.
        /// </summary>
        private bool NetworkTestOnly;
        public bool AutoLogin;
        public string requestID;
        public string ZALVOTRAHash = "";
        public string DLLHash = "";
        public byte[] ZALVOTRAFile = null;
        public byte[] DLLFile = null;
        /// <summary>
        /// Set by the listener thread just before a ProcessInput thread starts, and cleared when
        /// ProcessInputData returns. SendDeviceData returns an empty string while it is false, so
        /// callbacks that fire outside a request send nothing to the POS. Diagnosis responses
        /// report its value.
        /// </summary>
        public bool inCardOrServiceRequest = false;
        /// <summary>
        /// True only while PcbVerSigConfirm runs. ProcessResponseData checks it to decide whether a
        /// GetConfirmation reply from the POS is the answer to a signature check.
        /// </summary>
        bool InVerSigConfirm = false;
        /// <summary>
        /// Numbers the device requests within one POS request. The new ProcessInput thread resets
        /// it to 1, and each SendDeviceData exchange that gets past the send step increments it,
        /// including failed ones. Each DeviceRequest copies the current value.
        /// </summary>
        public uint sequenceID;
        public bool EnableSNMP = false;
        public string SNMPIP = "";
        public string SNMPOid = "";
        /// <summary>
        /// Recomputed once a second by PortSurveillance while the communication type is RS232:
        /// false when the configured COM port name is missing from the system's port list.
        /// </summary>
        bool PortSurveillanceTerminalConnected = true;
        Thread PortSurveillanceThread = null;
        /// <summary>
        /// Completion flag for FOS5 work. ProcessInputData spins while it is false and a test case
        /// is running. FOS5 end events, the abort path and most service branches set it to true.
        /// </summary>
        internal bool FOS5ReceiptPrinted = false;

        // Data storage and data generated from POS
        // General
        internal COM_TYPE RS232orTCPIP;
        internal string ComPortOrIPAddress;
        internal int BAUDRATEorTCPIPPORT;
        /// <summary>
        /// Set to 1 by an abort request, by socket failures, by an invalid amount or currency, by
        /// an empty token and by the device-read watchdog. Each non-abort request resets it to 0.
        /// PcbAbort, PcbVerSigConfirm, RunCardTransaction and the network-test loop read it.
        /// </summary>
        private int abort_transaction_selected = 0; // 0 = do not abort , 1 = abort
        /// <summary>
        /// Holds all parameters and results exchanged with the driver DLL. The constructor creates
        /// it only for PSAM, which is why the state getters below fall back to "TERM_NOT_INIT" when
        /// the property access throws.
        /// </summary>
        public CommunicationParams cParam;
        public FLX_TRACE_LEVEL TerminalTraceLevel = FLX_TRACE_LEVEL.FLX_CONF_EXTTRACE;
        public int RequestPort;
        public int DevicePort;
        public string RequestType;
        public string PosID;
        /// <summary>
        /// When true, every message written to the POS is preceded by a four-digit decimal byte
        /// count (see CalcFourBytePrefix).
        /// </summary>
        public bool FourBytePrefix = true;
        public string DLLPath = "";
        public bool DoUpdate = false;
        public int RequestPortReceiveTimeout;
        public int RequestPortSendTimeout;
        public int DevicePortReceiveTimeout;
        public int DevicePortSendTimeout;
        public string DefaultLanguage;
        /// <summary>
        /// Set per request from the AccumulateData="1" attribute. While it is true, SendDeviceData
        /// appends device requests to AccumulatedData instead of sending them, and
        /// SendRequestDataResponse appends the collected text to the final reply. Both fields are
        /// reset after the reply has been sent.
        /// </summary>
        public bool AccumulateData = false;
        public string AccumulatedData = "";
        /// <summary>
        /// Set by parseXMLCardRequest when a card request carries a non-zero batch number that
        /// differs from the previous one. DoPSAMCardTransaction then pushes the batch number to the
        /// driver before the transaction.
        /// </summary>
        private bool SetBatchNo = false;
        public bool SendAdviceFlag = false;
        public bool SendGetCardConfirmation = false;
        public bool AskForAuthCode = true;
        public bool SetBatchNumberBeforeTransaction = false;
        /// <summary>
        /// Bitmask of extended ECR functions used by EnableContactless. The initial 4 is replaced
        /// by whatever the driver's get command writes back before any bit is changed.
        /// </summary>
        private int ECRExtendedFunctions = 4;

        // Receive data thread
        Thread ReceiveDataThread = null;

        // ZALVOTRA as server properties
        TcpListener tcpListener = null;
        /// <summary>
        /// Created in OpenTcpListener and then replaced by the socket returned from AcceptSocket.
        /// That accepted POS connection is what requests are read from and replies are written to,
        /// and its remote address is the POS address used by OpenDeviceConnection.
        /// </summary>
        System.Net.Sockets.Socket socket = null;

        // Serviceresponse for ZALVOTRA
        public CardResponse cr = new CardResponse();
        ServiceResponse sr = new ServiceResponse();
        /// <summary>
        /// Value element of the most recent GetConfirmation reply from the POS. PcbVerSigConfirm
        /// compares it with "Y" once the signature check reaches state 2.
        /// </summary>
        string merchantEvaluation = null;
        /// <summary>
        /// Worker thread for the current request. The listener joins it for up to one second before
        /// accepting a new request while a previous one is still flagged as running.
        /// </summary>
        Thread ProcessInput = null;
        public bool ForceSignatureOn = false;
        public bool ForceOfflineOn = false;
        /// <summary>
        /// Hand-off between PcbMenu (command 2), which stores the POS's yes/no answer and sets the
        /// Ready flag, and PcbMenuResult, which reports the answer to the driver once and clears
        /// the Ready flag.
        /// </summary>
        bool CardPlacedCorrectAnswer = false;
        bool CardPlacedCorrectAnswerReady = false;

        // Global properties to both PSAM and FOS5
        TerminalPropertiesData myTerminalPropertiesData = new TerminalPropertiesData();
        bool FOS5DLLOpened = false;

        // FOS5
        Regex amtRegex = new Regex(@"^\d{1,6}([\.,]\d{0,2})?$");
        /// <summary>
        /// Second, per-request TCP connection from this process to the POS on DevicePort. It
        /// carries device requests (display, print, confirmations) and their replies, and is opened
        /// in OpenDeviceConnection and closed in CloseDeviceConnection.
        /// </summary>
        TcpClient tcpClientSendData = null;
        Stream DeviceStream = null;
        /// <summary>
        /// Currently running FOS5 test case. ProcessInputData sets it to null at the start of every
        /// request, so the FOS5 wait loop only waits when a card transaction or admin function has
        /// started a new one.
        /// </summary>
        private CL_ThreadTestCase ThreadTestCase = null;

        // INI file variables
        public int find_start = 0;
        public int find_end = -1;
        public int find_index_of_start_text = 0;
        /// <summary>
        /// Raw comma-separated terminal property values returned by the driver in RunOpen.
        /// TPROPS_LABELS holds the matching semicolon-separated labels and is reused for the
        /// extended receipt labels.
        /// </summary>
        public string TPROPS = "";
        public string TPROPS_LABELS = "";
        public string[] tprops_labels = null;
        public string[] tprops = null;
        /// <summary>
        /// PcbBreakIP uses cnt_sync and last_sync_value to collapse repeated identical sync values
        /// into one "repeated N times" log line. BreakIPflag makes the next PcbBreakIP call answer
        /// 1 once.
        /// </summary>
        int cnt_sync = 0;
        int last_sync_value = -1;
        private bool BreakIPflag = false;
        /// <summary>
        /// Module handle returned by LoadLibrary for the driver DLL. CloseTerminalAndFreeResources
        /// releases it with FreeLibrary before deleting the DLL file.
        /// </summary>
        private IntPtr pDll;
        /// <summary>
        /// Export addresses are static, so every Terminal instance shares them and each
        /// RegisterCallBacks call overwrites them. The delegates built from them are instance
        /// fields.
        /// </summary>
        static IntPtr MethodToCallConnect;
        static IntPtr MethodToCallOpen;
        static IntPtr MethodToCallClose;
        static IntPtr MethodToCallDisconnect;
        static IntPtr MethodToCallSetConfiguration;
        static IntPtr MethodToCallPrintReceipt;
        static IntPtr MethodToCallSetCarddata;
        static IntPtr MethodToCallDisplayStatus;
        static IntPtr MethodToCallGetBinaryReceipt;
        static IntPtr MethodToCallEarlyStanPan;
        static IntPtr MethodToCallPcbAbort;
        static IntPtr MethodToCallPcbVerSigConfirm;
        static IntPtr MethodToCallPcbAdviceFlag;
        static IntPtr MethodToCallPcbSetAmount;
        static IntPtr MethodToCallPcbAdviceLog;
        static IntPtr MethodToCallPcbMenu;
        static IntPtr MethodToCallPcbGetToken;
        static IntPtr MethodToCallPcbPutToken;
        static IntPtr MethodToCallPcbMenuResult;
        static IntPtr MethodToCallPcbTimer;
        static IntPtr MethodToCallPcbBreakIP;
        static IntPtr MethodToCallPcbStopList;
        static IntPtr MethodToCallPcbGetExtendedAmount;
        static IntPtr MethodToCallPcbSetExtendedAmount;
        static IntPtr MethodToCallPreResult;
        static IntPtr MethodToCallTerminalProperties;
        static IntPtr MethodToCallAdministration;
        static IntPtr MethodToCallCardTransaction;
        static IntPtr MethodToCallGetDCProperties;
        static IntPtr MethodToCallSetTrace;
        static IntPtr MethodToCallInitCallback;
        static IntPtr MethodToCallIdleIPforwarding;
        static IntPtr MethodToCallKillCOMPortConnection;
        static IntPtr MethodToCallGetSetExtendedEcrFunctions;
        /// <summary>
        /// Managed delegates for driver exports and for callbacks handed to the driver. Keeping the
        /// callback delegates in fields keeps them reachable by the garbage collector for as long
        /// as the native code may still call through the function pointers made from them.
        /// </summary>
        FlxConnect flxConnect;
        FlxOpen flxOpen;
        FlxClose flxClose;
        FlxDisconnect flxDisconnect;
        SetConfigurationDelegate flxSetConfiguration;
        PrintReceiptDelegate flxPrintReceipt;
        SetCarddataDelegate flxSetCarddata;
        DisplayStatusDelegate flxDisplayStatus;
        GetBinaryReceiptDelegate flxGetBinaryReceipt;
        EarlyStanPanDelegate flxEarlyStanPan;
        PcbAbortDelegate flxPcbAbort;
        PcbVerSigConfirmDelegate flxPcbVerSigConfirm;
        PcbAdviceFlagDelegate flxPcbAdviceFlag;
        FlxPcbAdviceLog flxPcbAdviceLog;
        PcbMenuDelegate flxPcbMenu;
        PcbGetTokenDelegate flxGetToken;
        PcbPutTokenDelegate flxPutToken;
        PcbPutScanBarCode flxPutScanBarcode;
        PcbMenuResultDelegate flxPcbMenuResult;
        FlxPcbTimer flxPcbTimer;
        PcbBreakIPDelegate flxPcbBreakIP;
        PcbStopListDelegate flxPcbStopList;
        FlxPcbGetExtendedAmount flxPcbGetExtendedAmount;
        PcbSetExtendedAmountDelegate flxPcbSetExtendedAmount;
        PreResultDelegate flxPreResult;
        PcbHostAdviceDelegate flxPcbHostAdvice;
        FlxTerminalProperties flxTerminalProperties;
        FlxAdministration flxAdministration;
        FlxCardTransaction flxCardTransaction;
        FlxGetDCProperties flxGetDCProperties;
        FlxSetTrace flxSetTrace;
        FlxInitCallback flxInitCallback;
        FlxIdleIPforwarding flxIdleIPforwarding;
        FlxKillCOMPortConnection flxKillCOMPortConnection;
        FlxGetSetExtendedEcrFunctions flxGetSetExtendedEcrFunctions;
        /// <summary>
        /// Date/time and reference number reported by the last FOS5 vSaveTransData event.
        /// DoFOS5CardTransaction passes them to a void test case when the request is a
        /// Cancellation.
        /// </summary>
        private string FOS5strDateTime;
        private string FOS5strRefNr;

        #endregion Properties

        #endregion Declarations


        #region Constructor, access methods, dllmapping FOS5&PSAM
        /// <summary>
        /// Records the integration type, DLL folder, SNMP switch and POS ID. For PSAM it creates
        /// the parameter block and loads the driver. When SNMP is enabled it starts the
        /// port-surveillance thread whatever the integration type.
        /// </summary>
        public Terminal(INTEGRATIONTYPE intType, string dllPath, bool enableSNMP, string posID)
        {
            IntegrationType = intType;
            DLLPath = dllPath;
            EnableSNMP = enableSNMP;
            PosID = posID;
            // Initializing for PSAM
            if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
            {
                // cParam must exist before RegisterCallBacks, because the callbacks registered
                // there read and write it as soon as the driver calls them.
                cParam = new CommunicationParams();
                // Loads the driver DLL and registers the callbacks. A failure here is logged and
                // only recorded in FlexDriverInitialisedCorrectly; the constructor still
                // completes.
                RegisterCallBacks();
                Logger.DoLog("Initialized: " + EnumeratedValues.StaticPath + DLLPath + "flxdrv.dll", PosID);
            }
            // Initializing for FOS5
            else if (IntegrationType.Equals(INTEGRATIONTYPE.FOS5))
            {
            }
            // The surveillance thread loops without an exit condition. It stops only when
            // CloseTerminalAndFreeResources aborts it.
            if (enableSNMP)
            {
                PortSurveillanceThread = new Thread(new ThreadStart(PortSurveillance));
                PortSurveillanceThread.Start();
            }
        }

        public void startIdleIPforwarding()
        {
        }

        #endregion

        #region Flx mapping
        /// <summary>
        /// Loads the driver DLL from StaticPath + DLLPath, resolves its exports into delegates and
        /// registers this instance's methods as the driver's callbacks. Any exception in this chain
        /// sets FlexDriverInitialisedCorrectly to false. For example, a failed LoadLibrary yields a
        /// zero handle and zero export addresses, and Marshal.GetDelegateForFunctionPointer throws
        /// ArgumentNullException for a zero pointer, which lands in the catch.
        /// </summary>
        public void RegisterCallBacks()
        {
            try
            {
                // MapPath turns the configured relative path into the file path passed to
                // LoadLibrary. CloseTerminalAndFreeResources deletes the same path later.
                string dllPath = EnumeratedValues.MapPath(EnumeratedValues.StaticPath + DLLPath + "flxdrv.dll");
                Logger.DoLog("Using DLL: " + dllPath, PosID);

                // Map all delegates used in the application from the flxdrv.dll
                pDll = NativeMethods.LoadLibrary(dllPath);
                // Exports are looked up by their stdcall-decorated names, where the number after
                // '@' is the byte size of the arguments. For example, "_flxCardTransactionVB@24"
                // takes six 4-byte arguments, matching the six parameters of FlxCardTransaction,
                // and "@0" exports take none.
                MethodToCallConnect = NativeMethods.GetProcAddress(pDll, "_flxConnectVB@4");
                MethodToCallOpen = NativeMethods.GetProcAddress(pDll, "_flxOpenVB@0");
                MethodToCallClose = NativeMethods.GetProcAddress(pDll, "_flxCloseVB@0");
                MethodToCallDisconnect = NativeMethods.GetProcAddress(pDll, "_flxDisconnectVB@0");
                MethodToCallSetConfiguration = NativeMethods.GetProcAddress(pDll, "_flxSetConfigurationVB@16");
                MethodToCallPrintReceipt = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallSetCarddata = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallDisplayStatus = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallGetBinaryReceipt = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallEarlyStanPan = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbAbort = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbVerSigConfirm = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbAdviceFlag = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbSetAmount = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbAdviceLog = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbMenu = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbMenuResult = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbTimer = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbBreakIP = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbGetExtendedAmount = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPcbSetExtendedAmount = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallPreResult = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                MethodToCallTerminalProperties = NativeMethods.GetProcAddress(pDll, "_flxTerminalPropertiesVB@16");
                MethodToCallAdministration = NativeMethods.GetProcAddress(pDll, "_flxAdministrationVB@8");
                MethodToCallCardTransaction = NativeMethods.GetProcAddress(pDll, "_flxCardTransactionVB@24");
                MethodToCallGetDCProperties = NativeMethods.GetProcAddress(pDll, "_flxGetDCPropertiesVB@12");
                MethodToCallSetTrace = NativeMethods.GetProcAddress(pDll, "_flxSetTraceVB@4");
                MethodToCallIdleIPforwarding = NativeMethods.GetProcAddress(pDll, "_flxIdleIPforwardingVB@8");
                MethodToCallKillCOMPortConnection = NativeMethods.GetProcAddress(pDll, "_flxDropIpVB@12");
                MethodToCallGetSetExtendedEcrFunctions = NativeMethods.GetProcAddress(pDll, "_flxGetSetEcrExtendedFunctionsVB@8");
                MethodToCallInitCallback = NativeMethods.GetProcAddress(pDll, "_flxInitCallbackVB@8");
                // The init-callback delegate is created first because every callback registration
                // further down goes through it.
                flxInitCallback = (FlxInitCallback)Marshal.GetDelegateForFunctionPointer(MethodToCallInitCallback, typeof(FlxInitCallback));
                flxConnect = (FlxConnect)Marshal.GetDelegateForFunctionPointer(MethodToCallConnect, typeof(FlxConnect));
                flxOpen = (FlxOpen)Marshal.GetDelegateForFunctionPointer(MethodToCallOpen, typeof(FlxOpen));
                flxClose = (FlxClose)Marshal.GetDelegateForFunctionPointer(MethodToCallClose, typeof(FlxClose));
                flxDisconnect = (FlxDisconnect)Marshal.GetDelegateForFunctionPointer(MethodToCallDisconnect, typeof(FlxDisconnect));
                flxSetConfiguration = (SetConfigurationDelegate)Marshal.GetDelegateForFunctionPointer
                    (MethodToCallSetConfiguration, typeof(SetConfigurationDelegate));
                flxPcbAdviceLog = (FlxPcbAdviceLog)Marshal.GetDelegateForFunctionPointer(MethodToCallPcbAdviceLog, typeof(FlxPcbAdviceLog));
                flxPcbTimer = (FlxPcbTimer)Marshal.GetDelegateForFunctionPointer(MethodToCallPcbTimer, typeof(FlxPcbTimer));
                flxPcbGetExtendedAmount = (FlxPcbGetExtendedAmount)Marshal.GetDelegateForFunctionPointer(MethodToCallPcbGetExtendedAmount, typeof(FlxPcbGetExtendedAmount));
                flxTerminalProperties = (FlxTerminalProperties)Marshal.GetDelegateForFunctionPointer(MethodToCallTerminalProperties, typeof(FlxTerminalProperties));
                flxAdministration = (FlxAdministration)Marshal.GetDelegateForFunctionPointer(MethodToCallAdministration, typeof(FlxAdministration));
                flxCardTransaction = (FlxCardTransaction)Marshal.GetDelegateForFunctionPointer(MethodToCallCardTransaction, typeof(FlxCardTransaction));
                flxGetDCProperties = (FlxGetDCProperties)Marshal.GetDelegateForFunctionPointer(MethodToCallGetDCProperties, typeof(FlxGetDCProperties));
                flxSetTrace = (FlxSetTrace)Marshal.GetDelegateForFunctionPointer(MethodToCallSetTrace, typeof(FlxSetTrace));
                flxIdleIPforwarding = (FlxIdleIPforwarding)Marshal.GetDelegateForFunctionPointer(MethodToCallIdleIPforwarding, typeof(FlxIdleIPforwarding));
                flxKillCOMPortConnection = (FlxKillCOMPortConnection)Marshal.GetDelegateForFunctionPointer(MethodToCallKillCOMPortConnection, typeof(FlxKillCOMPortConnection));
                flxGetSetExtendedEcrFunctions = (FlxGetSetExtendedEcrFunctions)Marshal.GetDelegateForFunctionPointer(MethodToCallGetSetExtendedEcrFunctions, typeof(FlxGetSetExtendedEcrFunctions));
                // Each pair wraps an instance method in its delegate type and hands it to the
                // driver under an FLX_CALLBACK id. From then on, the driver calls back into this
                // object during connect, open, transactions and admin functions, on whatever
                // thread the driver uses for the call.
                flxDisplayStatus = new DisplayStatusDelegate(DisplayStatus);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, flxDisplayStatus);
                flxPrintReceipt = new PrintReceiptDelegate(PrintReceipt);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_PRINT_RECEIPT, flxPrintReceipt);
                flxPcbAbort = new PcbAbortDelegate(PcbAbort);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_ABORT, flxPcbAbort);
                flxSetCarddata = new SetCarddataDelegate(SetCardData);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_SET_CARDDATA, flxSetCarddata);
                flxGetBinaryReceipt = new GetBinaryReceiptDelegate(GetBinaryReceipt);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_GET_BINARY_RECEIPT, flxGetBinaryReceipt);
                flxPcbVerSigConfirm = new PcbVerSigConfirmDelegate(PcbVerSigConfirm);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_VERSIGCONFIRM, flxPcbVerSigConfirm);
                flxPcbAdviceFlag = new PcbAdviceFlagDelegate(PcbAdviceFlag);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_ADVICEFLAG, flxPcbAdviceFlag);
                flxPcbMenu = new PcbMenuDelegate(PcbMenu);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_MENU, flxPcbMenu);
                flxPutToken = new PcbPutTokenDelegate(PutToken);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_PUT_TOKEN, flxPutToken);
                flxGetToken = new PcbGetTokenDelegate(GetToken);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_GET_TOKEN, flxGetToken);
                flxPutScanBarcode = new PcbPutScanBarCode(PutScanBarcode);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_PUT_SCAN_BAR_CODE, flxPutScanBarcode);
                flxEarlyStanPan = new EarlyStanPanDelegate(EarlyStanPan);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_EARLY_STAN_PAN, flxEarlyStanPan);
                flxPcbStopList = new PcbStopListDelegate(PcbStopList);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_STOPLIST, flxPcbStopList);
                flxPcbMenuResult = new PcbMenuResultDelegate(PcbMenuResult);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_MENURESULT, flxPcbMenuResult);
                flxPcbBreakIP = new PcbBreakIPDelegate(PcbBreakIP);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_BREAK_IP, flxPcbBreakIP);
                flxPcbSetExtendedAmount = new PcbSetExtendedAmountDelegate(SetExtendedAmount);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_SET_EXTENDED_AMOUNT, flxPcbSetExtendedAmount);
                flxPreResult = new PreResultDelegate(PreResult);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_PRE_RESULT, flxPreResult);
                // This replaces the delegate built from a DLL export earlier in this method with a
                // managed callback, which is then registered with the driver.
                flxPcbGetExtendedAmount = new FlxPcbGetExtendedAmount(GetExtendedAmount);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_GET_EXTENDED_AMOUNT, flxPcbGetExtendedAmount);
                flxPcbHostAdvice = new PcbHostAdviceDelegate(PcbHostAdvice);
                flxInitCallback(FLX_CALLBACK.FLX_CALLBACK_HOSTADVICE, flxPcbHostAdvice);
                // Reached only when every load, lookup and registration above succeeded.
                FlexDriverInitialisedCorrectly = true;
            }
            catch (Exception e)
            {
                // The exception text, source and stack trace are logged together so the failing
                // step can be found.
                Logger.DoLog("Flexdriver initialisation error (" + e.Message + ")(" + e.Source + ")(" + e.StackTrace + ")", PosID, TraceType.Default);
                FlexDriverInitialisedCorrectly = false;
            }
        }


        /// <summary>
        /// Every delegate below is declared StdCall to match the driver's stdcall exports. BStr
        /// parameters are marshalled as COM BSTR strings, and SafeArray parameters as COM safe
        /// arrays of bytes. ref parameters let the callee write a result back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void EarlyStanPanDelegate([MarshalAs(UnmanagedType.BStr)] String data);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void GetBinaryReceiptDelegate([MarshalAs(UnmanagedType.BStr)] String receipt);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbAbortDelegate(ref FLX_ABORT_CMD abort);  

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbMenuDelegate(char command, int timeout, char lines, [MarshalAs(UnmanagedType.BStr)] String cLines);

		/// <summary>
		/// The driver passes the token as a byte safe array; GetToken stores it base64-encoded in
		/// cr.TokenData.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void PcbGetTokenDelegate(Int32 TokenLength, [MarshalAs(UnmanagedType.SafeArray)] ref Byte[] TokenData, [MarshalAs(UnmanagedType.BStr)] String TokenID, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void PcbPutTokenDelegate(ref Int32 TokenLength, [MarshalAs(UnmanagedType.SafeArray)] ref Byte[] TokenData);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbMenuResultDelegate(ref Int32 rc, ref Int32 res);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbBreakIPDelegate(Int32 sync, ref Int32 rc); 

        /// <summary>
        /// Both the length and the barcode are ref parameters, so PutScanBarcode can hand the
        /// barcode from the card request back to the driver.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbPutScanBarCode(ref int ScanBarCodeLength, [MarshalAs(UnmanagedType.BStr)] ref String ScanBarCode, ref int rc);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbSetAmountDelegate(ref uint amount);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbStopListDelegate([MarshalAs(UnmanagedType.BStr)] ref String code, ref int rc);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbVerSigConfirmDelegate(ref FLX_SIGNATURE rc);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PreResultDelegate(PRERESULT_RETURN_VALUES result, ref int rc);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbHostAdviceDelegate(char tag, [MarshalAs(UnmanagedType.BStr)] String text);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PrintReceiptDelegate(int receipt_status, [MarshalAs(UnmanagedType.BStr)] String data, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void PcbAdviceFlagDelegate();

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void SetCarddataDelegate([MarshalAs(UnmanagedType.BStr)] String cPan, FLX_CARDTYPE cardtype, ref FLX_CARDNUMBER_CMD rc);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void PcbSetExtendedAmountDelegate(ref uint value, FLX_AMOUNT_TYPE type, ref FLX_CURR_CODES currencyCode); 
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void FlxPcbAdviceLog(int length, ref char advicelog);
        
        /// <summary>
        /// Returns a pointer to a BSTR that RunOpen reads with Marshal.PtrToStringBSTR. The error
        /// code comes back through the ref parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate IntPtr FlxTerminalProperties(FLX_PROPSCOMMAND command, ref TerminalPropertiesData str, uint length, ref uint error); 
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate RETURN_VALUES FlxAdministration(FLX_ADMIN_FUNCTION func, ref uint error);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate RETURN_VALUES FlxCardTransaction(FLX_TRANSTYPE transactionType, uint amount, FLX_CURR_CODES currencyCode, FLX_MERCHANT_INITIATIVE merchantInitiative, uint refno, ref uint error);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate RETURN_VALUES FlxIdleIPforwarding(int syncronize, ref int error); 
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int FlxKillCOMPortConnection(String ip_addr, String terminal_ident, int to_do);
        
        /// <summary>
        /// The STAN is passed by reference and the result area as a raw pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate RETURN_VALUES FlxGetDCProperties(int command, ref STAN refStan, IntPtr dc_res);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int FlxGetSetExtendedEcrFunctions(byte command, ref int value); 
        
        /// <summary>
        /// The callback is passed as a Delegate; the marshaller turns it into a native function
        /// pointer for the driver.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void FlxInitCallback(FLX_CALLBACK methodId, Delegate del);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void FlxPcbTimer(uint remain);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void FlxPcbGetExtendedAmount(ref uint value, FLX_AMOUNT_TYPE type, ref FLX_CURR_CODES currencyCode); 

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void FlxSetTrace(FLX_TRACE_LEVEL level); 
        
        /// <summary>
        /// connectDevice calls this twice: first with 5 and the trace log folder, then with 1, the
        /// COM port or IP address, and the baud rate or TCP port.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate RETURN_VALUES SetConfigurationDelegate(int dummy, int comType, String port, int baud);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate CONNECT_RETURN_VALUES FlxClose();

		/// <summary>
		/// RunConnect calls this with 0x04.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate CONNECT_RETURN_VALUES FlxConnect(int dummy);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate CONNECT_RETURN_VALUES FlxDisconnect();

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate CONNECT_RETURN_VALUES FlxOpen();
        #endregion

        #region public methods

        /// <summary>
        /// Public because its target, DisplayStatus, is a public method.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DisplayStatusDelegate([MarshalAs(UnmanagedType.BStr)] String cStat, int line);

        /// <summary>
        /// Returns the shared CardResponse object itself, so later requests change what callers see
        /// through it.
        /// </summary>
        public CardResponse getCardResponse()
        {
            return cr;
        }

        public string getServerIP()
        {
            return ServerIP;
        }

        public int getRequestPort()
        {
            return RequestPort;
        }

        #region PortSurveillance
        /// <summary>
        /// Set at the end of RegisterCallBacks. It stays false for FOS5, where RegisterCallBacks is
        /// not called.
        /// </summary>
        public bool FlexDriverInitialisedCorrectly = false;
        /// <summary>
        /// Runs once a second until the thread is aborted. While a COM port name is configured and
        /// the type is RS232, it compares the name case-insensitively with the system's port list
        /// (for example "com3" matches "COM3"). If the port is missing, it sends an SNMP trap.
        /// Because the check repeats every second, a trap goes out each second for as long as the
        /// port is missing.
        /// </summary>
        void PortSurveillance()
        {
            while (true)
            {
                if (ComPortOrIPAddress != null)
                {
                    // The port list is read on every pass, so unplugging and replugging a USB
                    // serial adapter shows up within about a second.
                    string[] SerialPorts = SerialPort.GetPortNames();

                    // For Ethernet connections only the port list is read; no check or trap
                    // follows.
                    if (RS232orTCPIP == COM_TYPE.RS232_COMM)
                    {
                        PortSurveillanceTerminalConnected = false;
                        foreach (string item in SerialPorts)
                        {
                            if (ComPortOrIPAddress.Equals(item, StringComparison.OrdinalIgnoreCase))
                            {
                                PortSurveillanceTerminalConnected = true;
                            }
                        }
                        if (!PortSurveillanceTerminalConnected)
                        {
                            // When SNMPIP holds exactly this marker string, no trap is sent even
                            // though the port is missing.
                            if (SNMPIP.Equals("GARDEREN"))
                            {
                            }
                            else
                            {
                                SendSNMPTrap(SNMPIP, SNMPOid);
                            }
                        }
                        else
                        {
                        }
                    }
                }
                // One-second polling interval.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Sends an SNMPv1 trap through SnmpSharpNet to IP on port 162 with the community "public".
        /// The trap carries one variable binding under OID, whose text names the POS ID and this
        /// machine's DNS host name. The sender address is a default IpAddress.
        /// </summary>
        void SendSNMPTrap(string IP, string OID)
        {
            TrapAgent myAgent = new TrapAgent();

            // Create a collection of type VbCollection. This will contain information 
            // for the trap. Remember Trap Pdu is defined in terms of varbinds.
            VbCollection col = new VbCollection();
            // The single variable binding is built from OID and an octet string containing the
            // disconnect message.
            col.Add(new Oid(OID),
                new OctetString("Terminal disconnected from " + PosID + " - IP:  - DNS Name: " + Dns.GetHostName()));
            //At this point the trap is ready to send. Send the trap using SendV1Trap();
            myAgent.SendV1Trap(new IpAddress(IP),
                162,
                "public",
                new Oid(OID),
                new IpAddress(),
                3,
                0,
                13432,
                col);
        }

        #endregion

        #region Serviceresponses

        public int getDevicePort()
        {
            return DevicePort;
        }

        public void setDevicePort(int p)
        {
            DevicePort = p;
        }

        /// <summary>
        /// Used by OpenTcpListener and, for standalone or localhost setups, by
        /// OpenDeviceConnection; it must parse as an IP address.
        /// </summary>
        public void setServerIP(string ip)
        {
            ServerIP = ip;
            Logger.DoLog("ServerIP is: " + ip, PosID);
        }

        public void setNetworkTestOnly(bool t)
        {
            NetworkTestOnly = t;
            Logger.DoLog("NetworkTestOnly: " + t.ToString(), PosID);
        }

        public void setRequestPort(int p)
        {
            RequestPort = p;
        }

        /// <summary>
        /// Returns the same shared CardResponse as getCardResponse.
        /// </summary>
        public CardResponse getCardStaticRequest()
        {
            return (cr);
        }

        public ServiceResponse getServiceStaticRequest()
        {
            return (sr);
        }

        /// <summary>
        /// The catch covers a missing cParam (FOS5 instances), in which case the property access
        /// throws and "TERM_NOT_INIT" is returned; GetError and GetTerminalConnectionState below
        /// work the same way.
        /// </summary>
        public string GetSystemState()
        {
            try
            {
                return cParam.connect_result.ToString();
            }
            catch (Exception)
            {
                return ("TERM_NOT_INIT");
            }
        }

        public string GetError()
        {
            try
            {
                return cParam.error.ToString();
            }
            catch (Exception)
            {
                return ("TERM_NOT_INIT");
            }
        }

        public string GetTerminalConnectionState()
        {
            try
            {
                return cParam.terminalConnectionState.ToString();
            }
            catch (Exception)
            {
                return ("TERM_NOT_INIT");
            }
        }

        #endregion

        /// <summary>
        /// Starts the request listener on a named background thread; a failure to start is only
        /// logged.
        /// </summary>
        public void ReceiveData()
        {
            try
            {
                ReceiveDataThread = new Thread(ReceiveDataListener);
                ReceiveDataThread.Name = "ReceiveDataThread";
                ReceiveDataThread.Start();
            }
            catch (Exception e)
            {
                Logger.DoLog("ReceiveDataListener could not started: " + e.StackTrace + " " + e.Source + " " + e.Message, PosID);
            }
        }

        /// <summary>
        /// Returns true when the listener thread was aborted or was never started. It returns false
        /// only if Thread.Abort itself throws, for example on runtimes where thread abort is not
        /// supported.
        /// </summary>
        public bool StopReceiveData()
        {
            try
            {
                if (ReceiveDataThread != null)
                {
                    // Abort raises ThreadAbortException inside the listener, which may be blocked
                    // in AcceptSocket or Receive at that moment.
                    ReceiveDataThread.Abort();
                    Logger.DoLog("ReceiveDataThread aborted successfully", PosID);
                }
                else
                    Logger.DoLog("ReceiveDataThread was null", PosID);
                return true;
            }
            catch (Exception e)
            {
                Logger.DoLog("ReceiveDataThread could not be aborted: " + e.StackTrace + e.Source + e.Message, PosID);
                return false;
            }
        }

        /// <summary>
        /// Listener loop for the POS request connection. It blocks until a POS connects, then reads
        /// request after request. An abort request only sets flags so the running transaction can
        /// stop. Any other request starts a ProcessInput thread if no request is running or the
        /// running one finishes within one second; otherwise the POS gets a "declined" message. An
        /// empty read closes the listener and waits for a new connection.
        /// </summary>
        private void ReceiveDataListener()
        {
            // Blocks until the POS connects; the accepted socket is stored in the socket field.
            OpenTcpListener(RequestPort);
            Logger.DoLog("Open for requests on port: " + RequestPort, PosID);
            while (true)
            {
                string RequestData = ReceiveRequestData();
                // The verbatim pattern removes the two-character sequence backslash plus 'n', not
                // newline characters; for example, a request containing "a\nb" as literal text
                // becomes "ab".
                RequestData = RequestData.Replace(@"\n", "");
                if (RequestData.Length > 0)
                {
                    // Abort is detected by substring, so it is honoured whatever element carries
                    // the attribute.
                    if (RequestData.Contains(@"RequestType=""Abort"""))
                    {
                        Logger.DoLog("abort received", PosID);
                        // For PSAM only the flag is set; the driver learns of it the next time it
                        // polls PcbAbort, and RunCardTransaction skips the driver if it has not
                        // started yet.
                        if (IntegrationType == INTEGRATIONTYPE.PSAM)
                        {
                            abort_transaction_selected = 1;
                        }
                        else if (IntegrationType == INTEGRATIONTYPE.FOS5)
                        {
                            // ThreadTestCase is null when no FOS5 test is running; the resulting
                            // exception is caught and only logged.
                            try
                            {
                                ThreadTestCase.vAbortTest();
                                FOS5ReceiptPrinted = true;
                            }
                            catch (Exception)
                            {
                                Logger.DoLog("Could not cancel request (abort)", PosID);
                            }
                            // The FOS5 result is marked as aborted right away, whether or not the
                            // cancel call succeeded.
                            cr.OverallResult = EnumeratedValues.Aborted;
                        }
                        // In network-test mode the result is aborted directly, since no driver is
                        // involved; the flag also stops the remaining fake messages in
                        // processCardRequest.
                        if (NetworkTestOnly)
                        {
                            cr.OverallResult = EnumeratedValues.Aborted;
                        }
                    }
                    else
                    {
                        // Every non-abort request clears a previous abort, so a new transaction
                        // starts unaborted.
                        abort_transaction_selected = 0;
                        // The || short-circuits, so Join is only reached while a previous request
                        // is still flagged as running.
                        if (!inCardOrServiceRequest || ProcessInput.Join(1000)) // No current transaction is running, or the last one is just past its reply
                        {
                            inCardOrServiceRequest = true;
                            // The lambda captures this request's text. The flag is set before the
                            // thread starts, so a second request arriving immediately sees it.
                            ProcessInput = new Thread(() =>
                            {
                                // Device request numbering restarts at 1 for every POS request.
                                sequenceID = 1;
                                // Calling the ProcessInputData() method in thread any subsquent Device requests, 
                                // which happens within sales of financials, does not halt.
                                ProcessInputData(RequestData);
                                inCardOrServiceRequest = false;
                            });
                            ProcessInput.Start();
                        }
                        else // Another transaction is running
                        {
                            // The decline goes out on the request socket and does not touch the
                            // running transaction or its device connection.
                            SendRequestDataResponse(EnumeratedValues.XMLStart + "<Message>Already processing a former request. Your request is declined. Only abort on transactions allowed.</Message>");
                        }
                    }
                }
                else
                {
                    // An empty read means the POS closed the connection, the read failed or the
                    // input had no '>'. The listener is rebuilt and OpenTcpListener blocks until
                    // the POS connects again.
                    CloseTcpListener();
                    OpenTcpListener(RequestPort);
                }
            }
        }

        /// <summary>
        /// For PSAM outside network-test mode, it configures and connects the driver unless the
        /// connection is already OPEN or OPEN_NP. sr is set to Success only when the state is OPEN
        /// afterwards. RunConnect itself sets CONNECTED on success, so a fresh connect leaves sr at
        /// Failure here, and openDevice decides the final login result.
        /// </summary>
        public void connectDevice()
        {
            Logger.DoLog("ZALVOTRA version: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion, PosID);
            if (!NetworkTestOnly)
            {
                if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
                {
                    Logger.DoLog("connect_result: " + cParam.connect_result.ToString(), PosID);
                    Logger.DoLog("error: " + cParam.error.ToString(), PosID);
                    Logger.DoLog("terminalConnectionState: " + cParam.terminalConnectionState.ToString(), PosID);
                    // Skipping configuration when the terminal is already open avoids
                    // reconfiguring a live connection.
                    if (cParam.terminalConnectionState != CONNECTION_STATE.OPEN && cParam.terminalConnectionState != CONNECTION_STATE.OPEN_NP)
                    {
                        Logger.DoLog("IP address " + ComPortOrIPAddress + " and IP Port " + BAUDRATEorTCPIPPORT.ToString(), PosID);
                        Logger.DoLog("applying flxSetConfiguration(1, " + (int)RS232orTCPIP + ", " + ComPortOrIPAddress + ", " + BAUDRATEorTCPIPPORT + ")", PosID);
                        // The trace level must be set before the trace folder is configured and
                        // the connection is made.
                        flxSetTrace(TerminalTraceLevel);
                        // The trace folder has the form log\<yyyy-MM-dd>\<PosID>\ under
                        // StaticPath. CreateDirectory does nothing if the folder already exists.
                        string traceLogPath = EnumeratedValues.MapPath(EnumeratedValues.StaticPath + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\" + PosID + "\\");
                        Directory.CreateDirectory(traceLogPath);
                        // The trace folder is passed before the port configuration, and both calls
                        // precede RunConnect.
                        flxSetConfiguration(5, (int)RS232orTCPIP, traceLogPath, 0);
                        flxSetConfiguration(1, (int)RS232orTCPIP, ComPortOrIPAddress, BAUDRATEorTCPIPPORT);
                        Logger.DoLog("TerminalTraceLevel: " + TerminalTraceLevel, PosID);
                        // Starts as Failure so that only a confirmed OPEN state below turns it
                        // into Success.
                        sr.OverallResult = EnumeratedValues.Failure;
                        RunConnect();
                    }
                    // OPEN_NP does not count as success here, although it does in openDevice.
                    if (cParam.terminalConnectionState == CONNECTION_STATE.OPEN)
                    {
                        sr.OverallResult = EnumeratedValues.Success;
                    }
                }
            }
        }

        /// <summary>
        /// For PSAM it runs RunOpen when the state is DISCONNECTED or CONNECTED. It then reports
        /// Success for CONNECTED, OPEN or OPEN_NP and forces connect_result to CONNECT_OK, which is
        /// what ends the retry loop in DoLoginLoop. For FOS5 nothing is opened; the instance is
        /// simply marked open and successful.
        /// </summary>
        public void openDevice()
        {
            if (!NetworkTestOnly)
            {
                if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
                {
                    Logger.DoLog("connect_result: " + cParam.connect_result.ToString(), PosID);
                    Logger.DoLog("error: " + cParam.error.ToString(), PosID);
                    Logger.DoLog("terminalConnectionState: " + cParam.terminalConnectionState.ToString(), PosID);
                    // An already open terminal is not reopened; that state falls straight through
                    // to the success check.
                    if (cParam.terminalConnectionState == CONNECTION_STATE.DISCONNECTED || cParam.terminalConnectionState == CONNECTION_STATE.CONNECTED)
                    {
                        sr.OverallResult = EnumeratedValues.Failure;
                        RunOpen();
                    }
                    // CONNECTED counts as success here even if RunOpen did not reach OPEN.
                    if (cParam.terminalConnectionState == CONNECTION_STATE.CONNECTED || cParam.terminalConnectionState == CONNECTION_STATE.OPEN || cParam.terminalConnectionState == CONNECTION_STATE.OPEN_NP)
                    {
                        sr.OverallResult = EnumeratedValues.Success;
                        // Overwriting the driver's result with CONNECT_OK makes the login and
                        // logoff loops treat this attempt as finished.
                        cParam.connect_result = CONNECT_RETURN_VALUES.CONNECT_OK;
                    }
                }
                else if (IntegrationType.Equals(INTEGRATIONTYPE.FOS5))
                {
                    // FOS5 needs no open step, so the result is Success immediately; setting
                    // FOS5ReceiptPrinted keeps the FOS5 wait loop from blocking.
                    sr.OverallResult = EnumeratedValues.Success;
                    if (!FOS5DLLOpened)
                    {
                        if (RS232orTCPIP == COM_TYPE.RS232_COMM && EnableSNMP)
                        {
                        }
                    }
                    FOS5DLLOpened = true;
                    FOS5ReceiptPrinted = true;
                }
            }
        }

        /// <summary>
        /// PSAM only: calls the driver's disconnect and reports Success only if RunDisconnect moved
        /// the state to DISCONNECTED.
        /// </summary>
        public void disconnectDevice()
        {
            if (!NetworkTestOnly)
            {
                Logger.DoLog("disconnectDevice", PosID);
                if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
                {
                    sr.OverallResult = EnumeratedValues.Failure;
                    RunDisconnect();
                    if (cParam.terminalConnectionState == CONNECTION_STATE.DISCONNECTED)
                    {
                        sr.OverallResult = EnumeratedValues.Success;
                    }
                }
            }
        }

        /// <summary>
        /// PSAM only: calls the driver's close and reports Success only if the state ends as
        /// DISCONNECTED. FOS5 has no close step.
        /// </summary>
        public void closeDevice()
        {
            if (!NetworkTestOnly)
            {
                if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
                {
                    Logger.DoLog("unInitDevice", PosID);
                    sr.OverallResult = EnumeratedValues.Failure;
                    RunClose();
                    if (cParam.terminalConnectionState == CONNECTION_STATE.DISCONNECTED)
                    {
                        sr.OverallResult = EnumeratedValues.Success;
                    }
                    Logger.DoLog(cParam.terminalConnectionState.ToString(), PosID);
                }

                else if (IntegrationType.Equals(INTEGRATIONTYPE.FOS5))
                {
                }
            }
        }


        /// <summary>
        /// Parses ServerIP, which throws on an invalid address, and starts a new TcpListener on the
        /// given port. It then blocks in AcceptSocket until the POS connects. ReuseAddress lets the
        /// port be bound again right after CloseTcpListener stopped the previous listener. An
        /// accept failure is only logged, and socket keeps the unconnected socket created first.
        /// </summary>
        private void OpenTcpListener(Int32 RequestPort)
        {
            // The same ServerIP is the address the listener binds to.
            IPAddress ipAddress = IPAddress.Parse(ServerIP);
            socket = new System.Net.Sockets.Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // Each call builds a fresh listener, because CloseTcpListener stops and discards the
            // old one.
            tcpListener = new TcpListener(ipAddress, RequestPort);
            socket.ReceiveTimeout = RequestPortReceiveTimeout;
            socket.SendTimeout = RequestPortSendTimeout;
            tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            tcpListener.Start();
            Logger.DoLog("OpenTcpListener " + ipAddress + " " + RequestPort, PosID);
            try
            {
                // Replaces the socket created above with the connected POS socket; only this one
                // is used for reading and writing afterwards.
                socket = tcpListener.AcceptSocket();
            }
            catch (Exception e)
            {
                Logger.DoLog("Could not open TCP listener: " + e.StackTrace + " " + e.Message, PosID);
            }
            Logger.DoLog("Opened TCP listener", PosID);
        }

        /// <summary>
        /// Shuts down and closes the POS socket, then stops the listener; any exception, such as an
        /// already closed socket, is logged and the method still completes.
        /// </summary>
        public void CloseTcpListener()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                tcpListener.Stop();
                tcpListener = null;
            }
            catch (Exception e)
            {
                Logger.DoLog("Error when closing TCP listener: " + e.StackTrace + e.Source + e.Message, PosID);
            }
            Logger.DoLog("Closed TCP listener", PosID);
        }

        /// <summary>
        /// Only drops the reference; the listener and its socket are not stopped here.
        /// </summary>
        public void CloseTcpConnections()
        {
            Logger.DoLog("CloseTcpConnections", PosID);
            tcpListener = null;
        }

        /// <summary>
        /// Reads one request from the POS socket in chunks of ReceiveBufferSize until the data
        /// stops. It then cuts the text after the last '&gt;'. Text without any '&gt;' is logged
        /// and turned into "", and any socket exception sets the abort flag and also returns "". An
        /// empty result makes the listener loop reopen the connection.
        /// </summary>
        private string ReceiveRequestData()
        {
            string recv = "";
            if (socket != null)
            {
                if (socket.Connected)
                {
                    try
                    {
                        while (true)
                        {
                            // A fresh buffer of the socket's receive-buffer size is used for each
                            // chunk.
                            Byte[] data = new Byte[socket.ReceiveBufferSize];
                            Int32 bytes = socket.Receive(data);
                            if (bytes > 0)
                                recv += Encoding.UTF8.GetString(data, 0, bytes);
                            // && binds tighter than ||, so the loop ends when the peer closed (0
                            // bytes), or when a chunk did not fill the buffer and Poll sees
                            // nothing within 100,000 microseconds. For example, an 8 KB buffer and
                            // a 3 KB request give one Receive call, one 100 ms poll, then exit.
                            if (bytes == 0 || bytes < socket.ReceiveBufferSize && !socket.Poll(100000, SelectMode.SelectRead)) //exit when no more data arrives within 100 ms
                                break;
                        }

                        if (recv.Length != 0)
                        {
                            // Trailing text after the last '>' (for example "\r\n") is dropped, so
                            // "<A/>\r\n" becomes "<A/>".
                            if (recv.Contains(">"))
                            {
                                recv = recv.Substring(0, recv.LastIndexOf(">") + 1);
                            }
                            else
                            {
                                Logger.DoLog("ZALVOTRA received wrong input: " + recv, PosID);
                                recv = "";
                                Logger.DoLog("Continuing with data length = 0", PosID);
                            }
                            Logger.DoLog(string.Format("Received ({0}):\n{1}", RequestPort, recv), PosID, TraceType.XML);
                            
                        }
                    }
                    catch (Exception e)
                    {
                        // A lost POS connection aborts any running transaction, because PcbAbort
                        // and RunCardTransaction read this flag.
                        abort_transaction_selected = 1;
                        Logger.DoLog("Lost connection to POS. Transaction aborted. Try to restart POS." + e.StackTrace + " " + e.Message + " " + e.Source, PosID);
                        recv = "";
                    }
                }
            }
            return recv;
        }

        /// <summary>
        /// Sends a reply on the POS request socket. Accumulated device requests are appended, the
        /// optional length prefix is added and the text is encoded as ISO-8859-15. A send failure
        /// sets the abort flag.
        /// </summary>
        private void SendRequestDataResponse(string data)
        {
            // In accumulate mode the reply carries all the device requests collected during the
            // transaction after the response element.
            data += AccumulatedData;
            try
            {
                // The prefix is computed on the final text including the accumulated part, so its
                // count covers everything sent.
                data = CalcFourBytePrefix(data) + data;
                Logger.DoLog("Send:\n" + data, PosID, TraceType.XML);
                Encoding iso = Encoding.GetEncoding("ISO-8859-15");
                // ISO-8859-15 uses one byte per character, so the byte count from
                // CalcFourBytePrefix matches what is written.
                socket.Send(iso.GetBytes(data));
            }
            catch (Exception)
            {
                abort_transaction_selected = 1;
                Logger.DoLog("Could not send data response. Restart POS.", PosID);
            }
        }

        /// <summary>
        /// Returns "" when prefixing is off. Otherwise it returns the ISO-8859-15 byte length of
        /// data plus the four prefix bytes, zero-padded to four digits. For example, a 96-byte body
        /// gives 100 and "0100", and a 5-byte body gives 9 and "0009". Totals of 10000 or more
        /// produce five or more digits with no padding or cutting.
        /// </summary>
        private string CalcFourBytePrefix(string data)
        {
            if (!FourBytePrefix)
                return "";

            Encoding iso = Encoding.GetEncoding("ISO-8859-15");
            int numBytes = iso.GetByteCount(data);
            // The four prefix bytes count toward the length they announce.
            numBytes += 4;
            string numBytesAsStr = "";
            // Manual zero-padding; it is equivalent to numBytes.ToString("D4") for values below
            // 10000.
            if (numBytes < 10)
                numBytesAsStr = "000" + numBytes.ToString();
            else if (numBytes < 100)
                numBytesAsStr = "00" + numBytes.ToString();
            else if (numBytes < 1000)
                numBytesAsStr = "0" + numBytes.ToString();
            else
                numBytesAsStr = numBytes.ToString();
            return (numBytesAsStr);
        }

        /// <summary>
        /// Runs one POS request on its own thread. It opens the device connection back to the POS,
        /// resets per-request state, parses and executes the request through ProcessRequest, waits
        /// for FOS5 completion when needed, then sends the card or service XML reply and closes the
        /// device connection. An unrecognised root element gets no reply at all.
        /// </summary>
        public void ProcessInputData(string data)
        {
            // The device connection must exist before processing, because driver callbacks and
            // FOS5 events send display, print and confirmation requests through it during the
            // transaction.
            OpenDeviceConnection();
            // Resetting these two makes the FOS5 wait loops below wait only for a test case
            // started by this request.
            FOS5ReceiptPrinted = false;
            ThreadTestCase = null;
            bool IsXMLData = true;
            if (IsXMLData)
            {
                // The attribute is read from anywhere in the request; only the exact value "1"
                // turns accumulation on.
                AccumulateData = ParseHelper.ReadPropertyValue("AccumulateData", data).Equals("1");
                // Both responses start as Failure so that only an explicit success path reports
                // Success.
                cr.clearData();
                cr.OverallResult = EnumeratedValues.Failure;
                sr.clearData();
                sr.OverallResult = EnumeratedValues.Failure;
                // Returns the root element name, which decides which response object is serialised
                // below.
                string commandType = ProcessRequest(data);
                string response = "";
                if (commandType.Equals(EnumeratedValues.CardRequest))
                {
                    if (NetworkTestOnly)
                    {
                        if (cr.OverallResult != EnumeratedValues.Aborted)
                            cr.OverallResult = EnumeratedValues.Success;
                    }
                    if (IntegrationType == INTEGRATIONTYPE.FOS5)
                    {
                        // Polls every 5 ms until an FOS5 end event, an abort or a service branch
                        // sets FOS5ReceiptPrinted. With no test case started, ThreadTestCase stays
                        // null and the loop exits immediately.
                        while (!FOS5ReceiptPrinted && ThreadTestCase != null)
                        {
                            Thread.Sleep(5);
                        }
                        if (RS232orTCPIP == COM_TYPE.RS232_COMM && EnableSNMP)
                        {
                            Thread tmpSLVTestThread = new Thread(() =>
                            {
                                Thread.Sleep(10000);
                            });
                            tmpSLVTestThread.Start();
                        }
                    }
                    // The response is built before clearing, because cr is shared and reused by
                    // the next request.
                    response = cr.BuildXMLResponse();
                    cr.clearData();
                }
                else if (commandType.Equals(EnumeratedValues.ServiceRequest))
                {
                    if (NetworkTestOnly)
                    {
                        sr.OverallResult = EnumeratedValues.Success;
                    }
                    // requestID was last written by the parse step or by the most recent device
                    // reply, since parseXMLDeviceResponse overwrites it too.
                    sr.RequestID = requestID;
                    if (IntegrationType == INTEGRATIONTYPE.FOS5)
                    {
                        while (!FOS5ReceiptPrinted && ThreadTestCase != null)
                        {
                            Thread.Sleep(5);
                        }
                    }
                    response = sr.BuildXMLResponse();
                    sr.clearData();
                }
                else
                {
                    // Neither card nor service request: the device connection is closed and the
                    // POS gets no reply.
                    CloseDeviceConnection();
                    return;
                }
                SendRequestDataResponse(response);
            }
            else
            {
                SendRequestDataResponse(EnumeratedValues.XMLStart + "<Message>Invalid XML request</Message>");
            }
            // Accumulation state is cleared here so the next request starts with an empty buffer.
            AccumulateData = false;
            AccumulatedData = "";
            CloseDeviceConnection();
        }

        /// <summary>
        /// Handles each reply the POS sends on the device connection; SendDeviceData calls it right
        /// after reading. GetConfirmation replies feed the signature check, GetKeyInput replies
        /// supply the offline authorisation code, and GetMenu replies are only logged. Anything
        /// else is ignored.
        /// </summary>
        private void ProcessResponseData(string data)
        {
            // Response from POS handled
            if (data != null)
            {
                if (data.Contains(@"RequestType=""GetConfirmation"""))
                {
                    Logger.DoLog(data, PosID, TraceType.XML);
                    DeviceRequest dr = new DeviceRequest("GetConfirmation");
                    parseXMLDeviceResponse(data, dr);
                    Logger.DoLog("RequestType: " + dr.RequestType, PosID);
                    
                    // Stored for PcbVerSigConfirm, which compares it with "Y" in its state 2.
                    merchantEvaluation = ParseHelper.ReadXMLValue("Value", data);
                    if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
                    {
                        // Only while PcbVerSigConfirm is running does a confirmation advance the
                        // signature check to state 2; the next driver poll then reports the
                        // merchant's answer.
                        if (InVerSigConfirm)
                            cParam.verifySignatureRunning = 2;
                        Logger.DoLog("merchantEvaluation: " + merchantEvaluation + " " + cParam.verifySignatureRunning, PosID);
                    }
                }
                else if (data.Contains(@"RequestType=""GetKeyInput"""))
                {
                    // The key input gets a ",00" suffix; an empty value becomes six spaces plus
                    // ",00". For example, "123456" becomes "123456,00".
                    string amt = ParseHelper.ReadXMLValue("Value", data);
                    if (amt.Length > 0)
                        amt = amt + ",00";
                    else
                        amt = "      ,00";
                    Logger.DoLog("GetKeyInput: " + amt, PosID);
                    // The code is stored only for PSAM in offline mode (forced globally or by the
                    // request's ForcedCapability), which is when PcbStopList hands it to the
                    // driver.
                    if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM) && (ForceOfflineOn || cr.ForcedCapability.Equals(EnumeratedValues.OFFLINE, StringComparison.OrdinalIgnoreCase)))
                        cParam.authorizationCode = amt;
                }
                else if (data.Contains(@"RequestType=""GetMenu"""))
                {
                    string menuResult = ParseHelper.ReadXMLValue("Value", data);
                    Logger.DoLog("GetMenu: " + menuResult, PosID);
                    // An AdminMenu choice is used by processServiceRequest from SendDeviceData's
                    // return value, not here.
                    if (sr.RequestType.Equals(EnumeratedValues.AdminMenu))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Only the exact strings "IP" and "RS232" change the type. Anything else leaves the
        /// previous type in place and records SubCode 3 in cr.
        /// </summary>
        public void setComType(string str)
        {
            if (str == "IP")
                RS232orTCPIP = COM_TYPE.ETHERNET_COMM;
            else if (str == "RS232")
                RS232orTCPIP = COM_TYPE.RS232_COMM;
            else
            {
                // cr is cleared at the start of each request, so this SubCode only reaches a reply
                // if set during a request.
                cr.SubCode = 3;
                cr.SubCodeMessage = "Unknown ComType.";
            }
            Logger.DoLog("ComType: " + RS232orTCPIP, PosID);
        }

        public string getComPortOrIPAddress()
        {
            return ComPortOrIPAddress;
        }

        public void setComPortOrIPAddress(string p)
        {
            ComPortOrIPAddress = p;
            Logger.DoLog("ComPortOrIPAddress: " + p, PosID);
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for non-numeric text; there is no catch here, so
        /// the caller receives the exception.
        /// </summary>
        public void setBAUDRATEorTCPIPPORT(string p)
        {
            BAUDRATEorTCPIPPORT = Convert.ToInt32(p);
            Logger.DoLog("BAUDRATEorTCPIPPORT: " + p, PosID);
        }

        /// <summary>
        /// Builds the InitTermResponse reply: request type, POS ID, the current service result, and
        /// both port numbers.
        /// </summary>
        public string BuildXMLResponse()
        {
            string response = "";
            response += EnumeratedValues.XMLStart;
            response += "<InitTermResponse " +
                "RequestType=\"" + RequestType +
                "\" PosID=\"" + PosID +
                "\" OverallResult=\"" + sr.OverallResult + "\">";
            response += "<RequestPort>" + RequestPort + "</RequestPort>";
            response += "<DevicePort>" + DevicePort + "</DevicePort>";
            response += "</InitTermResponse>";
            return response;
        }

        /// <summary>
        /// Determines the root element, then parses and executes card or service requests. A POS ID
        /// that differs from this instance's ID declines the request with SubCode 40 before any
        /// terminal work starts. An exception during execution becomes SubCode 22 for card requests
        /// or 41 for service requests. The command type is returned so the caller knows which
        /// response to build.
        /// </summary>
        public string ProcessRequest(string inputXML)
        {
            // Any root element other than a card or service request falls through unchanged and is
            // returned as is.
            string commandType = readCommand(inputXML); // intial handling of xml, i.e. parse cardrequest , servicerequest or other         
            if (commandType.Equals(EnumeratedValues.CardRequest))
            {
                parseXMLCardRequest(inputXML);
                // An ordinal string comparison, so "POS1" and "pos1" count as different POS IDs.
                if (PosID != cr.PosID)
                {
                    cr.SubCode = 40;
                    cr.SubCodeMessage = "Transaction declined by ZALVOTRA. POS ID differs from terminal instance POS ID. Instance POS ID: " + PosID + " CardRequest PosID: " + cr.PosID;
                    Logger.DoLog("SubCodeMessage: " + cr.SubCodeMessage, PosID);
                }
                else
                {
                    try
                    {
                        processCardRequest(inputXML);
                    }
                    catch (Exception e)
                    {
                        // Any exception from the card path, including from the driver wrappers, is
                        // reported as SubCode 22.
                        cr.SubCode = 22;
                        cr.SubCodeMessage = "Error in XML";
                        Logger.DoLog("Error in XML: " + e.StackTrace + " " + e.Source + " " + e.Message, PosID);
                    }
                }
            }
            else if (commandType.Equals(EnumeratedValues.ServiceRequest))
            {
                parseXMLServiceRequest(inputXML);
                if (PosID != sr.PosID)
                {
                    sr.SubCode = 40;
                    sr.SubCodeMessage = "Transaction declined by ZALVOTRA. POS ID differs from terminal instance POS ID. Instance POS ID: " + PosID + " CardRequest PosID: " + sr.PosID;
                    Logger.DoLog("SubCodeMessage1: " + sr.SubCodeMessage, PosID);
                }
                else
                {
                    try
                    {
                        processServiceRequest(inputXML);
                    }
                    catch (Exception e)
                    {
                        sr.SubCode = 41;
                        sr.SubCodeMessage = "Error in XML";
                        Logger.DoLog("SubCodeMessage2: " + sr.SubCodeMessage + e.Message + e.Source + e.StackTrace, PosID);
                    }
                }
            }
            return commandType;
        }

        /// <summary>
        /// Dispatches a service request on its RequestType. Reconciliation runs admin command 1;
        /// Diagnosis copies configuration and terminal properties into sr; Login and Logoff run the
        /// retry loops; AdminFunction and AdminMenu run a numbered admin command; the two toggles
        /// flip forced signature or forced offline mode; GetPreviousResult searches today's logs.
        /// Any other type goes to processAdminToolRequest.
        /// </summary>
        private void processServiceRequest(string inputXML)
        {
            // Success is set after the admin call, whatever result RunAdministration wrote into
            // sr.
            if (sr.RequestType.Equals(EnumeratedValues.Reconciliation))
            {
                DoAdminFunction("1", null, sr);
                sr.OverallResult = EnumeratedValues.Success;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.Diagnosis)) // status request, aka diagnosis -> the ServiceResponse
            {
                // Diagnosis reports this instance's settings and state and does not talk to the
                // terminal.
                sr.OverallResult = EnumeratedValues.Success;
                sr.SystemState = GetSystemState();
                sr.Error = GetError();
                sr.TerminalConnectionState = GetTerminalConnectionState();
                sr.SendAdviceFlag = SendAdviceFlag;
                sr.SendGetCardConfirmation = SendGetCardConfirmation;
                sr.AskForAuthCode = AskForAuthCode;
                sr.TerminalTraceLevel = TerminalTraceLevel;
                sr.DailyLog = Logger.DailyLog;
                sr.LogCleanUpAfterDays = Logger.LogCleanUpAfterDays;
                sr.ForceSignatureOn = ForceSignatureOn;
                sr.ForceOfflineOn = ForceOfflineOn;
                sr.EnableSNMP = EnableSNMP;
                sr.SNMPIP = SNMPIP;
                sr.SNMPOid = SNMPOid;
                sr.inCardOrServiceRequest = inCardOrServiceRequest;
                sr.ComType = RS232orTCPIP.ToString();
                sr.ComPortOrIPAddress = ComPortOrIPAddress;
                sr.BAUDRATEorTCPIPPORT = BAUDRATEorTCPIPPORT.ToString();
                sr.IntegrationType = IntegrationType;
                try
                {
                    // The properties come from the comma-separated TPROPS list read in RunOpen. If
                    // cParam or tprops is missing, or the list is shorter than 45 entries, the
                    // exception is swallowed and the fields assigned so far keep their values. For
                    // example, with 40 entries every field up to OTHER (from entries 38 and 39) is
                    // set, and the method stops at entry 40.
                    sr.TERMINALID = cParam.tprops[0];
                    sr.RECEIPTTYPE = cParam.tprops[1];
                    sr.GRATUITYMODEL = cParam.tprops[2];
                    sr.DCC = cParam.tprops[3];
                    sr.TOKEN = cParam.tprops[4];
                    sr.PREPAID = cParam.tprops[5];
                    sr.KEYENTRY = cParam.tprops[6];
                    sr.OFFLINE = cParam.tprops[7];
                    sr.IP_ROUTING = cParam.tprops[8];
                    sr.MERCHANTNUMBER = cParam.tprops[9];
                    sr.MERCHANTNAME = cParam.tprops[10];
                    sr.MERCHANTCITY = cParam.tprops[11];
                    sr.MERCHANTADDRESS = cParam.tprops[12];
                    sr.MERCHANTZIP = cParam.tprops[13];
                    sr.MERCHANTPHONE = cParam.tprops[14];
                    sr.MERCHANTBRN = cParam.tprops[15];
                    sr.FLXTRACELEVEL = cParam.tprops[16];
                    sr.LANGUAGE = cParam.tprops[17];
                    sr.VAT = cParam.tprops[18];
                    sr.USERINPUT = cParam.tprops[19];
                    sr.COUNTRYCODE = cParam.tprops[20];
                    sr.DEFAULTCURRENCY = cParam.tprops[21];
                    sr.CONTACTLESSFLAGS = cParam.tprops[22];
                    sr.TERMINALTYPE = cParam.tprops[23];
                    sr.DCCMARKUP = cParam.tprops[24];
                    sr.TCS = cParam.tprops[25];
                    sr.SOFTWARE_VERSION = cParam.tprops[26];
                    sr.CDP = cParam.tprops[27];
                    sr.PSAM_CDP = cParam.tprops[28];
                    sr.HARWARENAME = cParam.tprops[29];
                    sr.EIE = cParam.tprops[30];
                    sr.PSAM_EIE = cParam.tprops[31];
                    sr.ISSUER_ENVELOPE_NON_EMV_SIZE = cParam.tprops[32];
                    sr.ISSUER_ENVELOPE_EMV_SIZE = cParam.tprops[33];
                    sr.TOTAL_ISSUER_ENVELOPE_NON_EMV_SIZE = cParam.tprops[34];
                    sr.TOTAL_ISSUER_ENVELOPE_EMV_SIZE = cParam.tprops[35];
                    sr.ERECEIPTSCHEMES = cParam.tprops[36];
                    sr.PSAMVERSION = cParam.tprops[37];
                    sr.OTHER = cParam.tprops[38];
                    sr.OTHER += cParam.tprops[39];
                    sr.OTHER += cParam.tprops[40];
                    sr.OTHER += cParam.tprops[41];
                    sr.OTHER += cParam.tprops[42];
                    sr.OTHER += cParam.tprops[43];
                    sr.OTHER += cParam.tprops[44];
                }
                catch (Exception) { }
                // Setting the flag keeps the FOS5 wait loop in ProcessInputData from blocking for
                // requests that start no test case.
                FOS5ReceiptPrinted = true;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.Login))
            {
                DoLoginLoop();
                FOS5ReceiptPrinted = true;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.Logoff))
            {
                DoLogoffLoop();
                FOS5ReceiptPrinted = true;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.AdminFunction))
            {
                // The command is the raw text between the AdminCommand tags; for example
                // "<AdminCommand>12</AdminCommand>" gives "12". A missing tag makes Substring
                // throw, which ProcessRequest turns into SubCode 41.
                int start = inputXML.IndexOf("<AdminCommand>") + "<AdminCommand>".Length;
                String selectedMenuItem = inputXML.Substring(start, inputXML.IndexOf("</AdminCommand>") - start);
                Logger.DoLog("\n" + selectedMenuItem + "\n", PosID);
                // "0" means no selection; sr then keeps its initial Failure result.
                if (selectedMenuItem != "0")
                {
                    DoAdminFunction(selectedMenuItem, inputXML, sr);
                }
            }
            else if (sr.RequestType.Equals(EnumeratedValues.SignatureOnOff))
            {
                // Each request flips the setting, so two requests in a row restore the original
                // state. The new state is reported back as "On" or "Off".
                if (!ForceSignatureOn)
                {
                    ForceSignatureOn = true;
                    sr.ForceSignatureCurrentStatus = "On";
                }
                else
                {
                    ForceSignatureOn = false;
                    sr.ForceSignatureCurrentStatus = "Off";
                }
                sr.OverallResult = EnumeratedValues.Success;
                FOS5ReceiptPrinted = true;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.OfflineOnOff))
            {
                try
                {
                    if (!ForceOfflineOn)
                    {
                        ForceOfflineOn = true;
                        sr.ForceOfflineOnOffCurrentStatus = "On";
                    }
                    else
                    {
                        ForceOfflineOn = false;
                        sr.ForceOfflineOnOffCurrentStatus = "Off";
                    }
                }
                catch (Exception e)
                {
                    Logger.DoLog("Random value " + e.Source + e.StackTrace + e.Message, PosID);
                }
                sr.OverallResult = EnumeratedValues.Success;
                FOS5ReceiptPrinted = true;
            }
            else if (sr.RequestType.Equals(EnumeratedValues.AdminMenu))
            {
                // Asks the POS to show the admin menu over the device connection and uses the
                // returned Value as the command number. In accumulate mode, or when the POS does
                // not answer, the value is "", which DoAdminFunction reports as
                // UnsupportedCommand.
                DeviceRequest dr = new DeviceRequest("GetMenu");
                dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                string response = SendDeviceData(dr.BuildXMLRequestGetMenu(DefaultLanguage, PosID));
                // The reply text comes straight from SendDeviceData.
                string selectedMenuItem = ParseHelper.ReadXMLValue("Value", response);
                if (selectedMenuItem != "0")
                {
                    DoAdminFunction(selectedMenuItem, inputXML, sr);
                }
            }
            else if (sr.RequestType.Equals(EnumeratedValues.GetPreviousResult))
            {
                // Details are cleared first, so a search that finds nothing returns empty details
                // with OverallResult NoData.
                sr.ResponseDetails = "";
                sr.TransactionID = ParseHelper.ReadPropertyValue("TransactionID", inputXML);
                GetPreviousResult(sr.TransactionID, sr);
                FOS5ReceiptPrinted = true;
            }
            else
            {
                // Every RequestType not matched above is handed to processAdminToolRequest with
                // the full request XML.
                processAdminToolRequest(inputXML);
            }
        }

        /// <summary>
        /// PSAM logoff with at most two attempts. connect_result is preset to a non-OK value so the
        /// loop runs at least once. Each attempt logs off; if that fails, it logs in again and
        /// marks the result as Failure. The loop stops early on a timeout or data-link error and
        /// ends once connect_result is CONNECT_OK. FOS5 needs no logoff and reports Success.
        /// </summary>
        public void DoLogoffLoop()
        {
            if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
            {
                int counter = 0;
                // Any value other than CONNECT_OK works here; it only forces the first pass
                // through the loop.
                cParam.connect_result = CONNECT_RETURN_VALUES.CONNECT_COMPORTINITFAILURE;
                while (counter < 2 && !cParam.connect_result.Equals(CONNECT_RETURN_VALUES.CONNECT_OK))
                {
                    counter++;
                    DoLogoff();
                    if (!CheckCParamResultCanRecoverFromError())
                        break;
                    // After a failed logoff, DoLogin reconnects. Its openDevice call can set
                    // connect_result to CONNECT_OK, which ends the loop with sr still at Failure.
                    if (!sr.OverallResult.Equals(EnumeratedValues.Success))
                    {
                        DoLogin();
                        sr.OverallResult = EnumeratedValues.Failure;
                    }
                    if (!CheckCParamResultCanRecoverFromError())
                        break;
                    Logger.DoLog("logoff counter: " + counter, PosID);
                }
            }
            else
            {
                sr.OverallResult = EnumeratedValues.Success;
            }
        }

        /// <summary>
        /// Returns false, and marks sr as Failure, when the last driver result was a communication
        /// timeout or a data-link error. The login and logoff loops stop retrying in those two
        /// cases.
        /// </summary>
        private bool CheckCParamResultCanRecoverFromError()
        {
            if (cParam.connect_result.Equals(CONNECT_RETURN_VALUES.TIMEOUT_IN_COMMUNICATION) ||
                    cParam.connect_result.Equals(CONNECT_RETURN_VALUES.DATA_LINK_ERROR))
            {
                sr.OverallResult = EnumeratedValues.Failure;
                return false;
            }
            return true;
        }

        /// <summary>
        /// PSAM login with at most two attempts, mirroring DoLogoffLoop. A successful DoLogin ends
        /// the loop because openDevice sets connect_result to CONNECT_OK. If the login fails, a
        /// logoff resets the connection before the second try. FOS5 calls DoLogin once.
        /// </summary>
        public void DoLoginLoop()
        {
            if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
            {
                int counter = 0;
                cParam.connect_result = CONNECT_RETURN_VALUES.CONNECT_COMPORTINITFAILURE;
                while (counter < 2 && !cParam.connect_result.Equals(CONNECT_RETURN_VALUES.CONNECT_OK))
                {
                    counter++;
                    DoLogin();
                    if (!CheckCParamResultCanRecoverFromError())
                        break;
                    // For example: the first login fails with a non-communication error, the
                    // logoff cleans up, the counter is 1, and the loop tries the login once more.
                    if (!sr.OverallResult.Equals(EnumeratedValues.Success))
                    {
                        DoLogoff();
                        sr.OverallResult = EnumeratedValues.Failure;
                    }
                    if (!CheckCParamResultCanRecoverFromError())
                        break;
                    Logger.DoLog("login counter: " + counter, PosID);
                }
            }
            else if (IntegrationType.Equals(INTEGRATIONTYPE.FOS5))
            {
                DoLogin();
            }
        }

        /// <summary>
        /// Closes the device, then disconnects it, but only for PSAM and only if the close did not
        /// end in a timeout or data-link error.
        /// </summary>
        public void DoLogoff()
        {
            closeDevice();
            Logger.DoLog("close device result: " + sr.OverallResult, PosID);
            // The disconnect is skipped after a communication failure, leaving the state for the
            // caller's retry logic.
            if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM) && CheckCParamResultCanRecoverFromError())
            {
                disconnectDevice();
                Logger.DoLog("disconnect device result: " + sr.OverallResult, PosID);
            }
        }

        /// <summary>
        /// For PSAM it connects first and returns on a timeout or data-link error without opening.
        /// Otherwise it opens the device, for PSAM and FOS5 alike, and starts idle IP forwarding.
        /// </summary>
        private void DoLogin()
        {
            if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
            {
                connectDevice();
                Logger.DoLog("connect device result: " + sr.OverallResult, PosID);
            }
            // This check repeats the integration-type test, so it only applies to PSAM.
            if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM) && !CheckCParamResultCanRecoverFromError())
            {
                Logger.DoLog("CheckCParamResult - connect device result: " + cParam.connect_result, PosID);
                return;
            }
            // openDevice decides the final login result.
            openDevice();
            startIdleIPforwarding();
            Logger.DoLog("open device result: " + sr.OverallResult, PosID);
        }

        /// <summary>
        /// Looks up an earlier transaction in today's log folder and all its subfolders. The first
        /// log file with a CardResponse or ServiceResponse carrying this TransactionID supplies the
        /// details and result, and its display and print device requests for that transaction are
        /// re-sent to the POS. If no folder exists for today, GetFiles throws, and ProcessRequest
        /// turns that into SubCode 41.
        /// </summary>
        public void GetPreviousResult(string transID, ServiceResponse ser)
        {
            Logger.DoLog("Get Previous Result started (" + transID + ")", PosID, TraceType.Default);
            Logger.DoLog("Get Previous Result started (" + transID + ")", PosID, TraceType.NoSearch);
            Logger.DoLog("Get Previous Result started (" + transID + ")", PosID, TraceType.XML);
            Logger.DoLog("TransID: " + transID, PosID, TraceType.NoSearch);
            ser.clearData();
            ser.TransactionID = transID;
            // NoData stays the result when no log file contains a matching response.
            ser.OverallResult = EnumeratedValues.NoData;

            string path = EnumeratedValues.MapPath(EnumeratedValues.StaticPath + "log\\");
            string[] logFiles;
            DateTime dateTimeToday = DateTime.Now;
            dateTimeToday = dateTimeToday.Date;
            // Only the folder for today's date is searched, so a transaction logged before
            // midnight is not found after it.
            logFiles = Directory.GetFiles(path + dateTimeToday.ToString("yyyy-MM-dd"), "*.log", SearchOption.AllDirectories);

            for (int i = 0; i < logFiles.Length; i++)
            {
                Logger.DoLog("file: " + logFiles[i], PosID, TraceType.NoSearch);
                string logText = null;
                int j = 0;
                // Reading is retried up to 100 times with 5 ms pauses (about half a second), for
                // files that cannot be opened right away.
                while ((logText == null) && (j < 100))
                {
                    try
                    {
                        StreamReader reader = new StreamReader(logFiles[i]);
                        logText = reader.ReadToEnd();
                        reader.Close();
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(5);
                        j++;
                    }
                }
                if (logText != null)
                {
                    Logger.DoLog("Log found", PosID, TraceType.NoSearch);
                    // Card responses are searched before service responses within each file.
                    string cardResponse = GetCorrectCardresponseOrServiceResponse(logText, transID);
                    if (cardResponse != null)
                    {
                        ser.ResponseDetails = cardResponse;
                        // The device requests are replayed before the result is returned, so the
                        // POS sees the earlier display messages and receipts again first.
                        SendPreviousDisplayMessagesAndReceipts(transID, logText);
                        ser.ResponseDetails = ser.ResponseDetails.Replace("<ResponseDetails>", "");
                        ser.ResponseDetails = ser.ResponseDetails.Replace("</ResponseDetails>", "");
                        // The previous outcome is copied from the found response's OverallResult
                        // attribute.
                        ser.OverallResult = ParseHelper.ReadPropertyValue("OverallResult", cardResponse);
                        break;
                    }
                }
                else
                {
                    Logger.DoLog("Log not found", PosID, TraceType.NoSearch);
                }
            }
            Logger.DoLog("Get Previous Result ended (" + transID + ")", PosID, TraceType.Default);
            Logger.DoLog("Get Previous Result ended (" + transID + ")", PosID, TraceType.NoSearch);
            Logger.DoLog("Get Previous Result ended (" + transID + ")", PosID, TraceType.XML);
        }

        /// <summary>
        /// Walks through every complete DeviceRequest element in the log text and re-sends those
        /// whose TransactionID attribute matches exactly. After each element, the loop cuts the
        /// text past its closing tag and continues with the rest.
        /// </summary>
        private void SendPreviousDisplayMessagesAndReceipts(string transID, string log)
        {
            // The loop ends when no opening or closing DeviceRequest tag remains in the rest of
            // the text.
            for (string logCpy = log; logCpy.Contains("<DeviceRequest ") && logCpy.Contains("</DeviceRequest>"); logCpy = logCpy.Substring(logCpy.IndexOf("</DeviceRequest>") + "</DeviceRequest>".Length))
            {
                int indexStart = logCpy.IndexOf("<DeviceRequest ");
                int indexEnd = logCpy.IndexOf("</DeviceRequest>", indexStart) + "</DeviceRequest>".Length;
                string subStr = logCpy.Substring(indexStart, indexEnd - indexStart);
                // An exact attribute match, so transaction "12" does not match "123".
                if (subStr.Contains(@"TransactionID=""" + transID + @""""))
                {
                    SendDeviceData(EnumeratedValues.XMLStart + subStr);
                }
            }
        }

        /// <summary>
        /// Returns the first complete CardResponse, or failing that the first ServiceResponse,
        /// whose text contains TransactionID="&lt;transID&gt;", or null when there is none. For
        /// example, transID "000000000123" searches for TransactionID="000000000123".
        /// </summary>
        private string GetCorrectCardresponseOrServiceResponse(string log, string transID)
        {
            string transactionIDAttribute = @"TransactionID=""" + transID + @"""";
            Logger.DoLog("Looking for: " + transactionIDAttribute, PosID, TraceType.NoSearch);
            string cardResponse = "";
            // Each pass takes the next CardResponse element and then cuts the text past it, so the
            // loop moves forward through the log.
            for (string logCpy = log; logCpy.Contains("<CardResponse") && logCpy.Contains("</CardResponse>"); )
            {
                int indexStart = logCpy.IndexOf("<CardResponse ");
                int indexEnd = logCpy.IndexOf("</CardResponse>", indexStart) + "</CardResponse>".Length;
                cardResponse = logCpy.Substring(indexStart, indexEnd - indexStart);
                if (cardResponse.Contains(transactionIDAttribute))
                {
                    return cardResponse;
                }
                Logger.DoLog("response: " + cardResponse.Length, PosID, TraceType.NoSearch);
                logCpy = logCpy.Substring(indexEnd);
            }
            // Service responses are searched only after all card responses in the same log text.
            for (string logCpy = log; logCpy.Contains("<ServiceResponse") && logCpy.Contains("</ServiceResponse>"); )
            {
                int indexStart = logCpy.IndexOf("<ServiceResponse ");
                int indexEnd = logCpy.IndexOf("</ServiceResponse>", indexStart) + "</ServiceResponse>".Length;
                cardResponse = logCpy.Substring(indexStart, indexEnd - indexStart);
                if (cardResponse.Contains(transactionIDAttribute))
                {
                    return cardResponse;
                }
                Logger.DoLog("response: " + cardResponse.Length, PosID, TraceType.NoSearch);
                logCpy = logCpy.Substring(indexEnd);
            }
            return null;
        }

        /// <summary>
        /// Maps a numeric admin command string to a driver or FOS5 operation. For PSAM, "1" to "47"
        /// each select an FLX_ADMIN_FUNCTION and call RunAdministration. A few commands first read
        /// ParameterN values from the request into cParam. For FOS5, only 1, 2, 3, 7, 11 and 13 are
        /// mapped to test cases. Any other string, including "", gives UnsupportedCommand.
        /// </summary>
        public void DoAdminFunction(String AdminCommand, string inputXML, ServiceResponse ser)
        {
            if (IntegrationType == INTEGRATIONTYPE.PSAM)
            {
                if (AdminCommand.Equals("1"))
                {
                    // cParam.admin_func is also read by PrintReceipt, which reformats receipts
                    // differently while the TPROPS CSV report runs.
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_ENDOFDAY;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("2"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_ENDOFDAYLOG;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("3"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_TERMINALREPORT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("4"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_TOTALS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("5"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_LOG;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("6"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_OLDLOG;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("7"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_LASTRECEIPT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("8"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_UNLOCK_RECEIPT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("9"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_CLOCKSYNCPBS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("10"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_CLOCKSYNCPOINT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("11"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_SENDLOG;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("12"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_CLEARDATASTORE;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("13"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADPROGRAM;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("14"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADPARAM;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("15"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADPAN;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("16"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADTLCMDB;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("17"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_RESTORETLCMDB;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("18"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_CONTRASTUP;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("19"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_CONTRASTDOWN;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("20"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_RESTARTTERMINAL;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("21"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_EJECTCARD;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("22"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_MSC;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("23"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_BACKLIGHT_ON;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("24"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_BACKLIGHT_OFF;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("25"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_NETWORK_REPORT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("26"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_RATES_REPORT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("27"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_GRATUITY_RECEIPT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("28"))
                {
                    try
                    {
                        // Convert.ToInt32 throws for an empty or non-numeric parameter, and the
                        // catch then reports Failure without calling the driver.
                        cParam.stan = Convert.ToInt32(ParseHelper.ReadXMLValue("Parameter1", inputXML));
                        cParam.file_id = Convert.ToInt32(ParseHelper.ReadXMLValue("Parameter2", inputXML));
                        cParam.file_type = Convert.ToInt32(ParseHelper.ReadXMLValue("Parameter3", inputXML));
                        cParam.psam_sub = Convert.ToInt32(ParseHelper.ReadXMLValue("Parameter4", inputXML));
                        cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_EXCLUDE_DATASTORE_RECORD_WITH_STAN;
                        RunAdministration(ser);
                    }
                    catch (Exception)
                    {
                        ser.OverallResult = EnumeratedValues.Failure;
                    }
                }
                else if (AdminCommand.Equals("29"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_ADVICEFORWARDING;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("30"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_FILE5STATUS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("31"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_RESERVED_FOR_OCX;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("32"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_PCT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("33"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_DOWNLOADDCCRATES;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("34"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_UPDATEPSAM;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("35"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_UPDATEFEETABLE;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("36"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_UPDATESALT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("37"))
                {
                    try
                    {
                        // A non-numeric Parameter1 is logged with its raw value and reported as
                        // Failure.
                        cParam.file_id = Convert.ToInt32(ParseHelper.ReadXMLValue("Parameter1", inputXML));
                        cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_GETADVICERECON;
                        RunAdministration(ser);
                    }
                    catch (Exception e)
                    {
                        Logger.DoLog("Admin 37 failed with parameter (" + ParseHelper.ReadXMLValue("Parameter1", inputXML) + "): " + e.StackTrace + e.Source + e.Message, PosID);
                        ser.OverallResult = EnumeratedValues.Failure;
                    }
                }
                else if (AdminCommand.Equals("38"))
                {
                    // The two parameters are joined with a comma; for example "1" and "42" give
                    // "1,42".
                    cParam.admin_params = ParseHelper.ReadXMLValue("Parameter1", inputXML) + "," + ParseHelper.ReadXMLValue("Parameter2", inputXML);
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("39"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_TCS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("40"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_REPORT_TPROPS_CVS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("41"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_PRINT;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("42"))
                {
                    // The target address is taken from Parameter1 as given, without checking it.
                    cParam.admin_ip_addr = ParseHelper.ReadXMLValue("Parameter1", inputXML);
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_SEND;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("43"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_EVENTLOG_DELETE;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("44"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_GETIP_SETTINGS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("45"))
                {
                    // Static settings join Parameter1 to Parameter6 as six comma-separated fields,
                    // for example "a,b,c,d,e,f".
                    if (ParseHelper.ReadXMLValue("Parameter1", inputXML) != "DHCP")
                    {
                        cParam.admin_params = ParseHelper.ReadXMLValue("Parameter1", inputXML) + ",";
                        cParam.admin_params += ParseHelper.ReadXMLValue("Parameter2", inputXML) + ",";
                        cParam.admin_params += ParseHelper.ReadXMLValue("Parameter3", inputXML) + ",";
                        cParam.admin_params += ParseHelper.ReadXMLValue("Parameter4", inputXML) + ",";
                        cParam.admin_params += ParseHelper.ReadXMLValue("Parameter5", inputXML) + ",";
                        cParam.admin_params += ParseHelper.ReadXMLValue("Parameter6", inputXML);
                    }
                    else
                    {
                        // DHCP sends the same six fields, all empty, so the driver receives the
                        // same comma count.
                        cParam.admin_params = ",,,,,";
                    }
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_SETIP_SETTINGS;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("46"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_DOWNLOAD_IMAGES;
                    RunAdministration(ser);
                }
                else if (AdminCommand.Equals("47"))
                {
                    cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_CHECK_CARD;
                    RunAdministration(ser);
                }
                else
                {
                    // Unknown command numbers do not reach the driver.
                    ser.OverallResult = EnumeratedValues.UnsupportedCommand;
                }
            }
            else//FOS5
            {
                // The FOS5 numbers reuse the PSAM numbering for the matching functions.
                if (AdminCommand.Equals("1"))
                {
                    DoFOS5Administration(FOS5.Enums.E_TestCase.TC_00_05_START_BATCH);
                }
                else if (AdminCommand.Equals("2"))
                {
                    DoFOS5Administration(FOS5.Enums.E_TestCase.TC_00_06_PRINT_X_REP);
                }
                else if (AdminCommand.Equals("3"))
                {
                    DoFOS5Administration(FOS5.Enums.E_TestCase.TC_01_04_PRINT_PROG_INFO);
                }
                else if (AdminCommand.Equals("7"))
                {
                    DoFOS5Administration(FOS5.Enums.E_TestCase.TC_01_01_PRINT_LAST_TICKET_COPY);
                }
                else if (AdminCommand.Equals("11"))
                {
                    DoFOS5Administration(FOS5.Enums.E_TestCase.TC_01_05_SEND_LOGS);
                }
                else if (AdminCommand.Equals("13"))
                {
                    DoFOS5Administration(FOS5.Enums.E_TestCase.TC_01_06_LOAD_SOFTWARE);
                }
                else
                {
                    ser.OverallResult = EnumeratedValues.UnsupportedCommand;
                }
            }
        }

        /// <summary>
        /// Builds a serial or TCP/IP link to the FOS5 terminal from the configured address and port
        /// or baud rate, wraps the chosen admin test case, wires the event handlers and starts the
        /// test on its own thread. Success is reported as soon as the test starts; ProcessInputData
        /// then waits for FOS5ReceiptPrinted before replying.
        /// </summary>
        private void DoFOS5Administration(E_TestCase test)
        {
            TestCases testCasesFOS5 = null;
            CL_PPCommBase communication = null;
            CL_TestCaseBase tc = null;
            if (RS232orTCPIP == COM_TYPE.RS232_COMM)
            {
                // BAUDRATEorTCPIPPORT is already an int; converting it to text, trimming and
                // parsing back gives the same value.
                communication = new CL_PPCommRS232(ComPortOrIPAddress.Trim(), int.Parse(BAUDRATEorTCPIPPORT.ToString().Trim()), E_Encoding.ISO_8859_15);
            }
            else
            {
                communication = new CL_PPCommTCPIP(ComPortOrIPAddress.Trim(), int.Parse(BAUDRATEorTCPIPPORT.ToString().Trim()), E_Encoding.ISO_8859_15);
            }
            // Admin test cases carry no transaction date or reference number.
            tc = new CL_TestCaseVoid(test, E_Encoding.ISO_8859_15, null, null);
            testCasesFOS5 = new TestCases(ref tc, ref communication);
            // The event handlers forward terminal display text and receipt lines to the POS, ask
            // the POS for yes/no and text input, and set the completion flag.
            testCasesFOS5.EvtDisplayECR += new TestCases.EvtDisplay(DISPLAY);
            testCasesFOS5.EvtAddPrintTextECR += new TestCases.EvtAddPrintText(vAddPrintText);
            testCasesFOS5.EvtPrintReceiptECR += new TestCases.EvtPrintReceipt(vPrintReceipt);
            testCasesFOS5.EvtSaveTransDataECR += new TestCases.EvtSaveTransData(vSaveTransData);
            testCasesFOS5.EvtEndOfTest += new TestCases.EvtEndTest(vEndOfTest);
            testCasesFOS5.EvtTextInput += new TestCases.DlgTextInput(vTextInput);
            testCasesFOS5.EvtYesNoSelection += new TestCases.DlgYesNoSelection(vYesNoSelection);
            testCasesFOS5.EvtTransactionStarted += new TestCases.EvtTransStarted(testCases_EvtTransactionStarted);
            testCasesFOS5.EvtTransactionFinished += new TestCases.EvtTransFinished(testCases_EvtTransactionFinished);
            // ThreadTestCase is kept so an abort request or an input handler can cancel or answer
            // the running test.
            ThreadTestCase = new CL_ThreadTestCase(ref testCasesFOS5);
            ThreadTestCase.vStartTest();
            sr.OverallResult = EnumeratedValues.Success;
        }

        /// <summary>
        /// For PSAM in offline mode it first asks the POS for an authorisation code, then runs the
        /// PSAM or FOS5 transaction. In network-test mode it sends four fake display lines and a
        /// fake receipt at 500 ms intervals instead; once the abort flag is set, the remaining
        /// steps are skipped.
        /// </summary>
        private void processCardRequest(String inputXML)
        {
            Logger.DoLog("processCardRequest", PosID);
            if (cr.CashbackAmount != 0)
            {
            }
            // Only here are real terminal transactions started.
            if (!NetworkTestOnly)
            {
                // Check and send request for authorization code ...
                if (IntegrationType == INTEGRATIONTYPE.PSAM && (ForceOfflineOn || cr.ForcedCapability.Equals(EnumeratedValues.OFFLINE, StringComparison.OrdinalIgnoreCase)))
                    GetAuthorizationCode();
                if (IntegrationType.Equals(INTEGRATIONTYPE.PSAM))
                {
                    DoPSAMCardTransaction(inputXML);
                }
                else if (IntegrationType.Equals(INTEGRATIONTYPE.FOS5))
                {
                    DoFOS5CardTransaction(inputXML);
                }
            }
            else
            {
                // Without an abort, the test sequence takes about three seconds (six 500 ms
                // pauses).
                Thread.Sleep(500);
                if (abort_transaction_selected == 0)
                {
                    sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, "NetworkTestOnly1", 1, false);
                    Thread.Sleep(500);
                }
                if (abort_transaction_selected == 0)
                {
                    sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, "NetworkTestOnly2", 2, false);
                    Thread.Sleep(500);
                }
                if (abort_transaction_selected == 0)
                {
                    sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, "NetworkTestOnly3", 3, false);
                    Thread.Sleep(500);
                }
                if (abort_transaction_selected == 0)
                {
                    sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, "NetworkTestOnly4", 4, false);
                    Thread.Sleep(500);
                }
                if (abort_transaction_selected == 0)
                {
                    // The fake receipt includes non-ASCII letters, which SendDeviceData encodes as
                    // single ISO-8859-15 bytes.
                    sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_PRINT_RECEIPT, "Receipt\nLine1\nLine2\nLine3\næøå", 1, false);
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Runs a card transaction on an FOS5 terminal. The transaction type is chosen from
        /// RequestType and the cashback amount, missing amounts get defaults, and either a
        /// transaction test case or, for Cancellation, a void test case is built. The test then
        /// starts on its own thread. The result arrives later through FOS5TransFinished, and
        /// ProcessInputData waits for the completion flag.
        /// </summary>
        private void DoFOS5CardTransaction(string inputXML)
        {
            String transAmount = ParseHelper.ReadXMLValue("TransactionAmount", inputXML);
            String cashbackAmount = ParseHelper.ReadXMLValue("CashbackAmount", inputXML);
            String vatAmount = ParseHelper.ReadXMLValue("VatAmount", inputXML);
            TestCases testCasesFOS5 = null;
            CL_PPCommBase communication = null;
            CL_TestCaseBase tc = null;
            if (RS232orTCPIP == COM_TYPE.RS232_COMM)
            {
                communication = new CL_PPCommRS232(ComPortOrIPAddress.Trim(), int.Parse(BAUDRATEorTCPIPPORT.ToString().Trim()), E_Encoding.ISO_8859_15);
            }
            else
            {
                communication = new CL_PPCommTCPIP(ComPortOrIPAddress.Trim(), int.Parse(BAUDRATEorTCPIPPORT.ToString().Trim()), E_Encoding.ISO_8859_15);
            }
            // The raw attribute is compared case-insensitively below; for example "payment" counts
            // as "Payment".
            string requestType = ParseHelper.ReadPropertyValue("RequestType", inputXML);
            E_TransType transactiontype = E_TransType.PURCHASE;
            // Payment with an empty cashback element matches neither Payment branch and keeps the
            // PURCHASE default. A cashback of "0" also gives PURCHASE, and any other non-empty
            // value gives PURCHASE_WITH_CASHBACK.
            if (requestType.Equals("Payment", StringComparison.OrdinalIgnoreCase) && cashbackAmount == "0")
            {
                transactiontype = E_TransType.PURCHASE;
            }
            else if (requestType.Equals("Payment", StringComparison.OrdinalIgnoreCase) && cashbackAmount.Length > 0 && cashbackAmount != "0")
            {
                transactiontype = E_TransType.PURCHASE_WITH_CASHBACK;
            }
            else if (requestType.Equals("Refund", StringComparison.OrdinalIgnoreCase))
            {
                transactiontype = E_TransType.REFUND;
            }
            else if (requestType.Equals("Cancellation", StringComparison.OrdinalIgnoreCase))
            {
                transactiontype = E_TransType.CASH_WITHDRAWAL;
            }
            bool bSignatureOnlyTrans = false;
            // Amounts are passed to the test case as the text read from the request; a missing
            // amount becomes "1", and missing VAT and cashback become "0".
            string amount = transAmount.Length > 0 ? transAmount : "1";
            string vat = vatAmount.Length > 0 ? vatAmount : "0";
            string cashback = cashbackAmount.Length > 0 ? cashbackAmount : "0";
            // Cancellation uses the void test case with the date and reference saved by the last
            // vSaveTransData event.
            if (transactiontype == E_TransType.CASH_WITHDRAWAL)
            {
                tc = new CL_TestCaseVoid(E_TestCase.TC_00_04_START_VOID, E_Encoding.ISO_8859_15, FOS5strDateTime, FOS5strRefNr);
            }
            else
            {
                tc = new CL_TestCaseTrans(E_TestCase.TC_00_03_START_TRANS, E_Encoding.ISO_8859_15, transactiontype, bSignatureOnlyTrans, amount, vat, cashback);
            }
            // The same event wiring as in DoFOS5Administration.
            testCasesFOS5 = new TestCases(ref tc, ref communication);
            testCasesFOS5.EvtDisplayECR += new TestCases.EvtDisplay(DISPLAY);
            testCasesFOS5.EvtAddPrintTextECR += new TestCases.EvtAddPrintText(vAddPrintText);
            testCasesFOS5.EvtPrintReceiptECR += new TestCases.EvtPrintReceipt(vPrintReceipt);
            testCasesFOS5.EvtSaveTransDataECR += new TestCases.EvtSaveTransData(vSaveTransData);
            testCasesFOS5.EvtEndOfTest += new TestCases.EvtEndTest(vEndOfTest);
            testCasesFOS5.EvtTextInput += new TestCases.DlgTextInput(vTextInput);
            testCasesFOS5.EvtYesNoSelection += new TestCases.DlgYesNoSelection(vYesNoSelection);
            testCasesFOS5.EvtTransactionStarted += new TestCases.EvtTransStarted(testCases_EvtTransactionStarted);
            testCasesFOS5.EvtTransactionFinished += new TestCases.EvtTransFinished(testCases_EvtTransactionFinished);
            ThreadTestCase = new CL_ThreadTestCase(ref testCasesFOS5);
            ThreadTestCase.vStartTest();
        }

        /// <summary>
        /// Marks the FOS5 transaction as complete so the wait loop in ProcessInputData can build
        /// the reply.
        /// </summary>
        void testCases_EvtTransactionFinished()
        {
            Console.WriteLine("testCases_EvtTransactionFinished");
            FOS5ReceiptPrinted = true;
        }

        /// <summary>
        /// Subscribes to the static PPMessages.TransFinished event when a transaction starts;
        /// FOS5TransFinished removes the subscription again.
        /// </summary>
        void testCases_EvtTransactionStarted()
        {
            Console.WriteLine("testCases_EvtTransactionStarted");
            PPMessages.TransFinished += FOS5TransFinished;
        }

        /// <summary>
        /// Unsubscribing first limits each transaction to one handled result. TransRes true gives
        /// Success with Asw1Asw2 "0"; false gives Failure with "1".
        /// </summary>
        void FOS5TransFinished(object sender, TransResult e)
        {
            PPMessages.TransFinished -= FOS5TransFinished;
            cr.OverallResult = e.TransRes ? EnumeratedValues.Success : EnumeratedValues.Failure;
            cr.Asw1Asw2 = e.TransRes ? "0" : "1";
        }

        /// <summary>
        /// Shows the terminal's yes/no prompt on the POS. An empty reply (no connection, accumulate
        /// mode or a send error) cancels the test; "Y" in any case answers yes, and any other value
        /// answers no.
        /// </summary>
        void vYesNoSelection(string text)
        {
            Console.WriteLine("vYesNoSelection: " + text);
            string answer = AskPOS("GetConfirmation", text);
            if (answer == "")
                ThreadTestCase.vSendCancel();
            else
                ThreadTestCase.vSendYesNoSelectionResult(answer.Equals("Y", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Asks the POS for text input. An empty reply cancels the test, and anything else is
        /// passed to the terminal unchanged.
        /// </summary>
        void vTextInput(string text)
        {
            Console.WriteLine("vTextInput: " + text);
            string answer = AskPOS("GetKeyInput", text);
            if (answer == "")
                ThreadTestCase.vSendCancel();
            else
                ThreadTestCase.vSendTextInputResult(answer);
        }

        /// <summary>
        /// Sends a prompt of the given request type to the cashier display and returns the Value
        /// element of the POS reply. The reply is "" when nothing was received.
        /// </summary>
        string AskPOS(string requestType, string text)
        {
            DeviceRequest dr = new DeviceRequest(requestType);
            dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
            dr.Message = text;
            dr.PosID = PosID;
            dr.RequestID = requestID;
            dr.SequenceID = sequenceID.ToString();
            // Both GetConfirmation and GetKeyInput prompts use the same confirmation request
            // builder; only the request type differs.
            return ParseHelper.ReadXMLValue("Value", SendDeviceData(dr.BuildXMLRequestGetConfirmation()));
        }

        /// <summary>
        /// A second completion signal besides testCases_EvtTransactionFinished; either one releases
        /// the wait loop.
        /// </summary>
        void vEndOfTest()
        {
            Console.WriteLine("vEndOfTest");
            FOS5ReceiptPrinted = true;
        }

        /// <summary>
        /// Saved for a later Cancellation, which voids the transaction identified by these two
        /// values.
        /// </summary>
        void vSaveTransData(string strDateTime, string strRefNr)
        {
            Console.WriteLine("vSaveTransData: " + strDateTime + " " + strRefNr);
            FOS5strDateTime = strDateTime;
            FOS5strRefNr = strRefNr;
        }

        void vPrintReceipt()
        {
            Console.WriteLine("vPrintReceipt");
        }

        /// <summary>
        /// Each receipt line from the terminal is forwarded to the POS printer as its own print
        /// request with status 0.
        /// </summary>
        void vAddPrintText(string text)
        {
            sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_PRINT_RECEIPT, text, 0, false);
        }

        void DISPLAY(string text)
        {
            sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, text, 1, false);
            Console.WriteLine("DISPLAY: " + text);
        }

        /// <summary>
        /// Sends a GetKeyInput prompt to the POS when AskForAuthCode is set. The reply is processed
        /// inside SendDeviceData, whose ProcessResponseData call stores it in
        /// cParam.authorizationCode, so the value is already set by the next line.
        /// </summary>
        private void GetAuthorizationCode()
        {
            if (AskForAuthCode)
            {
                DeviceRequest dr = new DeviceRequest("GetKeyInput");
                dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
                dr.Message = "Skriv autorisations kode";
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                SendDeviceData(dr.BuildXMLRequestGetConfirmation());
                // The logged value shows what PcbStopList will later hand to the driver.
                Logger.DoLog("cParam.authorizationCode: " + cParam.authorizationCode, PosID);
            }
        }

        /// <summary>
        /// Opens the per-request TCP connection to the POS device port with the configured
        /// timeouts. A failure marks both responses as Failure and is logged; the request is
        /// processed anyway.
        /// </summary>
        public void OpenDeviceConnection()
        {
            string IP = ServerIP;
            // The remote address of the accepted request socket is the POS host; parsing and
            // printing it normalises the text form.
            if (!Standalone && !TalkToLocalhost) // In case ZALVOTRA is not sitting on the localMachine the IP of POS needs to be read.
            {
                IP = IPAddress.Parse(((IPEndPoint)socket.RemoteEndPoint).Address.ToString()).ToString();
            }
            try
            {
                // A new client is created for every request; CloseDeviceConnection closes it at
                // the end of ProcessInputData.
                tcpClientSendData = new TcpClient();
                tcpClientSendData.ReceiveTimeout = DevicePortReceiveTimeout;
                tcpClientSendData.SendTimeout = DevicePortSendTimeout;
                Logger.DoLog("Requesting on port: " + IP + " " + DevicePort, PosID);
                tcpClientSendData.Connect(IP, DevicePort);
                DeviceStream = tcpClientSendData.GetStream();
            }
            catch (Exception e)
            {
                // Both results are marked because the request type is not known yet at this point.
                sr.OverallResult = EnumeratedValues.Failure;
                cr.OverallResult = EnumeratedValues.Failure;
                Logger.DoLog("OpenDeviceConnection: " + e.Source + e.StackTrace + e.Message, PosID);
            }
        }

        /// <summary>
        /// Closes the device connection; a failure (for example, a client that was never created)
        /// turns both results into Failure.
        /// </summary>
        public void CloseDeviceConnection()
        {
            Logger.DoLog("Closing Device Connection: " + DevicePort, PosID);
            try
            {
                tcpClientSendData.Close();
            }
            catch (Exception)
            {
                sr.OverallResult = EnumeratedValues.Failure;
                cr.OverallResult = EnumeratedValues.Failure;
            }
        }

        /// <summary>
        /// Sends one device request to the POS and returns its reply. It returns "" outside a
        /// request or in accumulate mode, where the request is queued for the final reply instead.
        /// It also returns "" when there is no device stream and on any error, setting the abort
        /// flag in both cases. Each exchange runs ProcessResponseData on the reply and increments
        /// sequenceID.
        /// </summary>
        private string SendDeviceData(string request)
        {
            // Callbacks that fire between requests, for example during a login outside a POS
            // request, send nothing.
            if (!inCardOrServiceRequest)
                return "";
            // Callers get "" in accumulate mode, so prompts such as card confirmation are treated
            // as unanswered.
            if (AccumulateData)
            {
                AccumulatedData += request;
            }
            else
            {
                try
                {
                    // Without a device connection nothing can be asked, so the transaction is
                    // aborted through the flag.
                    if (DeviceStream == null)
                    {
                        abort_transaction_selected = 1;
                        Logger.DoLog("POS not listening for requests. Aborting.", PosID);
                        return "";
                    }
                    // The same four-digit length prefix as on the request socket, computed on
                    // ISO-8859-15 bytes.
                    request = CalcFourBytePrefix(request) + request;
                    Encoding iso = Encoding.GetEncoding("ISO-8859-15");
                    Byte[] requestBuffer = iso.GetBytes(request);
                    Logger.DoLog(string.Format("Sending ({0}):\n{1}", DevicePort, request), PosID, TraceType.XML);
                    DeviceStream.Write(requestBuffer, 0, requestBuffer.Length);

                    // Watchdog: if the POS has not answered within RequestPortReceiveTimeout
                    // milliseconds, the abort flag is set, so the driver is told to abort on its
                    // next PcbAbort poll.
                    Thread abortThread = new Thread(() => {
                        Thread.Sleep(RequestPortReceiveTimeout);
                        abort_transaction_selected = 1;
                    });
                    abortThread.Start();
                    // The reply is taken from a single Read of up to ReceiveBufferSize bytes.
                    byte[] responseBuffer = new byte[tcpClientSendData.ReceiveBufferSize];
                    int numBytesRead = DeviceStream.Read(responseBuffer, 0, tcpClientSendData.ReceiveBufferSize);
                    // Stops the watchdog once a reply was read in time.
                    abortThread.Abort();
                    string response = null;
                    // Concatenating onto null gives just the decoded text. The whole buffer is
                    // decoded as UTF-8, including any unused zero bytes after the reply.
                    response += Encoding.UTF8.GetString(responseBuffer);
                    // Cutting after the last '>' drops those trailing zero bytes. A reply with no
                    // '>' becomes "", because LastIndexOf returns -1 and Substring(0, 0) is empty.
                    response = response.Substring(0, response.LastIndexOf(">") + 1);
                    Logger.DoLog(string.Format("Received ({0}):\n{1}", DevicePort, response), PosID, TraceType.XML);
                    // The reply is processed before returning, so values such as
                    // merchantEvaluation and the authorisation code are set by the time the caller
                    // sees the reply.
                    ProcessResponseData(response);

                    // Counting after each exchange gives every later request a higher sequence
                    // number.
                    sequenceID++;
                    return response;
                }
                catch (Exception e)
                {
                    // A failed exchange aborts the transaction, still advances the sequence
                    // number, and records SubCode 25 in cr.
                    abort_transaction_selected = 1;
                    sequenceID++;
                    cr.SubCode = 25;
                    cr.SubCodeMessage = "No TCP connection to POS";
                    Logger.DoLog("Could not send data:\n" + e.StackTrace + e.Source + e.Message + "\n" + request, PosID);
                }
            }
            return "";
        }

        /// <summary>
        /// Calls the driver's connect and translates the result. CONNECT_OK and OPEN_NO_RECEIPT set
        /// the state to CONNECTED. Each error sets DISCONNECTED with its own SubCode from 4 to 16
        /// in cr; for example, a communication timeout gives SubCode 12. A result not listed leaves
        /// the state unchanged.
        /// </summary>
        public void RunConnect()
        {
            Logger.DoLog("RunConnect: " + DLLPath + " " + ComPortOrIPAddress + " " + BAUDRATEorTCPIPPORT.ToString(), PosID);
            // connect_result is what CheckCParamResultCanRecoverFromError and the login loops test
            // afterwards.
            cParam.connect_result = flxConnect(0x04);
            Logger.DoLog("flxConnect(0x04): " + cParam.connect_result.ToString(), PosID);
            // Each branch pairs one driver result with a connection state and, for errors, a
            // SubCode and message.
            if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_OK)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.CONNECTED;
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_NO_INIFILE)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 4;
                cr.SubCodeMessage = "Terminal connect: No INI file";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_INIFILE_READ_ERROR)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 5;
                cr.SubCodeMessage = "Terminal connect: INI file read error";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_COMPORTINITFAILURE)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 6;
                cr.SubCodeMessage = "Terminal connect: Com port init failure";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_SW_NOTCOMPATIBLE)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 7;
                cr.SubCodeMessage = "Terminal connect: Software not compatible";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_TERM_NOT_RESP)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 8;
                cr.SubCodeMessage = "Terminal connect: Terminal not responding";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_COMPORTOPEN)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 9;
                cr.SubCodeMessage = "Terminal connect: Com port already open";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.DATA_LINK_ERROR)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 10;
                cr.SubCodeMessage = "Terminal connect: Data link error. If Yomani terminal remember MU/ECR interface";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.FUNCTION_NOT_POSSIBLE)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 11;
                cr.SubCodeMessage = "Terminal connect: Function not possible";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.TIMEOUT_IN_COMMUNICATION)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 12;
                cr.SubCodeMessage = "Terminal connect: Timeout in communication. If Yomani terminal remember MU/ECR interface";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_NO_LICENCE)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 13;
                cr.SubCodeMessage = "Terminal connect: No license";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_INTERNAL_ERROR)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 14;
                cr.SubCodeMessage = "Terminal connect: Internal error";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_SYSTEM_ERROR)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 15;
                cr.SubCodeMessage = "Terminal connect: System error";
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.OPEN_NO_RECEIPT)
            {
                // OPEN_NO_RECEIPT counts as a successful connect.
                cParam.terminalConnectionState = CONNECTION_STATE.CONNECTED;
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_INIT_VALUE)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
                cr.SubCode = 16;
                cr.SubCodeMessage = "Terminal connect: Connect init value";
            }
        }

        /// <summary>
        /// Calls the driver's open. CONNECT_OK sets the state to OPEN and then reads the terminal
        /// property labels, the values and the extended receipt labels from the driver and logs
        /// them as a numbered table. OPEN_NO_RECEIPT also sets OPEN but reads no properties. Any
        /// other result records SubCode 24 and leaves the state unchanged.
        /// </summary>
        public void RunOpen()
        {
            Logger.DoLog("RunOpen: " + DLLPath, PosID);
            cParam.connect_result = flxOpen();
            Logger.DoLog("flxOpen(): " + cParam.connect_result.ToString(), PosID);
            // Only this branch reads properties, so Diagnosis and GetBinaryReceipt have labels
            // only after a CONNECT_OK open.
            if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_OK)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.OPEN;

                // GET METHOD
                try
                {
                    // GET LABELS

                    IntPtr Result;
                    // Each call returns a BSTR pointer that is copied into a managed string.
                    // Labels are separated by ';' and values by ','; the driver's error code lands
                    // in cParam.error.
                    Result = flxTerminalProperties(FLX_PROPSCOMMAND.ADMIN_PROPS_GET_LABELS, ref myTerminalPropertiesData, 1000, ref cParam.error);
                    TPROPS_LABELS = Marshal.PtrToStringBSTR(Result);
                    cParam.tprops_labels = TPROPS_LABELS.Split(';');
                    Result = flxTerminalProperties(FLX_PROPSCOMMAND.ADMIN_PROPS_GET, ref myTerminalPropertiesData, 1000, ref cParam.error);
                    TPROPS = Marshal.PtrToStringBSTR(Result);
                    // Diagnosis in processServiceRequest reads this array by position, as do
                    // TerminalNumber and Merchant below.
                    cParam.tprops = TPROPS.Split(',');

                    // GET EXTENDED RECEIPT LABELS
                    Result = flxTerminalProperties(FLX_PROPSCOMMAND.ADMIN_PROPS_GET_EXT_LABELS, ref myTerminalPropertiesData, 1000, ref cParam.error);
                    TPROPS_LABELS = Marshal.PtrToStringBSTR(Result);
                    cParam.ext_receipt_labels = TPROPS_LABELS.Split(';');
                } catch (Exception e)
                {
                    cr.SubCode = 26;
                    cr.SubCodeMessage = "flxTerminalProperties error";
                    Logger.DoLog("flxTerminalProperties" + e.Message + e.Source + e.StackTrace, PosID);
                }
                

                // The table is printed only when the property calls reported error 0. Value 0 then
                // also gives TerminalNumber, left-padded with spaces to eight characters (for
                // example "1234" becomes "    1234"), and value 9 gives Merchant.
                try
                {
                    // Print TPROPS_LABELS
                    if (cParam.error == 0)
                    {
                        if (cParam.tprops != null && cParam.tprops_labels != null)
                        {
                            int index = 0;
                            foreach (string propsdata in cParam.tprops)
                            {
                                if (index < cParam.tprops_labels.Length)
                                {
                                    // Each line has a right-aligned two-digit number, the label
                                    // padded to 35 characters and the value. Values without a
                                    // matching label are logged as "No property defined".
                                    Logger.DoLog((index + 1).ToString().PadLeft(2) + ". " + cParam.tprops_labels[index].PadRight(35) + ": " + propsdata, PosID);
                                }
                                else
                                {
                                    Logger.DoLog((index + 1).ToString().PadLeft(2) + ". " + "No property defined".PadRight(35) + ": " + propsdata, PosID);
                                }
                                index++;
                            }
                            
                            // Set TerminalNumber & Merchant
                            cr.TerminalNumber = cParam.tprops[0].PadLeft(8, ' ');
                            cr.Merchant = cParam.tprops[9];

                            Logger.DoLog(Environment.NewLine, PosID);
                        }
                    }
                } catch (Exception e)
                {
                    cr.SubCode = 27;
                    cr.SubCodeMessage = "Error in TPROPS_LABELS";
                    Logger.DoLog("Error in TPROPS_LABELS" + e.Message + e.Source + e.StackTrace, PosID);
                }
            }
            else if (cParam.connect_result == CONNECT_RETURN_VALUES.OPEN_NO_RECEIPT)
            {
                // OPEN_NO_RECEIPT opens without reading properties, so labels and values keep
                // whatever an earlier open left.
                cParam.terminalConnectionState = CONNECTION_STATE.OPEN;
            }
            else
            {
                // The state keeps its previous value, so openDevice may still report success from
                // a CONNECTED state.
                cr.SubCode = 24;
                cr.SubCodeMessage = "Terminal not connected";
            }
            Logger.DoLog("terminalConnectionState: " + cParam.terminalConnectionState.ToString(), PosID);
        }

        /// <summary>
        /// Calls the driver's disconnect. Only CONNECT_OK or OPEN_NO_RECEIPT move the state to
        /// DISCONNECTED; otherwise it stays as it was, and disconnectDevice then reports Failure.
        /// </summary>
        public void RunDisconnect()
        {
            Logger.DoLog("RunDisconnect: " + DLLPath, PosID);
            cParam.connect_result = flxDisconnect();
            // connect_result keeps the disconnect result for the login and logoff loops to
            // inspect.
            if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_OK || cParam.connect_result == CONNECT_RETURN_VALUES.OPEN_NO_RECEIPT)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
            }
            Logger.DoLog("flxDisconnect(): " + cParam.connect_result.ToString(), PosID);
        }

        /// <summary>
        /// Calls the driver's close, with the same state rule as RunDisconnect.
        /// </summary>
        public void RunClose()
        {
            Logger.DoLog("RunClose: " + DLLPath, PosID);
            cParam.connect_result = flxClose();
            if (cParam.connect_result == CONNECT_RETURN_VALUES.CONNECT_OK || cParam.connect_result == CONNECT_RETURN_VALUES.OPEN_NO_RECEIPT)
            {
                cParam.terminalConnectionState = CONNECTION_STATE.DISCONNECTED;
            }
            Logger.DoLog("flxClose(): " + cParam.connect_result.ToString(), PosID);
        }

        /// <summary>
        /// Runs the prepared PSAM transaction unless an abort is already pending, in which case the
        /// result is FAILURE with error 1 and the driver is not called. The outcome is Success only
        /// for SUCCESS with error 0, and Aborted for a non-zero error while the abort flag is set.
        /// Asw1Asw2 receives the error in hexadecimal and ApprovalCode the same error in decimal;
        /// for example, error 255 gives "FF" and "255".
        /// </summary>
        public void RunCardTransaction()
        {
            UInt32 flxError = 0;
            Logger.DoLog("terminalConnectionState: " + cParam.terminalConnectionState.ToString(), PosID);
            Logger.DoLog("connect_result " + cParam.connect_result.ToString(), PosID);
            Logger.DoLog(cParam.transtype + " " + cParam.amount + " " + cParam.currency + " " + cParam.mi + " " + cParam.reference_number, PosID);
            Logger.DoLog("abort_transaction_selected: " + abort_transaction_selected.ToString(), PosID);

            // An abort set earlier by an invalid amount or currency, a token problem or a POS
            // request stops the transaction before it reaches the driver.
            if (abort_transaction_selected == 0)
            {
                cParam.result = flxCardTransaction(cParam.transtype, cParam.amount, cParam.currency, cParam.mi, cParam.reference_number, ref flxError);
                cParam.error = flxError;
            }
            else
            {
                cParam.result = RETURN_VALUES.FAILURE;
                cParam.error = 1;
            }
            Logger.DoLog("terminalConnectionState " + cParam.terminalConnectionState.ToString(), PosID);
            Logger.DoLog("connect_result " + cParam.connect_result.ToString(), PosID);
            Logger.DoLog("cParam.result: " + cParam.result, PosID);
            Logger.DoLog("cParam.error: " + cParam.error, PosID);

            // Both the return value and the error code must indicate success.
            if (cParam.result == RETURN_VALUES.SUCCESS && cParam.error == 0)
            {
                cr.OverallResult = EnumeratedValues.Success;
            }
            else
            {
                cr.OverallResult = EnumeratedValues.Failure;
            }

            // Aborted takes precedence over Failure only when the abort flag is set.
            if (cParam.error != 0 && abort_transaction_selected == 1)
            {
                cr.OverallResult = EnumeratedValues.Aborted;
            }

            try
            {
                // Format "X" is uppercase hexadecimal without padding; 0 becomes "0".
                cr.Asw1Asw2 = cParam.error.ToString("X");
            }
            catch (Exception e)
            {
                Logger.DoLog("ASW1ASW2 code could not be converted to HEX. Setting decimal value." + e.Message + e.Source + e.StackTrace, PosID);
                cr.Asw1Asw2 = cParam.error.ToString();
            }
            // The approval code field carries the decimal driver error code.
            cr.ApprovalCode = cParam.error.ToString();
            if (cr.Asw1Asw2 == "0000")
                cr.Asw1Asw2 = "0";
            Logger.DoLog("flxCardTransaction result=" + cParam.result, PosID);
            Logger.DoLog("flxCardTransaction error=" + cParam.error, PosID);
        }

        /// <summary>
        /// Prepares and runs a PSAM card transaction. It first pushes a changed batch number to the
        /// driver, then derives the merchant initiative, maps RequestType to a driver transaction
        /// type, picks a reference number and currency, and calls RunCardTransaction. An
        /// unrecognised RequestType records SubCode 23 and calls no driver function.
        /// </summary>
        private void DoPSAMCardTransaction(string inputXML)
        {
            if (cr.BatchNo.ToString().Length > 12)
            {
                Logger.DoLog("Batch number not set. Length more than 12 digits.", PosID);
                SetBatchNo = false;
            }
            // The batch number is sent together with the transaction currency, as
            // "<currency>,<batch>", before the transaction itself.
            if (cr.BatchNo != 0 && SetBatchNo)
            {
                cParam.admin_params = cr.TransactionCurrency + "," + cr.BatchNo;
                cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS;
                RunAdministration(sr);
            }
            // Cleared only when RequestType is not recognised.
            bool correctInput = true;
            string forcedCVM = ParseHelper.ReadXMLValue(EnumeratedValues.ForcedCVM, inputXML);
            string forcedCapability = ParseHelper.ReadXMLValue(EnumeratedValues.ForcedCapability, inputXML);
            // MI_PIN is the default. The global toggles take priority, then the request's CVM and
            // capability together, then each one alone. For example, with both toggles off,
            // ForcedCVM "signature" (compared case-insensitively) and no ForcedCapability, the
            // result is MI_FORCED_SIGNATURE.
            cParam.mi = FLX_MERCHANT_INITIATIVE.MI_PIN;
            if (ForceSignatureOn && ForceOfflineOn)
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_SIGNATURE | FLX_MERCHANT_INITIATIVE.MI_OFFLINE;
            else if (ForceSignatureOn)
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_SIGNATURE;
            else if (ForceOfflineOn)
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_OFFLINE;
            else if (forcedCVM.Equals(EnumeratedValues.PIN, StringComparison.OrdinalIgnoreCase) &&
                    forcedCapability.Equals(EnumeratedValues.ONLINE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_PIN | FLX_MERCHANT_INITIATIVE.MI_ONLINE;
            else if (forcedCVM.Equals(EnumeratedValues.SIGNATURE, StringComparison.OrdinalIgnoreCase) &&
                    forcedCapability.Equals(EnumeratedValues.ONLINE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_SIGNATURE | FLX_MERCHANT_INITIATIVE.MI_ONLINE;
            else if (forcedCVM.Equals(EnumeratedValues.PIN, StringComparison.OrdinalIgnoreCase) &&
                    forcedCapability.Equals(EnumeratedValues.OFFLINE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_PIN | FLX_MERCHANT_INITIATIVE.MI_OFFLINE;
            else if (forcedCVM.Equals(EnumeratedValues.SIGNATURE, StringComparison.OrdinalIgnoreCase) &&
                    forcedCapability.Equals(EnumeratedValues.OFFLINE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_SIGNATURE | FLX_MERCHANT_INITIATIVE.MI_OFFLINE;
            else if (forcedCVM.Equals(EnumeratedValues.SIGNATURE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_SIGNATURE;
            else if (forcedCVM.Equals(EnumeratedValues.PIN, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_FORCED_PIN;
            else if (forcedCapability.Equals(EnumeratedValues.OFFLINE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_OFFLINE;
            else if (forcedCapability.Equals(EnumeratedValues.ONLINE, StringComparison.OrdinalIgnoreCase))
                cParam.mi = FLX_MERCHANT_INITIATIVE.MI_ONLINE;
            // Combined values are logged as enum flags.
            Logger.DoLog("cParam.mi: " + cParam.mi, PosID);
            // The transaction type comes from an exact, case-sensitive match on RequestType.
            string reqType = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestType, inputXML);
            if (reqType.Equals(EnumeratedValues.Payment)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_PURCHASE;
            else if (reqType.Equals(EnumeratedValues.Refund)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_REFUND;
            else if (reqType.Equals(EnumeratedValues.BalanceQuery))
            {
                cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_PREPAID_ORIGINAL_AUTH;
                cr.TransactionAmount = 0;
                cr.CashbackAmount = 0;
                cr.GratuityAmount = 0;
                cr.FeeAmount = 0;
            }
            else if (reqType.Equals(EnumeratedValues.Cancellation)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_CANCELLATION;
            else if (reqType.Equals(EnumeratedValues.Authorisation)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_ORIGINAL_AUTH;
            else if (reqType.Equals(EnumeratedValues.SuppAuthorisation)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_SUPP_AUTH;
            else if (reqType.Equals(EnumeratedValues.CaptureAuthorisation)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_CAPTURE;
            else if (reqType.Equals(EnumeratedValues.CancelAuthorisation)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_REVERSAL_AUTH;
            else if (reqType.Equals(EnumeratedValues.PrepaidScanPurchase))
                cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_PURCHASE;
            else if (reqType.Equals(EnumeratedValues.PrepaidScanRefund))
                cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_REFUND;
            else if (reqType.Equals(EnumeratedValues.PrepaidScanAuthorisation))
                cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_PREPAID_SCAN_ORIGINAL_AUTH;
            else if (reqType.Equals(EnumeratedValues.PostPurchase)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_POST_PURCHASE;
            else if (reqType.Equals(EnumeratedValues.PostRefund)) cParam.transtype = FLX_TRANSTYPE.FLX_TRANS_POST_REFUND;
            else
            {
                // The transaction is then skipped because correctInput is false; cr carries the
                // reason back.
                cr.SubCode = 23;
                cr.SubCodeMessage = "Transaction type not recoqnized";
                correctInput = false;
            }
            Logger.DoLog("cParam.transtype: " + cParam.transtype, PosID);
            // Key-entered card data adds the manual-entry flag on top of the transaction type
            // chosen above.
            if (cr.Keyentered)
                cParam.transtype = cParam.transtype | FLX_TRANSTYPE.FLX_TRANS_MANUALLY;
            cr.TokenData = ParseHelper.ReadXMLValue("TokenData", inputXML);
            cr.Barcode = ParseHelper.ReadXMLValue("ScanBarcode", inputXML);
            if (correctInput)
            {
                // A random reference number from 0 to 2147483646 is the default; it is replaced
                // below when the request carries a usable TransactionID.
                cParam.reference_number = (uint)(new Random().Next(0, Int32.MaxValue));
                cParam.ScanBarCode = cr.Barcode;
                cParam.ScanBarCodeLength = cr.Barcode.Length;
                try
                {
                    // Only a TransactionID of exactly 12 characters is used. For example,
                    // "000123456789" gives 123456789, while "999999999999" overflows Int32, is
                    // logged, and keeps the random number.
                    if (cr.TransactionID != "" && cr.TransactionID.Length == 12)
                        cParam.reference_number = (uint)Convert.ToInt32(cr.TransactionID);
                }
                catch (Exception e)
                {
                    Logger.DoLog("Reference number (" + cr.TransactionID + ") could not be set (" + e.StackTrace + e.Source + e.Message + ")", PosID);
                }
                // The reference number actually used is echoed back in the response.
                cr.RefNo = cParam.reference_number.ToString();
                cParam.error = 0;
                cParam.amount = cr.TransactionAmount;
                // An empty or unknown currency name makes Enum.Parse throw. The abort flag then
                // makes RunCardTransaction skip the driver, and the result becomes Aborted with
                // error 1.
                try { cParam.currency = (FLX_CURR_CODES)Enum.Parse(typeof(FLX_CURR_CODES), cr.TransactionCurrency); }
                catch (Exception e) { Logger.DoLog("Invalid currency " + e.StackTrace + e.Source + e.Message, PosID); abort_transaction_selected = 1; }
                // All transaction parameters are in cParam at this point; the driver also reads
                // amounts through the SetExtendedAmount callback.
                RunCardTransaction();
            }
        }

        /// <summary>
        /// Only ADMIN_SET_BATCH_NUMBERS is handled, using the value as the whole parameter string;
        /// any other function is ignored.
        /// </summary>
        private void AdministrationAction(FLX_ADMIN_FUNCTION flxFunction, uint value)
        {
            if (flxFunction.Equals(FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS))
            {
                cParam.admin_params = value.ToString();
                cParam.admin_func = FLX_ADMIN_FUNCTION.ADMIN_SET_BATCH_NUMBERS;
                RunAdministration(sr);
            }
        }

        #region Flex callbacks

        /// <summary>
        /// Driver poll for a pending abort: the flag value 0 answers "do not abort" and 1 answers
        /// "abort". For any other value, abort keeps what the driver passed in.
        /// </summary>
        private void PcbAbort(ref FLX_ABORT_CMD abort)
        {
            if (abort_transaction_selected == 0)
            {
                abort = FLX_ABORT_CMD.FLX_OPERATORDONOTWISHTOABORT;
            }
            if (abort_transaction_selected == 1)
            {
                abort = FLX_ABORT_CMD.FLX_OPERATORWISHTOABORT;
            }
        }

        /// <summary>
        /// Lets other code request an abort through the same flag an abort request from the POS
        /// sets.
        /// </summary>
        public void DoPcbAbort()
        {
            abort_transaction_selected = 1;
        }

        /// <summary>
        /// Signature check driven by repeated driver polls through cParam.verifySignatureRunning.
        /// In state 0 it sends a GetConfirmation prompt to the POS and answers "not known yet". The
        /// POS reply, handled inside that send, moves the check to state 2. In state 2 it answers
        /// OK for "Y" (exact case) and NOTOK otherwise, and returns to state 0. State 1 just waits
        /// 50 ms. A pending abort forces NOTOK.
        /// </summary>
        private void PcbVerSigConfirm(ref FLX_SIGNATURE rc)
        {
            InVerSigConfirm = true;
            Logger.DoLog("PcbVerSigConfirm: " + cParam.verifySignatureRunning, PosID);
            rc = FLX_SIGNATURE.SIGNATURE_NOTKNOWNYET;
            // SIGNATURE_NOTKNOWNYET, set just before, remains the answer for states 0 and 1 and
            // for any other value.
            switch (cParam.verifySignatureRunning)
            {
                // The prompt is sent synchronously; by the time this returns, ProcessResponseData
                // has already moved the state to 2 if the POS answered.
                case 0:
                    SendGetCardConfirmationXML();
                    break;
                case 1:
                    Thread.Sleep(50);
                    break;
                // The answer is consumed once and the state reset, so the next signature check
                // starts with a new prompt.
                case 2:
                    if (merchantEvaluation.Equals("Y"))
                    {
                        rc = FLX_SIGNATURE.SIGNATURE_OK;
                        Logger.DoLog("Merchant answered yes", PosID);
                    }
                    else
                    {
                        rc = FLX_SIGNATURE.SIGNATURE_NOTOK;
                        Logger.DoLog("Merchant answered no", PosID);
                    }
                    cParam.verifySignatureRunning = 0;
                    break;
            }
            // An abort overrides any merchant answer.
            if (abort_transaction_selected == 1)
            {
                rc = FLX_SIGNATURE.SIGNATURE_NOTOK;
            }
            InVerSigConfirm = false;
        }

        /// <summary>
        /// Sends the signature confirmation prompt to the cashier display and returns the POS reply
        /// text, or "" when nothing was received.
        /// </summary>
        private string SendGetCardConfirmationXML()
        {
            DeviceRequest dr = new DeviceRequest("GetConfirmation");
            dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
            dr.Message = "Signatur korrekt?";
            dr.PosID = PosID;
            dr.RequestID = requestID;
            dr.SequenceID = sequenceID.ToString();
            return SendDeviceData(dr.BuildXMLRequestGetConfirmation());
        }

        /// <summary>
        /// Returns the root element name: the text after the first "?&gt;&lt;" up to the next
        /// space. For example, '&lt;?xml version="1.0"?&gt;&lt;CardRequest
        /// RequestType="Payment"&gt;' gives "CardRequest". If no space follows, Substring throws
        /// and "" is returned.
        /// </summary>
        public string readCommand(string inputXML)
        {
            try
            {
                // Without "?><", IndexOf returns -1 and the start becomes 2, so the name is read
                // from near the start of the text instead.
                int startPos = inputXML.IndexOf("?><", 0) + 3;
                int endPos = inputXML.IndexOf(@" ", startPos);
                string data = inputXML.Substring(startPos, endPos - startPos);
                return data;
            }
            catch (Exception e)
            {
                Logger.DoLog("Command could not be read: " + e.StackTrace + " " + e.Message, PosID);
                return "";
            }
        }

        /// <summary>
        /// Fills cr from a card request: type, POS ID, request and transaction IDs, batch number,
        /// forced CVM and capability, amounts, currency and the key-entered flag. An invalid
        /// RequestID gives SubCode 28. An invalid or missing TransactionAmount sets the amount to 0
        /// and sets the abort flag, so the transaction never reaches the driver. An invalid
        /// cashback amount or VAT just becomes 0.
        /// </summary>
        public void parseXMLCardRequest(string inputXML)
        {
            cr.RequestType = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestType, inputXML);
            cr.PosID = ParseHelper.ReadPropertyValue(EnumeratedValues.PosID, inputXML);
            // The shared requestID is also used for every device request sent during this
            // transaction.
            requestID = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestID, inputXML);
            cr.SubCode = 0;
            cr.SubCodeMessage = "";
            try { cr.RequestID = Convert.ToUInt32(ParseHelper.ReadPropertyValue(EnumeratedValues.RequestID, inputXML)); }
            catch (Exception)
            {
                cr.RequestID = 0;
                cr.SubCode = 28;
                cr.SubCodeMessage = "Invalid requestID";
            }
            cr.TransactionID = ParseHelper.ReadPropertyValue(EnumeratedValues.TransactionID, inputXML);
            // An empty BatchNo sets cr.BatchNo to 0 but leaves SetBatchNo as it was.
            string BatchNo = ParseHelper.ReadXMLValue(EnumeratedValues.BatchNo, inputXML);
            if (BatchNo.Length == 0)
            {
                cr.BatchNo = 0;
            }
            else
            {
                uint newBatchNo = 0;
                try
                {
                    newBatchNo = Convert.ToUInt32(BatchNo);
                }
                catch (Exception e)
                {
                    Logger.DoLog("Batchnumber (" + BatchNo + ") could not be set. Is not digits. " + e.StackTrace + " " + e.Source + " " + e.Message, PosID);
                }
                // For example, with a previous batch of 5, "6" sets SetBatchNo and "5" clears it.
                // Non-digit text is logged and becomes 0, which also clears it.
                if (newBatchNo.Equals(cr.BatchNo) || newBatchNo == 0)
                    SetBatchNo = false;
                else
                    SetBatchNo = true;
                cr.BatchNo = newBatchNo;
            }
            cr.ForcedCVM = ParseHelper.ReadXMLValue(EnumeratedValues.ForcedCVM, inputXML);
            cr.ForcedCapability = ParseHelper.ReadXMLValue(EnumeratedValues.ForcedCapability, inputXML);
            try
            {
                string vatAmount = ParseHelper.ReadXMLValue(EnumeratedValues.VatAmount, inputXML);
                if (vatAmount.Length > 0)
                    cr.VatAmount = Convert.ToUInt32(vatAmount);
                else
                    cr.VatAmount = 0;
                Logger.DoLog("cr.VatAmount: " + cr.VatAmount, PosID);
            }
            catch (Exception e)
            {
                cr.VatAmount = 0;
                Logger.DoLog("VAT amount could not be set. " + e.StackTrace + " " + e.Source + " " + e.Message, PosID);
            }
            // An empty TransactionAmount fails conversion too, so a card request without an amount
            // is aborted.
            try { cr.TransactionAmount = Convert.ToUInt32(ParseHelper.ReadXMLValue(EnumeratedValues.TransactionAmount, inputXML)); }
            catch (Exception) { cr.TransactionAmount = 0; Logger.DoLog("Invalid TransactionAmount", PosID); abort_transaction_selected = 1; }
            // A missing or invalid cashback amount becomes 0 and does not abort.
            try { cr.CashbackAmount = Convert.ToUInt32(ParseHelper.ReadXMLValue(EnumeratedValues.CashbackAmount, inputXML)); }
            catch (Exception) { Logger.DoLog("CashbackAmount: " + ParseHelper.ReadXMLValue(EnumeratedValues.CashbackAmount, inputXML), PosID); cr.CashbackAmount = 0; }
            cr.TransactionCurrency = ParseHelper.ReadXMLValue(EnumeratedValues.TransactionCurrency, inputXML);
            // Only an exact "Y" marks the card data as key-entered.
            cr.Keyentered = ParseHelper.ReadXMLValue(EnumeratedValues.KeyEntered, inputXML) == "Y";
        }

        /// <summary>
        /// Fills sr from a service request and clears its sub-code. requestID is shared with the
        /// device requests sent while the service runs.
        /// </summary>
        public void parseXMLServiceRequest(String inputXML)
        {
            sr.SubCode = 0;
            sr.SubCodeMessage = "";
            sr.RequestType = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestType, inputXML);
            sr.PosID = ParseHelper.ReadPropertyValue(EnumeratedValues.PosID, inputXML);
            requestID = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestID, inputXML);
            sr.AdminCommand = ParseHelper.ReadXMLValue(EnumeratedValues.AdminCommand, inputXML);
            sr.TransactionID = ParseHelper.ReadPropertyValue(EnumeratedValues.TransactionID, inputXML);
        }

        /// <summary>
        /// Copies the identifying fields and card data from a POS device reply into dr. The shared
        /// requestID is overwritten with the reply's RequestID, which later device requests and the
        /// service reply then use.
        /// </summary>
        public void parseXMLDeviceResponse(String inputXML, DeviceRequest dr)
        {
            dr.RequestType = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestType, inputXML);
            dr.PosID = ParseHelper.ReadPropertyValue(EnumeratedValues.PosID, inputXML);
            // An empty or missing RequestID in the reply sets requestID to whatever ParseHelper
            // returns for it.
            requestID = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestID, inputXML);
            dr.CardCircuit = ParseHelper.ReadXMLValue(EnumeratedValues.CardCircuit, inputXML);
            dr.CardNumber = ParseHelper.ReadXMLValue(EnumeratedValues.CardNumber, inputXML);
            dr.LocalCard = ParseHelper.ReadXMLValue(EnumeratedValues.LocalCard, inputXML);
            dr.AdditionalCardInfo = ParseHelper.ReadXMLValue(EnumeratedValues.AdditionalCardInfo, inputXML);
            dr.CardTrack1 = ParseHelper.ReadXMLValue(EnumeratedValues.CardTrack1, inputXML);
            dr.CardTrack2 = ParseHelper.ReadXMLValue(EnumeratedValues.CardTrack2, inputXML);
            dr.CardTrack3 = ParseHelper.ReadXMLValue(EnumeratedValues.CardTrack3, inputXML);
        }

        /// <summary>
        /// Driver receipt callback. While the TPROPS CSV report runs, the comma-separated text is
        /// turned into text lines. When the card response asks for a TCC, one is extracted from the
        /// receipt. The receipt then goes to the POS printer, immediately when status is 2, and the
        /// driver is told FLX_RECEIPT_OK.
        /// </summary>
        public void PrintReceipt(int status, string receipt, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc)
        {
            Logger.DoLog("DLLPath: " + DLLPath, PosID);
            Logger.DoLog("Receipt: " + receipt, PosID);
            // Depends on the admin function last set in cParam, so a receipt printed during that
            // report is treated as CSV.
            if (cParam.admin_func == FLX_ADMIN_FUNCTION.ADMIN_REPORT_TPROPS_CVS)
            {
                // A single pass: four spaces become two, not one.
                receipt = receipt.Replace("  ", " ");
                string[] csvFields = receipt.Split(',');
                string lines = "";
                // Fields are joined with closing and opening Textline tags between them; the first
                // field gets no opening tag and the last no closing tag. For example, "a,b,c"
                // becomes "a</Textline><Textline>b</Textline><Textline>c".
                for (int i = 0; i < csvFields.Length; i++)
                {
                    if (i != 0)
                        lines += "<Textline>";
                    lines += csvFields[i];
                    if (i != csvFields.Length - 1)
                        lines += "</Textline>";
                }
                receipt = lines;
            }
            bool ImmediatePrint = false;
            // Status 2 marks the receipt for immediate printing.
            if (status == 2)
                ImmediatePrint = true;
            try
            {
                // Only done when the card response asked for a TCC.
                if (cr.TCCInCardResponse)
                {
                    string receiptText = receipt;
                    receiptText = receiptText.Replace("\n", "");
                    // The receipt, with line breaks removed, is split at every run of eight
                    // digits, a hyphen and six digits (for example "12345678-123456"), and the
                    // first three characters of each piece are tested.
                    string[] parts = Regex.Split(receiptText, @"\d{8}-\d{6}", RegexOptions.None);
                    foreach (string part in parts)
                    {
                        // A piece shorter than three characters makes Substring throw. The catch
                        // logs it, and a TCC matched in an earlier piece is kept.
                        string tcc = part.Substring(0, 3);
                        if (Regex.IsMatch(tcc, @"\w\w\d", RegexOptions.None) ||
                            Regex.IsMatch(tcc, @"\w\@\d", RegexOptions.None))
                        {
                            cr.TCC = tcc;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.DoLog("TCC could not be found on receipt: " + e.StackTrace + " " + e.Source + " " + e.Message, PosID);
            }
            // The receipt is forwarded after the TCC search, so the TCC is set in cr before the
            // POS sees the receipt.
            sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_PRINT_RECEIPT, receipt, status, ImmediatePrint);
            rc = FLX_RECEIPT_CALLBACK_RETURN_VALUE.FLX_RECEIPT_OK;
        }

        /// <summary>
        /// Driver display callback; each status line is forwarded to the cashier display with its
        /// line number.
        /// </summary>
        public void DisplayStatus(string status, int line)
        {
            Logger.DoLog("Status: " + status + " line: " + line, PosID);
            sendDeviceMessage(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS, status, line, false);
        }

        /// <summary>
        /// Turns a display or print event into a DeviceRequest and sends it to the POS. Display
        /// requests carry fixed erase, timeout and text-code values; print requests carry the
        /// status, the receipt text and the immediate-print flag. Both use the card transaction ID,
        /// or the service transaction ID when the card one is empty.
        /// </summary>
        private void sendDeviceMessage(FLX_CALLBACK cmd, string text, int line, bool immediatePrint)
        {
            if (cmd.Equals(FLX_CALLBACK.FLX_CALLBACK_DISPLAY_STATUS))
            {
                DeviceRequest dr = new DeviceRequest(EnumeratedValues.Display);
                dr.DisplayMessage = text;
                dr.Line = line;
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
                // These three values are fixed for every display message.
                dr.Erase = "True";
                dr.TimeOut = "5000";
                dr.TextCode = "6505";
                // During service requests cr.TransactionID is empty after clearing, so the service
                // request's ID is used.
                string transactionID = cr.TransactionID.Length > 0 ? cr.TransactionID : sr.TransactionID;
                SendDeviceData(dr.BuildXMLRequestDisplay(transactionID));
            }
            else if (cmd.Equals(FLX_CALLBACK.FLX_CALLBACK_PRINT_RECEIPT))
            {
                DeviceRequest dr = new DeviceRequest(EnumeratedValues.Print);
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                dr.OutDeviceTarget = EnumeratedValues.Printer;
                // For print requests the line parameter carries the receipt status.
                dr.Status = line;
                dr.Receipt = text;
                dr.ImmediatePrint = immediatePrint ? "True" : "False";
                string transactionID = cr.TransactionID.Length > 0 ? cr.TransactionID : sr.TransactionID;
                SendDeviceData(dr.BuildXMLRequestPrint(transactionID));
            }
        }

        /// <summary>
        /// Driver callback with the card number. The PAN is the text before the first comma, and
        /// the card circuit is everything after it with commas removed; for example, "1111,AB,"
        /// gives "1111" and "AB". When SendGetCardConfirmation is set, the POS is asked to confirm
        /// the card and may change the amounts. Otherwise, the card is accepted.
        /// </summary>
        public void SetCardData(string cardnumber, FLX_CARDTYPE cardtype, ref FLX_CARDNUMBER_CMD rc)
        {
            Logger.DoLog("SET CARD DATA  Cardnumber:" + cardnumber + ", CardType:" + cardtype, PosID);
            // The input must contain a comma; Substring throws otherwise.
            cr.CardPAN = cardnumber.Substring(0, cardnumber.IndexOf(","));
            cr.CardCircuit = cardnumber.Substring(cardnumber.IndexOf(",") + 1).Replace(",", "");
            // Card confirmation lets the POS adjust the amounts after seeing the card, before the
            // driver reads them through SetExtendedAmount.
            if (SendGetCardConfirmation)
            {
                DeviceRequest dr = new DeviceRequest("GetCardConfirmation");
                dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                dr.CardNumber = cr.CardPAN;
                dr.CardCircuit = cr.CardCircuit;
                dr.AdditionalCardInfo = cardtype.ToString();
                string response = SendDeviceData(dr.BuildXMLRequestGetCardConfirmation());
                // No reply (accumulate mode, no connection or an error) rejects the card.
                if (response != "")
                {
                    // Amounts
                    string transactionAmount = ParseHelper.ReadXMLValue(EnumeratedValues.TransactionAmount, response);
                    if (transactionAmount != "")
                        cr.TransactionAmount = Convert.ToUInt32(transactionAmount);
                    string vatAmount = ParseHelper.ReadXMLValue(EnumeratedValues.VatAmount, response);
                    if (vatAmount != "")
                        cr.VatAmount = Convert.ToUInt32(vatAmount);
                    string feeAmount = ParseHelper.ReadXMLValue(EnumeratedValues.FeeAmount, response);
                    if (feeAmount != "")
                        cr.FeeAmount = Convert.ToUInt32(feeAmount);
                    string cashbackAmount = ParseHelper.ReadXMLValue(EnumeratedValues.CashbackAmount, response);
                    if (cashbackAmount != "")
                        cr.CashbackAmount = Convert.ToUInt32(cashbackAmount);

                    // Result
                    string confirmResult = ParseHelper.ReadXMLValue(EnumeratedValues.CardConfirmResult, response);
                    // Only an exact "Y" accepts the card.
                    if (confirmResult == "Y")
                        rc = FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_OK;
                    else
                        rc = FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_NOTOK;
                }
                else
                {
                    rc = FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_NOTOK;
                }
            }
            else
            {
                // Without confirmation, every card is accepted.
                rc = FLX_CARDNUMBER_CMD.FLX_CARDNUMBER_OK;
            }
        }

        public void displayReceiptText(string text)
        {
            Logger.DoLog("displayReceiptText: " + text, PosID);
        }

        /// <summary>
        /// Driver callback with early STAN and PAN data. The STAN is the six characters after the
        /// first ';'; for example, "abc;001234" gives 1234, which is stored in cParam.stan and in
        /// cr as text. A conversion failure is logged and the earlier values kept.
        /// </summary>
        private void EarlyStanPan(string textstring)
        {
            Logger.DoLog("Early STAN PAN: " + textstring, PosID);
            Logger.DoLog("EarlyStanPan: " + textstring.Substring(0, textstring.IndexOf(";")), PosID);
            try
            {
                // Convert.ToInt32 drops leading zeros, so cr.Stan holds "1234" rather than
                // "001234".
                cParam.stan = Convert.ToInt32(textstring.Substring(textstring.IndexOf(";") + 1, 6));
                cr.Stan = cParam.stan.ToString();
            }
            catch (Exception e)
            {
                Logger.DoLog("Error in EarlyStanPan: " + e.StackTrace + e.Source + e.Message, PosID);
            }
        }

        private void PrintStatus(string status, int line)
        {
            Logger.DoLog("PrintStatus " + status + " Line: " + line, PosID);
        }

        /// <summary>
        /// When SendAdviceFlag is set, forwards the driver's advice notification to the POS as an
        /// "AdviceFlag" request; the reply is not examined.
        /// </summary>
        private void PcbAdviceFlag()
        {
            if (SendAdviceFlag)
            {
                DeviceRequest dr = new DeviceRequest("AdviceFlag");
                dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
                dr.Message = "Please perform end-of-day routine.";
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                SendDeviceData(dr.BuildXMLRequestGetConfirmation());
            }
        }

        /// <summary>
        /// Driver menu callback. It stores the menu parameters in cParam and logs them by command.
        /// Command 2 shows the text, minus its last character, as a yes/no prompt on the POS; the
        /// answer goes to PcbMenuResult through CardPlacedCorrectAnswer. Other commands only log.
        /// </summary>
        private void PcbMenu(char command, int timeout, char lines, [MarshalAs(UnmanagedType.BStr)] String cLines)
        {
            Logger.DoLog("PcbMenu", PosID);
            string[] lineParam = cLines.Split(';');
            int i = 1;
            // Resets the menu result state before storing the new menu.
            cParam.menuResultRunning = 0;
            cParam.menuCommand = command;
            cParam.menuLinesData = cLines;
            cParam.menuLinesCnt = lines;
            cParam.menuTimeout = timeout;
            // Command values are compared as character codes; at 12 and above, up to `lines`
            // semicolon-separated lines are logged.
            if (command >= 12)
            {
                Logger.DoLog("Basic menu", PosID);
                Logger.DoLog(cLines, PosID);
                foreach (String line in lineParam)
                {
                    if (i > lines) break;
                    Logger.DoLog("Text menu line " + i + ": " + line, PosID);
                    i++;
                }
            }
            if (command == 1)
            {
                Logger.DoLog("Application list select menu.", PosID);
                Logger.DoLog(cLines, PosID);
            }

            // Only this command waits for a POS answer.
            if (command == 2)
            {
                Logger.DoLog(cLines + " " + timeout, PosID);
                DeviceRequest dr = new DeviceRequest("GetConfirmation");
                dr.OutDeviceTarget = EnumeratedValues.CashierDisplay;
                // The last character of the driver text is dropped; for example, "Card placed?;"
                // becomes "Card placed?". An empty text makes Substring throw.
                dr.Message = cLines.Substring(0, cLines.Length - 1);
                dr.PosID = PosID;
                dr.RequestID = requestID;
                dr.SequenceID = sequenceID.ToString();
                string response = SendDeviceData(dr.BuildXMLRequestGetConfirmation());
                Logger.DoLog("response: " + response, PosID);
                if (response != "")
                {
                    string result = ParseHelper.ReadXMLValue("Value", response);
                    // "Y" in any case counts as yes; the Ready flag lets PcbMenuResult report the
                    // answer once.
                    CardPlacedCorrectAnswer = result.Equals("Y", StringComparison.OrdinalIgnoreCase);
                    CardPlacedCorrectAnswerReady = true;
                }
            }
        }

        /// <summary>
        /// Driver request for a stored token. cr.TokenData is base64-decoded and copied into the
        /// driver's buffer. A missing buffer, or a token longer than the buffer, gives length 0,
        /// and length 0 aborts the transaction. TokenData is cleared afterwards, so a token can be
        /// supplied once per request.
        /// </summary>
        private void PutToken(ref Int32 tokenLength, ref Byte[] tokenData)
        {
            Logger.DoLog("PutToken", PosID, TraceType.Default);
            // An empty TokenData decodes to zero bytes, so a token request without TokenData also
            // aborts. Text that is not valid base64 makes FromBase64String throw.
            Byte[] token = Convert.FromBase64String(cr.TokenData);
            // A token that does not fit is replaced by an empty one rather than cut.
            if (tokenData == null || token.Length > tokenData.Length)
            {
                Logger.DoLog("PutToken data length " + token.Length + " exceeds token buffer", PosID, TraceType.Default);
                token = new Byte[0];
            }
            tokenLength = token.Length;
            if (tokenLength > 0)
                Array.Copy(token, tokenData, tokenLength);
            // Clearing prevents the same token from being supplied again.
            cr.TokenData = "";
            // The abort reaches the driver through its next PcbAbort poll.
            if (tokenLength == 0)
            {
                abort_transaction_selected = 1;
            }
            else Logger.DoLog("PutToken with length: " + tokenLength, PosID, TraceType.Default);
        }

        /// <summary>
        /// Driver callback that hands over a token. The whole array is stored base64-encoded in
        /// cr.TokenData for the card response, and the driver gets FLX_RECEIPT_OK.
        /// </summary>
        private void GetToken(Int32 TokenLength, [MarshalAs(UnmanagedType.SafeArray)] ref Byte[] tokenData, [MarshalAs(UnmanagedType.BStr)] String TokenID, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc)
        {
            Logger.DoLog("GetToken", PosID, TraceType.Default);
            // The full array is encoded regardless of TokenLength.
            cr.TokenData = Convert.ToBase64String(tokenData);
            rc = FLX_RECEIPT_CALLBACK_RETURN_VALUE.FLX_RECEIPT_OK;
            Logger.DoLog("TokenID: " + TokenID, PosID, TraceType.Default);
            Logger.DoLog("TokenLength: " + TokenLength, PosID, TraceType.Default);
        }

        /// <summary>
        /// Driver request for a scanned barcode. It returns the barcode taken from the card request
        /// with rc 1, or rc 0 with the ref values unchanged when there is none.
        /// </summary>
        private void PutScanBarcode(ref Int32 ScanBarCodeLength, [MarshalAs(UnmanagedType.BStr)] ref string ScanBarCode, ref Int32 rc)
        {
            Logger.DoLog("PutScanBarcode", PosID, TraceType.Default);
            if (cParam.ScanBarCode.Length > 0)
            {
                ScanBarCodeLength = cParam.ScanBarCodeLength;
                ScanBarCode = cParam.ScanBarCode;
                rc = 1;
            }
            else
            {
                rc = 0;
            }
            Logger.DoLog("PutScanBarcode ScanBarCodeLength=" + ScanBarCodeLength + " " + ScanBarCode + " rc=" + rc, PosID, TraceType.Default);
        }

        /// <summary>
        /// Answers the driver's menu poll with 1 for yes, -1 for no, or 0 while the POS has not
        /// answered yet.
        /// </summary>
        private void PcbMenuResult(ref Int32 rc, ref Int32 res)
        {
            Logger.DoLog("PcbMenuResult", PosID);
            if (CardPlacedCorrectAnswerReady)
            {
                if (CardPlacedCorrectAnswer)
                    rc = 1;
                else
                    rc = -1;
                // Clearing the Ready flag means each POS answer is reported once; later polls get
                // 0 until a new answer arrives.
                CardPlacedCorrectAnswerReady = false;
            }
            else
            {
                rc = 0;
            }
            Logger.DoLog(rc + " " + res, PosID);
        }

        /// <summary>
        /// Supplies the authorisation code to the driver. That is the code from the POS key input
        /// when AskForAuthCode is set; otherwise it is six spaces plus ",00", the same as an empty
        /// key input. rc is 1 in both cases.
        /// </summary>
        private void PcbStopList(ref String code, ref Int32 rc)
        {
            if (AskForAuthCode)
            {
                code = cParam.authorizationCode;
            }
            else
            {
                // The same placeholder ProcessResponseData produces for an empty key input.
                code = "      ,00";
            }
            rc = 1;
            Logger.DoLog("PcbStopList rc:" + rc + "  code:" + code + " Length of code=" + code.Length, PosID);
        }

        /// <summary>
        /// Driver poll asking whether IP forwarding should be interrupted. Repeated sync values are
        /// counted and logged as one line when the value changes. For example, calls with 5, 5, 5,
        /// 7 log "5", then "5 repeated 3 times" and "7", leaving the count at 1. rc is 1 only when
        /// BreakIPflag is set, and that flag is cleared after one use.
        /// </summary>
        private void PcbBreakIP(Int32 sync, ref Int32 rc)
        {
            Logger.DoLog("PcbBreakIP", PosID);
            // The first call logs the value directly because no repeat count has built up yet.
            if (last_sync_value != sync)
            {
                if (cnt_sync == 0)
                {
                    Logger.DoLog("BreakIP sync = " + sync, PosID);
                    last_sync_value = sync;
                }
                else
                {
                    Logger.DoLog("BreakIP sync = " + last_sync_value + " repeated " + cnt_sync + " times", PosID);
                    Logger.DoLog("BreakIP sync = " + sync, PosID);
                    last_sync_value = sync;
                    cnt_sync = 0;
                }
            }
            cnt_sync++;
            // Answering 1 also flushes the repeat count and restarts counting from this call.
            if (BreakIPflag)
            {
                rc = 1;
                Logger.DoLog("BreakIP sync = " + last_sync_value + " repeated " + cnt_sync + " times", PosID);
                if (sync != last_sync_value) Logger.DoLog("BreakIP sync = " + sync, PosID);
                last_sync_value = sync;
                cnt_sync = 1;
                BreakIPflag = false;
            }
            else rc = 0;
        }

        private void PcbHostAdvice(char tag, string text)
        {
            Logger.DoLog("PcbHostAdvice", PosID);
        }

        /// <summary>
        /// Logs the driver's pre-result and answers with rc 161 whatever the value.
        /// </summary>
        private void PreResult(PRERESULT_RETURN_VALUES result, ref int rc)
        {
            Logger.DoLog("\n\n\nPreResult: " + result.ToString() + "\n\n\n", PosID);
            rc = 161;
        }

        /// <summary>
        /// Only logs; value and currencyCode are left as the driver passed them.
        /// </summary>
        private void GetExtendedAmount(ref uint value, FLX_AMOUNT_TYPE type, ref FLX_CURR_CODES currencyCode)
        {
            Logger.DoLog("GetExtendedAmount", PosID);
        }

        /// <summary>
        /// Supplies the driver with the requested amount from cr and the transaction currency from
        /// cParam. Amount, fee, gratuity, VAT and cashback each map to their cr field; any other
        /// type gets 0. Amounts adjusted by the POS in SetCardData are picked up here.
        /// </summary>
        private void SetExtendedAmount(ref uint value, FLX_AMOUNT_TYPE type, ref FLX_CURR_CODES currencyCode)
        {
            currencyCode = cParam.currency;
            switch (type)
            {
                case FLX_AMOUNT_TYPE.FLX_AMOUNT_AMOUNT:
                    value = cr.TransactionAmount;
                    break;
                case FLX_AMOUNT_TYPE.FLX_AMOUNT_FEE:
                    value = cr.FeeAmount;
                    break;
                case FLX_AMOUNT_TYPE.FLX_AMOUNT_GRATUITY:
                    value = cr.GratuityAmount;
                    break;
                case FLX_AMOUNT_TYPE.FLX_AMOUNT_VAT:
                    value = cr.VatAmount;
                    break;
                case FLX_AMOUNT_TYPE.FLX_AMOUNT_BACK:
                    value = cr.CashbackAmount;
                    break;
                default:
                    value = 0;
                    break;
            }
            Logger.DoLog("SetExtendedAmount with type " + type + " " + value, PosID);
        }

        /// <summary>
        /// Driver callback with the extended receipt as semicolon-separated values. They are logged
        /// against the extended receipt labels read in RunOpen. Then the PSAM ID (field 9), card
        /// circuit (field 26, commas removed) and e-receipt token (field 30) are copied into the
        /// responses.
        /// </summary>
        private void GetBinaryReceipt(string receipt)
        {
            Logger.DoLog("BINARY RECEIPT:", PosID);
            Logger.DoLog(receipt, PosID);
            // Split never returns null, so the null test below depends only on the labels.
            cParam.ext_receipt = receipt.Split(';');
            // Labels exist only after a successful RunOpen; without them nothing is copied.
            if (cParam.ext_receipt != null && cParam.ext_receipt_labels != null)
            {
                int index = 0;
                foreach (string propsdata in cParam.ext_receipt)
                {
                    if (index < cParam.ext_receipt_labels.Length)
                    {
                        Logger.DoLog((index + 1).ToString().PadLeft(2) + ". " + cParam.ext_receipt_labels[index].PadRight(35) + ": " + propsdata, PosID);
                    }
                    else
                    {
                        Logger.DoLog((index + 1).ToString().PadLeft(2) + ". " + "No receipt label defined".PadRight(35) + ": " + propsdata, PosID);
                    }
                    index++;
                }
                // The fixed positions require at least 31 fields; a shorter receipt throws here.
                sr.PSAMID = cParam.ext_receipt[9];
                cr.PSAMID = cParam.ext_receipt[9];
                cr.CardCircuit = cParam.ext_receipt[26].Replace(",", "");
                cr.EReciptToken = cParam.ext_receipt[30];
            }
        }

        /// <summary>
        /// Asks the driver to drop the terminal's IP connection for the given terminal number; for
        /// RS232 it does nothing.
        /// </summary>
        public void KillCOMPortConnection(string TerminalNumber)
        {
            if (RS232orTCPIP.Equals(COM_TYPE.ETHERNET_COMM))
            {
                flxKillCOMPortConnection(ComPortOrIPAddress, TerminalNumber, 0);
            }
        }
        #endregion

        #endregion Constructor, access methods, dllmapping FOS5&PSAM

        #region destructors

        /// <summary>
        /// Tears this instance down in a fixed order. The listener and surveillance threads are
        /// aborted, the listener is stopped, the POS socket and device client are closed, and all
        /// network references are dropped. Then the driver DLL is freed and its file deleted. Each
        /// step that can fail is logged and the next step still runs.
        /// </summary>
        public void CloseTerminalAndFreeResources()
        {
            Logger.DoLog("Closing terminal: " + PosID + " " + ComPortOrIPAddress, PosID);
            try
            {
                // Throws, and is logged, when ReceiveData was never called and the thread is null.
                ReceiveDataThread.Abort();
            }
            catch (Exception e)
            {
                Logger.DoLog("Could not abort ReceiveDataThread" + e.StackTrace + e.Source + e.Message, PosID);
            }
            if (PortSurveillanceThread != null)
                PortSurveillanceThread.Abort();
            try
            {
                tcpListener.Stop();
                tcpListener = null;
            }
            catch (Exception e)
            {
                Logger.DoLog("Could not CloseTcpListener" + e.StackTrace + e.Source + e.Message, PosID);
            }
            if (socket != null)
                socket.Close();
            if (tcpClientSendData != null)
                tcpClientSendData.Close();
            socket = null;
            tcpListener = null;
            tcpClientSendData = null;
            DeviceStream = null;
            bool isLibraryFreed = false;
            // The DLL file can only be deleted once the library is unloaded, which is why
            // FreeLibrary comes first.
            try { isLibraryFreed = NativeMethods.FreeLibrary(pDll); }
            catch (Exception e) { Logger.DoLog("FreeLibrary: " + e.Message, PosID); }
            if (isLibraryFreed)
            {
                Logger.DoLog("Closed terminal: " + PosID + " " + ComPortOrIPAddress, PosID);
            }
            else
            {
                Logger.DoLog("Could not free library: " + PosID + " " + ComPortOrIPAddress, PosID);
            }
            // The file deleted is the same one loaded in RegisterCallBacks, so the next
            // RegisterCallBacks call needs the file in place again.
            try { File.Delete(EnumeratedValues.MapPath(EnumeratedValues.StaticPath + DLLPath + "flxdrv.dll")); }
            catch (Exception e) { Logger.DoLog("Could not delete flxdrv.dll: " + e.StackTrace + " " + e.Source + " " + e.Message, PosID); }
        }

        #endregion

        /// <summary>
        /// Turns the contactless bit (512, hex 0x0200) in the driver's extended ECR functions on or
        /// off. The current mask is read first, and a set command is sent only when the bit
        /// actually has to change. For example, a mask of 0x0004 becomes 0x0204 when enabling, and
        /// 0x0204 becomes 0x0004 when disabling.
        /// </summary>
        internal void EnableContactless(bool enable)
        {
            // Bit 9 of the extended-function mask.
            int contactlessFlag = 512;
            // The get command overwrites ECRExtendedFunctions, so the bit test below uses the
            // driver's current mask rather than the field's earlier value.
            int result = flxGetSetExtendedEcrFunctions((byte)FLX_ECREXTCMD.ADMIN_GET_ECR_EXTENDED_FUNCTIONS, ref ECRExtendedFunctions);
            Logger.DoLog("ADMIN_GET_ECR_EXTENDED_FUNCTIONS result: " + result + " value: " + ECRExtendedFunctions.ToString("X4"), PosID);
            if (enable)
            {
                if ((ECRExtendedFunctions & contactlessFlag) != contactlessFlag)
                {
                    // OR sets only the contactless bit and leaves all other bits as read.
                    ECRExtendedFunctions |= contactlessFlag;
                    result = flxGetSetExtendedEcrFunctions((byte)FLX_ECREXTCMD.ADMIN_SET_ECR_EXTENDED_FUNCTIONS, ref ECRExtendedFunctions);
                    Logger.DoLog("ADMIN_SET_ECR_EXTENDED_FUNCTIONS result: " + result + " value: " + ECRExtendedFunctions.ToString("X4"), PosID);
                }
                else
                {
                    Logger.DoLog("Contactless already enabled", PosID);
                }
            }
            else
            {
                if ((ECRExtendedFunctions & contactlessFlag) > 0)
                {
                    // XOR clears the bit here because this branch runs only when the bit is set.
                    ECRExtendedFunctions ^= contactlessFlag;
                    result = flxGetSetExtendedEcrFunctions((byte)FLX_ECREXTCMD.ADMIN_SET_ECR_EXTENDED_FUNCTIONS, ref ECRExtendedFunctions);
                    Logger.DoLog("ADMIN_SET_ECR_EXTENDED_FUNCTIONS result: (" + result + ")(" + ECRExtendedFunctions.ToString("X4") + ")", PosID);
                }
                else
                {
                    Logger.DoLog("Contactless already disabled", PosID);
                }
            }
        }
    }
}
