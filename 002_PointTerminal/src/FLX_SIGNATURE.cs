/*
 * Signature answer; 2 leaves the result open rather than OK or not OK.
 */
namespace PointTerminal
{
    public enum FLX_SIGNATURE
    {
        SIGNATURE_NOTOK = 0,
        SIGNATURE_OK = 1,
        SIGNATURE_NOTKNOWNYET = 2
    }
}
