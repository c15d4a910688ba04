using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using Shared;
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
                    "Bob,404,0,10,1," + scenario + ",2\n" +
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
                // The refused number was dialled again after its pause, once per try.
                Assert.Equal(2, sipp.Dialled.Count(n => n == "404"));
                Assert.Equal(4, sipp.Dialled.Count);
                Assert.Equal(2, bob.CallStateByAttempts.Count);

                Assert.False(rig.Core.queueManager.IsRunning);
                Assert.Contains("Queue is NOT running", rig.Command("QUEUE GET STATE"));
                Jinfo final;
                lock (messages) final = messages.Last(m => m.INFO == "QUEUE_STATE_ONLINE" && m.INFOVALUE == "FINALIZED");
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

        [Fact]
        public void QueueGetListsTheItemsOfTheAskedState()
        {
            using (QueueRig rig = new QueueRig(0))
            {
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("five.csv", Header +
                    "Sam,101,0,5,1," + scenario + ",1\n" +
                    "Una,102,0,5,1," + scenario + ",1\n" +
                    "Pia,103,0,5,1," + scenario + ",1\n" +
                    "Wil,104,0,5,1," + scenario + ",1\n" +
                    "Ida,105;106,0,5,1," + scenario + ",1\n"));
                // -r opens the last queue file again.
                Guid first = rig.Core.QueueItems[0].ItemID;
                rig.Command("QUEUE OPEN", "-r");
                Assert.Equal(5, rig.Core.QueueItems.Count);
                Assert.NotEqual(first, rig.Core.QueueItems[0].ItemID);

                rig.Core.QueueItems[0].QueueItemState = QueueItemStates.Successful;
                rig.Core.QueueItems[1].QueueItemState = QueueItemStates.Unsuccessful;
                rig.Core.QueueItems[1].ErrorCode = 1;
                rig.Core.QueueItems[2].QueueItemState = QueueItemStates.Performing;
                rig.Core.QueueItems[3].QueueItemState = QueueItemStates.Waiting;

                Assert.Contains("Total items: 5", rig.Command("QUEUE GET ALL"));
                string successful = rig.Command("QUEUE GET SUCCESSFUL");
                Assert.Contains("Callee: Sam", successful);
                Assert.Contains("Total items: 1", successful);
                string unsuccessful = rig.Command("QUEUE GET UNSUCCESSFUL");
                Assert.Contains("Callee: Una", unsuccessful);
                Assert.Contains("Total items: 1", unsuccessful);
                string errors = rig.Command("QUEUE GET ERRORS");
                Assert.Contains("Callee: Una", errors);
                Assert.Contains("Error Code: 1", errors);
                Assert.Contains("Total items: 1", errors);
                string inProgress = rig.Command("QUEUE GET IN PROGRESS", "");
                Assert.Contains("Callee: Pia", inProgress);
                Assert.Contains("Callee: Wil", inProgress);
                Assert.Contains("Total items: 2", inProgress);
                Assert.Contains("Total items: 1", rig.Command("QUEUE GET IN PROGRESS", "103"));
                string waiting = rig.Command("QUEUE GET WAITING");
                Assert.Contains("Callee: Wil", waiting);
                Assert.Contains("Total items: 1", waiting);
                string idle = rig.Command("QUEUE GET IDLE", "");
                Assert.Contains("Callee: Ida", idle);
                Assert.Contains("Total items: 1", idle);
                Assert.Contains("Total items: 1", rig.Command("QUEUE GET IDLE", "105;106"));
                Assert.Contains("Total items: 0", rig.Command("QUEUE GET IDLE", "105"));
            }
        }

        [Fact]
        public void StoppedItemsAreNotDialledAndStopAllEndsTheQueue()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", 2))
            using (QueueRig rig = new QueueRig(0))
            {
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                string report = null;
                rig.Core.queueManager.EventQueueManagerReportCompleted += (path, isDataBase) => report = path;
                rig.Command("QUEUE OPEN", rig.File("stop.csv", Header +
                    "A,4041,0,5,1," + scenario + ",1\n" +
                    "B,4042,0,5,1," + scenario + ",1\n" +
                    "C,4043,0,5,1," + scenario + ",1\n" +
                    "D,4044,0,5,1," + scenario + ",1\n"));
                // Unlicensed, the started queue waits without dialling.
                rig.Command("START ALL ITEMS");
                QueueItem a = rig.Core.QueueItems[0], b = rig.Core.QueueItems[1], c = rig.Core.QueueItems[2], d = rig.Core.QueueItems[3];

                // The client keeps only B selected.
                a.IsSelected = false;
                c.IsSelected = false;
                d.IsSelected = false;
                Assert.Contains("Selected items count: 1", rig.Command("STOP SELECTED ITEMS"));
                Assert.Equal(QueueItemStates.Unsuccessful, b.QueueItemState);
                Assert.Contains("Queue is  running", rig.Command("QUEUE GET STATE"));

                // With a channel, the others are dialled, B is not.
                rig.Core.settings.ocm = 1;
                Assert.True(Wait.Until(() => sipp.Dialled.Count == 1, 10000), rig.Text);
                Assert.Contains("Selected items count: 4", rig.Command("STOP ALL ITEMS"));
                Assert.True(Wait.Until(() => report != null, 10000), rig.Text);
                Assert.Contains("Queue is NOT running", rig.Command("QUEUE GET STATE"));
                Assert.All(rig.Core.QueueItems, i => Assert.Equal(QueueItemStates.Unsuccessful, i.QueueItemState));
                int dialled = sipp.Dialled.Count;
                Assert.False(Wait.Until(() => sipp.Dialled.Count > dialled, 2500));
                Assert.DoesNotContain("4042", sipp.Dialled);
            }
        }

        [Fact]
        public void StartSelectedItemsRedialsOnlyTheMarkedItem()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", 1))
            using (QueueRig rig = new QueueRig(1))
            {
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("again.csv", Header +
                    "A,4041,0,5,1," + scenario + ",1\n" +
                    "B,4042,0,5,1," + scenario + ",1\n" +
                    "C,4043,0,5,1," + scenario + ",1\n"));
                // As a finished queue leaves them: A aborted, B and C successful; the client
                // marks B.
                rig.Core.QueueItems[0].QueueItemState = QueueItemStates.Aborted;
                rig.Core.QueueItems[1].QueueItemState = QueueItemStates.Successful;
                rig.Core.QueueItems[2].QueueItemState = QueueItemStates.Successful;
                rig.Core.QueueItems[1].IsSelected = true;

                Assert.Contains("Selected items count: 1", rig.Command("START SELECTED ITEMS"));
                Assert.True(Wait.Until(() => rig.Core.QueueItems[1].QueueItemState == QueueItemStates.Unsuccessful, 10000), rig.Text);
                Assert.Equal(new[] { "4042" }, sipp.Dialled);
                Assert.Equal(QueueItemStates.Aborted, rig.Core.QueueItems[0].QueueItemState);
            }
        }

        [Fact]
        public void QueueSampleIsMadeForTheActiveCallManagers()
        {
            using (QueueRig rig = new QueueRig(1))
            {
                TestScenario.Tone();
                rig.AddCallManager(5);
                Assert.Contains("Generated items count: 10", rig.Command("QUEUE MAKE SAMPLE"));
                Assert.Equal(10, rig.Core.QueueItems.Count);
                Assert.Equal(new[] { 9, 8, 7, 8, 5, 4, 3, 2, 1, 0 }, rig.Core.QueueItems.Select(i => i.QueueItemInfo.Priority));
                Assert.All(rig.Core.QueueItems, i => Assert.Equal(QueueItemStates.ReadyToStart, i.QueueItemState));
                Assert.Equal("011555113;060555250", rig.Core.QueueItems[3].QueueItemInfo.ItemPhonesString);
                Assert.Contains("Total items: 10", rig.Command("QUEUE GET ALL"));
            }
        }

        [Fact]
        public void CsvTemplateIsWrittenAndReadBack()
        {
            using (QueueRig rig = new QueueRig(0))
            {
                rig.Command("CSV MAKE TEMPLATE");
                string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template.csv");
                Assert.StartsWith("CALLEENAME,ITEMPHONESSTRING,GROUP,PRIORITY", File.ReadAllLines(template)[0].TrimStart('\uFEFF'));

                string read = rig.Command("CSV READ", template, "");
                Assert.Contains("CALLEENAME = client name", read);
                Assert.Contains("ITEMPHONESSTRING = 000000000;000000001", read);
            }
        }

        [Fact]
        public void FileIsAppendedToTheQueueFile()
        {
            string queueFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Queue", "q.csv");
            using (QueueRig rig = new QueueRig(0))
            {
                try
                {
                    // The watched queue file is loaded, not started.
                    rig.Core.settings.StartOnDownload = false;
                    Directory.CreateDirectory(Path.GetDirectoryName(queueFile));
                    File.WriteAllText(queueFile, Header + "Ann,201,0,5,1,,1\n");
                    string more = rig.File("more.csv", Header + "Bob,202,0,5,1,,1\nCid,203,0,5,1,,1\n");

                    rig.Command("FILE APPEND", more);
                    Assert.Equal(new[] { "Ann,201", "Bob,202", "Cid,203" }, File.ReadAllLines(queueFile).Skip(1).Select(l => string.Join(",", l.Split(',').Take(2))));
                    Assert.Contains("File not found.", rig.Command("FILE APPEND", Path.Combine(rig.Work, "none.csv")));
                }
                finally
                {
                    File.Delete(queueFile);
                }
            }
        }

        [SkippableFact]
        public void DataBaseReportHoldsTheAnsweredAndTheUnansweredItem()
        {
            using (PgDatabase db = new PgDatabase())
            using (Sipp sipp = new Sipp("uas_queue.xml", 2))
            {
                db.Execute("CREATE TABLE ocm_report (\"Callee\" text, \"CalleeId\" text, \"ItemId\" text, \"Queue\" text, \"QueueId\" text, \"QueueStart\" text, " +
                    "\"QueueEnd\" text, \"QueueItems\" text, \"AnsweredPhone\" text, \"AnswerTime\" text, \"Attempts\" text, \"State\" text, \"ListenedTime_ms\" text, " +
                    "\"ErrorCode\" text, \"IsConfirmed\" text, \"RecordFile\" text, \"EnqueueTime\" text, \"StartTime\" text, \"EnteredButtons\" text, " +
                    "\"CollectedKeys\" text, \"IsTransfered\" text, \"TransferDest\" text, \"IsNewState\" text)");
                Dictionary<string, string> settings = new Dictionary<string, string>
                {
                    ["UseDB"] = "true",
                    ["PG_IP"] = db.Server.Host,
                    ["PG_Port"] = db.Server.Port.ToString(),
                    ["PG_Login"] = db.Server.Username,
                    ["PG_BaseName"] = db.Name,
                    ["PG_TableName"] = "ocm_input",
                    ["MS_TableName"] = "ocm_input"
                };
                using (QueueRig rig = new QueueRig(1, settings))
                {
                    string scenario = TestScenario.Tone();
                    rig.AddCallManager(sipp.Port);
                    bool reported = false;
                    rig.Core.queueManager.EventQueueManagerReportCompleted += (name, isDataBase) => reported = isDataBase;
                    rig.Command("QUEUE OPEN", rig.File("db.csv", Header +
                        "Ann,200,0,10,1," + scenario + ",1\n" +
                        "Bob,404,0,10,1," + scenario + ",1\n"));
                    rig.Command("START ALL ITEMS");
                    Assert.True(Wait.Until(() => reported, 30000), rig.Text);
                    Assert.Equal(new[] { QueueItemStates.Successful, QueueItemStates.Unsuccessful }, rig.Core.QueueItems.Select(i => i.QueueItemState).ToArray());

                    // One row per item, brought up to date when it ends; only the answered one has an answer time.
                    foreach (QueueItem item in rig.Core.QueueItems)
                    {
                        string where = " FROM ocm_report WHERE \"ItemId\" = '" + item.ItemID + "'";
                        Assert.Equal(1L, db.Scalar("SELECT count(*)" + where));
                        Assert.Equal(((int)item.QueueItemState).ToString(), db.Scalar("SELECT \"State\"" + where));
                        Assert.Equal(item.QueueItemInfo.CalleeName == "Ann", db.Scalar("SELECT \"AnswerTime\"" + where) is string);
                    }
                }
            }
        }

        [SkippableFact]
        public void DataBaseInputIsUploadedListedAndTaken()
        {
            using (PgDatabase db = new PgDatabase())
            {
                db.Execute("CREATE TABLE ocm_input (id serial, \"Callee\" text, \"CalleeId\" text, \"Queue\" text, \"Phones\" text, \"GroupName\" text, " +
                    "\"Priority\" text, \"Variables\" text, \"Prefix\" text, \"RingTime\" text, \"PauseTime\" text, \"Scenario\" text, \"Attempts\" text, " +
                    "\"ListenPercents\" text, \"ConfirmButton\" text, \"ItemStart\" text, \"IsRecordRequired\" text, \"State\" integer, \"IsAppend\" boolean)");
                Dictionary<string, string> settings = new Dictionary<string, string>
                {
                    ["UseDB"] = "true",
                    ["PG_IP"] = db.Server.Host,
                    ["PG_Port"] = db.Server.Port.ToString(),
                    ["PG_Login"] = db.Server.Username,
                    ["PG_BaseName"] = db.Name,
                    ["PG_TableName"] = "ocm_input",
                    ["MS_TableName"] = "ocm_input"
                };
                using (QueueRig rig = new QueueRig(0, settings))
                {
                    string scenario = TestScenario.Tone();
                    rig.Command("UPLOAD DB INPUT", rig.File("input.csv",
                        "CALLEENAME,ITEMPHONESSTRING,GROUP,PRIORITY,VARIABLESSTRING,PREFIX,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES,MINLISTENEDPERCENT,CONFIRMBUTTON,QUEUEITEMSTARTSTR\n" +
                        "Ann,0601;0602,G1,1,,,5,1," + scenario + ",4,80,,\nBob,0603,G1,2,,,5,1," + scenario + ",2,80,,\n"));
                    Assert.Equal(2L, db.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 1"));

                    string fields = rig.Command("GET DB TABLE FIELDS", "ocm_input");
                    Assert.Contains("Phones", fields);
                    Assert.Contains("Data Type: text", fields);

                    string input = rig.Command("GET DB INPUT");
                    Assert.Contains("Callee: Ann Phones: 0601;0602 Scenario: " + scenario, input);
                    Assert.Contains("Callee: Bob Phones: 0603", input);
                    // The rows read are marked taken.
                    Assert.Equal(0L, db.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 1"));
                }
            }
        }
    }
}
