// Stand-in for the remote application server.
// Start: AppServer.exe <port> <user>:<password> [<user>:<password> ...]
using System;
using System.Linq;
using System.Threading;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            AppServerHost host = new AppServerHost(int.Parse(args[0]), args.Skip(1));
            host.Open();
            Console.WriteLine("AppServer listening at " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
