namespace System.Data.OscarClient
{
    /// <summary>
    /// The SASL authentication exchange of a connector.
    /// </summary>
    internal class AuthenticationSASL { }
}
