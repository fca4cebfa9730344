/*
 * Lays out a 512-byte packet; cCompData's 508 bytes equal one NSEFO_COMPRESSED_DATA, a 2-byte
 * length plus 506 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSEFO_BCAST_PACKET
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Machine;
        public Int16 NoOfPacket;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 508)]
        public Byte[] cCompData;
    }
}
