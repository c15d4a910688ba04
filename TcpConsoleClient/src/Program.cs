/*
 * Console client that sets up code page and colors, lets the user pick a network card, then finds
 * servers over UDP broadcast and talks to one over TCP. Main stores its settings in cp.txt and
 * puts the chosen card's IPv4 address in static fields, then calls SendBroadcastUDP, which starts
 * a receiver thread on port 60607 and broadcasts announcements to ports 60656 to 60675. Messages
 * passed to UdpReceiver_UDP_BroadcastReceivedEvent set the connection countdown, and a reported
 * timeout after a server was found starts StartConsole's command loop. Connect opens a TCP sender
 * to the server port and a listener thread on port+50; Send writes commands while the listener
 * prints replies and answers heartbeats. Close broadcasts a closing notice and releases the static
 * streams, sockets and timers.
 */
using TcpConsoleClient.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;

namespace TcpConsoleClient
{
    class StartTcpConsoleClient
    {
        //connection timer attributes
        private static int connectionTime = 30;
        /// <summary>
        /// Set when the countdown passes zero; the StartConsole loop then stops, and an empty input
        /// line closes the client.
        /// </summary>
        private static bool timerExpired = false;
        /// <summary>
        /// Ticks every 400 ms to draw progress dots while the UDP replies are awaited.
        /// </summary>
        private static System.Timers.Timer waitUDP_Timer;//this check if server broadcast its IP address

        /// <summary>
        /// Base UDP port: the receiver listens on udpPort+1 (60607), and notices go to
        /// udpPort+50+n, e.g. 60656 for n = 0.
        /// </summary>
        private static int udpPort = 60606;
        /// <summary>
        /// Port of the last Connect, kept as text and appended to every "Remote Console Closed:"
        /// notice; empty until a connect.
        /// </summary>
        private static string usedServerPort = string.Empty;
        /// <summary>
        /// Set once any server reply is parsed; it decides whether a receiver timeout opens the
        /// command loop or ends with an error.
        /// </summary>
        private static bool serverFound = false;
        private static List<IPAddress> myIpadrList;
        /// <summary>
        /// Chosen card's address with udpPort; every UDP_Sender here is created with it.
        /// </summary>
        private static IPEndPoint localUDP_Endpoint;//if we use epsecific NIC to get server UDP packets
        private delegate bool ConsoleEventDelegate(int eventType);
        /// <summary>
        /// Kept in a static field so the delegate handed to native code is not garbage collected
        /// while it is registered.
        /// </summary>
        private static ConsoleEventDelegate handler;
        /// <summary>
        /// Windows console control handler registration; Main calls it only on Win32NT.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add);

        //sender side attributes
        private static System.Timers.Timer connectionTimer;
        /// <summary>
        /// TCP connection to the server; Send writes every command through its stream.
        /// </summary>
        private static TcpClient sender;
        /// <summary>
        /// Listener on the server port + 50 that receives the server's output.
        /// </summary>
        private static TcpListener receiver;
        /// <summary>
        /// Last typed line, rewritten to protocol words such as "remoteClosed" or "KeyEnterPressed"
        /// before sending.
        /// </summary>
        private static string currentCmd;
        private static NetworkStream sendStream;
        private static NetworkStream receiverStream;
        private static string myIpAddress; //every time when a server is discover we should be sure that we connect to it from the same NIC
        private static int serverIdx = 9;
        /// <summary>
        /// Row where the progress dots are drawn, taken just after the NIC choice.
        /// </summary>
        private static int startRow = 0;
        /// <summary>
        /// Column of the next dot; each timer tick advances it by one.
        /// </summary>
        private static int pointPosition = 0;
        /// <summary>
        /// Row where the countdown is overwritten, set two rows above the cursor when the command
        /// loop starts.
        /// </summary>
        private static int lastRow;
        

