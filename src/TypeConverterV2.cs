/*
 * Converts between .NET values and the byte layouts used for database values. Numbers are signed
 * base-100 digit runs behind a length header, and strings carry a length byte or are split into
 * 240-byte chunks. Date and time fields are stored with fixed offsets, intervals are big-endian
 * 32-bit counts biased by 0x80000000, row ids are gated by a presence-flag byte, and booleans are
 * one byte. Each encoder has a decoder that reads the same layout back, so a change on one side
 * must be matched on the other. Most members are static and keep no state; only the two string
 * methods use the instance's encodings, Backend for bytes and Frontend for returned text.
 */
using System.Collections.Generic;
using System.Text;

namespace System.Data.OscarClient
{
    /// <summary>
    /// An instance only carries the encoding pair the string methods need; every other member can
    /// be called without one.
    /// </summary>
    internal sealed class TypeConverterV2
    {
        /// <summary>
        /// Backend turns strings into bytes in ConvertStringtoBytes; Frontend turns received bytes
        /// back into text in ConvertBytestoString.
        /// </summary>
        private readonly Encodings _Encodings;

        /// <summary>
        /// Largest byte count that fits behind a single length byte, and the size of every full
        /// chunk in the long-string form, where it is also written as that chunk's prefix.
        /// </summary>
        static readonly byte STRING_MAXLEN = 0xF0;
        /// <summary>
        /// First byte of the long-string form, standing where a plain length byte would otherwise
        /// be.
        /// </summary>
        static readonly byte STRING_MAXLEN_MASK = 0xFE;

        /// <summary>
        /// Scratch size for ConvertLongtoBytes: a long has at most 10 base-100 digits, so with a
        /// header and the negative terminator at most 12 bytes are used.
        /// </summary>
        private const int NUMBER_MAX_LEN = 22;
        /// <summary>
        /// Whole encoding of the number zero; every number decoder checks for this single byte
        /// before parsing a header.
        /// </summary>
        private const byte INT_MASK_ZERO = 0x80;
        /// <summary>
        /// A non-negative header is this plus the count of base-100 integer digits; decoders test
        /// for both top bits being set to choose the non-negative branch.
        /// </summary>
        private const byte POSITIVE_INT_MASK = 0xC0;
        /// <summary>
        /// Trailing byte of every negative number; decoders stop before it instead of reading it as
        /// a digit.
        /// </summary>
        private const byte MINUS_INT_END_MASK = 0x66;
        /// <summary>
        /// A negative header is this minus the count of base-100 integer digits, so a three-digit
        /// value such as -12345 gets 0x3C.
        /// </summary>
        private const byte MINUS_INT_LEN_MASK = 0x3F;

        /// <summary>
        /// DateTime and TimeSpan ticks are 100 ns, so ticks divided by this give microseconds and
        /// microseconds times this give ticks.
        /// </summary>
        private const long TicksPerMicrosecond = 10L;


        internal TypeConverterV2(Encodings encodings)
        {
            _Encodings = encodings;
        }

        /// <summary>
        /// Counts base-100 digits of the magnitude by repeated division, with a minimum of one:
        /// 12345 becomes 123, 1, 0 and returns 3, and 0 returns 1. Division truncates toward zero,
        /// so a negative value gives the count of its magnitude.
        /// </summary>
        public static int GetByteLength(long longval)
        {
            int len = 0;
            do
            {
                longval /= 100;
                len++;
            } while (longval != 0);

            return len;
        }

        /// <summary>
        /// Subtracts one from len for each trailing base-100 digit that is zero, reading pair i as
        /// (longval / 100^i) % 100 through Math.Pow; 1200 with len 2 loses one for its 00 pair and
        /// returns 1.
        /// </summary>
        public static int GetByteLength(long longval, int len)
        {
            int i = 0;
            while (true)
            {
                if ((long)(longval / Math.Pow(100, i) % 100) != 0) break;
                len--;
                i++;
            }
            return len;
        }

        /// <summary>
        /// Writes a header byte, then base-100 digits from most to least significant, with low zero
        /// pairs dropped but still counted in the header. 12345 gives C3 02 18 2E (digits 1, 23, 45
        /// stored as d+1), 1200 gives C2 0D, and -12345 gives 3C 64 4E 38 66 (digits stored as
        /// 101-d, then the 66 terminator).
        /// </summary>
        public static sbyte[] ConvertLongtoBytes(long longval)
        {
            if (longval == 0L) return new sbyte[] { unchecked((sbyte)INT_MASK_ZERO) };

            ulong val = (ulong)longval;
            // isFirst stays 0 until the first non-zero pair, so low zero pairs raise len but are
            // never stored; decoders restore them from the header count.
            int len = 0, isFirst = 0, index = 0;
            byte[] buf = new byte[NUMBER_MAX_LEN];
            if (longval > 0)
            {// positive number
                while (val != 0)
                {
                    ulong t = val % 100;
                    val = val / 100;

                    len++;
                    if (isFirst == 0)
                    {
                        if (t == 0) continue;
                        isFirst = 1;
                    }

                    buf[index++] = Convert.ToByte(t + 1);
                }
                // Digits were gathered least significant first, so the header goes in last and
                // becomes the first byte once the buffer is reversed.
                buf[index++] = Convert.ToByte(len + POSITIVE_INT_MASK);
            }
            else
            {
                // Works on the magnitude; the terminator is stored before any digit so that it
                // ends up last after reversal.
                val = (ulong)(-longval);
                buf[index++] = MINUS_INT_END_MASK;
                while (val != 0)
                {
                    ulong t = val % 100;
                    val = val / 100;

                    len++;
                    if (isFirst == 0)
                    {
                        if (t == 0) continue;
                        isFirst = 1;
                    }

                    buf[index++] = Convert.ToByte(101 - t);
                }
                buf[index++] = Convert.ToByte(MINUS_INT_LEN_MASK - len);
            }

            sbyte[] dest = new sbyte[index];
            int i, j;
            // Reverses the filled part of buf into an array of exactly index bytes.
            for (i = index - 1, j = 0; i >= 0; i--)
                dest[j++] = (sbyte)buf[i];
            return dest;
        }

        /// <summary>
        /// Starts at six fractional digits and removes two for each of the lowest three base-100
        /// pairs that lie within ±1 of zero, stopping at the first non-zero pair. 3.5 scales to
        /// 3500000, whose pairs read 00, 00, 50, so it returns 2; 3.125 (3125000) returns 4; a
        /// whole number has three zero pairs and returns 0.
        /// </summary>
        private static int CalculateRemainderLength(double doubleVal, int remainderPartLen)
        {
            //计算实际有效长度
            double t = doubleVal % 100.0;
            double ruleout = doubleVal / 100.0;
            if (t > -1 && t < 1)
            {
                remainderPartLen -= 2;
                t = ruleout % 100.0;
                ruleout = ruleout / 100.0;
                if (t > -1 && t < 1)
                {
                    remainderPartLen -= 2;
                    t = ruleout % 100.0;
                    ruleout = ruleout / 100.0;
                    if (t > -1 && t < 1)
                        remainderPartLen -= 2;
                }
            }

            return remainderPartLen;
        }

