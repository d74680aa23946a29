// Stands in for the game's server: starts it on 127.0.0.1 and runs until Ctrl+C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer {
    public static class Program {
        public static int Main(string[] args) {
            int port = 8787;
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            if (!string.IsNullOrEmpty(portText) && !int.TryParse(portText, out port)) {
                Console.Error.WriteLine("bad port: " + portText);
                return 2;
            }
            string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
            if (string.IsNullOrEmpty(data)) {
                data = "./.server-data";
            }
            Server server = new Server();
            server.Start(port, data);
            Console.WriteLine("game server on http://127.0.0.1:" + port + "/  data " + Path.GetFullPath(data) + "  files " + (server.FilesFolder ?? "(none)"));
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); })) {
                stop.WaitOne();
            }
            server.Stop();
            return 0;
        }
    }
}
