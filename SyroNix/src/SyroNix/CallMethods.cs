/*
 * Turns CSTA call and device events into calls to pbxWorker.callMessagesProcessor.Notify, each
 * class doing its whole job in its constructor. The monitor cross-reference string picks the
 * branch. A string containing "1 49 " is handled as a CO line, and one containing "1 17 ", "1 22 "
 * or "1 33 " as an extension. Any other string gets no notification except in Established and
 * Transferred. CO notifications name the device as "CO" plus the line number that
 * Helper.GetLineNumber recovers, and Helper.SetMCRID builds such strings from a line number.
 * Console lines are right-aligned to 80 characters with PadLeft.
 */
using System;
using System.Linq;
using CSTAHandler;

namespace SyroNix
{
    /// <summary>
    /// A clear on a CO line is reported as canceling for that line; on an extension it is reported
    /// for the releasing device. Both use the dropped connection's call ID and pass an empty second
    /// party.
    /// </summary>
    class ConnectionCleared
    {
        public ConnectionCleared(ConnectionClearedEvent callevent, PBXWorker pbxWorker)
        {
            if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO Call Canceled" + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify("CO" + Helper.GetLineNumber(callevent.MonitorCrossRefID.MonitorCrossRefString), "", "canceling", "OUT_PUBLIC", callevent.droppedConnection.CallID);
            }
            else if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                pbxWorker.callMessagesProcessor.Notify(callevent.releasingDevice.Number, "", "canceling", "OUT_PUBLIC", callevent.droppedConnection.CallID);
            }
        }

    }
    /// <summary>
    /// Only the extension branch notifies, sending alerting for the connection's local device. A
    /// delivery seen on a CO line is only logged.
    /// </summary>
    class Delivered
    {
        public Delivered(DeliveredEvent callevent, PBXWorker pbxWorker)
        {
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(callevent.MonitorCrossRefID.MonitorCrossRefString.PadLeft(80, ' '));
            if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO Call " + callevent.Connection.CallID.CallIDString).PadLeft(80, ' '));
            }
            else if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Incoming EXT Call " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                
                pbxWorker.callMessagesProcessor.Notify(callevent.Connection.LocalDeviceID.Number, "", "alerting", "OUT_PUBLIC", callevent.Connection.CallID);
            }
        }
    }
    /// <summary>
    /// Here the notification sits outside any branch. Every established event, whether CO,
    /// extension or neither, is reported with calling and called numbers; the CO check only adds an
    /// extra log line.
    /// </summary>
    class Established
    {
        public Established(EstablishedEvent callevent, PBXWorker pbxWorker)
        {
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(callevent.MonitorCrossRefID.MonitorCrossRefString.PadLeft(80, ' '));
            if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Established CO Call " + callevent.Connection.CallID.CallIDString).PadLeft(80, ' '));
            }
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Established EXT Call " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
            pbxWorker.callMessagesProcessor.Notify(callevent.CallingDevice.Number, callevent.CalledDevice.Number, "established", "OUT_PUBLIC", callevent.Connection.CallID);
        }
    }
    /// <summary>
    /// CO failures are reported for the line alone. Extension failures carry the failing device and
    /// the network called device.
    /// </summary>
    class Failed
    {
        public Failed(FailedEvent callevent, PBXWorker pbxWorker)
        {
            if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO Failed Event" + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify("CO" + Helper.GetLineNumber(callevent.MonitorCrossRefID.MonitorCrossRefString), "", "failed", "OUT_PUBLIC", callevent.failedConnection.CallID);
            }
            else if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                pbxWorker.callMessagesProcessor.Notify(callevent.failingDevice.Number, callevent.networkCalledDevice.Number, "failed", "OUT_PUBLIC", callevent.failedConnection.CallID);
            }
        }
    }
    /// <summary>
    /// For a CO line, the line number comes from Device.Number rather than from the cross-reference
    /// string, so that number must itself have the space-separated form GetLineNumber reads. These
    /// notifications carry no call ID. The stored device state is set to "ins" after either branch
    /// and also when neither matches.
    /// </summary>
    class InsEvent
    {
        public InsEvent(BackInServiceEvent inssevent, PBXWorker pbxWorker)
        {
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(inssevent.MonitorCrossRefID.MonitorCrossRefString.PadLeft(80, ' '));
            if (inssevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO line " + inssevent.Device.Number + " is back to INS.").PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify("CO" + Helper.GetLineNumber(inssevent.Device.Number), "", "ins", "none", null);
            }
            else if (inssevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || inssevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || inssevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Station " + inssevent.Device.Number + " is back to INS.").PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify(inssevent.Device.Number, "", "ins", "none", null);
            }
            PBXWorker.UpdateMolDeviceState(inssevent.MonitorCrossRefID.MonitorCrossRefString, "ins");
        }
    }
    /// <summary>
    /// For CO lines, the direction depends on which associated device equals the cross-reference
    /// string. A match on the called side gives OUT_PUBLIC, a match on the calling side gives
    /// INC_PUBLIC, and no match is only logged. The null checks let either associated device be
    /// absent.
    /// </summary>
    class Originated
    {
        public Originated(OriginatedEvent callevent, PBXWorker pbxWorker)
        {
            if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))// check if there is a CO
            {
                if (callevent.associatedCalledDevice != null && callevent.associatedCalledDevice.Number == callevent.MonitorCrossRefID.MonitorCrossRefString)
                {
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Outgoing CO Call " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                    pbxWorker.callMessagesProcessor.Notify("CO" + Helper.GetLineNumber(callevent.MonitorCrossRefID.MonitorCrossRefString), "", "originated", "OUT_PUBLIC", callevent.originatedConnection.CallID);
                }
                else if (callevent.associatedCallingDevice != null && callevent.associatedCallingDevice.Number == callevent.MonitorCrossRefID.MonitorCrossRefString)
                {
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Incoming CO Call " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                    pbxWorker.callMessagesProcessor.Notify("CO" + Helper.GetLineNumber(callevent.MonitorCrossRefID.MonitorCrossRefString), "", "originated", "INC_PUBLIC", callevent.originatedConnection.CallID);
                }
                else
                {
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO Call " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                }
            }
            else if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Outgoing EXT Call " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify(callevent.CallingDevice.Number, callevent.CalledDevice.Number, "originated", "OUT_PUBLIC", callevent.originatedConnection.CallID);
            }
        }
    }
    /// <summary>
    /// Mirrors InsEvent with the state "ous": Device.Number must have the form GetLineNumber reads
    /// on the CO branch, and the stored device state is updated whichever branch runs.
    /// </summary>
    class OusEvent
    {
        public OusEvent(OutOfServiceEvent ousevent, PBXWorker pbxWorker)
        {
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(ousevent.MonitorCrossRefID.MonitorCrossRefString.PadLeft(80, ' '));
            if (ousevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO line " + ousevent.Device.Number + " gone OUS.").PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify("CO" + Helper.GetLineNumber(ousevent.Device.Number), "", "ous", "none", null);
            }
            else if (ousevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || ousevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || ousevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Station " + ousevent.Device.Number + " gone OUS.").PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify(ousevent.Device.Number, "", "ous", "none", null);
            }
            PBXWorker.UpdateMolDeviceState(ousevent.MonitorCrossRefID.MonitorCrossRefString, "ous");

        }
    }
    /// <summary>
    /// Only extensions notify, as initiated, with null passed as the other party. A CO
    /// service-initiated event is only logged.
    /// </summary>
    class ServiceInitiated
    {
        public ServiceInitiated(ServiceInitiatedEvent callevent, PBXWorker pbxWorker)
        {
            if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("CO Call Service Initiated" + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
            }
            else if (callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 17 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 22 ") || callevent.MonitorCrossRefID.MonitorCrossRefString.Contains("1 33 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("EXT Service Initiated " + callevent.MonitorCrossRefID.MonitorCrossRefString).PadLeft(80, ' '));
                pbxWorker.callMessagesProcessor.Notify(callevent.ConnectionID.LocalDeviceID.Number, null, "initiated", "OUT_PUBLIC", callevent.ConnectionID.CallID);
            }
        }

    }
    /// <summary>
    /// The branch looks at the first transferred connection's associated number, not at the
    /// cross-reference string, and it only logs. The notification always goes out, as INC_PUBLIC,
    /// for the transferred-to device with the first connection's local device as the other party.
    /// transferredConnections must therefore hold at least one entry.
    /// </summary>
    class Transferred
    {
        public Transferred(TransferredEvent callevent, PBXWorker pbxWorker)
        {
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(callevent.MonitorCrossRefID.MonitorCrossRefString.PadLeft(80, ' '));
            if (callevent.transferredConnections[0].associatedNID.Number.Contains("1 49 "))
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Transferred Incoming Call from CO " + callevent.transferredConnections[0].associatedNID.Number).PadLeft(80, ' '));
            }
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(("Transferred Call for " + callevent.transferredToDevice).PadLeft(80, ' ') + "\n" +
                   ("Caller: " + callevent.transferredConnections[0].ConnectionID.LocalDeviceID.Number).PadLeft(80, ' '));

            pbxWorker.callMessagesProcessor.Notify(callevent.transferredToDevice.Number, callevent.transferredConnections[0].ConnectionID.LocalDeviceID.Number, "transferred", "INC_PUBLIC", callevent.transferredConnections[0].ConnectionID.CallID);

        }

    }
	
	    public class Helper
    {
        /// <summary>
        /// Encodes a numeric line in the CO cross-reference form: the high part, then the low part,
        /// after the "1 49 " prefix. Example: "300" gives j = 1 and m = 300 - 256 = 44, so "1 49 1
        /// 44"; "5" gives "1 49 0 5". Text that does not parse as an int returns null, which
        /// callers must handle.
        /// </summary>
        public static string SetMCRID(string co)
        {
            int i;
            int j;
            int m;
            if (Int32.TryParse(co, out i))
            {
                if (i > 255)
                {
                    j = (i/256);
                    m = (i - (256 * j));
                    return "1 49 "+ j.ToString() +" "+m.ToString()+"";
                }
                else
                {
                    return "1 49 "+"0 "+i.ToString()+"";
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Reverses SetMCRID by reading the third and fourth space-separated tokens as the high and
        /// low parts. Example: "1 49 1 44" gives 1 * 256 + 44 = 300. Fewer than four tokens throws
        /// IndexOutOfRangeException, and tokens that are not Int16 numbers make Convert.ToInt16
        /// throw. Any tokens after the fourth are ignored.
        /// </summary>
        public static int GetLineNumber(string mcr)
        {
            int data;
            int last = 0;
            int j;
            data = (Convert.ToInt16(mcr.Split(' ')[2]) * 256);
            last = (Convert.ToInt16(mcr.Split(' ')[3]));
            j = last + data;
            return j;
        }
    }
}
