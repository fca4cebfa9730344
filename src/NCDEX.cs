/*
 * Declares Pack = 2 sequential layouts for NCDEX BCAST data: a 512-byte outer packet, a
 * length-prefixed compressed-data block, a 46-byte header, and an MBP message carrying two
 * fixed-size records with ten mbp_info entries each. Pack = 2 caps alignment at 2 bytes, so ints
 * and longs may sit at any even offset.
 */
using System.Runtime.InteropServices;

namespace LTP
{
    /// <summary>
    /// Totals 8 + 2 + 4 + 2 + 2 + 2 + 4 + 4 + 8 + 8 + 2 = 46 bytes; with filler2 only 2 bytes long,
    /// logTime sits at offset 10, and this header is 2 bytes shorter than the 48-byte headers in
    /// the other files.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NCDEX_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] filler1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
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
    public struct NCDEX_COMPRESSED_DATA
    {
        /// <summary>
        /// The 2-byte length plus 506 bytes gives 508, the same size as cCompData in
        /// NCDEX_BCAST_PACKET.
        /// </summary>
        public short PacketLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 506)]
        public byte[] Buffer;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NCDEX_BCAST_PACKET
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Machine;
        public short NoOfPacket;
        /// <summary>
        /// The packet totals 2 + 2 + 508 = 512 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 508)]
        public byte[] cCompData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NCDEX_MBP_INFORMATION
    {
        public int Quantity;
        public int Price;
        public short NumberOfOraders;
        public short BbBuySellFlag;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NCDEX_MBP_DATA
    {
        /// <summary>
        /// Token is a short here, so each record is 212 bytes: the fixed fields end at offset 54,
        /// mbp_info adds 10 × 12 = 120, and the totals and prices add 38 more.
        /// </summary>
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
        public NCDEX_MBP_INFORMATION[] mbp_info;
        public short BbTotalBuyFlag;
        public short BbTotalSellFlag;
        /// <summary>
        /// Starts at offset 178, which is not a multiple of 8; Pack = 2 allows this.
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 2)]
    public struct NCDEX_BCAST_ONLY_MBP
    {
        [MarshalAs(UnmanagedType.Struct)]
        public NCDEX_BCAST_HEAD head;
        public short NoOfRecord;
        /// <summary>
        /// The layout always holds two records, whatever NoOfRecord contains, giving 46 + 2 + 2 ×
        /// 212 = 472 bytes for the whole message.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public NCDEX_MBP_DATA[] data;
    }
}