        /// <summary>
        /// Encodes a double to at most six decimal places: the integer part as base-100 pairs with
        /// its zero pairs kept, then one to three fraction pairs. Values within 1e-9 of zero become
        /// the single zero byte, and whole numbers are passed to ConvertLongtoBytes. 3.5 gives C1
        /// 04 33 and -3.5 gives 3E 62 33 66; 0x33 is the pair 50 in both signs, as 50+1 and as
        /// 101-50.
        /// </summary>
        public static sbyte[] ConvertDoubletoBytes(double doubleVal)
        {
            sbyte[] buf;
            if (doubleVal < 1e-9 && doubleVal > -1e-9)
            {
                buf = new sbyte[1];
                buf[0] = unchecked((sbyte)INT_MASK_ZERO);
                return buf;
            }

            // positive is set to true exactly when the input is negative, and every later test
            // reads it that way: true selects the 0x3F header, the 101-d digits and the 0x66
            // terminator. From here on doubleVal is a magnitude.
            bool positive = false;
            if (doubleVal < 0)
            {
                positive = true;
                doubleVal = -doubleVal;
            }

            // longval is the integer part of the magnitude. decPart scales the part below 1E6 by
            // 1E6, so its six lowest decimal digits are the first six fractional digits, and the
            // integer part sits above the pairs CalculateRemainderLength reads.
            long longval = (long)Math.Floor(doubleVal);
            double decPart = (doubleVal % 1E6) * 1E6;

            int remainderLen = 6;

            remainderLen = CalculateRemainderLength(decPart, remainderLen);

            // A zero count means the first six fractional digits are all zero, so the value is
            // encoded as an integer with its sign restored.
            if (remainderLen == 0)
            {
                //It's an Integer
                if (positive)
                    return ConvertLongtoBytes(-longval);
                else
                    return ConvertLongtoBytes(longval);
            }

            //remainder is always even
            if (remainderLen % 2 != 0) remainderLen++;

            // bigVal is 10^remainderLen, so the remainder below keeps only the kept fractional
            // digits as a whole number: 3.125 with remainderLen 4 gives 31250 % 10000 = 1250.
            double bigVal = Math.Pow(10, Convert.ToDouble(remainderLen));
            // Rounded, since the scaled fraction of a value such as 0.29 lands just below 29.
            double remainderRemoveTail = Math.Round((doubleVal % 1E6 * bigVal) % bigVal);
            // Integer pair count, at least one, so 0.5 writes a single 00 pair and becomes C1 01
            // 33.
            int longvalLen = GetByteLength(longval);

            // From here remainderLen counts fraction bytes, 1 to 3. The buffer holds header,
            // integer pairs and fraction pairs, plus one terminator byte for negatives.
            remainderLen = remainderLen / 2;
            if (positive)
                buf = new sbyte[longvalLen + remainderLen + 2];
            else
                buf = new sbyte[longvalLen + remainderLen + 1];

            int t;
            // index starts at the last integer slot and walks down to 1, writing the least
            // significant pair first. It stops at 0 to leave the header slot, and it writes every
            // pair, zeros included, unlike ConvertLongtoBytes.
            int index = longvalLen;
            if (positive)
            {
                buf[0] = Convert.ToSByte(MINUS_INT_LEN_MASK - longvalLen);
                while (true)
                {
                    t = Convert.ToInt32(longval % 100);
                    buf[index] = Convert.ToSByte(101 - t);
                    index--;
                    if (index == 0) break;
                    longval = longval / 100;
                }
            }
            else
            {
                buf[0] = (sbyte)(POSITIVE_INT_MASK + longvalLen);
                while (true)
                {
                    t = Convert.ToInt32(longval % 100);
                    buf[index] = Convert.ToSByte(t + 1);
                    index--;
                    if (index == 0) break;
                    longval = longval / 100;
                }
            }

            // Fraction pairs follow the integer pairs at longvalLen+1, most significant first: a
            // six-digit fraction 123456 is split into 12, 34 and 56. Negatives then close with
            // 0x66.
            if (positive)
            {
                switch (remainderLen)
                {
                    case 0:
                        buf[longvalLen + 1] = Convert.ToSByte(MINUS_INT_END_MASK);break;
                    case 1:
                        buf[longvalLen + 1] = Convert.ToSByte(101 - (int)remainderRemoveTail);
                        buf[longvalLen + 2] = Convert.ToSByte(MINUS_INT_END_MASK); break;
                    case 2:
                        buf[longvalLen + 1] = Convert.ToSByte(101 - (int)remainderRemoveTail / 100);
                        buf[longvalLen + 2] = Convert.ToSByte(101 - (int)remainderRemoveTail % 100);
                        buf[longvalLen + 3] = Convert.ToSByte(MINUS_INT_END_MASK); break;
                    case 3:
                        t = (int)(remainderRemoveTail / 10000);
                        remainderRemoveTail = remainderRemoveTail % 10000;
                        buf[longvalLen + 1] = Convert.ToSByte(101 - t);
                        buf[longvalLen + 2] = Convert.ToSByte(101 - (int)(remainderRemoveTail / 100));
                        buf[longvalLen + 3] = Convert.ToSByte(101 - (int)(remainderRemoveTail % 100));
                        buf[longvalLen + 4] = Convert.ToSByte(MINUS_INT_END_MASK); break;
                }
            }
            else
            {
                switch (remainderLen)
                {
                    case 1:
                        buf[longvalLen + 1] = (sbyte)(remainderRemoveTail + 1);break;
                    case 2:
                        buf[longvalLen + 1] = (sbyte)(remainderRemoveTail/100+1);
                        buf[longvalLen + 2] = (sbyte)(remainderRemoveTail%100+1);break;
                    case 3:
                        t = (int)(remainderRemoveTail/10000);
                        remainderRemoveTail = remainderRemoveTail % 10000;
                        buf[longvalLen + 1] = Convert.ToSByte(t+1);
                        buf[longvalLen + 2] = Convert.ToSByte((int)(remainderRemoveTail / 100) + 1);
                        buf[longvalLen + 3] = Convert.ToSByte((int)(remainderRemoveTail % 100) + 1);break;
                }
            }

            return buf;
        }

