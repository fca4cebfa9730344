/*
 * Decodes a byte buffer of signed variable-length integers and length-prefixed strings into a
 * fixed set of numbered fields and a pipe-separated text line. The constructor copies the buffer
 * and then reads it through one cursor, mPosition, which every decode method moves forward and
 * checks against mPositionEnd. Nothing rewinds the cursor, so values must be read in wire order.
 * When the second integer read is 49, LoadDict builds the 41 field definitions, and each field is
 * decoded by key order with decodeInteger (INT) or decodeFieldString (STR), stored in its Data
 * entry and appended to message. parseString is a separate reader that decodes UTF-8 and treats a
 * lone 0x00 or 0xC0 byte as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace blink
{
    /// <summary>
    /// Holds the copied bytes, the read cursor and the decoded fields; all decoding happens in the
    /// constructor.
    /// </summary>
    public class blink
    {
        /// <summary>
        /// Absolute index of the next unread byte in mBytes; each successful read advances it.
        /// </summary>
        private int mPosition = 0;
        /// <summary>
        /// Exclusive absolute end index, compared directly with mPosition rather than with a length
        /// counted from the offset.
        /// </summary>
        private int mPositionEnd;
        private long _MsgType;
        private byte[] mBytes;
        public string message;
        /// <summary>
        /// Keyed 0 to 40 with no gaps, which lets the constructor index it by loop counter.
        /// </summary>
        public Dictionary<int, Data> packet;

        public blink(byte[] pBuffer, int offset, int plength, char pCompressionType)
        {
            // set all base data
            this.mBytes = new byte[pBuffer.Length];
            // Copies the whole of pBuffer, not only the offset range, so offset and plength keep
            // their meaning as indices into mBytes.
            System.Buffer.BlockCopy(pBuffer, 0, mBytes, 0, pBuffer.Length);
            this.mPosition = offset;
            this.mPositionEnd = plength;
            long msglen = 0;
            // Each call to decodeInteger advances mPosition. The value read here is held in msglen,
            // and the check below reads the next integer.
            msglen = decodeInteger();

            // The char '1' is promoted to the number 49, so fields are read only when this integer
            // is 49; in the one-byte form that is the byte 0x31.
            if (decodeInteger() == '1')
            {
                LoadDict();
                // Using i as the key works only because LoadDict adds keys 0 to Count-1 with no
                // gaps.
                for (int i = 0; i < packet.Count; i++)
                {
                    if (packet[i].fType == "INT")
                    {
                        packet[i].FiledValue = decodeInteger().ToString();
                        // message starts as null, which concatenates as empty, so the text begins
                        // with a bar, e.g. "|0=5|1=12".
                        message = message + "|" + packet[i].Fieldid + "=" + packet[i].FiledValue;
                    }
                    else if (packet[i].fType == "STR")
                    {
                        packet[i].FiledValue = decodeFieldString();
                        message = message + "|" + packet[i].Fieldid + "=" + packet[i].FiledValue;
                    }
                }

            }
        }
        
        /// <summary>
        /// Reads one integer with decodeInteger and uses it as a length. It throws if the value does
        /// not fit in an int, if it is negative, or if it is zero while pZeroIsAllowed is false.
        /// </summary>
        protected internal int getLengthOfLengthDelimitedField(ProtocolConstruct pProtocolConstruct, bool pZeroIsAllowed)
        {
            // get length from next to bytes with stop bit encoding
                long length64 = decodeInteger();

            // The cast keeps only the low 32 bits; comparing it with the original detects loss,
            // e.g. 4294967296 casts to 0 and throws.
            int length = (int)length64;

            // check for overflow
            if (length != length64)
                throw new Exception("Overflow (=" + Convert.ToString(length64) + ") when decoding " + pProtocolConstruct + ".");

            // check for negative values
            if (length < 0)
                throw new Exception("Invalid value (=" + Convert.ToString(length64) + ") when decoding " + pProtocolConstruct + ".");

            if (!pZeroIsAllowed && length == 0)
                throw new Exception("Invalid value (=" + length + ") when decoding " + pProtocolConstruct + ".");

            return length;
        }

        /// <summary>
        /// Reads a length (zero allowed), then widens each following byte to one char with the same
        /// code, so multi-byte text is not combined.
        /// </summary>
        public String decodeFieldString()
        {
            // get length of the string
            int length = getLengthOfLengthDelimitedField(ProtocolConstruct.FIELD_LENGTH_DELIMITED, true);
            // Despite its name, this is the exclusive end index of the string bytes; a length of 3
            // at position 10 gives 13.
            int messageBeginning = mPosition + length;

            // check for end of array
            if (messageBeginning > mPositionEnd)
                throw new Exception("Index out of bounds when applying length (=" + length + ") of " + ProtocolConstruct.FIELD_STRING_TYPE + ".");

            // create character output string with concatenation of all input character into char array
            char[] outputString = new char[length];
            int outputStringCharPosition = 0;

            for (int i = mPosition; i < messageBeginning; ++i)
            {
                outputString[outputStringCharPosition++] = (char)mBytes[i];
            }
            // The cursor moves past the string only after the bounds check passed, so a failed
            // read leaves it just after the length.
            mPosition += length;

            return new string(outputString, 0, outputStringCharPosition);
        }

        /// <summary>
        /// Decodes one signed integer in one of three forms chosen by the first byte's top two
        /// bits, returning a long and moving the cursor past every byte it used.
        /// </summary>
        private long decodeInteger()
        {
            
            if (mPosition >= mPositionEnd)
            {
                throw new Exception("Index out of bounds when decoding ");
            }

            byte inByte = mBytes[mPosition++];
            // Top bits 10 select the two-byte form and 11 the length-prefixed form; 00 and 01 both
            // fall to the one-byte form.
            switch (inByte & 0xC0)
            {

                case 0x80:  //7 bit length is encoded in the next bytes
                            // UnaryInteger
                    {
                        long integer = inByte & 0x3F;

                        if (mPosition >= mPositionEnd)
                        {
                            throw new Exception("Index out of bounds when decoding ");
                        }

                        inByte = mBytes[mPosition++];
                        // The byte is promoted to int before the shift, so its bits land at 6 to
                        // 13; e.g. 0x81 0x02 gives 1 | 128 = 129. When the second byte's top bit
                        // is set, every bit above 13 is filled, so 0xBF 0xFF gives -1.
                        integer |= inByte << 6;

                        // check for signed-bit
                        if ((inByte & 0x80) != 0)
                            integer |= unchecked((long)0xFFFFFFFFFFFFC000L);
                        return integer;
                    }

                case 0xC0:  //8 bit length is encoded in the next bytes
                            // 8-bit-coded integer
                    {
                        // The low six bits give the count of value bytes that follow, least
                        // significant first.
                        int integerLength = inByte & 0x3F;  // getting the size of the integer

                        // More than 8 bytes cannot fit in a long.
                        if (integerLength > 8)
                        {
                            throw new Exception("Index out of bounds when decoding ");
                        }
                        long integer = 0;
                        int shiftLength = 0;
                        // read the next 'integerLength' bytes
                        for (int x = 0; x < integerLength; ++x)
                        {
                            if (mPosition >= mPositionEnd)
                            {
                                throw new Exception("Index out of bounds when decoding ");
                            }
                            // The mask with 0xFFL makes the term a long before shifting; an int
                            // shift would take the count modulo 32 and wrap bytes 5 to 8 onto the
                            // low bits.
                            inByte = mBytes[mPosition++];

                            // add the next byte to integer
                            integer |= (inByte & 0xFFL) << shiftLength;

                            shiftLength += 8;
                        }

                        // extend signed bit if necessary
                        if ((inByte & 0x80) == 0x80)
                        {
                            // Sign comes from the top bit of the last byte read, and every bit
                            // above the bytes read is filled; e.g. 0xC1 0xFF gives 0xFF, then -1.
                            switch (integerLength)
                            {
                                case 1:
                                    integer |= unchecked((long)0xFFFFFFFFFFFFFF00L);
                                    break;

                                case 2:
                                    integer |= unchecked((long)0xFFFFFFFFFFFF0000L);
                                    break;

                                case 3:
                                    integer |= unchecked((long)0xFFFFFFFFFF000000L);
                                    break;

                                case 4:
                                    integer |= unchecked((long)0xFFFFFFFF00000000L);
                                    break;

                                case 5:
                                    integer |= unchecked((long)0xFFFFFF0000000000L);
                                    break;

                                case 6:
                                    integer |= unchecked((long)0xFFFF000000000000L);
                                    break;

                                case 7:
                                    integer |= unchecked((long)0xFF00000000000000L);
                                    break;

                                // With 8 bytes all 64 bits are already set. With 0 bytes the first
                                // byte 0xC0 has its top bit set, but nothing matches, so the
                                // result is 0.
                                default:
                                    break;
                            }
                        }

                        return integer;
                    }

                default:  //value length is encoded in the first bit of the inbyte
                          // get the 7 least significant bits of inByte
                    {
                        // In the one-byte form, the low 7 bits are the value. For example, 0x05
                        // gives 5, and 0x7F gives -1.
                        inByte &= 0x7F;

                        // if bit six is set, then we have a signed integer
                        // extend the signed-bit
                        if ((inByte & 0x40) != 0x0)
                            inByte |= 0x80;

                        // The result ranges from -64 to 63; 0x40 has bit six set, becomes 0xC0 and
                        // returns -64.
                        return (sbyte)inByte;
                    }
            }
        }

        /// <summary>
        /// Returns a UTF-8 string whose byte length comes from decodeInteger, or empty when the
        /// next byte is a null or special flag.
        /// </summary>
        public string parseString()
        {
            // check for end of array
            if (mPosition >= mPositionEnd)
            {
                throw new Exception("Index out of bounds when decoding ");
            }

            // check for null flag or special char flag
            if (mBytes[mPosition] == (0xC0) || mBytes[mPosition] == 0x00)
            {
                // The flag byte itself is consumed so the next read starts after it.
                mPosition++;
                return string.Empty;
            }

            // get length of the string        
            int length = (int)decodeInteger();


            // set offset of the 8-bit-encoded integer
            int offset = mPosition + length;

            // check for end of array
            if (offset > mPositionEnd)
                throw new Exception("Index out of bounds when decoding.");

            // The array is sized to the end index and filled at the same indices as mBytes, so the
            // text sits at offset - length, which is the cursor value before the read.
            byte[] outputString = new byte[offset];

            for (int i = mPosition; i < offset; ++i)
            {
                outputString[i] = mBytes[i];
            }

            mPosition += length;

            return length > 0 ? Encoding.UTF8.GetString(outputString, offset - length, length) : string.Empty;
        }

        public long MsgType
        {
            get
            {
                return _MsgType;
            }
            set
            {
                if (_MsgType == value) { return; }
                _MsgType = value;
            }
        }


        /// <summary>
        /// Builds the field table on the first call only; later calls return at once and keep the
        /// values already decoded. Fields 15 and 16 are STR and all others INT.
        /// </summary>
        public void LoadDict()
        {
            if (packet == null)
                packet = new Dictionary<int, Data>();
            else
                return;

            packet.Add(0, new Data(0, "INT", "SUBSCRIPTIONGROUP"));
            packet.Add(1, new Data(1, "INT", "SEQUENCENUMBER"));
            packet.Add(2, new Data(2, "INT", "TIMEOFEVENT"));
            packet.Add(3, new Data(3, "INT", "SEQUENCEINDICATOR"));
            packet.Add(4, new Data(4, "INT", "ORDERBOOK"));
            packet.Add(5, new Data(5, "INT", "TYPEOFTRADE"));
            packet.Add(6, new Data(6, "INT", "SUBTYPEOFTRADE"));
            packet.Add(7, new Data(7, "INT", "UPDATELASTPAID"));
            packet.Add(8, new Data(8, "INT", "TIMEOFTRADE"));
            packet.Add(9, new Data(9, "INT", "ORDERQTY"));
            packet.Add(10, new Data(10, "INT", "PRICE"));
            packet.Add(11, new Data(11, "INT", "CORRESPONDINGPRICE"));
            packet.Add(12, new Data(12, "INT", "TRADEID"));
            packet.Add(13, new Data(13, "INT", "DEALID"));
            packet.Add(14, new Data(14, "INT", "ISTBL"));
            packet.Add(15, new Data(15, "STR", "BIDMEMBER"));
            packet.Add(16, new Data(16, "STR", "ASKMEMBER"));
            packet.Add(17, new Data(17, "INT", "REFERENCETRADEID"));
            packet.Add(18, new Data(18, "INT", "UPDATEHIGHLOW"));
            packet.Add(19, new Data(19, "INT", "UPDATEOPENCLOSEPRICE"));
            packet.Add(20, new Data(20, "INT", "UPDATEVOLUMETURNOVER"));
            packet.Add(21, new Data(21, "INT", "UPDATEAVERAGEPRICE"));
            packet.Add(22, new Data(22, "INT", "UPDATELASTPAIDQUALIFIED"));
            packet.Add(23, new Data(23, "INT", "UPDATELASTTRADEVOLUME"));
            packet.Add(24, new Data(24, "INT", "LASTREFERENCEPRICE"));
            packet.Add(25, new Data(25, "INT", "OPENINGPRICE"));
            packet.Add(26, new Data(26, "INT", "HIGHPRICE"));
            packet.Add(27, new Data(27, "INT", "LOWPRICE"));
            packet.Add(28, new Data(28, "INT", "LASTTRADEPRICE"));
            packet.Add(29, new Data(29, "INT", "CLOSINGPRICE"));
            packet.Add(30, new Data(30, "INT", "AVERAGEPRICE"));
            packet.Add(31, new Data(31, "INT", "LASTAUCTIONPRICE"));
            packet.Add(32, new Data(32, "INT", "LASTTRADEVOLUME"));
            packet.Add(33, new Data(33, "INT", "TOTALVOLUMETRADED"));
            packet.Add(34, new Data(34, "INT", "TOTALTURNOVER"));
            packet.Add(35, new Data(35, "INT", "LIFETIMEHIGHPRICE"));
            packet.Add(36, new Data(36, "INT", "LIFETIMELOWPRICE"));
            packet.Add(37, new Data(37, "INT", "TRADINGBUSINESSDATE"));
            packet.Add(38, new Data(38, "INT", "PUBCOMBTRADEID"));
            packet.Add(39, new Data(39, "INT", "STARTOFDELIVERY"));
            packet.Add(40, new Data(40, "INT", "SYNTHETICPRICE"));
        }

        
    }

    //data packet 
    public class Data
    {
        private int _Fieldid;
        private string _fType;
        private string _fName;
        private string _FiledValue;

        public int Fieldid
        {
            get
            {
                return _Fieldid;
            }
            set
            {
                if (_Fieldid == value) { return; }
                _Fieldid = value;
            }
        }
        public string fType
        {
            get
            {
                return _fType;
            }
            set
            {
                if (_fType == value) { return; }
                _fType = value;
            }
        }
        public string fName
        {
            get
            {
                return _fName;
            }
            set
            {
                if (_fName == value) { return; }
                _fName = value;
            }
        }
        public string FiledValue
        {
            get
            {
                return _FiledValue;
            }
            set
            {
                if (_FiledValue == value) { return; }
                _FiledValue = value;
            }
        }
        /// <summary>
        /// Holds one field: its number, a type tag that selects the decoder, a name and the decoded
        /// value as text.
        /// </summary>
        public Data(int fid, string ftype, string fname)
        {
            _Fieldid = fid;
            _fType = ftype;
            _fName = fname;
            // Any type other than INT starts with an empty value, so unread INT fields show "0"
            // and others show nothing.
            if (_fType == "INT")
                _FiledValue = "0";
            else
                _FiledValue = string.Empty;
        }

    }
}
