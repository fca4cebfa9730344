using System;
using System.Runtime.InteropServices;

namespace LTP
{
    //===================================================
    //BSE CM Data Format Structures
    //===================================================
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_HEADER
    {
        public int MessageType;		// to make clear msg type =1
    }

    /// <summary>
    /// This header is 16 bytes: three ints and two shorts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_MESSAGE_HEADER
    {
        public int MessageType;		// to make clear msg type =1
        public int Reserve1;
        public int Reserve2;
        public short Reserve3;
        public short Filler;
    }

    /// <summary>
    /// This header is 28 bytes: three ints and eight shorts. The time is held in separate short
    /// fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_MESSAGE_HEADER_2020
    {
        public int MessageType;		// to make clear msg type =1
        public int Researve1;
        public int Researve2;
        public short Researve3;
        public short Hour;
        public short Minuts;
        public short Seconds;
        public short MiliSeconds;
        public short Researve4;
        public short Researve5;
        public short NoOfRecord;
    }

    

    /// <summary>
    /// This layout is byte-for-byte the same as BSECM_BCAST_MESSAGE_HEADER_2020, also 28 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_MESSAGE_HEADER_2020_NEW
    {
        public int MessageType;		// to make clear msg type =1
        public int Researve1;
        public int Researve2;
        public short Researve3;
        public short Hour;
        public short Minuts;
        public short Seconds;
        public short MiliSeconds;
        public short Researve4;
        public short Researve5;
        public short NoOfRecord;
    }

    /// <summary>
    /// This record is 144 bytes: 48 bytes of ints, then 4 flag bytes, then 12 bytes of ints, then 5
    /// bid/offer levels of 16 bytes each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE
    {
        // shortfield Oper_ID = 1
        public int ScripCode;								// scripCode	= 2
        public int OpenRate, CloseRate, HighRate, LowRate;		// OHLC - 3,4,5,6
        public int NoOfTrades, Volume, Value;		// Vol & Value  - 7,8,9
        public int LastTradeQty;						// field 10
        public int LastTradeRate;						// field 11
        public int TotalBuyQty;							// field 12
        public int TotalSellQty;						// field 13
        public byte TradeValueFlag;							// byte 
        public byte Trand;									// byte
        public byte SixLakhFlag;							// byte
        public byte AllNoneFlag;							// byte
        public int LowerCktLimit;						// field 14
        public int UpperCktLimit;						// field 15
        public int WeightAverage;						// field 16
        /// <summary>
        /// When unmarshaled, the array gets exactly SizeConst elements. When marshaled to bytes,
        /// the array must hold at least 5 elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 5)]
        public BSECM_BEST_BUY_SELL[] Best_BS;			// field 17 - 21 ( 5 field)	in 1 structure
    }

    /// <summary>
    /// This record is 80 bytes. The last 12 fields are shorts, so these rates take 2 bytes each
    /// here, against 4 bytes in BSECM_MARKET_PICTURE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE_2020
    {
        public int ScripCode;							//Int32					Scripcode = 2;
        public int NoOfTrades;							//Int32					No.Of.Trades = 7;
        public int Volume;								//Int32					Volume = 8
        public int Value;                               //Int32					Value = 9;
        public byte UnitForVolume;						//Char					Unit for volume = 39;
        public byte Trand;								//Char					Trand = 5;
        public byte SixLakhFlag;						//Char					6 Lakh shares flag = 37;
        public byte AllNoneFlag;						//Char					All/None Flag = 38;
        public short MarketType;						//Int16					Market Type = 47;
        public short SessionNumber;						//Int16					Session Number = 46;
        public byte LtpHour;							//Char					HH
        public byte LtpMinute;							//Char					MM
        public byte LtpSecond;							//Char					SS
        /// <summary>
        /// This is three raw bytes, not a number. Any value built from them depends on how the
        /// caller combines them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LtpMiliSecond;					//Char[]				LtpMilisecond = 40 to 42;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserve2;							//Char[2]				Filler = 43 and 44;
        public short Reserve3;							//Int16					Filler = 45;
        public short NumberOfPricePoint;				//Int16					Number of Price Point = 48;
        /// <summary>
        /// The 8-byte timestamp starts at byte 36, after 36 bytes of earlier fields.
        /// </summary>
        public long TimeStamp;							//Int64					Timestamp = 112

	    public int CloseRate;							//Int32					Close Rate = 28
	    public int LastTradeQty;						//Int32					Last Trade Quantity = 18
	    public int LastTradeRate;				        //Int32					Last Trade Rate = 4
	    public short OpenRate;							//Int16					Open Rate = 30
	    public short PreCloseRate;						//Int16					Previous Close Rate = 29
	    public short HighRate;							//Int16					High Rate = 27
	    public short LowRate;							//Int16					Low Rate = 26
	    public short Reserve1;							//Int16					Filler = 25
        public short IndicativeEQPrice;					//Int16					Indicative Equilibrium Price = 22
        public short IndicativeEQQty;					//Int16					Indicative Equilibrium qty = 23
        public short TotalBidQty;						//Int16					Total Bid Qty = 12
	    public short TotalOfferQty;						//Int16					Total Offer Qty = 13
	    public short LowerCktLimit;						//Int16					Lower ckt limit = 19
	    public short UpperCktLimit;						//Int16					Upper ckt limit = 20
	    public short WeightAverage;						//Int16					Weigted average + reserve field = 21 and + 24

    }

