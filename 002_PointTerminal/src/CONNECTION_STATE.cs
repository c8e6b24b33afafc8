/*
 * Four link states numbered 0 to 3 in declared order; DISCONNECTED is the zero default.
 */
namespace PointTerminal
{
    public enum CONNECTION_STATE
    {
        DISCONNECTED,
        CONNECTED,
        OPEN,
        OPEN_NP         /* Not present */
    }
}