        /// <summary>
        /// Throws OscarException on null or empty input and returns 0 for the lone zero byte.
        /// Otherwise the header tells how many integer pairs follow; if the array ends early, the
        /// missing pairs were dropped zeros and are restored by multiplying by 100. Any bytes after
        /// the integer pairs are fraction pairs.
        /// </summary>
        public static double ConvertBytesToDouble(byte[] bytesVal)
        {
            if (null == bytesVal || 0 == bytesVal.Length)
            {
                throw new OscarException("the data of bytes is invaild.");
            }

            if (1 == bytesVal.Length && INT_MASK_ZERO == bytesVal[0])
            {
                return 0;
            }

            long valHigh = 0;
            int indexValBegin = 1;
            int valNumLen = 0;
            double result = 0.0;

            // Non-negative headers (0xC0 plus n) have both top bits set; negative headers (0x3F
            // minus n, n at least 1) have neither.
            if (POSITIVE_INT_MASK == (bytesVal[0] & POSITIVE_INT_MASK))
            {
                // valNumLen is the integer pair count plus one for the header slot, so integer
                // pairs sit at indices 1 to valNumLen-1; header C1 gives 2.
                valNumLen = bytesVal[0] - POSITIVE_INT_MASK + 1;
                if (valNumLen >= bytesVal.Length)
                {
                    for (; indexValBegin < bytesVal.Length; ++indexValBegin)
                    {
                        valHigh *= 100;
                        valHigh += bytesVal[indexValBegin] - 1;
                    }

                    // Pads the dropped low zero pairs: C2 0D reads 12, then one more
                    // multiplication makes 1200.
                    for (; indexValBegin < valNumLen; ++indexValBegin)
                    {
                        valHigh *= 100;
                    }
                }
                else
                {
                    while (indexValBegin < valNumLen)
                    {
                        valHigh *= 100;
                        valHigh += (bytesVal[indexValBegin] - 1);
                        ++indexValBegin;
                    }
                }

                if (indexValBegin < bytesVal.Length)
                {
                    // Folds fraction pairs from the last toward the first, dividing by 100 after
                    // each, so the pair 50 in C1 04 33 becomes 0.5 and the total is 3.5.
                    for (int i = bytesVal.Length - 1; i >= indexValBegin; --i)
                    {
                        result += (bytesVal[i] - 1);
                        result /= 100;
                    }
                }

                result += valHigh;
            }
            else
            {
                // For a negative, valNumLen is the pair count plus 2, covering the header and the
                // terminator, and integer pairs sit at indices 1 to valNumLen-2; header 3E gives
                // 3.
                valNumLen = MINUS_INT_LEN_MASK - bytesVal[0] + 2;
                if (valNumLen >= bytesVal.Length)
                {
                    // With no fraction, reading stops before the terminator at the last index and
                    // then pads dropped zero pairs: 3D 59 66 reads 12, pads to 1200 and is negated
                    // below.
                    for (; indexValBegin < bytesVal.Length - 1; ++indexValBegin)
                    {
                        valHigh *= 100;
                        valHigh += (101 - bytesVal[indexValBegin]);
                    }

                    for (; indexValBegin < valNumLen - 1; ++indexValBegin)
                    {
                        valHigh *= 100;
                    }
                }
                else
                {
                    while (indexValBegin < valNumLen - 1)
                    {
                        valHigh *= 100;
                        valHigh += (101 - bytesVal[indexValBegin]);
                        ++indexValBegin;
                    }
                }

                // Both parts are negated separately and then added, so 3E 62 33 66 gives -3 + -0.5
                // = -3.5.
                valHigh = -valHigh;
                if (indexValBegin < bytesVal.Length)
                {
                    // The last byte is the terminator, not a fraction digit.
                    for (int i = bytesVal.Length - 2; i >= indexValBegin; --i)
                    {
                        result += (101 - bytesVal[i]);
                        result /= 100;
                    }
                }
                result = -result;

                result += valHigh;
            }

            return result;
        }

        /// <summary>
        /// Uses the same header rules as ConvertBytesToDouble but reads integer pairs only;
        /// fraction bytes in a longer array are never read, so C1 04 33 decodes to 3 and 3E 62 33
        /// 66 to -3.
        /// </summary>
        public static long ConvertBytesToLong(byte[] byteVal)
        {
            if (null == byteVal || 0 == byteVal.Length)
            {
                throw new OscarException("the data of bytes is invaild.");
            }

            if (1 == byteVal.Length && INT_MASK_ZERO == byteVal[0])
            {
                return 0;
            }

            long result = 0;
            int indexBegin = 1;
            int valLen = 0;
            if (POSITIVE_INT_MASK == (byteVal[0] & POSITIVE_INT_MASK))
            {
                valLen = byteVal[0] - POSITIVE_INT_MASK + 1;
                if (valLen >= byteVal.Length)
                {
                    for (; indexBegin < byteVal.Length; ++indexBegin)
                    {
                        result *= 100;
                        result += byteVal[indexBegin] - 1;
                    }
                    for (; indexBegin < valLen; ++indexBegin)
                    {
                        result *= 100;
                    }
                }
                else
                {
                    while (indexBegin < valLen)
                    {
                        result *= 100;
                        result += byteVal[indexBegin] - 1;
                        indexBegin++;
                    }
                }
            }
            else
            {
                valLen = MINUS_INT_LEN_MASK - byteVal[0] + 2;
                if (valLen >= byteVal.Length)
                {
                    for (; indexBegin < byteVal.Length - 1; ++indexBegin)
                    {
                        result *= 100;
                        result += (101 - byteVal[indexBegin]);
                    }
                    for (; indexBegin < valLen - 1; ++indexBegin)
                    {
                        result *= 100;
                    }
                }
                else
                {
                    while (indexBegin < valLen - 1)
                    {
                        result *= 100;
                        result += (101 - byteVal[indexBegin]);
                        indexBegin++;
                    }
                }
                result = -result;
            }
            return result;
        }

        /// <summary>
        /// Same parsing as ConvertBytesToLong, but it accumulates in an int, so the value range is
        /// that of int.
        /// </summary>
        public static int ConvertBytesToInt(byte[] byteVal)
        {
            if (null == byteVal || 0 == byteVal.Length)
            {
                throw new OscarException("the data of bytes is invaild.");
            }

            if (1 == byteVal.Length && INT_MASK_ZERO == byteVal[0])
            {
                return 0;
            }

            int result = 0;
            int indexBegin = 1;
            int valLen = 0;
            if (POSITIVE_INT_MASK == (byteVal[0] & POSITIVE_INT_MASK))
            {
                valLen = byteVal[0] - POSITIVE_INT_MASK + 1;
                if (valLen >= byteVal.Length)
                {
                    for (; indexBegin < byteVal.Length; ++indexBegin)
                    {
                        result *= 100;
                        result += byteVal[indexBegin] - 1;
                    }
                    for (; indexBegin < valLen; ++indexBegin)
                    {
                        result *= 100;
                    }
                }
                else
                {
                    while (indexBegin < valLen)
                    {
                        result *= 100;
                        result += byteVal[indexBegin] - 1;
                        indexBegin++;
                    }
                }
            }
            else
            {
                valLen = MINUS_INT_LEN_MASK - byteVal[0] + 2;
                if (valLen >= byteVal.Length)
                {
                    for (; indexBegin < byteVal.Length - 1; ++indexBegin)
                    {
                        result *= 100;
                        result += (101 - byteVal[indexBegin]);
                    }
                    for (; indexBegin < valLen - 1; ++indexBegin)
                    {
                        result *= 100;
                    }
                }
                else
                {
                    while (indexBegin < valLen - 1)
                    {
                        result *= 100;
                        result += (101 - byteVal[indexBegin]);
                        indexBegin++;
                    }
                }
                result = -result;
            }
            return result;
        }

