// Stand-in for the vendor's API server, its share relay and UDP link, written for ValdeTec.
// Usage: dotnet run --project stubs/Backend -- --port N   (no --port, or 0: a free port is picked)
using Backend;

int port = 0;
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--port" && !int.TryParse(args[i + 1], out port))
    {
        Console.Error.WriteLine("--port takes a number");
        return 1;
    }
}

using var server = new BackendServer(port).Start();
Console.WriteLine($"API:   POST {server.ApiUrl}/api   (give the program VALDETEC_API_URL={server.ApiUrl})");
Console.WriteLine($"Relay: {server.RelayUrl}");
Console.WriteLine($"UDP:   127.0.0.1:{server.Link.Port}");
Console.WriteLine("Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
return 0;
