// Stand-in for the LZO wrapper library the NSE and NCDEX decoders call: it hands on to Debian's
// liblzo2 (package liblzo2-2) for LZO1Z decompression.
using System;
using System.Runtime.InteropServices;

namespace LTP
{
    public class LZOCompressor
    {
        const int LZO_E_OUTPUT_OVERRUN = -5;

        [DllImport("liblzo2.so.2")]
        static extern int lzo1z_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);

        /// <summary>
        /// The decompressed bytes, or null where liblzo2 reports an error.
        /// </summary>
        public byte[] Decompress(byte[] src)
        {
            for (int size = 64 * 1024; ; size *= 2)
            {
                byte[] dst = new byte[size];
                UIntPtr dstLen = (UIntPtr)(uint)size;
                int result = lzo1z_decompress_safe(src, (UIntPtr)(uint)src.Length, dst, ref dstLen, IntPtr.Zero);
                if (result == LZO_E_OUTPUT_OVERRUN) { continue; }
                if (result != 0) { return null; }
                Array.Resize(ref dst, (int)dstLen.ToUInt32());
                return dst;
            }
        }
    }
}