        /// <summary>
        /// Null gives null, and an empty string gives 01 followed by the backend bytes of one NUL
        /// character. Up to 240 encoded bytes get one length byte in front. Longer text becomes FE,
        /// then F0 plus 240 bytes for each full chunk, then the leftover count and bytes if any,
        /// then a closing 00. 500 bytes give 2 chunks and 20 leftovers, 505 bytes in all.
        /// </summary>
        public byte[] ConvertStringtoBytes(string strVal)
        {
            if (null == strVal)
                return null;

            byte[] retdata;
            if (strVal.Length == 0)
            {
                byte[] tmpdata = _Encodings.Backend.GetBytes("\0");
                retdata = new byte[tmpdata.Length + 1];
                retdata[0] = 0x01;
                Array.Copy(tmpdata, 0, retdata, 1, tmpdata.Length);
                return retdata;
            }
            // Lengths are measured in encoded bytes, not characters, so the 240 limit depends on
            // the backend encoding.
            byte[] strData = _Encodings.Backend.GetBytes(strVal);
            int srcstrlen = strData.Length;
            if (srcstrlen <= STRING_MAXLEN)
            {
                retdata = new byte[srcstrlen + 1];
                retdata[0] = (byte)srcstrlen;
                Array.Copy(strData, 0, retdata, 1, srcstrlen);
            }
            else
            {
                int slices, leftovers, dscstrlen;
                int srcIndex = 0, dstIndex = 1;
                slices = srcstrlen / STRING_MAXLEN;
                leftovers = srcstrlen % STRING_MAXLEN;

                if (leftovers > 0)
                {
                    // Size is the text, plus one prefix per full chunk, the FE marker, the closing
                    // zero and, only with leftovers, the leftover count byte.
                    dscstrlen = srcstrlen + slices + 3;
                }
                else
                {
                    dscstrlen = srcstrlen + slices + 2;
                }

                retdata = new byte[dscstrlen];
                retdata[0] = STRING_MAXLEN_MASK;
                retdata[dscstrlen - 1] = 0;

                for (int i = 0; i < slices; i++)
                {
                    retdata[dstIndex++] = STRING_MAXLEN;
                    Array.Copy(strData, srcIndex, retdata, dstIndex, STRING_MAXLEN);
                    srcIndex = srcIndex + STRING_MAXLEN;
                    dstIndex = dstIndex + STRING_MAXLEN;
                }

                if (leftovers > 0)
                {
                    retdata[dstIndex++] = (byte)leftovers;
                    Array.Copy(strData, srcIndex, retdata, dstIndex, leftovers);
                }

            }
            return retdata;
        }

        /// <summary>
        /// Arrays of at most 241 bytes are converted whole, with nothing stripped. Longer ones are
        /// read as the chunked form: FE is skipped, each full chunk loses its F0 prefix, the
        /// leftover chunk loses its count byte and the closing 00 is never copied, so 505 bytes
        /// give 500 text bytes. Both paths pass the bytes through
        /// OscarConnector.ConvertEncodingBuffer from backend to frontend before Frontend.GetString
        /// decodes them.
        /// </summary>
        public string ConvertBytestoString(byte[] srcBytes)
        {
            int bytesLen = srcBytes.Length;
            if (bytesLen <= STRING_MAXLEN + 1)
            {
                return _Encodings.Frontend.GetString(OscarConnector.ConvertEncodingBuffer(_Encodings.Backend, _Encodings.Frontend, srcBytes));
            }
            else
            {
                int slices, leftovers;
                int srcIndex = 1;
                int dstIndex = 0;
                // Subtracting 2 removes the marker and closing zero; what remains splits into
                // 241-byte groups of prefix plus chunk, and leftovers counts the partial group
                // with its prefix (505 gives 2 and 21).
                slices = (bytesLen - 2) / (STRING_MAXLEN + 1);
                leftovers = (bytesLen - 2) % (STRING_MAXLEN + 1);
                // The buffer size is the input minus the marker, one prefix per slice, the last
                // chunk's prefix (only when there is a partial chunk) and the closing zero.
                byte[] str = new byte[bytesLen - slices - (leftovers > 0 ? 3 : 2)];
                for (int i = 0; i < slices; i++)
                {
                    // Steps over the chunk's F0 prefix before copying its 240 bytes.
                    srcIndex++;
                    Array.Copy(srcBytes, srcIndex, str, dstIndex, STRING_MAXLEN);
                    srcIndex += STRING_MAXLEN;
                    dstIndex += STRING_MAXLEN;
                }
                if (leftovers > 0)
                {
                    // leftovers counts the partial chunk's prefix byte, so the leftovers-1 bytes
                    // of text behind it are copied.
                    Array.Copy(srcBytes, srcIndex + 1, str, dstIndex, leftovers - 1);
                }

                return _Encodings.Frontend.GetString(OscarConnector.ConvertEncodingBuffer(_Encodings.Backend, _Encodings.Frontend, str));
            }
        }

        /// <summary>
        /// Month and day are stored without an offset, unlike hour, minute and second; the caller
        /// must pass at least four bytes.
        /// </summary>
        private static int getMonth(byte[] val)
        {
            return val[2];
        }

        private static int getDay(byte[] val)
        {
            return val[3];
        }

        /// <summary>
        /// Hour, minute and second are stored plus one; when the array is too short to hold one,
        /// its getter returns 0, so a four-byte date array reads as midnight.
        /// </summary>
        private static int getHour(byte[] val)
        {
            if (null == val || val.Length < 5)
            {
                return 0;
            }
            return val[4] - 1;

        }

        private static int getMin(byte[] val)
        {
            if (null == val || val.Length < 6)
            {
                return 0;
            }
            return val[5] - 1;
        }

        private static int getSec(byte[] val)
        {
            if (null == val || val.Length < 7)
            {
                return 0;
            }
            return val[6] - 1;
        }

        /// <summary>
        /// Bytes 7 to 10 hold a big-endian microsecond count; dividing by 1000 turns 500000 into
        /// 500. Arrays shorter than 11 bytes give 0.
        /// </summary>
        private static int getMilliseconds(byte[] val)
        {
            if (null != val && val.Length >= 11)
            {
                int result = (((val[7] & 0xFF) << 24) | ((val[8] & 0xFF) << 16) | ((val[9] & 0xFF) << 8) | val[10] & 0xFF);
                return result / 1000;
            }
            return 0;
        }

