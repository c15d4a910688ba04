/*
 * Applies add, remove and update requests, each carrying a list of queue items and the requesting
 * user, to the core's live queue. Matching is always by ItemID against core.QueueItems, and an ID
 * with no match is ignored. Each change notifies the core's matching user handler and records a
 * UserAction with a readable UserActionString on the queue manager. The batch delete and the
 * update pause the queue manager's timer while they edit the list.
 */
using GlobalTypes;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using LaNet.TCP.TcpConsole;
using SyroNix;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using CallManager;

namespace SyroNix
{
    public class FileSender
    {
        private Core core;
        private JfileIntent currentJfileIntent;

        public AutoResetEvent resetEvent;

        public FileSender(Core core, Jrequest jrequest = null)
        {
            this.core = core;
            if (jrequest != null)
            {
                Thread fileSenderThread = new Thread(() =>
                {
                    foreach (string file in jrequest.REQUESTARGS)
                    {
                        string requestedPath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + file);
                        if (!IsInsideBaseDirectory(requestedPath, AppDomain.CurrentDomain.BaseDirectory))
                        {
                            TcpConsole.WriteLine($"\r\nFile requested outside of application folder: {file}");
                            continue;
                        }

                        Jinstructions fileType = Jinstructions.UpdateFile;
                        if (file.StartsWith("NotSentReports"))
                        {
                            fileType = Jinstructions.NotSentReportFile;
                        }

                        Jinfo msgfile = new Jinfo
                        {
                            Header = Jheaders.Info,
                            CLIENTID = jrequest.CLIENTID,
                            INFO = "File...",
                            INFOVALUE = file
                        };

                        Core.On_EventDataTick(msgfile.SerializeObjectNoCache(), false, false);

                        TcpConsole.WriteLine($"\r\nFile requested: {file}");
                        currentJfileIntent = core.SendFileIntent(new FileInfo(requestedPath), fileType, jrequest.CLIENTID);
                        resetEvent = new AutoResetEvent(false);
                        TcpConsole.WriteLine($"{file} transmition started.");
                        resetEvent.WaitOne(10000);
                        Thread.Sleep(100);
                    }
             
                });
                fileSenderThread.Name = "File Sender Thread";
                fileSenderThread.IsBackground = true;
                fileSenderThread.Start();
            }
        }

        private static bool IsInsideBaseDirectory(string fullPath, string baseDirectory)
        {
            string basePath = Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public void SendNextFile(JfileIntent jfileintent)
        {
            TcpConsole.WriteLine($"\r\nFile Received ACK Received from client: {jfileintent.CLIENTID} for file: {jfileintent.FILENAME}");

            resetEvent?.Set();
        }

        public bool SendReportFileIntent(FileInfo reportFI)
        {
            currentJfileIntent = core.SendFileIntent(reportFI, Jinstructions.ReportFile, "SYSTEM");

            if (currentJfileIntent == null || currentJfileIntent.NotAllowed == true)
            {
                TcpConsole.WriteLine(new String('*', 40) + "\nUser not allowed to receive reports.");
                return false;
            }
            else
            {
                TcpConsole.WriteLine($"\r\n{reportFI.Name} report File Intent sent. Waiting 2 seconds for ACK...");
                return true;
            }
        }
    }

}
