namespace System.Data.OscarClient
{
    /// <summary>
    /// Represents the method that handles a notice the server sent.
    /// </summary>
    public delegate void NoticeEventHandler(object sender, OscarNoticeEventArgs e);
}
