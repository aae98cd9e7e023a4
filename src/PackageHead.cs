namespace System.Data.OscarClient
{
    /// <summary>
    /// The tag bytes of the extended-query messages.
    /// </summary>
    internal enum PackageHead : byte
    {
        MessageExecute = (byte)'E',
        MessageFlush = (byte)'H',
        MessageSync = (byte)'S'
    }
}
