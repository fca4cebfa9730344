/*
 * Fixed-layout structs that mirror binary broadcast records byte for byte, so each field offset
 * equals the byte offset in the record. Every struct uses sequential layout with Pack = 1, which
 * removes the alignment padding the runtime would otherwise insert. Headers are nested inline and
 * repeated entries are inline ByValArray arrays, so a whole record, header included, can be
 * marshalled in one call. When a record is read through the Marshal class, multi-byte fields are
 * copied in the machine's byte order without swapping. The prefixed families repeat shapes, but
 * their suffixed variants change field widths and order, so the struct used must match the record
 * actually received.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    /// <summary>
    /// A 12-byte prefix of three Int32 values. BSEFO_BCAST_MESSAGE_HEADER and BSEFO_HEAD_1916 embed
    /// it first, so MessageType sits at offset 8 of those records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_HEADER
    {
        public Int32 SlotNumber;
        public Int32 MessageLength;
        public Int32 MessageType;
    }

    /// <summary>
    /// A 20-byte BSEFO_BCAST_MESSAGE_HEADER followed inline by market pictures. The slot count is
    /// fixed at ten by SizeConst, independent of the header's NoOfRecord.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_RATE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSEFO_BCAST_MESSAGE_HEADER Head;
        /// <summary>
        /// Reading allocates a fresh ten-element array. Writing out with the marshaller requires
        /// exactly ten elements, or it throws ArgumentException.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
        public BSEFO_MARKET_PICTURE[] MktPic;
    }

    /// <summary>
    /// 16 bytes: MessageType at 0, three Int16 counters at 4, 6 and 8, one byte each for hour,
    /// minute and second at 10 to 12, then a three-byte Filler that rounds the size to 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BCAST_INDEX_HEADER
    {
        public Int32 MessageType;
        public Int16 SeqNo;
        public Int16 NoOfRecord;
        public Int16 TradingSession;
        public Byte Hour;
        public Byte Minute;
        public Byte Second;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Byte[] Filler;
    }

    /// <summary>
    /// 28 bytes. The time fields widen to Int16 and gain MiliSecond, and SeqNo, TradingSession and
    /// NoOfRecord move after the time. Offsets therefore differ from BSEFO_BCAST_INDEX_HEADER:
    /// NoOfRecord is at 26 here against 6 there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BCAST_INDEX_HEADER_2011
    {
        public Int32 MessageType;
        public Int32 Reserve1;
        public Int32 Reserve2;
        public Int16 Reserve3;
        public Int16 Hour;
        public Int16 Minute;
        public Int16 Second;
        public Int16 MiliSecond;
        public Int16 SeqNo;
        public Int16 TradingSession;
        public Int16 NoOfRecord;
    }

    /// <summary>
    /// Embedding the 12-byte BSEFO_HEADER makes this header 20 bytes, with SeqNo at offset 12 and
    /// NoOfRecord at 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BCAST_MESSAGE_HEADER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSEFO_HEADER BseHead;
        public Int16 SeqNo;
        public Int16 TradingSession;
        public Int16 NoOfRecord;
        public Int16 Filler;
    }

    /// <summary>
    /// 28 bytes with offsets matching BSEFO_BCAST_INDEX_HEADER_2011 field for field (Hour at 14,
    /// NoOfRecord at 26). The two Int16 slots that hold SeqNo and TradingSession there are reserved
    /// here. MessageType sits directly at offset 0 rather than inside a 12-byte prefix.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BCAST_MESSAGE_HEADER_2020
    {
        public Int32 MessageType;
        public Int32 Researve1;
        public Int32 Researve2;
        public Int16 Researve3;
        public Int16 Hour;
        public Int16 Minuts;
        public Int16 Seconds;
        public Int16 MiliSeconds;
        public Int16 Researve4;
        public Int16 Researve5;
        public Int16 NoOfRecord;
    }

    /// <summary>
    /// 64 bytes of fixed fields precede Best_BS: twelve Int32 values (48 bytes), four flag bytes
    /// (to 52), then three Int32 values ending at 64. Pack = 1 keeps LowerCktLimit at 52 right
    /// after the single bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_MARKET_PICTURE
    {
        public Int32 ScripCode;
        public Int32 OpenRate;
        public Int32 CloseRate;
        public Int32 HighRate;
        public Int32 LowRate;
        public Int32 NoOfTrades;
        public Int32 Volume;
        public Int32 Value;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
        public Int32 TotalBuyQty;
        public Int32 TotalSellQty;
        public Byte TradeValueFlag;
        public Byte Trand;
        public Byte SixLakhFlag;
        public Byte AllNoneFlag;
        public Int32 LowerCktLimit;
        public Int32 UpperCktLimit;
        public Int32 WeightAverage;
        /// <summary>
        /// Five entries laid inline after offset 64. The element struct's size sets this record's
        /// length, and with it the stride of MktPic in BSEFO_RATE.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public BSECM_BEST_BUY_SELL[] Best_BS;
    }

    /// <summary>
    /// 16 bytes of four Int32 values, the buy rate and quantity followed by the sell rate and
    /// quantity.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BEST_BUY_SELL
    {
        public Int32 BestBuyRate;
        public Int32 TotalBuyQty;
        public Int32 BestSellRate;
        public Int32 TotalSellQty;
    }

    /// <summary>
    /// 32-byte index record: six Int32 values (24 bytes), a six-byte IndexID, and a two-byte
    /// Filler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BCAST_INDEX
    {
        public Int32 IndexCode;
        public Int32 IndexHigh;
        public Int32 IndexLow;
        public Int32 IndexOpen;
        public Int32 IndexClose;
        public Int32 IndexValue;
        /// <summary>
        /// IndexID stays raw bytes because the marshaller does no text conversion, so any string
        /// must be decoded by the caller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Byte[] IndexID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Filler;
    }

    /// <summary>
    /// The first 30 bytes match BSEFO_BCAST_INDEX; only Filler grows from 2 to 10 bytes. Each
    /// record is therefore 40 bytes, and stepping through consecutive records needs a stride of 40
    /// rather than 32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BCAST_INDEX_2011
    {
        public Int32 IndexCode;
        public Int32 IndexHigh;
        public Int32 IndexLow;
        public Int32 IndexOpen;
        public Int32 IndexClose;
        public Int32 IndexValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Byte[] IndexID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public Byte[] Filler;
    }

    /// <summary>
    /// The whole record: a 32-byte BSEFO_HEAD_1916 then six 270-byte BSEFO_DETAIL_1916 entries, 32
    /// + 6 × 270 = 1652 bytes. Detail always has six slots whatever the head's NoOfRecord says.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_MARKET_PICTURE_1916
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSEFO_HEAD_1916 Head;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Struct)]
        public BSEFO_DETAIL_1916[] Detail;
    }

    /// <summary>
    /// 32 bytes: the 12-byte BSEFO_HEADER, a four-byte reserve, then eight Int16 fields from
    /// TradingSession to Reserved_3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_HEAD_1916
    {
        /// <summary>
        /// Head has no access modifier, so it is private. It still takes its 12 bytes in the layout
        /// and is filled by the marshaller, but code outside the struct cannot read it.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        BSEFO_HEADER Head;
        public Int32 Reserved_1;
        public Int16 TradingSession;
        public Int16 NoOfRecord;
        public Int16 Hour;
        public Int16 Minute;
        public Int16 Seconds;
        public Int16 MiliSeconds;
        public Int16 Reserved_2;
        public Int16 Reserved_3;
    }

    /// <summary>
    /// 80 bytes with no nested structs. Pack = 1 leaves TimeStamp at offset 36, off an 8-byte
    /// boundary. From OpenRate onward the twelve price and quantity fields are Int16, limited to
    /// -32768 through 32767.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_MARKET_PICTURE_2020
    {
        public Int32 ScripCode;
        public Int32 NoOfTrades;
        public Int32 Volume;
        public Int32 Value;
        public Byte UnitForVolume;
        public Byte Trand;
        public Byte SixLakhFlag;
        public Byte AllNoneFlag;
        public Int16 MarketType;
        public Int16 SessionNumber;
        public Byte LtpHour;
        public Byte LtpMinute;
        public Byte LtpSecond;
        /// <summary>
        /// Three raw bytes rather than an integer. Any millisecond value has to be assembled from
        /// them by the caller, including the choice of byte order.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Byte[] LtpMiliSecond;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Reserve2;
        public Int16 Reserve3;
        public Int16 NumberOfPricePoint;
        public Int64 TimeStamp;
        public Int32 CloseRate;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
        public Int16 OpenRate;
        public Int16 PreCloseRate;
        public Int16 HighRate;
        public Int16 LowRate;
        public Int16 Reserve1;
        public Int16 IndicativeEQPrice;
        public Int16 IndicativeEQQty;
        public Int16 TotalBidQty;
        public Int16 TotalOfferQty;
        public Int16 LowerCktLimit;
        public Int16 UpperCktLimit;
        public Int16 WeightAverage;
    }

    /// <summary>
    /// 16 bytes: best buy rate and total buy quantity, then best sell rate and total sell quantity,
    /// all Int32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BEST_BUY_SELL
    {
        public Int32 BestBuyRate;
        public Int32 TotalBuyQty;
        public Int32 BestSellRate;
        public Int32 TotalSellQty;
    }

    /// <summary>
    /// A header followed inline by a fixed array of ten market pictures, the same arrangement as
    /// BSEFO_RATE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_RATE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECM_BCAST_MESSAGE_HEADER Head;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
        public BSECM_MARKET_PICTURE[] MktPic;
    }

    /// <summary>
    /// The 16-byte BSECOM_BCAST_MESSAGE_HEADER carries no record count, so nothing in this struct
    /// says how many of the ten MktPic slots are filled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_RATE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECOM_BCAST_MESSAGE_HEADER Head;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
        public BSECOM_MARKET_PICTURE[] MktPic;
    }

    /// <summary>
    /// 16 bytes: MessageType, two Int32 reserves, an Int16 reserve and an Int16 Filler. There is no
    /// embedded 12-byte prefix and no SeqNo or NoOfRecord.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BCAST_MESSAGE_HEADER
    {
        public Int32 MessageType;
        public Int32 Reserve1;
        public Int32 Reserve2;
        public Int16 Reserve3;
        public Int16 Filler;
    }

    /// <summary>
    /// Same 28-byte layout as BSEFO_BCAST_MESSAGE_HEADER_2020, with Hour at offset 14 and
    /// NoOfRecord at 26.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BCAST_MESSAGE_HEADER_2020
    {
        public Int32 MessageType;
        public Int32 Researve1;
        public Int32 Researve2;
        public Int16 Researve3;
        public Int16 Hour;
        public Int16 Minuts;
        public Int16 Seconds;
        public Int16 MiliSeconds;
        public Int16 Researve4;
        public Int16 Researve5;
        public Int16 NoOfRecord;
    }

    /// <summary>
    /// Four bytes holding MessageType alone. BSECOM_BCAST_INDEX_HEADER_2011 embeds it, so there the
    /// type is read as BseHead.MessageType.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_HEADER
    {
        public Int32 MessageType;
    }

    /// <summary>
    /// Same 64-byte fixed part and offsets as BSEFO_MARKET_PICTURE. The size of Best_BS's element
    /// struct sets the full record length and the MktPic stride in BSECOM_RATE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_MARKET_PICTURE
    {
        public Int32 ScripCode;
        public Int32 OpenRate;
        public Int32 CloseRate;
        public Int32 HighRate;
        public Int32 LowRate;
        public Int32 NoOfTrades;
        public Int32 Volume;
        public Int32 Value;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
        public Int32 TotalBuyQty;
        public Int32 TotalSellQty;
        public Byte TradeValueFlag;
        public Byte Trand;
        public Byte SixLakhFlag;
        public Byte AllNoneFlag;
        public Int32 LowerCktLimit;
        public Int32 UpperCktLimit;
        public Int32 WeightAverage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public BSECD_BEST_BUY_SELL[] Best_BS;
    }

    /// <summary>
    /// Twelve Int32 fields (48 bytes) whose trailing digits give their order, 0 to 11. They are
    /// followed by five bid entries and then five offer entries in separate arrays rather than
    /// interleaved pairs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE_2020_NEW_COM
    {
        public Int32 OpenRate0;
        public Int32 PreCloseRate1;
        public Int32 HighRate2;
        public Int32 LowRate3;
        public Int32 Reserve14;
        public Int32 IndicativeEQPrice5;
        public Int32 IndicativeEQQty6;
        public Int32 TotalBidQty7;
        public Int32 TotalOfferQty8;
        public Int32 LowerCktLimit9;
        public Int32 UpperCktLimit10;
        public Int32 WeightAverage11;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public BSECM_BEST_BUY_SELL_2020_NEW[] bestb;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public BSECM_BEST_BUY_SELL_2020_NEW[] bests;
    }

    /// <summary>
    /// 43 bytes with no padding. ScripCode is Int64 at 0. The eight single-byte fields run from 20
    /// to 27, LtpMiliSecond is an Int16 at 28 and NumberOfPricePoint a byte at 30. CloseRate,
    /// LastTradeQty and LastTradeRate then start at 31, 35 and 39.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE_2023
    {
        public Int64 ScripCode;
        public Int32 NoOfTrades;
        public Int32 Volume;
        public Int32 Value;
        public Byte UnitForVolume;
        public Byte Trand;
        public Byte SixLakhFlag;
        public Byte MarketType;
        public Byte SessionNumber;
        public Byte LtpHour;
        public Byte LtpMinute;
        public Byte LtpSecond;
        public Int16 LtpMiliSecond;
        public Byte NumberOfPricePoint;
        public Int32 CloseRate;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
    }

    /// <summary>
    /// Thirteen Int32 fields (52 bytes) then two five-entry arrays, bids before offers. Compared
    /// with BSECM_MARKET_PICTURE_2020_NEW_COM, IndicativeEQPrice moves four bytes earlier (16
    /// instead of 20). Because BuyImpliedQty6 and SellImpliedQty7 are inserted, TotalBidQty moves
    /// four bytes later (32 instead of 28).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE_com_2023
    {
        public Int32 OpenRate0;
        public Int32 PreCloseRate1;
        public Int32 HighRate2;
        public Int32 LowRate3;
        public Int32 IndicativeEQPrice4;
        public Int32 IndicativeEQQty5;
        public Int32 BuyImpliedQty6;
        public Int32 SellImpliedQty7;
        public Int32 TotalBidQty8;
        public Int32 TotalOfferQty9;
        public Int32 LowerCktLimit10;
        public Int32 UpperCktLimit11;
        public Int32 WeightAverage12;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public BSECM_BEST_BUY_SELL_2023[] bestb;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public BSECM_BEST_BUY_SELL_2023[] bests;
    }

    /// <summary>
    /// A head followed inline by six detail entries fixed by SizeConst, the same shape as
    /// BSEFO_MARKET_PICTURE_1916.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_MARKET_PICTURE_1916
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECD_HEAD_1916 Head;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Struct)]
        public BSECD_DETAIL_1916[] Detail;
    }

    /// <summary>
    /// After the private Head, the layout matches BSEFO_HEAD_1916: a four-byte reserve then eight
    /// Int16 fields, 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_HEAD_1916
    {
        /// <summary>
        /// Private for lack of an access modifier: marshalled into place but not readable outside
        /// the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        BSECD_HEADER Head;
        public Int32 Reserved_1;
        public Int16 TradingSession;
        public Int16 NoOfRecord;
        public Int16 Hour;
        public Int16 Minute;
        public Int16 Seconds;
        public Int16 MiliSeconds;
        public Int16 Reserved_2;
        public Int16 Reserved_3;
    }

    /// <summary>
    /// Byte for byte the same 80-byte layout as BSEFO_MARKET_PICTURE_2020, including TimeStamp at
    /// offset 36 and the Int16 price fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_MARKET_PICTURE_2020
    {
        public Int32 ScripCode;
        public Int32 NoOfTrades;
        public Int32 Volume;
        public Int32 Value;
        public Byte UnitForVolume;
        public Byte Trand;
        public Byte SixLakhFlag;
        public Byte AllNoneFlag;
        public Int16 MarketType;
        public Int16 SessionNumber;
        public Byte LtpHour;
        public Byte LtpMinute;
        public Byte LtpSecond;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Byte[] LtpMiliSecond;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Reserve2;
        public Int16 Reserve3;
        public Int16 NumberOfPricePoint;
        public Int64 TimeStamp;
        public Int32 CloseRate;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
        public Int16 OpenRate;
        public Int16 PreCloseRate;
        public Int16 HighRate;
        public Int16 LowRate;
        public Int16 Reserve1;
        public Int16 IndicativeEQPrice;
        public Int16 IndicativeEQQty;
        public Int16 TotalBidQty;
        public Int16 TotalOfferQty;
        public Int16 LowerCktLimit;
        public Int16 UpperCktLimit;
        public Int16 WeightAverage;
    }

    /// <summary>
    /// 40 bytes per price level. The bid side (rate, Int64 cumulative quantity, average rate, order
    /// count) comes first, then the same four fields for the offer side. The Int64 fields sit at
    /// offsets 4 and 24 with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BEST_BUY_SELL_1916
    {
        public Int32 BidRate;
        public Int64 CumBidQty;
        public Int32 AvgBidRate;
        public Int32 NoOfBidOrder;
        public Int32 OfferRate;
        public Int64 CumOfferQty;
        public Int32 AvgOfferRate;
        public Int32 NoOfOfferOrder;
    }

    /// <summary>
    /// Eight Int16 fields, 16 bytes. BSEFO_BEST_BUY_SELL_2020 uses the same names as Int32 and
    /// takes 32 bytes, so neither can be read with the other's stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BEST_BUY_SELL_2020
    {
        public Int16 BestBitRate;
        public Int16 TotalBitQty;
        public Int16 NoOfBit;
        public Int16 Filler;
        public Int16 BestOfferRate;
        public Int16 TotalOfferQty;
        public Int16 NoOfOffer;
        public Int16 Filler1;
    }

    /// <summary>
    /// 270 bytes: a 70-byte fixed part then five 40-byte levels. InstrumentCode is only Int16, so
    /// NoOfTrade starts at offset 2, and OpenRate begins at 34 after the reserve fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_DETAIL_1916
    {
        public Int16 InstrumentCode;
        public Int32 NoOfTrade;
        public Int32 Volume;
        public Int32 Value;
        public Byte TradeValueFlag;
        public Byte Trend;
        public Byte SixLakhFlag;
        public Byte ReservedField_1;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
        public Int16 BpsLavel;
        public Int16 ReserveField_2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] ReserveField_3;
        public Int32 OpenRate;
        public Int32 CloseRate;
        public Int32 HighRate;
        public Int32 LowRate;
        public Int32 TotBidQty;
        public Int32 TotOfferQty;
        public Int32 LowerCktLimit;
        public Int32 UpperCktLimit;
        public Int32 WeightAvgPrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public BSECOM_BEST_BUY_SELL_1916[] BestBS;
    }

    /// <summary>
    /// Same 32-byte layout as BSEFO_BCAST_INDEX.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BCAST_INDEX
    {
        public Int32 IndexCode;
        public Int32 IndexHigh;
        public Int32 IndexLow;
        public Int32 IndexOpen;
        public Int32 IndexClose;
        public Int32 IndexValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Byte[] IndexID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Filler;
    }

    /// <summary>
    /// Same 40-byte layout as BSEFO_BCAST_INDEX_2011; the wider ten-byte Filler is the only change
    /// from BSECOM_BCAST_INDEX.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BCAST_INDEX_2011
    {
        public Int32 IndexCode;
        public Int32 IndexHigh;
        public Int32 IndexLow;
        public Int32 IndexOpen;
        public Int32 IndexClose;
        public Int32 IndexValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Byte[] IndexID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public Byte[] Filler;
    }

    /// <summary>
    /// Opens with an embedded header struct where BSEFO_BCAST_INDEX_HEADER has a bare MessageType.
    /// The 12 bytes after it match that struct: three Int16 counters, one byte each for hour,
    /// minute and second, and a three-byte Filler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BCAST_INDEX_HEADER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECD_HEADER BseHead;
        public Int16 SeqNo;
        public Int16 NoOfRecord;
        public Int16 TradingSession;
        public Byte Hour;
        public Byte Minute;
        public Byte Second;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Byte[] Filler;
    }

    /// <summary>
    /// 28 bytes matching BSEFO_BCAST_INDEX_HEADER_2011 offset for offset. The only difference is
    /// that MessageType is wrapped in the four-byte BSECOM_HEADER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECOM_BCAST_INDEX_HEADER_2011
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECOM_HEADER BseHead;
        public Int32 Reserve1;
        public Int32 Reserve2;
        public Int16 Reserve3;
        public Int16 Hour;
        public Int16 Minute;
        public Int16 Second;
        public Int16 MiliSecond;
        public Int16 SeqNo;
        public Int16 TradingSession;
        public Int16 NoOfRecord;
    }

    /// <summary>
    /// Same 40-byte layout as BSECOM_BEST_BUY_SELL_1916; BSEFO_DETAIL_1916 holds five of these.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BEST_BUY_SELL_1916
    {
        public Int32 BidRate;
        public Int64 CumBidQty;
        public Int32 AvgBidRate;
        public Int32 NoOfBidOrder;
        public Int32 OfferRate;
        public Int64 CumOfferQty;
        public Int32 AvgOfferRate;
        public Int32 NoOfOfferOrder;
    }

    /// <summary>
    /// Eight Int32 fields, 32 bytes. Best bid and best offer each carry rate, total quantity and
    /// count, followed by an Int32 filler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_BEST_BUY_SELL_2020
    {
        public Int32 BestBitRate;
        public Int32 TotalBitQty;
        public Int32 NoOfBit;
        public Int32 Filler;
        public Int32 BestOfferRate;
        public Int32 TotalOfferQty;
        public Int32 NoOfOffer;
        public Int32 Filler1;
    }

    /// <summary>
    /// Same 270-byte layout as BSECOM_DETAIL_1916. Six of these follow the 32-byte head in
    /// BSEFO_MARKET_PICTURE_1916, so the first starts at record offset 32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSEFO_DETAIL_1916
    {
        public Int16 InstrumentCode;
        public Int32 NoOfTrade;
        public Int32 Volume;
        public Int32 Value;
        public Byte TradeValueFlag;
        public Byte Trend;
        public Byte SixLakhFlag;
        public Byte ReservedField_1;
        public Int32 LastTradeQty;
        public Int32 LastTradeRate;
        public Int16 BpsLavel;
        public Int16 ReserveField_2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] ReserveField_3;
        public Int32 OpenRate;
        public Int32 CloseRate;
        public Int32 HighRate;
        public Int32 LowRate;
        public Int32 TotBidQty;
        public Int32 TotOfferQty;
        public Int32 LowerCktLimit;
        public Int32 UpperCktLimit;
        public Int32 WeightAvgPrice;
        /// <summary>
        /// Five 40-byte levels fill offsets 70 to 269 of each detail. Writing out with the
        /// marshaller requires exactly five elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public BSEFO_BEST_BUY_SELL_1916[] BestBS;
    }

    /// <summary>
    /// 21 bytes: five raw PktLength bytes, then ExchangeTimeStamp at 5, MessageCode at 9 and
    /// MessageSize at 17. Without Pack = 1 the runtime would pad after PktLength to align the
    /// UInt32, moving ExchangeTimeStamp from 5 to 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCD_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Byte[] PktLength;
        public UInt32 ExchangeTimeStamp;
        public UInt16 MessageCode;
        public UInt16 Reserved;
        public UInt32 Reserved1;
        public UInt16 MessageSize;
        public UInt16 Reserve_2;
    }

    /// <summary>
    /// Also 21 bytes, with MessageSize at the same offset 17 as MCXCD_BCAST_HEAD. With no PktLength
    /// prefix, ExchangeTimeStamp starts at 0 and MessageCode at 4; nine reserved bytes make up the
    /// difference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCD_BCAST_HEAD_OLD
    {
        public UInt32 ExchangeTimeStamp;
        public UInt16 MessageCode;
        public UInt16 Reserved;
        /// <summary>
        /// Private for lack of an access modifier, but the marshaller still fills these nine bytes,
        /// keeping MessageSize at 17.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        Byte[] Reserved_1;
        public UInt16 MessageSize;
        public UInt16 Reserve_2;
    }

    /// <summary>
    /// 14 bytes: three UInt32 values and an Int16 reserve, so five entries take 70 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCD_ORDER_BY_PRICE
    {
        public UInt32 Quantity;
        public UInt32 OrderPrice;
        public UInt32 TotalNumberOfOrder;
        public Int16 Reserved;
    }

    /// <summary>
    /// After Head comes a 227-byte body. Body offsets: InstrumentIdentifier at 1, trade summary
    /// from 7, five best-buy then five best-sell levels from 27 and 97, UInt64 buy and sell totals
    /// at 167, and open, close, high and low prices at 185. Open interest, trade count and price
    /// extremes follow, with a UInt64 traded value closing at 227. Prices are UInt32, so no
    /// negative value can be held.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCD_MARKET_PICTURE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public MCX_BCAST_HEAD Head;
        public Byte Reserved_1;
        public UInt32 InstrumentIdentifier;
        public Byte Reserved_2;
        public Byte IndexFlag;
        public UInt32 TotalQuantityTraded;
        public UInt32 LastTradePrice;
        public UInt32 LastTradeQuantity;
        public UInt32 LastTradeTime;
        public UInt32 AverageTradePrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCXCD_ORDER_BY_PRICE[] BestBuy;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCXCD_ORDER_BY_PRICE[] BestSell;
        public UInt64 TotalBuyQuantity;
        public UInt64 TotalSellQuantity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Reserved_3;
        public UInt32 OpenPrice;
        public UInt32 ClosePrice;
        public UInt32 HighPrice;
        public UInt32 LowPrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Reserved_4;
        public UInt32 OpenInterestDetail;
        public UInt32 TotalTrades;
        public UInt32 HighestPriceEver;
        public UInt32 LowestPriceEver;
        public UInt64 TotalTradedValue;
    }

    /// <summary>
    /// Same 21-byte layout as MCXCD_BCAST_HEAD.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXFO_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Byte[] PktLength;
        public UInt32 ExchangeTimeStamp;
        public UInt16 MessageCode;
        public UInt16 Reserved;
        public UInt32 Reserved1;
        public UInt16 MessageSize;
        public UInt16 Reserve_2;
    }

    /// <summary>
    /// Same 21-byte layout as MCXCD_BCAST_HEAD_OLD, including the private nine-byte Reserved_1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXFO_BCAST_HEAD_OLD
    {
        public UInt32 ExchangeTimeStamp;
        public UInt16 MessageCode;
        public UInt16 Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        Byte[] Reserved_1;
        public UInt16 MessageSize;
        public UInt16 Reserve_2;
    }

    /// <summary>
    /// Same 21-byte layout as MCXCD_BCAST_HEAD, with MessageSize at offset 17.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCM_BCAST_HEAD
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public Byte[] PktLength;
        public UInt32 ExchangeTimeStamp;
        public UInt16 MessageCode;
        public UInt16 Reserved;
        public UInt32 Reserved1;
        public UInt16 MessageSize;
        public UInt16 Reserve_2;
    }

    /// <summary>
    /// Same 21-byte layout as MCXCD_BCAST_HEAD_OLD.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCM_BCAST_HEAD_OLD
    {
        public UInt32 ExchangeTimeStamp;
        public UInt16 MessageCode;
        public UInt16 Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        Byte[] Reserved_1;
        public UInt16 MessageSize;
        public UInt16 Reserve_2;
    }

    /// <summary>
    /// Same 14-byte layout as MCXCD_ORDER_BY_PRICE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCM_ORDER_BY_PRICE
    {
        public UInt32 Quantity;
        public UInt32 OrderPrice;
        public UInt32 TotalNumberOfOrder;
        public Int16 Reserved;
    }

    /// <summary>
    /// Same field order and 227-byte body as MCXCD_MARKET_PICTURE, with best-buy and best-sell
    /// levels of the same 14-byte size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MCXCM_MARKET_PICTURE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public MCX_BCAST_HEAD Head;
        public Byte Reserved_1;
        public UInt32 InstrumentIdentifier;
        public Byte Reserved_2;
        public Byte IndexFlag;
        public UInt32 TotalQuantityTraded;
        public UInt32 LastTradePrice;
        public UInt32 LastTradeQuantity;
        public UInt32 LastTradeTime;
        public UInt32 AverageTradePrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCXCM_ORDER_BY_PRICE[] BestBuy;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCXCM_ORDER_BY_PRICE[] BestSell;
        public UInt64 TotalBuyQuantity;
        public UInt64 TotalSellQuantity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Reserved_3;
        public UInt32 OpenPrice;
        public UInt32 ClosePrice;
        public UInt32 HighPrice;
        public UInt32 LowPrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] Reserved_4;
        public UInt32 OpenInterestDetail;
        public UInt32 TotalTrades;
        public UInt32 HighestPriceEver;
        public UInt32 LowestPriceEver;
        public UInt64 TotalTradedValue;
    }
}