        /// <summary>
        /// Same big-endian read as getMilliseconds, returned as raw microseconds.
        /// </summary>
        private static int getMicroseconds(byte[] val)
        {
            if (null == val || val.Length < 11)
            {
                return 0;
            }
            int result = (((val[7] & 0xFF) << 24) | ((val[8] & 0xFF) << 16) | ((val[9] & 0xFF) << 8) | val[10] & 0xFF);
            return result;
        }

        /// <summary>
        /// Bytes 0 and 1 are year/100 and year%100, each plus 100, so year value 1234 gives 112 and
        /// 134. Month and day are written raw, hour, minute and second plus 1. Byte 7 stays 0, and
        /// sub-second time is not stored.
        /// </summary>
        public static byte[] convertDateToBytes(DateTime date)
        {
            byte[] val = new byte[8];
            int year = date.Year;

            if (year < 0)
            {
                year = -year;
            }
            val[0] = (byte)(year / 100 + 100);
            val[1] = (byte)(year % 100 + 100);
            val[2] = (byte)date.Month;
            val[3] = (byte)date.Day;
            val[4] = (byte)(date.Hour + 1);
            val[5] = (byte)(date.Minute + 1);
            val[6] = (byte)(date.Second + 1);
            return val;
        }

        /// <summary>
        /// Reverses the year offsets, (112-100)*100 + (134-100) = 1234, and reads month and day
        /// raw; null or empty input returns a default OscarDate.
        /// </summary>
        public static OscarDate convertBytesToDate(byte[] val)
        {
            OscarDate result = new OscarDate();
            if (null != val && 0 != val.Length)
            {
                int year = ((val[0] & 0xFF) - 100) * 100 + (val[1] & 0xFF) - 100;
                int month = getMonth(val);
                int day = getDay(val);
                result = new OscarDate(year, month, day);
            }
            return result;
        }

        /// <summary>
        /// Adds hour, minute and second through the getters, so missing bytes become 0; null or
        /// empty input returns default(DateTime).
        /// </summary>
        public static DateTime convertBytesToDateTime(byte[] val)
        {
            DateTime result = new DateTime();
            if (null != val && 0 != val.Length)
            {
                int year = ((val[0] & 0xFF) - 100) * 100 + (val[1] & 0xFF) - 100;
                int month = getMonth(val);
                int day = getDay(val);
                int hour = getHour(val);
                int minute = getMin(val);
                int second = getSec(val);

                result = new DateTime(year, month, day, hour, minute, second);
            }
            return result;
        }

        /// <summary>
        /// Seven bytes: hour, minute and second plus 1, then the microseconds within the current
        /// second as a big-endian 32-bit value taken from Ticks; half a second gives 00 07 A1 20.
        /// </summary>
        public static byte[] ConvertTimeToBytes(OscarTime time)
        {
            byte[] val = new byte[7] {
                (byte)(time.Hours + 1),
                (byte)(time.Minutes + 1),
                (byte)(time.Seconds + 1),
                00,
                00,
                00,
                00
            };
            long ticks = time.Ticks;
            //  微秒
            long microSecond = (ticks / TicksPerMicrosecond) % 1000000;
            val[3] = (byte)((microSecond >> 24) & 0xFF);
            val[4] = (byte)((microSecond >> 16) & 0xFF);
            val[5] = (byte)((microSecond >> 8) & 0xFF);
            val[6] = (byte)(microSecond & 0xFF);
            return val;
        }

        /// <summary>
        /// Only the TimeSpan's hour, minute and second components are written, so whole days are
        /// not carried.
        /// </summary>
        public static byte[] ConvertTimeToBytes(TimeSpan time)
        {
            byte[] val = new byte[7] {
                (byte)(time.Hours + 1),
                (byte)(time.Minutes + 1),
                (byte)(time.Seconds + 1),
                00,
                00,
                00,
                00
            };
            long ticks = time.Ticks;
            //  微秒
            long microSecond = (ticks / TicksPerMicrosecond) % 1000000;
            val[3] = (byte)((microSecond >> 24) & 0xFF);
            val[4] = (byte)((microSecond >> 16) & 0xFF);
            val[5] = (byte)((microSecond >> 8) & 0xFF);
            val[6] = (byte)(microSecond & 0xFF);
            return val;
        }

        /// <summary>
        /// Null or empty input returns a default OscarTime; otherwise the ticks come from
        /// GetTimeTicks.
        /// </summary>
        public static OscarTime convertBytesToTime(byte[] val)
        {
            OscarTime result = new OscarTime();
            if (null != val && 0 != val.Length)
            {
                result = new OscarTime(GetTimeTicks(val));
            }
            return result;
        }

        private static long GetTimeTicks(byte[] val)
        {
            // Hour, minute and second each lose their +1 offset before becoming ticks: 0B 1F 2E is
            // 10:30:45. An array longer than three bytes must hold bytes 3 to 6 for the
            // microsecond read.
            long ticks = (((val[0] - 1) * 60 + (val[1] - 1)) * 60 + (val[2] - 1)) * TimeSpan.TicksPerSecond;
            int microSecond = 0;
            if (val.Length > 3)
            {
                microSecond = (val[3] & 0xFF) << 24;
                microSecond |= (val[4] & 0xFF) << 16;
                microSecond |= (val[5] & 0xFF) << 8;
                microSecond |= (val[6] & 0xFF);
            }
            // Microseconds times 10 are ticks, added to the whole-second ticks.
            return ticks + (microSecond * 10);
        }

        /// <summary>
        /// Eleven bytes: the date and time fields as in convertDateToBytes, then the Microseconds
        /// value big-endian in bytes 7 to 10.
        /// </summary>
        public static byte[] convertTimestampToBytes(OscarTimeStamp paramTimestamp)
        {
            byte[] val = new byte[11];
            int year = paramTimestamp.Year;
            long microSecond = paramTimestamp.Microseconds;
            if (year < 0)
            {
                year = -year;
            }
            val[0] = (byte)(year / 100 + 100);
            val[1] = (byte)(year % 100 + 100);
            val[2] = (byte)paramTimestamp.Month;
            val[3] = (byte)paramTimestamp.Day;
            val[4] = (byte)(paramTimestamp.Hours + 1);
            val[5] = (byte)(paramTimestamp.Minutes + 1);
            val[6] = (byte)(paramTimestamp.Seconds + 1);
            val[10] = (byte)(microSecond & 0xFF);
            val[9] = (byte)((microSecond >> 8) & 0xFF);
            val[8] = (byte)((microSecond >> 16) & 0xFF);
            val[7] = (byte)((microSecond >> 24) & 0xFF);
            return val;
        }

