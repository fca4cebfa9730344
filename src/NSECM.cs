/*
 * Declares Pack = 2 sequential layouts for NSECM BCAST data in two widths: the base types carry a
 * short Token or TokenNo, while the types ending in 4 carry an int in the same place and are
 * otherwise identical. Around them sit the 512-byte outer packet and compressed-data block, the
 * 48-byte header used by every message, MBP messages with two records, ticker messages with
 * twenty-eight entries, and an indices message with six index records. Each width is a separate
 * struct type, so the choice between them rests with whoever marshals the bytes.
 */
using System.Runtime.InteropServices;

namespace LTP
{
    /// <summary>
    /// Same 48-byte layout as the NSECD and NSECOM headers: 8 + 4 + 4 + 2 + 2 + 2 + 4 + 4 + 8 + 8 +
    /// 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] filler1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] filler2;
        public int logTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] filler3;
        /// <summary>
        /// Sits at offset 18; ErrorCode follows at 20, BCSeqNo at 22, and MessageLength closes the
        /// header at 46.
        /// </summary>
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
    public struct NSECM_COMPRESSED_DATA
    {
        public short PacketLength;
        /// <summary>
        /// The 506 bytes after the 2-byte length give 508, matching cCompData in
        /// NSECM_BCAST_PACKET, which totals 512.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 506)]
        public byte[] Buffer;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_BCAST_PACKET
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Machine;
        public short NoOfPacket;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 508)]
        public byte[] cCompData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_MBP_INFORMATION
    {
        public int Quantity;
        public int Price;
        public short NumberOfOraders;
        public short BbBuySellFlag;
    }

    /// <summary>
    /// The int Token makes this record 214 bytes, 2 more than NSECM_MBP_DATA; every later field
    /// sits 2 bytes further on, so VolumeTradedToday is at offset 8 rather than 6.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_MBP_DATA4
    {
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
        /// <summary>
        /// Ten 12-byte entries fill offsets 56 to 176.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
        public NSECM_MBP_INFORMATION[] mbp_info;
        public short BbTotalBuyFlag;
        public short BbTotalSellFlag;
        /// <summary>
        /// Sits at offset 180; Pack = 2 keeps it from being moved to the next multiple of 8.
        /// </summary>
        public long TotalBuyQuantity;
        public long TotalSellQuantity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] buffer3;
        public int ClosingPrice;
        public int OpenPrice;
        public int HighPrice;
        public int LowPrice;
    }

    /// <summary>
    /// The short-Token width is 212 bytes, with mbp_info filling offsets 54 to 174.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_MBP_DATA
    {
        public short Token;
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
        public NSECM_MBP_INFORMATION[] mbp_info;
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
    public struct NSECM_BCAST_ONLY_MBP
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// The layout always holds two records: 48 + 2 + 2 × 212 = 474 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public NSECM_MBP_DATA[] data;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_BCAST_ONLY_MBP4
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Two of the wider records: 48 + 2 + 2 × 214 = 478 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public NSECM_MBP_DATA4[] data;
    }

    /// <summary>
    /// Each entry is 4 + 2 + 4 + 4 + 4 = 18 bytes, with FillPrice at offset 6, which Pack = 2
    /// allows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_MKT_DATA4
    {
        public int TokenNo;
        public short MarketType;
        public int FillPrice;
        public int FillVolume;
        public int MarketIndexValue;
    }

    /// <summary>
    /// Two shorts come first, so each entry is 16 bytes and FillPrice is at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_MKT_DATA
    {
        public short TokenNo;
        public short MarketType;
        public int FillPrice;
        public int FillVolume;
        public int MarketIndexValue;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NSECM_INDEX_DATA
    {
        /// <summary>
        /// After these 21 bytes, Pack = 2 adds one padding byte, so the record is 72 bytes with
        /// MarketCapitalisation at offset 62.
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    internal struct NSECM_BCAST_TICKER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Twenty-eight 16-byte entries make 48 + 2 + 448 = 498 bytes, whatever NoOfRecord holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28, ArraySubType = UnmanagedType.Struct)]
        public NSECM_MKT_DATA[] TickerData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    internal struct NSECM_BCAST_TICKER4
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Twenty-eight 18-byte entries make 48 + 2 + 504 = 554 bytes, 56 more than
        /// NSECM_BCAST_TICKER.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28, ArraySubType = UnmanagedType.Struct)]
        public NSECM_MKT_DATA4[] TickerData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    internal struct NSECM_BCAST_INDICES
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NSECM_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// Six 72-byte records make 48 + 2 + 432 = 482 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Struct)]
        public NSECM_INDEX_DATA[] IndexData;
    }
}
