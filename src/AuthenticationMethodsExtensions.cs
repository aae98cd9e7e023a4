namespace System.Data.OscarClient
{
    internal static class AuthenticationMethodsExtensions
    {
        /// <summary>
        /// The <c>AuthenticationMethod</c> connection string value is a set of method bits.
        /// </summary>
        internal static AuthenticationMethods ParseToAuthenticationMethods(this int value)
        {
            return (AuthenticationMethods)value;
        }
    }
}
