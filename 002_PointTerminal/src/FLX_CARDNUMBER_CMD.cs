/*
 * Answer codes for card number handling, carried as SetCardDataEventArgs.RC. Besides not-OK
 * (0x00), OK (0x01) and OK-confirm (0x03), seventeen extra-application actions fill 0x04 to 0x14,
 * and silent abort sits at 0x80.
 */
namespace PointTerminal
{
    public enum FLX_CARDNUMBER_CMD
    {
        FLX_CARDNUMBER_NOTOK = 0x00,
        FLX_CARDNUMBER_OK = 0x01,
        FLX_CARDNUMBER_OK_CONFIRM = 0x03,
        /// <summary>
        /// Action n has the value 0x04 + n; for example, action 10 is 0x0E and action 16 is 0x14.
        /// </summary>
        FLX_EXTRA_APPLICATION_ACTION_0 = 0x04,
        FLX_EXTRA_APPLICATION_ACTION_1 = 0x05,
        FLX_EXTRA_APPLICATION_ACTION_2 = 0x06,
        FLX_EXTRA_APPLICATION_ACTION_3 = 0x07,
        FLX_EXTRA_APPLICATION_ACTION_4 = 0x08,
        FLX_EXTRA_APPLICATION_ACTION_5 = 0x09,
        FLX_EXTRA_APPLICATION_ACTION_6 = 0x0A,
        FLX_EXTRA_APPLICATION_ACTION_7 = 0x0B,
        FLX_EXTRA_APPLICATION_ACTION_8 = 0x0C,
        FLX_EXTRA_APPLICATION_ACTION_9 = 0x0D,
        FLX_EXTRA_APPLICATION_ACTION_10 = 0x0E,
        FLX_EXTRA_APPLICATION_ACTION_11 = 0x0F,
        FLX_EXTRA_APPLICATION_ACTION_12 = 0x10,
        FLX_EXTRA_APPLICATION_ACTION_13 = 0x11,
        FLX_EXTRA_APPLICATION_ACTION_14 = 0x12,
        FLX_EXTRA_APPLICATION_ACTION_15 = 0x13,
        FLX_EXTRA_APPLICATION_ACTION_16 = 0x14,
        /// <summary>
        /// 0x80 is the high bit alone, clear of the 0x00 to 0x14 range used above.
        /// </summary>
        FLX_CARDNUMBER_OK_SILENTABORT = 0x80
    }
}
