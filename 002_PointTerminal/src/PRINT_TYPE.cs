namespace PointTerminal
{
    /// <summary>
    /// Implicit values start at 0, so reordering changes the printer each stored number selects.
    /// </summary>
    enum PRINT_TYPE
    {
        /**
           * Print to screen
           */
        SCREEN,
        /**
           * Windows raw data print
           */
        WINDOWS,
        /**
           * Print via LPT1 to an EPSON printer
           */
        RAW_EPSON,
        /**
           * Print via LPT1 to an AXIOHM printer.
           * The 'Trimmer Off' switch is to be in the off position
           * The 'Auto Print Cut Speed' switch is to be in the X23 position
           * The 'Auto Tear' switch is to be in the On position
           * The 'Dip switch 1-6' that comes with the printer can all be in the 'ON' postion, providing character set PC865 (Nordic)
           */
        RAW_AXIOHM,

        /**
         * Print to capture file.
         */
        RAW_IBM,
        /*
         * Print via LPT1 to a BIXOLON printer
         */
        RAW_BIXOLON,
        /*
         * Print to capture file.
         */
        RAW_EXTENDEDASCIIFILE
    }
}
