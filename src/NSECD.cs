/*
 * Declares Pack = 2 sequential layouts for NSECD BCAST data: the 512-byte outer packet and
 * compressed-data block, a 48-byte header, an MBP message with two records, an index record, and a
 * ticker message with seventeen fixed entries. The shared types follow NCDEX.cs field for field,
 * except that this header has a 4-byte filler2 and the MBP record has an int Token.
 */
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] filler1;
        /// <summary>
        /// At four bytes, against two in the NCDEX header, this puts logTime at offset 12 and makes
        /// the header 48 bytes.
        /// </summary>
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
        public short MessageLength;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_COMPRESSED_DATA
    {
        public short PacketLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 506)]
        public byte[] Buffer;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_BCAST_PACKET
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Machine;
        public short NoOfPacket;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 508)]
        public byte[] cCompData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_MBP_INFORMATION
    {
        public int Quantity;
        public int Price;
        public short NumberOfOraders;
        public short BbBuySellFlag;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_MBP_DATA
    {
        /// <summary>
        /// An int Token shifts every later field 2 bytes further than in NCDEX_MBP_DATA, so each
        /// record is 214 bytes.
        /// </summary>
        public int Token;
        public short BookType;
        public short TradingStatus;
        public int VolumeTradedToday;
        public int LastTradedPrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] NetChangeIndicator;
        public int NetPriceChangeFromClosingPrice;
        public int LastTradeQuantity;
        public int LastTradeTime;
        public int AverageTradePrice;
        public short AuctionNumber;
        public short AuctionStatus;
        public short InitiatorType;
        public int InitiatorPrice;
        public int InitiatorQuantity;
        public int AuctionPrice;
        public int AuctionQuantity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
        public NSECD_MBP_INFORMATION[] mbp_info;
        public short BbTotalBuyFlag;
        public short BbTotalSellFlag;
        public long TotalBuyQuantity;
        public long TotalSellQuantity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] buffer3;
        public int ClosingPrice;
        public int OpenPrice;
        public int HighPrice;
        public int LowPrice;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_BCAST_ONLY_MBP
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECD_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// The layout always holds two records, so the message is 48 + 2 + 2 × 214 = 478 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public NSECD_MBP_DATA[] data;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_MKT_DATA
    {
        public int TokenNo;
        public short MarketType;
        /// <summary>
        /// Pack = 2 puts this int at offset 6, right after the short MarketType, so each entry is 4
        /// + 2 + 5 × 4 = 26 bytes.
        /// </summary>
        public int FillPrice;
        public int FillVolume;
        public int OpenInterest;
        public int DayHiOI;
        public int DayLoOI;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECD_INDEX_DATA
    {
        /// <summary>
        /// A 21-byte name leaves the next int at an odd offset, so Pack = 2 inserts one padding
        /// byte and IndexValue sits at offset 22.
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
        /// <summary>
        /// Sits at offset 62; with the two trailing bytes, the record is 72 bytes.
        /// </summary>
        public long MarketCapitalisation;
        public byte NetChangeIndicator;
        public byte Filler;
    }

    /// <summary>
    /// 48 + 2 + 17 × 26 = 492 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    internal struct NSECD_BCAST_TICKER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECD_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Seventeen entries are always marshalled, whatever NoOfRecord holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17, ArraySubType = UnmanagedType.Struct)]
        public NSECD_MKT_DATA[] TickerData;
    }
}
