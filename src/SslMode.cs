namespace System.Data.OscarClient
{
    /// <summary>
    /// The SSL mode of a connection. Connection strings give it by member name (any case).
    /// </summary>
    public enum SslMode
    {
        /// <summary>
        /// SSL is never used.
        /// </summary>
        Disable,

        /// <summary>
        /// SSL is used only if the server asks for it.
        /// </summary>
        Allow,

        /// <summary>
        /// SSL is used when the server supports it.
        /// </summary>
        Prefer,

        /// <summary>
        /// SSL must be used; the connection fails without it.
        /// </summary>
        Require
    }
}
