/*
 * Lays out 508 bytes, the size of NSEFO_BCAST_PACKET.cCompData: an Int16 then a 506-byte buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSEFO_COMPRESSED_DATA
    {
        public Int16 PacketLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 506)]
        public Byte[] Buffer;
    }
}
