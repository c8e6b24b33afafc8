/*
 * Successes lie below 0x80 and rejections at 0x80 or above, so the high bit tells them apart.
 */
namespace PointTerminal
{
    public enum PRERESULT_RETURN_VALUES
    {
        SUCCESS = 0,
        SUCCESS_SIGNATURE_ACCEPTED = 1,
        REJECTED_BY_NETS = 0x80,
        REJECTED_SIGNATURE = 0x81,
        REJECTED = 0x82
    }
}
