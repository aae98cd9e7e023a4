// A stand-in for the Oscar database server, written for this project's tests and example.
// dotnet run --project stubs/OscarServer -- --port 2003 --user <name> --password <pw> [--version "<text>"]
// Prints the port it listens on (127.0.0.1 only) and runs until Ctrl+C.

using OscarServer;

var options = new OscarStandInServerOptions { Port = 2003 };
for (int i = 0; i < args.Length; i++)
{
    string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + args[i]);
    switch (args[i])
    {
        case "--port": options.Port = int.Parse(Next()); break;
        case "--user": options.User = Next(); break;
        case "--password": options.Password = Next(); break;
        case "--version": options.VersionText = Next(); break;
        case "--bfile-dir": options.BFileDirectory = Next(); break;
        case "-h":
        case "--help":
            Console.WriteLine("usage: OscarServer [--port 2003] [--user NAME] [--password PW] [--version \"Oscar 5.7.0 (stand-in)\"] [--bfile-dir DIR]");
            return 0;
        default:
            Console.Error.WriteLine("unknown argument: " + args[i]);
            return 2;
    }
}

using var server = new OscarStandInServer(options);
server.Start();
Console.WriteLine($"Oscar stand-in server listening on 127.0.0.1:{server.Port} (version \"{options.VersionText}\"); Ctrl+C stops it.");

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Set();
};
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
return 0;
