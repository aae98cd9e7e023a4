/*
 * Decodes one server parameter-status message: a 32-bit length that counts itself, a name string
 * and a value string. It then skips any body bytes left after them.
 */
using System.IO;

namespace System.Data.OscarClient 
{
	internal sealed class OscarParameterStatus
	{
		public readonly string Parameter;
		public readonly string ParameterValue;

		public OscarParameterStatus(Stream stream,Encodings encodings) 
		{
			int bodyBytes = OscarUtil.ReadInt32(stream) - 4;
			Parameter = OscarUtil.ReadString(stream,encodings);
            		ParameterValue = OscarUtil.ReadString(stream, encodings);
			// finish reading in any additional information for forward compatibility
			int bytesRead = Parameter.Length + ParameterValue.Length + 2;
			int bytesLeftToRead = bodyBytes - bytesRead;
			if (bytesLeftToRead > 0)
				OscarUtil.EatStreamBytes(stream, bytesLeftToRead);
			
		}

		public bool IsMppConnection()
		{
			return string.Equals(Parameter, "server_version") && string.Equals(ParameterValue, "STMPP");
		}
	}
}
