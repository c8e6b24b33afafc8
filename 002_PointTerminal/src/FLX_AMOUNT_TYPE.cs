/*
 * Kinds of amount, 0 to 4, carried as ExtendedAmountEventArgs.Type.
 */
namespace PointTerminal
{
    public enum FLX_AMOUNT_TYPE
    {
        FLX_AMOUNT_AMOUNT = 0,
        FLX_AMOUNT_FEE = 1,
        FLX_AMOUNT_GRATUITY = 2,
        FLX_AMOUNT_VAT = 3,
        FLX_AMOUNT_BACK = 4
    };
}
