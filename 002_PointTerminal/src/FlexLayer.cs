using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PointTerminal
{
    /// <summary>
    /// The binding to the terminal driver flxdrv.dll: its stdcall "VB" exports, the callback
    /// types it calls back through, and the answers the display window gives to its polled
    /// questions. Under Mono "flxdrv" is found as flxdrv.so / libflxdrv.so next to the assembly.
    /// </summary>
    internal static class FlexLayer
    {
        private const string Dll = "flxdrv";

        // Set to 1 by the display window when the clerk asks to abort the transaction; the driver
        // polls it through the abort callback.
        internal static int abort_transaction_selected;
        // Menu lines from the driver's menu callback, separated by ';'.
        internal static string menuLinesData = "";

        [DllImport(Dll, EntryPoint = "_flxConnectVB@4", CallingConvention = CallingConvention.StdCall)]
        internal static extern CONNECT_RETURN_VALUES flxConnect(int dummy);
        [DllImport(Dll, EntryPoint = "_flxOpenVB@0", CallingConvention = CallingConvention.StdCall)]
        internal static extern CONNECT_RETURN_VALUES flxOpen();
        [DllImport(Dll, EntryPoint = "_flxCloseVB@0", CallingConvention = CallingConvention.StdCall)]
        internal static extern CONNECT_RETURN_VALUES flxClose();
        [DllImport(Dll, EntryPoint = "_flxDisconnectVB@0", CallingConvention = CallingConvention.StdCall)]
        internal static extern CONNECT_RETURN_VALUES flxDisconnect();
        [DllImport(Dll, EntryPoint = "_flxSetConfigurationVB@16", CallingConvention = CallingConvention.StdCall)]
        internal static extern RETURN_VALUES flxSetConfiguration(int conf, int comType, string port, int baud);
        [DllImport(Dll, EntryPoint = "_flxSetTraceVB@4", CallingConvention = CallingConvention.StdCall)]
        internal static extern void flxSetTrace(FLX_TRACE_LEVEL level);
        [DllImport(Dll, EntryPoint = "_flxInitCallbackVB@8", CallingConvention = CallingConvention.StdCall)]
        private static extern void flxInitCallback(FLX_CALLBACK methodId, IntPtr callback);
        [DllImport(Dll, EntryPoint = "_flxTerminalPropertiesVB@16", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr flxTerminalProperties(FLX_PROPSCOMMAND command, ref TerminalPropertiesData str, uint length, ref uint error);
        [DllImport(Dll, EntryPoint = "_flxAdministrationVB@8", CallingConvention = CallingConvention.StdCall)]
        internal static extern RETURN_VALUES flxAdministration(FLX_ADMIN_FUNCTION func, ref uint error);
        [DllImport(Dll, EntryPoint = "_flxCardTransactionVB@24", CallingConvention = CallingConvention.StdCall)]
        internal static extern RETURN_VALUES flxCardTransaction(FLX_TRANSTYPE transactionType, uint amount, FLX_CURR_CODES currencyCode, FLX_MERCHANT_INITIATIVE merchantInitiative, uint refno, ref uint error);
        // A pointer, so the 64 chars stay UTF-16 (128 bytes) as the driver writes them.
        [DllImport(Dll, EntryPoint = "_flxGetDCPropertiesVB@12", CallingConvention = CallingConvention.StdCall)]
        internal static extern unsafe RETURN_VALUES flxGetDCProperties(int command, ref STAN refStan, DC_RESULT* dc_res);
        [DllImport(Dll, EntryPoint = "_flxDropIpVB@12", CallingConvention = CallingConvention.StdCall)]
        internal static extern int flxDropIp(string ip_addr, string terminal_ident, int to_do);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void DisplayStatusDelegate([MarshalAs(UnmanagedType.BStr)] string cStat, int line);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PrintReceiptDelegate(int receipt_status, [MarshalAs(UnmanagedType.BStr)] string data, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbAbortDelegate(ref FLX_ABORT_CMD abort);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void SetCarddataDelegate([MarshalAs(UnmanagedType.BStr)] string cPan, FLX_CARDTYPE cardtype, ref FLX_CARDNUMBER_CMD rc);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void BStrDelegate([MarshalAs(UnmanagedType.BStr)] string data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbVerSigConfirmDelegate(ref FLX_SIGNATURE rc);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbMenuDelegate(char command, int timeout, char lines, [MarshalAs(UnmanagedType.BStr)] string cLines);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbMenuResultDelegate(ref int rc, ref int res);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbStopListDelegate([MarshalAs(UnmanagedType.BStr)] ref string code, ref int rc);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbSetExtendedAmountDelegate(ref uint value, FLX_AMOUNT_TYPE type, ref FLX_CURR_CODES currencyCode);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbPutScanBarCode(ref int length, [MarshalAs(UnmanagedType.BStr)] ref string barCode, ref int rc);
        // The token arrays are SAFEARRAY* passed by reference; they are read and written through
        // SafeArrayData, which Mono can do as well.
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbGetTokenDelegate(int tokenLength, ref IntPtr tokenData, [MarshalAs(UnmanagedType.BStr)] string tokenID, ref FLX_RECEIPT_CALLBACK_RETURN_VALUE rc);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void PcbPutTokenDelegate(ref int tokenLength, ref IntPtr tokenData);

        // Registered delegates are kept here so the collector never frees one the driver calls.
        private static readonly List<Delegate> callbacks = new List<Delegate>();

        internal static void InitCallback(FLX_CALLBACK methodId, Delegate callback)
        {
            callbacks.Add(callback);
            flxInitCallback(methodId, Marshal.GetFunctionPointerForDelegate(callback));
        }

        internal static void PcbAbort(ref FLX_ABORT_CMD abort)
        {
            abort = abort_transaction_selected == 1 ? FLX_ABORT_CMD.FLX_OPERATORWISHTOABORT : FLX_ABORT_CMD.FLX_OPERATORDONOTWISHTOABORT;
        }

        /// <summary>
        /// Hands data (ASCII, e.g. "208,12" for a props set command) to the driver and returns the
        /// text it answers (a BSTR).
        /// </summary>
        internal static unsafe string TerminalProperties(FLX_PROPSCOMMAND command, string data, ref uint error)
        {
            TerminalPropertiesData buffer = new TerminalPropertiesData();
            for (int i = 0; i < data.Length && i < 999; i++)
                buffer.data[i] = (byte)data[i];
            IntPtr answer = flxTerminalProperties(command, ref buffer, 1000, ref error);
            return answer == IntPtr.Zero ? "" : Marshal.PtrToStringBSTR(answer);
        }

        // SAFEARRAY of bytes: cDims, fFeatures (2 bytes each), cbElements, cLocks (4 each), pvData
        // (aligned to the pointer size), then cElements of the first bound.
        private static readonly int pvDataOffset = IntPtr.Size == 8 ? 16 : 12;

        internal static byte[] SafeArrayData(IntPtr safeArray)
        {
            if (safeArray == IntPtr.Zero) return new byte[0];
            byte[] data = new byte[Marshal.ReadInt32(safeArray, pvDataOffset + IntPtr.Size)];
            Marshal.Copy(Marshal.ReadIntPtr(safeArray, pvDataOffset), data, 0, data.Length);
            return data;
        }

        // Copies data into the driver's array, as much as it holds; returns the count copied.
        internal static int SetSafeArrayData(IntPtr safeArray, byte[] data)
        {
            int length = safeArray == IntPtr.Zero ? 0 : Math.Min(data.Length, Marshal.ReadInt32(safeArray, pvDataOffset + IntPtr.Size));
            if (length > 0) Marshal.Copy(data, 0, Marshal.ReadIntPtr(safeArray, pvDataOffset), length);
            return length;
        }
    }
}
