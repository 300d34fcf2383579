// Stand-in for the EHR system's web API: dotnet run --project stubs/KayangEhr -- <port> <account> <password>
using System;
using System.Threading;
using KayangEhr;

using (new EhrServer(int.Parse(args[0]), args[1], args[2]))
{
    Console.WriteLine("EHR stand-in on http://127.0.0.1:" + args[0] + "/");
    Thread.Sleep(Timeout.Infinite);
}
