/*
 * Drives the core's web socket server the way the Monitor does. Each test starts a fresh WebCore
 * on a free port, opens a MonitorClient, and sends json or plain text requests; most log in as
 * admin first. Each check waits for the reply with a given header or text, passing over other
 * messages, and times out listing everything received so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using Shared;
using Xunit;

namespace WebServer.Tests
{
    public class WebSocketProtocolTests
    {
        private static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public WebSocketProtocolTests()
        {
            ProgramFolder.Use();
        }

        [Fact]
        public void QueueSetRequestsAreAcknowledged()
        {
            using (WebCore web = new WebCore())
            using (MonitorClient monitor = new MonitorClient(web.Port))
            {
                monitor.Login("admin", "admin");

                monitor.Send(new Jqueue { Header = Jheaders.JQUEUEREPEAT, CLIENTID = "m", ITEMS = new List<QueueItem>() });
                monitor.Next<Jheader>(Jheaders.JQUEUEREPEAT_ACKNOWLEDGE);

                // One part of many is acknowledged as a part, the last one as the end.
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUEREPEAT_MNY, CLIENTID = "m", ITEMS = new List<QueueItem>() });
                Assert.Equal(Jheaders.JQUEUEREPEAT_ACKNOWLEDGE, monitor.Next<Jheader>(Jheaders.JQUEUEREPEAT_ACKNOWLEDGE).Header);
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUEREPEAT_MNY_FINAL, CLIENTID = "m", ITEMS = new List<QueueItem>() });
                monitor.Next<Jheader>(Jheaders.JQUEUEREPEAT_ACKNOWLEDGE_FINAL);
                GlobalTypes.AppData.RegistrationData.BlockPropertChangedPropagation = false;

                monitor.Send(new Jqueue { Header = Jheaders.JQUEUE_TIMERS_CHANGED, CLIENTID = "m", ITEMS = new List<QueueItem>() });
                monitor.Next<Jheader>(Jheaders.JQUEUE_TIMERS_CHANGED_ACK);
            }
        }

        [Fact]
        public void MonitorItemEditIsAppliedAndPushedBack()
        {
            using (WebCore web = new WebCore())
            using (MonitorClient monitor = new MonitorClient(web.Port))
            {
                // A fresh ItemID lets the pushed change be matched to this item, which is put
                // straight into the core's queue before login.
                QueueItem item = new QueueItem { ItemID = Guid.NewGuid(), OrderNumber = 1 };
                item.QueueItemInfo.CalleeName = "Ann";
                web.Core.QueueItems.Add(item);
                monitor.Login("admin", "admin");

                // The edit goes out on a new QueueItem filled from item rather than on item
                // itself, which the core's queue holds, so the later check on QueueItems[0] shows
                // what the server applied.
                QueueItem edited = new QueueItem();
                item.CopyToInstance(edited);
                edited.QueueItemInfo.CalleeName = "Bob";
                monitor.Send(new Jqueue { Header = Jheaders.JQUEUE_ITEMS_EDITED, CLIENTID = "m", ITEMS = new List<QueueItem> { edited } });

                // The server answers the edit by pushing QUEUEITEMCHANGE with the one changed
                // item.
                Jqueue pushed = monitor.Next<Jqueue>(Jheaders.QUEUEITEMCHANGE);
                Assert.Equal(item.ItemID, pushed.ITEMS.Single().ItemID);
                Assert.Equal("Bob", pushed.ITEMS.Single().QueueItemInfo.CalleeName);
                Assert.Equal("Bob", web.Core.QueueItems[0].QueueItemInfo.CalleeName);

                // The whole queue, under the name the Monitor reads.
                monitor.Send(new Jheader { Header = Jheaders.GET_CHANGES_FORCE, CLIENTID = "m" });
                Jqueue queue = monitor.Next<Jqueue>(Jheaders.QUEUE);
                Assert.Equal("Bob", queue.ITEMS.Single().QueueItemInfo.CalleeName);
            }
        }

        [Fact]
        public void RequestedFileGoesToTheClientAsIntentAckAndBinary()
        {
            // The 70000 bytes come from a fixed seed and are written under the output folder,
            // which WebCore makes the current directory, so the relative path in the request names
            // them.
            string file = Path.Combine(BaseDirectory, "Scenarios", "webtest.scn");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] content = new byte[70000];
            new Random(7).NextBytes(content);
            File.WriteAllBytes(file, content);
            try
            {
                using (WebCore web = new WebCore())
                using (MonitorClient monitor = new MonitorClient(web.Port))
                {
                    monitor.Login("admin", "admin");
                    // As the Monitor's FileExchanger asks for a file the server has.
                    monitor.Send(new Jrequest { Header = Jheaders.REQUEST, REQUESTOBJECT = "SingleFile", REQUESTARGS = new List<string> { "Scenarios/webtest.scn" }, CLIENTID = "m" });
                    // The request is acknowledged first; the file's name without its folder and
                    // the file's length follow in a FILE_INTEND message.
                    monitor.Next<Jrequest>(Jheaders.REQUESTACKNOWLEDGE);

                    JfileIntent intent = monitor.Next<JfileIntent>(Jheaders.FILE_INTEND);
                    Assert.Equal("webtest.scn", intent.FILENAME);
                    Assert.Equal(content.Length, intent.FILELENGTH);
                    // The same intent goes back with FILE_TRANSFER_REQUESTED to ask for the bytes,
                    // which arrive as one binary frame, and then with FILE_CACHED, which the
                    // server answers with JFILE_SEND_COMPLETE.
                    intent.Header = Jheaders.FILE_TRANSFER_REQUESTED;
                    monitor.Send(intent);

                    Assert.Equal(content, monitor.NextBinary());
                    intent.Header = Jheaders.FILE_CACHED;
                    monitor.Send(intent);
                    Assert.Equal("FileSent", monitor.Next<Jinfo>(Jheaders.JFILE_SEND_COMPLETE).INFO);
                }
            }
            finally
            {
                // The file is removed even when a check fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void PlainTextCommandsAreAnswered()
        {
            // The web settings file is saved here and written back in finally, since the test
            // overwrites it.
            string configFile = Path.Combine(BaseDirectory, "WebRoot", "Config", "settings.xml");
            string config = File.ReadAllText(configFile);
            try
            {
                using (WebCore web = new WebCore())
                using (MonitorClient client = new MonitorClient(web.Port))
                {
                    // No login precedes these plain text commands, and this client must be the
                    // only open connection.
                    client.Send("get connections");
                    client.NextText(t => t.StartsWith("Open web socket connections: 1"));
                    client.Send("print settings");
                    client.NextText(t => t.Contains("<Port>" + web.Port + "</Port>"));

                    // A settingsfile prefix followed by XML replaces the stored settings; the file
                    // on disk must then hold the new port.
                    client.Send("settingsfile<Settings><Port>1</Port></Settings>");
                    Assert.StartsWith("settingsAckNew settings saved!", client.NextText(t => t.StartsWith("settingsAck")));
                    Assert.Contains("<Port>1</Port>", File.ReadAllText(configFile));

                    // The licence stand-in refuses the key.
                    client.Send("activate 0123456789abcdef");
                    // Activation is announced with this exact text, and ocm must reach -1 within 5
                    // seconds.
                    client.NextText(t => t == "Start software activation...");
                    Assert.True(Wait.Until(() => web.Core.settings.ocm == -1, 5000));
                }
            }
            finally
            {
                File.WriteAllText(configFile, config);
            }
        }
    }
}
