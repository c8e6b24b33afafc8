/*
 * Card type carried by SetCardDataEventArgs; PBS_CARD is the zero default.
 */
namespace PointTerminal
{
    public enum FLX_CARDTYPE
    {
        PBS_CARD = 0,
        OTHER_CARD = 1
    }
}
