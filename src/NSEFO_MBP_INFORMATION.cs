/*
 * One 12-byte depth entry, two Int32 then two Int16 values, packed on 2-byte boundaries.
 */
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct NSEFO_MBP_INFORMATION
    {
        public Int32 Quantity;
        public Int32 Price;
        public Int16 NumberOfOraders;
        public Int16 BbBuySellFlag;
    }
}
