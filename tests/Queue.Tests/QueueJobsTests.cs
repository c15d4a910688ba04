using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using Xunit;

namespace Queue.Tests
{
    /// <summary>
    /// The queue jobs as a user runs them from the command line, behind the licence check.
    /// </summary>
    public class QueueJobsTests
    {
        private const string Header = "CALLEENAME,ITEMPHONESSTRING,PRIORITY,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES\n";

        [Fact]
        public void OpenedQueueIsDialledToItsFinalStatesAndReported()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", 4))
            using (QueueRig rig = new QueueRig(2))
            {
                string scenario = TestScenario.Tone();
                rig.AddCallManager(sipp.Port);
                rig.AddCallManager(sipp.Port);
                string file = rig.File("three.csv", Header +
                    "Ann,200,0,10,1," + scenario + ",1\n" +
                    "Bob,486,0,10,1," + scenario + ",2\n" +
                    "Cid,,0,10,1," + scenario + ",1\n" +
                    "Dan,408,0,2,1," + scenario + ",1\n");
                List<Jinfo> messages = new List<Jinfo>();
                string report = null;
                rig.Core.queueManager.EventQueueMessage += info => { lock (messages) messages.Add(info); };
                rig.Core.queueManager.EventQueueManagerReportCompleted += (path, isDataBase) => report = path;

                rig.Command("QUEUE OPEN", file);
                // The row with no phone is not taken.
                Assert.Equal(new[] { "Ann", "Bob", "Dan" }, rig.Core.QueueItems.Select(i => i.QueueItemInfo.CalleeName));

                Assert.Contains("Selected items count: 3", rig.Command("START ALL ITEMS"));
                Assert.True(Wait.Until(() => report != null, 40000), string.Join(", ", rig.Core.QueueItems.Select(i => i.QueueItemInfo.CalleeName + "=" + i.QueueItemState + "/" + i.QueueItemAction)) + " dialled " + string.Join(",", sipp.Dialled));

                QueueItem ann = rig.Core.QueueItems.Single(i => i.QueueItemInfo.CalleeName == "Ann");
                QueueItem bob = rig.Core.QueueItems.Single(i => i.QueueItemInfo.CalleeName == "Bob");
                QueueItem dan = rig.Core.QueueItems.Single(i => i.QueueItemInfo.CalleeName == "Dan");
                Assert.Equal(QueueItemStates.Successful, ann.QueueItemState);
                Assert.Equal(QueueItemStates.Unsuccessful, bob.QueueItemState);
                Assert.Equal(QueueItemStates.Unsuccessful, dan.QueueItemState);
                // The busy number was dialled again after its pause, once per try.
                Assert.Equal(2, sipp.Dialled.Count(n => n == "486"));
                Assert.Equal(4, sipp.Dialled.Count);
                Assert.Equal(2, bob.CallStateByAttempts.Count);

                Assert.False(rig.Core.queueManager.IsRunning);
                Assert.Contains("Queue is NOT running", rig.Command("QUEUE GET STATE"));
                Jinfo final;
                lock (messages) final = messages.Last(m => m.INFO == "QUEUE_STATE_ONLINE");
                Assert.Equal("FINAL STATES", final.INFOVALUE);
                Assert.Equal("1", final.INFODICTIONARY["S"]);
                Assert.Equal("2", final.INFODICTIONARY["U"]);

                Assert.True(File.Exists(report), report);
                using (XLWorkbook book = new XLWorkbook(report))
                {
                    Dictionary<string, QueueItemStates> results = book.Worksheet("Items").RowsUsed().Skip(1)
                        .ToDictionary(r => r.Cell(2).GetString(), r => (QueueItemStates)Enum.Parse(typeof(QueueItemStates), r.Cell(11).GetString()));
                    Assert.Equal(QueueItemStates.Successful, results["Ann"]);
                    Assert.Equal(QueueItemStates.Unsuccessful, results["Bob"]);
                    Assert.Equal(QueueItemStates.Unsuccessful, results["Dan"]);
                    Assert.Equal(4, book.Worksheet("Cals").RowsUsed().Count() - 1);
                }
            }
        }
    }
}
