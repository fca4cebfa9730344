/*
 * Gives the 48-byte header at the start of the indices, ticker and MBP broadcast structs, with
 * filler arrays reserving bytes around the typed fields.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSEFO_BCAST_HEAD
    {
        /// <summary>
        /// When the struct is marshalled to native memory, each filler array must hold exactly its
        /// SizeConst bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] filler1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] filler2;
        public Int32 logTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] filler3;
        public Int16 TransCode;
        public Int16 ErrorCode;
        public Int32 BCSeqNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] filler4;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] filler5;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] filler6;
        public Int16 MessageLength;
    }
}
