namespace System.Data.OscarClient
{
	/// <summary>
	/// Marks what the response readers of OscarState hand back: row descriptions, rows,
	/// completion replies and parameter descriptions.
	/// </summary>
	internal interface IServerResponseObject
	{
	}
}