        /// <summary>
        /// Each getter falls back to 0 for bytes a short array lacks, so a seven-byte array decodes
        /// with zero microseconds.
        /// </summary>
        public static OscarTimeStamp convertBytesToTimeStamp(byte[] val)
        {
            OscarTimeStamp result = new OscarTimeStamp();
            if (null != val && 0 != val.Length)
            {
                int year = ((val[0] & 0xFF) - 100) * 100 + (val[1] & 0xFF) - 100;
                OscarDate date = new OscarDate(year, getMonth(val), getDay(val));
                OscarTime time = new OscarTime(getHour(val), getMin(val), getSec(val), getMicroseconds(val));
                result = new OscarTimeStamp(date, time);
            }
            return result;
        }

        /// <summary>
        /// Same 11-byte layout; the microseconds are ticks/10 modulo 1,000,000, which is the part
        /// within the current second.
        /// </summary>
        public static byte[] ConvertDataTimeToBytes(DateTime time)
        {
            byte[] val = new byte[11];
            int year = time.Year;
            var microSecond = (time.Ticks / TicksPerMicrosecond) % 1000000;
            if (year < 0)
            {
                year = -year;
            }
            val[0] = (byte)(year / 100 + 100);
            val[1] = (byte)(year % 100 + 100);
            val[2] = (byte)time.Month;
            val[3] = (byte)time.Day;
            val[4] = (byte)(time.Hour + 1);
            val[5] = (byte)(time.Minute + 1);
            val[6] = (byte)(time.Second + 1);
            val[10] = (byte)(microSecond & 0xFF);
            val[9] = (byte)((microSecond >> 8) & 0xFF);
            val[8] = (byte)((microSecond >> 16) & 0xFF);
            val[7] = (byte)((microSecond >> 24) & 0xFF);
            return val;
        }

        /// <summary>
        /// Writes the DateTimeOffset's local clock fields and ticks; the offset itself is not
        /// stored here, the 13-byte ConvertDataTimeOffsetToBytes adds it.
        /// </summary>
        public static byte[] ConvertDataTimeToBytes(DateTimeOffset time)
        {
            byte[] val = new byte[11];
            int year = time.Year;
            var microSecond = (time.Ticks / TicksPerMicrosecond) % 1000000;
            if (year < 0)
            {
                year = -year;
            }
            val[0] = (byte)(year / 100 + 100);
            val[1] = (byte)(year % 100 + 100);
            val[2] = (byte)time.Month;
            val[3] = (byte)time.Day;
            val[4] = (byte)(time.Hour + 1);
            val[5] = (byte)(time.Minute + 1);
            val[6] = (byte)(time.Second + 1);
            val[10] = (byte)(microSecond & 0xFF);
            val[9] = (byte)((microSecond >> 8) & 0xFF);
            val[8] = (byte)((microSecond >> 16) & 0xFF);
            val[7] = (byte)((microSecond >> 24) & 0xFF);
            return val;
        }

        /// <summary>
        /// Bytes 0 to 6 are the time layout. When more than seven bytes are present, bytes 7 and 8
        /// are the zone hours plus 20 and minutes plus 60, so +08:00 is 1C 3C; otherwise a default
        /// OscarTimeZone is used.
        /// </summary>
        public static OscarTimeTZ convertBytesToTimeTZ(byte[] val)
        {
            OscarTimeTZ t = new OscarTimeTZ();
            if (null != val && 0 != val.Length)
            {
                long ticks = GetTimeTicks(val);
                OscarTimeZone timezone;
                if (val.Length > 7)
                {
                    timezone = new OscarTimeZone(val[7] - 20, val[8] - 60);
                }
                else
                {
                    timezone = new OscarTimeZone();
                }
                t = new OscarTimeTZ(ticks, timezone);
            }
            return t;
        }

        /// <summary>
        /// Nine bytes: the seven-byte time layout followed by zone hours plus 20 and zone minutes
        /// plus 60.
        /// </summary>
        public static byte[] ConvertTimetzToBytes(OscarTimeTZ paramTime)
        {
            byte[] val = new byte[9] {
                (byte)(paramTime.Hours + 1),
                (byte)(paramTime.Minutes + 1),
                (byte)(paramTime.Seconds + 1),
                00,
                00,
                00,
                00,
                00,
                00
            };
            long ticks = paramTime.Ticks;
            //  微秒
            long microSecond = (ticks / TicksPerMicrosecond) % 1000000;
            val[3] = (byte)((microSecond >> 24) & 0xFF);
            val[4] = (byte)((microSecond >> 16) & 0xFF);
            val[5] = (byte)((microSecond >> 8) & 0xFF);
            val[6] = (byte)(microSecond & 0xFF);
            OscarTimeZone timezone = paramTime.TimeZone;
            val[7] = (byte)(timezone.Hours + 20);
            val[8] = (byte)(timezone.Minutes + 60);
            return val;
        }

        public static byte[] ConvertTimetzToBytes(DateTimeOffset paramTime)
        {
            byte[] val = new byte[9] {
                (byte)(paramTime.Hour + 1),
                (byte)(paramTime.Minute + 1),
                (byte)(paramTime.Second + 1),
                00,
                00,
                00,
                00,
                00,
                00
            };
            long ticks = paramTime.Ticks;
            //  微秒
            long microSecond = (ticks / TicksPerMicrosecond) % 1000000;
            val[3] = (byte)((microSecond >> 24) & 0xFF);
            val[4] = (byte)((microSecond >> 16) & 0xFF);
            val[5] = (byte)((microSecond >> 8) & 0xFF);
            val[6] = (byte)(microSecond & 0xFF);
            // A negative offset has negative hour and minute components, so -05:30 is written as
            // 0F 1E.
            val[7] = (byte)(paramTime.Offset.Hours + 20);
            val[8] = (byte)(paramTime.Offset.Minutes + 60);
            return val;
        }

        public static DateTimeOffset ConvertTimetzToDateTimeOffset(OscarTimeTZ timeTZ)
        {
            // The DateTimeOffset constructor takes the ticks as counted from the start of year 1
            // and throws unless the offset is a whole number of minutes within ±14 hours.
            TimeSpan ts = new TimeSpan(timeTZ.TimeZone.Hours, timeTZ.TimeZone.Minutes, timeTZ.TimeZone.Seconds);
            return new DateTimeOffset(timeTZ.Ticks, ts);
        }

        internal static OscarTimeStampTZ convertBytesToTimeStampTZ(byte[] value)
        {
            OscarTimeStampTZ result = new OscarTimeStampTZ();
            return result;
        }

