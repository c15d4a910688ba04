// Stand-in for the PBX (a device, not available as a package): a plain CSTA server on 127.0.0.1 for trying
// CSTAHandler and SyroNix. It reads the project's wire format (2-byte big-endian length, then one
// BER PDU: ACSE AARQ or a ROSE APDU), decodes each request with ASN1 and answers from what it was
// sent: association, monitor start/stop with cross references, the vendor system-data queries
// (device states, system time, region code), MakeCall and GenerateDigits. After a MakeCall it
// reports ServiceInitiated, Originated and Delivered events to the monitors of the two devices on
// every link (whichever client made the call), then, a set time later, Established (the called
// device answered; by default it never does), and a set time after Delivered ConnectionCleared
// (the calling device hung up; by default it never does). A call to a device in a call gets a
// Failed event instead of Delivered. It sends a SystemStatus (Ready) invoke a second after
// association and then at a set interval. Other operations are rejected (unrecognized operation).
// Vendor numbers come from the CSTAHandler enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ASN1;
using CSTAHandler;
using CSTAHandler.Enums;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;

namespace PbxStandIn
{
    public class PbxStandIn
    {
        // Operation error codes, numbered as in CSTAHandler/src/OperationError.cs.
        private const int InvalidCallingDeviceID = 5, InvalidCalledDeviceID = 6, InvalidDeviceID = 12,
            InvalidConnectionID = 13, InvalidParameterValue = 31, InvalidMonitorCrossRefID = 60, InvalidMonitorObject = 62;
        // ROSE reject: invoke problem [1], unrecognizedOperation 1, mistypedArgument 2.
        private const int UnrecognizedOperation = 1, MistypedArgument = 2;
        // CSTA application context the association request must name (1.3.12.0.218).
        private static readonly byte[] CstaContext = { 0x2B, 0x0C, 0x00, 0x81, 0x5A };

        private readonly int firstDevice, lastDevice, statusSeconds, answerMilliseconds, clearMilliseconds;
        private readonly Action<string> log;
        private TcpListener listener;
        private readonly List<Session> sessions = new List<Session>();
        private int callCounter;
        // Calls made: call id -> calling and called device.
        private readonly Dictionary<string, string[]> calls = new Dictionary<string, string[]>();

        /// <summary>
        /// answerMilliseconds: time from Delivered to Established; Timeout.Infinite: no answer.
        /// clearMilliseconds: time from Delivered to ConnectionCleared (a call not answered by then
        /// never is); Timeout.Infinite: the call is never cleared.
        /// </summary>
        public PbxStandIn(int firstDevice, int lastDevice, int statusSeconds, Action<string> log, int answerMilliseconds = Timeout.Infinite,
            int clearMilliseconds = Timeout.Infinite)
        {
            this.firstDevice = firstDevice;
            this.lastDevice = lastDevice;
            this.statusSeconds = statusSeconds;
            this.answerMilliseconds = answerMilliseconds;
            this.clearMilliseconds = clearMilliseconds;
            this.log = log ?? (s => { });
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening and closes every link, as a PBX going down.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (sessions)
                foreach (Session s in sessions.ToArray())
                    s.Close();
        }

        private bool Known(string device)
        {
            int n;
            return int.TryParse(device, out n) && n >= firstDevice && n <= lastDevice && n.ToString() == device;
        }

