/*
 * Holds one transaction from request to result. Transaction sets the request fields, and the
 * driver callbacks read them back for amounts, bar code and authorisation code. The callbacks also
 * write the card, STAN, hashes and binary receipt fields while the transaction runs. Result and
 * Error are set just before TransactionFinished is raised.
 */
using System;

namespace PointTerminal
{
    /// <summary>
    /// Everything known about a finished transaction: the driver's result, the amounts asked for,
    /// the card, and the Binary* fields of the binary receipt in the driver's order.
    /// </summary>
    public class FlexTransactionData : EventArgs
    {
        /// <summary>
        /// The driver's return code, or CONNECT_SYSTEM_ERROR when the call threw. Error is the code
        /// the driver wrote back.
        /// </summary>
        public uint Result { get; set; }
        public uint Error { get; set; }
        public uint Amount { get; set; }
        public uint AmountFee { get; set; }
        public uint AmountGratuity { get; set; }
        public uint AmountCashback { get; set; }
        public int Currency { get; set; }
        /// <summary>
        /// Set by the early STAN/PAN callback, or else from BinaryStan. It also names the saved
        /// receipt ID-&lt;STAN&gt;.txt.
        /// </summary>
        public string STAN { get; set; }
        /// <summary>
        /// Written by both the card-data callback and the early STAN/PAN callback, so the later of
        /// the two wins.
        /// </summary>
        public string PAN { get; set; }
        public string CRC { get; set; }
        /// <summary>
        /// Copied from BinaryTransactionTime whenever a binary receipt arrives.
        /// </summary>
        public string DTHR { get; set; }
        /// <summary>
        /// Each Binary* property is filled from the extended label that matches its name without
        /// "Binary"; without such a label it stays null.
        /// </summary>
        public string BinaryTransactionTime { get; set; }
        public string BinaryAmountTotal { get; set; }
        public string BinaryAmountExtra { get; set; }
        public string BinaryAmountFee { get; set; }
        public string BinaryAmountGratuity { get; set; }
        public string BinaryCurrencyCode { get; set; }
        public string BinaryStan { get; set; }
        public string BinaryPSAMCreator { get; set; }
        public string BinaryPSAMID { get; set; }
        public string BinaryStatus { get; set; }
        public string BinaryASW1ASW2 { get; set; }
        public string BinaryCVMStatus { get; set; }
        public string BinaryAuthorizationCode { get; set; }
        public string BinaryCardName { get; set; }
        public string BinaryTerminalID { get; set; }
        public string BinaryAgreementNumber { get; set; }
        public string BinaryName { get; set; }
        public string BinaryCity { get; set; }
        public string BinaryAddress { get; set; }
        public string BinaryZip { get; set; }
        public string BinaryPhone { get; set; }
        public string BinaryCVR { get; set; }
        public string BinaryRefNumber { get; set; }
        public string BinaryDCCCurrency { get; set; }
        public string BinaryDCCRate { get; set; }
        public string BinaryCRC { get; set; }
        public string BinaryBatchNumber { get; set; }
        public string BinaryCancellationActive { get; set; }
        public string BinaryVAT { get; set; }
        public string BinaryEReceipt { get; set; }
        public string BinaryBalance { get; set; }
        public string BinaryBack { get; set; }
        public string BinaryDCCTotal { get; set; }
        public string BinaryDCCFee { get; set; }
        public string BinaryDCCGratuity { get; set; }
        public string BinaryCardDataSource { get; set; }
        public string BinaryAID { get; set; }
        public string BinaryATC { get; set; }
        public string BinaryAED { get; set; }
        public string BinaryARC { get; set; }
        public string BinaryExpiryData { get; set; }
        /// <summary>
        /// The type sent to the driver also carries the key-entry flag, which is not stored here.
        /// </summary>
        public int TransType { get; set; }
        public int MI { get; set; }
        public string Password { get; set; }
        public string AuthCode { get; set; }
        public string Token { get; set; }
        public uint RefNr { get; set; }
        public string BarCode { get; set; }
        public string Hash1 { get; set; }
        public string Hash2 { get; set; }
        public string Hash3 { get; set; }
        public string Hash4 { get; set; }
        public string Hash5 { get; set; }
        public string Hash6 { get; set; }
        public string Hash7 { get; set; }
        public string Hash8 { get; set; }
        public string Hash9 { get; set; }
        public string Hash10 { get; set; }
        public string JsonResult { get; set; }
        /// <summary>
        /// Taken from the value at the extended label spelled exactly "TCC", so case and '_' matter
        /// here.
        /// </summary>
        public string TCC { get; set; }
    }
}
