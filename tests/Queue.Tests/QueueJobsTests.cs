/*
 * Drives the queue jobs end to end: a QueueRig runs console commands such as QUEUE OPEN, START ALL
 * ITEMS and QUEUE GET and returns their text, while Sipp records the numbers dialled and the
 * requests it receives. Each test writes a CSV queue with rig.File and opens it. It then starts or
 * stops items by command or through MonitorRequest, and polls with Wait.Until for item states,
 * dials or a finished report. Reports are read from the workbook path that
 * EventQueueManagerReportCompleted passes, or from ocm_report when the rig is given PgDatabase
 * settings. The database tests are SkippableFact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using GlobalTypes.Call;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using Newtonsoft.Json;
using Shared;
using Xunit;

namespace Queue.Tests
{
    /// <summary>
    /// The queue jobs as a user runs them from the command line, behind the licence check.
    /// </summary>
    public class QueueJobsTests
    {
        /// <summary>
        /// Column order shared by most CSV queues below. For example, the row
        /// Bob,404,0,10,1,scenario,2 gives callee Bob, phone 404, priority 0, ring time 10, repeat
        /// pause 1, the scenario from TestScenario.Tone and two tries. An empty phone field leaves
        /// the row out of the queue, as the Cid row in the first test shows.
        /// </summary>
        private const string Header = "CALLEENAME,ITEMPHONESSTRING,PRIORITY,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES\n";

        /// <summary>
        /// Covers the whole path from a CSV file to final item states, console state, the FINALIZED
        /// message and the Excel report, with two call managers against one Sipp endpoint.
        /// </summary>
        [Fact]
        public void OpenedQueueIsDialledToItsFinalStatesAndReported()
        {
            // calls: 4 matches the dials the test expects: Ann once, Bob twice for his two tries,
            // Dan once and Cid never, since his row has no phone; 1 + 2 + 1 = 4, checked again
            // after the queue ends.
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 4))
            using (QueueRig rig = new QueueRig(2))
            {
                string scenario = TestScenario.Tone();
                // Both call managers point at the same Sipp port, so Sipp's Dialled list holds
                // every call of the queue, whichever manager placed it.
                rig.AddCallManager(sipp.Port);
                rig.AddCallManager(sipp.Port);
                string file = rig.File("three.csv", Header +
                    "Ann,200,0,10,1," + scenario + ",1\n" +
                    "Bob,404,0,10,1," + scenario + ",2\n" +
                    "Cid,,0,10,1," + scenario + ",1\n" +
                    "Dan,408,0,2,1," + scenario + ",1\n");
                // Queue messages are gathered under a lock on the list, and the list is read under
                // the same lock when the FINALIZED message is looked up.
                List<Jinfo> messages = new List<Jinfo>();
                string report = null;
                rig.Core.queueManager.EventQueueMessage += info => { lock (messages) messages.Add(info); };
                // The report path stays null until the queue manager reports completion; the wait
                // below uses that as the sign that the queue has finished.
                rig.Core.queueManager.EventQueueManagerReportCompleted += (path, isDataBase) => report = path;

                // A file that cannot be read is refused, and the next one opens.
                Assert.Contains("Error with CSV file parsing", rig.Command("QUEUE OPEN", rig.File("broken.xlsx", "no workbook")));
                // Opening the CSV fills rig.Core.QueueItems in file order, which is why the names
                // are compared as an ordered sequence below.
                rig.Command("QUEUE OPEN", file);
                // The row with no phone is not taken.
                Assert.Equal(new[] { "Ann", "Bob", "Dan" }, rig.Core.QueueItems.Select(i => i.QueueItemInfo.CalleeName));

                // START ALL ITEMS reports 3, the rows that loaded, not the 4 rows of the file.
                Assert.Contains("Selected items count: 3", rig.Command("START ALL ITEMS"));
                // The failure text lists each item as name=state/action and the numbers Sipp was
                // dialled, so a timeout shows where the queue stopped.
                Assert.True(Wait.Until(() => report != null, 40000), string.Join(", ", rig.Core.QueueItems.Select(i => i.QueueItemInfo.CalleeName + "=" + i.QueueItemState + "/" + i.QueueItemAction)) + " dialled " + string.Join(",", sipp.Dialled));

                // Items are found by callee name rather than position; Single throws if a name is
                // missing or repeated.
                QueueItem ann = rig.Core.QueueItems.Single(i => i.QueueItemInfo.CalleeName == "Ann");
                QueueItem bob = rig.Core.QueueItems.Single(i => i.QueueItemInfo.CalleeName == "Bob");
                QueueItem dan = rig.Core.QueueItems.Single(i => i.QueueItemInfo.CalleeName == "Dan");
                Assert.Equal(QueueItemStates.Successful, ann.QueueItemState);
                Assert.Equal(QueueItemStates.Unsuccessful, bob.QueueItemState);
                Assert.Equal(QueueItemStates.Unsuccessful, dan.QueueItemState);
                // The refused number was dialled again after its pause, once per try.
                Assert.Equal(2, sipp.Dialled.Count(n => n == "404"));
                Assert.Equal(4, sipp.Dialled.Count);
                // The number that only rings is cancelled at its ring time.
                Assert.Equal(new[] { "408" }, sipp.Sent("CANCEL"));
                // Bob keeps one call state per attempt: two here, matching his TRIES of 2 and the
                // two dials of 404.
                Assert.Equal(2, bob.CallStateByAttempts.Count);

                Assert.False(rig.Core.queueManager.IsRunning);
                Assert.Contains("Queue is NOT running", rig.Command("QUEUE GET STATE"));
                Jinfo final;
                // Last picks the final FINALIZED message if several were sent; S counts successful
                // items (Ann, 1) and U unsuccessful ones (Bob and Dan, 2).
                lock (messages) final = messages.Last(m => m.INFO == "QUEUE_STATE_ONLINE" && m.INFOVALUE == "FINALIZED");
                Assert.Equal("1", final.INFODICTIONARY["S"]);
                Assert.Equal("2", final.INFODICTIONARY["U"]);

                Assert.True(File.Exists(report), report);
                // The workbook holds Items (callee in column 2, state in column 11), Cals (one row
                // per call) and Queue (a start row and the last used row as the end); the first
                // row of each sheet is skipped as a header.
                using (XLWorkbook book = new XLWorkbook(report))
                {
                    // States by their plain names.
                    Dictionary<string, string> results = book.Worksheet("Items").RowsUsed().Skip(1).ToDictionary(r => r.Cell(2).GetString(), r => r.Cell(11).GetString());
                    Assert.Equal("successful", results["Ann"]);
                    Assert.Equal("unsuccessful", results["Bob"]);
                    Assert.Equal("unsuccessful", results["Dan"]);
                    // Four call rows after subtracting the header, one per dial counted above.
                    Assert.Equal(4, book.Worksheet("Cals").RowsUsed().Count() - 1);
                    // The queue's start row names the queue and its start; the last row is its end.
                    IXLRow start = book.Worksheet("Queue").Row(2), end = book.Worksheet("Queue").LastRowUsed();
                    // The queue name begins with the file name three followed by an underscore;
                    // the rest of the name is not checked.
                    Assert.StartsWith("three_", start.Cell(2).GetString());
                    Assert.Equal("started", start.Cell(3).GetString());
                    // Column 1 of the start row must be filled; its content is not checked.
                    Assert.False(start.Cell(1).IsEmpty());
                    Assert.Equal("finished", end.Cell(3).GetString());
                }
            }
        }

        /// <summary>
        /// Loads five items with no call manager, sets their states by hand and checks each QUEUE
        /// GET filter by the callees it lists and its total.
        /// </summary>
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
                // -r reloads the last opened file; the first item's new ItemID shows that the
                // items were built again rather than kept.
                rig.Command("QUEUE OPEN", "-r");
                Assert.Equal(5, rig.Core.QueueItems.Count);
                Assert.NotEqual(first, rig.Core.QueueItems[0].ItemID);

                // States are set directly on the loaded items: Sam successful, Una unsuccessful
                // with error code 1, Pia performing and Wil waiting. Ida is left as loaded, and
                // QUEUE GET IDLE lists her.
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
                // ERRORS lists Una, the only item with an error code set, and prints that code.
                string errors = rig.Command("QUEUE GET ERRORS");
                Assert.Contains("Callee: Una", errors);
                Assert.Contains("Error Code: 1", errors);
                Assert.Contains("Total items: 1", errors);
                // IN PROGRESS with an empty filter takes both Pia (Performing) and Wil (Waiting);
                // Wil also appears under WAITING, so the two lists overlap.
                string inProgress = rig.Command("QUEUE GET IN PROGRESS", "");
                Assert.Contains("Callee: Pia", inProgress);
                Assert.Contains("Callee: Wil", inProgress);
                Assert.Contains("Total items: 2", inProgress);
                // A phone filter of 103 narrows IN PROGRESS to Pia alone.
                Assert.Contains("Total items: 1", rig.Command("QUEUE GET IN PROGRESS", "103"));
                string waiting = rig.Command("QUEUE GET WAITING");
                Assert.Contains("Callee: Wil", waiting);
                Assert.Contains("Total items: 1", waiting);
                string idle = rig.Command("QUEUE GET IDLE", "");
                Assert.Contains("Callee: Ida", idle);
                Assert.Contains("Total items: 1", idle);
                // The filter matches Ida's whole phones string: 105;106 finds her, while the
                // single number 105 finds no item.
                Assert.Contains("Total items: 1", rig.Command("QUEUE GET IDLE", "105;106"));
                Assert.Contains("Total items: 0", rig.Command("QUEUE GET IDLE", "105"));
            }
        }

        /// <summary>
        /// Checks that a stopped item is never dialled later, that STOP ALL ends the queue and
        /// makes one report, and that opening another file clears the finalized flag.
        /// </summary>
        [Fact]
        public void StoppedItemsAreNotDialledAndStopAllEndsTheQueue()
        {
            // The rig is created with 0, which the comment below treats as unlicensed: START ALL
            // ITEMS queues the items, but nothing is dialled until settings.ocm is set to 1.
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 2))
            using (QueueRig rig = new QueueRig(0))
            {
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                string report = null;
                rig.Core.queueManager.EventQueueManagerReportCompleted += (path, isDataBase) => report = path;
                rig.Command("QUEUE OPEN", rig.File("stop.csv", Header +
                    "A,4081,0,5,1," + scenario + ",1\n" +
                    "B,4082,0,5,1," + scenario + ",1\n" +
                    "C,4083,0,5,1," + scenario + ",1\n" +
                    "D,4084,0,5,1," + scenario + ",1\n"));
                // Unlicensed, the started queue waits without dialling.
                rig.Command("START ALL ITEMS");
                // Items are taken by position, in file order A to D.
                QueueItem a = rig.Core.QueueItems[0], b = rig.Core.QueueItems[1], c = rig.Core.QueueItems[2], d = rig.Core.QueueItems[3];

                // The client keeps only B selected.
                a.IsSelected = false;
                c.IsSelected = false;
                d.IsSelected = false;
                // With the three other items deselected, STOP SELECTED ITEMS acts on B only and
                // marks it Unsuccessful, and the queue keeps running.
                Assert.Contains("Selected items count: 1", rig.Command("STOP SELECTED ITEMS"));
                Assert.Equal(QueueItemStates.Unsuccessful, b.QueueItemState);
                Assert.Contains("Queue is  running", rig.Command("QUEUE GET STATE"));

                // With a channel, the others are dialled, B is not.
                rig.Core.settings.ocm = 1;
                Assert.True(Wait.Until(() => sipp.Dialled.Count == 1, 10000), rig.Text);
                // STOP ALL counts all four items, B included, although it was already stopped.
                Assert.Contains("Selected items count: 4", rig.Command("STOP ALL ITEMS"));
                Assert.True(Wait.Until(() => report != null, 10000), rig.Text);
                Assert.Contains("Queue is NOT running", rig.Command("QUEUE GET STATE"));
                // After STOP ALL every item is Unsuccessful, the dialled one and those never
                // dialled alike.
                Assert.All(rig.Core.QueueItems, i => Assert.Equal(QueueItemStates.Unsuccessful, i.QueueItemState));
                int dialled = sipp.Dialled.Count;
                // 2.5 s with no new dial at Sipp shows that no stopped item is picked up again.
                Assert.False(Wait.Until(() => sipp.Dialled.Count > dialled, 2500));
                Assert.DoesNotContain("4082", sipp.Dialled);
                // The call still ringing when the user stopped it was cancelled.
                Assert.Equal(sipp.Dialled, sipp.Sent("CANCEL"));

                // The finished queue is finalized once; a queue opened after it is the one shown.
                report = null;
                // report was reset before this second STOP ALL; if it stays null for 2 s, the
                // finished queue was not finalized and reported a second time.
                rig.Command("STOP ALL ITEMS");
                Assert.False(Wait.Until(() => report != null, 2000), report);
                // Opening next.csv after the finalized queue must reset QueueIsFinalized, so the
                // new queue does not show as finished.
                rig.Command("QUEUE OPEN", rig.File("next.csv", Header + "E,4085,0,5,1," + scenario + ",1\n"));
                Assert.False(rig.Core.queueManager.QueueIsFinalized);
            }
        }

        /// <summary>
        /// A finished queue's items are restarted selectively: only the item marked selected is
        /// dialled, and the others keep their states.
        /// </summary>
        [Fact]
        public void StartSelectedItemsRedialsOnlyTheMarkedItem()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 1))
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
                // Only B is marked; A and C keep IsSelected as loaded, and START SELECTED ITEMS
                // counts just one.
                rig.Core.QueueItems[1].IsSelected = true;

                Assert.Contains("Selected items count: 1", rig.Command("START SELECTED ITEMS"));
                // B's state changes from Successful to Unsuccessful only through a new call, which
                // the single dial of 4042 confirms.
                Assert.True(Wait.Until(() => rig.Core.QueueItems[1].QueueItemState == QueueItemStates.Unsuccessful, 10000), rig.Text);
                Assert.Equal(new[] { "4042" }, sipp.Dialled);
                // A keeps Aborted, so an item that is not selected is left alone by the restart.
                Assert.Equal(QueueItemStates.Aborted, rig.Core.QueueItems[0].QueueItemState);
            }
        }

        /// <summary>
        /// A request of the Monitor's item commands as the web socket server hands it on: the
        /// items as the Monitor serializes them, marked selected.
        /// </summary>
        private static void MonitorRequest(QueueRig rig, Jheaders header, params QueueItem[] items)
        {
            // The rig's own items are marked selected before they are serialized, so the flag
            // travels in the JSON and stays set on the originals.
            foreach (QueueItem item in items) item.IsSelected = true;
            // The JSON round trip hands the core new QueueItem instances, as a request read off
            // the wire would. The tests then watch the rig's own objects, so any change they see
            // was made by the core on its items.
            Jqueue sent = JsonConvert.DeserializeObject<Jqueue>(JsonConvert.SerializeObject(new Jqueue { Header = header, CLIENTID = "m", ITEMS = items.ToList() }));
            // The same Jqueue is passed in two parameter positions, together with its ITEMS and an
            // endpoint string that the tests do not otherwise use.
            rig.Core.QueueItemsChangeRequestReceivedHandler(sent, sent.ITEMS, sent, "127.0.0.1:1");
        }

        /// <summary>
        /// A second start of a ringing item and a later start of another item must each add at most
        /// one dial, so the final list is 4085 then 2072.
        /// </summary>
        [Fact]
        public void ItemsStartedAloneOrAsASelectionAreDialledOnce()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 3))
            using (QueueRig rig = new QueueRig(2))
            {
                rig.AddCallManager(sipp.Port);
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("items.csv", Header +
                    "Ann,2071,0,10,1," + scenario + ",1\n" +
                    "Bob,2072,0,10,1," + scenario + ",1\n" +
                    "Cy,4085,0,20,1," + scenario + ",1\n"));
                QueueItem ann = rig.Core.QueueItems[0], bob = rig.Core.QueueItems[1], cy = rig.Core.QueueItems[2];

                // The item menu's Start item, with the item idle as loaded.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, cy);
                Assert.True(Wait.Until(() => sipp.Dialled.Contains("4085"), 10000), rig.Text);
                // Started again while it rings, it is not dialled twice.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, cy);
                // 2.5 s with no second dial shows that the repeated JQUEUE_ITEM_START on the
                // ringing Cy was not enqueued again.
                Assert.False(Wait.Until(() => sipp.Dialled.Count > 1, 2500), rig.Text);
                // The main menu's Start selected.
                MonitorRequest(rig, Jheaders.JQUEUE_START, bob);
                // Bob is sent alone with JQUEUE_START, and the wait ends when he reaches
                // Successful.
                Assert.True(Wait.Until(() => bob.QueueItemState == QueueItemStates.Successful, 15000), rig.Text);
                Assert.Equal(new[] { "4085", "2072" }, sipp.Dialled);
                // Ann was never sent and stays Idle, so JQUEUE_START starts only the items in the
                // request, not the whole queue.
                Assert.Equal(QueueItemStates.Idle, ann.QueueItemState);
            }
        }

        /// <summary>
        /// Items are sent for starting while QueueItems is empty, so the core must take them from
        /// the request itself.
        /// </summary>
        [Fact]
        public void EveryItemStartedOnAnEmptyQueueIsEnqueued()
        {
            using (QueueRig rig = new QueueRig(0))
            {
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("sent.csv", Header + "Ann,2071,0,10,1," + scenario + ",1\nBob,2072,0,10,1," + scenario + ",1\n"));
                QueueItem[] sent = rig.Core.QueueItems.ToArray();
                // Clearing the list leaves the core with none of the sent items, while the sent
                // array still holds them.
                rig.Core.QueueItems.Clear();

                MonitorRequest(rig, Jheaders.JQUEUE_START, sent);
                // Bob is the second of the two sent items, so his enqueue line shows that the
                // request is not stopped after its first item.
                Assert.Contains("Selected Item Enqueued. Nr 1 Info: Bob", rig.Text);
            }
        }

        /// <summary>
        /// Pausing and resuming a ringing item, then adding a new one through the Monitor's start,
        /// gives four dials in all, matching calls: 4.
        /// </summary>
        [Fact]
        public void PausedItemIsResumedAndAnAddedItemIsDialled()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 4))
            using (QueueRig rig = new QueueRig(3))
            {
                rig.AddCallManager(sipp.Port);
                rig.AddCallManager(sipp.Port);
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("pause.csv", Header +
                    "Cy,4085,0,20,1," + scenario + ",1\n" +
                    "Fay,4086,0,30,1," + scenario + ",1\n"));
                QueueItem cy = rig.Core.QueueItems[0], fay = rig.Core.QueueItems[1];
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, cy, fay);
                // Waiting for Ringing makes sure the stop below hits a live call, so a CANCEL is
                // expected.
                Assert.True(Wait.Until(() => cy.QueueItemCall.CallState == CallStates.Ringing, 10000), rig.Text);

                // Pause (a stop) ends the ringing call; Resume (a start) dials it again.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_STOP, cy);
                // The stop is complete when Sipp has seen a CANCEL for 4085 and the call state is
                // Ended.
                Assert.True(Wait.Until(() => sipp.Sent("CANCEL").Contains("4085") && cy.QueueItemCall.CallState == CallStates.Ended, 10000), rig.Text);
                Assert.Equal(QueueItemStates.Unsuccessful, cy.QueueItemState);
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, cy);
                // Resume counts as done at the second dial of 4085, not at a final state.
                Assert.True(Wait.Until(() => sipp.Dialled.Count(n => n == "4085") == 2, 10000), rig.Text);

                // An item added in the Monitor comes with its start while the queue runs.
                QueueItem dee = new QueueItem { ItemID = Guid.NewGuid(), QueueItemState = QueueItemStates.IDLE };
                dee.QueueItemInfo.CalleeName = "Dee";
                dee.QueueItemInfo.ItemPhonesString = "2073";
                // Dee's options are filled as a CSV row would fill them: ring time 10 and the test
                // scenario.
                dee.QueueItemOptions.RingTime = 10;
                dee.QueueItemOptions.ScenarioName = scenario;
                // Dee is not in QueueItems before the request, and the wait finds her there by
                // ItemID, so JQUEUE_START both added and started her.
                MonitorRequest(rig, Jheaders.JQUEUE_START, dee);
                Assert.True(Wait.Until(() => rig.Core.QueueItems.Any(i => i.ItemID == dee.ItemID && i.QueueItemState == QueueItemStates.Successful), 15000), rig.Text);
                // The dials are compared sorted, so their order does not matter: Dee once, Cy
                // twice and Fay once.
                Assert.Equal(new[] { "2073", "4085", "4085", "4086" }, sipp.Dialled.OrderBy(n => n));
            }
        }

        /// <summary>
        /// JQUEUE_ITEM_RESET must dial a finished item again, and for an item in a call, cancel
        /// that call and dial it once more.
        /// </summary>
        [Fact]
        public void RestartedItemIsDialledAgainFromItsFirstTry()
        {
            // calls: 4 covers Ann twice and Cy twice.
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 4))
            using (QueueRig rig = new QueueRig(2))
            {
                rig.AddCallManager(sipp.Port);
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("restart.csv", Header +
                    "Ann,2071,0,10,1," + scenario + ",2\n" +
                    "Cy,4085,0,20,1," + scenario + ",2\n"));
                QueueItem ann = rig.Core.QueueItems[0], cy = rig.Core.QueueItems[1];
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, ann, cy);
                // Her call manager is free once the end of her call is handled.
                Assert.True(Wait.Until(() => ann.QueueItemState == QueueItemStates.Successful && rig.Core.ActiveCallManagers.Any(cm => cm.IsFree), 15000), rig.Text);

                // A finished item.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_RESET, ann);
                // Ann's reset is done when 2071 has two dials and she is Successful again.
                Assert.True(Wait.Until(() => sipp.Dialled.Count(n => n == "2071") == 2 && ann.QueueItemState == QueueItemStates.Successful, 15000), rig.Text);

                // An item whose call is up: the call is cancelled and the item dialled anew.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_RESET, cy);
                // Cy's reset shows as a second dial of 4085, and Tries stays 2, so the restart
                // leaves the item's configured count unchanged.
                Assert.True(Wait.Until(() => sipp.Dialled.Count(n => n == "4085") == 2, 10000), rig.Text);
                Assert.Equal(2, cy.QueueItemOptions.Tries);
                // Past its repeat pause, with a call manager free, it is still in its one call.
                Assert.False(Wait.Until(() => sipp.Dialled.Count > 4, 3000), rig.Text);
                // Only the first Cy call was cancelled, and after 3 s with no further dial Cy is
                // still Performing in her second call.
                Assert.Equal(new[] { "4085" }, sipp.Sent("CANCEL"));
                Assert.Equal(QueueItemStates.Performing, cy.QueueItemState);
            }
        }

        /// <summary>
        /// Once the queue has finalized and released its call managers, a start or a restart from
        /// the Monitor must still produce a dial.
        /// </summary>
        [Fact]
        public void ItemsStartedOrRestartedAfterTheQueueFinishedAreDialled()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 3))
            using (QueueRig rig = new QueueRig(1))
            {
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("finished.csv", Header +
                    "Ann,2071,0,10,1," + scenario + ",1\n" +
                    "Bob,2072,0,10,1," + scenario + ",1\n"));
                QueueItem ann = rig.Core.QueueItems[0], bob = rig.Core.QueueItems[1];
                // finished means the queue is finalized and has no active call manager; each step
                // waits for it, so the next request reaches a finished queue.
                Func<bool> finished = () => rig.Core.queueManager.QueueIsFinalized && rig.Core.ActiveCallManagers.Count == 0;
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, ann);
                Assert.True(Wait.Until(() => ann.QueueItemState == QueueItemStates.Successful && finished(), 15000), rig.Text);

                // Start item on an item not dialled yet.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, bob);
                Assert.True(Wait.Until(() => bob.QueueItemState == QueueItemStates.Successful && finished(), 15000), rig.Text);
                // Restart item on a finished one.
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_RESET, ann);
                Assert.True(Wait.Until(() => sipp.Dialled.Count == 3, 15000), rig.Text);
                // Dials in order: Ann, Bob, then Ann again for the restart.
                Assert.Equal(new[] { "2071", "2072", "2071" }, sipp.Dialled);
            }
        }

        /// <summary>
        /// Stopping a ringing item as successful cancels the call, yet the item stays Successful in
        /// its state, in the FINALIZED counts and in the report.
        /// </summary>
        [Fact]
        public void ItemStoppedAsSuccessfulStaysSuccessful()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 1))
            using (QueueRig rig = new QueueRig(1))
            {
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                List<Jinfo> messages = new List<Jinfo>();
                string report = null;
                rig.Core.queueManager.EventQueueMessage += info => { lock (messages) messages.Add(info); };
                rig.Core.queueManager.EventQueueManagerReportCompleted += (path, isDataBase) => report = path;
                rig.Command("QUEUE OPEN", rig.File("asok.csv", Header + "Cy,4085,0,20,1," + scenario + ",1\n"));
                QueueItem cy = rig.Core.QueueItems[0];
                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_START, cy);
                Assert.True(Wait.Until(() => cy.QueueItemCall.CallState == CallStates.Ringing, 10000), rig.Text);

                MonitorRequest(rig, Jheaders.JQUEUE_ITEM_STOPSUCCESSFUL, cy);
                Assert.True(Wait.Until(() => report != null, 15000), rig.Text);
                Assert.Equal(new[] { "4085" }, sipp.Sent("CANCEL"));
                Assert.Equal(QueueItemStates.Successful, cy.QueueItemState);
                Jinfo final;
                lock (messages) final = messages.Last(m => m.INFO == "QUEUE_STATE_ONLINE" && m.INFOVALUE == "FINALIZED");
                // S is 1 and U is 0: Cy counts as successful although her ringing call was
                // cancelled.
                Assert.Equal("1", final.INFODICTIONARY["S"]);
                Assert.Equal("0", final.INFODICTIONARY["U"]);
                // Row 2, column 11 of Items holds Cy's state, since she is the only item.
                using (XLWorkbook book = new XLWorkbook(report))
                    Assert.Equal("successful", book.Worksheet("Items").Row(2).Cell(11).GetString());
            }
        }

        /// <summary>
        /// QUEUE MAKE SAMPLE builds ten ReadyToStart items once a call manager is active.
        /// </summary>
        [Fact]
        public void QueueSampleIsMadeForTheActiveCallManagers()
        {
            using (QueueRig rig = new QueueRig(1))
            {
                // The scenario name that Tone returns is not used here.
                TestScenario.Tone();
                rig.AddCallManager(5);
                // The sample fills the empty queue: ten items reported, ten in QueueItems, and
                // QUEUE GET ALL lists all ten.
                Assert.Contains("Generated items count: 10", rig.Command("QUEUE MAKE SAMPLE"));
                Assert.Equal(10, rig.Core.QueueItems.Count);
                Assert.Equal(new[] { 9, 8, 7, 8, 5, 4, 3, 2, 1, 0 }, rig.Core.QueueItems.Select(i => i.QueueItemInfo.Priority));
                Assert.All(rig.Core.QueueItems, i => Assert.Equal(QueueItemStates.ReadyToStart, i.QueueItemState));
                // The item at index 3 carries two numbers separated by ';'.
                Assert.Equal("011555113;060555250", rig.Core.QueueItems[3].QueueItemInfo.ItemPhonesString);
                Assert.Contains("Total items: 10", rig.Command("QUEUE GET ALL"));
            }
        }

        /// <summary>
        /// CSV MAKE TEMPLATE writes template.csv into the base folder, and CSV READ reads it back
        /// with its sample values.
        /// </summary>
        [Fact]
        public void CsvTemplateIsWrittenAndReadBack()
        {
            using (QueueRig rig = new QueueRig(0))
            {
                rig.Command("CSV MAKE TEMPLATE");
                string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template.csv");
                // The first line may begin with a byte order mark, so U+FEFF is trimmed before the
                // header columns are compared.
                Assert.StartsWith("CALLEENAME,ITEMPHONESSTRING,GROUP,PRIORITY", File.ReadAllLines(template)[0].TrimStart('\uFEFF'));

                // The empty second argument is passed as given; the output lists each column as
                // NAME = value.
                string read = rig.Command("CSV READ", template, "");
                Assert.Contains("CALLEENAME = client name", read);
                Assert.Contains("ITEMPHONESSTRING = 000000000;000000001", read);
            }
        }

        /// <summary>
        /// FILE APPEND adds a file's rows to Queue/q.csv under the base folder; the queue file is
        /// deleted afterwards, whether or not the asserts pass.
        /// </summary>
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
                    // q.csv starts as a header and Ann, and more.csv has its own header plus Bob
                    // and Cid. Skipping one line leaves exactly Ann, Bob and Cid, so the second
                    // header is not appended. Each line is cut to its first two fields.
                    Assert.Equal(new[] { "Ann,201", "Bob,202", "Cid,203" }, File.ReadAllLines(queueFile).Skip(1).Select(l => string.Join(",", l.Split(',').Take(2))));
                    // A missing source file is answered with a message rather than an exception.
                    Assert.Contains("File not found.", rig.Command("FILE APPEND", Path.Combine(rig.Work, "none.csv")));
                }
                finally
                {
                    File.Delete(queueFile);
                }
            }
        }

        /// <summary>
        /// Checks the ocm_report table rather than a workbook: the rig gets the database's
        /// settings, and the report event says whether the report went to the database.
        /// </summary>
        [SkippableFact]
        public void DataBaseReportHoldsTheAnsweredAndTheUnansweredItem()
        {
            using (PgDatabase db = new PgDatabase())
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 2))
            {
                db.CreateTables();
                using (QueueRig rig = new QueueRig(1, db.Settings()))
                {
                    string scenario = TestScenario.Tone();
                    rig.AddCallManager(sipp.Port);
                    bool reported = false;
                    // reported becomes true only when a report completes with isDataBase set, so a
                    // file report alone does not end the wait.
                    rig.Core.queueManager.EventQueueManagerReportCompleted += (name, isDataBase) => reported = isDataBase;
                    rig.Command("QUEUE OPEN", rig.File("db.csv", Header +
                        "Ann,200,0,10,1," + scenario + ",1\n" +
                        "Bob,404,0,10,1," + scenario + ",1\n"));
                    rig.Command("START ALL ITEMS");
                    Assert.True(Wait.Until(() => reported, 30000), rig.Text);
                    // States follow file order: Ann Successful, Bob Unsuccessful.
                    Assert.Equal(new[] { QueueItemStates.Successful, QueueItemStates.Unsuccessful }, rig.Core.QueueItems.Select(i => i.QueueItemState).ToArray());

                    // One row per item, brought up to date when it ends; only the answered one has an answer time.
                    foreach (QueueItem item in rig.Core.QueueItems)
                    {
                        // Each query selects one item's rows by its ItemID string, passed as @p0.
                        const string where = " FROM ocm_report WHERE \"ItemId\" = @p0";
                        // count(*) comes back as a long, hence 1L. Exactly one row per item shows
                        // that the row is updated when the item ends, not added again.
                        Assert.Equal(1L, db.Scalar("SELECT count(*)" + where, item.ItemID.ToString()));
                        // State is stored as the enum's integer value.
                        Assert.Equal((int)item.QueueItemState, db.Scalar("SELECT \"State\"" + where, item.ItemID.ToString()));
                        // AnswerTime is a DateTime for Ann and not for Bob.
                        Assert.Equal(item.QueueItemInfo.CalleeName == "Ann", db.Scalar("SELECT \"AnswerTime\"" + where, item.ItemID.ToString()) is DateTime);
                    }
                }
            }
        }

        /// <summary>
        /// Input rows are uploaded from a CSV and listed with GET DB INPUT, after which they no
        /// longer count as new.
        /// </summary>
        [SkippableFact]
        public void DataBaseInputIsUploadedListedAndTaken()
        {
            using (PgDatabase db = new PgDatabase())
            {
                db.CreateTables();
                using (QueueRig rig = new QueueRig(0, db.Settings()))
                {
                    string scenario = TestScenario.Tone();
                    // Input files use the wider column set shown here: Ann has phones 0601;0602
                    // and four tries, Bob a single phone and two tries.
                    rig.Command("UPLOAD DB INPUT", rig.File("input.csv",
                        "CALLEENAME,ITEMPHONESSTRING,GROUP,PRIORITY,VARIABLESSTRING,PREFIX,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES,MINLISTENEDPERCENT,CONFIRMBUTTON,QUEUEITEMSTARTSTR\n" +
                        "Ann,0601;0602,G1,1,,,5,1," + scenario + ",4,80,,\nBob,0603,G1,2,,,5,1," + scenario + ",2,80,,\n"));
                    // State 1 marks a row not yet taken, and both uploaded rows start there.
                    Assert.Equal(2L, db.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 1"));
                    // A file that does not exist is refused with the same parsing message as an
                    // unreadable one.
                    Assert.Contains("Error with CSV file parsing", rig.Command("UPLOAD DB INPUT", "missing.xlsx"));


                    // GET DB TABLE FIELDS prints each column of ocm_input with its data type;
                    // Phones is text.
                    string fields = rig.Command("GET DB TABLE FIELDS", "ocm_input");
                    Assert.Contains("Phones", fields);
                    Assert.Contains("Data Type: text", fields);

                    // Listing the input also takes it: after this command no row is left with
                    // State 1.
                    string input = rig.Command("GET DB INPUT");
                    Assert.Contains("Callee: Ann Phones: 0601;0602 Scenario: " + scenario, input);
                    Assert.Contains("Callee: Bob Phones: 0603", input);
                    // The rows read are marked taken.
                    Assert.Equal(0L, db.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 1"));
                }
            }
        }

        #region Database input

        /// <summary>
        /// Rows a program puts into the input table are read every update interval, dialled and reported in
        /// the report table; a row that asks to append joins the queue.
        /// </summary>
        [SkippableFact]
        public void DataBaseInputRowsAreDialledAndReported()
        {
            // calls: 4 matches one dial each for Ann, Bob, Cid and Dan.
            using (PgDatabase db = new PgDatabase())
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 4))
            {
                db.CreateTables();
                Dictionary<string, string> settings = db.Settings();
                settings["UpdateInterval"] = "1";
                using (QueueRig rig = new QueueRig(2, settings))
                {
                    string scenario = TestScenario.Tone();
                    rig.AddCallManager(sipp.Port);
                    rig.AddCallManager(sipp.Port);
                    // As the service starts it.
                    typeof(SyroNix.Core).GetMethod("StartDataBaseInput", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rig.Core, null);
                    // In each VALUES group below, @p9 is the scenario, @p10 the ring time 10, @p11
                    // both PauseTime and Attempts (1) and @p12 IsAppend false. Rows 1 to 3 are
                    // Ann/200, Bob/404 and Cid/4081 with RequestId 1, 2 and 3.
                    const string insert = "INSERT INTO ocm_input (\"Callee\", \"Phones\", \"Scenario\", \"RingTime\", \"PauseTime\", \"Attempts\", \"RequestId\", \"IsAppend\") VALUES ";
                    // Ring time 10 s, pause 1 s, one try.
                    db.Execute(insert + "(@p0, @p1, @p9, @p10, @p11, @p11, @p2, @p12), (@p3, @p4, @p9, @p10, @p11, @p11, @p5, @p12), (@p6, @p7, @p9, @p10, @p11, @p11, @p8, @p12)",
                        "Ann", "200", 1L, "Bob", "404", 2L, "Cid", "4081", 3L, scenario, 10, 1, false);
                    // Each input row is followed in ocm_report by its RequestId; State is compared
                    // as the enum's integer.
                    const string state = "SELECT \"State\" FROM ocm_report WHERE \"RequestId\" = @p0";
                    // Ann's row turning Successful shows that the input was read; by then all
                    // three rows are in the queue in insert order.
                    Assert.True(Wait.Until(() => Equals(db.Scalar(state, 1L), (int)QueueItemStates.Successful), 30000), rig.Text);
                    Assert.Equal(new[] { "Ann", "Bob", "Cid" }, rig.Core.QueueItems.Select(i => i.QueueItemInfo.CalleeName));

                    // Cid still rings: the row that asks to append joins the running queue.
                    db.Execute(insert + "(@p0, @p1, @p2, @p3, @p4, @p4, @p5, @p6)", "Dan", "202", scenario, 10, 1, 4L, true);
                    // Dan's row (RequestId 4, IsAppend true) went in while Cid rang; the wait ends
                    // when the queue has stopped and Cid's row is Unsuccessful.
                    Assert.True(Wait.Until(() => !rig.Core.queueManager.IsRunning && Equals(db.Scalar(state, 3L), (int)QueueItemStates.Unsuccessful), 30000), rig.Text);
                    // The final snapshot holds Dan after the first three, so the appended row
                    // joined the same queue.
                    Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dan" }, rig.Core.FinalQueueItemsSnapshot.Select(i => i.QueueItemInfo.CalleeName));
                    Assert.Equal((int)QueueItemStates.Unsuccessful, db.Scalar(state, 2L));
                    Assert.Equal((int)QueueItemStates.Successful, db.Scalar(state, 4L));
                    // Sorted, each number appears once: four calls for four rows.
                    Assert.Equal(new[] { "200", "202", "404", "4081" }, sipp.Dialled.OrderBy(n => n));
                    // No input row is left with State 1 once it has been read.
                    Assert.Equal(0L, db.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 1"));
                }
            }
        }

        #endregion
    }
}
