/*
 * Lays out a 478-byte broadcast: the 48-byte header, the Int16 NoOfRecord, then two 214-byte
 * NSEFO_MBP_DATA records.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSEFO_BCAST_ONLY_MBP
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSEFO_BCAST_HEAD head;
        public Int16 NoOfRecord;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public NSEFO_MBP_DATA[] data;
    }
}
