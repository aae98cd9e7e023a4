/*
 * Writes import columns to an output stream through per-column writers, each emitting a 16-bit
 * marker and its data through PreWrite and EndWrite. OscarImportFactory hands out ByteColumnData
 * and StreamColumnData objects from growing lists, advancing a position per request. reset rewinds
 * those positions so the same objects are reused, clear drops their data, and Dispose deletes the
 * stream writers' temporary files. NullColumnData is one shared instance. StreamColumnData keeps
 * up to bufferSize bytes of a value in memory and spills the rest to a temporary file, then sends
 * it all in pieces of at most 16,384 bytes between two -2 markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Data.OscarClient
{
    /// <summary>
    /// 
    /// </summary>
    internal class OscarImportFactory : IDisposable
    {
        private List<ByteColumnData> byteColumnDataList = new List<ByteColumnData>();
        private List<StreamColumnData> streamColumnDataList = new List<StreamColumnData>();

        /// <summary>
        /// Shared by every factory; NullColumnData holds no state, so one instance serves all null
        /// columns.
        /// </summary>
        private static readonly NullColumnData NULL_COLUMN_DATA;


        /// <summary>
        /// Index of the next pooled object to hand out. Objects before it count as taken until
        /// reset sets it back to 0.
        /// </summary>
        private int byteArrayUsedPosition = 0;
        private int streamUsedPosition = 0;

        static OscarImportFactory()
        {
            NULL_COLUMN_DATA = new NullColumnData();
        }

        internal ByteColumnData getByteColumnData()
        {
            lock (byteColumnDataList)
            {
                ByteColumnData rValue = null;
                if (byteArrayUsedPosition < byteColumnDataList.Count)
                {
                    rValue = this.byteColumnDataList[byteArrayUsedPosition];
                    ++byteArrayUsedPosition;

                }
                else
                {
                    // An exhausted pool grows by five objects at once. For example, starting
                    // empty, the first request adds five and returns the first of them, requests
                    // two to five reuse the rest, and the sixth adds five more.
                    for (int ii = 0; ii < 5; ++ii)
                    {
                        byteColumnDataList.Add(new ByteColumnData());
                    }
                    rValue = this.byteColumnDataList[byteArrayUsedPosition];
                    ++byteArrayUsedPosition;
                }
                return rValue;
            }
        }

        internal StreamColumnData getStreamColumnData()
        {
            lock (streamColumnDataList)
            {
                StreamColumnData rValue = null;
                if (streamUsedPosition < streamColumnDataList.Count)
                {
                    rValue = streamColumnDataList[streamUsedPosition];
                    ++streamUsedPosition;
                }
                else
                {
                    // Stream writers are added one at a time, each allocating a 10,000,000-byte
                    // buffer with the default constructor.
                    streamColumnDataList.Add(new StreamColumnData());
                    rValue = streamColumnDataList[streamUsedPosition];
                    ++streamUsedPosition;

                }
                return rValue;
            }
        }

        internal NullColumnData getNullColumnData()
        {
            return NULL_COLUMN_DATA;
        }

        internal void clear()
        {
            foreach (StreamColumnData streamColumnData in streamColumnDataList)
            {
                // Empties each pooled object's data but leaves the hand-out positions alone; reset
                // is the separate call that rewinds them.
                streamColumnData.ClearColumns();
            }

            foreach (ByteColumnData byteColumnData in byteColumnDataList)
            {
                byteColumnData.ClearColumns();
            }

        }

        public void reset()
        {
            // Rewinding without clearing leaves old data in the objects until they are refilled or
            // clear is called.
            byteArrayUsedPosition = 0;
            streamUsedPosition = 0;
        }

        public void Dispose()
        {
            // Only stream writers own temporary files, so only they are disposed; byte writers
            // hold just an array reference.
            foreach (StreamColumnData streamColumnData in streamColumnDataList)
            {
                streamColumnData.Dispose();
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal abstract class ImportColumnData
    {
        internal abstract void ClearColumns();

        internal abstract void PreWrite(System.IO.Stream outPutStream);

        internal abstract void EndWrite(System.IO.Stream outPutStream);

    }
    /// <summary>
    /// 
    /// </summary>
    internal class NullColumnData : ImportColumnData
    {
        internal override void ClearColumns()
        {
        }

        internal override void PreWrite(System.IO.Stream outPutStream)
        {
            // A null column is just the 16-bit value -1, with no data and nothing written after
            // it.
            OscarUtil.WriteInt16(outPutStream, (short)-1);
        }

        internal override void EndWrite(System.IO.Stream outPutStream)
        {
        }

    }

    /// <summary>
    /// 
    /// </summary>
    internal class ByteColumnData : ImportColumnData
    {
        private int dataLength = 0;
        private Byte[] columnBuffer = null;
        internal void setColumnBuffer(Byte[] values, int dataLength)
        {
            // Keeps a reference to the caller's array rather than a copy, so the array must stay
            // unchanged until it is written. dataLength may be shorter than the array.
            this.columnBuffer = values;
            this.dataLength = dataLength;
        }

        internal void setColumnBuffer(Byte[] values)
        {
            this.columnBuffer = values;
            this.dataLength = values.Length;
        }

        internal override void ClearColumns()
        {
            columnBuffer = null;
            dataLength = 0;
        }

        internal override void PreWrite(System.IO.Stream outPutStream)
        {
            // Writes the first dataLength bytes as one counted piece; EndWrite adds nothing after
            // it.
            OscarUtil.WriteCountByteArray(columnBuffer, 0, dataLength, 2, outPutStream);
        }

        internal override void EndWrite(System.IO.Stream outPutStream)
        {
        }
    }
    /// <summary>
    /// 记录一列的数据；该对象可以被复用
    /// </summary>
    internal class StreamColumnData : ImportColumnData, IDisposable
    {

        private int bufferSize;
        private long dataLength;
        private Byte[] byteBuffer;
        private string tempFilePath = null;

        private Byte[] tempStreamBuffer = null;
        /// <summary>
        /// The default constructor uses this size for the in-memory part, because 10,000,000 is not
        /// below the 16,384-byte send size.
        /// </summary>
        private const int DEFAULT_TEMP_BUFFER_LENGTH = 10000000;  // 10M

        /// <summary>
        /// The largest piece EndWrite sends at once: 1024 * 16 = 16,384 bytes.
        /// </summary>
        private int sendBufferSize = 1024 * 16;

        internal StreamColumnData()
        {

            if (DEFAULT_TEMP_BUFFER_LENGTH < sendBufferSize)
            {
                this.byteBuffer = new Byte[sendBufferSize];
                this.bufferSize = sendBufferSize;
            }
            else
            {
                this.byteBuffer = new Byte[DEFAULT_TEMP_BUFFER_LENGTH];
                this.bufferSize = DEFAULT_TEMP_BUFFER_LENGTH;
            }
        }

        internal StreamColumnData(int bufferSize)
        {
            // Sizes below sendBufferSize are raised to it; for example, 4096 becomes 16,384.
            if (bufferSize < sendBufferSize)
            {
                this.byteBuffer = new Byte[sendBufferSize];
                this.bufferSize = sendBufferSize;
            }
            else
            {
                this.byteBuffer = new Byte[bufferSize];
                this.bufferSize = bufferSize;
            }
        }



        private byte[] TempStreamBuffer
        {
            get
            {
                // Allocated only when EndWrite has to read spilled data back from the temporary
                // file.
                if (this.tempStreamBuffer == null)
                {
                    this.tempStreamBuffer = new byte[bufferSize];
                }
                return this.tempStreamBuffer;
            }
        }

        private string TempFilePath
        {
            get
            {
                if (tempFilePath == null)
                {
                    // Path.GetTempFileName creates an empty file, which lets the writers open it
                    // with FileMode.Truncate. Dispose deletes the file.
                    tempFilePath = System.IO.Path.GetTempFileName();
                }
                return tempFilePath;
            }
        }
        internal void WriteStream(System.IO.Stream stream, long length)
        {
            // Up to bufferSize bytes go into byteBuffer, and the rest is spilled to the temporary
            // file. For example, 12,000,000 bytes with the default 10,000,000 buffer keep
            // 10,000,000 in memory and write 2,000,000 to the file.
            int copiedLength = Math.Min((int)length, this.bufferSize);
            int totalCopiedLength = 0;
            byte[] bytesArray = new byte[DEFAULT_TEMP_BUFFER_LENGTH];
            stream.Read(this.byteBuffer, 0, copiedLength);

            if (length > this.bufferSize)
            {
                int dataLength2Copied = (int)length - this.bufferSize;
                totalCopiedLength += copiedLength;
                if (dataLength2Copied > 0)
                {
                    using (System.IO.Stream filestream = System.IO.File.Open(this.TempFilePath, FileMode.Truncate))
                    {
                        // Copies in pieces of at most 10,000,000 bytes and stops early if the
                        // source stream ends.
                        while (dataLength2Copied > 0)
                        {
                            int readLength = (int)Math.Min(dataLength2Copied, bytesArray.Length);
                            int readStream = stream.Read(bytesArray, 0, readLength);
                            filestream.Write(bytesArray, 0, readStream);
                            if (readStream <= 0)
                                break;
                            dataLength2Copied -= readStream;
                        }
                        filestream.Flush();
                    }
                }
            }
            // Records the requested length, which EndWrite uses to split the data between memory
            // and the file.
            this.dataLength = length;

        }

        internal void WriteStream(System.IO.Stream stream)
        {
            // Needs a stream that reports Length, which for Stream means a seekable one.
            WriteStream(stream, stream.Length);
        }

        internal void WriteBytes(byte[] data, int offset, int length)
        {
            int copiedLength = Math.Min(length, this.bufferSize);
            Array.Copy(data, offset, this.byteBuffer, 0, copiedLength);

            if (length > this.bufferSize)
            {
                // The bytes past bufferSize go to the temporary file in one write, starting right
                // after the in-memory part.
                int dataLength2Copied = length - this.bufferSize;
                offset = offset + copiedLength;
                using (System.IO.Stream filestream = System.IO.File.Open(this.TempFilePath, FileMode.Truncate))
                {
                    filestream.Write(data, offset, dataLength2Copied);
                    filestream.Flush();
                }
            }
            this.dataLength = length;
        }

        public void Dispose()
        {
            if (tempFilePath != null)
            {
                System.IO.File.Delete(this.tempFilePath);
            }
        }

        internal override void ClearColumns()
        {
            // Resets only the length; the buffers and the temporary file are kept for reuse.
            dataLength = 0;
        }

        internal override void PreWrite(System.IO.Stream outPutStream)
        {
            //lenght==-2 means the data of the columns is stream type
            OscarUtil.WriteInt16(outPutStream, (Int16)(-2));
        }

        internal override void EndWrite(System.IO.Stream outPutStream)
        {
            int offset = 0, dataLength2Seld = 0;

            #region allSent from byteBuffer
            // A value shorter than sendBufferSize goes out as a single counted piece followed by
            // the closing -2 marker.
            if (this.dataLength < this.sendBufferSize)
            {
                OscarUtil.WriteCountByteArray(this.byteBuffer, 0, (int)this.dataLength, 2, outPutStream);
                OscarUtil.WriteInt16(outPutStream, (Int16)(-2));

                return;
            }
            #endregion

            #region sentPart from byteBuffer
            // Larger values are sent from memory in sendBufferSize pieces; for example, 40,000
            // bytes become 16,384, 16,384 and 7,232.
            int bufferLength = (int)Math.Min(this.bufferSize, dataLength);
            dataLength2Seld = bufferLength;
            while (bufferLength > 0)
            {
                OscarUtil.WriteCountByteArray(this.byteBuffer, offset, this.sendBufferSize, 2, outPutStream);
                bufferLength -= this.sendBufferSize;
                offset += this.sendBufferSize;

                if (bufferLength < this.sendBufferSize)
                {
                    OscarUtil.WriteCountByteArray(this.byteBuffer, offset, bufferLength, 2, outPutStream);
                    break;
                }
            }
            #endregion

            #region  since bufferSize < dataLength
            // we should use an extra(vacantReadBuffer) stream's capacity if the BufferSize is less than dataLength
            Byte[] vacantReadBuffer = this.TempStreamBuffer;

            // Whatever memory did not hold is read back from the temporary file in bufferSize
            // blocks and sent in the same piece sizes.
            long dataLength2Read = dataLength - dataLength2Seld;
            if (dataLength2Read > 0)
            {
                using (System.IO.Stream tempFileStream = System.IO.File.OpenRead(this.tempFilePath))
                {
                    // the available data read from stream : there is disk data && there is data in this.TempStreamBuffer;
                    while (dataLength2Read > 0)
                    {
                        int availableLength2Read = (int)Math.Min(dataLength2Read, vacantReadBuffer.Length);
                        int totalLength2Read = tempFileStream.Read(vacantReadBuffer, 0, availableLength2Read);
                        int length = totalLength2Read;
                        if (totalLength2Read <= 0)
                            break;
                        offset = 0;
                        while (totalLength2Read > 0)
                        {
                            if (totalLength2Read < this.sendBufferSize)
                            {
                                OscarUtil.WriteCountByteArray(vacantReadBuffer, offset, totalLength2Read, 2, outPutStream);
                                break;
                            }
                            OscarUtil.WriteCountByteArray(vacantReadBuffer, offset, this.sendBufferSize, 2, outPutStream);
                            totalLength2Read -= this.sendBufferSize;
                            offset += this.sendBufferSize;
                        }
                        dataLength2Read -= length;
                    }
                }
            }
            #endregion            

            // A second -2 closes the value, pairing with the -2 written by PreWrite.
            OscarUtil.WriteInt16(outPutStream, (Int16)(-2));

            // Bytes left unread mean the temporary file was shorter than the recorded length. This
            // is reported only after the closing marker has been written.
            if (dataLength2Read != 0)
            {
                throw new Exception("不可预料的异常：从临时文件中读取临时保存的大对象数据失败，请与开发人员联系");
            }
        }
    }
}
