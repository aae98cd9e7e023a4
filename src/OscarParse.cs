namespace System.Data.OscarClient
{
	/// <summary>
	/// Extended-query Parse message; the states that would send it do not support it.
	/// </summary>
	internal sealed class OscarParse : RequestMessages
	{
	}
}
