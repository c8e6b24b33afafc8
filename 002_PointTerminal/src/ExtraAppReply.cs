/*
 * Packed reply block with four one-byte header fields followed by 1000 data bytes, 1004 bytes in
 * all.
 */
using System.Runtime.InteropServices;

namespace PointTerminal
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    unsafe public struct ExtraAppReply
    {
        public byte appno;
        public byte version;
        public byte error;
        public byte last_block;

        public fixed byte data[1000];
    }
}
