/*
 * Lays out a 26-byte record; with Pack = 2, the Int32 after MarketType starts at offset 6 with no
 * padding.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSECOM_MKT_DATA
    {
        public Int32 TokenNo;
        public Int16 MarketType;
        public Int32 FillPrice;
        public Int32 FillVolume;
        public Int32 OpenInterest;
        public Int32 DayHiOI;
        public Int32 DayLoOI;
    }
}
