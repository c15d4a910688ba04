// Example of the CSTAHandler library: connect to a PBX, monitor a device, make one call from it
// and print the events that come back.
// CstaExample.exe host port [device] [called number]
using System;
using System.Threading;
using CSTAHandler;

namespace CstaExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Device and called number default to 101 and 102; host and port have no default, so
            // fewer than two arguments throw IndexOutOfRangeException, and a non-numeric port
            // makes int.Parse throw FormatException.
            string device = args.Length > 2 ? args[2] : "101";
            string called = args.Length > 3 ? args[3] : "102";
            PBXHandler pbx = new PBXHandler(args[0], int.Parse(args[1]));
            // Handlers are attached before Connect, so anything raised from then on reaches them.
            pbx.Events.ErrorEvents += (sender, e) => Console.WriteLine("Error: " + e.ErrorType + " " + e.ErrorMessage);
            pbx.Events.AllEvents += message =>
            {
                if (message is CSTAEventReportArgument)
                    Console.WriteLine(message.GetMessageDescription());
            };

            ConnectionResult result = pbx.Connect();
            Console.WriteLine("Connect: " + result);
            // Any other result ends with exit code 1 and no Close call.
            if (result != ConnectionResult.CSTA_CONNECTED)
                return 1;

            MonitorCrossRefID monitor = pbx.MonitorStart(new DeviceObject(device));
            Console.WriteLine("Monitor on " + device + ": " + (monitor == null ? "refused" : monitor.MonitorCrossRefString));

            // The call is placed even when the monitor was refused.
            ConnectionID call = new MakeCall(new DeviceObject(device), new DeviceObject(called), pbx.ch).MakeMakeCall();
            Console.WriteLine("MakeCall " + device + " -> " + called + ": " + (call == null ? "failed" : "call " + call.CallID.CallIDString));

            // The two-second pause gives the event reports about the call time to arrive and be
            // printed before the monitor is stopped and the link closed.
            Thread.Sleep(2000);
            if (monitor != null)
                Console.WriteLine("Monitor stopped: " + pbx.StopMonitor(monitor));
            pbx.Close();
            return 0;
        }
    }
}
