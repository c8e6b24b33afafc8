/*
 * Event argument classes that carry terminal callback data to handlers. Each is a plain property
 * bag derived from EventArgs, with no logic of its own. Several have a settable RC property, so a
 * handler can set an answer on the object it was given. Length values are separate properties and
 * are not derived from the arrays or strings beside them.
 */
using System;

namespace PointTerminal
{
    /// <summary>
    /// Result and error are plain ints; no enum type is applied to them here.
    /// </summary>
    public class TransactionEventArgs : EventArgs
    {
        public int Result { get; set; }
        public int error { get; set; }
        public TransactionEventArgs() { }
    }

    public class ReceiptStr : EventArgs
    {
        public string Receipt { get; set; }
        public ReceiptStr() { }
    }

    /// <summary>
    /// PrintImmediately stays false unless it is set.
    /// </summary>
    public class ReceiptStrImmediately : EventArgs
    {
        public string Receipt { get; set; }
        public bool PrintImmediately { get; set; }
        public ReceiptStrImmediately() { }
    }

    public class PrintReceiptEventArgs : EventArgs
    {
        public int ReceiptStatus { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// If RC is never set it stays FLX_RECEIPT_NOTOK, the zero value.
        /// </summary>
        public FLX_RECEIPT_CALLBACK_RETURN_VALUE RC { get; set; }

        public PrintReceiptEventArgs() { }
    }

    public class EarlyStanPanEventArgs : EventArgs
    {
        public string Data { get; set; }
        public EarlyStanPanEventArgs() { }
    }

    public class GetTokenEventArgs : EventArgs
    {
        public int TokenLength { get; set; }
        public byte[] TokenData { get; set; }
        public string TokenID { get; set; }
        /// <summary>
        /// Like PrintReceiptEventArgs, RC defaults to FLX_RECEIPT_NOTOK when left unset.
        /// </summary>
        public FLX_RECEIPT_CALLBACK_RETURN_VALUE RC { get; set; }
        public GetTokenEventArgs() { }
    }

    public class PutTokenEventArgs : EventArgs
    {
        public int TokenLength { get; set; }
        public byte[] TokenData { get; set; }
        public PutTokenEventArgs() { }
    }

    public class SetCardDataEventArgs : EventArgs
    {
        public string CardNumber { get; set; }
        public FLX_CARDTYPE CardType { get; set; }
        /// <summary>
        /// RC defaults to FLX_CARDNUMBER_NOTOK (0x00), and CardType defaults to PBS_CARD, unless a
        /// handler sets them.
        /// </summary>
        public FLX_CARDNUMBER_CMD RC { get; set; }
        public SetCardDataEventArgs() { }
    }

    public class PcbStopListEventArgs : EventArgs
    {
        public string Code { get; set; }
        /// <summary>
        /// RC is a raw int with a default of 0.
        /// </summary>
        public int RC { get; set; }
    }

    public class PcbBreakIPEventArgs : EventArgs
    {
        public int Sync { get; set; }
        public int RC { get; set; }
    }

    public class ExtendedAmountEventArgs : EventArgs
    {
        /// <summary>
        /// Value is unsigned, so it cannot hold a negative amount.
        /// </summary>
        public uint Value { get; set; }
        public FLX_AMOUNT_TYPE Type { get; set; }
        /// <summary>
        /// Left unset, CurrencyCode is 0, which matches no FLX_CURR_CODES member.
        /// </summary>
        public FLX_CURR_CODES CurrencyCode { get; set; }
    }

    public class EIEDataReceivedEventArgs : EventArgs
    {
        public int EIELength { get; set; }
        public byte[] EIE_DATA_BLOCK { get; set; }
        /// <summary>
        /// Unlike EIEData2HostEventArgs, this class also carries a Result.
        /// </summary>
        public int Result { get; set; }
    }

    public class EIEData2HostEventArgs : EventArgs
    {
        public int EIELength { get; set; }
        public byte[] EIE_DATA_BLOCK { get; set; }
    }

    public class PutScanBarCodeEventArgs : EventArgs
    {
        /// <summary>
        /// Length is set independently of Barcode and is not computed from Barcode.Length.
        /// </summary>
        public int Length { get; set; }
        public string Barcode { get; set; }
        public int RC { get; set; }
    }
}
