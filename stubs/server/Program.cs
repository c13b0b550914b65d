// Stand-in for the calmeno.net PHP backend (and the two fixed hosts www.quizhost.example /
// www.boardgame-host.example): answers the paths the game's scripts post to, in memory.
// Usage: dotnet run --project stubs/server -- [port]
using System;
using System.IO;
using System.Threading;

namespace CalmenoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: CalmenoServer [port]");
                return 2;
            }

            StandInServer server = StandInServer.Start(port);
            Console.Out.WriteLine("Listening on " + server.Url);
            Console.Out.Flush();

            ManualResetEventSlim done = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            // A background job's stdin is /dev/null: then only Ctrl+C or a kill stops the server.
            bool stdinIsNull = false;
            try
            {
                stdinIsNull = new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null";
            }
            catch (Exception)
            {
            }
            Thread stdinWatcher = new Thread(() =>
            {
                try
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                }
                catch (Exception)
                {
                }
                done.Set();
            });
            stdinWatcher.IsBackground = true;
            if (!stdinIsNull)
            {
                stdinWatcher.Start();
            }

            done.Wait();
            server.Stop();
            return 0;
        }
    }
}
