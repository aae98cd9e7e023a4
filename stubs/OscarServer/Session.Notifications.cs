// A stand-in for the Oscar database server, written for this project's tests and example.
// What SqlEngine.Notifications.cs asks of the other sessions: whose engine runs a statement, and
// who listens to a condition.

namespace OscarServer;

internal sealed partial class Session
{
    /// <summary>Whether this session's engine is the given one.</summary>
    internal bool Runs(SqlEngine engine) => ReferenceEquals(_engine, engine);

    /// <summary>Whether this (logged-in) session listens to the condition.</summary>
    internal bool Listens(string condition) => _engine?.Listens(condition) == true;
}
