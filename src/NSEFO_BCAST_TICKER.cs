/*
 * Lays out a 492-byte broadcast: the 48-byte header, the Int16 NoOfRecord, then seventeen 26-byte
 * NSEFO_MKT_DATA records.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct NSEFO_BCAST_TICKER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSEFO_BCAST_HEAD head;
        public Int16 NoOfRecord;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17, ArraySubType = UnmanagedType.Struct)]
        public NSEFO_MKT_DATA[] TickerData;
    }
}
