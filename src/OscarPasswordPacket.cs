/*
 * Writes a password to the connector's stream as a length-prefixed, terminated string.
 */
namespace System.Data.OscarClient
{
        using Oscar.Protocol;

        /// <summary>
        /// This class represents the PasswordPacket message.
        /// </summary>
        internal sealed class OscarPasswordPacket : RequestMessages
        {
                private static readonly string CLASSNAME = "OscarPasswordPacket";
		private readonly string password;
                public OscarPasswordPacket(string password)
                {
			OscarEventLog.LogMethodEnter(LogLevel.Trace,CLASSNAME, CLASSNAME);
			this.password = password;
                }

                public override void WriteToStream(OscarConnector connector)
                {
			System.IO.Stream stream = connector.Stream;
			OscarEventLog.LogMethodEnter(LogLevel.Trace,CLASSNAME, "WriteToStream"); 
			// Write the password as a null-terminated string
			OscarUtil.WriteInt32(stream, 4 + connector.Encodings.Backend.GetByteCount(password) + 1);
			OscarUtil.WriteString(password, stream, connector.Encodings);
		}
	}
}
