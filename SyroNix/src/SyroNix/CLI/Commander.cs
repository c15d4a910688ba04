/*
 * Runs the operator command line for the call manager service. Command takes one typed line and
 * normalises it. If the shared Commands scheme contains the line, Command runs the matching case
 * of one large switch. Most cases read more input through LaNet's TcpConsole, act on the Core
 * passed in (its ActiveCallManagers list, QueueItems, queueManager and settings) or on static
 * application data, and print results through the same console. The DEMO case starts the static
 * checkTimer; its CheckTimer_Elapsed handler counts down demoAttempts and reads settings through
 * tcore, the Core kept from the latest Command call. MakeSignal serves the S0 to S3 cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using System.IO;
using System.Text;
using System.Collections.Concurrent;

using System.Net.Sockets;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using SIPSorcery.Sys;


using GlobalTypes.Interaction;
using GlobalTypes.IVR;
using GlobalTypes;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Call;
using GlobalTypes.DB;
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using GlobalTypes.Integration;
using GlobalTypes.Log;
using GlobalTypes.TTS;

using lcra;
using log4net;
using NAudio;
using Newtonsoft.Json;
using Wave = NAudio.Wave;
using LaNet.TCP.TcpConsole;
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;

using CallManager;
using CallManager.IVR;
using CallManager.Signaling;

namespace SyroNix.CLI
{
    ///Class that realizes command line interface to work with Call Manager
    class Commander
    {
        /// <summary>
        /// Data structure that contains scheme of commands(case insensitive)
        /// </summary>
        public static Commands commands = new Commands();



        /// <summary>
        /// Demo-mode countdown timer, shared by every Command call. The DEMO case creates it with a
        /// 6000 ms interval and AutoReset on. CheckTimer_Elapsed sets it back to null when the
        /// countdown ends, so the next DEMO builds a new timer instead of restarting a disposed
        /// one.
        /// </summary>
        public static System.Timers.Timer checkTimer;

        /// <summary>
        /// Ticks of checkTimer left before demo features are disabled. DEMO resets it to 600. With
        /// the 6000 ms interval, the handler decrements it on 600 ticks and disables on the 601st,
        /// so a demo lasts about 601 × 6 s = 3606 s, roughly one hour.
        /// </summary>
        public static int demoAttempts = 600;


        /// <summary>
        /// Core from the most recent Command call. It is kept because the timer handler gets no
        /// Core argument and still needs its settings.
        /// </summary>
        private static Core tcore;

        /// <summary>
        /// Method that handles entered commands and processes it
        /// </summary>
        /// <param name="console_cmd"></param>
        /// <returns></returns>
        public static bool Command(string console_cmd, Core core)
        {
            // Result flag. It stays false for input outside the command scheme and becomes true
            // once the input is recognised. Only the default branch sets it back to false, so
            // every named case reports true even when its own input prompt was rejected.
            bool return_res = false;

            // Core is stored before any dispatch. This way CheckTimer_Elapsed, which may fire long
            // after the DEMO call returned, always sees the Core from the latest command.
            tcore = core;

            // Matching ignores case because the input is upper-cased. Only trailing spaces are
            // trimmed, so 'help  ' matches HELP but ' help' with a leading space does not. A null
            // argument throws here, before any lookup.
            string consoleCmd = console_cmd.ToUpper().TrimEnd(' ');

            // Only input the Commands scheme reports as contained reaches the switch; anything
            // else returns false with no output. The repeated ToUpper and TrimEnd produce the same
            // string as consoleCmd.
            if (commands.commands.Contains(consoleCmd.ToUpper().TrimEnd(' ')))
            {
                return_res = true;

                switch (consoleCmd)
                {
                    #region [Program basic commands]
                        // QUIT and EXIT do nothing in this method. They still return true because
                        // they passed the scheme check, so the caller sees them as recognised.
                        case "QUIT":
                        break;
                        case "EXIT":
                        break;
                        // Each scheme entry is printed as its first ':'-separated segment padded
                        // to 30 columns, followed by the second segment if there is one. For
                        // example, an entry 'CALL:start a call' prints 'CALL', 26 spaces, then
                        // 'start a call'. In service mode an extra CRLF ends each line.
                        case "-?":
                            foreach (string command in commands.commands)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(command.Split(':')[0].PadRight(30, ' ') + ((command.Split(':').Length > 1) ? command.Split(':')[1] : string.Empty) + (GlobalTypes.AppData.RegistrationData.IsService ? "\r\n" : ""));
                            }
                            break;
                        // HELP prints exactly the same listing as -?.
                        case "HELP":
                            foreach (string command in commands.commands)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(command.Split(':')[0].PadRight(30, ' ') + ((command.Split(':').Length > 1) ? command.Split(':')[1] : string.Empty) + (GlobalTypes.AppData.RegistrationData.IsService ? "\r\n" : ""));
                            }
                            break;
                        // Lists the static Core.ocm_SIP_Accounts collection rather than
                        // core.ActiveCallManagers, so accounts without a running manager appear
                        // too. Write is used, so entries are separated only by whatever line
                        // breaks each Description contains.
                        case "ACCOUNTS":
                            foreach (SipAccount account in Core.ocm_SIP_Accounts)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write(account.Description);
                            }
                        break;
                        // Passes int.MaxValue to SetActiveCallManagers and prints the count it
                        // returns. QUEUE OPEN uses the same argument; SCENARIO TEST passes 1 to
                        // the same method.
                        case "ACTIVATE CM":
                            return_res = true;
                            string actResult = "Number of CM activated: ";
                            int activated = core.SetActiveCallManagers(int.MaxValue);
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(actResult + activated.ToString());                            
                        break;
                        // The numbers printed come from IndexOf on ActiveCallManagers. These are
                        // the same indexes that CALL, CALL BYE, UNREGISTER and the other account
                        // prompts accept. When the list is empty, the message is printed and the
                        // loop then runs zero times.
                        case "ACTIVE CM":
                        if(core.ActiveCallManagers.Count == 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No active call managers.");
                        }
                        foreach(CallManager.CallManager cm in core.ActiveCallManagers)
                        {
                            // A null slot is reported as disposed instead of being dereferenced.
                            // IndexOf(null) returns the first null slot, so several null entries
                            // all show that same number.
                            if(cm != null)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nNr: " + core.ActiveCallManagers.IndexOf(cm).ToString() + "\r\n" + cm.accountName + "\r\n" + cm.AccountID.ToString()
                            + "\r\n Is free: "+ cm.IsFree.ToString() 
                            + "\r\n Is Synchro Required: " + cm.IsSyncroRequired.ToString()
                            + "\r\n Ext: " + cm.sipAccount.Ext
                            + "\r\n Sip Client registered: " + cm.sipAccount.RegisterState.ToString());
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nNr: " + core.ActiveCallManagers.IndexOf(cm).ToString() + " Call Manager disposed.");
                            }
                        }
                        break;
                        // Variant of ACTIVE CM that shows details only for managers whose SIP
                        // account is Registered. Every other entry, including a live manager that
                        // is not registered, goes to the else branch and is printed with the
                        // 'disposed' text.
                        case "ACTIVE CM -R":
                        if (core.ActiveCallManagers.Count == 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No active call managers.");
                        }
                        foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                        {
                                if (cm != null && cm.sipAccount.RegisterState == RegisterStates.Registered)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nNr: " + core.ActiveCallManagers.IndexOf(cm).ToString() + "\r\n" + cm.accountName + "\r\n" + cm.AccountID.ToString()
                            +           "\r\n Ext: " + cm.sipAccount.Ext
                            + "\r\n Sip Client registered: " + cm.sipAccount.RegisterState.ToString());
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nNr: " + core.ActiveCallManagers.IndexOf(cm).ToString() + " Call Manager disposed.");
                            }
                        }
                        break;
                        // The list shows only managers in Connected or OnHold state. The number
                        // typed, however, indexes the whole ActiveCallManagers list, so any
                        // in-range index is accepted.
                        case "CALL BYE":
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            if (administratorInterfaceAccount.callState == CallStates.Connected
                               || administratorInterfaceAccount.callState == CallStates.OnHold)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                            }
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callByeNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int callByeNum1 = -1;
                        // A TryParse failure prints 'Incorrect Number!'. A number that parses but
                        // lies outside 0 to Count-1 does nothing and prints nothing. The other
                        // account prompts in this switch follow the same pattern.
                        if (int.TryParse(callByeNum, out callByeNum1))
                        {
                            if (callByeNum1 >= 0 && callByeNum1 < core.ActiveCallManagers.Count)
                            {
                                // Bye gets the manager's own AccountID. The next line sets
                                // callState to Closed locally as soon as the request is made,
                                // without waiting for a reply.
                                core.ActiveCallManagers[callByeNum1].Bye(core.ActiveCallManagers[callByeNum1].AccountID);
                                core.ActiveCallManagers[callByeNum1].callState = CallStates.Closed;
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }

                        break;
                        // Lists every active manager, then asks for a destination only after a
                        // valid index. The destination string is passed to Call unchecked, so an
                        // empty line is sent as an empty destination.
                        case "CALL":
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int callNum1 = -1;
                        if (int.TryParse(callNum, out callNum1))
                        {
                            if (callNum1 >= 0 && callNum1 < core.ActiveCallManagers.Count)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter destination number:");
                                string destinationNumber = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                if (core.ActiveCallManagers.Count > 0)
                                {
                                    // Call is started and callState is set to HandShaking straight
                                    // away. CALL CANCEL later lists the manager by this state.
                                    core.ActiveCallManagers[callNum1].Call(destinationNumber);
                                    core.ActiveCallManagers[callNum1].callState = CallStates.HandShaking;
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No activated Call managers yet!");
                                }
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }
                        break;
                        // Mirror of CALL BYE for calls not yet answered. The list filters Ringing
                        // and HandShaking managers, but any in-range index is accepted.
                        case "CALL CANCEL":
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            if (administratorInterfaceAccount.callState == CallStates.Ringing
                               || administratorInterfaceAccount.callState == CallStates.HandShaking)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                            }
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callCancalNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int callCancelNum1 = -1;
                        if (int.TryParse(callCancalNum, out callCancelNum1))
                        {
                            if (callCancelNum1 >= 0 && callCancelNum1 < core.ActiveCallManagers.Count)
                            {
                                // CancelCall gets the manager's own AccountID, and callState is
                                // forced to Closed locally right after the request.
                                core.ActiveCallManagers[callCancelNum1].CancelCall(core.ActiveCallManagers[callCancelNum1].AccountID);
                                core.ActiveCallManagers[callCancelNum1].callState = CallStates.Closed;
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }

                        break;
                        // HoldCall takes no arguments, and this case leaves callState untouched.
                        case "CALL HOLD":
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callHoldNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int callHoldRes = -1;
                        if (int.TryParse(callHoldNum, out callHoldRes))
                        {
                            if (callHoldRes >= 0 && callHoldRes < core.ActiveCallManagers.Count)
                            {
                                if (core.ActiveCallManagers.Count > 0)
                                {
                                    core.ActiveCallManagers[callHoldRes].HoldCall();
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No activated Call managers yet!");
                                }
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }
                        break;
                        // Same prompts as CALL. The destination goes to Refer, and the manager is
                        // then marked HandShaking like a new outgoing call.
                        case "CALL REFER":
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callReferNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int callReferRes = -1;
                        if (int.TryParse(callReferNum, out callReferRes))
                        {
                            if (callReferRes >= 0 && callReferRes < core.ActiveCallManagers.Count)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter destination number:");
                                string destinationNumber = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                if (core.ActiveCallManagers.Count > 0)
                                {
                                    core.ActiveCallManagers[callReferRes].Refer(destinationNumber);
                                    core.ActiveCallManagers[callReferRes].callState = CallStates.HandShaking;
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No activated Call managers yet!");
                                }
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }
                        break;
                        // Same flow as CALL HOLD, calling UnholdCall on the chosen manager.
                        case "CALL UNHOLD":
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callUnholdNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int callUnholdRes = -1;
                        if (int.TryParse(callUnholdNum, out callUnholdRes))
                        {
                            if (callUnholdRes >= 0 && callUnholdRes < core.ActiveCallManagers.Count)
                            {
                                if (core.ActiveCallManagers.Count > 0)
                                {
                                    core.ActiveCallManagers[callUnholdRes].UnholdCall();
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No activated Call managers yet!");
                                }
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }
                        break;
                        // Prints core.cControllerState through ToString.
                        case "BRALERIO STATE":
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Bralerio Contact Center connection state: " + core.cControllerState.ToString());
                        break;
                        // Writes template.csv to the current working directory, overwriting any
                        // existing file. Encoding.UTF8 makes StreamWriter emit a byte order mark.
                        case "CSV MAKE TEMPLATE":
                            CsvWorker csvworker = new CsvWorker(core.settings);
                            // The header row comes from CsvWorker.SetHeaders. It and the sample
                            // row below are joined with the same CsvWorker.ciSeparator, so the
                            // template always matches the separator the importer is built with.
                            string headers = string.Join(CsvWorker.ciSeparator.ToString(), CsvWorker.SetHeaders());
                            using (StreamWriter writer = new StreamWriter("template.csv", false, Encoding.UTF8))
                            {
                                writer.WriteLine(headers);
                                // The sample row passes 13 values. The last is the current
                                // date-time, formatted by the machine's current culture.
                                writer.WriteLine(string.Join(CsvWorker.ciSeparator.ToString(), "client name", "000000000;000000001", "GROUP A", "0", "V1;V2", "9", "30", "180", "Scenario or sound file(.wav) name", "5", "85", "#", DateTime.Now.ToString()));
                            }
                        break;
                        // Reads a file name and then a delimiter.
                        case "CSV READ":
                            char etp = ',';
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file name:");
                            string csvfileName = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter delimiter(default: [,])");
                            string separator = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            if(!string.IsNullOrEmpty(separator))
                            {
                                // Only the first character of a non-empty delimiter entry is kept,
                                // so ';;' yields ';'. An empty entry leaves the comma default.
                                etp = (char)separator[0];
                            }
                            if (!string.IsNullOrEmpty(csvfileName))
                            {
                                CsvWorker csvworker1 = new CsvWorker(core.settings);
                                // ReadCsv is static and takes only the file name. It runs only
                                // when a name was entered.
                                CsvWorker.ReadCsv(csvfileName);
                            }
                            break;
                        // Order matters here. Calls still being set up are cancelled first, while
                        // the managers are still in the list. Then ResetActiveCallManagers(false)
                        // runs and its count is reported. Only after that is the list cleared.
                        case "DEACTIVATE CM":
                            string deactResult = "Number of CM deactivated: ";
                            foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                            {
                                if (cm.callState == CallStates.HandShaking
                                || cm.callState == CallStates.Ringing)
                                {
                                    // The message reads RunningItem.QueueItemCall.Phone, so a
                                    // manager in HandShaking or Ringing must have a running item
                                    // with a call, or this line throws before CancelCall runs.
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Call Manager " + cm.sipAccount.AccountName + " is canceling call to " + cm.RunningItem.QueueItemCall.Phone);
                                    cm.CancelCall(cm.AccountID);
                                }
                            }
                            int deActivated = core.ResetActiveCallManagers(false);
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(deactResult + deActivated.ToString());
                            // The list is cleared whatever number ResetActiveCallManagers
                            // returned, so ACTIVE CM shows none afterwards.
                            core.ActiveCallManagers.Clear();
                            break;
                        // DEMO reads keys straight from the local System.Console, so it is refused
                        // when output goes to TCP.
                        case "DEMO":
                            if (GlobalTypes.AppData.RegistrationData.OutToTcp)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Demo is avalable in Console Mode only.");
                                break;
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter demo code:");
                            string pswEtered = string.Empty;
                            ConsoleKeyInfo pressedKey;
                            // Masked input loop. Each key other than Backspace is appended and
                            // echoed as '*'. Backspace erases one '*' on screen and rebuilds the
                            // string without its last character, so 'ab' then Backspace gives 'a'.
                            // Backspace on an empty string leaves it empty, because the copy loop
                            // runs zero times.
                            do
                            {
                                pressedKey = Console.ReadKey(true);

                                if (pressedKey.Key != ConsoleKey.Backspace)
                                {
                                    pswEtered += pressedKey.KeyChar;
                                    Console.Write("*");
                                }
                                else
                                {
                                    Console.Write("\b \b");
                                    char[] psw = pswEtered.ToCharArray();
                                    string correctedPsw = "";
                                    for (int i = 0; i < pswEtered.Length - 1; i++)
                                    {
                                        correctedPsw = correctedPsw + psw[i].ToString();
                                    }
                                    pswEtered = correctedPsw;
                                }
                            }
                            // Stops Receving Keys Once Enter is Pressed
                            while (pressedKey.Key != ConsoleKey.Enter);
                            string enteredDemo = pswEtered;
                            // The typed text, including that '\r', must equal an expected string
                            // that depends on the current local time at the moment of comparison.
                            // A wrong code prints a message and leaves the switch with nothing
                            // enabled.
                            if (enteredDemo != "rasp" + DateTime.Now.Hour.ToString() + "berry" + DateTime.Now.Minute.ToString() + "\r")
                            {
                                Console.WriteLine();
                                Console.WriteLine("The Password you entered is incorrect.");
                                break;
                            }
                            Console.WriteLine("\r\nEnter number of channels:");
                            int channelsCount = 0;
                            // The channel count is read through TcpConsole, unlike the code, which
                            // came from System.Console. A non-numeric entry stops the case before
                            // any setting changes.
                            if(!int.TryParse(LaNet.TCP.TcpConsole.TcpConsole.ReadLine(), out channelsCount))
                            {
                                Console.WriteLine("Incorrect number.");
                                return_res = true;
                                break;
                            }
                            // settings.ocm takes the entered count without a range check. QUEUE
                            // GET FREE CM later prints this value as the number of usable CMs.
                            core.settings.ocm = channelsCount;
                            Console.WriteLine();
                            Console.WriteLine("\r\nEnabling features... ");
                            // The timer is created and the handler attached only when no timer
                            // exists. A second DEMO during a running countdown therefore does not
                            // attach the handler twice; it only resets demoAttempts to 600 and
                            // restarts the timer.
                            if (checkTimer == null)
                            {
                                checkTimer = new System.Timers.Timer(6000);
                                checkTimer.Elapsed += CheckTimer_Elapsed;
                            }
                            checkTimer.AutoReset = true;
                            demoAttempts = 600;
                            checkTimer.Start();
                            // The demo start is announced by serialising a Jinfo QUEUE_INFO
                            // message with client SYSTEM and passing the text to the static
                            // Core.On_EventDataTick.
                            Jinfo init = new Jinfo()
                            {
                                Header = Jheaders.QUEUE_INFO,
                                INFO = "QUEUE_STATE",
                                INFOVALUE = "LICENSE_FOUND",
                                CLIENTID = "SYSTEM"
                            };
                            string settingsRequest = init.SerializeObjectNoCache();
                            Core.On_EventDataTick(settingsRequest, true, false, false);
                        break;
                        // The host is read with Console.ReadLine, not TcpConsole, so over TCP the
                        // answer is taken from the local console.
                        case "DNS LOOKUP":

                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter host:");
                            string endpoint = Console.ReadLine();
                            // A fresh SIPTransport using SIPSorcery's
                            // SIPDNSManager.ResolveSIPService does the lookup. Nothing from the
                            // running call managers is reused.
                            SIPTransport sipTransport = new SIPTransport(SIPDNSManager.ResolveSIPService, new SIPTransactionEngine());

                            SIPDNSLookupResult lookupResult = sipTransport.GetHostEndPoint(endpoint, false);

                            // A non-null LookupError is printed with the host. Otherwise the
                            // resolved SIP end point is printed.
                            if (lookupResult.LookupError != null)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("DNS Lookup. Could not resolve " + endpoint + ", " + lookupResult.LookupError);
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Resolved: " + lookupResult.GetSIPEndPoint());
                            }
                        break;
                        // The file instruction is chosen from the extension of the typed path.
                        case "FILE SEND":
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file name:");
                            string fileName = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            FileInfo fi = new FileInfo(fileName);
                            Jinstructions instr = Jinstructions.Undefined;
                            // Extensions are compared case-sensitively. 'a.wav' becomes
                            // WavMohFile, but 'A.WAV' falls to the final else and is sent as
                            // QueueCsvFile.
                            if(fi.Extension == ".wav")
                            {
                                instr = Jinstructions.WavMohFile;
                            }
                            else if (fi.Extension == ".scn")
                            {
                                instr = Jinstructions.ScenarioCollection;
                            }
                            else if (fi.Extension == ".xlsx")
                            {
                                instr = Jinstructions.ReportFile;
                                // An existing .xlsx goes through a new FileSender stored on
                                // core.fileSender. The break then leaves the switch, skipping
                                // SendFileIntent. A missing .xlsx still reaches SendFileIntent
                                // with the ReportFile instruction.
                                if (File.Exists(fi.FullName))
                                {
                                    core.fileSender = new FileSender(core, null);
                                    core.fileSender.SendReportFileIntent(new FileInfo(fi.FullName));
                                    return_res = true;
                                    break;
                                }
                            }
                            else
                            {
                                instr = Jinstructions.QueueCsvFile;
                            }
                            // Every path except the existing-.xlsx one ends here, with client ID
                            // SYSTEM.
                            core.SendFileIntent(fi, instr, "SYSTEM");
                            break;
                        // The input path is checked as typed, relative to the working directory.
                        // The target files are under the application base directory.
                        case "FILE APPEND":
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file name:");
                            string appendFileName = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            if (File.Exists(appendFileName))
                            {
                                // Both branches require Queue/q.csv to exist. The .xlsx branch
                                // then appends into Queue/q.xlsx, and the other branch uses q.csv
                                // as the first path.
                                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Queue/q.csv"))
                                {
                                    if (Path.GetExtension(appendFileName) == ".xlsx")
                                    {
                                        XlsxWorker xlsxWorker = new XlsxWorker(core.settings);
                                        // XlsxWorker.AppendItems takes the target workbook first
                                        // and the typed file second.
                                        xlsxWorker.AppendItems(AppDomain.CurrentDomain.BaseDirectory + "Queue/q.xlsx", appendFileName);
                                    }
                                    else
                                    {
                                        // Constructing FileConcatenation with the two paths is the
                                        // whole action here; the instance is not kept.
                                        FileConcatenation fileWorker = new FileConcatenation(AppDomain.CurrentDomain.BaseDirectory + "Queue/q.csv", appendFileName);
                                    }
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Original file not found.");
                                }
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("File not found.");
                            }
                            break;
                        // The three HR TIMER cases act on core.queueManager.highResolutionTimer.
                        // They do nothing, silently, if the queue manager or its timer is null.
                        case "HR TIMER GET STATE":
                            if(core.queueManager != null)
                            {
                                if (core.queueManager.highResolutionTimer != null)
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nPacket timer is " + (core.queueManager.highResolutionTimer.IsRunning ? "running" : "NOT running") + ".\r\n");
                                }
                            }
                            break;
                        case "HR TIMER START":
                            if (core.queueManager != null)
                            {
                                if (core.queueManager.highResolutionTimer != null)
                                {
                                    // Starting the timer here does not check IsRunning first. The
                                    // confirmation text is printed unconditionally once the call
                                    // returns.
                                    core.queueManager.highResolutionTimer.Start();
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nPacket timer has been started!\r\n");
                                }
                            }
                            break;
                        case "HR TIMER STOP":
                            return_res = true;
                            if (core.queueManager != null)
                            {
                                if (core.queueManager.highResolutionTimer != null)
                                {
                                    core.queueManager.highResolutionTimer.Stop(true);
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nPacket timer has been stopped!\r\n");
                                }
                            }
                            break;
                        // Shows the columns of a database table by name.
                        case "GET DB TABLE FIELDS":
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter table name:");
                            string tableName = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            DataTable dbFields = DataBaseJob.GetDataBaseFields(tableName);
                            // dbFields?.Rows.Count > 0 is false both for a null table and for an
                            // empty one, so neither prints anything.
                            if (dbFields?.Rows.Count > 0)
                            {
                                foreach (DataRow row in dbFields.Rows)
                                {
                                    // Rows are numbered from 1. The name comes from the
                                    // Column_Name column and the type from the second column, by
                                    // position.
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine((dbFields.Rows.IndexOf(row) + 1).ToString() + ": " + row["Column_Name"].ToString().PadRight(50, ' ') + " Data Type: " + row[1].ToString());
                                }
                            }
                            break;
                        case "GET DB INPUT":
                        // The using block disposes the DataTable after printing. Every row must
                        // have callee, phones, scenario and State columns; State is printed under
                        // the 'Is Item New' label.
                        using (DataTable queueTable = DataBaseJob.GetNewItems(core.settings.MS_TableName, true))
                        {
                            if (queueTable.Rows.Count > 0)
                            {
                                foreach (DataRow row in queueTable.Rows)
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("\r\n Callee: {0} Phones: {1} Scenario: {2} Is Item New: {3}", row["callee"].ToString(), row["phones"].ToString(), row["scenario"].ToString(), row["State"].ToString()));
                                }
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Table " + core.settings.MS_TableName + " has not rows!");
                            }
                        }
                        break;
                    // The same RegistrationData.timeDelta value is printed either way. Only the
                    // label changes: it names the PBX when core.PbxWorker exists.
                    case "GET TIME DELTA":
                        if (core.PbxWorker != null)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Time delta between this machine and PBX is: " + GlobalTypes.AppData.RegistrationData.timeDelta.ToString());
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Time delta between this machine and Bralerio Server machine is: " + GlobalTypes.AppData.RegistrationData.timeDelta.ToString());
                        }
                        break;
                    // The break inside the valid-index branch leaves the whole switch, so
                    // 'Incorrect Number!' appears only for input that is unparsable or out of
                    // range.
                    case "GET CALL":
                            if(core.ActiveCallManagers.Count == 0)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There is not any active Call Manager found.");
                                return_res = true;
                                break;
                            }
                            foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                            int accInd = -1;
                            string accNum1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            if (int.TryParse(accNum1, out accInd))
                            {
                                if (accInd >= 0 && accInd < core.ActiveCallManagers.Count)
                                {
                                    // The chosen manager must have a RunningItem with a
                                    // QueueItemCall for GetCallParametersDescription to be
                                    // reached.
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(core.ActiveCallManagers[accInd].RunningItem.QueueItemCall.GetCallParametersDescription());
                                    break;
                                }
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        break;
                    // The locale must be exactly en, ru or ro in lower case; 'EN' is rejected.
                    case "GET CAUSES DIC":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter locale(en, ru or ro):");
                        string locale = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        if ((locale != "en" && locale != "ru" && locale != "ro"))
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Wrong entry!");
                            break;
                        }

                        string text = string.Empty;
                        if (locale == "en")
                        {
                            foreach (KeyValuePair<int, string> kvp in GlobalTypes.AppData.RegistrationData.CallReasons.enCauses)
                            {
                                // The chosen dictionary is printed as one 'Key=Value' line per
                                // entry. Because only one locale branch runs, text holds just that
                                // dictionary.
                                text += kvp.Key + "=" + kvp.Value + "\r\n";
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(text);
                        }
                        if (locale == "ru")
                        {
                            foreach (KeyValuePair<int, string> kvp in GlobalTypes.AppData.RegistrationData.CallReasons.ruCauses)
                            {
                                text += kvp.Key + "=" + kvp.Value + "\r\n";
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(text);
                        }
                        if (locale == "ro")
                        {
                            foreach (KeyValuePair<int, string> kvp in GlobalTypes.AppData.RegistrationData.CallReasons.roCauses)
                            {
                                text += kvp.Key + "=" + kvp.Value + "\r\n";
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(text);
                        }

                        break;
                    // A new Checker is built from settings on every call. 'LNF' is printed when it
                    // has no license; otherwise Checker.PrintLicense formats it.
                    case "GET LIC":
                        Checker licenceController = new Checker(core.settings);
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine(licenceController.license == null ? "LNF" : Checker.PrintLicense(licenceController.license));
                        break;
                    // Same flow and locale rules as GET CAUSES DIC, reading the SIP state
                    // dictionaries instead.
                    case "GET STATES DIC":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter locale(en, ru or ro):");
                        string localeS = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        if ((localeS != "en" && localeS != "ru" && localeS != "ro"))
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Wrong entry!");
                            break;
                        }

                        string textS = string.Empty;
                        if (localeS == "en")
                        {
                            foreach (KeyValuePair<int, string> kvp in GlobalTypes.AppData.RegistrationData.CallReasons.enSipStates)
                            {
                                textS += kvp.Key + "=" + kvp.Value + "\r\n";
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(textS);
                        }
                        if (localeS == "ru")
                        {
                            foreach (KeyValuePair<int, string> kvp in GlobalTypes.AppData.RegistrationData.CallReasons.ruSipStates)
                            {
                                textS += kvp.Key + "=" + kvp.Value + "\r\n";
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(textS);
                        }
                        if (localeS == "ro")
                        {
                            foreach (KeyValuePair<int, string> kvp in GlobalTypes.AppData.RegistrationData.CallReasons.roSipStates)
                            {
                                textS += kvp.Key + "=" + kvp.Value + "\r\n";
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(textS);
                        }
                        break;
                    // Counts managers that hold cstaSynchroData.
                    case "GET SYNCHRO REQUESTS":
                        if (core.ActiveCallManagers.Count == 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No active call managers.");
                        }
                        else
                        {
                            int requestsNr = 0;
                            foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                            {
                                // Each request prints originator, destination and call ID. Active
                                // is printed as the inverse of MarkedToDelete. 'No requests.'
                                // appears only when no manager had data.
                                if (cm.cstaSynchroData != null)
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(
                                                                    string.Format(
                                                                    "Request:\n\t{0}\n\t{1}\n\t{2}\n\tActive: {3}",
                                                                    cm.cstaSynchroData.Originator,
                                                                    cm.cstaSynchroData.Destination,
                                                                    cm.cstaSynchroData.CallID,
                                                                    cm.cstaSynchroData.MarkedToDelete ? false : true));
                                    requestsNr++;
                                }

                            }
                            if (requestsNr == 0)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("No requests.");
                            }
                        }
                        break;
                    // Unlike CALL, this starts the call through IvrCall with a QueueItem wrapping
                    // a new Call.
                    case "IVR CALL":
                        if (core.ActiveCallManagers.Count == 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There is not any active Call Manager found.");
                            break;
                        }
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nNr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string ivrCallNum = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        int ivrCallNum1 = -1;
                        if (int.TryParse(ivrCallNum, out ivrCallNum1))
                        {
                            if (ivrCallNum1 >= 0 && ivrCallNum1 < core.ActiveCallManagers.Count)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter destinattion number:");
                                string destinationNumber = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter scenario name(or .wav file name");
                                string scenarioName = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                // ResponseCode -1 and CallControlAction.Nothing are the starting
                                // values used by the IVR CALL, IVR CALLS and SCENARIO TEST cases.
                                // An empty scenario name becomes 'default'.
                                Call call = new Call(new QueueItem())
                                {
                                    Phone = destinationNumber,
                                    callAction = CallControlAction.Nothing,
                                    IvrScenario = string.IsNullOrEmpty(scenarioName) ? "default" : scenarioName,
                                    ResponseCode = -1
                                };
                                // If the queue manager reports it is not running, its
                                // high-resolution timer is started before the call is placed, not
                                // after.
                                if (!core.queueManager.IsRunning)
                                {
                                    core.queueManager.highResolutionTimer.Start();
                                }
                                // The Call above was built around one new QueueItem, and IvrCall
                                // receives a second new QueueItem whose QueueItemCall is that
                                // Call. callState is then set to HandShaking locally.
                                core.ActiveCallManagers[ivrCallNum1].IvrCall(new QueueItem() {QueueItemCall = call });
                                core.ActiveCallManagers[ivrCallNum1].callState = CallStates.HandShaking;
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There is not any active Call Manager found.");
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                        }

                        break;
                    // Starts several IVR calls from one line, in the format the prompt below
                    // describes.
                    case "IVR CALLS":
                        if (core.ActiveCallManagers.Count == 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There is not any active Call Manager found.");
                            return_res = true;
                            break;
                        }
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nrs and destinations in format: cmX-PPP,cmY-TTT,(where X,Y - Call Manager Numbers, PPP,TTT -destination phones)");
                        string tstr = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        string[] splittedString = tstr.Split(',');
                        for (int i = 0; i < splittedString.Length; i++)
                        {
                            string cpt = splittedString[i];
                            int cm1 = -1;
                            // An entry needs a '-' at position 2 or later. The part before the
                            // first '-' loses its first two characters before parsing, so
                            // 'cm0-123' gives manager 0. Entries such as '5-123' (too short before
                            // '-') or ' cm1-5' (a leading space leaves 'm1') are skipped silently.
                            if (cpt.IndexOf('-') > 1 && int.TryParse(cpt.Split('-')[0].Remove(0, 2), out cm1))
                            {
                                if (cm1 >= 0 && cm1 < core.ActiveCallManagers.Count)
                                {
                                    // Only the text between the first and second '-' becomes the
                                    // destination, so 'cm0-12-3' dials '12'.
                                    string dest = cpt.Split('-')[1];
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nStarting IVR Call for CM " + cm1 + " with destinattion number:" + dest);
                                    Call call = new Call(new QueueItem())
                                    {
                                        Phone = dest,
                                        callAction = CallControlAction.Nothing,
                                        IvrScenario = "default",
                                        ResponseCode = -1
                                    };
                                    // Every call in this case uses the 'default' scenario; there
                                    // is no scenario prompt.
                                    core.ActiveCallManagers[cm1].IvrCall(new QueueItem() { QueueItemCall = call });
                                    core.ActiveCallManagers[cm1].callState = CallStates.HandShaking;
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                                }
                            }
                        }
                        break;
                        // Builds a new IvrConfiguration and calls SetDefault on it; the object is
                        // not kept in this method.
                        case "IVR SET DEFAULT":
                            IvrConfiguration icfg = new IvrConfiguration();
                            icfg.SetDefault();
                        break;
                        // Nothing is printed when the queue is empty.
                        case "DEBUG LOG ITEM":
                        if(core.QueueItems.Count > 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter item Nr (0 - " + core.QueueItems.Count + ")");
                            string inputNr = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            int res = -1;
                            if(int.TryParse(inputNr, out res))
                            {
                                // Accepts 0 to Count-1. Constructing DebugUtility with the chosen
                                // item is the whole action, and the break leaves the switch, so
                                // 'Incorrect entry!' is shown only for bad input.
                                if(res >= 0 && res < core.QueueItems.Count)
                                {
                                    DebugUtility du = new DebugUtility(core.QueueItems[res]);
                                    break;
                                }
                            }
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect entry!");
                        }
                        break;
                    case "MS CLEAR":
                        // The null-conditional makes this a no-op when the byte-array collection
                        // was never created.
                        NodesMemoryStreamsCollection.ByteArrayCollection?.Clear();
                        break;
                    // Feeds a typed Reason header string to Helpers.ParseReason and prints the
                    // result after 'Cause: '.
                    case "PARSE REASON":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter Reason Header string:");
                        string reasonheader = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        CallManager.Signaling.Helpers help = new CallManager.Signaling.Helpers();
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Cause: " + help.ParseReason(reasonheader));
                        break;
                    // For an existing path, constructing WavInMemoryAssembler with an empty second
                    // argument is the whole action; the instance is not kept.
                    case "PARSE WAV":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file path: ");
                        string filePath = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        if(File.Exists(filePath))
                        {
                        WavInMemoryAssembler wava = new WavInMemoryAssembler(filePath, "");
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("File not found!");
                        }
                        break;
                    // First prints settings.ocm, which DEMO may have changed, then asks the queue
                    // manager for a free manager.
                    case "QUEUE GET FREE CM":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Can use CMs: " + core.settings.ocm.ToString() + "\r\n");
                        if (core.queueManager != null)
                        {
                            Guid freeCMID = core.queueManager.GetFreeCallManagerID();
                            // Guid.Empty means none was found. Any other ID is resolved back to
                            // its manager to print the account name.
                            if (freeCMID != Guid.Empty)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("CM Found: " + core.queueManager.GetCallManager(freeCMID).accountName);
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Coudn't find free CM.");
                            }
                        }
                        break;
                    // Prints whether core.queueManager.IsRunning is true, inserting NOT when it is
                    // false.
                    case "QUEUE GET STATE":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Queue is " + (core.queueManager.IsRunning ? "" : "NOT") + " running");
                        return_res = true;
                        break;
                    case "QUEUE MAKE SAMPLE":
                        
                        // GenerateQueueSample returns -1 when it produced nothing, and that is
                        // shown as 'Zero!!!'. Any other value is printed as the item count.
                        int itemsCount = core.GenerateQueueSample();
                        if (itemsCount == -1)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Generated items count: " + "Zero!!!");
                            break;
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Generated items count: " + itemsCount.ToString());
                        break;
                    // Opens a CSV as the current queue, replacing the items in core.QueueItems.
                    case "QUEUE OPEN":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file name or -r to open last used queue:");
                        string fileN = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        // With '-r', the path comes from the first line of lq.txt in the working
                        // directory. If that file is missing or its first line is empty, fileN
                        // stays '-r' and normally ends at 'File not found.'.
                        if (fileN.ToLower() == "-r")
                        {
                            if (File.Exists("lq.txt"))
                            {
                                using (StreamReader lastQ = new StreamReader("lq.txt", Encoding.UTF8))
                                {
                                    string lastused = lastQ.ReadLine();
                                    if (!string.IsNullOrEmpty(lastused))
                                    {
                                        fileN = lastused;
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(fileN))
                        {
                            if (File.Exists(fileN))
                            {
                                // Any existing path chosen is written back to lq.txt, overwriting
                                // it, so the next '-r' reopens this file.
                                using (StreamWriter writer = new StreamWriter("lq.txt", false, Encoding.UTF8))
                                {
                                    writer.WriteLine(fileN);
                                }

                                CsvWorker queueworker = new CsvWorker(core.settings);
                                // Load order: clear the current items, give the shared queueData a
                                // new name and QueueID, create the xlsx report when needed, then
                                // import the file.
                                core.QueueItems.Clear();
                                // QueueName is the file name without extension plus '_DD-MM-YYYY
                                // HH_MM_SS' from the current local time. Day, month, hour, minute
                                // and second are zero-padded to two digits, and the hour is on the
                                // 24-hour clock.
                                core.queueData.QueueName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileN) + "_" + DateTime.Now.Day.ToString().PadLeft(2, '0') + "-" +
                                                                                                                                   DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Year.ToString()
                                                                                                                                   + " " + DateTime.Now.Hour.ToString().PadLeft(2, '0') +
                                                                                                                                   "_" + DateTime.Now.Minute.ToString().PadLeft(2, '0') +
                                                                                                                                   "_" + DateTime.Now.Second.ToString().PadLeft(2, '0'));
                                core.queueData.QueueID = Guid.NewGuid();
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nConfigure items...");
                                // An xlsx report is created when no database is used, or with a
                                // database only when AlwaysCreateExcelReport is set. Otherwise
                                // core.xlsxReport keeps whatever it held before.
                                if (!core.settings.UseDB)
                                {
                                    core.xlsxReport = new GlobalTypes.XLSX_Reports.XlsxReport(core.settings.FullLogFile);
                                }
                                else if (core.settings.AlwaysCreateExcelReport)
                                {
                                    core.xlsxReport = new GlobalTypes.XLSX_Reports.XlsxReport(core.settings.FullLogFile);
                                }
                                // ImportQueue returns null on a parse failure.
                                core.QueueItems = CsvWorker.ImportQueue(fileN, core.settings, true);

                                // On failure an empty BlockingList is put in place, so the QUEUE
                                // GET commands still iterate a list. The break stops before the
                                // queue manager or call managers are touched.
                                if (core.QueueItems == null)
                                {
                                    core.QueueItems = new LaNet.ExtendedTypes.BlockingList<QueueItem>();
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nError with CSV file parsing. Path: " + Path.GetFullPath(fileN));
                                    break;
                                }
                                // Resets the queue's finalisation state and drops the previous
                                // final snapshot, so results from an earlier queue do not carry
                                // over.
                                core.queueManager.QueueIsFinalized = false;
                                core.FinalQueueItemsSnapshot = null;
                                foreach (QueueItem item in core.QueueItems)
                                {
                                    // Every item is wired to core.ItemChangedItsStateHandler and
                                    // to the shared core.queueData, so all items of one load point
                                    // to the same QueueData instance.
                                    item.EventItemStateChanged += core.ItemChangedItsStateHandler;
                                    item.Queue = core.queueData;
                                }

                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nConfigure call managers...\r\n");
                                // Call managers are activated last, after every item already has
                                // its handler and queue, with the same int.MaxValue argument as
                                // ACTIVATE CM.
                                int activatedCount = core.SetActiveCallManagers(int.MaxValue);
                                FullLog.LogEvent("Activated Call Managers Count =" + activatedCount.ToString() + "r\nActivator: CLI Command");
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nFile not found.");
                            }
                        }
                        break;
                    // Lists every item and prints core.QueueItems.Count as the total.
                    case "QUEUE GET ALL":
                        int IND = 0;
                        foreach (QueueItem item in core.QueueItems)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Item State: {4}\r\n ", item.QueueItemInfo.Priority, item.OrderNumber, item.QueueItemInfo.CalleeName, item.CurrentPhone, item.QueueItemState.PlainName()));
                            IND++;
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + core.QueueItems.Count);
                        break;
                    // Shows only items with a non-zero ErrorCode; the total counts only the items
                    // printed.
                    case "QUEUE GET ERRORS":
                        int IND1 = 0;
                        foreach (QueueItem item in core.QueueItems)
                        {
                            if(item.ErrorCode != 0)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Item State: {4} Error Code: {5}\r\n ", item.QueueItemInfo.Priority, item.OrderNumber, item.QueueItemInfo.CalleeName, item.CurrentPhone, item.QueueItemState.PlainName(), item.ErrorCode));
                                IND1++;
                            }

                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + IND1.ToString());
                        break;
                    // An empty entry lists all idle items.
                    case "QUEUE GET IDLE":
                        int IND2 = 0;
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter phone(enter for all): ");
                        string phoneii = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        foreach (QueueItem item in core.QueueItems)
                        {
                            if(!string.IsNullOrEmpty(phoneii))
                            {
                                // Otherwise the whole ItemPhonesString must equal the input
                                // exactly, so one number taken from a multi-number string does not
                                // match.
                                if (item.QueueItemInfo.ItemPhonesString != phoneii) { continue; }
                            }
                            if (item.QueueItemState == QueueItemStates.Idle)
                            {
                                // The phones column is empty when CurrentPhone is null; otherwise
                                // it is CurrentPhone, two spaces, then the full phone string.
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Scenario: {6} Item State: {4} Tries: {5}\r\n ", item.QueueItemInfo.Priority, item.OrderNumber, item.QueueItemInfo.CalleeName, item.CurrentPhone == null ? "": item.CurrentPhone + "  " + item.QueueItemInfo.ItemPhonesString, item.QueueItemState.PlainName(), item.QueueItemOptions.OriginalTries, item.QueueItemOptions.ScenarioName));
                                IND2++;
                            }

                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + IND2.ToString());
                        break;
                    // Uses the same exact phone filter as QUEUE GET IDLE.
                    case "QUEUE GET IN PROGRESS":
                        int IND3 = 0;
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter phone(enter for all): ");
                        string phonei = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        foreach (QueueItem item in core.QueueItems)
                        {
                            if (!string.IsNullOrEmpty(phonei))
                            {
                                if (item.QueueItemInfo.ItemPhonesString != phonei) { continue; }
                            }
                            // 'In progress' means any state other than Successful, Unsuccsessful
                            // and Idle, so Waiting items are listed here too.
                            if (item.QueueItemState != QueueItemStates.Successful && item.QueueItemState != QueueItemStates.Unsuccsessful && item.QueueItemState != QueueItemStates.Idle)
                            {
                                // The three call columns are blank when the item has no
                                // QueueItemCall yet.
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(
                                    string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Scenario: {7} Item State: {4} Number of taken tries: {5} Tries: {6}\r\n  Call initiated: {8} Call result: {9} Call Start: {10}", 
                                    item.QueueItemInfo.Priority, 
                                    item.OrderNumber, 
                                    item.QueueItemInfo.CalleeName, 
                                    item.CurrentPhone + "  [" + item.QueueItemInfo.ItemPhonesString + "]", 
                                    item.QueueItemState.PlainName(), item.QueueItemInfo.SummaryAttempts, 
                                    item.QueueItemOptions.OriginalTries,
                                    item.QueueItemOptions.ScenarioName,
                                    item.QueueItemCall == null ? "No" : "Yes",
                                    item.QueueItemCall == null ? "" : item.QueueItemCall.CallState.PlainName(),
                                    item.QueueItemCall == null ? "" : item.QueueItemCall.CallStartTime.ToString()
                                    ));
                                IND3++;
                            }

                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + IND3.ToString());
                        break;
                    // SUCCESSFUL, UNSUCCESSFUL and WAITING each filter on one exact state and
                    // total only the items printed.
                    case "QUEUE GET SUCCESSFUL":
                        int IND4 = 0;
                        foreach (QueueItem item in core.QueueItems)
                        {
                            if (item.QueueItemState == QueueItemStates.Successful)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Item State: {4}\r\n ", item.QueueItemInfo.Priority, item.OrderNumber, item.QueueItemInfo.CalleeName, item.CurrentPhone, item.QueueItemState.PlainName()));
                                IND4++;
                            }

                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + IND4.ToString());
                        return_res = true;
                        break;
                    case "QUEUE GET UNSUCCESSFUL":
                        int IND5 = 0;
                        foreach (QueueItem item in core.QueueItems)
                        {
                            if (item.QueueItemState == QueueItemStates.Unsuccsessful)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Item State: {4}\r\n ", item.QueueItemInfo.Priority, item.OrderNumber, item.QueueItemInfo.CalleeName, item.CurrentPhone, item.QueueItemState.PlainName()));
                                IND5++;
                            }

                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + IND5.ToString());
                        break;
                    case "QUEUE GET WAITING":
                        int IND6 = 0;
                        foreach (QueueItem item in core.QueueItems)
                        {
                            if (item.QueueItemState == QueueItemStates.Waiting)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(string.Format("Priority: {0} in list number {1} Callee: {2} Phones: {3} Item State: {4}\r\n ", item.QueueItemInfo.Priority, item.OrderNumber, item.QueueItemInfo.CalleeName, item.CurrentPhone, item.QueueItemState.PlainName()));
                                IND6++;
                            }

                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Total items: " + IND6.ToString());
                        break;
                    // Registration is asynchronous. A new CallManager is built for the chosen
                    // entry of Core.ocm_SIP_Accounts, but nothing is added to ActiveCallManagers
                    // in this case, so ACTIVE CM shows the manager only after its registration
                    // result arrives.
                    case "REGISTER":
                        int accToRegister = -1;
                        foreach (SipAccount administratorInterfaceAccount in Core.ocm_SIP_Accounts)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + Core.ocm_SIP_Accounts.IndexOf(administratorInterfaceAccount) + "\r\n" + administratorInterfaceAccount.Description);
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        string callNumreg = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        accToRegister = -1;
                        if (int.TryParse(callNumreg, out accToRegister))
                        {
                            if (accToRegister >= 0 && accToRegister < Core.ocm_SIP_Accounts.Count)
                            {
                                // AccountIndex is set from IndexOf, which equals the typed number
                                // unless an equal account appears earlier in the list.
                                Core.ocm_SIP_Accounts[accToRegister].AccountIndex = Core.ocm_SIP_Accounts.IndexOf(Core.ocm_SIP_Accounts[accToRegister]);
                                CallManager.CallManager cM = new CallManager.CallManager(core.settings, Core.ocm_SIP_Accounts[accToRegister]);
                                // When this manager has a synchro data provider, its call data
                                // requests are routed to
                                // core.SynchroDataProvider_EventCallDataRequest.
                                if (cM.synchroDataProvider != null)
                                {
                                    cM.synchroDataProvider.EventCallDataRequest += new SynchroDataProvider.BralerioCallDataRequestHandler(core.SynchroDataProvider_EventCallDataRequest);
                                }
                                // The registration-result handler is attached only after the SIP
                                // client reports it is initialised. A result raised before that
                                // point is not seen by this case.
                                cM.sipClient.EventSipClientInitialized += delegate (Guid accountID)
                                {
                                    cM.sipClient.EventSipClientInitialized -= null;
                                    cM.EventRegistrationResultReceived += delegate (string result, Guid cmAccountID)
                                    {
                                        cM.EventRegistrationResultReceived -= null;
                                        bool found = false;
                                        // The duplicate check compares AccountID with the ID
                                        // reported by the event, so registering the same account
                                        // twice still leaves one entry in the list.
                                        foreach (CallManager.CallManager cmInCollection in core.ActiveCallManagers)
                                        {
                                            if (cmInCollection.AccountID == cmAccountID)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        // add cmto collection only it it is not there
                                        if (!found)
                                        {
                                            // Only the exact text 'Registered' adds the manager;
                                            // any other result leaves it outside the list.
                                            if(result == "Registered")
                                            {
                                               core.ActiveCallManagers.Add(cM);
                                            }
                                        }
                                    };
                                    // Register is sent from inside the initialised callback only
                                    // when RegistrationRequired is false. When it is true, this
                                    // case sends no Register itself.
                                    if (!cM.sipAccount.RegistrationRequired)
                                    {
                                        cM.Register(Core.ocm_SIP_Accounts[accToRegister].AccountName);
                                    }
                                };
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                            }
                        }
                        break;
                        // S0 to S3 raise a synthetic established event on the manager at that
                        // index through MakeSignal. An index beyond the list does nothing.
                        case "S0":
                            MakeSignal(0, core);
                        break;
                        case "S1":
                            MakeSignal(1, core);
                        break;
                        case "S2":
                            MakeSignal(2, core);
                        break;
                        case "S3":
                            MakeSignal(3, core);
                        break;
                        case "S64":
                            // Decodes a pasted string with
                            // BinaryObjectSerialization.Deserialization into a local object. The
                            // result is neither used nor printed here.
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("enter or paste base64 string:");
                            string coded = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            if (!string.IsNullOrEmpty(coded))
                            {
                                object decoded = null;
                                GlobalTypes.Configurations.BinaryObjectSerialization.Deserialization(coded, ref decoded);
                            }
                        break;

                        // Builds a WAV-based IVR configuration from a file name and a confirmation
                        // key.
                        case "SCENARIO FROM WAV":
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file name:");
                            string filename = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            if (!string.IsNullOrEmpty(filename))
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter confirmatipn key:");
                                string key = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                if (!string.IsNullOrEmpty(key))
                                {
                                    // '*' becomes 'Star' and '#' becomes 'Hash' so the phone-key
                                    // symbols match PhoneKey member names; '#' therefore maps to
                                    // PhoneKey.Hash.
                                    key = key.Replace("*", "Star").Replace("#", "Hash");
                                    PhoneKey pkey = new PhoneKey();
                                    // Enum.TryParse is case-sensitive by default here and also
                                    // accepts any integer text, so '5' parses even without a
                                    // member named that way. An unparsable key prints 'Incorrect
                                    // key entered.'.
                                    if (Enum.TryParse(key, out pkey))
                                    {
                                        IvrConfiguration cfg = new IvrConfiguration();
                                        cfg = cfg.SetWavBased(
                                        filename,
                                        pkey,
                                        null);
                                    }
                                    else
                                    {
                                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect key entered.");
                                    }
                                }
                                else
                                {
                                    // An empty key entry defaults to PhoneKey.Hash.
                                    IvrConfiguration cfg = new IvrConfiguration();
                                    cfg = cfg.SetWavBased(
                                    filename,
                                    PhoneKey.Hash,
                                    null);
                                }
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("File name cannot be empty.");
                            }
                        break;
                        // Prints only the keys of InMemoryScenarioCollection.ScenarioCollection,
                        // and a message when it is null or empty.
                        case "SCENARIO IN-MEMORY":
                        if (InMemoryScenarioCollection.ScenarioCollection != null && InMemoryScenarioCollection.ScenarioCollection.Count > 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("In-memory scenarios collection:\n");
                            foreach (KeyValuePair<string, IvrConfiguration> kvp in InMemoryScenarioCollection.ScenarioCollection)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Scenario name: " + kvp.Key);
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There aren't any in-memory scenarios.");
                        }
                        break;
                        case "SCENARIO TEST":

                            // Activation runs before any prompt, so it happens even if later input
                            // is rejected.
                            core.SetActiveCallManagers(1);

                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter scenario name:");
                            string scnName = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            // '.scn' is appended when missing. An empty entry therefore becomes
                            // '.scn', passes the empty check, and is rejected by File.Exists
                            // unless such a file exists.
                            if(!scnName.EndsWith(".scn")) { scnName = scnName + ".scn"; }
                            if (!string.IsNullOrEmpty(scnName))
                            {
                                if (File.Exists(scnName))
                            {
                                
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter phone number:");
                                string phone = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                if (!string.IsNullOrEmpty(phone))
                                {
                                    if (core.ActiveCallManagers.Count == 0)
                                    {
                                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There is not any active Call Manager found.");
                                        return_res = true;
                                        // This break leaves the whole switch, skipping the
                                        // messages of the outer branches.
                                        break;
                                    }
                                    foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                                    {
                                        LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + " - " + administratorInterfaceAccount.accountName);
                                    }
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                                    string scrCallNum1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                    int scnCallNum = -1;
                                    if (int.TryParse(scrCallNum1, out scnCallNum))
                                    {
                                        if (scnCallNum >= 0 && scnCallNum < core.ActiveCallManagers.Count)
                                        {
                                            
                                            // Unlike IVR CALL, this Call carries the chosen
                                            // manager's AccountID.
                                            Call call = new Call(new QueueItem())
                                            {
                                                Phone = phone,
                                                AccountID = core.ActiveCallManagers[scnCallNum].AccountID,
                                                callAction = CallControlAction.Nothing,
                                                IvrScenario = Path.GetFileName(scnName).Replace(".scn", ""),
                                                ResponseCode = -1,

                                            };
                                            // The Call is wrapped in a second new QueueItem for
                                            // IvrCall, as in IVR CALL, and the manager is marked
                                            // HandShaking.
                                            core.ActiveCallManagers[scnCallNum].IvrCall(new QueueItem() { QueueItemCall = call });
                                            core.ActiveCallManagers[scnCallNum].callState = CallStates.HandShaking;
                                        }
                                    }
                                    else
                                    {
                                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!");
                                    }
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Phone number cannot be empty.");
                                }
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Scenario file doesn't exist.");
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Scenario name cannot be empty.");
                        }

                        break;
                    case "SET LOG LEVEL":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Current log level: " + core.settings.LogLevel
                        + "\r\nSet console log level:\r\n0 - show nothing\r\n1 - show items 1\r\n2 - 1 + show SIP and CALL messages\r\n3 - 2 + show show call states 3\r\n4 - show all\r\n5 - show  absolutely all\r\n");
                        string levelS = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        try
                        {
                            // Convert.ToInt16 throws for non-numeric or out-of-range text, and the
                            // catch below then leaves both levels unchanged. Any value that fits
                            // is accepted, without checking the 0 to 5 menu shown.
                            int level = Convert.ToInt16(levelS);
                            // The level is written to both settings.LogLevel and
                            // RegistrationData.LogLevel.
                            core.settings.LogLevel = level;
                            GlobalTypes.AppData.RegistrationData.LogLevel = level;
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Entered log level = " + level.ToString() + "\r\nSave settings[y/n]?");
                            string answer = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            // Settings are saved to settings.xml only for 'y' or 'Y'; any other
                            // answer keeps the change in memory only.
                            if (answer.ToUpper() == "Y")
                            {
                                ObjectToXmlSerialization.SerializeObjSettings("settings.xml", core.settings);
                            }
                        }
                        catch
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Entered log level is incorrect.\r\n");
                        }
                        break;
                        case "SET LOG BY CAT":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine(
                        string.Format(@"Set console log by categories:
0 - {0} 
1 - {1} 
2 - {2} 
3 - {3} 
4 - {4} 
5 - {5} 
6 - {6} 
7 - {7} 
8 - {8} 
9 - {9}"
                                    , LogCategory.ALL
                                    , LogCategory.COMMANDS
                                    , LogCategory.ITEM
                                    , LogCategory.RECEIVED
                                    , LogCategory.SENDING
                                    , LogCategory.SIGNAL_0
                                    , LogCategory.SIGNAL_1
                                    , LogCategory.SIGNAL_2
                                    , LogCategory.SIGNAL_3
                                    , LogCategory.DEBUG_MESSAGE));
                        string categories1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        // Replaces RegistrationData.LogCategories with a new list, so categories
                        // not entered this time are dropped. An empty entry leaves the list empty.
                        GlobalTypes.AppData.RegistrationData.LogCategories = new List<GlobalTypes.Log.LogCategory>();
                        // Tokens must match exactly: '1,3' selects COMMANDS and RECEIVED, but '1,
                        // 3' yields ' 3' and selects only COMMANDS. Each digit is tested once, so
                        // '1,1' adds COMMANDS once.
                        if (categories1.Split(',').Contains("0")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.ALL); }
                        if (categories1.Split(',').Contains("1")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.COMMANDS); }
                        if (categories1.Split(',').Contains("2")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.ITEM); }
                        if (categories1.Split(',').Contains("3")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.RECEIVED); }
                        if (categories1.Split(',').Contains("4")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.SENDING); }
                        if (categories1.Split(',').Contains("5")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.SIGNAL_0); }
                        if (categories1.Split(',').Contains("6")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.SIGNAL_1); }
                        if (categories1.Split(',').Contains("7")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.SIGNAL_2); }
                        if (categories1.Split(',').Contains("8")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.SIGNAL_3); }
                        if (categories1.Split(',').Contains("9")) { GlobalTypes.AppData.RegistrationData.LogCategories.Add(LogCategory.DEBUG_MESSAGE); }
                        return_res = true;
                        break;
                        // P_Chk is a static flag on RegistrationData; these two cases only switch
                        // it.
                        case "SET P CHK ON":
                        GlobalTypes.AppData.RegistrationData.P_Chk = true;
                        break;
                        case "SET P CHK OFF":
                        GlobalTypes.AppData.RegistrationData.P_Chk = false;
                        break;
                        // SIGNAL is accepted and returns true without doing anything here.
                        case "SIGNAL":
                        break;
                        // START and STOP pass true for 'all' and use the default argument for
                        // 'selected'. A -1 from Core is shown as 'Zero!!!'.
                        case "START ALL ITEMS":
                            int reset = core.StartSelectedItems(true);
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Selected items count: " + (reset == -1 ? "Zero!!!" : reset.ToString()));
                        break;
                        case "START SELECTED ITEMS":
                            int reset1 = core.StartSelectedItems();
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Selected items count: " + (reset1 == -1 ? "Zero!!!" : reset1.ToString()));
                        break;
                        case "STOP ALL ITEMS":
                            int stop = core.StopSelectedItems(true);
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Selected items count: " + (stop == -1 ? "Zero!!!" : stop.ToString()));
                        break;
                        case "STOP SELECTED ITEMS":
                            int stop1 = core.StopSelectedItems();
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Selected items count: " + (stop1 == -1 ? "Zero!!!" : stop1.ToString()));
                        break;

                        case "TEST AWS":
                            string pathj = string.Empty;
                            string text1 = string.Empty;
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nSelect Voice:");
                            // Lists Polly voices by index for the choice that follows.
                            AwsPolly awsPolly = new AwsPolly(core.settings);
                            List<Amazon.Polly.Model.Voice> voices = awsPolly.PopulateVoces();
                            foreach (Amazon.Polly.Model.Voice s in voices)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(voices.IndexOf(s).ToString() + ". " + s.LanguageName);
                            }
                            // Convert.ToInt32 throws for non-numeric text, and an index outside
                            // the list throws on the next line. This case has no try, so either
                            // exception leaves Command.
                            int selected = Convert.ToInt32(LaNet.TCP.TcpConsole.TcpConsole.ReadLine());
                            if ((voices[selected].LanguageName == "Russian") || (voices[selected].LanguageName == "Romanian"))
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(voices[selected].LanguageName + " Voice selected. You have to open some text file with required text. Enter file name:");
                                pathj = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                if (!string.IsNullOrEmpty(pathj))
                                {
                                    // Russian and Romanian voices take their text from a UTF-8
                                    // file whose lines are concatenated with no separator, so
                                    // lines 'a' and 'b' give 'ab'. Other voices take one typed
                                    // line.
                                    using (StreamReader reader = new StreamReader(pathj, Encoding.UTF8))
                                    {
                                        while (!reader.EndOfStream)
                                        {
                                            text1 += reader.ReadLine();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter text:");
                                text1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            }
                            // TextToSpeech receives the voice's list index, not the Voice object.
                            awsPolly.TextToSpeech(text1, selected);
                        break;
                        // Builds a one-action IVR node around a Call that carries the typed
                        // variable string, then prints the message text after substitution of the
                        // chosen variable.
                        case "TEST MESSAGE VAR":
                        
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter variables string:");
                            string variables = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter variable number(%X):");
                            string variableNr = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            string langvarTestSelected = "ru";
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter languge(ru - russian/en - english/ro - romanian):");
                            langvarTestSelected = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            // The Males value defaults to 'm' and is asked for only when the
                            // language is not 'en'.
                            string svarMale = "m";
                            if(langvarTestSelected != "en")
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter variable male(f/m/n):");
                                svarMale = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            }
                            int ipp = 1;
                            try
                            {
                                
                                // The variable number is normalised to '%N': '%3' keeps its text
                                // and sets ipp to 3, while '3' becomes '%3'. If parsing fails, a
                                // message is printed and variableNr keeps the raw text.
                                if (variableNr.StartsWith("%"))
                                {
                                    ipp = Convert.ToInt16(variableNr.Remove(0, 1));
                                }
                                else
                                {
                                    ipp = Convert.ToInt16(variableNr);
                                    variableNr = "%" + ipp.ToString();
                                }
                            }
                            catch (Exception)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nCouldn't parse variable index (pseudoCombobox Valie).");
                            }
                            try
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nSelected Varible Index: " + variableNr);
                                // Enum.Parse on the Males text is case-sensitive. A bad value
                                // throws into the catch at the end of this case.
                                IvrAction iactionf = new IvrAction()
                                {
                                    actionType = IvrActions.VariableMessage,
                                    ActionVariable = variableNr,
                                    UseTts = false,
                                    VariableMale = (Males)Enum.Parse(typeof(Males), svarMale)
                                };

                                Call calltocom = new Call(new QueueItem())
                                {
                                    VariableString = variables,
                                    IvrScenario = "default",
                                };
                                IVR ivrc = new IVR(null, "222222", calltocom);                                
                                IvrNode ivrNode = new IvrNode()
                                {
                                    NodeName = "testNode",
                                    NodeActions = new List<IvrAction>()
                                    {
                                        iactionf
                                    },
                                ivr = ivrc
                                };
                                ivrNode.language = langvarTestSelected;
                                // The substituted message template is built around the '%N' text,
                                // so the printed line shows the replacement in context.
                                string vartext = NodeMessageVariablesReplacement.ReplaceVariableWithValue(ivrc, "message with variable " + variableNr + " test.", langvarTestSelected);
                                // Console code page 866 (DOS Cyrillic) is used for Russian and 850
                                // (DOS Western European) otherwise, before writing to
                                // System.Console.
                                if(langvarTestSelected == "ru")
                                {
                                    Console.OutputEncoding = Encoding.GetEncoding(866);
                                }
                                else
                                {
                                    Console.OutputEncoding = Encoding.GetEncoding(850);
                                }
                                Console.WriteLine("\r\nMessage with variable value:\r\n" + vartext + "\r\n");
                            }
                            catch (Exception parseExc)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nError! " + parseExc.Message);
                            }


                        break;
                        // Same voice selection and text input as TEST AWS, with the same uncaught
                        // exceptions. PlayTextWithVoice receives the Voice object and false.
                        case "TEST POLLY":
                            string path = string.Empty;
                            string pollyText = string.Empty;
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nSelect Voice:");
                            AwsPolly awsP = new AwsPolly(core.settings);
                            List<Amazon.Polly.Model.Voice> voicesP = awsP.PopulateVoces();
                            foreach (Amazon.Polly.Model.Voice s in voicesP)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(voicesP.IndexOf(s).ToString() + ". " + s.LanguageName);
                            }
                            int selectedP = Convert.ToInt32(LaNet.TCP.TcpConsole.TcpConsole.ReadLine());
                            if((voicesP[selectedP].LanguageName == "Russian") || (voicesP[selectedP].LanguageName == "Romanian"))
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(voicesP[selectedP].LanguageName + " Voice selected. You have to open some text file with required text. Enter file name:");
                                path = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                                if(!string.IsNullOrEmpty(path))
                                {
                                    using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
                                    {
                                        while(!reader.EndOfStream)
                                        {
                                            pollyText += reader.ReadLine();
                                        }
                                    }                                                                        
                                }
                            }
                            else
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter text:");
                                pollyText = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            }                            
                            awsP.PlayTextWithVoice(pollyText, voicesP[selectedP], false);
                        break;
                        case "TEST ROM":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter number: ");
                        string returnReadLine7 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        double nr = -1;
                        // double.TryParse uses the current culture, so the decimal separator
                        // follows the machine's settings.
                        if(double.TryParse(returnReadLine7, out nr))
                        {
                            try
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Currency?[y - yes/any other key - no]");
                                if (LaNet.TCP.TcpConsole.TcpConsole.ReadLine().ToLower() == "y")
                                {
                                    // The Conversie.ConversieNumarDouble result is printed with
                                    // the currency flag set only for 'y' or 'Y'.
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(Conversie.ConversieNumarDouble(nr, true));
                                }
                                else
                                {
                                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(Conversie.ConversieNumarDouble(nr, false));
                                }
                                // The value is cast to int, which truncates toward zero: 12.7
                                // gives 12 and -3.9 gives -3. An exception from either conversion
                                // prints one failure message.
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine(Conversie.ConversieNumarIntreg((int)nr));
                            }
                            catch(Exception)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Couldn't convert to words!");
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Wrong double fo0rmat!");
                        }
                        break;
                        case "TEST VS":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter variables string:");
                        string variables1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        // The variable string is validated first. Any checker text other than line
                        // breaks counts as an error and ends the case.
                        string formatCheckResult = VarFormatChecker.CheckVariableFormat(variables1);
                        if (!string.IsNullOrEmpty(formatCheckResult.Replace("\r\n", "")))
                        {
                            return_res = true;
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nIncorrect variable format! " + formatCheckResult);
                            break;
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter variable order number(%X):");
                        string variableNr1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        string langvarTestSelected1 = "ru";
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter languge(ru - russian/en - english/ro - romanian):");
                        langvarTestSelected1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        string svarMale1 = "m";
                        if (langvarTestSelected1 != "en")
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter variable male(f/m/n):");
                            svarMale1 = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        }
                        int ipp1 = 1;
                        try
                        {

                            // Same '%N' normalisation as TEST MESSAGE VAR.
                            if (variableNr1.StartsWith("%"))
                            {
                                 ipp1 = Convert.ToInt16(variableNr1.Remove(0, 1));
                            }
                            else
                            {
                                ipp1 = Convert.ToInt16(variableNr1);
                                variableNr1 = "%" + ipp1.ToString();
                            }
                        }
                        catch (Exception)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nCouldn't parse variable index (pseudoCombobox Value).");
                        }
                        try
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("\r\nSelected Variable Index: " + variableNr1);
                            IvrAction iaction = new IvrAction()
                            {
                                actionType = IvrActions.VariableMessage,
                                ActionVariable = variableNr1,
                                UseTts = false,
                                VariableMale = (Males)Enum.Parse(typeof(Males), svarMale1)
                            };

                            // The Call's variable string is the '%N' index followed directly by
                            // the typed string, so '%2' and 'x' become '%2x'.
                            Call calltocom1 = new Call(new QueueItem())
                            {
                                VariableString = variableNr1 + variables1
                            };
                            calltocom1.IvrScenario = "test_vs";

                            IVR ivrc = new IVR(true, calltocom1);
                            IvrNode ivrNode = new IvrNode()
                            {
                                NodeName = "testNode",
                                NodeActions = new List<IvrAction>()
                                    {
                                        iaction
                                    },
                                ivr = ivrc
                            };
                            ivrNode.language = langvarTestSelected1;
                            // CombineVariableMessages runs twice on the same node. The first run,
                            // with the last argument true, aborts the case when its
                            // wavCombineResult is non-empty.
                            GlobalTypes.IVR.CombineVariableMessages combVarTest1 = new CombineVariableMessages(
                                                                                                                 ivrNode,
                                                                                                                 calltocom1.VariableString,
                                                                                                                 null,
                                                                                                                 null,
                                                                                                                 true
                                                                                                                );
                            if (!string.IsNullOrEmpty(combVarTest1.wavCombineResult))
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nCouldn't assemby variable!" + combVarTest1.wavCombineResult);
                                break;
                            }
                            // The values printed next come from this second run, with false: the
                            // node's first action messFileName, the assembled file name and the
                            // length of the action's VariableMemoryStream.
                            combVarTest1 = new CombineVariableMessages(ivrNode,
                                                                       calltocom1.VariableString,
                                                                       null,
                                                                       null,
                                                                       false
                                                                       );
                            string vartext1 = ivrNode.NodeActions[0].messFileName;
                            // The original console encoding is saved here and restored after
                            // printing. 866 is used for ru, 65001 (UTF-8) for ro and 850
                            // otherwise.
                            System.Text.Encoding orig = System.Console.OutputEncoding;
                            if (langvarTestSelected1 == "ru")
                            {
                                Console.OutputEncoding = Encoding.GetEncoding(866);
                            }
                            else if (langvarTestSelected1 == "ro")
                            {
                                Console.OutputEncoding = Encoding.GetEncoding(65001);
                            }
                            else
                            {
                                Console.OutputEncoding = Encoding.GetEncoding(850);
                            }
                            Console.WriteLine("\r\n" + vartext1 + "\r\n");
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nVariable in words:\r\n" +
                                                                      combVarTest1.assembledVariableMessageFileName +
                                                                      "\r\nLength: " +
                                                                      iaction.VariableMemoryStream?.Length.ToString());
                            Console.OutputEncoding = orig;


                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nPlay in-memory file?(yes - y/no - any key)\r\n");
                            string ans = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                            if(ans.ToUpper() == "Y")
                            {
                                // The stream is rewound and copied into a separate MemoryStream so
                                // SoundPlayer starts from the beginning. A null
                                // VariableMemoryStream throws here and is caught below.
                                iaction.VariableMemoryStream.Position = 0;
                                using(MemoryStream mems = new MemoryStream())
                                {
                                    iaction.VariableMemoryStream.CopyTo(mems);
                                    mems.Position = 0;
                                    System.Media.SoundPlayer ab = new System.Media.SoundPlayer(mems);
                                    ab.Play();
                                }
                            }
                            
                        }
                        catch (Exception e5)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nError! " + e5.Message);
                        }
                        break;

                    // Unregisters one manager by index, or every manager with '*'.
                    case "UNREGISTER":
                        string numunreg = String.Empty;
                        foreach (CallManager.CallManager administratorInterfaceAccount in core.ActiveCallManagers)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.Write("Nr: " + core.ActiveCallManagers.IndexOf(administratorInterfaceAccount) + "\r\n" + administratorInterfaceAccount.accountName + "\r\n" + administratorInterfaceAccount.AccountID.ToString());
                        }
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nEnter account Nr:");
                        numunreg = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        if (numunreg != "*")
                        {
                            int accToUnreg = -1;
                            if (int.TryParse(numunreg, out accToUnreg))
                            {
                                if (accToUnreg >= 0 && accToUnreg < core.ActiveCallManagers.Count)
                                {
                                    CallManager.CallManager cmToUnreg = core.ActiveCallManagers[accToUnreg];
                                    CallManager.RegistrationResultHandler unregHandler = null;
                                    // unregHandler is declared before it is assigned so the
                                    // delegate can detach itself when the first result arrives.
                                    unregHandler = delegate (string result, Guid cmAccountID)
                                    {
                                        cmToUnreg.EventRegistrationResultReceived -= unregHandler;
                                        // Only 'Registration Removed' closes the manager and
                                        // removes it from the list. Any other result is printed
                                        // and the manager stays.
                                        if(result == "Registration Removed")
                                        {
                                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Call Manager " + cmToUnreg.sipAccount.AccountName + " Sip Client unregistered.");
                                            cmToUnreg.Close();
                                            core.ActiveCallManagers.Remove(cmToUnreg);
                                        }
                                        else
                                        {
                                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Call Manager " + cmToUnreg.sipAccount.AccountName + " Sip Client unregister result: " + result);
                                        }
                                    };
                                    // The handler is attached before Unregister is sent, so an
                                    // early result is not missed.
                                    cmToUnreg.EventRegistrationResultReceived += unregHandler;
                                    core.ActiveCallManagers[accToUnreg].Unregister(core.ActiveCallManagers[accToUnreg].AccountID);
                                }
                            }
                            else { LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Incorrect Number!"); }
                        }
                        else
                        {
                            // With '*', Unregister is sent to every manager and the list is
                            // cleared at once, without waiting for any results.
                            foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                            {
                                cm.Unregister(cm.AccountID);
                            }
                            core.ActiveCallManagers.Clear();
                        }
                        break;
                        // Imports a CSV into queue items without touching core.QueueItems and
                        // stores each item through DataBaseJob.ProcessItemInput.
                        case "UPLOAD DB INPUT":
                        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Enter file name:");
                        string filen = LaNet.TCP.TcpConsole.TcpConsole.ReadLine();
                        string insResult = "";
                        var inputItems = CsvWorker.ImportQueue(filen, core.settings, true);
                        if (inputItems == null)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nError with CSV file parsing. Path: " + Path.GetFullPath(filen));
                            break;
                        }
                            foreach(QueueItem item in inputItems)
                            {
                                // Each item gets its own QueueData, with a name built when that
                                // item is processed and with unpadded date parts, so items of one
                                // upload can differ in the seconds.
                                item.Queue = new QueueData()
                                {
                                    QueueName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filen) + "_" + DateTime.Now.Day.ToString() + "-" +
                                                                                                                                    DateTime.Now.Month.ToString() + "-" + DateTime.Now.Year.ToString()
                                                                                                                                    + " " + DateTime.Now.Hour.ToString() +
                                                                                                                                    "_" + DateTime.Now.Minute.ToString() +
                                                                                                                                    "_" + DateTime.Now.Second.ToString())
                                };
                                // The loop stops at the first result other than 'OK'; that result
                                // is not printed.
                                insResult = DataBaseJob.ProcessItemInput(item, false);
                                if(insResult != "OK")
                                {
                                    break;
                                }
                            }
                        break;
                        // Lists each in-memory WAV byte array by key, with its length in bytes.
                        case "WAV IN-MEMORY":
                        if (NodesMemoryStreamsCollection.ByteArrayCollection != null && NodesMemoryStreamsCollection.ByteArrayCollection.Count > 0)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("In-memory wav collection:");
                            foreach (KeyValuePair<string, byte[]> kvp in NodesMemoryStreamsCollection.ByteArrayCollection)
                            {
                                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("wav byte array name: " + kvp.Key + "\nlength: " + kvp.Value.Length);
                            }
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("There aren't any in-memory wav byte arrays.");
                        }

                        break;
                        // Prints core.wsServer.GetAllConnectionDetails when core.wsServer exists.
                        case "WS GET ALL CONNECTIONS":
                        if (core.wsServer != null)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine(core.wsServer.GetAllConnectionDetails());
                        }
                        else
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Web Server is not initialized.");
                        }
                        break;
                    // Reached only by input that passes the scheme check but has no case here; it
                    // reports the command as not handled.
                    default:
                        return_res = false;
                        break;
#endregion
                }

            }

            return return_res;
        }


        static void Wout_PlaybackStopped(object sender, Wave.StoppedEventArgs e)
        {

        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this runs alongside
        /// console commands and shares demoAttempts, checkTimer and tcore with them.
        /// </summary>
        public static void CheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each tick decrements the counter while it is positive. The tick that finds it at 0
            // shuts the demo down.
            if (demoAttempts > 0)
            {
                demoAttempts--;
            }
            else
            {
                // Stops and disposes the timer and detaches this handler, so no further ticks
                // arrive.
                checkTimer.Stop();
                checkTimer.Elapsed -= CheckTimer_Elapsed;
                checkTimer.Dispose();
                // Builds a Checker from the settings of the Core kept in tcore.
                Checker chk = new Checker(tcore.settings);
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Disabling features... ");
                // Nulling the field lets a later DEMO create and wire a new timer.
                checkTimer = null;
            }
        }

        /// <summary>
        /// Raises an established event on one active manager's synchro data provider, for the S0 to
        /// S3 commands.
        /// </summary>
        private static void MakeSignal(int nr, Core core)
        {
            // Count > nr makes nr a valid index; otherwise nothing happens.
            if (core.ActiveCallManagers.Count > nr)
            {
                // The SynchroData holds 0L, the manager's accountName, its ivr.currentDestination,
                // its AccountID and the current time. The manager must have a synchroDataProvider
                // and an ivr, or this line throws.
                core.ActiveCallManagers[nr].synchroDataProvider.OnEventEstablished(new LaNet.Integration.SynchroData(0L,
                    core.ActiveCallManagers[nr].accountName,
                    core.ActiveCallManagers[nr].ivr.currentDestination,
                    core.ActiveCallManagers[nr].AccountID, DateTime.Now));
            }
        }
    }
}
