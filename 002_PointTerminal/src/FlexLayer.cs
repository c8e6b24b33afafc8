namespace PointTerminal
{
    /// <summary>
    /// The binding to the terminal driver flxdrv.dll.
    /// </summary>
    internal static class FlexLayer
    {
        // Set to 1 by the display window when the clerk asks to abort the transaction.
        internal static int abort_transaction_selected;
        // Menu lines from the driver's menu callback, separated by ';'.
        internal static string menuLinesData = "";
    }
}
