/*
 * Each test builds big-endian packets with Feed.Put and Feed.Concat, sends them to a new reader of
 * one BSE segment through Feed.Relay, and checks the relayed field=value updates for segment,
 * token, price and derived fields. The expected count given to Relay is how many updates Receive
 * waits for; after that, a quiet period still catches any extra update, so Single and Equal on the
 * count also rule out surplus relays.
 */
using System.Linq;
using Xunit;

namespace LTP.Tests
{
    public class BseTests
    {
        // 2020: 28-byte header (count at 26), 56-byte records with twelve 2-byte deltas after them.
        internal static byte[] Packet2020(params byte[][] records)
        {
            // The 28-byte header carries type 2020 at offset 0 and a 2-byte record count at 26.
            // The LINQ Concat puts it before the records, and Feed.Concat flattens them into one
            // packet.
            return Feed.Concat(new[] { new byte[28].Put(0, 2020).Put(26, records.Length, 2) }.Concat(records).ToArray());
        }

        internal static byte[] Record2020(int token, int ltp, int volume)
        {
            // The 24 extra bytes are the twelve deltas. Prices are in paise, so an LTP of 245075
            // is relayed as 2450.75.
            return new byte[56 + 24].Put(0, token).Put(8, volume).Put(52, ltp);
        }

        // 2023: 12-byte header (count at 10), 43-byte records (8-byte token), thirteen 2-byte
        // deltas, then the bid and offer levels, each level three 2-byte values.
        static byte[] Packet2023(params byte[][] records)
        {
            // Unlike 2020, the record count here is a single byte.
            return Feed.Concat(new[] { new byte[12].Put(0, 2023).Put(10, records.Length, 1) }.Concat(records).ToArray());
        }

        static byte[] Record2023(long token, int ltp, int pricePoints = 0)
        {
            // The 26 extra bytes are the thirteen deltas. The byte at 30 takes pricePoints, and
            // the marker test appends its level bytes after a record where it is 2.
            return new byte[43 + 26].Put(0, token, 8).Put(30, pricePoints, 1).Put(39, ltp);
        }

        [Fact]
        public void BseEqRelaysSixDigitTokensOfA2020MarketPicture()
        {
            // The second record's token, 12345, has five digits, so only the first record is
            // expected.
            var got = Feed.Relay("BSEEQ", 1, Packet2020(Record2020(500325, 245075, 1000), Record2020(12345, 1000, 1)));

            Assert.Single(got);
            Feed.Update(got[0], "BSEEQ", 500325, 2450.75m);
            Assert.Equal(1000m, Feed.Dec(got[0], "nTotalTradedVolume"));
        }

        [Fact]
        public void BseEq2023RecordAfterOneWhoseLevelsEndWithTheMarkerIsReadInPlace()
        {
            // One bid level, then the end-of-book marker 32766; two offer levels. The last record,
            // with no trade price, is dropped as in 2020.
            byte[] levels = new byte[20].Put(6, 32766, 2);
            // The levels are one 6-byte bid level, the 2-byte marker and two 6-byte offer levels,
            // 20 bytes in all. Reading the next record in place shows that exactly these bytes
            // were skipped.
            byte[] packet = Packet2023(Record2023(500100, 10000), Feed.Concat(Record2023(500200, 20000, 2), levels), Record2023(500300, 30000), Record2023(500400, 0));

            var got = Feed.Relay("BSEEQ", 3, packet);

            Assert.Equal(3, got.Count);
            Feed.Update(got[0], "BSEEQ", 500100, 100m);
            Feed.Update(got[1], "BSEEQ", 500200, 200m);
            Feed.Update(got[2], "BSEEQ", 500300, 300m);
        }

        [Fact]
        public void BseEqIndexMessageReadsAsManyRowsAsItsHeaderCounts()
        {
            // 16-byte header with the count at 6; 32-byte rows: close at 16, value at 20, id at 24.
            byte[] header = new byte[16].Put(0, 1947).Put(6, 2, 2);
            // The LTP is the value over 100, and the change is against close: (7070000 − 7000000)
            // / 7000000 is 1%. The SPARE row lies past the header's count of 2, so it must not be
            // relayed.
            byte[] sensex = new byte[32].Put(16, 7000000).Put(20, 7070000).Put(24, "SENSEX");
            byte[] bankex = new byte[32].Put(16, 5000000).Put(20, 4950000).Put(24, "BANKEX");
            byte[] slot = new byte[32].Put(16, 100).Put(20, 100).Put(24, "SPARE ");

            var got = Feed.Relay("BSEEQ", 2, Feed.Concat(header, sensex, bankex, slot));

            Assert.Equal(2, got.Count);
            Feed.Update(got[0], "BSEEQ", 0, 70700m);
            Assert.Equal("SENSEX", got[0].GetstrValue("sIndex"));
            Assert.Equal(1m, Feed.Dec(got[0], "nIndexPerChange"));
            Feed.Update(got[1], "BSEEQ", 0, 49500m);
            Assert.Equal(-1m, Feed.Dec(got[1], "nIndexPerChange"));
        }

        [Fact]
        public void BseEqIgnoresAnUnknownMessageType()
        {
            // Overwriting the type leaves no update, and with an expected count of 0, Receive only
            // waits out the quiet period.
            byte[] packet = Packet2020(Record2020(500325, 245075, 1000)).Put(0, 9999);

            Assert.Empty(Feed.Relay("BSEEQ", 0, packet));
        }

        [Fact]
        public void BseFoRelays1947And2011IndexRowsWithThePaiseOfTheChange()
        {
            // 1947: 16-byte header with the count at 6, 32-byte rows; 2011: 28-byte header with the
            // count at 26, 40-byte rows. Rows: close at 16, value at 20, id at 24.
            byte[] index1947 = Feed.Concat(new byte[16].Put(0, 1947).Put(6, 1, 2), new byte[32].Put(16, 10050).Put(20, 10000).Put(24, "BSEFO0"));
            byte[] index2011 = Feed.Concat(new byte[28].Put(0, 2011).Put(26, 1, 2), new byte[40].Put(16, 20075).Put(20, 20000).Put(24, "BSEFO1"));

            var got = Feed.Relay("BSEFO", 2, index1947, index2011);

            Assert.Equal(2, got.Count);
            Feed.Update(got[0], "BSEFO", 0, 100m);
            Assert.Equal(-0.50m, Feed.Dec(got[0], "nIndexPerChange"));
            Feed.Update(got[1], "BSEFO", 0, 200m);
            Assert.Equal("BSEFO1", got[1].GetstrValue("sIndex"));
            Assert.Equal(-0.37m, Feed.Dec(got[1], "nIndexPerChange"));
        }

        [Fact]
        public void BseCdPricesAreInTenThousandthsAndTokenOrPriceZeroIsDropped()
        {
            // 832500 / 10000 = 83.25.
            var got = Feed.Relay("BSECD", 1, Packet2020(Record2020(0, 832500, 1), Record2020(1001, 832500, 5), Record2020(1002, 0, 5)));

            Assert.Single(got);
            Feed.Update(got[0], "BSECD", 1001, 83.25m);
        }

        [Fact]
        public void BseComRelaysA2023MarketPicture()
        {
            // BSECOM prices are in hundredths: 612345 gives 6123.45.
            var got = Feed.Relay("BSECOM", 1, Packet2023(Record2023(1100001, 612345)));

            Assert.Single(got);
            Feed.Update(got[0], "BSECOM", 1100001, 6123.45m);
        }
    }
}
