using System.Globalization;
using System.Text;

namespace LTP
{
    /// <summary>
    /// Queue node: a received packet on the way to its decoder, or an update on the way to
    /// Broadcast.
    /// </summary>
    public class MyLinkList
    {
        public byte[] data;
        public MyLinkList link;
        public string sSegment;
        private LTPData ltp;

        public MyLinkList(byte[] packet)
        {
            data = packet;
        }

        public MyLinkList(LTPData update)
        {
            ltp = update;
        }

        /// <summary>
        /// The datagram relayed for an update, in the field=value form that packet reads; null for
        /// a packet node.
        /// </summary>
        public byte[] GetBytes()
        {
            if (ltp == null) { return null; }
            return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "sSegment={0}|nToken={1}|nLtp={2}|nTotalTradedVolume={3}|nTotalTradedValue={4}|sLastUpdate={5}|sIndex={6}|nIndexPerChange={7}|nDayOpen={8}|nDayHigh={9}|nDayLow={10}|nDayClose={11}|nOpenintrest={12}",
                sSegment, ltp.nToken, ltp.nLtp, ltp.nTotalTradedVolume, ltp.nTotalTradedValue, ltp.sLastUpdate, ltp.sIndex,
                ltp.nIndexPerChange, ltp.nDayOpen, ltp.nDayHigh, ltp.nDayLow, ltp.nDayClose, ltp.nOpenintrest));
        }
    }
}
