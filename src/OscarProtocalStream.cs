/*
 * Wraps the server connection stream and splits incoming bytes into packets. Each packet is a
 * three-byte header (a tag byte and a big-endian 16-bit length) followed by that many payload
 * bytes. Reads take bytes from the current packet buffer, and GetNextPacketIfRequired fetches the
 * next packet when too few unread bytes remain, keeping leftover bytes in front. Writes and Flush
 * pass straight to the wrapped stream with no framing, and seeking is not supported.
 */
using System;
using System.Text;
using System.IO;

namespace System.Data.OscarClient
{
	public class OscarProtocalStream : Stream{
		private byte[] packetHeaderBuffer = new byte[3];
		private byte[] buffer;
		private Stream ownStream;	//真正读写数据的对象
		/// <summary>
		/// Length and Position report the buffer size and this index, not those of the connection.
		/// </summary>
		private int pos;			// 当前输出当前buffer后面第一个未读出的为止
		private byte[] ownLock = new byte[0];
		internal System.Text.StringBuilder sb = new System.Text.StringBuilder();
		private static byte compressedTag = Convert.ToByte(162);
		private static byte unCompressedTag = Convert.ToByte(163);
		
		public OscarProtocalStream(Stream streamFromServer){
			this.ownStream = streamFromServer;
		}

		/// <summary>
		/// Needs the wrapped stream to report Length and Position, and adds the unread bytes still
		/// in buffer.
		/// </summary>
		public int Available(){
			long fileStreamAvail = this.ownStream.Length - this.ownStream.Position;
			if(this.buffer == null){
				return (int) fileStreamAvail;
			}

			return this.buffer.Length - this.pos + (int) (fileStreamAvail );
		}
		
		public override void Close(){
			this.ownStream.Close();
			this.buffer = null;
			base.Close();
		}


		// 如果要读的内容不够的时候，重新从网络中读取一个数据包
		private void GetNextPacketIfRequired(int numBytes){
			if (this.buffer == null || this.pos + numBytes > this.buffer.Length){
				this.GetNextPacketFromServer();
			}
		}

		private void GetNextPacketFromServer(){
			/*
			* Read in the next OscarPacket.
			*/
			byte[] serverResponseArg = null;
			this.ReadFully(this.packetHeaderBuffer, 0, 3);
			// Tag 162 marks a compressed packet, which this stream rejects with an exception.
			if(this.packetHeaderBuffer[0] == OscarProtocalStream.compressedTag){
				throw new Exception("本驱动当前不支持压缩数据包。");
			}

			// Header bytes 1 and 2 form the length high byte first. For example, 0x01 and 0x2C
			// give 300.
			int length = (this.packetHeaderBuffer[1] & 255) << 8 | this.packetHeaderBuffer[2] & 255;
			if (length < 0){
				throw new Exception("数据包长度为负值:"+length+"----hb:"+this.packetHeaderBuffer[1] +"---lb:"+ this.packetHeaderBuffer[2]);
			}

			serverResponseArg = new byte[length];
			this.ReadFully(serverResponseArg, 0, length);
			// Unread bytes of the old buffer go first. For example, 2 bytes left of 10 plus a
			// 5-byte payload make a 7-byte buffer read from index 0.
			if (this.buffer != null && this.pos < this.buffer.Length){
				byte[] array = new byte[this.buffer.Length - this.pos + serverResponseArg.Length];
				int num = this.buffer.Length - this.pos;
				Array.Copy(this.buffer, this.pos, array, 0, num);
				Array.Copy(serverResponseArg, 0, array, num, serverResponseArg.Length);
				serverResponseArg = array;
			}
			this.pos = 0;
			this.buffer = serverResponseArg;
		}

		public override int ReadByte(){
			try{
				// An IOException reads as end of stream (-1). Other exceptions are only traced
				// before the byte is read.
				this.GetNextPacketIfRequired(1);
			}
			catch (IOException){
				return -1;
			}
			catch (Exception e){
				System.Diagnostics.Trace.WriteLine(e.Message);
			}
			return (int)(this.buffer[this.pos++] & 255);
		}

		public int Read(byte[] b){
			return this.Read(b, 0, b.Length);
		}

		public override int Read(byte[] b, int off, int len){
			if (b == null){
				throw new NullReferenceException();
			}
			if (off < 0 || off > b.Length || len < 0 || off + len > b.Length || off + len < 0){
				throw new IndexOutOfRangeException();
			}

			if (len <= 0){
				return 0;
			}

			int readLength;
			try{
				this.GetNextPacketIfRequired(len);
			}
			catch (IOException e){
				// Only an IOException carrying this one message text is rethrown. Any other
				// IOException returns -1.
				if (e.Message.CompareTo("无法从传输连接中读取数据: 远程主机强迫关闭了一个现有的连接。。") == 0){
					throw;
				}
				return -1;
			}
			catch (Exception e){
				System.Diagnostics.Trace.WriteLine(e.Message);
			}

			readLength = buffer.Length;
			if(readLength < len){
				Array.Copy(this.buffer,this.pos,b,off,readLength);
				this.pos = this.pos + readLength;
				return readLength;
			}else{
				Array.Copy(this.buffer,this.pos,b,off,len);
				this.pos = this.pos + len;
				return len;
			}
		}

		/// <summary>
		/// Loops until len bytes arrive, since one Read on the wrapped stream can return fewer. A
		/// zero-byte read before then throws EndOfStreamException.
		/// </summary>
		private void ReadFully(byte[] b, int off, int len){
			if (len < 0){
				throw new IndexOutOfRangeException();
			}
			int num = 0;	//记录读进去字节的数量，并累加
			int toRead = len;
			int index = off;		//数据存放到的开始位置
			do{
				num = this.ownStream.Read(b, index, toRead);
				if (num < 0 || (num == 0 && toRead > 0)){
					throw new EndOfStreamException();
				}
				toRead -= num;
				index += num;
			}while(toRead != 0);
		}

		/// <summary>
		/// Consumes bytes one at a time through ReadByte and returns how many were skipped, fewer
		/// than n if the stream ended.
		/// </summary>
		public long Skip(long n){
			long num = 0L;	//计算重头开始忽略的字节数量
			for (long num2 = 0L; num2 < n; num2 += 1L){
				if (this.ReadByte() == -1){
					break;
				}
				num += 1L;
			}
			return num;
		}

		/// <summary>
		/// Writes each byte as an unsigned number followed by a space, or 'null' for a null array.
		/// </summary>
		private void Append(StringBuilder sb, sbyte[] bufferValue){
			if (bufferValue == null){
				sb.Append("null");
				return;
			}

			for (int i = 0; i < bufferValue.Length; i ++){
				sb.Append((byte)bufferValue[i]).Append(" ");
			}
		}

		public override void Write(byte[] buffer,int offset,int count){
			this.ownStream.Write(buffer,offset,count);
		}

		public override void Flush()
		{
			this.ownStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return (long)this.buffer.Length; }
		}

		public override long Position
		{
			get
			{
				return (long)this.pos;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override bool CanSeek
		{
			get { return false; }
		}
	}
}
