// Start of the PBX stand-in (see PbxStandIn.cs): PbxStandIn.exe [port] [first-last device] [status seconds] [answer ms] [clear ms]
using System;
using System.Threading;

namespace PbxStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 12001;
            string[] range = (args.Length > 1 ? args[1] : "100-199").Split('-');
            int statusSeconds = args.Length > 2 ? int.Parse(args[2]) : 60;
            int answerMilliseconds = args.Length > 3 ? int.Parse(args[3]) : 2000;
            int clearMilliseconds = args.Length > 4 ? int.Parse(args[4]) : 10000;
            PbxStandIn pbx = new PbxStandIn(int.Parse(range[0]), int.Parse(range[1]), statusSeconds, Console.WriteLine, answerMilliseconds, clearMilliseconds);
            port = pbx.Start(port);
            Console.WriteLine("PBX stand-in on 127.0.0.1:" + port + ", devices " + range[0] + "-" + range[1] + ", system status every " + statusSeconds + " s, calls answered after " + answerMilliseconds + " ms, cleared after " + clearMilliseconds + " ms");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