        /// <summary>
        /// Sends a call-control event report to every monitor of the device, on every link.
        /// </summary>
        private void Report(string device, CallControlEvents evt, params byte[][] body)
        {
            Session[] all;
            lock (sessions)
                all = sessions.ToArray();
            foreach (Session s in all)
            {
                try
                {
                    s.Report(device, evt, body);
                }
                catch (Exception) { }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Session s = new Session(this, listener.AcceptTcpClient());
                    lock (sessions)
                        sessions.Add(s);
                    new Thread(s.Run) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private class Session
        {
            private readonly PbxStandIn pbx;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private int invokeId = 100;
            private int monitorCounter;
            private int statusInvokeId = -1;
            private Timer statusTimer;
            // Monitors of this association: cross reference text -> device.
            private readonly Dictionary<string, string> monitors = new Dictionary<string, string>();

            public Session(PbxStandIn pbx, TcpClient client)
            {
                this.pbx = pbx;
                this.client = client;
                stream = client.GetStream();
            }

            public void Close()
            {
                statusTimer?.Dispose();
                client.Close();
            }

            public void Run()
            {
                try
                {
                    while (true)
                    {
                        byte[] header = ReadExactly(2);
                        byte[] pdu = ReadExactly((header[0] << 8) | header[1]);
                        Handle(new TLV(pdu));
                    }
                }
                catch (Exception ex)
                {
                    if (!(ex is IOException) && !(ex is ObjectDisposedException))
                        pbx.log("stand-in: " + ex.Message);
                }
                statusTimer?.Dispose();
                client.Close();
                lock (pbx.sessions)
                    pbx.sessions.Remove(this);
            }

            private byte[] ReadExactly(int count)
            {
                byte[] buffer = new byte[count];
                for (int read = 0; read < count;)
                {
                    int n = stream.Read(buffer, read, count - read);
                    if (n == 0)
                        throw new IOException("closed");
                    read += n;
                }
                return buffer;
            }

            private void Write(byte[] pdu)
            {
                byte[] frame = new byte[pdu.Length + 2];
                frame[0] = (byte)(pdu.Length >> 8);
                frame[1] = (byte)pdu.Length;
                Array.Copy(pdu, 0, frame, 2, pdu.Length);
                lock (stream)
                    stream.Write(frame, 0, frame.Length);
            }

            private void Handle(TLV pdu)
            {
                if (pdu.Tag.TagClass == TagClass.APPLICATION && pdu.Tag.TagValue == 0)
                    Associate(pdu);
                else if (pdu.Tag.TagClass == TagClass.ContextSpecific && pdu.Tag.TagValue == 1)
                {
                    int id = UniversalTypes.FromByteArrayToInt(pdu.TLVList[0].Value);
                    int op = UniversalTypes.FromByteArrayToInt(pdu.TLVList[1].Value);
                    TLV arg = pdu.TLVList.Count > 2 ? pdu.TLVList[2] : null;
                    try
                    {
                        Invoke(id, op, arg);
                    }
                    catch (Exception ex) when (ex is ArgumentException || ex is NullReferenceException || ex is IndexOutOfRangeException || ex is FormatException)
                    {
                        pbx.log("reject invoke " + id + " op " + op + ": mistyped argument");
                        Write(Reject(id, MistypedArgument));
                    }
                }
                else if (pdu.Tag.TagClass == TagClass.ContextSpecific && pdu.Tag.TagValue == 2)
                {
                    int id = UniversalTypes.FromByteArrayToInt(pdu.TLVList[0].Value);
                    pbx.log("result for invoke " + id + (id == statusInvokeId ? " (system status acknowledged)" : " (no such invoke)"));
                }
            }

            /// <summary>
            /// AARQ -> AARE; the result is 0 when the request names the CSTA application context.
            /// </summary>
            private void Associate(TLV aarq)
            {
                TLV context = aarq.TLVList.FirstOrDefault(t => t.Tag.TagValue == 1 && t.TLVList != null);
                bool accepted = context != null && context.TLVList[0].Value.SequenceEqual(CstaContext);
                byte[] result = new byte[] { 0x80, 0x02, 0x07, 0x80, 0xA1, 0x07, 0x06, 0x05, 0x2B, 0x0C, 0x00, 0x81, 0x5A,
                    0xA2, 0x03, 0x02, 0x01, (byte)(accepted ? 0 : 1), 0xA3, 0x05, 0xA1, 0x03, 0x02, 0x01, 0x00 };
                Write(UniversalTypes.EncodeTLV(result, TagClass.APPLICATION, TagForm.Constructed, 1));
                pbx.log("association " + (accepted ? "accepted" : "rejected"));
                if (accepted && statusTimer == null)
                    statusTimer = new Timer(_ => SendSystemStatus(), null, 1000, pbx.statusSeconds * 1000);
            }

            private void SendSystemStatus()
            {
                try
                {
                    statusInvokeId = NextInvokeId();
                    Write(InvokePdu(statusInvokeId, 211, Seq(UniversalTypes.EncodeEnum((byte)SystemStatus.Ready))));
                }
                catch (Exception) { }
            }

            private int NextInvokeId()
            {
                return Interlocked.Increment(ref invokeId) & 0x7FFF;
            }

            private void Invoke(int id, int op, TLV arg)
            {
                switch (op)
                {
                    case 71:
                        MonitorStart(id, arg);
                        break;
                    case 73:
                        MonitorStop(id, arg);
                        break;
                    case 51:
                        Escape(id, arg);
                        break;
                    case 10:
                        MakeCall(id, arg);
                        break;
                    case 232:
                        GenerateDigits(id, arg);
                        break;
                    default:
                        pbx.log("reject invoke " + id + " op " + op + ": unrecognized operation");
                        Write(Reject(id, UnrecognizedOperation));
                        break;
                }
            }

            // MonitorStart: 30{ device 30{80 dn}, filter } -> 30{ 55 xref, A0 00 }
            private void MonitorStart(int id, TLV arg)
            {
                string device = DeviceNumber(arg.TLVList[0]);
                if (!pbx.Known(device))
                {
                    Error(id, InvalidMonitorObject, "monitor start " + device);
                    return;
                }
                int n = Interlocked.Increment(ref monitorCounter);
                byte[] xref = { 1, 17, (byte)(n >> 8), (byte)n };
                lock (monitors)
                    monitors[XrefText(xref)] = device;
                Write(ResultPdu(id, 71, Seq(UniversalTypes.EncodeTLV(xref, TagClass.APPLICATION, TagForm.Primitive, 21), new byte[] { 0xA0, 0x00 })));
                pbx.log("monitor " + XrefText(xref) + " started on " + device);
            }

            // MonitorStop: 30{ 95 xref } -> NULL
            private void MonitorStop(int id, TLV arg)
            {
                string xref = XrefText(arg.TLVList[0].Value);
                bool removed;
                lock (monitors)
                    removed = monitors.Remove(xref);
                if (!removed)
                {
                    Error(id, InvalidMonitorCrossRefID, "monitor stop " + xref);
                    return;
                }
                Write(ResultPdu(id, 73, UniversalTypes.EncodeNull()));
                pbx.log("monitor " + xref + " stopped");
            }

            // MakeCall: 30{ calling 30{80 dn}, called 30{80 dn} } -> 30{ 6B connection }, then events.
            private void MakeCall(int id, TLV arg)
            {
                string calling = DeviceNumber(arg.TLVList[0]);
                string called = DeviceNumber(arg.TLVList[1]);
                if (!pbx.Known(calling))
                {
                    Error(id, InvalidCallingDeviceID, "make call from " + calling);
                    return;
                }
                if (!pbx.Known(called))
                {
                    Error(id, InvalidCalledDeviceID, "make call to " + called);
                    return;
                }
                string callId;
                bool busy;
                lock (pbx.calls)
                {
                    callId = (++pbx.callCounter).ToString("X4");
                    busy = pbx.calls.Values.Any(c => c.Contains(called));
                    if (!busy)
                        pbx.calls[callId] = new[] { calling, called };
                }
                Write(ResultPdu(id, 10, Seq(Connection(callId, calling))));
                pbx.log("call " + callId + ": " + calling + " -> " + called + (busy ? " (busy)" : ""));

                pbx.Report(calling, CallControlEvents.serviceInitiated, Connection(callId, calling), Device(3, calling),
                    State(LocalConnectionStates.initiated), Cause(EventCauses.newCall));
                pbx.Report(calling, CallControlEvents.originated, Connection(callId, calling), Device(3, calling), Device(2, called),
                    State(LocalConnectionStates.connected), Cause(EventCauses.newCall));
                if (busy)
                {
                    pbx.Report(calling, CallControlEvents.failed, Connection(callId, called), Device(3, called), Device(1, calling), Device(2, called), Device(8, called),
                        State(LocalConnectionStates.fail), Cause(EventCauses.busy));
                    return;
                }
                foreach (string device in new[] { calling, called })
                    pbx.Report(device, CallControlEvents.delivered, Connection(callId, called), Device(3, called), Device(1, calling), Device(2, called),
                        State(device == called ? LocalConnectionStates.alerting : LocalConnectionStates.connected), Cause(EventCauses.newCall));
                Task.Delay(pbx.answerMilliseconds).ContinueWith(_ => Answer(callId, calling, called));
                Task.Delay(pbx.clearMilliseconds).ContinueWith(_ => Clear(callId, calling, called));
            }

            // The called device answers: Established to the monitors of both devices.
            private void Answer(string callId, string calling, string called)
            {
                lock (pbx.calls)
                    if (!pbx.calls.ContainsKey(callId))
                        return;
                foreach (string device in new[] { calling, called })
                    pbx.Report(device, CallControlEvents.established, Connection(callId, called), Device(3, called), Device(1, calling), Device(2, called),
                        State(LocalConnectionStates.connected), Cause(EventCauses.normal));
            }

            // The calling device hangs up: ConnectionCleared to the monitors of both devices.
            private void Clear(string callId, string calling, string called)
            {
                lock (pbx.calls)
                    pbx.calls.Remove(callId);
                foreach (string device in new[] { calling, called })
                    pbx.Report(device, CallControlEvents.connectionCleared, Connection(callId, calling), Device(3, calling),
                        State(LocalConnectionStates._null), Cause(EventCauses.normalClearing));
            }

            // GenerateDigits: 30{ 6B connection, 16 digits } -> NULL when the call exists.
            private void GenerateDigits(int id, TLV arg)
            {
                string callId = Encoding.ASCII.GetString(arg.TLVList[0].TLVList[0].TLVList[0].Value);
                bool known;
                lock (pbx.calls)
                    known = pbx.calls.ContainsKey(callId);
                if (!known)
                {
                    Error(id, InvalidConnectionID, "digits on call " + callId);
                    return;
                }
                Write(ResultPdu(id, 232, UniversalTypes.EncodeNull()));
                pbx.log("call " + callId + ": " + arg.TLVList[1].Value.Length + " digits sent");
            }

            /// <summary>
            /// Sends a call-control event report to every monitor of the device on this link.
            /// </summary>
            public void Report(string device, CallControlEvents evt, params byte[][] body)
            {
                List<string> xrefs;
                lock (monitors)
                    xrefs = monitors.Where(m => m.Value == device).Select(m => m.Key).ToList();
                foreach (string xref in xrefs)
                {
                    byte[] specific = UniversalTypes.EncodeTLV(Concat(body), TagClass.ContextSpecific, TagForm.Constructed, (int)evt);
                    byte[] eventClass = UniversalTypes.EncodeTLV(specific, TagClass.ContextSpecific, TagForm.Constructed, (int)EventSpecificInfo.callControlEvents);
                    byte[] crossRef = UniversalTypes.EncodeTLV(xref.Split(' ').Select(byte.Parse).ToArray(), TagClass.APPLICATION, TagForm.Primitive, 21);
                    Write(InvokePdu(NextInvokeId(), 21, Seq(crossRef, eventClass)));
                    pbx.log("event " + evt + " to monitor " + xref);
                }
            }

            /// <summary>
            /// Escape (op 51) with solbetorSystemData [4] { getSystemData [0] { request } }: an
            /// acknowledgement with a service cross reference, then one linked reply with the data.
            /// </summary>
            private void Escape(int id, TLV arg)
            {
                TLV vendor = arg.TLVList[0];
                TLV get = vendor.TLVList[0];
                if (vendor.Tag.TagValue != (int)VendorSpecificPrivateData.solbetorSystemData || get.Tag.TagValue != 0)
                {
                    Error(id, InvalidParameterValue, "escape service");
                    return;
                }
                TLV request = get.TLVList[0];
                List<byte[]> responses = new List<byte[]>();
                if (request.Tag.TagValue == 0)
                {
                    // [0]{ ENUMERATED item }
                    int item = UniversalTypes.FromByteArrayToInt(request.TLVList[0].Value);
                    if (item == (int)Solbetor_systemData.systemTime)
                        responses.Add(Response(SolbetorGetSystemDataRspType.systemTime,
                            UniversalTypes.EncodeTLV(Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmss")), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.GeneralizedTime)));
                    else if (item == (int)Solbetor_systemData.regionCode)
                        responses.Add(Response(SolbetorGetSystemDataRspType.regionCode, UniversalTypes.EncodeOctetString(Encoding.ASCII.GetBytes("EU"))));
                    else
                    {
                        Error(id, InvalidParameterValue, "system data item " + item);
                        return;
                    }
                }
                else if (request.Tag.TagValue == 4)
                {
                    // [4]{ [0] device | [1] category }
                    TLV requested = request.TLVList[0];
                    IEnumerable<string> devices;
                    if (requested.Tag.TagValue == 0)
                    {
                        string device = DeviceNumber(requested.TLVList[0]);
                        if (!pbx.Known(device))
                        {
                            Error(id, InvalidDeviceID, "device states of " + device);
                            return;
                        }
                        devices = new[] { device };
                    }
                    else
                    {
                        // [0] standard category: stations are all the devices here; [1] other device: Undefined is every device.
                        TLV category = requested.TLVList[0];
                        int value = UniversalTypes.FromByteArrayToInt(category.TLVList[0].Value);
                        bool all = category.Tag.TagValue == 0 ? value == (int)DeviceCategory.station : value == (int)SolbetorOtherDevice.Undefined;
                        devices = all ? Enumerable.Range(pbx.firstDevice, pbx.lastDevice - pbx.firstDevice + 1).Select(n => n.ToString()) : new string[0];
                    }
                    responses.Add(Response(SolbetorGetSystemDataRspType.deviceList, Seq(devices.Select(DeviceState).ToArray())));
                }
                else
                {
                    Error(id, InvalidParameterValue, "system data request [" + request.Tag.TagValue + "]");
                    return;
                }

                int n = Interlocked.Increment(ref monitorCounter);
                byte[] serviceXref = { 2, 0, (byte)(n >> 8), (byte)n };
                byte[] posAck = UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeOctetString(serviceXref), 0), (int)VendorSpecificPrivateData.solbetorSystemData);
                Write(ResultPdu(id, 51, Seq(UniversalTypes.EncodeTLV(posAck, TagClass.APPLICATION, TagForm.Constructed, 30))));

                byte[] linkedReply = Seq(
                    UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeOctetString(serviceXref), 0),
                    UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeInteger(1), 1),
                    UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeBool(true), 2),
                    UniversalTypes.EncodeExplicitTag(Seq(responses.ToArray()), 3));
                byte[] replyArg = Seq(UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeExplicitTag(linkedReply, (int)SolbetorSystemDataTypes.systemDataLinkedReply),
                    (int)VendorSpecificPrivateData.solbetorSystemData));
                Write(InvokePdu(NextInvokeId(), 51, replyArg));
                pbx.log("system data " + XrefText(serviceXref) + ": " + responses.Count + " response(s)");
            }

