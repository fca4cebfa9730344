/*
 * Builds NSE broadcast packets from Feed.NseMessage headers, keyed by transaction code and filled
 * with market-by-price, index or ticker records. It relays them for each NSE segment and checks
 * every packet that comes out. Each record yields its own packet, in record order. Prices are in
 * hundredths for NSEEQ and NSEFO and in ten-millionths for NSECD and NSECOM, and traded value is
 * price times volume.
 */
using Xunit;

namespace LTP.Tests
{
    public class NseTests
    {
        [Fact]
        public void NseEqRelaysMarketByPriceRecordsAndIndexRowsOfOnePacket()
        {
            // In 7208 market-by-price records, 245075 hundredths is 2450.75, and 2450.75 × 1000
            // gives the value 2450750.
            byte[] mbp = Feed.NseMessage(7208, 478, 2).Mbp(0, 2885, 245075, 1000).Mbp(1, 1594, 150010, 20);
            // In the 7207 index row, the name is padded to 21 characters and comes back trimmed.
            // 2350055 becomes 23500.55, and 125 becomes a change of 1.25 percent.
            byte[] index = Feed.NseMessage(7207, 482, 1).Index(0, "Nifty 50".PadRight(21), 2350055, 125);

            // Both messages sit in one packet and give three packets: the two market-by-price
            // records first, then the index row.
            var got = Feed.Relay("NSEEQ", 3, Feed.NsePacket(0, mbp, index));

            Assert.Equal(3, got.Count);
            Feed.Update(got[0], "NSEEQ", 2885, 2450.75m);
            Assert.Equal(1000m, Feed.Dec(got[0], "nTotalTradedVolume"));
            Assert.Equal(2450750m, Feed.Dec(got[0], "nTotalTradedValue"));
            Feed.Update(got[1], "NSEEQ", 1594, 1500.10m);
            Feed.Update(got[2], "NSEEQ", 0, 23500.55m);
            Assert.Equal("Nifty 50", got[2].GetstrValue("sIndex"));
            Assert.Equal(1.25m, Feed.Dec(got[2], "nIndexPerChange"));
        }

        [Fact]
        public void NseEqRelaysTickerRecords()
        {
            // NSEEQ ticker records are 18 bytes, against 26 in the other segments; 2450.75 × 10
            // gives the value 24507.5.
            byte[] ticker = Feed.NseMessage(7202, 554, 2).Ticker(0, 18, 2885, 245075, 10).Ticker(1, 18, 1594, 150010, 3);

            var got = Feed.Relay("NSEEQ", 2, Feed.NsePacket(0, ticker));

            Assert.Equal(2, got.Count);
            Feed.Update(got[0], "NSEEQ", 2885, 2450.75m);
            Assert.Equal(24507.5m, Feed.Dec(got[0], "nTotalTradedValue"));
            Feed.Update(got[1], "NSEEQ", 1594, 1500.10m);
        }

        [Fact]
        public void NseEqDropsMessagesWithAnErrorCodeOrAnUnknownTransactionCode()
        {
            // Each message would decode apart from one field: errorCode 1 on the first and
            // transaction code 7777 on the second. The empty result shows that each check drops
            // its message on its own.
            byte[] failed = Feed.NseMessage(7208, 478, 1, errorCode: 1).Mbp(0, 2885, 245075, 1000);
            byte[] unknown = Feed.NseMessage(7777, 478, 1).Mbp(0, 2885, 245075, 1000);

            Assert.Empty(Feed.Relay("NSEEQ", 0, Feed.NsePacket(0, failed, unknown)));
        }

        [Fact]
        public void NseFoRelaysMarketByPriceIndexAndTickerWithValueAsPriceTimesVolume()
        {
            // 1234550 is 12345.50, and 12345.50 × 300 gives the value 3703650.
            byte[] mbp = Feed.NseMessage(7208, 478, 2).Mbp(0, 35001, 1234550, 300).Mbp(1, 35002, 99900, 7);
            byte[] index = Feed.NseMessage(7207, 482, 1).Index(0, "Nifty Bank".PadRight(21), 5000000, -50);
            // Put writes 150000 at byte 50 + 14, inside the ticker record, where it reads back as
            // an open interest of 1500. 20000 is 200.00, and 200 × 4 gives the value 800.
            byte[] ticker = Feed.NseMessage(7202, 492, 1).Ticker(0, 26, 35003, 20000, 4).Put(50 + 14, 150000);

            // Two separate packets go through one relay, and their records come back in order.
            var got = Feed.Relay("NSEFO", 4, Feed.NsePacket(0, mbp, index), Feed.NsePacket(0, ticker));

            Assert.Equal(4, got.Count);
            Feed.Update(got[0], "NSEFO", 35001, 12345.50m);
            Assert.Equal(3703650m, Feed.Dec(got[0], "nTotalTradedValue"));
            Feed.Update(got[1], "NSEFO", 35002, 999.00m);
            Feed.Update(got[2], "NSEFO", 0, 50000.00m);
            // An index change of -50 hundredths reads as -0.5 percent.
            Assert.Equal(-0.5m, Feed.Dec(got[2], "nIndexPerChange"));
            Feed.Update(got[3], "NSEFO", 35003, 200.00m);
            Assert.Equal(800m, Feed.Dec(got[3], "nTotalTradedValue"));
            Assert.Equal(1500m, Feed.Dec(got[3], "nOpenintrest"));
        }

        [Fact]
        public void NseCdRelaysMarketByPriceAndTickerInTenMillionths()
        {
            // 832500000 ten-millionths is 83.25, and 83.25 × 50 gives 4162.5.
            byte[] mbp = Feed.NseMessage(7208, 478, 1).Mbp(0, 1234, 832500000, 50);
            byte[] ticker = Feed.NseMessage(7202, 492, 1).Ticker(0, 26, 1235, 900000000, 2);

            var got = Feed.Relay("NSECD", 2, Feed.NsePacket(0, mbp, ticker));

            Assert.Equal(2, got.Count);
            Feed.Update(got[0], "NSECD", 1234, 83.25m);
            Assert.Equal(4162.5m, Feed.Dec(got[0], "nTotalTradedValue"));
            Feed.Update(got[1], "NSECD", 1235, 90m);
        }

        [Fact]
        public void NseComDecodesEveryTwentySixByteTickerRecord()
        {
            // All three 26-byte records must be read; for the last one, 810000000 is 81, and 81 ×
            // 3 gives 243.
            byte[] ticker = Feed.NseMessage(7202, 492, 3)
                .Ticker(0, 26, 501, 650000000, 1).Ticker(1, 26, 502, 720000000, 2).Ticker(2, 26, 503, 810000000, 3);

            var got = Feed.Relay("NSECOM", 3, Feed.NsePacket(0, ticker));

            Assert.Equal(3, got.Count);
            Feed.Update(got[0], "NSECOM", 501, 65m);
            Feed.Update(got[1], "NSECOM", 502, 72m);
            Feed.Update(got[2], "NSECOM", 503, 81m);
            Assert.Equal(243m, Feed.Dec(got[2], "nTotalTradedValue"));
        }
    }
}
