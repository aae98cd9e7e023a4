/*
 * Writes a simple query message: the byte 'Q', a 16-bit zero, then the command text behind a fixed
 * comment prefix, encoded by OscarUtil.WriteString.
 */
namespace System.Data.OscarClient
{
	using System;
	using Oscar.Protocol;

	/// <summary>
	/// This class represents the Oscar Query message.  
	/// </summary>
	internal sealed class OscarQuery : RequestMessages
	{
		public OscarQuery(string commandText)
		{
			this.commandText = commandText;
		}

		public override void WriteToStream(OscarConnector connector)
		{
			System.IO.Stream stream = connector.Stream;

			try
			{
				stream.WriteByte( (byte)'Q' );
				OscarUtil.WriteInt16(stream, 0);
				OscarUtil.WriteString("/*OscarClient*/ " + commandText, stream, connector.Encodings);
			}
			catch (Exception)
			{
				throw;
			}
		}

		private readonly string commandText;
	}
}
