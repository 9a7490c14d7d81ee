// Stand-in for the application server, which can't be had here:
// dotnet run --project stubs/AppServer -- [port] [idleSeconds]
using System;
using System.Threading;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = Listener.Start(args.Length > 0 ? int.Parse(args[0]) : 8523, args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
