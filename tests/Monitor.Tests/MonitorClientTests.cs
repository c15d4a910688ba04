using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using PrivoLor.WebSockets.MessageProcessor;
using Shared;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The Monitor's web socket client (WS_Client, LoginHandler, MessageHandler: the part that runs without a
    /// window) against SyroNix's web server. The messages its windows build (MiHandlers, CMI_Handlers) are built
    /// here the same way from GlobalTypes and sent through the client.
    /// </summary>
    public class MonitorClientTests
    {
        [Fact]
        public void LoginIsApprovedWithTheAnswerTheConnectionWindowWaitsFor()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                Jlogin answer = monitor.Connect(server.Port, "admin", "admin");

                Assert.True(answer.RESULT.ADICTIONARY.ContainsKey("approved"));
                Assert.Equal("admin", answer.USER.Login);
                Assert.True(answer.USER.UserRights.IsStartStopAvailable);
                Assert.Equal(server.Port, answer.SERVER_SETTINGS.Port);
                // MonitorUI reads these to offer the running queue.
                Assert.Contains("QUEUE_STATE=False", answer.ARGLIST);
                Assert.Contains(answer.ARGLIST, a => a.StartsWith("Active_Accounts="));
            }
        }

        [Fact]
        public void RefusedLoginNamesAReasonTheMonitorHasATextForInEveryLanguage()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                Jlogin answer = monitor.Connect(server.Port, "admin", "wrong");

                // The connection window shows FindResource(reason), which throws for a reason it has no text for.
                string reason = answer.RESULT.ADICTIONARY["rejected"];
                foreach (string language in new[] { "", ".ru-RU", ".ro-RO" })
                {
                    Assert.Contains(reason, DictionaryKeys("baselang" + language));
                }
            }
        }

        [Fact]
        public void ShownQueueAndItsChangesReachTheMonitor()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                QueueItem item = ServerItem(server, "Ann");
                monitor.Connect(server.Port, "admin", "admin");

                // "Show running queue" (MiHandlers.miShowRunning_Click).
                monitor.Send(new Jheader { Header = Jheaders.GET_CHANGES_FORCE, CLIENTID = "m" });
                List<QueueItem> queue = monitor.Queues.Next(q => q.Count == 1);
                Assert.Equal("Ann", queue[0].QueueItemInfo.CalleeName);

                // A change on the server is pushed to the live list.
                item.QueueItemState = QueueItemStates.inProgress;
                List<QueueItem> change = monitor.Changes.Next(c => c.Any(i => i.ItemID == item.ItemID));
                Assert.Equal(QueueItemStates.inProgress, change.Single().QueueItemState);
            }
        }

        [Fact]
        public void ItemCommandIsAppliedAndAnswered()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                QueueItem item = ServerItem(server, "Bob");
                monitor.Connect(server.Port, "admin", "admin");

                // "Stop as successful" on an item (CMI_Handlers.CmiStopItemAsSuccessful_Click).
                QueueItem sent = new QueueItem();
                item.CopyToInstance(sent);
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUE_ITEM_STOPSUCCESSFUL, CLIENTID = "m", ITEMS = new List<QueueItem> { sent } });
                List<QueueItem> change = monitor.Changes.Next(c => c.Any(i => i.ItemID == item.ItemID && i.QueueItemState == QueueItemStates.Successful));
                Assert.Equal(QueueItemStates.Successful, item.QueueItemState);

                // Adding an item asks whether the queue runs (CMI_Handlers.cmiAddItem_Click reads the first argument).
                monitor.Send(new Jrequest { Header = Jheaders.JREQUEST, REQUEST = "QUEUE_STATE", REQUESTOBJECT = "START_QUEUE", CLIENTID = "m" });
                Jrequest state = monitor.Requests.Next(r => r.REQUEST == "QUEUE_STATE");
                Assert.Equal("false", state.REQUESTARGS[0].ToLower());
            }
        }

        [Fact]
        public void ScenarioFilesGoBothWays()
        {
            string clientFolder = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N"));
            string offered = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenarios", "montest-offered.scn");
            string uploaded = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenarios", "montest-uploaded.scn");
            Directory.CreateDirectory(clientFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(offered));
            File.WriteAllText(offered, "<IvrConfiguration>offered</IvrConfiguration>");
            try
            {
                using (WebCore server = new WebCore())
                using (MonitorClient monitor = new MonitorClient())
                {
                    monitor.Connect(server.Port, "admin", "admin");

                    // To the Monitor: the server offers the file, the client asks for it, stores it under
                    // Scenarios in its own folder and confirms.
                    Environment.CurrentDirectory = clientFolder;
                    server.Core.SendFileIntent(new FileInfo(offered), Jinstructions.DELIVERSCENARIO, "SYSTEM");
                    Jinfo stored = monitor.Infos.Next(i => i.INFO == "QUEUE_STATE" && i.INFODICTIONARY["DATA"].EndsWith("montest-offered.scn"));
                    Assert.Equal(File.ReadAllText(offered), File.ReadAllText(Path.Combine(clientFolder, "Scenarios", "montest-offered.scn")));

                    // From the Monitor: its intent (as FileExchanger sends it) is answered, and the client sends the file.
                    Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    string local = Path.Combine(clientFolder, "Scenarios", "montest-uploaded.scn");
                    File.WriteAllText(local, "<IvrConfiguration>uploaded</IvrConfiguration>");
                    JfileIntent intent = new JfileIntent { Header = Jheaders.FILEINTENT, CLIENTID = "m", FILENAME = "montest-uploaded.scn", FILELENGTH = (int)new FileInfo(local).Length, FULLORIGINFILENAME = local, INSTRUCTION = Jinstructions.DELIVERSCENARIO };
                    MessageHandler.OfferedFiles.Add(local);
                    monitor.Send(intent);
                    Assert.True(Wait.Until(() => File.Exists(uploaded) && File.ReadAllText(uploaded).Contains("uploaded"), 10000));
                    // FileExchanger sends its next file when the server confirms this one (else after 10 s).
                    monitor.Cached.Next(c => c.ID == intent.ID);

                    // A file the client has not offered is not sent when the server asks for it.
                    string secret = Path.Combine(clientFolder, "Scenarios", "montest-secret.scn");
                    File.WriteAllText(secret, "<IvrConfiguration>secret</IvrConfiguration>");
                    monitor.Send(new JfileIntent { Header = Jheaders.FILEINTENT, CLIENTID = "m", FILENAME = "montest-secret.scn", FILELENGTH = (int)new FileInfo(secret).Length, FULLORIGINFILENAME = secret, INSTRUCTION = Jinstructions.DELIVERSCENARIO });
                    Assert.False(Wait.Until(() => File.Exists(Path.Combine(Path.GetDirectoryName(uploaded), "montest-secret.scn")), 2500));
                }
            }
            finally
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                File.Delete(offered);
                File.Delete(uploaded);
                File.Delete(Path.Combine(Path.GetDirectoryName(uploaded), "montest-secret.scn"));
                Directory.Delete(clientFolder, true);
            }
        }

        [Fact]
        public void QueueProgressReachesTheMonitorLogWithItsItemNumber()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                ServerItem(server, "Dan");
                monitor.Connect(server.Port, "admin", "admin");

                // START ALL ITEMS and STOP ALL ITEMS on the server's console: the Monitor's log counts the items.
                server.Core.StartSelectedItems(true);
                Jinfo enqueued = monitor.Infos.Next(i => i.INFOVALUE == "ITEM_ENQUEUEING");
                Assert.Equal("1", enqueued.INFODICTIONARY["DATA"]);
                server.Core.StopSelectedItems(true);
                Jinfo dequeued = monitor.Infos.Next(i => i.INFOVALUE == "DEQUEUEING_ITEM");
                Assert.Equal("1", dequeued.INFODICTIONARY["DATA"]);
            }
        }

        [Fact]
        public void StartAllAndStopAllFromTheMonitorRunAndStopTheQueue()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                QueueItem item = ServerItem(server, "Eve");
                monitor.Connect(server.Port, "admin", "admin");

                // MiHandlers.miStartAll_Click / miStopAll_Click send the whole list.
                monitor.Send(new Jqueue { Header = Jheaders.StartAll, CLIENTID = "m", ITEMS = new List<QueueItem> { Copy(item) } });
                Assert.True(Wait.Until(() => item.IsEnqueueed && server.Core.queueManager.IsRunning, 10000));
                monitor.Send(new Jqueue { Header = Jheaders.StopAll, CLIENTID = "m", ITEMS = new List<QueueItem> { Copy(item) } });
                Assert.True(Wait.Until(() => !item.IsEnqueueed && !server.Core.queueManager.IsRunning, 10000));
            }
        }

        [Fact]
        public void ItemAddedToARunningQueueIsAddedAndStarted()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                ServerItem(server, "Fay");
                monitor.Connect(server.Port, "admin", "admin");

                // CMI_Handlers.cmiAddItem_Click: a new item goes to a running queue only with its start command.
                QueueItem added = new QueueItem { ItemID = Guid.NewGuid(), QueueItemState = QueueItemStates.IDLE };
                added.QueueItemInfo.CalleeName = "Gus";
                added.QueueItemInfo.ItemPhonesString = "101";
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUE_START, CLIENTID = "m", ITEMS = new List<QueueItem> { added } });

                Assert.Equal("Gus", monitor.Added.Next(a => a.Any(i => i.ItemID == added.ItemID)).Single().QueueItemInfo.CalleeName);
                Assert.True(Wait.Until(() => server.Core.QueueItems.Any(i => i.ItemID == added.ItemID && i.IsEnqueueed), 10000));
            }
        }

        [Fact]
        public void QueueThatRunsOutIsShownFinished()
        {
            using (WebCore server = new WebCore())
            using (MonitorClient monitor = new MonitorClient())
            {
                QueueItem item = ServerItem(server, "Hal");
                monitor.Connect(server.Port, "admin", "admin");

                // The item is started, then stopped as successful: nothing is left and the queue ends.
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUE_ITEM_START, CLIENTID = "m", ITEMS = new List<QueueItem> { Copy(item) } });
                Assert.True(Wait.Until(() => server.Core.queueManager.IsRunning, 10000));
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUE_ITEM_STOPSUCCESSFUL, CLIENTID = "m", ITEMS = new List<QueueItem> { Copy(item) } });

                // MonitorUI's status line and CMI_Handlers' "queue has finished" guard test this value.
                monitor.Infos.Next(i => i.INFO == "QUEUE_STATE_ONLINE" && i.INFOVALUE == "FINALIZED");
            }
        }

        [Fact]
        public void ReportOfAnUnnamedQueueReachesTheMonitorsReports()
        {
            List<string> reports = new List<string>();
            try
            {
                using (WebCore server = new WebCore())
                using (MonitorClient monitor = new MonitorClient())
                {
                    QueueItem item = ServerItem(server, "Ida");
                    server.Core.queueManager.EventQueueManagerReportCompleted += (report, isDataBase) => { lock (reports) reports.Add(report); };
                    monitor.Connect(server.Port, "admin", "admin");

                    // The queue has no file behind it (no name); it is run twice from the Monitor.
                    for (int run = 0; run < 2; run++)
                    {
                        monitor.Send(new Jqueue { Header = Jheaders.StartAll, CLIENTID = "m", ITEMS = new List<QueueItem> { Copy(item) } });
                        Assert.True(Wait.Until(() => server.Core.queueManager.IsRunning, 10000));
                        monitor.Send(new Jqueue { Header = Jheaders.StopAll, CLIENTID = "m", ITEMS = new List<QueueItem> { Copy(item) } });
                        Assert.True(Wait.Until(() => server.Core.queueManager.QueueIsFinalized, 10000));
                    }

                    // The Monitor files the report under Reports by the date in its name and logs it.
                    Jinfo received = monitor.Infos.Next(i => i.INFOVALUE == "EXCEL_REPORT_RECEIVED");
                    string date = DateTime.Now.ToString("yyyy" + Path.DirectorySeparatorChar + "MM" + Path.DirectorySeparatorChar + "dd");
                    Assert.StartsWith(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", date), received.INFODICTIONARY["DATA"]);
                    Assert.True(File.Exists(received.INFODICTIONARY["DATA"]));
                }
            }
            finally
            {
                foreach (string report in reports) File.Delete(report);
            }
        }

        private static QueueItem Copy(QueueItem item)
        {
            QueueItem copy = new QueueItem();
            item.CopyToInstance(copy);
            return copy;
        }

        /// <summary>
        /// An item in the server's queue whose changes go to the clients, as a loaded queue's items do.
        /// </summary>
        private static QueueItem ServerItem(WebCore server, string callee)
        {
            QueueItem item = new QueueItem { ItemID = Guid.NewGuid(), OrderNumber = 1 };
            item.QueueItemInfo.CalleeName = callee;
            item.EventItemStateChanged += server.Core.ItemChangedItsStateHandler;
            server.Core.QueueItems.Add(item);
            return item;
        }

        private static List<string> DictionaryKeys(string name)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            return XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MonitorResources", name + ".xaml"))
                .Root.Elements().Select(e => (string)e.Attribute(x + "Key")).ToList();
        }
    }
}
