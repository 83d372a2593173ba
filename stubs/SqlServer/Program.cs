// Starts the SQL Server stand-in: dotnet run --project stubs/SqlServer -- [port]
using System;
using System.Threading;

namespace eXtendedLogging
{
    /// <summary>
    /// Console start of the SQL Server stand-in; listens on 127.0.0.1 until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Port from the first argument, 1433 by default
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            var server = new SqlServerStandIn();
            server.Start(port);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
