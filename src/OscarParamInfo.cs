/*
 * Holds one parameter description decoded from a server response. The stream constructor reads
 * every field in a fixed wire order, and the properties expose the fields read-only, except Name.
 */
using System;
using System.IO;

namespace System.Data.OscarClient
{
	internal class OscarParamInfo
	{
		private String name;
		private Int32 typeOid;
		private Int32 typeLength;
		private Int32 atttypmod;
		private Boolean nullable;
		private Int32 mode;
		protected Int32 tableOid;
		protected Int16 columnIndex;

		public Int32 TableOid{get { return tableOid; }}

		public Int16 ColumnIndex { get { return columnIndex; } }


		public String Name{
			get { return name; }
			set { name = value; }
		}



		public Int32 TypeOid{get{return typeOid;}}

		public Int32 TypeLength{get{return typeLength;}}

		public Int32 Atttypmod{get{return atttypmod;}}

		public Boolean Nullable{get{return nullable;}}

		public Int32 Mode{get{return mode;}}

		internal OscarParamInfo(){}

		internal OscarParamInfo(Stream stream,Encodings encodings)
		{
			name = OscarUtil.ReadString(stream, encodings);
			typeOid = OscarUtil.ReadInt32(stream);
			typeLength = OscarUtil.ReadInt32(stream);
			atttypmod = OscarUtil.ReadInt32(stream);
			// Only the byte 'y' marks the parameter nullable. Any other byte, including end of
			// stream, gives false.
			nullable = (stream.ReadByte() == 'y' ? true : false);
			// ReadByte returns an int, so Mode is -1 if the stream ended here.
			mode = stream.ReadByte();
			tableOid = OscarUtil.ReadInt32(stream);
                        columnIndex = OscarUtil.ReadInt16(stream); 
		}
	}
}
