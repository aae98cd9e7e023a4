namespace System.Data.OscarClient
{
	/// <summary>
	/// Extended-query Bind message; the states that would send it do not support it.
	/// </summary>
	internal sealed class OscarBind : RequestMessages
	{
	}
}
