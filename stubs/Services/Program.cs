// Command line start of the services stand-in: dotnet run --project stubs/Services -- [--port N] [--data tree.json]
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Services;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 0; string data = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--data") data = args[++i];
        }
        using var server = ServicesServer.Start(port, data);
        Console.WriteLine("Services listening on " + server.BaseUrl);
        Console.WriteLine("Files folder: " + server.FilesDir);
        Console.Out.Flush();
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        stop.Wait();
        return 0;
    }
}