        public static void Main(string[] args)
        {
            // Must exist before the NIC listing adds addresses to it.
            myIpadrList = new List<IPAddress>();
            // Created here but started only by the first-time path of SendBroadcastUDP.
            waitUDP_Timer = new System.Timers.Timer(400);
            waitUDP_Timer.AutoReset = true;
            waitUDP_Timer.Elapsed += WaitUDP_Timer_Elapsed;

            //add ctrl-c handler for send all our show we are gone
            handler = new ConsoleEventDelegate(ConsoleEventCallback);
            // The kernel32 call exists only on Windows, so other platforms get no close handler.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetConsoleCtrlHandler(handler, true);

            // Saved defaults: line one of cp.txt is the code page, line two the color; both stay
            // empty when the file is missing.
            string cpFile = string.Empty;
            string cpColors = string.Empty;
            //first check default code page 
            if (File.Exists("cp.txt"))
            {
                using (StreamReader sr = new StreamReader("cp.txt", Encoding.UTF8))
                {
                    cpFile = sr.ReadLine();
                    cpColors = sr.ReadLine();
                }
            }

            Console.Title = "DCS Lab Remote Console";
            // These buffer and window size setters are supported only on Windows.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Console.BufferHeight = 5000;
                Console.WindowHeight = Console.LargestWindowHeight - 5;
                Console.WindowWidth = Console.LargestWindowWidth - 20;
                Console.BufferWidth = Console.LargestWindowWidth - 20;
            }


            //now the code page string
            Console.WriteLine("Enter code page identifier if require(Enter - to continue with default):");
            string cp = Console.ReadLine();
            string useCp;
            // Typed input wins; pressing Enter alone falls back to the value from cp.txt.
            if (!string.IsNullOrEmpty(cp))
            {
                useCp = cp;
            }
            else
            {
                useCp = cpFile;
            }
            int cps = -1;//code page
            // Empty or non-numeric text leaves the console encoding unchanged; e.g. "65001"
            // selects UTF-8.
            if (Int32.TryParse(useCp, out cps))
            {
                try
                {
                    // GetEncoding throws for an unknown identifier, which the catch reports
                    // without stopping the program.
                    Console.OutputEncoding = System.Text.Encoding.GetEncoding(cps);
                    Console.InputEncoding = System.Text.Encoding.GetEncoding(cps);
                }
                catch (Exception)
                {
                    Console.WriteLine("Unsupported code page: " + cps);
                }
            }
            Console.WriteLine("Check cyrillic: Проверка - кирилица.");

            //now the colors
            Console.WriteLine("Select color for background:(0(or Enter) - black, 1 - blue, 2 - yellow, 3 - purple, 4 - green, 5 - white");
            
            string clrs = Console.ReadLine();
            string useClrs;
            // Same rule as the code page: typed value first, then the saved one.
            if (!string.IsNullOrEmpty(clrs))
                useClrs = clrs;
            else
                useClrs = cpColors;
            int clr = -1;//color
            // Numbers outside 0 to 5 get black on white from GetColors; non-numeric text leaves
            // the colors as they are.
            if (Int32.TryParse(useClrs, out clr))
            {
                ConsoleColor[] cc = GetColors(clr);
                Console.BackgroundColor = cc[0];
                Console.ForegroundColor = cc[1];
                // Clear repaints the whole buffer so the new background fills the window.
                Console.Clear();
            }
            // Both values are written back as chosen, so the next run offers them as defaults.
            using (StreamWriter sw = new StreamWriter("cp.txt", append: false, encoding: Encoding.UTF8))
            {
                sw.WriteLine(useCp);
                sw.WriteLine(useClrs);
            }

            //write down available network intrfaces
            int chooseNIC = -1;
            // Maps each printed NIC number to the first IPv4 address found on that card.
            Dictionary<int, IPAddress> nicAddresses = new Dictionary<int, IPAddress>();

