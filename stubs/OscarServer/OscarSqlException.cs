// A stand-in for the Oscar database server, written for this project's tests and example.
// An error that goes back to the client as an ErrorResponse with the given code.

namespace OscarServer;

internal sealed class OscarSqlException : Exception
{
    public OscarSqlException(string code, string message, string severity = "ERROR")
        : base(message)
    {
        Code = code;
        Severity = severity;
    }

    /// <summary>Five-character SQLSTATE-like code.</summary>
    public string Code { get; }

    public string Severity { get; }

    public static OscarSqlException Syntax(string message) => new("42601", message);
}
