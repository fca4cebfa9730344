/*
 * Decodes a byte buffer of big-endian, fixed-layout records into an array of LTPData items holding
 * a token, a last or close rate, a volume and a value. The constructor reads a header in the
 * layout chosen by pktno (2023 or 2020) and takes the record count from it. Process2023 or
 * Process2020 then reads up to that many records from the same buffer; each record has a fixed
 * part and then a variable run of 2-byte deltas, where an escape value brings in a 4-byte absolute
 * number. Every read goes through one cursor, ptr, which GetBlock moves forward, so the header
 * must be read before the records. The Process method used must match the pktno given to the
 * constructor. Errors inside the Process methods are logged rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;

namespace LTP
{
    /// <summary>
    /// Holds one buffer and one read cursor for a single forward pass. Every read moves ptr forward
    /// and nothing moves it back, so the records can only be decoded once per instance.
    /// </summary>
    public class PACKET2023
    {
        /// <summary>
        /// Raw bytes of the whole packet, header first. The array is stored by reference, not
        /// copied, so any change the caller makes after construction affects later reads.
        /// </summary>
        byte[] buffer;
        /// <summary>
        /// Result array of Process2020, kept on the instance. Process2023 builds and returns its
        /// own local array and does not touch this field.
        /// </summary>
        LTPData[] ltp=null;
        /// <summary>
        /// Record count from the header. It stays 0 when pktno matches neither branch, and then
        /// both Process methods return empty arrays.
        /// </summary>
        int nRecords=0;
        /// <summary>
        /// Compared against "BSECD" to pick the rate divisor. Any other value takes the
        /// divide-by-100 path.
        /// </summary>
        string  Segment = String.Empty;
        /// <summary>
        /// Byte offset of the next read in buffer. It is -1 until a header has been read, and
        /// RemainingUnits treats any negative value as no bytes left.
        /// </summary>
        Int32 ptr = -1;
        /// <summary>
        /// Parses only the header. pktno 2023 and 2020 each read their own header layout from
        /// offset 0, set nRecords and leave ptr just past the header for the Process call. Any
        /// other pktno reads nothing. Header reads here are not wrapped in try, so a buffer too
        /// short for the header makes the constructor itself throw.
        /// </summary>
        public PACKET2023(byte[] buffer, int pktno, string Segment)
        {
            this.buffer = buffer;
            this.ltp = null;
            this.Segment = Segment;
            if (pktno == 2023)
            {
                // The header is read from the first byte of the buffer.
                ptr = 0;
                BSECM_BCAST_MESSAGE_HEADER_2023 msg = new BSECM_BCAST_MESSAGE_HEADER_2023();
                // GetBlock copies exactly the marshalled size of the header and advances ptr by
                // that amount, so the first record starts right after it.
                msg = (BSECM_BCAST_MESSAGE_HEADER_2023)RawDeserialize(
                    GetBlock(Marshal.SizeOf(msg)), 0, typeof(BSECM_BCAST_MESSAGE_HEADER_2023));

                // The count is used as stored, with no byte-order conversion, unlike the 2020
                // branch below.
                this.nRecords = msg.NoOfRecord;


            }
            else if (pktno == 2020)
            {
                ptr = 0;
                BSECM_BCAST_MESSAGE_HEADER_2020_NEW msg = new BSECM_BCAST_MESSAGE_HEADER_2020_NEW();
                msg = (BSECM_BCAST_MESSAGE_HEADER_2020_NEW)RawDeserialize(
                    GetBlock(Marshal.SizeOf(msg)), 0, typeof(BSECM_BCAST_MESSAGE_HEADER_2020_NEW));

                // The 2020 header count is converted from network (big-endian) order to host order
                // before use. For example, a count of 10 stored big-endian reads back as 10 rather
                // than as a byte-swapped number.
                this.nRecords = IPAddress.NetworkToHostOrder(msg.NoOfRecord);
            }

        }
        /// <summary>
        /// Decodes up to nRecords records in the 2023 layout, starting at the current cursor. For
        /// each record it reads the fixed part and fills one LTPData. It then walks the trailing
        /// variable part: 13 summary values, then the buy levels and the sell levels. The variable
        /// part must be consumed in full even though LTPData is filled from the fixed part, because
        /// the next record begins where it ends. On an exception the later slots stay null and the
        /// partly filled array is returned.
        /// </summary>
        public LTPData[] Process2023()
        {
            int number = 0;
            bool changeFlag = false;
            int count = 0;
            // The array length is nRecords capped by how many whole fixed-size records still fit
            // after the header. For example, nRecords 50 with room for 12 gives 12. The cap counts
            // only the fixed-size parts.
            LTPData[] ltp = new LTPData[RecordLimit(Marshal.SizeOf(typeof(BSECM_MARKET_PICTURE_2023)))];
            try
            {
                for (int k = 0; k < ltp.Length; k++)
                {
                    BSECM_MARKET_PICTURE_2023 bsecmMP2023 = new BSECM_MARKET_PICTURE_2023();
                    // Each iteration starts at the cursor, which sits at a record boundary because
                    // the previous iteration consumed its whole variable part.
                    bsecmMP2023 = (BSECM_MARKET_PICTURE_2023)RawDeserialize(
                        GetBlock(Marshal.SizeOf(bsecmMP2023)), 0, typeof(BSECM_MARKET_PICTURE_2023));
                    ltp[k] = new LTPData();
                    // The scrip code arrives big-endian and is swapped to host order before being
                    // used as the token.
                    ltp[k].nToken = (int)IPAddress.NetworkToHostOrder(bsecmMP2023.ScripCode);

                    // Rates are integers scaled by segment: "BSECD" divides by 10000 and any other
                    // segment by 100. For example, a raw rate of 123450 gives 12.345 for "BSECD"
                    // and 1234.50 otherwise. Converting to decimal before dividing keeps the
                    // fraction.
                    if (Segment == "BSECD")
                    { ltp[k].nLtp = (decimal)(IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate)) / 10000; }
                    else
                    { ltp[k].nLtp = (decimal)(IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate)) / 100; }


                    // Volume and value are swapped from network order. Value may still be rescaled
                    // below according to UnitForVolume.
                    ltp[k].nTotalTradedVolume = IPAddress.NetworkToHostOrder(bsecmMP2023.Volume);
                    ltp[k].nTotalTradedValue = IPAddress.NetworkToHostOrder(bsecmMP2023.Value);
                    // A nonzero close rate replaces the last trade rate as nLtp, using the same
                    // segment divisor. A zero close rate leaves the last trade rate in place.
                    if (IPAddress.NetworkToHostOrder(bsecmMP2023.CloseRate) != decimal.Zero)
                    {
                        if (Segment == "BSECD")
                        { ltp[k].nLtp = (decimal)IPAddress.NetworkToHostOrder(bsecmMP2023.CloseRate) / 10000; }
                        else
                        { ltp[k].nLtp = (decimal)IPAddress.NetworkToHostOrder(bsecmMP2023.CloseRate) / 100;}
                       
                    }
                    // UnitForVolume scales the value: 'C' multiplies it by 100000, 'L' by 1000,
                    // and any other character leaves it as received. For example, a value of 7
                    // with 'C' becomes 700000.
                    if (bsecmMP2023.UnitForVolume == 'C')
                    {
                        ltp[k].nTotalTradedValue = ltp[k].nTotalTradedValue * 100000;
                    }
                    else if (bsecmMP2023.UnitForVolume == 'L')
                    {
                        ltp[k].nTotalTradedValue = ltp[k].nTotalTradedValue * 1000;
                    }

                    // Both text fields are set to empty strings rather than left null.
                    ltp[k].sLastUpdate = string.Empty;
                    ltp[k].sIndex = string.Empty;

                    // Receives the decoded variable part of this record and is rebuilt for each
                    // record.
                    BSECM_MARKET_PICTURE_com_2023 bsecmMarketPic = new BSECM_MARKET_PICTURE_com_2023();

                    // Number of buy levels, and also of sell levels. It is taken as stored, with
                    // no byte-order swap, and bounds both level loops below.
                    count = bsecmMP2023.NumberOfPricePoint;
                    // Reads 13 summary values in a fixed order. Each value starts as a 2-byte
                    // big-endian delta. If that delta equals Int16.MaxValue, the real value
                    // follows as a 4-byte absolute number. For example, with LastTradeRate 5000, a
                    // delta of -25 gives 4975, while the escape followed by a 4-byte 5100 gives
                    // 5100.
                    for (int i = 0; i < 13; i++)
                    {
                        number = GetNextByteValue(2);
                        // An escaped value costs 6 bytes in all: the 2-byte marker plus the 4-byte
                        // value.
                        if (number == Int16.MaxValue)
                        {
                            number = GetNextByteValue(4);
                            changeFlag = true;
                        }
                        // Cases 0-4 and 10-12 add the delta to the record's LastTradeRate, and
                        // cases 5-9 add it to LastTradeQty. When the escape was seen, the number
                        // is stored as it is.
                        switch (i)
                        {
                            case 0:
                                if (changeFlag == false)
                                    bsecmMarketPic.OpenRate0 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.OpenRate0 = number;
                                break;
                            case 1:
                                if (changeFlag == false)
                                    bsecmMarketPic.PreCloseRate1 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.PreCloseRate1 = number;
                                break;
                            case 2:
                                if (changeFlag == false)
                                    bsecmMarketPic.HighRate2 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.HighRate2 = number;
                                break;
                            case 3:
                                if (changeFlag == false)
                                    bsecmMarketPic.LowRate3 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.LowRate3 = number;
                                break;
                            case 4:
                                if (changeFlag == false)
                                    bsecmMarketPic.IndicativeEQPrice4 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.IndicativeEQPrice4 = number;
                                break;
                            case 5:
                                if (changeFlag == false)
                                    bsecmMarketPic.IndicativeEQQty5 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                else
                                    bsecmMarketPic.IndicativeEQQty5 = number;
                                break;
                            case 6:
                                if (changeFlag == false)
                                    bsecmMarketPic.BuyImpliedQty6 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                else
                                    bsecmMarketPic.BuyImpliedQty6 = number;
                                break;
                            case 7:
                                if (changeFlag == false)
                                    bsecmMarketPic.SellImpliedQty7 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                else
                                    bsecmMarketPic.SellImpliedQty7 = number;
                                break;
                            case 8:
                                if (changeFlag == false)
                                    bsecmMarketPic.TotalBidQty8 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                else
                                    bsecmMarketPic.TotalBidQty8 = number;
                                break;
                            case 9:
                                if (changeFlag == false)
                                    bsecmMarketPic.TotalOfferQty9 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                else
                                    bsecmMarketPic.TotalOfferQty9 = number;
                                break;
                            case 10:
                                if (changeFlag == false)
                                    bsecmMarketPic.LowerCktLimit10 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.LowerCktLimit10 = number;
                                break;
                            case 11:
                                if (changeFlag == false)
                                    bsecmMarketPic.UpperCktLimit11 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.UpperCktLimit11 = number;
                                break;
                            case 12:
                                if (changeFlag == false)
                                    bsecmMarketPic.WeightAverage12 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                else
                                    bsecmMarketPic.WeightAverage12 = number;
                                break;
                        }
                        // Clears the escape so it applies to this one value only; the next value
                        // starts again as a delta.
                        changeFlag = false;
                    }
                    // Buy levels are stored in a fixed array of 5 entries.
                    bsecmMarketPic.bestb = new BSECM_BEST_BUY_SELL_2023[5];
                    // Reads count buy levels of 3 values each, using the same delta and escape
                    // scheme as the summary values.
                    for (int i = 0; i < count; i++)
                    {
                        bsecmMarketPic.bestb[i] = new BSECM_BEST_BUY_SELL_2023();
                        for (int j = 0; j < 3; j++)
                        {
                            number = GetNextByteValue(2);
                            if (number == Int16.MaxValue)
                            {
                                number = GetNextByteValue(4);
                                changeFlag = true;
                            }
                            // A value of Int16.MaxValue - 1 (32766), whether read directly or
                            // after the escape, ends the buy side early.
                            if (number == Int16.MaxValue - 1)
                            {
                                // Setting i to count and breaking the inner loop makes the outer
                                // loop's i++ move past count, so no further buy levels are read.
                                // Levels not reached stay null.
                                i = count;
                                break;
                            }
                            // The first level's rate is based on the record's LastTradeRate, and
                            // both of its quantity fields on LastTradeQty.
                            if (i == 0)
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bestb[i].BestBidRate0 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                        else
                                            bsecmMarketPic.bestb[i].BestBidRate0 = number;
                                        break;
                                    case 1:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                        else
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = number;
                                        break;
                                    case 2:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bestb[i].NoOfBid2 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                        else
                                            bsecmMarketPic.bestb[i].NoOfBid2 = number;
                                        break;
                                }
                            }
                            else
                            {
                                // Later levels are based on the same field of the level before, so
                                // the deltas chain. For example, with LastTradeRate 5000 and rate
                                // deltas -5, -5, -5, the levels are 4995, 4990 and 4985.
                                switch (j)
                                {
                                    case 0:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bestb[i].BestBidRate0 = bsecmMarketPic.bestb[i - 1].BestBidRate0 + number;
                                        else
                                            bsecmMarketPic.bestb[i].BestBidRate0 = number;
                                        break;
                                    case 1:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = bsecmMarketPic.bestb[i - 1].TotalBidQty1 + number;
                                        else
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = number;
                                        break;
                                    case 2:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bestb[i].NoOfBid2 = bsecmMarketPic.bestb[i - 1].NoOfBid2 + number;
                                        else
                                            bsecmMarketPic.bestb[i].NoOfBid2 = number;
                                        break;
                                }
                            }
                            changeFlag = false;
                        }
                    }

                    // Sell levels use the same layout, count and bases as the buy side but are
                    // stored in bests. They start right after the buy side ends.
                    bsecmMarketPic.bests = new BSECM_BEST_BUY_SELL_2023[5];
                    for (int i = 0; i < count; i++)
                    {
                        bsecmMarketPic.bests[i] = new BSECM_BEST_BUY_SELL_2023();
                        for (int j = 0; j < 3; j++)
                        {
                            number = GetNextByteValue(2);
                            if (number == Int16.MaxValue)
                            {
                                number = GetNextByteValue(4);
                                changeFlag = true;
                            }
                            // The sell side ends on the negative value -(Int16.MaxValue - 1),
                            // which is -32766, instead of +32766.
                            if (number == (-(Int16.MaxValue - 1)))
                            {
                                i = count;
                                break;
                            }

                            if (i == 0)
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bests[i].BestBidRate0 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeRate) + number;
                                        else
                                            bsecmMarketPic.bests[i].BestBidRate0 = number;
                                        break;
                                    case 1:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bests[i].TotalBidQty1 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                        else
                                            bsecmMarketPic.bests[i].TotalBidQty1 = number;
                                        break;
                                    case 2:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bests[i].NoOfBid2 = IPAddress.NetworkToHostOrder(bsecmMP2023.LastTradeQty) + number;
                                        else
                                            bsecmMarketPic.bests[i].NoOfBid2 = number;
                                        break;
                                }
                            }
                            else
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bests[i].BestBidRate0 = bsecmMarketPic.bests[i - 1].BestBidRate0 + number;
                                        else
                                            bsecmMarketPic.bests[i].BestBidRate0 = number;
                                        break;
                                    case 1:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bests[i].TotalBidQty1 = bsecmMarketPic.bests[i - 1].TotalBidQty1 + number;
                                        else
                                            bsecmMarketPic.bests[i].TotalBidQty1 = number;
                                        break;
                                    case 2:
                                        if (changeFlag == false)
                                            bsecmMarketPic.bests[i].NoOfBid2 = bsecmMarketPic.bests[i - 1].NoOfBid2 + number;
                                        else
                                            bsecmMarketPic.bests[i].NoOfBid2 = number;
                                        break;
                                }
                            }
                            changeFlag = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as reading past the end of the buffer, is logged and stops
                // decoding. Slots after the current record stay null.
                LogWriter.WriteLog(this, ex);
            }
            // The length was fixed by RecordLimit before decoding, so callers must allow for null
            // entries after a failure.
            return ltp;
        }

        /// <summary>
        /// Decodes the 2020 layout the same way as Process2023, with these differences. The level
        /// count is swapped from network order and clamped. There are 12 summary values and 4
        /// values per level. The level arrays are sized to the count. The result is also kept in
        /// the ltp field. The constructor must have been called with pktno 2020 so that ptr sits
        /// just after the matching header.
        /// </summary>
        public LTPData[] Process2020()
        {
            try
            {
                int number = 0;
                bool changeflag = false;
                int count = 0;

                // Sized as in Process2023 but assigned to the field, so the array stays reachable
                // from the instance after return.
                this.ltp = new LTPData[RecordLimit(Marshal.SizeOf(typeof(BSECM_MARKET_PICTURE_2020_NEW)))];

                for (int k = 0; k < ltp.Length; k++)
                {
                    BSECM_MARKET_PICTURE_2020_NEW bsecmMP2020 = new BSECM_MARKET_PICTURE_2020_NEW();
                    bsecmMP2020 = (BSECM_MARKET_PICTURE_2020_NEW)RawDeserialize(
                        GetBlock(Marshal.SizeOf(bsecmMP2020)), 0, typeof(BSECM_MARKET_PICTURE_2020_NEW));

                    ltp[k] = new LTPData();
                    ltp[k].nToken = IPAddress.NetworkToHostOrder(bsecmMP2020.ScripCode);

                    if (Segment == "BSECD")
                    { ltp[k].nLtp = (decimal)(IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate)) / 10000; }
                    else
                    { ltp[k].nLtp = (decimal)(IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate)) / 100; }

                    ltp[k].nTotalTradedVolume = IPAddress.NetworkToHostOrder(bsecmMP2020.Volume);
                    ltp[k].nTotalTradedValue = IPAddress.NetworkToHostOrder(bsecmMP2020.Value);
                    if (IPAddress.NetworkToHostOrder(bsecmMP2020.CloseRate) != decimal.Zero)
                    {
                        if (Segment == "BSECD")
                        { ltp[k].nLtp = (decimal)(IPAddress.NetworkToHostOrder(bsecmMP2020.CloseRate)) / 10000; }
                        else
                        { ltp[k].nLtp = (decimal)(IPAddress.NetworkToHostOrder(bsecmMP2020.CloseRate)) / 100; }
                    }
                    if (bsecmMP2020.UnitForVolume == 'C')
                    {
                        ltp[k].nTotalTradedValue = ltp[k].nTotalTradedValue * 100000;
                    }
                    else if (bsecmMP2020.UnitForVolume == 'L')
                    {
                        ltp[k].nTotalTradedValue = ltp[k].nTotalTradedValue * 1000;
                    }

                    ltp[k].sLastUpdate = string.Empty;
                    ltp[k].sIndex = string.Empty;

                    BSECM_MARKET_PICTURE_2020_NEW_COM bsecmMarketPic = new BSECM_MARKET_PICTURE_2020_NEW_COM();

                    // The level count is swapped from network order here, unlike in the 2023 path.
                    count = IPAddress.NetworkToHostOrder(bsecmMP2020.NumberOfPricePoint);
                    // Clamps the count to between 0 and the number of 2-byte units left, so a
                    // negative or oversized count cannot size the level arrays beyond what the
                    // buffer could hold. For example, a count of 40000 with 300 bytes left becomes
                    // 150, and a count of -3 becomes 0.
                    count = Math.Max(0, Math.Min(count, RemainingUnits(2)));
                    // This layout has 12 summary values. Cases 0-4 and 9-11 are based on
                    // LastTradeRate, and cases 5-8 on LastTradeQty. The same escape and reset
                    // rules apply as in Process2023.
                    for (int i = 0; i < 12; i++)
                    {
                        number = GetNextByteValue(2);
                        if (number == Int16.MaxValue)
                        {
                            number = GetNextByteValue(4);
                            changeflag = true;
                        }

                        switch (i)
                        {
                            case 0:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.OpenRate0 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.OpenRate0 = number;
                                }
                                break;
                            case 1:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.PreCloseRate1 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.PreCloseRate1 = number;
                                }
                                break;
                            case 2:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.HighRate2 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.HighRate2 = number;
                                }
                                break;
                            case 3:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.LowRate3 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.LowRate3 = number;
                                }
                                break;
                            case 4:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.Reserve14 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.Reserve14 = number;
                                }
                                break;
                            case 5:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.IndicativeEQPrice5 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.IndicativeEQPrice5 = number;
                                }
                                break;
                            case 6:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.IndicativeEQQty6 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.IndicativeEQQty6 = number;
                                }
                                break;
                            case 7:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.TotalBidQty7 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.TotalBidQty7 = number;
                                }
                                break;
                            case 8:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.TotalOfferQty8 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.TotalOfferQty8 = number;
                                }
                                break;
                            case 9:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.LowerCktLimit9 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.LowerCktLimit9 = number;
                                }
                                break;
                            case 10:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.UpperCktLimit10 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.UpperCktLimit10 = number;
                                }
                                break;
                            case 11:
                                if (changeflag == false)
                                {
                                    bsecmMarketPic.WeightAverage11 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                }
                                else
                                {
                                    bsecmMarketPic.WeightAverage11 = number;
                                }
                                break;
                        }
                        changeflag = false;
                    }

                    // Each level array has exactly count slots, so the clamped count keeps every
                    // index in range.
                    bsecmMarketPic.bestb = new BSECM_BEST_BUY_SELL_2020_NEW[count];
                    for (int i = 0; i < count; i++)
                    {
                        bsecmMarketPic.bestb[i] = new BSECM_BEST_BUY_SELL_2020_NEW();
                        // Each level carries 4 values. The fourth, Filler3, is read like the
                        // others so the cursor stays aligned; for the first level it is based on
                        // LastTradeQty, and for later levels on the previous level's Filler3.
                        for (int j = 0; j < 4; j++)
                        {
                            number = GetNextByteValue(2);
                            if (number == Int16.MaxValue)
                            {
                                number = GetNextByteValue(4);
                                changeflag = true;
                            }
                            // As in Process2023, 32766 ends the buy side, and the remaining levels
                            // stay null.
                            if (number == Int16.MaxValue - 1)
                            {
                                i = count;
                                break;
                            }
                            if (i == 0)
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].BestBidRate0 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].BestBidRate0 = number;
                                        }
                                        break;
                                    case 1:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = number;
                                        }
                                        break;
                                    case 2:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].NoOfBid2 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].NoOfBid2 = number;
                                        }
                                        break;
                                    case 3:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].Filler3 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].Filler3 = number;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].BestBidRate0 = bsecmMarketPic.bestb[i - 1].BestBidRate0 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].BestBidRate0 = number;
                                        }
                                        break;
                                    case 1:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = bsecmMarketPic.bestb[i - 1].TotalBidQty1 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].TotalBidQty1 = number;
                                        }
                                        break;
                                    case 2:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].NoOfBid2 = bsecmMarketPic.bestb[i - 1].NoOfBid2 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].NoOfBid2 = number;
                                        }
                                        break;
                                    case 3:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bestb[i].Filler3 = bsecmMarketPic.bestb[i - 1].Filler3 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bestb[i].Filler3 = number;
                                        }
                                        break;
                                }
                            }
                            changeflag = false;
                        }
                    }

                    // The sell side has the same structure, base rules and length as the buy side.
                    bsecmMarketPic.bests = new BSECM_BEST_BUY_SELL_2020_NEW[count];
                    for (int i = 0; i < count; i++)
                    {
                        bsecmMarketPic.bests[i] = new BSECM_BEST_BUY_SELL_2020_NEW();
                        for (int j = 0; j < 4; j++)
                        {
                            number = GetNextByteValue(2);
                            if (number == Int16.MaxValue)
                            {
                                number = GetNextByteValue(4);
                                changeflag = true;
                            }
                            // -32766 ends the sell side.
                            if (number == (-(Int16.MaxValue - 1)))
                            {
                                i = count;
                                break;
                            }

                            if (i == 0)
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].BestBidRate0 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeRate) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].BestBidRate0 = number;
                                        }
                                        break;
                                    case 1:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].TotalBidQty1 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].TotalBidQty1 = number;
                                        }
                                        break;
                                    case 2:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].NoOfBid2 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].NoOfBid2 = number;
                                        }
                                        break;
                                    case 3:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].Filler3 = IPAddress.NetworkToHostOrder(bsecmMP2020.LastTradeQty) + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].Filler3 = number;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                switch (j)
                                {
                                    case 0:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].BestBidRate0 = bsecmMarketPic.bests[i - 1].BestBidRate0 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].BestBidRate0 = number;
                                        }
                                        break;
                                    case 1:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].TotalBidQty1 = bsecmMarketPic.bests[i - 1].TotalBidQty1 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].TotalBidQty1 = number;
                                        }
                                        break;
                                    case 2:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].NoOfBid2 = bsecmMarketPic.bests[i - 1].NoOfBid2 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].NoOfBid2 = number;
                                        }
                                        break;
                                    case 3:
                                        if (changeflag == false)
                                        {
                                            bsecmMarketPic.bests[i].Filler3 = bsecmMarketPic.bests[i - 1].Filler3 + number;
                                        }
                                        else
                                        {
                                            bsecmMarketPic.bests[i].Filler3 = number;
                                        }
                                        break;
                                }
                            }
                            changeflag = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the field's array is returned with null slots after the
                // failing record.
                LogWriter.WriteLog(this,ex);
            }
            // Returns the field, so each call replaces the array that the previous call stored.
            return ltp;
        }
        /// <summary>
        /// Counts how many whole units of unitSize bytes remain after the cursor. It returns 0 when
        /// there is no buffer, when no header has been read (ptr is -1), or when the cursor is past
        /// the end.
        /// </summary>
        private int RemainingUnits(int unitSize)
        {
            if (this.buffer == null || ptr < 0 || ptr > this.buffer.Length)
                return 0;
            // Integer division drops a trailing partial unit. For example, a 103-byte buffer with
            // ptr 20 and unitSize 2 gives 83 / 2 = 41.
            return (this.buffer.Length - ptr) / unitSize;
        }

        /// <summary>
        /// Clamps the header's record count to between 0 and the number of whole records of
        /// recordSize that fit. For example, nRecords 50 with 400 bytes left and 64-byte records
        /// gives min(50, 6) = 6, and a negative nRecords gives 0.
        /// </summary>
        private int RecordLimit(int recordSize)
        {
            return Math.Max(0, Math.Min(nRecords, RemainingUnits(recordSize)));
        }

        /// <summary>
        /// Copies the next size bytes into a new array and moves the cursor past them. This is the
        /// only place ptr advances, so every decoding step depends on calls being made in wire
        /// order.
        /// </summary>
        private byte[] GetBlock(int size)
        {
            byte[] buff = new byte[size];
            // Buffer.BlockCopy throws when fewer than size bytes remain or when ptr is -1. In that
            // case ptr is not advanced.
            Buffer.BlockCopy(this.buffer, ptr, buff, 0, size);
            ptr += size;
            return buff;
        }

        /// <summary>
        /// Reads a signed big-endian integer of 2 or 4 bytes at the cursor and returns it in host
        /// order as Int32.
        /// </summary>
        private Int32 GetNextByteValue(int nByteToBeRead)
        {
            Int32 x = 0;
            if (nByteToBeRead == 2)
            {
                // The Int16 is swapped first and then widened, so its sign is kept: the bytes FF
                // FB read as -5, not 65531.
                x = IPAddress.NetworkToHostOrder((Int16)RawDeserialize(
                    GetBlock(nByteToBeRead), 0, typeof(Int16)));
            }
            else if (nByteToBeRead == 4)
            {
                x = IPAddress.NetworkToHostOrder((Int32)RawDeserialize(
                    GetBlock(nByteToBeRead), 0, typeof(Int32)));
            }
            // Any size other than 2 or 4 returns 0 and consumes no bytes.
            return x;
        }

        /// <summary>
        /// Turns the bytes starting at position into a boxed value of anyType. It copies them to
        /// unmanaged memory and marshals a structure out of that memory. It returns null when
        /// rawData is shorter than the type's size or when marshalling throws. Callers cast the
        /// result straight to a value type, so a null surfaces as an exception in the caller.
        /// </summary>
        static private Object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            Object obj = null;
            try
            {

                int rawsize = Marshal.SizeOf(anyType);

                // Every caller in this class passes position 0 and a block of exactly the
                // marshalled size of the same type, so this check passes for them.
                if (rawsize > rawData.Length)
                    return null;

                // The unmanaged copy is needed because PtrToStructure reads from a pointer, not
                // from a managed array. The block is freed right after the structure is built.
                IntPtr buffer = Marshal.AllocHGlobal(rawsize);
                Marshal.Copy(rawData, position, buffer, rawsize);
                obj = Marshal.PtrToStructure(buffer, anyType);
                Marshal.FreeHGlobal(buffer);
            }
            catch (Exception ex)
            {
                // Uses the single-argument log call because this static method has no instance to
                // pass.
                LogWriter.WriteLog(ex);
            }
            return obj;
        }
    }
}