            // The printed NIC number is the card's index in the GetAllNetworkInterfaces array;
            // loopback cards are skipped but keep their index.
            for (int n = 0; n < System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Length; n++)
            {
                if (System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()[n].NetworkInterfaceType !=
                    System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                {
                    Console.WriteLine(("NIC Nr " + n).PadRight(30, ' ') + "Network Interface Type: "
                        + System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()[n].NetworkInterfaceType.ToString() +
                        "\r\nName: " + System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()[n].Name);

                    foreach (UnicastIPAddressInformation ip in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()[n].GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses are listed and stored.
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            Console.WriteLine(ip.Address.ToString());
                            myIpadrList.Add(ip.Address);
                            // Only the first IPv4 address per card is kept; a card with none is
                            // missing from the map, so picking it fails and the prompt repeats.
                            if (!nicAddresses.ContainsKey(n))
                                nicAddresses.Add(n, ip.Address);
                        }
                    }
                }
            }

            Console.WriteLine("Select NIC to start");
            while (true)
            {
                string choise = Console.ReadLine();
                // Taken after the input so the dots appear on the row the cursor reaches after the
                // choice.
                startRow = Console.CursorTop;
                try
                {
                    // The number entered is the printed NIC number and selects that card's first
                    // IPv4 address. Non-numeric or unknown input throws, is caught, and the prompt repeats.
                    chooseNIC = Convert.ToInt16(choise);
                    myIpAddress = nicAddresses[chooseNIC].ToString();
                    // UDP notices leave from the chosen card's address on udpPort.
                    localUDP_Endpoint = new IPEndPoint(nicAddresses[chooseNIC], udpPort);
                }
                catch
                {
                    Console.WriteLine("Incorrect NIC number!!! Press any key to try again.");
                    continue;
                }

                break;
            }
            // The receiver thread started here is a foreground thread, so the process keeps
            // running after Main returns.
            SendBroadcastUDP(udpPort, true);
        }