        /// <summary>
        /// Thirteen bytes: the 11-byte timestamp layout, then offset hours plus 20 at byte 11 and
        /// offset minutes plus 60 at byte 12.
        /// </summary>
        public static  byte[] ConvertDataTimeOffsetToBytes(DateTimeOffset paramDateTimeOffset)
        {
            byte[] val = new byte[13];
            int year = paramDateTimeOffset.Year;
            var microSecond = (paramDateTimeOffset.Ticks / TicksPerMicrosecond) % 1000000;
            if (year < 0)
            {
                year = -year;
            }
            val[0] = (byte)(year / 100 + 100);
            val[1] = (byte)(year % 100 + 100);
            val[2] = (byte)paramDateTimeOffset.Month;
            val[3] = (byte)paramDateTimeOffset.Day;
            val[4] = (byte)(paramDateTimeOffset.Hour + 1);
            val[5] = (byte)(paramDateTimeOffset.Minute + 1);
            val[6] = (byte)(paramDateTimeOffset.Second + 1);
            val[10] = (byte)(microSecond & 0xFF);
            val[9] = (byte)((microSecond >> 8) & 0xFF);
            val[8] = (byte)((microSecond >> 16) & 0xFF);
            val[7] = (byte)((microSecond >> 24) & 0xFF);
            val[11] = (byte)(paramDateTimeOffset.Offset.Hours + 20);
            val[12] = (byte)(paramDateTimeOffset.Offset.Minutes + 60);
            return val;
        }
        /// <summary>
        /// Same 13-byte layout, filled from the OscarTimeStampTZ fields and its TimeZone.
        /// </summary>
        public static byte[] ConvertDataTimeOffsetToBytes(OscarTimeStampTZ dateTimeOffset)
        {
            byte[] val = new byte[13];
            int year = dateTimeOffset.Year;
            var microSecond = (dateTimeOffset.Ticks / TicksPerMicrosecond) % 1000000;
            if (year < 0)
            {
                year = -year;
            }
            val[0] = (byte)(year / 100 + 100);
            val[1] = (byte)(year % 100 + 100);
            val[2] = (byte)dateTimeOffset.Month;
            val[3] = (byte)dateTimeOffset.Day;
            val[4] = (byte)(dateTimeOffset.Hours + 1);
            val[5] = (byte)(dateTimeOffset.Minutes + 1);
            val[6] = (byte)(dateTimeOffset.Seconds + 1);
            val[10] = (byte)(microSecond & 0xFF);
            val[9] = (byte)((microSecond >> 8) & 0xFF);
            val[8] = (byte)((microSecond >> 16) & 0xFF);
            val[7] = (byte)((microSecond >> 24) & 0xFF);
            val[11] = (byte)(dateTimeOffset.TimeZone.Hours + 20);
            val[12] = (byte)(dateTimeOffset.TimeZone.Minutes + 60);
            return val;
        }

        /// <summary>
        /// Byte 0 is a flag; each of eight rounds shifts the result left one byte and, when the
        /// flag's low bit is set, ORs in the next input byte before shifting the flag right. Bit 0
        /// therefore maps to the most significant byte and absent bytes are zero: flag 81 with 12
        /// 34 gives 0x1200000000000034. Null gives 0.
        /// </summary>
        internal static long convertByteToRowid(byte[] value)
        {
            if (value == null)
            {
                return 0L;
            }
            byte flag = value[0];
            int index = 1;
            long result = 0;
            int every = 0;
            for (int i = 0; i < 8; i++)
            {
                result = result << 8;
                if ((flag & 1) == 1)
                {
                    every = (int)value[index];
                    result = result | (every < 0 ? 256 + every : every);
                    index += 1;
                }
                flag = (byte)(flag >> 1);
            }
            return result;
        }

        public static long convertByteToRowid(byte[] value, int offset)
        {
            // Same decoding with the flag at offset; null, an offset at or past the end, or an
            // offset of 0 all return 0.
            if (value == null || offset >= value.Length || offset == 0)
            {
                return 0L;
            }
            byte flag = value[offset];
            offset++;
            long result = 0;
            int every = 0;
            for (int i = 0; i < 8; i++)
            {
                result = result << 8;
                if ((flag & 1) == 1)
                {
                    every = (int)value[offset];
                    result = result | (every < 0 ? 256 + every : every);
                    offset += 1;
                }
                flag = (byte)(flag >> 1);
            }
            return result;
        }

        /// <summary>
        /// Eleven bytes: Days plus 0x80000000 big-endian, hours, minutes and seconds each plus 60,
        /// then microseconds within the second plus 0x80000000 big-endian. Two days three hours
        /// give 80 00 00 02 3F 3C 3C 80 00 00 00, and a day count of -1 gives 7F FF FF FF.
        /// </summary>
        public static byte[] ConvertIntervaldtsToBytes(TimeSpan timespan)
        {
            var ret = new List<byte>();

            // 0x8000_0000 is a uint, so adding an int widens to long; HtonlBytes then keeps the
            // low 32 bits.
            var bytesDays = HtonlBytes(0x8000_0000 + timespan.Days);
            ret.AddRange(bytesDays);

            ret.Add((byte)(timespan.Hours + 60));
            ret.Add((byte)(timespan.Minutes + 60));
            ret.Add((byte)(timespan.Seconds + 60)); // seconds

            // C# remainder keeps the dividend's sign, so a negative span stores a negative
            // microsecond count below the bias.
            var bytesTicks = HtonlBytes(0x8000_0000 + timespan.Ticks / TicksPerMicrosecond % 1000000);
            ret.AddRange(bytesTicks);
            return ret.ToArray();
        }

        /// <summary>
        /// 将 oracle 中的 interval day to second 转为字节流
        /// </summary>
        /// <param name="interval">oracle 中的 interval day to second</param>
        /// <returns>转换后的字节流</returns>
        public static byte[] ConvertIntervaldtsToBytes(OscarInterval interval)
        {
            // Same 11-byte layout as the TimeSpan overload, taken from the interval's Days, Hours,
            // Minutes, Seconds and Ticks.
            var ret = new List<byte>();

            var bytesDays = HtonlBytes(0x8000_0000 + interval.Days);
            ret.AddRange(bytesDays);

            ret.Add((byte)(interval.Hours + 60));
            ret.Add((byte)(interval.Minutes + 60));
            ret.Add((byte)(interval.Seconds + 60)); // seconds

            var bytesTicks = HtonlBytes(0x8000_0000 + interval.Ticks / TicksPerMicrosecond % 1000000);
            ret.AddRange(bytesTicks);
            return ret.ToArray();
        }

