using System.IO;

namespace System.Data.OscarClient.Oscar.Protocol.ServerResponsePacket
{
	/// <summary>
	/// The server's authentication request: an Int32 code. Code 0 means the login is accepted,
	/// code 3 asks for the clear-text password, which is sent only when the AuthenticationMethod
	/// setting allows it.
	/// </summary>
	internal class AuthenticationPacket : BasePacket
	{
		private const int AuthenticationOk = 0;
		private const int AuthenticationClearTextPassword = 3;

		private readonly OscarConnector _innerConnector;
		private readonly ProtocolVersion _protocolVersion;

		public AuthenticationPacket(Stream stream, ref OscarConnector innerConnector, ProtocolVersion protocolVersion)
			: base(stream)
		{
			_innerConnector = innerConnector;
			_protocolVersion = protocolVersion;
		}

		public void receiveFrom()
		{
			int code = OscarUtil.ReadInt32(Stream);
			OscarEventLog.LogMsg(SqlStrings.LogProtocolMessages("Authentication " + code + " " + _protocolVersion), LogLevel.Trace);
			switch (code)
			{
				case AuthenticationOk:
					break;
				case AuthenticationClearTextPassword when (_innerConnector.AuthenticationMethods & AuthenticationMethods.CLEARTEXT) != 0:
					_innerConnector.Authenticate(_innerConnector.Password);
					break;
				default:
					throw new OscarException("Unsupported authentication method: " + code);
			}
		}
	}
}
