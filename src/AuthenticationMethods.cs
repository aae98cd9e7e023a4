namespace System.Data.OscarClient
{
    /// <summary>
    /// The password authentication methods the client accepts from the server. The integer value
    /// is what the <c>AuthenticationMethod</c> connection string keyword holds.
    /// </summary>
    [Flags]
    internal enum AuthenticationMethods
    {
        /// <summary>
        /// Clear-text password.
        /// </summary>
        CLEARTEXT = 1,

        /// <summary>
        /// Every method above; the default.
        /// </summary>
        ALLS = CLEARTEXT
    }
}
