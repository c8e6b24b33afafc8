/*
 * Packed 1000-byte inline buffer, the same size as ExtraAppReply's data field.
 */
using System.Runtime.InteropServices;

namespace PointTerminal
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe public struct TerminalPropertiesData
    {
        public fixed byte data[1000];
    }
}
