/*
 * The single high bit 0x80, so OR-ing it into a transaction type keeps the low bits readable;
 * refund 0x01 becomes 0x81.
 */
namespace PointTerminal
{
    enum FLX_KEY_ENTRY
    {
        KEY_ENTRY = 0x80
    }
}
