/*
 * Holds 64 chars inline, packed without padding, so sizeof is 128 bytes.
 */
using System.Runtime.InteropServices;

namespace PointTerminal
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe public struct DC_RESULT
    {
        public fixed char data[64];
    }

}
