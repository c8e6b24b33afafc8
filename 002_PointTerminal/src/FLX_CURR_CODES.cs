/*
 * Currency values are ISO 4217 numeric codes, for example USD 840, and ExtendedAmountEventArgs
 * carries one.
 */
namespace PointTerminal
{
    public enum FLX_CURR_CODES
    {
        DKK = 208,
        ISK = 352,
        JPY = 392,
        NOK = 578,
        SEK = 752,
        CHF = 756,
        GBP = 826,
        USD = 840,
        EUR = 978,
        DCC = 999
    };
}
