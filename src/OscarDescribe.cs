namespace System.Data.OscarClient
{
	/// <summary>
	/// Extended-query Describe message; the states that would send it do not support it.
	/// </summary>
	internal sealed class OscarDescribe : RequestMessages
	{
	}
}
