using System.IO;

namespace System.Data.OscarClient
{
    /// <summary>
    /// Reads and writes the wire primitives. Every integer is big-endian (network order); strings
    /// are in the backend encoding.
    /// </summary>
    internal static class OscarUtil
    {
        #region Read

        /// <summary>
        /// Reads one byte. Unlike <see cref="Stream.ReadByte"/>, the end of the stream throws
        /// instead of returning -1.
        /// </summary>
        public static int ReadByte(Stream stream)
        {
            int value = stream.ReadByte();
            if (value == -1)
            {
                throw new EndOfStreamException();
            }
            return value;
        }

        /// <summary>
        /// Reads exactly count bytes, looping over short reads; the end of the stream before that
        /// throws.
        /// </summary>
        public static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
            return buffer;
        }

        /// <summary>
        /// Reads and drops count bytes.
        /// </summary>
        public static void EatStreamBytes(Stream stream, int count)
        {
            if (count <= 0)
            {
                return;
            }
            byte[] buffer = new byte[Math.Min(count, 4096)];
            while (count > 0)
            {
                int read = stream.Read(buffer, 0, Math.Min(count, buffer.Length));
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                count -= read;
            }
        }

        public static short ReadInt16(Stream stream)
        {
            byte[] b = ReadBytes(stream, 2);
            return (short)((b[0] << 8) | b[1]);
        }

        public static int ReadInt32(Stream stream)
        {
            byte[] b = ReadBytes(stream, 4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public static long ReadInt64(Stream stream)
        {
            byte[] b = ReadBytes(stream, 8);
            long value = 0;
            for (int i = 0; i < 8; i++)
            {
                value = (value << 8) | b[i];
            }
            return value;
        }

        /// <summary>
        /// Reads an Int32 byte count, then that many bytes.
        /// </summary>
        public static byte[] ReadByteArray(Stream stream)
        {
            int count = ReadInt32(stream);
            return ReadBytes(stream, count);
        }

        /// <summary>
        /// Reads backend-encoded bytes up to a 0 byte; the 0 is consumed, not returned.
        /// </summary>
        public static string ReadString(Stream stream, Encodings encodings)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                int b;
                while ((b = ReadByte(stream)) != 0)
                {
                    buffer.WriteByte((byte)b);
                }
                return encodings.Backend.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
            }
        }

        /// <summary>
        /// Reads an Int32 byte count, then that many backend-encoded bytes (no terminator).
        /// </summary>
        public static string ReadStringByLen(Stream stream, Encodings encodings)
        {
            byte[] bytes = ReadByteArray(stream);
            return encodings.Backend.GetString(bytes, 0, bytes.Length);
        }

        #endregion

        #region Write

        public static void WriteByte(Stream stream, byte value)
        {
            stream.WriteByte(value);
        }

        public static void WriteInt16(Stream stream, short value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        public static void WriteInt32(Stream stream, int value)
        {
            byte[] b = new byte[4];
            b[0] = (byte)(value >> 24);
            b[1] = (byte)(value >> 16);
            b[2] = (byte)(value >> 8);
            b[3] = (byte)value;
            stream.Write(b, 0, 4);
        }

        public static void WriteInt64(Stream stream, long value)
        {
            byte[] b = new byte[8];
            for (int i = 7; i >= 0; i--)
            {
                b[i] = (byte)value;
                value >>= 8;
            }
            stream.Write(b, 0, 8);
        }

        /// <summary>
        /// Writes the value in the backend encoding, then a 0 byte.
        /// </summary>
        public static void WriteString(string value, Stream stream, Encodings encodings)
        {
            byte[] bytes = encodings.Backend.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            stream.WriteByte(0);
        }

        /// <summary>
        /// Writes count as a length prefix of lengthPrefixSize bytes (2: Int16, 4: Int32), then
        /// count bytes of buffer from offset.
        /// </summary>
        public static void WriteCountByteArray(byte[] buffer, int offset, int count, int lengthPrefixSize, Stream stream)
        {
            switch (lengthPrefixSize)
            {
                case 2:
                    WriteInt16(stream, (short)count);
                    break;
                case 4:
                    WriteInt32(stream, count);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lengthPrefixSize));
            }
            stream.Write(buffer, offset, count);
        }

        #endregion

        #region Conversions

        /// <summary>
        /// The value in the backend encoding.
        /// </summary>
        public static byte[] String2ByteArray(Encodings encodings, string value)
        {
            return encodings.Backend.GetBytes(value);
        }

        /// <summary>
        /// Parses pairs of hex digits (either case) into bytes.
        /// </summary>
        public static byte[] HexString2ByteArray(string hex)
        {
            return HexString2ByteArray(hex, 0);
        }

        /// <summary>
        /// Parses pairs of hex digits (either case) from offset to the end into bytes. A digit left
        /// over at the end (odd count) is ignored.
        /// </summary>
        public static byte[] HexString2ByteArray(string hex, int offset)
        {
            if (hex == null || offset >= hex.Length)
            {
                return new byte[0];
            }
            byte[] bytes = new byte[(hex.Length - offset) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int pos = offset + i * 2;
                bytes[i] = (byte)((HexDigit(hex[pos]) << 4) | HexDigit(hex[pos + 1]));
            }
            return bytes;
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            throw new FormatException(string.Format("'{0}' is not a hex digit.", c));
        }

        #endregion
    }
}