        //Console displays broadcasting UDP message
        private static void WaitUDP_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread: it moves to row startRow at column pointPosition, writes one
            // dot and restores the cursor, e.g. the third tick writes at column 3 without moving
            // the user's input position.
            pointPosition++;
            int prCurrentsRow = Console.CursorTop;
            int prCurrentsCoulm = Console.CursorLeft;
            Console.CursorTop = startRow;
            Console.CursorLeft = pointPosition;
            Console.Write('.');
            Console.CursorTop = prCurrentsRow;
            Console.CursorLeft = prCurrentsCoulm;
        }

        static bool ConsoleEventCallback(int eventType)
        {
            // Only event type 2 sends the closing notice; other control events pass straight
            // through.
            if (eventType == 2)
            {
                IPEndPoint local = new IPEndPoint(IPAddress.Broadcast, udpPort);
                // Send failures are swallowed so the console can still close.
                try
                {
                    using (UDP_Sender udpSender = new UDP_Sender(SocketOptionName.Broadcast, localUDP_Endpoint))
                    {
                        // Twenty notices to ports 60656 to 60675, each carrying usedServerPort,
                        // which is empty if no connect happened.
                        for (int n = 0; n < 20; n++)
                        {
                            //send 20 times so server should receive at least one packet
                            IPEndPoint remote = new IPEndPoint(IPAddress.Broadcast, udpPort + 50+n);
                            udpSender.Send(System.Text.Encoding.UTF8.GetBytes("Remote Console Closed:" + usedServerPort), remote);
                        }
                    }
                }
                catch
                {
                    //do nothing
                }
                
            }
            // Returning false lets the next handler in the chain run the default action.
            return false;
        }

        private static void Connect(string ip, int sendingPort, string text)

        {
            // Stored for the closing notices sent by Close and the control handler.
            usedServerPort = sendingPort.ToString();

            // The handshake text is this client's own address string; e.g. server port 7000 gives
            // a listener on port 7050 at that address.
            ConnectSender(ip, sendingPort, myIpAddress);
            StartReceiver(myIpAddress, sendingPort + 50, null, null);
        }

        private static void StartConsole()
        {
            // Counts connectionTime down once a second; the listener thread stops it when the
            // server connects back.
            connectionTimer = new System.Timers.Timer(1000);
            connectionTimer.AutoReset = true;
            connectionTimer.Elapsed += ConnectionTimer_Elapsed;
            connectionTimer.Start();

            Console.Write("Enter:\r\n\t cnct[or -c] <serverip> <server port> [my ip] [-s]\t(use [-s] if you want to save connection parameters)\r\n" +
                          "or:\r\n\t cnct <-s> \t\tto use saved connection parameters\r\n");
            currentCmd = string.Empty;
            // ReadLine blocks, so an expired timer is noticed only after the next line is entered.
            while (currentCmd != "close" && !timerExpired)
            {
                currentCmd = Console.ReadLine();

                if (currentCmd.StartsWith("cnct ") || currentCmd.StartsWith("-c "))
                {
                    // Splitting on single spaces makes the part count choose the form: 2 parts for
                    // saved parameters, 3 for ip and port, 4 for ip, port and "-s" or an own
                    // address.
                    string[] connectParams = currentCmd.Split(' ');

                    if (connectParams.Length == 2)
                    {
                        if (connectParams[1] == "-s")
                        {
                            if (!File.Exists("cparams.txt"))
                                Console.WriteLine("File not found.");
                            else
                            {
                                List<string> savedparams = new List<string>();
                                using (StreamReader sr = new StreamReader("cparams.txt", Encoding.Default))
                                {
                                    // Reads four lines as written by the four-part "-s" form:
                                    // prefix, ip, port, "-s"; index 1 is the ip and index 2 the
                                    // port.
                                    for (int i = 0; i < 4; i++)
                                    {
                                        savedparams.Add(sr.ReadLine());
                                    }
                                }
                                Connect(savedparams[1], Convert.ToInt32(savedparams[2])
                                    , null);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Missing arguments!!!");
                        }
                    }

                    if (connectParams.Length == 3)
                    {
                        int port;
                        if (Int32.TryParse(connectParams[2], out port))
                            Connect(connectParams[1], port, null);
                        else
                            Console.WriteLine("Invalid port!!!");
                    }
                    // With "-s" all four parts are saved before connecting; otherwise a parsable
                    // fourth part replaces myIpAddress, which then serves both the handshake and
                    // the listener address.
                    if (connectParams.Length == 4)
                    {
                        if (connectParams[3] == "-s")
                        {
                            using (StreamWriter sw = new StreamWriter("cparams.txt", append: false, encoding: Encoding.Default))
                            {
                                for (int i = 0; i < connectParams.Length; i++)
                                {
                                    sw.WriteLine(connectParams[i]);
                                }
                            }
                        }
                        else
                        {
                            IPAddress clientAddress;
                            if (IPAddress.TryParse(connectParams[3], out clientAddress))
                            {
                                myIpAddress = clientAddress.ToString();
                            }
                        }
                        Connect(connectParams[1], Convert.ToInt32(connectParams[2])
                            , null);
                    }
                    // Keeps the connect line from also being sent to the server as a command.
                    continue;
                }

                // "exit" sends "remoteClosed" and closes this side's streams and sockets without
                // Close's broadcast or timer cleanup; the fields keep their closed objects.
                if (currentCmd.StartsWith("exit"))
                {
                    currentCmd = "remoteClosed";
                    Send(currentCmd);
                    if (sendStream != null)
                        sendStream.Close();
                    if (sender != null)
                        sender.Close();
                    if (receiverStream != null)
                        receiverStream.Close();
                    if (receiver != null)
                        receiver.Stop();
                    return;
                }


                // Same teardown as "exit", but the server is sent "console".
                if (currentCmd.StartsWith("console"))
                {
                    currentCmd = "console";
                    Send(currentCmd);
                    if (sendStream != null)
                        sendStream.Close();
                    if (sender != null)
                        sender.Close();
                    if (receiverStream != null)
                        receiverStream.Close();
                    if (receiver != null)
                        receiver.Stop();
                    return;
                }

                // Send pauses 150 ms after "close" before Close broadcasts and releases
                // everything.
                if (currentCmd.StartsWith("close"))
                {
                    currentCmd = "close";
                    Send(currentCmd);
                    Close();
                    return;
                }

                // Rediscovery replaces the dot timer and repeats the first-time broadcast with a
                // new receiver thread.
                if (currentCmd == "--get servers" || currentCmd == "-gs")
                {
                    waitUDP_Timer = new System.Timers.Timer(400);
                    waitUDP_Timer.AutoReset = true;
                    waitUDP_Timer.Elapsed += WaitUDP_Timer_Elapsed;
                    SendBroadcastUDP(udpPort, true);
                }
                else
                {
                    // An empty line is sent as "KeyEnterPressed" while time remains, since empty
                    // text would give zero bytes; after expiry it closes instead.
                    if (currentCmd == "" && !timerExpired)
                    {
                        currentCmd = "KeyEnterPressed";
                    }
                    if (currentCmd == "" && timerExpired)
                    {
                        Close();
                        return;
                    }
                    // Other lines go out verbatim; Send does nothing until a connection stream
                    // exists.
                    Send(currentCmd);
                }
            }
        }

        private static void ConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread each second.
            connectionTime--;
            // Starting from 30, the 31st tick reaches -1; ReadKey then blocks this timer thread
            // until a key is pressed.
            if (connectionTime < 0)
            {
                connectionTimer.Stop();
                Console.WriteLine("\r\nYou have to restart console.");
                timerExpired = true;
                Console.ReadKey();
                return;
            }
            int prCurrentRow = Console.CursorTop;
            int prCurrentsCol = Console.CursorLeft;
            Console.CursorLeft = 0;

            // Writes the count at column 0 of lastRow as two digits, e.g. 7 as "07", then returns
            // the cursor.
            Console.CursorTop = lastRow;
            Console.WriteLine(connectionTime.ToString().PadLeft(2, '0'));
            Console.CursorLeft = prCurrentsCol;
            Console.CursorTop = prCurrentRow;
        }

        private static void ConnectSender(string server, int sendingPort, string message)
        {
            try
            {
                // The TcpClient constructor connects synchronously and throws SocketException when
                // nothing accepts on that port.
                Thread.Sleep(200); //wait until the server closed current listener 
                sender = new TcpClient(server, sendingPort);
                // A null message makes GetBytes throw ArgumentNullException, which the first catch
                // prints.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(message);
                sendStream = sender.GetStream();
                // Sending a message for Handshake
                sendStream.Write(data, 0, data.Length);
                Console.WriteLine("\r\nYou are trying to connect to: {0}  port {1}"
                    , server, sendingPort + "\r\n");
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine("ArgumentNullException: {0}", e);
            }
            catch (SocketException)
            {
                Console.WriteLine("Server doesn't reply at " + server + ":" + sendingPort);
                Close();
            }
        }

        private static void StartReceiver(string myAddress, int listeningPort, string login, string password)

        {
            // Runs on its own thread because AcceptTcpClient and Read block.
            Thread threadReceive = new Thread(() =>
            {
                receiver = null;

                try
                {
                    IPAddress listenAddress = IPAddress.Parse(myAddress);
                    if (receiver == null)
                        receiver = new TcpListener(listenAddress, listeningPort); //Handshake port


                    receiver.Start();
                    byte[] bytesReceived = new byte[4096];
                    string login_password = null;
                    // Accepts one server connection at a time; when the server ends it, Read
                    // returns 0 and the loop waits for the next one.
                    while (true)
                    {
                        Console.Write("Waiting for a connection confirmation... \r\n");
                        TcpClient tcpClient = receiver.AcceptTcpClient();
                        // The first accepted connection stops the countdown.
                        connectionTimer.Stop();
                        login_password = null;
                        receiverStream = tcpClient.GetStream();
                        int bytesRead;
                        // Each read of up to 4096 bytes is decoded as UTF-8 on its own, so text
                        // split across reads is printed in pieces.
                        while ((bytesRead = receiverStream.Read(bytesReceived, 0, bytesReceived.Length)) != 0)
                        {
                            login_password = System.Text.Encoding.UTF8.GetString(bytesReceived, 0, bytesRead);
                            // A heartbeat is answered only when one read holds exactly
                            // "__HEARTBEAT"; everything else is printed.
                            if (login_password != "__HEARTBEAT")
                                Console.WriteLine(login_password + "\r\n");
                            else
                                Send("__HEARTBEAT_ACK");
                        }
                    }
                }
                catch (SocketException e)
                {
                    Console.WriteLine("SocketException: {0}", e);
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    // The listener is stopped on every exit path of the thread.
                    if (receiver != null)
                        receiver.Stop();
                }
            });
            threadReceive.Start();

        }

        private static void Send(string message)
        {
            // Before a connect, after Close, or when the connection failed before the stream was
            // taken, the message is dropped silently.
            if (sendStream != null)
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(message);
                // Fetches the stream again from the TCP client before each write.
                sendStream = sender.GetStream();
                sendStream.Write(data, 0, data.Length);
                if (message == "close") //give time to close console on server
                    Thread.Sleep(150);
            }
        }

        private static void GetMyIP(int nic = 0)
        {

            // Only nic == -1 resolves the host name and takes its first IPv4 address; any other
            // value returns without changes.
            if (nic == -1)
            {
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostEntry(Dns.GetHostName()).HostName);
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        myIpAddress = ip.ToString();
                        break;
                    }
                }
            }
            else
            return;

        }

        /// <summary>
        /// tell tcp servers listening on udpSendingPort to identify themselves
        /// </summary>
        private static void SendBroadcastUDP(int udpSendingPort, bool firstTime)
        {
            try
            {
                // The receiver runs on its own thread, listening on myIpAddress at port+1 (60607).
                Thread threadReceiveUdp = new Thread(() =>
                {
                    using (UDP_BroadcastReceiver modbusReceiver = new UDP_BroadcastReceiver())
                    {
                        try
                        {
                            // The first call passes 30000 to the receiver and later calls pass 0.
                            if (firstTime)
                                modbusReceiver.StartReceiver(myIpAddress, udpSendingPort + 1, 30000);
                            else
                                modbusReceiver.StartReceiver(myIpAddress, udpSendingPort + 1, 0);
                        }
                        catch
                        {
                            // A failed start is reported and waits for a key before the thread
                            // ends.
                            Console.WriteLine("UDP Connection: " + "Start receiver at endpoint " +
                            myIpAddress + ":" + (udpSendingPort + 1) + " failed.");
                            Console.ReadKey();
                        }
                        return;
                    }

                });
                threadReceiveUdp.Start();
                // Only the first call starts the dot timer and broadcasts; later calls just start
                // a new receiver.
                if (firstTime)
                {
                    waitUDP_Timer.Start();
                    using (UDP_Sender udpSender = new UDP_Sender(SocketOptionName.Broadcast, localUDP_Endpoint))
                    {
                        // Twenty notices to ports 60656 to 60675, each carrying the address and
                        // port the receiver listens on.
                        for (int n = 0; n < 20; n++)
                        {
                            //send 20 times so server should receive at least one packet
                            IPEndPoint remote = new IPEndPoint(IPAddress.Broadcast, udpSendingPort + 50 + n);
                            udpSender.Send(System.Text.Encoding.UTF8.GetBytes("Remote Console Started. Listen UDP at: " + myIpAddress + ":" + (udpSendingPort + 1).ToString()), remote);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UDP Send Error:\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                Console.ReadKey();
            }

        }

        public static void UdpReceiver_UDP_BroadcastReceivedEvent(string mess, IPEndPoint endPoint)
        {
            // Messages starting with "error" are handled first; Remove(0, 6) drops "error" and the
            // character after it.
            if (mess.StartsWith("error"))
            {
                if (mess.Contains("Universal"))
                {
                    Console.WriteLine("\r\nError: " + mess.Remove(0, 6) + "\r\n" +
                        "You have to restart Remote Tcp Console.");
                    Console.ReadKey();
                    Close();
                }
                // A timeout after a server was found starts the command loop on the calling
                // thread; without a server it is fatal.
                if (mess.Contains("TimedOutException"))
                {
                    if (serverFound)
                    {
                        // Two rows above the cursor, so the countdown overwrites a row above the
                        // input line instead of the line being typed.
                        lastRow = Console.CursorTop - 2;
                        waitUDP_Timer.Stop();
                        StartConsole();
                    }
                    else
                    {
                        waitUDP_Timer.Stop();
                        Console.WriteLine("\r\nError: " + mess.Remove(0, 6) + "\r\n" +
                        "You have to restart Remote Tcp Console.");
                        Console.ReadKey();
                        Close();
                    }
                }
            }

            //trying to convert string to int...
            try
            {
                // Expects "name:ip:port:milliseconds", e.g. a field of 30000 gives 30 seconds and
                // 2500 gives 2; an error text with fewer than four fields throws here and the
                // method returns.
                connectionTime = Convert.ToInt32(mess.Split(':')[3]) / 1000;
            }
            catch (Exception)
            {
                return;
            }

            Console.WriteLine("\r\nAvailable server: " + mess.Split(':')[0] + " at IP Address: " + mess.Split(':')[1] +
                              " Port: " + mess.Split(':')[2] +
                              "\r\nYou have " + connectionTime + " seconds to connect.\r\n\r\n\r\n");
            // From now on a receiver timeout opens the command loop instead of ending with an
            // error.
            serverFound = true;
            try
            {
                // Starts another receiver without broadcasting so more replies can be received.
                SendBroadcastUDP(udpPort, false);
            }
            catch
            {
                Console.WriteLine("UDP Connection. Server Found: " + "Start receiver at endpoint " +
                myIpAddress + ":" + (udpPort + 1) + " failed.");
            }
        }
        /// <summary>
        /// Returns {background, foreground}; unlisted values such as 9 give black on white, the
        /// same as 0.
        /// </summary>
        private static ConsoleColor[] GetColors(int bg)
        {
            switch (bg)
            {
                case 0:
                    return new[] { ConsoleColor.Black, ConsoleColor.White };
                case 1:
                    return new[] { ConsoleColor.Blue, ConsoleColor.Yellow };
                case 2:
                    return new[] { ConsoleColor.Yellow, ConsoleColor.Blue };
                case 3:
                    return new[] { ConsoleColor.Magenta, ConsoleColor.Black };
                case 4:
                    return new[] { ConsoleColor.Green, ConsoleColor.DarkRed };
                case 5:
                    return new[] { ConsoleColor.White, ConsoleColor.Black };
                default:
                    return new[] { ConsoleColor.Black, ConsoleColor.White };
            }
        }
        public static void Close()
        {
            //send broadcast that I am gone
            IPEndPoint local = new IPEndPoint(IPAddress.Broadcast, udpPort);
            // Ten notices to ports 60656 to 60665 with the last connected port.
            using (UDP_Sender udpSender = new UDP_Sender(SocketOptionName.Broadcast, localUDP_Endpoint))
            {
                for (int n = 0; n < 10; n++)
                {
                    //send 10 times so server should receive at least one packet
                    IPEndPoint remote = new IPEndPoint(IPAddress.Broadcast, udpPort + 50 + n);
                    udpSender.Send(System.Text.Encoding.UTF8.GetBytes("Remote Console Closed:" + usedServerPort), remote);
                }
            }
            // Each resource is closed and set to null, so a later Send or Close skips it.
            if (sendStream != null)
            {
                sendStream.Close();
                sendStream = null;
            }
            if (sender != null)
            {
                sender.Close();
                sender = null;
            }
            if (receiverStream != null)
            {
                receiverStream.Close();
                receiverStream = null;
            }
            if (receiver != null)
            {
                receiver.Stop();
                // Also closes the listener's underlying socket.
                receiver.Server.Close();
                receiver = null;
            }
            if (waitUDP_Timer != null)
            {
                
                // The handler is removed before disposal so the dot drawing stops; the field
                // itself keeps the disposed timer.
                waitUDP_Timer.Elapsed -= WaitUDP_Timer_Elapsed;
                waitUDP_Timer.Dispose();
            }
            
            if (connectionTimer != null)
            {
                connectionTimer.Elapsed -= ConnectionTimer_Elapsed;
                connectionTimer.Dispose();
            }
        }
    }
}
