// Stand-in for the game's server: a console program on 127.0.0.1. Usage: Server PORT [BUNDLES_FOLDER]
using System;
using System.IO;

namespace GameServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string bundles = args.Length > 1 ? args[1] : GameServer.FindBundles(AppContext.BaseDirectory);
            using (var server = GameServer.Start(port, bundles))
            {
                Console.WriteLine("Game server stand-in on http://127.0.0.1:" + server.Port + "/ (bundles from " + bundles + "); Ctrl+C stops it");
                var done = new System.Threading.ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.WaitOne();
            }
        }
    }
}
