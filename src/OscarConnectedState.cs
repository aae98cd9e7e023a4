namespace System.Data.OscarClient
{
	/// <summary>
	/// The socket is up but nobody has logged in. Startup sends the startup packet and reads the
	/// login dialogue; a connection opened only to cancel sends the cancel request instead.
	/// </summary>
	internal sealed class OscarConnectedState : OscarState
	{
		private readonly string CLASSNAME = "OscarConnectedState";

		private OscarConnectedState() { }

		public static readonly OscarConnectedState Instance = new OscarConnectedState();

		public override void Startup(OscarConnector innerConnector)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Startup");
			var startupPacket = new OscarStartupPacket();
			startupPacket.WriteToStream(innerConnector);
			innerConnector.Stream.Flush();
			// The password request that answers the startup packet is handled by the startup
			// state, so the state changes before the replies are read.
			ChangeState(innerConnector, OscarStartupState.Instance);
			ProcessBackendResponses(innerConnector, startupPacket);
		}

		public override void CancelRequest(OscarConnector innerConnector)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "CancelRequest");
			innerConnector.CancelRequestInstance.WriteToStream(innerConnector);
			innerConnector.Stream.Flush();
		}
	}
}
