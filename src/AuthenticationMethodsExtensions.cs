namespace System.Data.OscarClient
{
    internal static class AuthenticationMethodsExtensions
    {
        /// <summary>
        /// Turns the <c>AuthenticationMethod</c> connection string value into the methods it
        /// allows. Bits of no known method are dropped; a value that allows none means all.
        /// </summary>
        internal static AuthenticationMethods ParseToAuthenticationMethods(this int value)
        {
            AuthenticationMethods methods = (AuthenticationMethods)value & AuthenticationMethods.ALLS;
            return methods == 0 ? AuthenticationMethods.ALLS : methods;
        }
    }
}
