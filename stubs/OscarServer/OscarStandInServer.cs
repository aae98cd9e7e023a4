// A stand-in for the Oscar database server, written for this project's tests and example.
// Listens on 127.0.0.1, runs one Session per client connection on its own thread, and keeps the
// state the sessions share: one SQLite database (a temp file in WAL mode, deleted on Dispose), the
// LSN counter, and the registry of sessions by pid (cancel requests, notifications).

using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace OscarServer;

public sealed class OscarStandInServer : IDisposable
{
    private readonly ConcurrentDictionary<int, Session> _sessions = new();
    private readonly ConcurrentDictionary<Session, Thread> _threads = new();
    private TcpListener? _listener;
    private Thread? _acceptThread;
    private volatile bool _disposed;
    private long _lsn;
    private int _nextPid = 1000;

    public OscarStandInServer(OscarStandInServerOptions options)
    {
        Options = options ?? throw new ArgumentNullException(nameof(options));
        DatabasePath = Path.Combine(Path.GetTempPath(), "oscar-standin-" + Guid.NewGuid().ToString("N") + ".db");
        ConnectionString = new SqliteConnectionStringBuilder
        {
            DataSource = DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Private,
            Pooling = false,
            DefaultTimeout = Math.Max(1, options.BusyTimeoutMs / 1000),
        }.ToString();
    }

    public OscarStandInServerOptions Options { get; }

    /// <summary>The port listened on (after <see cref="Start"/>).</summary>
    public int Port { get; private set; }

    /// <summary>The SQLite file that holds the data of all connections.</summary>
    public string DatabasePath { get; }

    internal string ConnectionString { get; }

    internal int BusyTimeoutMs => Options.BusyTimeoutMs;

    /// <summary>The LSN sent in ReadyForQuery (protocol >= 3): bumped on every write.</summary>
    internal long Lsn => Interlocked.Read(ref _lsn);

    internal long BumpLsn() => Interlocked.Increment(ref _lsn);

    /// <summary>Temporary large objects the open sessions hold (Session.Lob.cs).</summary>
    public int TemporaryLobCount => _sessions.Values.Sum(s => s.TemporaryLobCount);

    private int _prepareCount;

    /// <summary>How many statements clients have prepared (PREPARE requests) so far.</summary>
    public int PrepareCount => Volatile.Read(ref _prepareCount);

    internal void CountPrepare() => Interlocked.Increment(ref _prepareCount);

    /// <summary>Sessions by pid (the pid of BackendKeyData).</summary>
    internal IReadOnlyDictionary<int, Session> Sessions => _sessions;

    public void Start()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(OscarStandInServer));
        if (_listener != null) throw new InvalidOperationException("The server is already started.");

        using (var setup = new SqliteConnection(ConnectionString))
        {
            setup.Open();
            using var cmd = setup.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode = WAL;";
            cmd.ExecuteNonQuery();
        }

        _listener = new TcpListener(IPAddress.Loopback, Options.Port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "oscar-standin-accept" };
        _acceptThread.Start();
    }

    private void AcceptLoop()
    {
        while (!_disposed)
        {
            Socket socket;
            try
            {
                socket = _listener!.AcceptSocket();
            }
            catch (Exception) when (_disposed)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }
            try
            {
                socket.NoDelay = true;
                int pid = Interlocked.Increment(ref _nextPid);
                var session = new Session(this, socket, pid, Random.Shared.Next(1, int.MaxValue));
                _sessions[pid] = session;
                var thread = new Thread(session.Run) { IsBackground = true, Name = "oscar-standin-session-" + pid };
                _threads[session] = thread;
                thread.Start();
                if (_disposed) session.Abort();
            }
            catch (Exception)
            {
                socket.Dispose();
            }
        }
    }

    internal void Unregister(Session session)
    {
        _sessions.TryRemove(session.Pid, out _);
        _threads.TryRemove(session, out _);
    }

    /// <summary>A cancel request: interrupts the session whose pid and key match.</summary>
    internal bool Cancel(int pid, int key)
    {
        if (_sessions.TryGetValue(pid, out var s) && s.Key == key)
        {
            s.Cancel();
            return true;
        }
        return false;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        try { _listener?.Stop(); } catch (Exception) { }
        _acceptThread?.Join(TimeSpan.FromSeconds(2));
        foreach (var s in _sessions.Values) s.Abort();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        foreach (var t in _threads.Values.ToList())
        {
            var left = deadline - DateTime.UtcNow;
            if (left > TimeSpan.Zero) t.Join(left);
        }
        SqliteConnection.ClearAllPools();
        foreach (var suffix in new[] { "", "-wal", "-shm", "-journal" })
        {
            try { File.Delete(DatabasePath + suffix); } catch (Exception) { }
        }
    }
}