    /// <summary>
    /// This is the same as the first 56 bytes of BSECM_MARKET_PICTURE_2020, ending at
    /// LastTradeRate.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE_2020_NEW
    {
        public int ScripCode;							//Int32					Scripcode = 2;
        public int NoOfTrades;							//Int32					No.Of.Trades = 7;
        public int Volume;								//Int32					Volume = 8
        public int Value;                               //Int32					Value = 9;
        public byte UnitForVolume;						//Char					Unit for volume = 39;
        public byte Trand;								//Char					Trand = 5;
        public byte SixLakhFlag;						//Char					6 Lakh shares flag = 37;
        public byte AllNoneFlag;						//Char					All/None Flag = 38;
        public short MarketType;						//Int16					Market Type = 47;
        public short SessionNumber;						//Int16					Session Number = 46;
        public byte LtpHour;							//Char					HH
        public byte LtpMinute;							//Char					MM
        public byte LtpSecond;							//Char					SS
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LtpMiliSecond;					//Char[]				LtpMilisecond = 40 to 42;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserve2;							//Char[2]				Filler = 43 and 44;
        public short Reserve3;							//Int16					Filler = 45;
        public short NumberOfPricePoint;				//Int16					Number of Price Point = 48;
        public long TimeStamp;							//Int64					Timestamp = 112

        public int CloseRate;							//Int32					Close Rate = 28
        public int LastTradeQty;						//Int32					Last Trade Quantity = 18
        public int LastTradeRate;				        //Int32					Last Trade Rate = 4
    }

    /// <summary>
    /// One level is 16 bytes. Five of them make up the 80-byte tail of BSECM_MARKET_PICTURE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BEST_BUY_SELL
    {
        public int BestBuyRate;							// field 13
        public int TotalBuyQty;							// field 14
        public int BestSellRate;						// field 15
        public int TotalSellQty;						// field 16
    }

    /// <summary>
    /// This level is 32 bytes: eight ints, covering the bid side and then the offer side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BEST_BUY_SELL_2020
    {
        public int BestBitRate;							//Int32					Best Bit Rate = 49
        public int TotalBitQty;							//Int32					Total Bit Qty = 50
        public int NoOfBit;								//Int32					No of Bits = 51
        public int Filler;								//Int32					Filler = 52
        public int BestOfferRate;						//Int32					Best Offer Rate = 53
        public int TotalOfferQty;						//Int32					Total Offer Qty = 54
        public int NoOfOffer;							//Int32					No of Offers = 55
        public int Filler1;								//Int32					Filler1 = 56
    }
    /// <summary>
    /// This holds only the 16-byte bid half of BSECM_BEST_BUY_SELL_2020.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BEST_BUY_SELL_2020_NEW
    {
        public int BestBidRate0;							//Int32					Best Bit Rate = 49
        public int TotalBidQty1;							//Int32					Total Bit Qty = 50
        public int NoOfBid2;								//Int32					No of Bits = 51
        public int Filler3;								//Int32					Filler = 52
    }

    // 2023
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_MESSAGE_HEADER_2023
    {
        public int MessageType;		// to make clear msg type =1
        public byte Hour;
        public byte Minuts;
        public byte Seconds;
        public byte filler1;

        /// <summary>
        /// The milliseconds value needs two bytes because it can exceed 255.
        /// </summary>
        public short MiliSeconds;
        /// <summary>
        /// With a single byte, the record count is limited to 0 through 255.
        /// </summary>
        public byte NoOfRecord;
        public byte filler2;
    }
    /// <summary>
    /// This level is 12 bytes: the bid side of the 2020 level without its filler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BEST_BUY_SELL_2023
    {
        public int BestBidRate0;							//Int32					Best Bit Rate = 49
        public int TotalBidQty1;							//Int32					Total Bit Qty = 50
        public int NoOfBid2;								//Int32					No of Bits = 51
    }


