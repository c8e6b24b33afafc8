namespace PointTerminal
{
    /// <summary>
    /// Values 0x00 to 0x0F are one unbroken run; new types go after 0x0F.
    /// </summary>
    public enum FLX_TRANSTYPE
    {
        FLX_TRANS_PURCHASE = 0x00,
        FLX_TRANS_REFUND = 0x01,
        FLX_TRANS_ORIGINAL_AUTH = 0x02,
        FLX_TRANS_SUPP_AUTH = 0x03,
        FLX_TRANS_CAPTURE = 0x04,
        FLX_TRANS_REVERSAL_AUTH = 0x05,
        // Prepaid transactions
        FLX_TRANS_PREPAID_PURCHASE = 0x06,
        FLX_TRANS_PREPAID_REFUND = 0x07,
        FLX_TRANS_PREPAID_ORIGINAL_AUTH = 0x08,
        FLX_TRANS_PREPAID_SCAN_PURCHASE = 0x09,
        FLX_TRANS_PREPAID_SCAN_REFUND = 0x0A,
        FLX_TRANS_PREPAID_SCAN_ORIGINAL_AUTH = 0x0B,
        // DCC Transactions
        FLX_TRANS_CANCELLATION = 0x0C,
        // Check card transaction
        FLX_TRANS_CARDCHECK = 0x0D,
        // Post purchase and refund
        FLX_TRANS_POST_PURCHASE = 0x0E,
        FLX_TRANS_POST_REFUND = 0x0F,
        // Key entered card number: a flag bit OR-ed into the type, as FLX_KEY_ENTRY.KEY_ENTRY
        FLX_TRANS_MANUALLY = 0x80,
    }
}
