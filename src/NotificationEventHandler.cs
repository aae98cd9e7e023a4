namespace System.Data.OscarClient
{
    /// <summary>
    /// Represents the method that handles a notification the server sent.
    /// </summary>
    public delegate void NotificationEventHandler(object sender, OscarNotificationEventArgs e);
}
