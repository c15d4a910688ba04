/*
 * Connects the service to the PBX over CSTA, retries the connection, and then starts one station
 * monitor for each active call manager. CstaConnect picks the first-start, reconnect or rebuild
 * path from the runtime type of its argument. Each path goes through the retry loop in
 * ConnectPbxHandler and, on success, SetupCstaHandlers, which wires the health event to
 * core.RestartPbxWorker, starts monitors and records the clock offset. The monitor list and
 * sync-data list are static and shared by every PBXWorker instance, while the attempts counter
 * belongs to each instance and is used up across calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LaNet.TCP.TcpConsole;
using GlobalTypes;
using GlobalTypes.AppData;
using GlobalTypes.Integration;
using CSTAHandler;
using CSTAHandler.SolbetorSpecificPrivateData;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;
using GlobalTypes.Configurations.AppSettings;
using LaNet.ExtendedTypes;
using System.Threading;
using CallManager;

namespace SyroNix
{
    /// <summary>
    /// Class for connection with PBX and creation/monitoring of call managers
    /// </summary>
    public class PBXWorker
    {
        /// <summary>
        /// application settings
        /// </summary>
        public Settings settings;

        /// <summary>
        /// core object
        /// </summary>
        public Core core;

        /// <summary>
        /// object for connection with PBX
        /// </summary>
        public PBXHandler pbxHandler;

        /// <summary>
        /// object for receiving CSTA events
        /// </summary>
        public CSTAEventsHandler cstaEventsHandler;

        /// <summary>
        /// processor of call messages
        /// </summary>
        public CallMessagesProcessor callMessagesProcessor;

        /// <summary>
        /// CSTA Connection result
        /// </summary>
        private ConnectionResult cResult;

        /// <summary>
        /// Thread-safe list for CSTA sync-data received from PBX
        /// </summary>
        public static BlockingList<CstaSynchroData> synchroDatas;

        /// <summary>
        /// port for connection with PBX in MUX mode
        /// </summary>
        private string muxPort = string.Empty;

        /// <summary>
        /// number of PBX connection attempts
        /// </summary>
        private int attempts = 20;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">application settings</param>
        /// <param name="core">core object</param>
        /// <param name="fromManager">makes a single connection attempt</param>
        public PBXWorker(Settings settings, Core core, bool fromManager = false)
        {            
            this.settings = settings;
            this.core = core;
            this.callMessagesProcessor = new CallMessagesProcessor(core);
            // synchroDatas is static, so each new worker replaces the list that any earlier worker
            // was using.
            synchroDatas = new BlockingList<CstaSynchroData>();
            // A worker created from the manager gets a single connection attempt instead of 20.
            if (fromManager) attempts = 1;
        }

        /// <summary>
        /// check connection to pbx without saving
        /// </summary>
        /// <param name="ip">PBX ip</param>
        /// <param name="port">PBX port</param>
        /// <returns></returns>
        public string CheckPbxConnection(string ip, int port)
        {
            // The pbxHandler field is replaced by a handler for the given endpoint, and that
            // handler is closed again before returning.
            pbxHandler = new PBXHandler(ip, port);
            // justCheck makes one Connect call with no retries and leaves the attempts counter
            // alone; the result comes back as its enum name.
            string result = ConnectPbxHandler(true).ToString();
            pbxHandler.ch?.Close();
            pbxHandler.Close();
            return result;
        }



        /// <summary>
        /// Connects to PBX. All in one
        /// </summary>
        public void CstaConnect(object type)
        {
            // The runtime type of the argument picks the path: bool is the first start, string is
            // a reconnect over the existing handler, and anything else, including null, rebuilds
            // the handler first.
            if (type is bool)
            {
                // is first    
                SetupPbxHandler();
                // A failure on first start is only reported and logged, with CstaReady set to
                // "NoPBX"; unlike the other two paths, this one does not retry further.
                if (ConnectPbxHandler() == ConnectionResult.CSTA_CONNECTED)
                {

                    if (pbxHandler.IsConnected)
                    {
                        // The value 20 - attempts is the number of failed tries before success,
                        // because attempts drops by one per failure; for example, 17 left means 3
                        // failures.
                        FullLog.LogEvent("PBX at " + settings.SrvIP + ":" + settings.SrvPort + " connection result:", cResult + " after " + (20 - attempts) + " unsuccessful attempts.");
                        TcpConsole.WriteLine("Started in the single mode\r\n");

                        SetupCstaHandlers();
                    }
                }
                else
                {
                    TcpConsole.WriteLine("Cannot connect to PBX at this endpoint: " + settings.SrvIP + ":" + settings.SrvPort + ". " + cResult);
                    RegistrationData.CstaReady = "NoPBX";
                    FullLog.LogEvent("PBX at " + settings.SrvIP + ":" + settings.SrvPort + " connection result:", cResult + " after " + (20 - attempts) + " unsuccessful attempts.");
                }
                TcpConsole.WriteLine(cResult.ToString());

            }
            else if (type is string)
            {
                // is reconnect
                reconnect:
                TcpConsole.WriteLine("Trying to reconnect to PBX... ");
                // This path reuses the current pbxHandler and does not call SetupPbxHandler.
                if (ConnectPbxHandler() == ConnectionResult.CSTA_CONNECTED)
                {
                    if (pbxHandler.IsConnected)
                    {
                        FullLog.LogEvent("PBX at " + settings.SrvIP + ":" + settings.SrvPort + " reconnection result:", cResult + " after " + (20 - attempts) + " unsuccessful attempts.");

                        // The previous events handler has its handlers removed before
                        // SetupCstaHandlers creates a new one.
                        if (cstaEventsHandler != null)
                        {
                            cstaEventsHandler.RemoveHandlers();
                            DeactivateCstaHealthHandlers();
                        }

                        SetupCstaHandlers();
                    }
                }
                else
                {
                    TcpConsole.WriteLine("Cannot reconnect to PBX at this endpoint: " + settings.SrvIP + ":" + settings.SrvPort + ". " + cResult);
                    RegistrationData.CstaReady = "NoPBX";
                    FullLog.LogEvent("PBX at " + settings.SrvIP + ":" + settings.SrvPort + " reconnection result:", cResult + " after " + (20 - attempts) + " unsuccessful attempts.");
                    // The counter is reset before repeating so the next round gets a full 20
                    // tries; the rounds repeat with no limit until the PBX answers, each round
                    // taking up to 20 sleeps.
                    attempts = 20;
                    goto reconnect;
                }
             }
            else
            {
                //is recreate pbx handler
                SetupPbxHandler();
                if (ConnectPbxHandler() == ConnectionResult.CSTA_CONNECTED)
                {
                    if (pbxHandler.IsConnected)
                    {
                        FullLog.LogEvent("PBX at " + settings.SrvIP + ":" + settings.SrvPort + " connection result:", cResult + " after " + (20 - attempts) + " unsuccessful attempts.");
                        TcpConsole.WriteLine("Started in the single mode\r\n");

                        SetupCstaHandlers();
                    }
                }
                else
                {
                    TcpConsole.WriteLine("Cannot connect to PBX at this endpoint: " + settings.SrvIP + ":" + settings.SrvPort + ". " + cResult);
                    RegistrationData.CstaReady = "NoPBX"; 
                    FullLog.LogEvent("PBX at " + settings.SrvIP + ":" + settings.SrvPort + " connection result:", cResult + " after " + (20 - attempts) + " unsuccessful attempts.");
                    // After a failed rebuild the counter is restored and the call moves to the
                    // string path, which loops until the PBX answers; the "125" text matters only
                    // because it is a string.
                    attempts = 20;
                    CstaConnect("125");
                }
                TcpConsole.WriteLine(cResult.ToString());
            }
        }

        /// <summary>
        /// setup instance of pbx handler
        /// </summary>
        private void SetupPbxHandler()
        {
            // muxPort starts empty, so the single-mode handler is built unless muxPort holds a
            // port number, which Convert.ToInt32 must be able to parse.
            if (string.IsNullOrEmpty(muxPort))
            {
                TcpConsole.WriteLine("Starting in the single mode...\r\n");
                pbxHandler = new PBXHandler(settings.SrvIP, settings.SrvPort);
            }
            else
            {
                TcpConsole.WriteLine("Starting in the MUX mode...\r\n");
                pbxHandler = new PBXHandler(settings.SrvIP, settings.SrvPort, Convert.ToInt32(muxPort));
            }
        }

        /// <summary>
        /// makes specified number of attempts to connect to pbx 
        /// </summary>
        /// <returns></returns>
        private ConnectionResult ConnectPbxHandler(bool justCheck = false)
        {
            // cResult starts at CSTA_XML_CSTA_PARSER, and that value is returned when no attempts
            // are left.
            cResult = ConnectionResult.CSTA_XML_CSTA_PARSER;

            if (justCheck)
            {
                // The check result is returned directly and is not stored in cResult.
                return pbxHandler.Connect();
            }

            // The delay between tries is 500 ms until a known failure sets another value, which
            // then carries over to later failures in the same call. A connection reset sleeps 5000
            // ms, a refusal 200 ms and a timeout 1000 ms.
            int timeout = 500;

            // attempts is not restored on success, so a later call only gets the tries left over;
            // callers reset it to 20 only after a failed round.
            while (attempts > 0)
            {

                cResult = pbxHandler.Connect();

                if (cResult != ConnectionResult.CSTA_CONNECTED)
                {
                    if (cResult == ConnectionResult.CSTA_CONNRESET) timeout = 5000;
                    if (cResult == ConnectionResult.CSTA_WSAECONNREFUSED) timeout = 200;
                    if (cResult == ConnectionResult.CSTA_TIMEOUT_ERROR) timeout = 1000;
                    // Only the 1st and 10th failures are logged: at attempts 20 and 11, the count
                    // 20 - attempts + 1 gives 1 and 10.
                    if (attempts == 20 || attempts == 11)
                        FullLog.LogEvent("Cannot connect to PBX at this endpoint: " + settings.SrvIP + ":" + settings.SrvPort + " after " + (20 - attempts + 1) + " attempts.");
                    attempts--;
                    // The channel is closed after each failed try, before the next Connect.
                    pbxHandler.ch.Close();
                    TcpConsole.WriteLine(DateTime.Now.ToString() + "\r\n" + "PBX at " + settings.SrvIP + ":" + settings.SrvPort + " Connection Result: " + cResult + "\r\n");

                     Thread.Sleep(timeout);
                }
                else
                {
                    break;
                }
            }

            return cResult;
        }

        /// <summary>
        /// setups instance of cstaeventshandler
        /// </summary>
        private void SetupCstaHandlers()
        {
            cstaEventsHandler = new CSTAEventsHandler(this);

            CstaStatus.IsCstaConnected = true;
            // Health problems reported by the events handler restart the worker through
            // core.RestartPbxWorker; Close removes this subscription.
            cstaEventsHandler.EventCstaHealthProblem += core.RestartPbxWorker;

            List<SolbetorDeviceStateEntry> cstaDevices = pbxHandler.SolbetorGetSystemDataDeviceStates(SolbetorOtherDevice.Undefined);

            ActivateCstaHealthHandlers();
            StartStopMonitor tempMonitor = new StartStopMonitor();
            // Monitors are started only when MOList is empty, so a reconnect that still has
            // monitors listed keeps them. Each StartStation call runs on its own thread, so the
            // list fills after this method returns.
            if (MOList.Count == 0 && core.ActiveCallManagers != null)
            {
                foreach (CallManager.CallManager stn in core.ActiveCallManagers)
                {
                    tempMonitor.StartStation(stn.sipAccount.Ext, this);
                }
            }

            DateTime pbxTime = pbxHandler.SolbetorGetSystemDataSystemTime();
            // This is the offset of local time from PBX time: if the local clock is 5 s ahead of
            // the PBX, timeDelta is +5 s.
            RegistrationData.timeDelta = DateTime.Now - pbxTime;
        }

        /// <summary>
        /// Activate CSTA Helath Event Handlers
        /// </summary>
        private void ActivateCstaHealthHandlers()
        {
        }

        /// <summary>
        /// Deactivate CSTA Helath Event Handlers
        /// </summary>
        public void DeactivateCstaHealthHandlers()
        {
        }

        void GlobalEvents_EventAddNotifierToMOL_Request(string device)
        {

        }

        /// <summary>
        /// set new state to MonitorObjectList
        /// </summary>
        /// <param name="mcrid"></param>
        /// <param name="state"></param>
        public static void UpdateMolDeviceState(string mcrid, string state)
        {
            // Only the first monitor with a matching cross-reference string is updated, and an
            // unknown id changes nothing.
            foreach (MonitorObject mo in MOList)
            {
                if (mo.monitorCrossRefID.MonitorCrossRefString == mcrid)
                {
                    mo.state = state;
                    return;
                }
            }
        }

        /// <summary>
        /// restarts stations monitor
        /// </summary>
        public void RestartMonitor()
        {
            StartStopMonitor tempMonitor = new StartStopMonitor();

            // Each listed monitor is stopped on the PBX before the list is cleared. Because MOList
            // is empty after Clear, the duplicate check in StartStation lets every active
            // extension through again.
            if (MOList.Count != 0)
            {
                foreach (MonitorObject station in MOList)
                {
                    tempMonitor.StopMonitor(station.monitorCrossRefID, this);
                }
            }

            MOList.Clear();
            if (core.ActiveCallManagers != null)
            {
                foreach (CallManager.CallManager stn in core.ActiveCallManagers)
                {
                    tempMonitor.StartStation(stn.sipAccount.Ext, this);
                }
            }
        }

        /// <summary>
        /// performs request to Watchdog timer
        /// </summary>
        public void WatchdogRequest()
        {
            // Sends a region-code system-data request over the current PBX connection, so
            // pbxHandler must already be set.
            string region = pbxHandler.SolbetorGetSystemDataRegionCode();
        }

        /// <summary>
        /// Thread-safe list of monitored stations
        /// </summary>
        public static BlockingList<MonitorObject> MOList = new BlockingList<MonitorObject>();

        /// <summary>
        /// close all
        /// </summary>
        public void Close()
        {
            // The health subscription is removed before the handlers are torn down and the
            // connection closed. Each step skips a null object, so Close may be called before any
            // connection exists.
            if (cstaEventsHandler != null)
                cstaEventsHandler.EventCstaHealthProblem -= core.RestartPbxWorker;
            cstaEventsHandler?.RemoveHandlers();
            pbxHandler?.Close();
        }
    }
}
