// Stand-in for the Norbefen brokerage's REST service and its sign-in (token) service, which can't be
// had here. Usage: Brokerage.exe PREFIX SEEDFILE, e.g. mono Brokerage.exe http://127.0.0.1:8089/ seed.xml
using System;
using System.Threading;

namespace Norbefen.Stubs.Brokerage
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Brokerage.exe PREFIX SEEDFILE");
                return 2;
            }

            new BrokerageService(args[1]).Start(args[0]);
            Console.WriteLine("Brokerage stand-in serving on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