        /// <summary>
        /// convert oracle's intervaldts bytes to OscarInterval
        /// </summary>
        /// <param name="bytes">oracle's intervaldts bytes</param>
        /// <returns>OscarInterval</returns>
        public static OscarInterval ConvertBytesToIntervaldts(ref byte[] bytes)
        {
            // Input must be exactly 11 bytes; null or any other length throws OscarException.
            if (null == bytes)
            {
                throw new OscarException("读取时间间隔类型 intervaldts 的数据不正确, 字节流为空");
            }
            if (11 != bytes.Length)
            {
                throw new OscarException(string.Format("读取时间间隔类型 intervaldts 的数据不正确, 字节流长度不等于11(={0})", bytes.Length));
            }

            // BytesNtohl returns 0 to 2^32-1 as a long, so removing the bias gives a signed day
            // count: 7F FF FF FF becomes -1.
            long days = BytesNtohl(bytes[0], bytes[1], bytes[2], bytes[3]) - 0x8000_0000;
            // Bytes below 60 make the uint subtraction wrap, and the int casts below turn it back
            // into the negative value in the default unchecked context; 57 gives -3.
            uint hours = (bytes[4] & 0xFFu) - 60u;
            uint minutes = (bytes[5] & 0xFFu) - 60u;
            uint seconds = (bytes[6] & 0xFFu) - 60u;
            long ticks = BytesNtohl(bytes[7], bytes[8], bytes[9], bytes[10]) - 0x8000_0000;

           // Hours, minutes, seconds and the microseconds converted to ticks are combined into one
           // tick count, which is passed with 0 and the day count to OscarInterval.
           TimeSpan t = new TimeSpan((int)hours, (int)minutes, (int)seconds);
            t += TimeSpan.FromTicks(ticks * TicksPerMicrosecond);

            return new OscarInterval(0,(int)days, t.Ticks);
        }

        /// <summary>
        /// 将 oracle 中的 interval year to month 转为字节流
        /// </summary>
        /// <param name="datetime">oracle 中的 interval year to month</param>
        /// <returns>转换后的字节流</returns>
        public static byte[] ConvertIntervalytmToBytes(DateTime datetime)
        {
            // Five bytes: the year plus 0x80000000 big-endian, then the month plus 60. Month 12 is
            // carried into the next year as month 0, so year 3 month 12 gives 80 00 00 04 3C;
            // months 1 to 11 are kept as they are.
            var year = (uint)datetime.Year;
            var month = datetime.Month;
            if (month > 11)
            {
                month = 0;
                ++year;
            }

            var ret = new List<byte>();

            var bytesYear = HtonlBytes(0x8000_0000 + year);
            ret.AddRange(bytesYear);

            ret.Add((byte)(month + 60));
            return ret.ToArray();
        }

        /// <summary>
        /// 将 oracle 中的 interval year to month 转为字节流
        /// </summary>
        /// <param name="interval">oracle 中的 interval year to month</param>
        /// <returns>转换后的字节流</returns>
        public static byte[] ConvertIntervalytmToBytes(OscarInterval interval)
        {
            // Total months split into years and remaining months: 27 gives 2 and 3, written as 80
            // 00 00 02 3F.
            var months = interval.Months;
            var year = (uint)months / 12;
            var month = (uint)months % 12;
            var ret = new List<byte>();

            var bytesYear = HtonlBytes(0x8000_0000 + year);
            ret.AddRange(bytesYear);

            ret.Add((byte)(month + 60));
            return ret.ToArray();
        }

        /// <summary>
        /// convert oracle's intervalytm bytes to OscarInterval
        /// </summary>
        /// <param name="bytes">oracle's intervalytm bytes</param>
        /// <returns>OscarInterval</returns>
        public static OscarInterval ConvertBytesToIntervalytm(ref byte[] bytes)
        {
            // Input must be exactly 5 bytes; null or any other length throws OscarException.
            if (null == bytes)
            {
                throw new OscarException("读取时间间隔类型 intervaldts 的数据不正确, 字节流为空");
            }
            if (5 != bytes.Length)
            {
                throw new OscarException(string.Format("读取时间间隔类型 intervalytm 的数据不正确, 字节流长度不等于5(={0})", bytes.Length));
            }

            // Removes the bias from the year and the offset from the month, so 80 00 00 02 3F
            // gives 2 years and 3 months.
            long year = BytesNtohl(bytes[0], bytes[1], bytes[2], bytes[3]) - 0x8000_0000;
            uint month = (bytes[4] & 0xFFu) - 60u;

            return new OscarInterval((int)year, (int)month, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// convert oracle's bytearray to OscarInterval
        /// </summary>
        /// <param name="bytes">oracle's bytearray</param>
        /// <returns>OscarInterval</returns>
        public static OscarInterval ConvertBytesToInterval(ref byte[] bytes)
        {
            // Reads the same 5-byte year-month layout as ConvertBytesToIntervalytm and builds the
            // same OscarInterval.
            if (null == bytes)
            {
                throw new OscarException("读取时间间隔类型 intervaldts 的数据不正确, 字节流为空");
            }
            if (5 != bytes.Length)
            {
                throw new OscarException(string.Format("读取时间间隔类型 interval 的数据不正确, 字节流长度不等于5(={0})", bytes.Length));
            }

            long year = BytesNtohl(bytes[0], bytes[1], bytes[2], bytes[3]) - 0x8000_0000;
            uint month = (bytes[4] & 0xFFu) - 60u;

            return new OscarInterval((int)year, (int)month, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// host order to network int32 order
        /// </summary>
        /// <param name="val">value whose low 32 bits are written</param>
        /// <returns>network int32 bytes</returns>
        private static byte[] HtonlBytes(long val)
        {
            // Writes the most significant byte first; the uint cast drops any bits above 32, so
            // 0x80000002 gives 80 00 00 02.
            byte[] ret = new byte[4];
            var n = (uint)val;
            ret[3] = (byte)(n & 0xFF);
            ret[2] = (byte)((n >> 8) & 0xFF);
            ret[1] = (byte)((n >> 16) & 0xFF);
            ret[0] = (byte)((n >> 24) & 0xFF);
            return ret;
        }

        /// <summary>
        /// network int32 order to host order
        /// </summary>
        /// <returns>host value as unsigned 32 bits</returns>
        private static long BytesNtohl(byte src1, byte src2, byte src3, byte src4)
        {
            // Casting to uint before widening keeps the result non-negative, which the callers
            // depend on when they subtract 0x80000000 to get a signed count.
            return (uint)(((src1 & 0xFF) << 24) | ((src2 & 0xFF) << 16) | ((src3 & 0xFF) << 8) | (src4 & 0xFF));
        }

        /// <summary>
        /// true is stored as 01 and false as 00.
        /// </summary>
        internal static byte[] ConvertBoolToBytes(bool value)
        {
            byte[] ret = new byte[1];
            if (value)
            {
                ret[0] = 1;
            }
            else
            {
                ret[0] = 0;
            }
            return ret;
        }

        /// <summary>
        /// Only the first byte is read: 0 gives false, and any other value, 1 included, gives true.
        /// </summary>
        internal static bool ConvertBytesToBool(byte[] val)
        {
            bool value = true;
            if (val[0] == 1)
            {
                value = true;
            }
            if (val[0] == 0)
            {
                value = false;
            }
            return value;
        }
    }
}
