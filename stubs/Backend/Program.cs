// Stand-in for UPF's PHP database middleware (not available here): command-line entry point.
// Usage: dotnet run -- [--port N] [--ranked-port N] [--status S]
namespace Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            int rankedPort = 7777;
            string status = "200";

            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port" when int.TryParse(value, out port): i++; break;
                    case "--ranked-port" when int.TryParse(value, out rankedPort): i++; break;
                    case "--status" when value != null: status = value; i++; break;
                    default:
                        Console.Error.WriteLine("Usage: Backend [--port N] [--ranked-port N] [--status S]");
                        return 2;
                }
            }

            using var server = new BackendServer(port, rankedPort, status);
            server.Start();
            Console.WriteLine($"UPF backend stand-in listening on http://127.0.0.1:{server.Port}/upf/");

            // Stdin is deliberately ignored: the server runs until Ctrl+C or process exit.
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.WaitOne();
            return 0;
        }
    }
}
