namespace LTP
{
    /// <summary>
    /// One last-traded-price update, as the segment decoders fill it in.
    /// </summary>
    public class LTPData
    {
        public int nToken;
        public decimal nLtp;
        public decimal nTotalTradedVolume;
        public decimal nTotalTradedValue;
        public decimal nDayOpen;
        public decimal nDayHigh;
        public decimal nDayLow;
        public decimal nDayClose;
        public decimal nOpenintrest;
        public decimal nIndexPerChange;
        public string sLastUpdate;
        public string sIndex;
    }
}
