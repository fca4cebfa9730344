/*
 * Declares fixed binary layouts for MCX and MCXFO market-picture messages, so raw packet bytes can
 * be mapped onto managed structs through interop marshalling. A market picture is a 21-byte
 * header, then instrument and last-trade fields, five-entry BestBuy and BestSell arrays, totals,
 * session prices and lifetime figures. The MCX and MCXFO variants have identical layouts. Pack = 1
 * places every field at the offset given by summing the sizes before it, with no padding anywhere.
 */
using System;
using System.Runtime.InteropServices;


namespace LTP
{
    /// <summary>
    /// Each entry takes 4 + 4 + 4 + 2 = 14 bytes with no padding under Pack = 1, so a five-entry
    /// array below takes 70 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MCXFO_ORDER_BY_PRICE
    {
        public uint Quantity;
        public uint OrderPrice;
        public uint TotalNumberOfOrder;
        public Int16 Reserved;
    };

    /// <summary>
    /// Same 14-byte layout as MCXFO_ORDER_BY_PRICE, but a distinct type, so an array of one cannot
    /// be assigned to a field of the other.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MCX_ORDER_BY_PRICE
    {
        public uint Quantity;
        public uint OrderPrice;
        public uint TotalNumberOfOrder;
        public Int16 Reserved;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MCX_BCAST_HEAD
    {
        /// <summary>
        /// Five bytes at offset 0 push ExchangeTimeStamp to offset 5 and MessageCode to 9; the
        /// header totals 5 + 4 + 2 + 2 + 4 + 2 + 2 = 21 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] PktLength;
        public uint ExchangeTimeStamp;  /* MCX Time when packet was written */
        public UInt16 MessageCode;
        public UInt16 Reserved; /* Reserved */
        public uint Reserved1;   /* Reserved */
        public UInt16 MessageSize;   /* Size of this structure */
        public UInt16 Reserve_2;   /* Reserve_2 */
    };
    /// <summary>
    /// Also 21 bytes (4 + 2 + 2 + 9 + 2 + 2), but here ExchangeTimeStamp is at offset 0 and
    /// MessageCode at 4 instead of 5 and 9.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MCX_BCAST_HEAD_OLD
    {
        public uint ExchangeTimeStamp;  /* MCX Time when packet was written */
        public UInt16 MessageCode;
        public UInt16 Reserved; /* Reserved */
        /// <summary>
        /// Though private, it still occupies its 9 bytes in the marshalled layout, which keeps
        /// MessageSize at offset 17 in both headers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        private byte[] Reserved_1; /* Reserved */
        public UInt16 MessageSize;   /* Size of this structure */
        public UInt16 Reserve_2;   /* Reserve_2 */
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MCX_MARKET_PICTURE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public MCX_BCAST_HEAD Head;

        public byte Reserved_1;
        /// <summary>
        /// Sits at offset 22, after the 21-byte header and one reserved byte; Pack = 1 allows this
        /// unaligned position, while default packing would move it to 24 and shift every later
        /// field.
        /// </summary>
        public uint InstrumentIdentifier;// 4
        public byte Reserved_2;
        public byte IndexFlag; // 1

        public uint TotalQuantityTraded; //4
        public uint LastTradePrice; //4
        public uint LastTradeQuantity; //4
        public uint LastTradeTime; //4
        public uint AverageTradePrice; //4

        /// <summary>
        /// BestBuy starts at offset 48 and BestSell at 118; when reading, the marshaller allocates
        /// exactly five entries for each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCX_ORDER_BY_PRICE[] BestBuy;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCX_ORDER_BY_PRICE[] BestSell;

        public UInt64 TotalBuyQuantity; //8
        public UInt64 TotalSellQuantity; //8
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved_3; // 2

        public uint OpenPrice; //4
        public uint ClosePrice; //4
        public uint HighPrice; //4
        public uint LowPrice; //4

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved_4; // 2

        public uint OpenInterestDetail; //4
        public uint TotalTrades; //4
        public uint HighestPriceEver; //4
        public uint LowestPriceEver; //4
        /// <summary>
        /// Occupies offsets 240 to 248, so the whole struct is 248 bytes.
        /// </summary>
        public ulong TotalTradedValue; //8
    };
    /// <summary>
    /// Byte-for-byte the same 248-byte layout as MCX_MARKET_PICTURE; only the element type of the
    /// two five-entry arrays differs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct MCXFO_MARKET_PICTURE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public MCX_BCAST_HEAD Head;

        public byte Reserved_1;
        public uint InstrumentIdentifier;// 4
        public byte Reserved_2;
        public byte IndexFlag; // 1

        public uint TotalQuantityTraded; //4
        public uint LastTradePrice; //4
        public uint LastTradeQuantity; //4
        public uint LastTradeTime; //4
        public uint AverageTradePrice; //4

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCXFO_ORDER_BY_PRICE[] BestBuy;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.Struct)]
        public MCXFO_ORDER_BY_PRICE[] BestSell;

        public UInt64 TotalBuyQuantity; //8
        public UInt64 TotalSellQuantity; //8

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved_3; // 2

        public uint OpenPrice; //4
        public uint ClosePrice; //4
        public uint HighPrice; //4
        public uint LowPrice; //4

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved_4; // 2

        public uint OpenInterestDetail; //4
        public uint TotalTrades; //4
        public uint HighestPriceEver; //4
        public uint LowestPriceEver; //4
        public ulong TotalTradedValue; //8
    };
}
