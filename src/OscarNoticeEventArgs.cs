namespace System.Data.OscarClient
{
    /// <summary>
    /// A container for the arguments that are passed to the handler of an Oscar notice.
    /// </summary>
    public class OscarNoticeEventArgs : EventArgs
    {
        internal OscarNoticeEventArgs(OscarError notice)
        {
            Notice = notice;
        }

        /// <summary>
        /// The notice the server sent.
        /// </summary>
        public OscarError Notice { get; }
    }
}
