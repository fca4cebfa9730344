/*
 * Lays out a 72-byte index record with Pack = 2; NSEFO_BCAST_INDICES holds six of these.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSEFO_INDEX_DATA
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public Byte[] IndexName;
        /// <summary>
        /// The 21-byte name ends on an odd offset, so Pack = 2 adds one padding byte and IndexValue
        /// starts at offset 22.
        /// </summary>
        public Int32 IndexValue;
        public Int32 HighIndexValue;
        public Int32 LowIndexValue;
        public Int32 OpeningIndex;
        public Int32 ClosingIndex;
        public Int32 PercentChange;
        public Int32 YearlyHigh;
        public Int32 YearlyLow;
        public Int32 NoOfUpMoves;
        public Int32 NoOfDownMove;
        public Int64 MarketCapitalisation;
        public Byte NetChangeIndicator;
        public Byte Filler;
    }
}
