// A stand-in for the Oscar database server, written for this project's tests and example.
// One client connection: the startup packet (or a cancel request), clear-text password
// authentication, BackendKeyData, ParameterStatus and ReadyForQuery, then the request loop. Each
// request tag is served by a Session method marked [Request(tag)] (Session.Requests.cs and any
// later Session.*.cs file).

using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace OscarServer;

/// <summary>Marks a Session method <c>void M()</c> that reads and answers the request with this tag byte.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
internal sealed class RequestAttribute : Attribute
{
    public RequestAttribute(int tag)
    {
        Tag = tag;
    }

    public int Tag { get; }
}

internal sealed partial class Session
{
    private const int CancelRequestCode = 80877102;

    private static readonly Dictionary<int, MethodInfo> RequestHandlers = typeof(Session)
        .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .SelectMany(m => m.GetCustomAttributes<RequestAttribute>().Select(a => (a.Tag, m)))
        .ToDictionary(x => x.Tag, x => x.m);

    private readonly OscarStandInServer _server;
    private readonly Socket _socket;
    private readonly NetworkStream _stream;
    private readonly WireReader _in;
    private readonly object _writeLock = new();
    private readonly object _busyLock = new();
    private SqlEngine? _engine;
    /// <summary>A reply is being built or sent (asynchronous messages wait for it).</summary>
    private bool _busy;
    /// <summary>A request's statements are running (a cancel interrupts them).</summary>
    private bool _running;
    private volatile bool _closing;

    public Session(OscarStandInServer server, Socket socket, int pid, int key)
    {
        _server = server;
        _socket = socket;
        _stream = new NetworkStream(socket, ownsSocket: true);
        _in = new WireReader(new BufferedStream(_stream, 8192));
        Pid = pid;
        Key = key;
    }

    public int Pid { get; }

    public int Key { get; }

    /// <summary>Protocol version from the startup packet (1..4).</summary>
    public int Protocol { get; private set; } = 3;

    public string User { get; private set; } = "";

    public string Database { get; private set; } = "";

    public SqlEngine Engine => _engine ?? throw new InvalidOperationException("not logged in");

    /// <summary>Encoding of strings on the wire (the backend encoding, UTF-8).</summary>
    public Encoding Encoding { get; } = new UTF8Encoding(false);

    private OscarStandInServer Server => _server;

    public void Run()
    {
        try
        {
            if (!Startup()) return;
            while (!_closing)
            {
                int tag = _in.TryByte();
                if (tag < 0) break;
                if (!RequestHandlers.TryGetValue(tag, out var handler))
                {
                    // The rest of an unknown request cannot be skipped: answer and hang up.
                    var w = NewWriter();
                    w.Error("08P01", $"unknown request tag {tag}");
                    w.ReadyForQuery(Engine.TransactionStatus, Server.Lsn);
                    Send(w.ToArray(), framed: false);
                    break;
                }
                try
                {
                    handler.Invoke(this, null);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException or InvalidDataException)
        {
            // The client went away (or the server is shutting down).
        }
        catch (Exception e)
        {
            // A fault of the stand-in itself: the connection ends, the process goes on.
            if (!_closing) Console.Error.WriteLine($"oscar stand-in: session {Pid} ended: {e}");
        }
        finally
        {
            Close();
        }
    }

    #region Startup and authentication

    /// <summary>Reads the first packet: a cancel request (served, then the connection ends) or the
    /// startup packet, followed by the password exchange. False when the connection must end.</summary>
    private bool Startup()
    {
        int length = _in.Int32();
        int code = _in.Int32();
        if (length == 16 && code == CancelRequestCode)
        {
            int pid = _in.Int32();
            int key = _in.Int32();
            Server.Cancel(pid, key);
            return false;
        }

        var rest = _in.Bytes(Math.Max(0, length - 8));
        var parts = SplitZeroTerminated(rest);
        User = parts.Count > 0 ? parts[0] : "";
        Database = parts.Count > 1 ? parts[1] : "";
        Protocol = code is >= 1 and <= 4 ? code : 3;
        if (code is < 1 or > 4)
        {
            var bad = NewWriter();
            bad.Error("08P01", $"unsupported protocol version {code}", "FATAL");
            bad.ReadyForQuery((byte)'I', Server.Lsn);
            Send(bad.ToArray(), framed: false);
            return false;
        }

        var w = NewWriter();
        w.Authentication(3);
        Send(w.ToArray(), framed: false);

        int pwLength = _in.Int32();
        var pwBytes = _in.Bytes(Math.Max(0, pwLength - 4));
        int end = Array.IndexOf(pwBytes, (byte)0);
        string password = Encoding.GetString(pwBytes, 0, end < 0 ? pwBytes.Length : end);

        var options = Server.Options;
        bool userOk = options.User == null || string.Equals(options.User, User, StringComparison.OrdinalIgnoreCase);
        bool passwordOk = options.Password == null || options.Password == password;
        if (!userOk || !passwordOk)
        {
            var fail = NewWriter();
            fail.Error("28P01", $"password authentication failed for user \"{User}\"", "FATAL");
            fail.ReadyForQuery((byte)'I', Server.Lsn);
            Send(fail.ToArray(), framed: false);
            return false;
        }

        try
        {
            _engine = new SqlEngine(Server, User, Database);
        }
        catch (Exception e)
        {
            var fail = NewWriter();
            var (c, m) = SqlEngine.Describe(e);
            fail.Error(c, m, "FATAL");
            fail.ReadyForQuery((byte)'I', Server.Lsn);
            Send(fail.ToArray(), framed: false);
            return false;
        }

        w = NewWriter();
        w.Authentication(0);
        w.BackendKeyData(Pid, Key);
        w.ParameterStatus("server_version", options.VersionText);
        w.ReadyForQuery(Engine.TransactionStatus, Server.Lsn);
        Send(w.ToArray(), framed: false);
        return true;
    }

    private List<string> SplitZeroTerminated(byte[] bytes)
    {
        var list = new List<string>();
        int start = 0;
        for (int i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] != 0) continue;
            if (i == start) break;
            list.Add(Encoding.GetString(bytes, start, i - start));
            start = i + 1;
        }
        return list;
    }