            // Device state entry: 30{ 30{80 dn}, 16 dn, 0A state, 02 location }; state 1 while in a call, else 0.
            private byte[] DeviceState(string device)
            {
                bool busy;
                lock (pbx.calls)
                    busy = pbx.calls.Values.Any(c => c.Contains(device));
                return Seq(DeviceId(device), UniversalTypes.EncodeIA5String(device), UniversalTypes.EncodeEnum((byte)(busy ? 1 : 0)), UniversalTypes.EncodeInteger(1));
            }

            private byte[] Response(SolbetorGetSystemDataRspType type, byte[] value)
            {
                return UniversalTypes.EncodeExplicitTag(value, (int)type);
            }

            private void Error(int id, int operationError, string what)
            {
                byte[] failure = UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeEnum((byte)operationError), (int)UniversalFailure.OperationErrors);
                Write(UniversalTypes.EncodeTLV(Concat(UniversalTypes.EncodeInteger(id), UniversalTypes.EncodeInteger(1), failure), TagClass.ContextSpecific, TagForm.Constructed, 3));
                pbx.log("error " + operationError + " for invoke " + id + ": " + what);
            }

            private static byte[] Reject(int id, int invokeProblem)
            {
                return UniversalTypes.EncodeTLV(Concat(UniversalTypes.EncodeInteger(id), UniversalTypes.EncodeImplicitInteger(invokeProblem, 1)), TagClass.ContextSpecific, TagForm.Constructed, 4);
            }

