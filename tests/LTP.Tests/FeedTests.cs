/*
 * Builds MCX, NCDEX and DGCX feed packets byte by byte, passes them through Feed.Relay for a
 * segment, and checks each packet that comes out with Feed.Update and Feed.Dec. The MCX and NCDEX
 * trade messages are built with Feed.Fast and are decoded only while the process-wide
 * Variables.FIX is "Y", so those tests set it and put it back in finally. The DGCX tests compress
 * blink or tagged-text payloads with DGCXRate.CompressData and wrap them in XB headers built by
 * Xb.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace LTP.Tests
{
    /// <summary>MCX, NCDEX and DGCX feeds.</summary>
    public class FeedTests
    {
        [Theory]
        [InlineData("MCXCD")]
        [InlineData("MCXEQ")]
        [InlineData("MCXFO")]
        public void XceedCompressedMcxSegmentsRelayNothingWhileTheLicenceRefuses(string segment)
        {
            // A 31038 market picture: message code at 9, instrument at 22, price at 32 (little-endian).
            byte[] picture = new byte[400];
            new byte[] { 0x3E, 0x79 }.CopyTo(picture, 9);
            new byte[] { 0x39, 0x30 }.CopyTo(picture, 22);
            new byte[] { 0x10, 0x27 }.CopyTo(picture, 32);
            // The three fields are placed before compressing, so the deflated bytes carry a
            // complete picture.
            byte[] compressed = Feed.Deflate(picture);

            // The length prefix is the compressed size written as five ASCII digits, so a 212-byte
            // result would go out as "00212"; the test expects no packet at all for any of the
            // three segments.
            var got = Feed.Relay(segment, 0, Feed.Concat(Encoding.ASCII.GetBytes(compressed.Length.ToString("00000")), compressed));

            Assert.Empty(got);
        }

        [Fact]
        public void McxWithFixDecodesTemplate102TradeEntries()
        {
            // Each entry ends with an exponent and a mantissa, so -2 and 245075 give 2450.75.
            byte[] message = Feed.Concat(new byte[] { 0xC0 }, Feed.Fast(102), Feed.Fast(2),
                Feed.Fast(0), Feed.Fast(1), Feed.Fast("2"), Feed.Fast(12345), Feed.Fast(1), Feed.Fast(-2, true), Feed.Fast(245075, true),
                Feed.Fast(0), Feed.Fast(1), Feed.Fast("3"), Feed.Fast(12346), Feed.Fast(2), Feed.Fast(-2, true), Feed.Fast(100, true));
            // Variables.FIX is shared by the whole process, so the finally restores "N" even when
            // an assertion throws, and tests that expect the non-FIX path are not affected.
            Variables.FIX = "Y";
            try
            {
                // The FAST message is placed after 19 zero bytes.
                var got = Feed.Relay("MCX", 1, Feed.Concat(new byte[19], message));

                // Only the entry of type "2" yields a packet; the entry of type "3", for security
                // 12346, is not relayed.
                Assert.Single(got);
                Feed.Update(got[0], "MCX", 12345, 2450.75m);
            }
            finally { Variables.FIX = "N"; }
        }

        [Fact]
        public void NcdexWithoutFixRelaysLzoMarketByPriceRecords()
        {
            // The head: 46 and tokenSize: 2 arguments set the NCDEX record layout in place of the
            // defaults used by the NSE tests.
            byte[] mbp = Feed.NseMessage(7208, 472, 2, head: 46)
                .Mbp(0, 101, 512300, 10, tokenSize: 2, head: 46).Mbp(1, 102, 4500, 3, tokenSize: 2, head: 46);

            var got = Feed.Relay("NCDEX", 2, Feed.NsePacket(1, mbp));

            Assert.Equal(2, got.Count);
            Feed.Update(got[0], "NCDEX", 101, 5123m);
            // Prices are in hundredths, so 512300 becomes 5123, and 5123 × 10 gives a traded value
            // of 51230.
            Assert.Equal(51230m, Feed.Dec(got[0], "nTotalTradedValue"));
            Feed.Update(got[1], "NCDEX", 102, 45m);
        }

        [Fact]
        public void NcdexWithFixDecodesTemplate20TradesAndDropsUnregisteredTemplates()
        {
            // The two messages differ only in template id (20 against 21), symbol and values, so
            // the second one is dropped because of its template alone.
            byte[] trade = Feed.Concat(new byte[] { 0x81, 0xC0 }, Feed.Fast(20), Feed.Fast(1),
                Feed.Fast(0), Feed.Fast(7), Feed.Fast("2"), Feed.Fast("GOLD"), Feed.Fast(5), Feed.Fast(-1, true), Feed.Fast(51230, true));
            byte[] unregistered = Feed.Concat(new byte[] { 0x81, 0xC0 }, Feed.Fast(21), Feed.Fast(1),
                Feed.Fast(0), Feed.Fast(8), Feed.Fast("2"), Feed.Fast("SILVER"), Feed.Fast(5), Feed.Fast(-1, true), Feed.Fast(70000, true));
            Variables.FIX = "Y";
            try
            {
                var got = Feed.Relay("NCDEX", 1, trade, unregistered);

                Assert.Single(got);
                // The exponent -1 on 51230 gives 5123; the token comes back as 0, and the symbol
                // GOLD is carried in sIndex.
                Feed.Update(got[0], "NCDEX", 0, 5123m);
                Assert.Equal("GOLD", got[0].GetstrValue("sIndex"));
            }
            finally { Variables.FIX = "N"; }
        }

        // A blink integer: one byte up to 63, else 0xC8 and eight little-endian bytes.
        static IEnumerable<byte> BlinkInt(long v)
        {
            // Values 0 to 63 fit in one byte with bit six clear. Larger values are marked by 0xC8
            // and written by BitConverter, which follows the machine's byte order.
            return v < 64 ? new[] { (byte)v } : new byte[] { 0xC8 }.Concat(System.BitConverter.GetBytes(v));
        }

        // A blink trade message: length, type '1' (49), then fields 0 to 40 (15 and 16 strings).
        static byte[] Blink(Dictionary<int, long> fields)
        {
            List<byte> m = new List<byte> { 0, 49 };
            for (int f = 0; f <= 40; f++)
            {
                long v;
                // Fields 15 and 16 are strings and are written empty as a single 0. Any other
                // field missing from the dictionary is written as the integer 0.
                m.AddRange(f == 15 || f == 16 ? new byte[] { 0 } : BlinkInt(fields.TryGetValue(f, out v) ? v : 0));
            }
            byte[] zlib;
            // Only the compressed bytes go into the XB packet, the same way the tagged-text test
            // compresses its text.
            DGCXRate.CompressData(m.ToArray(), out zlib);
            return zlib;
        }

        // "XB", version, the presence byte vf and size byte sf, then the fields they name.
        static byte[] Xb(byte vf, byte sf, params byte[][] fields)
        {
            // The fields follow the two flag bytes in the order given, with no separators, so
            // callers must pass them in header order.
            return Feed.Concat(new[] { Encoding.ASCII.GetBytes("XB2"), new[] { vf, sf } }.Concat(fields).ToArray());
        }

        [Fact]
        public void DgcxBlinkPacketAndOnesThatLeaveOutUnchangedHeaderFieldsAllRelay()
        {
            // Prices and amounts are in millionths: field 10's 2450750000 is 2450.75, field 26 is
            // a day high of 2460, field 33 a volume of 1000, and field 34 a value of 2450750.
            // Field 4 is the token 777.
            byte[] payload = Blink(new Dictionary<int, long> { { 4, 777 }, { 10, 2450750000 }, { 26, 2460000000 }, { 27, 2440000000 }, { 33, 1000000000 }, { 34, 2450750000000 } });
            // Session (1 byte), data size (2 bytes), content 'B', compression 'Y'; then compression
            // alone; then no header field at all.
            byte[] full = Xb(0x93, 0x01, new byte[] { 1 }, new byte[2].Put(0, payload.Length, 2), Encoding.ASCII.GetBytes("BY"), payload);
            // The compact and bare packets follow full in the same relay call. Full is the only
            // one that gives the session, the size and the content type 'B', yet all three are
            // expected to decode alike.
            byte[] compact = Xb(0x01, 0x00, Encoding.ASCII.GetBytes("Y"), payload);
            byte[] bare = Xb(0x00, 0x00, payload);

            var got = Feed.Relay("DGCX", 3, full, compact, bare);

            Assert.Equal(3, got.Count);
            foreach (packet p in got)
            {
                Feed.Update(p, "DGCX", 777, 2450.75m);
                Assert.Equal(2460m, Feed.Dec(p, "nDayHigh"));
                Assert.Equal(1000m, Feed.Dec(p, "nTotalTradedVolume"));
                Assert.Equal(2450750m, Feed.Dec(p, "nTotalTradedValue"));
            }
        }

        [Fact]
        public void BlinkReadsAOneByteIntegerWithBitSixSetAsNegative()
        {
            // Length, type '1', field 0 as 0x7F and field 1 as 0x3F, then fields 2 to 40 as 0.
            byte[] m = new byte[] { 0, 49, 0x7F, 0x3F }.Concat(new byte[39]).ToArray();

            // The whole uncompressed message is parsed from offset 0 as content type 'B'.
            blink.blink b = new blink.blink(m, 0, m.Length, 'B');

            // 0x7F has bit six set, so its low seven bits, 127, are read as 127 − 128 = −1; 0x3F
            // has bit six clear and stays 63.
            Assert.Equal("-1", b.packet[0].FiledValue);
            Assert.Equal("63", b.packet[1].FiledValue);
        }

        [Fact]
        public void DgcxTaggedTextMessageOfType49Relays()
        {
            byte[] payload;
            // Tag 5 is the token 778, tag 24 the price (1234500000 as 1234.5), and tag 22 the
            // volume (5000000 as 5).
            DGCXRate.CompressData(Encoding.ASCII.GetBytes("49=[5=778|24=1234500000|20=1300000000|21=1200000000|22=5000000|23=6172500000]"), out payload);

            // This header matches the full blink packet except for the content type 'T' in place
            // of 'B'.
            var got = Feed.Relay("DGCX", 1, Xb(0x93, 0x01, new byte[] { 1 }, new byte[2].Put(0, payload.Length, 2), Encoding.ASCII.GetBytes("TY"), payload));

            Assert.Single(got);
            Feed.Update(got[0], "DGCX", 778, 1234.5m);
            Assert.Equal(5m, Feed.Dec(got[0], "nTotalTradedVolume"));
        }
    }
}
