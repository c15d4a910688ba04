using GlobalTypes;
using CSTAHandler;
using System.Threading;
using System.Collections.Generic;
using CSTAHandler.SolbetorSpecificPrivateData;
using System.Linq;
using TcpConsole = LaNet.TCP.TcpConsole;

namespace SyroNix
{
    /// <summary>
    /// Class for creation and removal of monitors
    /// </summary>
    public class StartStopMonitor
    {
        private static readonly HashSet<string> pendingDevices = new HashSet<string>();
        /// <summary>
        /// starts monitoring for specified device
        /// </summary>
        /// <param name="device">string with device number</param>
        /// <param name="core">pbx worker, or other class witch has pbxhandler in it</param>
        public void StartStation(string device, PBXWorker core)
        {
            // The duplicate check runs before the thread starts and the entry is added only when
            // the thread finishes, so the device is held as pending while its thread runs.
            bool claimed;
            lock (pendingDevices)
            {
                claimed = !CheckDeviceIsInList(device) && pendingDevices.Add(device);
            }
            if (claimed)
            {
                // Each station starts on its own background thread, so the caller does not wait on
                // the PBX round trips and entries reach MOList in no fixed order.
                Thread monitorThread = new Thread(delegate ()
                {
                    try
                    {

                    MonitorCrossRefID Mcrid = core.pbxHandler.MonitorStart(new DeviceObject(device));

                    if (Mcrid == null)
                    {
                        return;
                    }

                    // The device-state reply is filtered to the exact number because the query may
                    // return more than one entry.
                    var dev = core.pbxHandler.SolbetorGetSystemDataDeviceStates(new DeviceObject(device))?.FirstOrDefault(s => s.Number == device.ToString());

                    // When no state entry is found, the monitor already started on the PBX is not
                    // added to MOList, so it is stopped again.
                    if (dev == null)
                    {
                        core.pbxHandler.StopMonitor(Mcrid);
                        return;
                    }

                    if (Mcrid != null)
                    {
                        MonitorObject tempMon = new MonitorObject
                        {
                            deviceCategory = DeviceCategory.STATION,
                            DirectoryNumber = dev.Number,
                            monitorCrossRefID = Mcrid,
                            state = dev.DeviceState.ToString(),
                            location = dev.LocationId,
                            DeviceID = dev.deviceID
                        };
                        // The monitor is recorded only after both the start and the state query
                        // succeed.
                        PBXWorker.MOList.Add(tempMon);
                        TcpConsole.TcpConsole.WriteLine("Station Monitor started for " + tempMon.DirectoryNumber + "(" + tempMon.monitorCrossRefID.MonitorCrossRefString + ")");
                       FullLog.LogEvent("\nStation Monitor started for " + tempMon.DirectoryNumber + "(" + tempMon.monitorCrossRefID.MonitorCrossRefString + ")");
                    }
                    else
                    {
                        TcpConsole.TcpConsole.WriteLine("Couldn't start Station Monitor for " + device);
                        FullLog.LogEvent("\nCouldn't start Station Monitor for " + device);
                    }
                    }
                    finally
                    {
                        lock (pendingDevices)
                        {
                            pendingDevices.Remove(device);
                        }
                    }
                });
                // As a background thread it does not keep the process alive when the service
                // stops.
                monitorThread.IsBackground = true;
                monitorThread.Start();
            }
            else
            {
                // MonitorObject is already in list
            }
        }

        /// <summary>
        /// stop monitor
        /// </summary>
        /// <param name="MCRid">Monitor cross reffirence id</param>
        /// <param name="core"></param>
        public void StopMonitor(MonitorCrossRefID MCRid, PBXWorker core)
        {
            // Only the PBX-side monitor is stopped; the caller must take the entry out of MOList
            // itself.
            core.pbxHandler.StopMonitor(MCRid);
          
        }

        /// <summary>
        /// check is device being monitored (in list off monitors)
        /// </summary>
        /// <param name="device">device number</param>
        /// <returns></returns>
        public bool CheckDeviceIsInList(string device)
        {
            foreach (MonitorObject mObj in PBXWorker.MOList)
            {
                // Devices are matched by exact string equality with the directory number, so
                // leading zeros or spaces make a difference.
                if (device == mObj.DirectoryNumber.ToString())
                {
                    return true;
                }
            }

            return false;
        }
    }

}
