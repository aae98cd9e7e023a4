namespace System.Data.OscarClient
{
	/// <summary>
	/// A connector with no socket. Opening connects to the configured host and port, which moves
	/// the connector to the connected state.
	/// </summary>
	internal sealed class OscarClosedState : OscarState
	{
		private readonly string CLASSNAME = "OscarClosedState";

		private OscarClosedState() { }

		public static readonly OscarClosedState Instance = new OscarClosedState();

		public override void Open(OscarConnector innerConnector)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug, CLASSNAME, "Open");
			OpenConnection(innerConnector, innerConnector.Port);
		}
	}
}
