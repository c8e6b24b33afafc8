/*
 * Grouped by value: 0x00, 0x50, 0x60, then the forced modes 0x80 to 0x82.
 */
namespace PointTerminal
{
    public enum FLX_MERCHANT_INITIATIVE
    {
        MI_PIN = 0x00,
        MI_ONLINE = 0x50,
        MI_OFFLINE = 0x60,
        MI_FORCED_CVM = 0x80,
        MI_FORCED_PIN = 0x81,
        MI_FORCED_SIGNATURE = 0x82
    }
}
