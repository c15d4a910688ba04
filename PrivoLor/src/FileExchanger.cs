/*
 * Keeps the local Scenarios and Sounds folders under the application base directory in step with a
 * server, using the WebSocket client and the server file lists held by MonitorUI. For outgoing
 * files it compares local files with the server lists and sends one FILEINTENT message per file.
 * It then blocks for up to 10 seconds until MessageHandler.EventFileReceivedAcknowledge reaches
 * FileReceivedByServer, which signals the shared waitAckEvent. For incoming files it builds one
 * REQUEST listing the server files the client lacks. Most public entry points wait 300 ms on a
 * one-shot timer and then work on a background thread, and sends must not overlap because they all
 * share waitAckEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using GlobalTypes.Interaction;
using System.IO;
using System.Windows;
using PrivoLor.WebSockets.MessageProcessor;

namespace PrivoLor
{
    /// <summary>
    /// Subscribers get the dialog and list passed to DelayedScenarosDelivery back unchanged, once
    /// the scenario check has ended.
    /// </summary>
    public delegate void HandleScenarioFilesSent(OpenFileDialog ofd, List<string>soundFiles);
    /// <summary>
    /// Subscribers get the dialog and list passed to DelayedSoundsDelivery back unchanged, after
    /// every listed sound was sent or timed out.
    /// </summary>
    public delegate void HandleSoundFilesSent(OpenFileDialog ofd, List<string> soundFiles);
    public class FileExchanger
    {
        /// <summary>
        /// Supplies wsClient, the server's scenario and sound lists, and the change and report
        /// rights flags that every check reads.
        /// </summary>
        MonitorUI monitorUI;
        #region events
        public event HandleSoundFilesSent EventSoundsSent;
        public event HandleScenarioFilesSent EventScenariosSent;
        #endregion
        public FileExchanger(MonitorUI monitorUI)
        {
            this.monitorUI = monitorUI;
        }

        #region song delivery

        /// <summary>
        /// soundFiles is not used for sending here; the full scenario check runs, and
        /// EventScenariosSent is raised even when that check stopped early for lack of rights.
        /// </summary>
        public void DelayedScenarosDelivery(List<string> soundFiles, OpenFileDialog ofd)
        {
            System.Timers.Timer delayedTimer = new System.Timers.Timer(300);
            // One-shot timer: it fires once, then its own handler stops and disposes it.
            delayedTimer.AutoReset = false;

            delayedTimer.Elapsed += new System.Timers.ElapsedEventHandler((sender, e) =>
            {
                delayedTimer.Stop();
                delayedTimer.Dispose();
                // A separate thread is needed because the check can block for 10 seconds per file
                // waiting for acknowledgements; IsBackground lets the process exit while it still
                // runs.
                System.Threading.Thread worker = new System.Threading.Thread(() =>
                {
                    CheckScenarioFilesToSend();
                    EventScenariosSent?.Invoke(ofd, soundFiles);
                });
                worker.IsBackground = true;
                worker.Start();
            });
            delayedTimer.Start();
        }

        /// <summary>
        /// Sends each listed name from the Sounds folder in order, then raises EventSoundsSent.
        /// </summary>
        public void DelayedSoundsDelivery(List<string> soundFiles, OpenFileDialog ofd)
        {
            System.Timers.Timer delayedTimer = new System.Timers.Timer(300);
            delayedTimer.AutoReset = false;

            delayedTimer.Elapsed += new System.Timers.ElapsedEventHandler((sender, e) =>
            {
                delayedTimer.Stop();
                delayedTimer.Dispose();

                // With an empty list no worker is started and the event is raised directly on the
                // timer thread.
                if (soundFiles.Count > 0)
                {
                    System.Threading.Thread worker = new System.Threading.Thread(() =>
                    {
                        foreach (string sf in soundFiles)
                        {
                            SendSoundFileIntents(sf);    
                        }

                        EventSoundsSent?.Invoke(ofd, soundFiles);
                    });
                    worker.IsBackground = true;
                    worker.Start();
                }
                else
                {
                    EventSoundsSent?.Invoke(ofd, soundFiles);
                }
            });
            delayedTimer.Start();
        }
        /// <summary>
        /// nFile is a name relative to the Sounds folder; a missing file or a null wsClient means
        /// nothing is sent and nothing is waited for.
        /// </summary>
        void SendSoundFileIntents(string nFile)
        {
            if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\" + nFile))
            {
                FileInfo fInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\" + nFile);
                if (monitorUI.wsClient != null)
                {
                    JfileIntent JfileI = new JfileIntent() { Header = Jheaders.FILEINTENT, CLIENTID = MonitorUI.RuntimeClientID };

                    JfileI.FILENAME = nFile;
                    // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue
                    // bytes.
                    JfileI.FILELENGTH = Convert.ToInt32(fInfo.Length);
                    JfileI.FULLORIGINFILENAME = fInfo.FullName;
                    // The full path is added to the shared OfferedFiles list before the intent is
                    // sent.
                    MessageHandler.OfferedFiles.Add(fInfo.FullName);
                    JfileI.INSTRUCTION = Jinstructions.DELIVERSOUND;

                    // A fresh event is created and the handler attached before sending, so an
                    // acknowledgement that arrives quickly still finds a handler and an event to
                    // set.
                    waitAckEvent = new System.Threading.AutoResetEvent(false);
                    MessageHandler.EventFileReceivedAcknowledge += FileReceivedByServer;
                    monitorUI.wsClient?.Send(JfileI.SerializeObjectNoCache());
                    // The wait result is ignored here, so a timeout just ends the method.
                    waitAckEvent.WaitOne(10000);
                    // This covers the timeout case, where FileReceivedByServer never ran and never
                    // removed itself.
                    MessageHandler.EventFileReceivedAcknowledge -= FileReceivedByServer;
                }
            }
        }


        /// <summary>
        /// Sends every local .scn file the server does not list (names compared case-insensitively)
        /// plus every .scn file in Modified, then runs the sound check and finally deletes the
        /// Modified .scn files the server acknowledged.
        /// </summary>
        public void CheckScenarioFilesToSend()
        {
           // Both folders must exist under the base directory, because Directory.GetFiles throws
           // if either one is missing.
           var scnArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Scenarios", "*.scn").ToList();
            var modifArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Modified", "*.scn").ToList();
            #region check for scenario
            // Holds bare file names; a name missing on the server that is also in Modified is
            // added twice and sent twice.
            List<string> toSendScenarios = new List<string>();
            if (scnArr != null)
            {
                foreach (string fName in scnArr)
                {
                    bool find = false;
                    // The match ignores case, so a local "Intro.SCN" counts as present when the
                    // server lists "intro.scn".
                    foreach (string sname in monitorUI.ServerScenarioNames)
                    {
                        if (Path.GetFileName(fName).ToLower() == sname.ToLower())
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        toSendScenarios.Add(Path.GetFileName(
                            Path.GetFileName(fName)));
                    }
                }
            }

            if (modifArr != null)
            {
                foreach (string fName in modifArr)
                {
                    toSendScenarios.Add(Path.GetFileName(
                       fName));
                }
            }
            #endregion
            List<string> deliveredScenarios = new List<string>();
            if (toSendScenarios.Count > 0)
            {
                // Without change rights the method warns and returns before any send, before the
                // sound check and before any deletion, so the Modified files stay in place.
                if (!monitorUI.IsItemChangeAvailable)
                {
                    // MessageBox.Show blocks this worker thread until the user closes the box.
                    MessageBox.Show(Application.Current.FindResource("youHaveModifiedFiles").ToString() + "\n" +
                        Application.Current.FindResource("youHaveNoRights").ToString() + "\n" +
                        Application.Current.FindResource("filesWillNotBeSent").ToString(), 
                        Application.Current.FindResource("UPDATE").ToString(), 
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.No, 
                        MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                foreach (string fName in toSendScenarios)
                {
                    // Length and path always come from the Scenarios folder, even for names taken
                    // from Modified, so each such name needs a same-named file there or
                    // FileInfo.Length throws.
                    FileInfo fInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Scenarios\\" + fName);

                    if (monitorUI.wsClient != null)
                    {
                        JfileIntent JfileI = new JfileIntent() { Header = Jheaders.FILEINTENT, CLIENTID = MonitorUI.RuntimeClientID };

                        JfileI.FILENAME = fName;
                        JfileI.FILELENGTH = Convert.ToInt32(fInfo.Length);
                        JfileI.FULLORIGINFILENAME = fInfo.FullName;
                        MessageHandler.OfferedFiles.Add(fInfo.FullName);
                        JfileI.INSTRUCTION = Jinstructions.DELIVERSCENARIO;

                        waitAckEvent = new System.Threading.AutoResetEvent(false);
                        MessageHandler.EventFileReceivedAcknowledge += FileReceivedByServer;
                        monitorUI.wsClient.ws?.Send(JfileI.SerializeObjectNoCache());
                        // Only acknowledged names are recorded, and only these lead to deletion
                        // from Modified below.
                        if (waitAckEvent.WaitOne(10000))
                            deliveredScenarios.Add(fName);
                        MessageHandler.EventFileReceivedAcknowledge -= FileReceivedByServer;
                    }
                }   
            }
            // Acknowledged modified files are deleted only after both scenario and sound sends have
            // finished or timed out.
            CheckSoundFilesToSend();
            // Deletion matches on file name only: Modified\a.scn is removed only if "a.scn" was
            // acknowledged, and unacknowledged files stay for a later run.
            foreach (string fName in modifArr)
            {
                if (deliveredScenarios.Contains(Path.GetFileName(fName)))
                    File.Delete(fName);
            }
        }

        /// <summary>
        /// Sends sound files the server lacks or holds with an older write time, plus audio files
        /// from Modified, then deletes those the server acknowledged; without change rights it does nothing.
        /// </summary>
        public void CheckSoundFilesToSend()
        {
            // Returns silently; the scenario check is the one that shows the missing-rights
            // warning.
            if(!monitorUI.IsItemChangeAvailable)
            {
                return;
            }
            List<string> toSendSounds = new List<string>();
            // Every file in Sounds is considered, whatever its extension.
            var sndArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Sounds").ToList();
            // Only files whose extension is in AudioExts (listed without the dot) are taken, so the
            // .scn files in Modified are left for the scenario check.
            var modifArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Modified").Where(f => GlobalTypes.AudioExts.Exts.Contains(Path.GetExtension(f).TrimStart('.'))).ToList();
            #region check for sound

            if (sndArr != null)
            {
                foreach (string fName in sndArr)
                {
                    FileInfo fInfo = new FileInfo(fName);
                    bool find = false;
                    foreach (Jfileinfo fInf in monitorUI.ServerSoundFileInfos)
                    {
                        if (Path.GetFileName(fName).ToLower() == Path.GetFileName(fInf.FILENAME).ToLower())
                        {
                            // A same-named server file counts as present unless the local copy is
                            // at least 5000 s newer. Example: local 12:00 against server 10:00
                            // gives 7200 s, so the file is sent. A newer server copy gives a
                            // negative value and counts as present.
                            if ((fInfo.LastWriteTime - fInf.LASTWRITE).TotalSeconds < 5000)
                            {
                                find = true;
                                break;
                            }
                        }
                    }
                    if (!find)
                    {
                        toSendSounds.Add(Path.GetFileName(
                            Path.GetFileName(fName)));
                    }
                }
            }

            if (modifArr != null)
            {
                foreach (string fName in modifArr)
                {
                    toSendSounds.Add(Path.GetFileName(
                       fName));
                }
            }
            #endregion

            List<string> deliveredSounds = new List<string>();
            if (toSendSounds.Count > 0)
            {
                foreach (string fName in toSendSounds)
                {
                    // As with scenarios, names taken from Modified are read from the Sounds
                    // folder.
                    FileInfo fInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\" + fName);
                    if (monitorUI.wsClient != null)
                    {
                        JfileIntent JfileI = new JfileIntent() { Header = Jheaders.FILEINTENT, CLIENTID = MonitorUI.RuntimeClientID };

                        JfileI.FILENAME = fName;
                        JfileI.FILELENGTH = Convert.ToInt32(fInfo.Length);
                        JfileI.FULLORIGINFILENAME = fInfo.FullName;
                        MessageHandler.OfferedFiles.Add(fInfo.FullName);
                        JfileI.INSTRUCTION = Jinstructions.DELIVERSOUND;

                        waitAckEvent = new System.Threading.AutoResetEvent(false);
                        MessageHandler.EventFileReceivedAcknowledge += FileReceivedByServer;
                        monitorUI.wsClient.ws?.Send(JfileI.SerializeObjectNoCache());
                        if (waitAckEvent.WaitOne(10000))
                            deliveredSounds.Add(fName);
                        MessageHandler.EventFileReceivedAcknowledge -= FileReceivedByServer;
                    }
                }
            }
            // Only audio files from Modified whose names were acknowledged are deleted.
            foreach (string fName in modifArr)
            {
                if (deliveredSounds.Contains(Path.GetFileName(fName)))
                    File.Delete(fName);
            }
        }

        /// <summary>
        /// Sends one scenario and then, if wavFile is not empty, one sound, waiting up to 10 s for
        /// each acknowledgement. Timeouts are ignored and file existence is not checked, so a
        /// missing file makes FileInfo.Length throw.
        /// </summary>
        void SendBundle(string scnFile, string wavFile)
        {
            FileInfo fInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Scenarios\\" + scnFile);
                if (monitorUI.wsClient != null)
                {
                    JfileIntent JfileI = new JfileIntent() { Header = Jheaders.FILEINTENT, CLIENTID = MonitorUI.RuntimeClientID };

                    JfileI.FILENAME = scnFile;
                    JfileI.FILELENGTH = Convert.ToInt32(fInfo.Length);
                    JfileI.FULLORIGINFILENAME = fInfo.FullName;
                    MessageHandler.OfferedFiles.Add(fInfo.FullName);
                    JfileI.INSTRUCTION= Jinstructions.DELIVERSCENARIO;

                    waitAckEvent = new System.Threading.AutoResetEvent(false);
                    MessageHandler.EventFileReceivedAcknowledge += FileReceivedByServer;
                    monitorUI.wsClient.ws?.Send(JfileI.SerializeObjectNoCache());
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Scenario File delivery starts: " + JfileI.FILENAME);
                    waitAckEvent.WaitOne(10000);
                    MessageHandler.EventFileReceivedAcknowledge -= FileReceivedByServer;
                }
            if(!string.IsNullOrEmpty(wavFile))
            {
                fInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\" + wavFile);
                if (monitorUI.wsClient != null)
                {
                    JfileIntent JfileI = new JfileIntent() { Header = Jheaders.FILEINTENT, CLIENTID = MonitorUI.RuntimeClientID };

                    JfileI.FILENAME = wavFile;
                    JfileI.FILELENGTH = Convert.ToInt32(fInfo.Length);
                    JfileI.FULLORIGINFILENAME = fInfo.FullName;
                    MessageHandler.OfferedFiles.Add(fInfo.FullName);
                    JfileI.INSTRUCTION = Jinstructions.DELIVERSOUND;

                    waitAckEvent = new System.Threading.AutoResetEvent(false);
                    MessageHandler.EventFileReceivedAcknowledge += FileReceivedByServer;
                    monitorUI.wsClient.ws?.Send(JfileI.SerializeObjectNoCache());
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Sound File delivery starts: " + JfileI.FILENAME);
                    waitAckEvent.WaitOne(10000);
                    MessageHandler.EventFileReceivedAcknowledge -= FileReceivedByServer;
                }
            }
        }
        #endregion

        #region file delivery
        /// <summary>
        /// Only the values "scenarios" (with toSend true) and "request" do anything; any other
        /// fType lets the timer fire without effect.
        /// </summary>
        public void DelayedCheckStart(string fType, bool toSend = true)
        {
            System.Timers.Timer delayedTimer = new System.Timers.Timer(300);
            delayedTimer.AutoReset = false;

            delayedTimer.Elapsed += new System.Timers.ElapsedEventHandler((sender, e) =>
            {
                delayedTimer.Stop();
                delayedTimer.Dispose();
                if (fType == "scenarios")
                {
                    if (toSend)
                    {
                        System.Threading.Thread worker = new System.Threading.Thread(() =>
                        {
                            CheckScenarioFilesToSend();
                        });
                        worker.IsBackground = true;
                        worker.Start();
                    }
                }
                // CombineRequest waits for no acknowledgement, so it runs directly on the timer's
                // thread.
                if (fType == "request")
                {
                    CombineRequest();
                }
            });
            delayedTimer.Start();
        }
        /// <summary>
        /// Delays one SendBundle call by 300 ms and runs it on a background thread.
        /// </summary>
        public void DelayedCheckStart(string scnToSend, string wavTosend)
        {
            System.Timers.Timer delayedTimer = new System.Timers.Timer(300);
            delayedTimer.AutoReset = false;

            delayedTimer.Elapsed += new System.Timers.ElapsedEventHandler((sender, e) =>
            {
                delayedTimer.Stop();
                delayedTimer.Dispose();
                System.Threading.Thread worker = new System.Threading.Thread(() =>
                {
                    SendBundle(scnToSend, wavTosend);
                });
                worker.IsBackground = true;
                worker.Start();
            });
            delayedTimer.Start();
        }

        /// <summary>
        /// No delay here. Scenarios and sounds are paired by index and the loop count comes from
        /// wavs, so scns needs at least as many entries, and any extra scenarios are not sent. An
        /// empty wavs entry sends the scenario alone. The bundles go one after another on one
        /// thread, so their acknowledgement waits never overlap.
        /// </summary>
        public void DelayedCheckStart(List<string> scns, List<string> wavs)
        {
            System.Threading.Thread worker = new System.Threading.Thread(() =>
            {
                for (int idx = 0; idx < wavs.Count; idx++)
                {
                    SendBundle(scns[idx], wavs[idx]);
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Asks the server for one file after a 300 ms delay; fileName is passed on unchanged.
        /// </summary>
        public void DelayedRequestStart(string fileName)
        {
            System.Timers.Timer delayedTimer = new System.Timers.Timer(300);
            delayedTimer.AutoReset = false;

            delayedTimer.Elapsed += new System.Timers.ElapsedEventHandler((sender, e) =>
            {
                delayedTimer.Stop();
                delayedTimer.Dispose();
                CombineRequest(fileName);
            });
            delayedTimer.Start();
        }

        /// <summary>
        /// Any acknowledgement releases the pending wait, because its FILENAME is only logged and
        /// not compared with the file that was sent. Detaching first keeps one send from being
        /// signalled twice.
        /// </summary>
        void FileReceivedByServer(JfileIntent jfileIntent)
        {
            MessageHandler.EventFileReceivedAcknowledge -= FileReceivedByServer;
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("File delivery confirmed: " + jfileIntent.FILENAME);
            waitAckEvent.Set();
        }


        /// <summary>
        /// Sends one "AllFiles" request whose arguments list sound paths first, then scenario
        /// paths, then report paths when reports may be received. Nothing is sent if the list is
        /// empty.
        /// </summary>
        private void CombineRequest()
        {
            List<string> toReceiveFiles = new List<string>();
            toReceiveFiles = toReceiveFiles.Concat(CheckSoundFilesToReceive()).ToList();
            toReceiveFiles = toReceiveFiles.Concat(CheckScenarioFilesToReceive()).ToList();
            if (monitorUI.IsReportReceiveAllowed)
                toReceiveFiles = toReceiveFiles.Concat(CheckNotRecievedReports()).ToList();

            if (toReceiveFiles.Count > 0)
            {
                if (monitorUI.wsClient != null)
                {
                    Jrequest request = new Jrequest() { Header = Jheaders.REQUEST, REQUESTOBJECT = "AllFiles", CLIENTID = MonitorUI.RuntimeClientID };
                    request.REQUESTARGS = new List<string>();
                    foreach (string rr in toReceiveFiles)
                    {
                        request.REQUESTARGS.Add(rr);
                    }

                    monitorUI.wsClient.ws?.Send(request.SerializeObjectNoCache());
                }
            }
        }

        
        /// <summary>
        /// Sent without any local check; the server interprets fileName as given.
        /// </summary>
        private void CombineRequest(string fileName)
        {
            if (monitorUI.wsClient != null)
            {
                Jrequest request = new Jrequest() { Header = Jheaders.REQUEST, REQUESTOBJECT = "SingleFile", CLIENTID = MonitorUI.RuntimeClientID };
                request.REQUESTARGS = new List<string>();
                request.REQUESTARGS.Add(fileName);

                monitorUI.wsClient.ws?.Send(request.SerializeObjectNoCache());
            }
        }

        /// <summary>
        /// Mirrors the send check: returns each server scenario name that has no case-insensitive
        /// local match, prefixed with "Scenarios\\". For example, "b.scn" becomes
        /// "Scenarios\\b.scn".
        /// </summary>
        private List<string> CheckScenarioFilesToReceive()
        {
            List<string> toReceiveScenarios = new List<string>();
            var scnArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Scenarios", "*.scn").ToList();

            foreach (string sname in monitorUI.ServerScenarioNames)
            {
                bool find = false;
                foreach (string fName in scnArr)
                {
                    if (Path.GetFileName(fName).ToLower() == sname.ToLower())
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    toReceiveScenarios.Add("Scenarios\\" + Path.GetFileName(sname));
                }
            }
            return toReceiveScenarios;
        }

        /// <summary>
        /// Static and independent of MonitorUI: it returns local scenario names without the .scn
        /// extension.
        /// </summary>
        public static List<string> GetLocalScenarios()
        {
            List<string>localScn = new List<string>();
            var scnArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Scenarios", "*.scn").ToList();

            foreach (string sname in scnArr)
            {
                    localScn.Add(Path.GetFileNameWithoutExtension(sname));
            }
            return localScn;
        }

        /// <summary>
        /// Only presence is compared here; write times matter only when sounds are sent.
        /// </summary>
        private List<string> CheckSoundFilesToReceive()
        {
            List<string> toReceiveSounds = new List<string>();
            var sndArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Sounds").ToList();

            foreach (string sname in monitorUI.ServerSoundFiles)
            {
                bool find = false;
                foreach (string fName in sndArr)
                {
                    if (Path.GetFileName(fName).ToLower() == sname.ToLower())
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    toReceiveSounds.Add("Sounds\\" + Path.GetFileName(sname));
                }
            }
            return toReceiveSounds;
        }
        /// <summary>
        /// Shared by each sending method and FileReceivedByServer. It is replaced before every
        /// send, which is why only one send may be waiting at a time.
        /// </summary>
        System.Threading.AutoResetEvent waitAckEvent;

        /// <summary>
        /// Builds "NotSentReports\\" plus the file name for each report that MonitorUI lists as not
        /// received.
        /// </summary>
        List<string> CheckNotRecievedReports()
        {
            List<string> notRecReps = new List<string>();
            foreach (string s in monitorUI.NotReceivedReports)
            {
                notRecReps.Add("NotSentReports\\" + Path.GetFileName(s));
            }
            return notRecReps;
        }
        #endregion
    }
}
