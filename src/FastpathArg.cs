/*
 * Wraps one fastpath call argument as a 32-bit int, a 64-bit long or a byte array, with type
 * recording which field holds the value. Send writes a 4-byte length and then the value. SendSize
 * returns the value's length without that prefix, so a caller sizing a message adds 4 per
 * argument.
 */
using System;
using System.IO;


namespace System.Data.OscarClient {
    class FastpathArg {

        public const int INT_TYPE = 1;
        public const int LONG_TYPE = 2;
        public const int BYTEARRAY_TYPE = 3;

        /// <summary>
        /// Set by the constructor; Send and SendSize read only the field matching it, and the other
        /// value fields keep their defaults.
        /// </summary>
        public int type;
        public int value;
        public long longValue;
        public byte[] bytes;

        public FastpathArg(int value) {
            this.type = INT_TYPE;
            this.value = value;
        }
        public FastpathArg(long value) {
            this.type = LONG_TYPE;
            this.longValue = value;
        }

        public FastpathArg(byte[] bytes) {
            this.type = BYTEARRAY_TYPE;
            this.bytes = bytes;
        }

        /// <summary>
        /// When off and len fit inside buf, len bytes starting at off are copied; a 10-byte buf
        /// with off 2 and len 3 gives a new 3-byte array of buf[2..4].
        /// </summary>
        public FastpathArg(byte[] buf, int off, int len) {
            this.type = BYTEARRAY_TYPE;
            this.bytes = new byte[len];
            if (buf != null && off >= 0 && off + len <= buf.Length)
                Array.Copy(buf, off, this.bytes, 0, len);
            else
                this.bytes = buf;
        }

        public FastpathArg(String s) {
            this.type = BYTEARRAY_TYPE;
            this.bytes = OscarUtil.HexString2ByteArray(s, 0);
        }

        /**
         * Send an argument to the server
         *
         * @param s stream to send the data to
         * @exception IOException If an IOException occurs while sending
         * the data
         */
        public void Send(System.IO.Stream s) {

            // An int 7 goes out as length 4 then 7, and a 5-byte array as length 5 then those
            // bytes; any type other than INT or LONG takes the byte-array branch.
            if (type == INT_TYPE)
            {
                OscarUtil.WriteInt32(s, 4);
                OscarUtil.WriteInt32(s, value);
            }
            else if (type == LONG_TYPE)
            {
                OscarUtil.WriteInt32(s, 8);
                OscarUtil.WriteInt64(s, longValue);
            }
            else
            {
                OscarUtil.WriteInt32(s, bytes.Length);
                s.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// A 5-byte array gives 5, not 9, because the 4-byte length prefix is not counted; a type
        /// matching no case returns 0.
        /// </summary>
        public int SendSize()
        {
            int size = 0;
            switch (type)
            {
                case INT_TYPE:
                    {
                        size = 4;
                        break;
                    }
                case LONG_TYPE:
                    {
                        size = 8;
                        break;
                    }
                case BYTEARRAY_TYPE:
                    {
                        size = bytes.Length;
                        break;
                    }
            }
            return size;
        }
    }
}
