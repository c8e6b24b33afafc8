/*
 * Two abort answers, 0x01 and 0x02; the zero default names neither.
 */
namespace PointTerminal
{
    public enum FLX_ABORT_CMD
    {
        FLX_OPERATORWISHTOABORT = 0x01,
        FLX_OPERATORDONOTWISHTOABORT = 0x02
    }
}