            private static byte[] ResultPdu(int id, int op, byte[] value)
            {
                return UniversalTypes.EncodeTLV(Concat(UniversalTypes.EncodeInteger(id), Seq(UniversalTypes.EncodeInteger(op), value)), TagClass.ContextSpecific, TagForm.Constructed, 2);
            }

            private static byte[] InvokePdu(int id, int op, byte[] arg)
            {
                return UniversalTypes.EncodeTLV(Concat(UniversalTypes.EncodeInteger(id), UniversalTypes.EncodeInteger(op), arg), TagClass.ContextSpecific, TagForm.Constructed, 1);
            }

            // 6B{ 30{ 80 call id, A1{ device } } }
            private static byte[] Connection(string callId, string device)
            {
                byte[] inner = Seq(UniversalTypes.EncodeTLV(Encoding.ASCII.GetBytes(callId), TagClass.ContextSpecific, TagForm.Primitive, 0),
                    UniversalTypes.EncodeExplicitTag(DeviceId(device), 1));
                return UniversalTypes.EncodeTLV(inner, TagClass.APPLICATION, TagForm.Constructed, 11);
            }

            private static byte[] Device(int tag, string device)
            {
                return UniversalTypes.EncodeTLV(DeviceId(device), TagClass.APPLICATION, TagForm.Constructed, tag);
            }

            private static byte[] State(LocalConnectionStates state)
            {
                return UniversalTypes.EncodeTLV(new[] { (byte)state }, TagClass.APPLICATION, TagForm.Primitive, 14);
            }

            private static byte[] Cause(EventCauses cause)
            {
                return UniversalTypes.EncodeEnum((byte)cause);
            }

            private static byte[] DeviceId(string device)
            {
                return Seq(UniversalTypes.EncodeTLV(Encoding.ASCII.GetBytes(device), TagClass.ContextSpecific, TagForm.Primitive, 0));
            }

            // 30{ 80 dn } (possibly inside one more wrapper) -> dn
            private static string DeviceNumber(TLV device)
            {
                while (device.TLVList != null)
                    device = device.TLVList[0];
                return Encoding.ASCII.GetString(device.Value);
            }

            private static string XrefText(byte[] xref)
            {
                return string.Join(" ", xref.Select(b => b.ToString()));
            }

            private static byte[] Seq(params byte[][] elements)
            {
                return UniversalTypes.EncodeSequence(elements.ToList());
            }

            private static byte[] Concat(params byte[][] parts)
            {
                return parts.SelectMany(p => p).ToArray();
            }
        }
    }
}
