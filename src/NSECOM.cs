/*
 * Declares Pack = 2 sequential layouts for NSECOM BCAST data: the 512-byte outer packet and
 * compressed-data block, a 48-byte header, a two-record MBP message, an index record, and a
 * seventeen-entry ticker message. The header and packet omit CharSet, which changes nothing
 * because none of their fields are strings or chars, so they lay out exactly like their NSECM
 * counterparts.
 */
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSECOM_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] filler1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] filler2;
        public int logTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] filler3;
        public short TransCode;
        public short ErrorCode;
        public int BCSeqNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] filler4;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] filler5;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] filler6;
        /// <summary>
        /// The sum 8 + 4 + 4 + 2 + 2 + 2 + 4 + 4 + 8 + 8 + 2 puts this last field at offset 46, for
        /// a 48-byte header, the 48 used in the size of NSECOM_BCAST_TICKER.
        /// </summary>
        public short MessageLength;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECOM_COMPRESSED_DATA
    {
        public short PacketLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 506)]
        public byte[] Buffer;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSECOM_BCAST_PACKET
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Machine;
        public short NoOfPacket;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 508)]
        public byte[] cCompData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECOM_BCAST_ONLY_MBP
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECOM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Exactly two NSECOM_MBP_DATA records are marshalled, whatever NoOfRecord holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public NSECOM_MBP_DATA[] data;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECOM_INDEX_DATA
    {
        /// <summary>
        /// One padding byte follows these 21 bytes under Pack = 2, so IndexValue is at offset 22
        /// and the record is 72 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public byte[] IndexName;
        public int IndexValue;
        public int HighIndexValue;
        public int LowIndexValue;
        public int OpeningIndex;
        public int ClosingIndex;
        public int PercentChange;
        public int YearlyHigh;
        public int YearlyLow;
        public int NoOfUpMoves;
        public int NoOfDownMove;
        public long MarketCapitalisation;
        public byte NetChangeIndicator;
        public byte Filler;
    }

    /// <summary>
    /// 48 + 2 + 17 × 26 = 492 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    internal struct NSECOM_BCAST_TICKER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECOM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Seventeen entries are always marshalled, independent of NoOfRecord.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17, ArraySubType = UnmanagedType.Struct)]
        public NSECOM_MKT_DATA[] TickerData;
    }
}
