/*
 * Lays out a 482-byte broadcast: the 48-byte header, the Int16 NoOfRecord, then room for six
 * 72-byte NSEFO_INDEX_DATA records.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct NSEFO_BCAST_INDICES
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSEFO_BCAST_HEAD head;
        public Int16 NoOfRecord;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Struct)]
        public NSEFO_INDEX_DATA[] IndexData;
    }
}
