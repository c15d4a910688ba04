using System.Collections.Generic;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;

namespace CSTAHandler
{
    /// <summary>
    /// Entry point to one PBX: owns the connection handler, feeds its messages and errors to
    /// Events, and offers the requests the service makes (association, monitors, system data).
    /// </summary>
    public class PBXHandler
    {
        /// <summary>
        /// When set, every frame sent and every invoke or result received is logged as hex.
        /// </summary>
        public static bool recordHex = false;

        public ConnectionHandler ch;

        public Events Events { get; private set; }

        private MessageHandler messageEvent;
        private ErrorHandler errorEvent;

        public PBXHandler(string ip, int port)
        {
            ch = new ConnectionHandler(ip, port, this);
            AttachEvents();
        }

        /// <summary>
        /// The link goes through a multiplexer that also serves other clients on muxPort.
        /// </summary>
        public PBXHandler(string ip, int port, int muxPort)
        {
            ch = new ConnectionHandler(ip, port, muxPort, this);
            AttachEvents();
        }

        private void AttachEvents()
        {
            // Events takes the two delegates by ref, so they are fields fed from the handler's events.
            ch.Tick += message => messageEvent?.Invoke(message);
            ch.ChErrorEvent += (sender, args) => errorEvent?.Invoke(sender, args);
            Events = new Events(ref messageEvent, ref errorEvent);
        }

        public bool IsConnected
        {
            get { return ch.ConnectionOpened; }
        }

        /// <summary>
        /// Opens the link and makes the association. A link left half open by a link-down is
        /// closed first, so it is opened anew.
        /// </summary>
        public ConnectionResult Connect()
        {
            if (!ch.Connector.IsConnected)
                ch.Close();

            ConnectionResult result = ch.Connect();
            switch (result)
            {
                case ConnectionResult.NOERROR:
                case ConnectionResult.OPENALLREADY:
                    return ch.MakeAssocciation() ? ConnectionResult.CSTA_CONNECTED : ConnectionResult.ACCOCIATIONERROR;
                case ConnectionResult.CONNECTION_REFUSED_ERROR:
                    return ConnectionResult.CSTA_WSAECONNREFUSED;
                case ConnectionResult.TIMEOUT_ERROR:
                    return ConnectionResult.CSTA_TIMEOUT_ERROR;
                case ConnectionResult.HOST_UNREACHABLE_ERROR:
                    return ConnectionResult.CSTA_CONNRESET;
                default:
                    return result;
            }
        }

        public void Close()
        {
            ch.Close();
        }

        /// <summary>
        /// Sends an encoded frame; 0 means it was written.
        /// </summary>
        public int Send(byte[] message)
        {
            return ch.Send(message);
        }

        /// <summary>
        /// Starts a monitor on the device; null when the PBX refused it or did not answer.
        /// </summary>
        public MonitorCrossRefID MonitorStart(DeviceObject device)
        {
            return new MonitorStartArgument(device, ch).StartMonitor();
        }

        public bool StopMonitor(MonitorCrossRefID monitorCrossRefID)
        {
            return new MonitorStopArgument(monitorCrossRefID, ch).StopMonitor();
        }

        /// <summary>
        /// States of every device of a kind; null when the request failed.
        /// </summary>
        public List<SolbetorDeviceStateEntry> SolbetorGetSystemDataDeviceStates(SolbetorOtherDevice otherDevice)
        {
            SolbetorGetSystemData request = new SolbetorGetSystemData(otherDevice, ch);
            return request.Send() ? request.solbetorDeviceStateList : null;
        }

        /// <summary>
        /// State of one device; null when the request failed.
        /// </summary>
        public List<SolbetorDeviceStateEntry> SolbetorGetSystemDataDeviceStates(DeviceObject device)
        {
            SolbetorGetSystemData request = new SolbetorGetSystemData(device, true, ch);
            return request.Send() ? request.solbetorDeviceStateList : null;
        }

        public System.DateTime SolbetorGetSystemDataSystemTime()
        {
            SolbetorGetSystemData request = new SolbetorGetSystemData(Solbetor_systemData.systemTime, ch);
            request.Send();
            return request.systemTime;
        }

        public string SolbetorGetSystemDataRegionCode()
        {
            SolbetorGetSystemData request = new SolbetorGetSystemData(Solbetor_systemData.regionCode, ch);
            request.Send();
            return request.regionCode;
        }
    }
}
