/*
 * Lays out a 30-byte header with Pack = 1, so fields sit back to back with no padding; DATA_SIZE
 * starts at offset 26, right after FLOW and CONTENT_TYPE.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PmcHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] MAGIC_SIGN;
        public Byte VERSION;
        public Byte COMPRESSION_TYPE;
        public Int32 SESSIONID;
        public Int64 PREVIOUS_SEQUENCE;
        public Int32 SEQUENCE_DELTA;
        public Int32 SUBGROUP;
        public Byte FLOW;
        public Byte CONTENT_TYPE;
        public Int32 DATA_SIZE;
    }
}
