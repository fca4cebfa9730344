/*
 * Describes one instrument's market-by-price record as a fixed 214-byte native layout, so Marshal
 * can convert between raw bytes and these fields. Pack = 2 puts every field on a 2-byte boundary,
 * and since every field before the arrays already ends on an even offset, no padding is inserted.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSECOM_MBP_DATA
    {
        public Int32 Token;
        public Int16 BookType;
        public Int16 TradingStatus;
        public Int32 VolumeTradedToday;
        public Int32 LastTradedPrice;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] NetChangeIndicator;
        public Int32 NetPriceChangeFromClosingPrice;
        public Int32 LastTradeQuantity;
        public Int32 LastTradeTime;
        public Int32 AverageTradePrice;
        public Int16 AuctionNumber;
        public Int16 AuctionStatus;
        public Int16 InitiatorType;
        public Int32 InitiatorPrice;
        public Int32 InitiatorQuantity;
        public Int32 AuctionPrice;
        public Int32 AuctionQuantity;
        /// <summary>
        /// Ten 12-byte depth entries make 120 bytes here; when the struct is marshalled to native
        /// memory, this array must hold exactly ten elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
        public NSECOM_MBP_INFORMATION[] mbp_info;
        public Int16 BbTotalBuyFlag;
        public Int16 BbTotalSellFlag;
        public Int64 TotalBuyQuantity;
        public Int64 TotalSellQuantity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Byte[] buffer3;
        public Int32 ClosingPrice;
        public Int32 OpenPrice;
        public Int32 HighPrice;
        public Int32 LowPrice;
    };
}
