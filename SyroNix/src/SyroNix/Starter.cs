/*
 * Entry point that runs the program either as the SyroNixsvc Windows service or, when command-line
 * arguments are given, directly as a console application. Both paths end in Initialize, which
 * creates an Initialization object and then the static Core. In service mode this happens in
 * OnStart rather than in the constructor. OnStop and OnShutdown dispose the core, and OnStop uses
 * Initialization.ExitCode to decide whether to exit the process, run the base stop, or only log.
 */
using System;
using System.ServiceProcess;
using LaNet.TCP.TcpConsole;
using GlobalTypes;
using GlobalTypes.AppData;
using System.Diagnostics;
using System.Text;

namespace SyroNix
{
    /// <summary>
    /// A Microsoft Windows service class.
    /// </summary>
    public class Starter : ServiceBase
    {
        
        /// <summary>
        /// Static console field, which OnStop sets to null.
        /// </summary>
        public static TcpConsole tcpConsole;
        /// <summary>
        /// main object
        /// </summary>
        public static Core xCore;

        /// <summary>
        /// services to run
        /// </summary>
        public static ServiceBase[] ServicesToRun;

     
        /// <summary>
        /// With no arguments the process runs under the service control manager. Any argument
        /// selects console mode, where the constructor does all the work and Run is never called.
        /// </summary>
        static void Main(string[] args)
        {
            
            if (args.Length < 1)
            {
                ServicesToRun = new ServiceBase[] { new Starter(null, true) };
                Run(ServicesToRun);
            }
            else
            {
                // args present. is console mode
                Starter svc = new Starter(args, false);
            }
        }    

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="args">console mode args</param>
        /// <param name="service">is service start</param>
        public Starter(string[] args, bool service)
        {
           // Only service properties and the event source are set here; Core is not created until
           // the service manager calls OnStart.
           if (service)
            {
                ServiceName = "SyroNixsvc";
                EventLog.Source = "SyroNixsvc";
                EventLog.Log = "Application";
                CanHandlePowerEvent = true;
                CanHandleSessionChangeEvent = true;
                CanPauseAndContinue = false;
                CanShutdown = true;
                CanStop = true;

                // create the event source in the Application log if it does not exist yet
                if (!EventLog.SourceExists("SyroNixsvc")) 
                    EventLog.CreateEventSource("SyroNixsvc", "Application");

                EventLog.WriteEntry("Starting SyroNix service...");
                RegistrationData.IsService = true;
            }
            else
            {
                Initialize(args, false, false);
                
            }

            }


        /// <summary>
        /// Only the service path with activation passes args[0] to Core as the key; every other
        /// path gives Core an empty key.
        /// </summary>
        private void Initialize(string[] args, bool isService, bool activation)
        {
           if (isService)
            {
                if (activation)
                {
                    AddLog("Activation key validated.", 0, EventLogEntryType.Information);
                    Initialization init = new Initialization(this);
                    xCore = new Core(args[0], false, true);                    
                }
                else
                {
                    Initialization init = new Initialization(this);
                    xCore = new Core("", false, false);
                }
            }
            else
            {
                // Console mode keeps the first argument and, only when exactly two are given, the
                // second; further arguments are ignored.
                RegistrationData.IsService = false;
                RegistrationData.startArg0 = args[0];
                if (args.Length == 2)
                {
                    RegistrationData.startArg1 = args[1];
                }

                // Initialization is constructed before Core in every path.
                Initialization init = new Initialization(this);
                Console.InputEncoding = System.Text.Encoding.UTF8;
                xCore = new Core("", false, false);
            }
        }

     
        /// <summary>
        /// service start event
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            try
            {
                // OnStart receives the service start parameters, not Main's arguments. A first
                // argument that CheckArgumentIsKey rejects still leads to a start without a key.
                if (args.Length < 1)
                {
                    AddLog("Service Starting... No Args. ", 0, EventLogEntryType.Information);                   
                    Initialize(null, true, false);
                }
                else
                {
                    AddLog("Service Starting... Args: " + args[0], 0, EventLogEntryType.Information);
                    Initialize(args, true, Utilities.CheckArgumentIsKey(args[0]));
                }
                
            }
            catch (Exception ex)
            {
                // Any startup error is logged, then the process ends with exit code -1.
                AddLog("Service Starting... Error: " + ex.Message + "\r\n" + ex.StackTrace, 0, EventLogEntryType.Error);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// method from web(outside to start)
        /// </summary>
        public void OnStopOutside()
        {
            OnStop();
        }       

        /// <summary>
        /// service stop event
        /// </summary>
        protected override void OnStop()
        {
             // Exit code 1 is reported as a restart by the named user and ends the process, and 0
             // runs the base stop. Any other code is logged as an error, and neither of those
             // branches runs.
             int exitCode = Initialization.ExitCode;

            xCore?.Dispose();

            string who = exitCode == 1 ? $"User {Initialization.Restarter}" : "System.";
            string message = string.Format("Service exited. Originator: {0} Exit Code: {1}", who, exitCode);

            // Nothing is written in console mode, because StaticAddLog needs ServicesToRun, which
            // is set only for the service.
            StaticAddLog
               (
                   message, 0,
                   (exitCode == 0 || exitCode == 1) ? EventLogEntryType.Information : EventLogEntryType.Error,
                   ServicesToRun
               );

            tcpConsole = null;
            if (exitCode == 1)
            {
                System.Environment.Exit(exitCode);                
            }
            if (exitCode == 0)
            {
                base.OnStop();
            }
        }


        /// <summary>
        /// debug
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// debug
        /// </summary>
        protected override void OnContinue()
        {
            base.OnContinue();
        }

        /// <summary>
        /// debug
        /// </summary>
        protected override void OnShutdown()
        {
            // Core is disposed before the base shutdown handling runs.
            xCore.Dispose();
            base.OnShutdown();
        }

        /// <summary>
        /// debug
        /// </summary>
        /// <param name="command"></param>
        protected override void OnCustomCommand(int command)
        {

            base.OnCustomCommand(command);
        }

        /// <summary>
        /// debug
        /// </summary>
        /// <param name="powerStatus"></param>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// debug
        /// </summary>
        /// <param name="changeDescription"></param>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// add log to windows event viewer
        /// </summary>
        /// <param name="log">log string</param>
        /// <param name="eventID">event id</param>
        /// <param name="logEntryType">log entry type</param>
        public void AddLog(string log, int eventID, EventLogEntryType logEntryType)
        {
            // Any failure, such as lacking the rights to create an event source, is swallowed so
            // that logging never stops startup.
            try
            {
                if (!EventLog.SourceExists("DorverexBxSvc"))
                {
                    EventLog.CreateEventSource("DorverexBxSvc", "Application");
                }
                EventLog.WriteEntry(log, logEntryType, eventID);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// add log to windows event viewer (static)
        /// </summary>
        /// <param name="log">log string</param>
        /// <param name="eventID">event id</param>
        /// <param name="logEntryType">log entry type</param>
        public static void StaticAddLog(string log, int eventID, EventLogEntryType logEntryType, ServiceBase[] service)
        {
            if (service != null)
            {
                try
                {
                    if (!EventLog.SourceExists("SyroNixsvc"))
                    {
                        EventLog.CreateEventSource("SyroNixsvc", "Application");
                    }
                    // Writes through the EventLog of the first service in the array.
                    service[0].EventLog.WriteEntry(log, logEntryType, eventID);
                }
                catch (Exception ex)
                { }
            }
        }
    }
}
