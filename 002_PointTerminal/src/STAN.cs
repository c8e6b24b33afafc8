/*
 * Packed 20-byte inline buffer with no padding, sizeof 20.
 */
using System.Runtime.InteropServices;

namespace PointTerminal
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe public struct STAN
    {
        public fixed byte data[20];
    }

}
