// Stand-in for Microsoft SQL Server: starts StandInServer from the command line.
using System;
using System.Linq;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe PORT DATABASE-FILE [SCRIPT.sql ...]");
                Environment.Exit(2);
            }
            // Binds loopback only, unlike SQL Server, and runs every script before it listens.
            var server = new StandInServer(int.Parse(args[0]), args[1], args.Skip(2).ToArray());
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