    //===================================================
    //BSE CD Data Format Structures
    //===================================================
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_HEADER
    {
        public int MessageType;		// to make clear msg type =1
    }

    /// <summary>
    /// This header is 16 bytes, the same layout as BSECM_BCAST_MESSAGE_HEADER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BCAST_MESSAGE_HEADER
    {
        public int MessageType;		// to make clear msg type =1
        public int Reserve1;
        public int Reserve2;
        public short Reserve3;
        public short Filler;
    }

    /// <summary>
    /// This header is 28 bytes, the same layout as BSECM_BCAST_MESSAGE_HEADER_2020.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BCAST_MESSAGE_HEADER_2020
    {
        public int MessageType;		// to make clear msg type =1
        public int Researve1;
        public int Researve2;
        public short Researve3;
        public short Hour;
        public short Minuts;
        public short Seconds;
        public short MiliSeconds;
        public short Researve4;
        public short Researve5;
        public short NoOfRecord;
    }


    /// <summary>
    /// This record is 144 bytes. It uses the CD level type, which has the same 16-byte layout as
    /// the CM level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_MARKET_PICTURE
    {
        // shortfield Oper_ID = 1
        public int ScripCode;								// scripCode	= 2
        public int OpenRate, CloseRate, HighRate, LowRate;		// OHLC - 3,4,5,6
        public int NoOfTrades, Volume, Value;		// Vol & Value  - 7,8,9
        public int LastTradeQty;						// field 10
        public int LastTradeRate;						// field 11
        public int TotalBuyQty;							// field 12
        public int TotalSellQty;						// field 13
        public byte TradeValueFlag;							// byte 
        public byte Trand;									// byte
        public byte SixLakhFlag;							// byte
        public byte AllNoneFlag;							// byte
        public int LowerCktLimit;						// field 14
        public int UpperCktLimit;						// field 15
        public int WeightAverage;						// field 16
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 5)]
        public BSECD_BEST_BUY_SELL[] Best_BS;			// field 17 - 21 ( 5 field)	in 1 structure
    }


    /// <summary>
    /// This record is 80 bytes, the same layout as BSECM_MARKET_PICTURE_2020.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_MARKET_PICTURE_2020
    {
        public int ScripCode;							//Int32					Scripcode = 2;
        public int NoOfTrades;							//Int32					No.Of.Trades = 7;
        public int Volume;								//Int32					Volume = 8
        public int Value;								//Int32					Value = 9;
        public byte UnitForVolume;						//Char					Unit for volume = 39;
        public byte Trand;								//Char					Trand = 5;
        public byte SixLakhFlag;						//Char					6 Lakh shares flag = 37;
        public byte AllNoneFlag;						//Char					All/None Flag = 38;
        public short MarketType;						//Int16					Market Type = 47;
        public short SessionNumber;						//Int16					Session Number = 46;
        public byte LtpHour;							//Char					HH
        public byte LtpMinute;							//Char					MM
        public byte LtpSecond;							//Char					SS
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] LtpMiliSecond;					//Char[]				LtpMilisecond = 40 to 42;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserve2;							//Char[2]				Filler = 43 and 44;
        public short Reserve3;							//Int16					Filler = 45;
        public short NumberOfPricePoint;				//Int16					Number of Price Point = 48;
        public long TimeStamp;							//Int64					Timestamp = 112

        public int CloseRate;							//Int32					Close Rate = 28
        public int LastTradeQty;						//Int32					Last Trade Quantity = 18
        public int LastTradeRate;						//Int32					Last Trade Rate = 4
        public short OpenRate;							//Int16					Open Rate = 30
        public short PreCloseRate;						//Int16					Previous Close Rate = 29
        public short HighRate;							//Int16					High Rate = 27
        public short LowRate;							//Int16					Low Rate = 26
        public short Reserve1;							//Int16					Filler = 25
        public short IndicativeEQPrice;					//Int16					Indicative Equilibrium Price = 22
        public short IndicativeEQQty;					//Int16					Indicative Equilibrium qty = 23
        public short TotalBidQty;						//Int16					Total Bid Qty = 12
        public short TotalOfferQty;						//Int16					Total Offer Qty = 13
        public short LowerCktLimit;						//Int16					Lower ckt limit = 19
        public short UpperCktLimit;						//Int16					Upper ckt limit = 20
        public short WeightAverage;						//Int16					Weigted average + reserve field = 21 and + 24
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BEST_BUY_SELL
    {
        public int BestBuyRate;							// field 13
        public int TotalBuyQty;							// field 14
        public int BestSellRate;						// field 15
        public int TotalSellQty;						// field 16
    }

    /// <summary>
    /// Unlike the CM 2020 level, every field here is a short, so one level is 16 bytes instead of
    /// 32. The two types cannot be swapped.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BEST_BUY_SELL_2020
    {
        public short BestBitRate;						//Int16					Best Bit Rate = 49
        public short TotalBitQty;						//Int16					Total Bit Qty = 50
        public short NoOfBit;							//Int16					No of Bits = 51
        public short Filler;							//Int16					Filler = 52
        public short BestOfferRate;						//Int16					Best Offer Rate = 53
        public short TotalOfferQty;						//Int16					Total Offer Qty = 54
        public short NoOfOffer;							//Int16					No of Offers = 55
        public short Filler1;							//Int16					Filler1 = 56
    }


    //===================================================
    //BSE CD Data Format Structures
    //===================================================

    // CD - Ltp Message Structure
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_RATE
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECD_BCAST_MESSAGE_HEADER Head;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 10)]
        public BSECD_MARKET_PICTURE[] MktPic;
    }
    // CM - Ltp Message Structure
    // 2023
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_MARKET_PICTURE_1916
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECM_HEAD_1916 Head;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 6)]
        public BSECM_DETAIL_1916[] Detail;
    }

    /// <summary>
    /// This header is 24 bytes: the 4-byte message type, one int, then eight shorts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_HEAD_1916
    {
        /// <summary>
        /// This field is private but is still marshaled, so its 4 bytes are always the first 4
        /// bytes of the header.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        BSECM_HEADER Head;
        public int Reserved_1;
        public short TradingSession;
        public short NoOfRecord;
        public short Hour;
        public short Minute;
        public short Seconds;
        public short MiliSeconds;
        public short Reserved_2;
        public short Reserved_3;
    }

    /// <summary>
    /// This record is 270 bytes. Because InstrumentCode is 2 bytes, every later int falls on an
    /// odd-even offset, and that only works because Pack = 1 removes padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_DETAIL_1916
    {
        public short InstrumentCode;
        public int NoOfTrade;
        public int Volume;
        public int Value;
        public byte TradeValueFlag;
        public byte Trend;
        public byte SixLakhFlag;
        public byte ReservedField_1;
        public int LastTradeQty;
        public int LastTradeRate;
        public short BpsLavel;
        public short ReserveField_2;
        /// <summary>
        /// These are four reserved bytes that keep OpenRate at offset 34.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ReserveField_3;
        public int OpenRate;
        public int CloseRate;
        public int HighRate;
        public int LowRate;
        public int TotBidQty;
        public int TotOfferQty;
        public int LowerCktLimit;
        public int UpperCktLimit;
        public int WeightAvgPrice;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 5)]
        public BSECM_BEST_BUY_SELL_1916[]  BestBS;
    }

    /// <summary>
    /// One level is 40 bytes. The cumulative quantities are 8-byte integers, so the offer side
    /// starts at byte 20 of the level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BEST_BUY_SELL_1916
    {
        public int BidRate;
        public Int64 CumBidQty;
        public int AvgBidRate;
        public int NoOfBidOrder;
        public int OfferRate;
        public Int64 CumOfferQty;
        public int AvgOfferRate;
        public int NoOfOfferOrder;
    }
    // CD - Ltp Message Structure

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_MARKET_PICTURE_1916
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECD_HEAD_1916 Head;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 6)]
        public BSECD_DETAIL_1916[] Detail;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_HEAD_1916
    {
        /// <summary>
        /// This field is private but is still marshaled as the first 4 bytes, as in
        /// BSECM_HEAD_1916.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        BSECD_HEADER Head;
        public int Reserved_1;
        public short TradingSession;
        public short NoOfRecord;
        public short Hour;
        public short Minute;
        public short Seconds;
        public short MiliSeconds;
        public short Reserved_2;
        public short Reserved_3;
    }

    /// <summary>
    /// This record is 270 bytes, the same layout as BSECM_DETAIL_1916.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_DETAIL_1916
    {
        public short InstrumentCode;
        public int NoOfTrade;
        public int Volume;
        public int Value;
        public byte TradeValueFlag;
        public byte Trend;
        public byte SixLakhFlag;
        public byte ReservedField_1;
        public int LastTradeQty;
        public int LastTradeRate;
        public short BpsLavel;
        public short ReserveField_2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ReserveField_3;
        public int OpenRate;
        public int CloseRate;
        public int HighRate;
        public int LowRate;
        public int TotBidQty;
        public int TotOfferQty;
        public int LowerCktLimit;
        public int UpperCktLimit;
        public int WeightAvgPrice;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 5)]
        public BSECD_BEST_BUY_SELL_1916[] BestBS;
    }

    /// <summary>
    /// This level is 40 bytes, the same layout as BSECM_BEST_BUY_SELL_1916.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BEST_BUY_SELL_1916
    {
        public int BidRate;
        public Int64 CumBidQty;
        public int AvgBidRate;
        public int NoOfBidOrder;
        public int OfferRate;
        public Int64 CumOfferQty;
        public int AvgOfferRate;
        public int NoOfOfferOrder;
    }

    //===================================================
    //Index BroadCast
    //===================================================
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_INDEX
    {
        public int IndexCode;							//Int32					Index Code = 2;
        public int IndexHigh;							//Int32					Index High = 3;
        public int IndexLow;							//Int32					Index Low = 4;
        public int IndexOpen;							//Int32					Index Open = 5;
        public int IndexClose;							//Int32					Index Close = 6;
        public int IndexValue;							//Int32					Index Value = 7;
        /// <summary>
        /// The ID is held as raw bytes. Nothing in the layout guarantees a terminator, so any text
        /// conversion has to respect the fixed length of 6.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] IndexID;							//Char[6]				Index ID = 8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Filler;							//Char[2]		Filler = 9,10;
    }
    //2020
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_INDEX_2011
    {
        public int IndexCode;							//Int32					Index Code = 2;
        public int IndexHigh;							//Int32					Index High = 3;
        public int IndexLow;							//Int32					Index Low = 4;
        public int IndexOpen;							//Int32					Index Open = 5;
        public int IndexClose;							//Int32					Index Close = 6;
        public int IndexValue;							//Int32					Index Value = 7;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] IndexID;							//Char[6]				Index ID = 8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] Filler;
    }

    /// <summary>
    /// This header is 16 bytes: an int, three shorts, three time bytes and 3 filler bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_INDEX_HEADER
    {
        public int MessageType;       // to make clear msg type =1
        public short SeqNo;
        public short NoOfRecord;
        public short TradingSession;
        public byte Hour;
        public byte Minute;
        public byte Second;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Filler;
    }

    /// <summary>
    /// This header is 28 bytes: three ints and eight shorts. The field order differs from
    /// BSECM_BCAST_INDEX_HEADER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECM_BCAST_INDEX_HEADER_2011
    {
        public int MessageType;       // to make clear msg type =1
        public int Reserve1;
        public int Reserve2;
        public short Reserve3;
        public short Hour;
        public short Minute;
        public short Second;
        public short MiliSecond;
        public short SeqNo;
        public short TradingSession;
        public short NoOfRecord;
    }

    /// <summary>
    /// This record is 32 bytes, the same layout as BSECM_BCAST_INDEX.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BCAST_INDEX
    {
        public int IndexCode;							//Int32					Index Code = 2;
        public int IndexHigh;							//Int32					Index High = 3;
        public int IndexLow;							//Int32					Index Low = 4;
        public int IndexOpen;							//Int32					Index Open = 5;
        public int IndexClose;							//Int32					Index Close = 6;
        public int IndexValue;							//Int32					Index Value = 7;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] IndexID;							//Char[6]				Index ID = 8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Filler;							//Char[2]		Filler = 9,10;
    }
    //2020
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BCAST_INDEX_2011
    {
        public int IndexCode;							//Int32					Index Code = 2;
        public int IndexHigh;							//Int32					Index High = 3;
        public int IndexLow;							//Int32					Index Low = 4;
        public int IndexOpen;							//Int32					Index Open = 5;
        public int IndexClose;							//Int32					Index Close = 6;
        public int IndexValue;							//Int32					Index Value = 7;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] IndexID;							//Char[6]				Index ID = 8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] Filler;
    }

    /// <summary>
    /// This header is 16 bytes. The nested 4-byte header takes the place of the plain MessageType
    /// int, and the bytes come out the same.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BCAST_INDEX_HEADER
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECD_HEADER BseHead;
        public short SeqNo;
        public short NoOfRecord;
        public short TradingSession;
        public byte Hour;
        public byte Minute;
        public byte Second;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Filler;
    }
    //2020
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BSECD_BCAST_INDEX_HEADER_2011
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BSECD_HEADER BseHead;
        public int Reserve1;
        public int Reserve2;
        public short Reserve3;
        public short Hour;
        public short Minute;
        public short Second;
        public short MiliSecond;
        public short SeqNo;
        public short TradingSession;
        public short NoOfRecord;
    }
    
}
