// Stand-in for the Xceed Zip compression component (XceedZipLib) that the MCX decoders call. Its
// licence check stays in force: License always refuses, and no key is made for it.
using System;
using System.IO;
using System.IO.Compression;

namespace XceedZipLib
{
    public enum xcdCompressionError
    {
        xceSuccess = 0,
        xceUncompressFailed = 1
    }

    public interface XceedCompression
    {
        bool License(string key);
        xcdCompressionError Uncompress(ref object compressed, out object uncompressed, bool endOfData);
    }

    public class XceedCompressionClass : XceedCompression
    {
        /// <summary>
        /// The component's licence check: no key is accepted.
        /// </summary>
        public bool License(string key)
        {
            return false;
        }

        /// <summary>
        /// Inflates the deflate data in compressed (a byte[]) into uncompressed.
        /// </summary>
        public xcdCompressionError Uncompress(ref object compressed, out object uncompressed, bool endOfData)
        {
            uncompressed = null;
            try
            {
                using (MemoryStream output = new MemoryStream())
                using (DeflateStream inflate = new DeflateStream(new MemoryStream((byte[])compressed), CompressionMode.Decompress))
                {
                    inflate.CopyTo(output);
                    uncompressed = output.ToArray();
                }
                return xcdCompressionError.xceSuccess;
            }
            catch (Exception)
            {
                return xcdCompressionError.xceUncompressFailed;
            }
        }
    }
}
