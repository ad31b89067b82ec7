// Stand-in server for the error report service and Application Insights, on 127.0.0.1 only.
using System;
using System.Threading;

namespace ZalriLio.StandInServer
{
    /// <summary>
    /// StandInServer.exe PORT OUTPUT_FILE [SIZE_LIMIT_BYTES]: serves until it is stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StandInServer.exe PORT OUTPUT_FILE [SIZE_LIMIT_BYTES]");
                return 2;
            }

            var server = new StandInServer(int.Parse(args[0]), args[1]);
            if (args.Length > 2)
                server.SizeLimit = int.Parse(args[2]);

            server.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}/, writing to {args[1]}, error reports up to {server.SizeLimit} bytes");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