    #endregion

    #region Replies

    private WireWriter NewWriter() => new(Encoding, Protocol, Server.Options.NewSendString) { LobLocator = LobLocatorText };

    /// <summary>
    /// Runs a request's work and sends its reply: whatever the work wrote, an ErrorResponse if it
    /// failed (the session stays usable), then ReadyForQuery. Framed replies for the fetch requests.
    /// </summary>
    private void Reply(bool framed, Action<WireWriter> work)
    {
        var w = NewWriter();
        SetBusy(true);
        try
        {
            SetRunning(true);
            try
            {
                work(w);
            }
            catch (Exception e) when (e is not (IOException or ObjectDisposedException or SocketException))
            {
                var (code, message) = SqlEngine.Describe(e);
                w.Error(code, message);
                Engine.StatementFailed();
            }
            finally
            {
                SetRunning(false);
            }
            DrainPosted(w);
            w.ReadyForQuery(Engine.TransactionStatus, Server.Lsn);
            Send(w.ToArray(), framed);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void Send(byte[] reply, bool framed)
    {
        var bytes = framed ? WireWriter.Frame(reply) : reply;
        lock (_writeLock)
        {
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }
    }

    private readonly Queue<Action<WireWriter>> _posted = new();

    /// <summary>
    /// Sends an asynchronous message (e.g. a NotificationResponse) from another thread: at once when
    /// the session is idle, otherwise inside the current reply just before its ReadyForQuery.
    /// </summary>
    internal void Post(Action<WireWriter> message)
    {
        lock (_busyLock)
        {
            if (_busy || _engine == null)
            {
                _posted.Enqueue(message);
                return;
            }
            var w = NewWriter();
            message(w);
            // Framed: the client may be reading a framed fetch reply next (its plain reader skips frame headers).
            try { Send(w.ToArray(), framed: true); }
            catch (Exception) { Abort(); }
        }
    }

    private void DrainPosted(WireWriter w)
    {
        lock (_busyLock)
        {
            while (_posted.Count > 0) _posted.Dequeue()(w);
        }
    }

    private void SetBusy(bool busy)
    {
        lock (_busyLock)
        {
            _busy = busy;
            // Messages posted after the reply's ReadyForQuery was built go out now, not with the next reply.
            if (!busy && _posted.Count > 0) Post(DrainPosted);
        }
    }

    private void SetRunning(bool running)
    {
        lock (_busyLock) _running = running;
    }

    #endregion

    #region Cancel and shutdown

    /// <summary>A cancel request for this session: interrupts the statement it is running, if any
    /// (the request then answers with ErrorResponse 57014 and ReadyForQuery).</summary>
    internal void Cancel()
    {
        lock (_busyLock)
        {
            if (_running) _engine?.Interrupt();
        }
    }

    /// <summary>Ends the connection from outside (server shutdown).</summary>
    internal void Abort()
    {
        _closing = true;
        try { _engine?.Interrupt(); } catch (Exception) { }
        try { _socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        try { _socket.Close(); } catch (Exception) { }
    }

    private void Close()
    {
        _closing = true;
        DisposeFetches();
        try { _engine?.Dispose(); } catch (Exception) { }
        try { _stream.Dispose(); } catch (Exception) { }
        Server.Unregister(this);
    }

    #endregion
}
