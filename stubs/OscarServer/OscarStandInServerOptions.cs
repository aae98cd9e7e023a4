// A stand-in for the Oscar database server, written for this project's tests and example.
// Settings of the stand-in server.

namespace OscarServer;

public sealed class OscarStandInServerOptions
{
    /// <summary>The user name a client must log in with; null accepts any user.</summary>
    public string? User { get; set; }

    /// <summary>The clear-text password a client must send; null accepts any password.</summary>
    public string? Password { get; set; }

    /// <summary>What SELECT VERSION() returns (and the server_version parameter). The client reads
    /// the version number in it: 5.7.0 and above, 5.6.x and 5.5.0 and below take different paths.</summary>
    public string VersionText { get; set; } = "Oscar 5.7.0 (stand-in)";

    /// <summary>TCP port on 127.0.0.1; 0 picks a free one (read it back from <see cref="OscarStandInServer.Port"/>).</summary>
    public int Port { get; set; }

    /// <summary>
    /// The client's NewSendString setting (true by default on the client): completion replies are
    /// sent with a 1-byte length (protocol >= 2) or an Int32 length (protocol 1) when true, with an
    /// Int32 length (protocol >= 2) or a terminating 0 (protocol 1) when false.
    /// </summary>
    public bool NewSendString { get; set; } = true;

    /// <summary>The folder BFILE values are read from (a BFILE column holds a file name); null: the current directory.</summary>
    public string? BFileDirectory { get; set; }

    /// <summary>How long a statement waits for another connection's write lock, in milliseconds.</summary>
    public int BusyTimeoutMs { get; set; } = 5000;
}
