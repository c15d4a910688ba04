/*
 * Drives the dialer through a QueueRig and, where calls are placed, a Sipp instance whose Dialled
 * list the tests read as the numbers called in order. The tests check dial order, redial strategy,
 * busy handling, the licensed number of call managers, stuck-call timeouts, the debug dump and the
 * call commands. Items come either from a CSV file opened with QUEUE OPEN and started with START
 * ALL ITEMS, or from the Item helper, which puts them straight into the queue in a chosen state
 * and leaves the queue's timers to move them on. Waits go through Wait.Until with a timeout, and
 * most failure messages carry the dialled numbers or the rig's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlobalTypes.Call;
using GlobalTypes.Queue.Item;
using Shared;
using Xunit;

namespace Queue.Tests
{
    /// <summary>
    /// The dialer's rules: the order items are dialled in, the redial strategies, the busy
    /// wrap-up, the licensed number of call managers and the timeouts of stuck calls.
    /// </summary>
    public class QueueRuleTests
    {
        /// <summary>
        /// Column order of every CSV row below, so "A,4041,5,5,1,scenario,1" is callee A, phone
        /// 4041, priority 5, ring time 5, repeat pause 1 and one try.
        /// </summary>
        private const string Header = "CALLEENAME,ITEMPHONESSTRING,PRIORITY,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES\n";

        /// <summary>
        /// An item as the queue holds it once started, one phone, one try.
        /// </summary>
        private static QueueItem Item(QueueRig rig, string name, string phone, int order, QueueItemStates state)
        {
            // The item is tied to the rig's queue data before it is listed and enqueued.
            QueueItem item = new QueueItem { ItemID = Guid.NewGuid(), OrderNumber = order, Queue = rig.Core.queueData };
            item.QueueItemInfo.CalleeName = name;
            item.QueueItemInfo.ItemPhonesString = phone;
            item.QueueItemOptions.ScenarioName = TestScenario.Tone();
            item.QueueItemOptions.RingTime = 5;
            item.QueueItemOptions.Tries = 1;
            // OriginalTries matches Tries, so the item starts with its full single try.
            item.QueueItemOptions.OriginalTries = 1;
            item.CurrentPhone = phone;
            rig.Core.QueueItems.Add(item);
            rig.Core.queueManager.EnqueueItem(item);
            // The state is set after enqueueing, so the requested state is the one the test starts
            // from, whatever enqueueing left.
            item.QueueItemState = state;
            return item;
        }

        [Fact]
        public void LowerPriorityNumberIsDialledFirstThenTheFileOrder()
        {
            // The Sipp instance is built for four calls, one per CSV row.
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 4))
            using (QueueRig rig = new QueueRig(1))
            {
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                // Trace: D has priority 0, B and C share priority 1 and keep their file order, A
                // has 5, so the expected order is 4044, 4042, 4043, 4041.
                string file = rig.File("order.csv", Header +
                    "A,4041,5,5,1," + scenario + ",1\n" +
                    "B,4042,1,5,1," + scenario + ",1\n" +
                    "C,4043,1,5,1," + scenario + ",1\n" +
                    "D,4044,0,5,1," + scenario + ",1\n");
                rig.Command("QUEUE OPEN", file);
                rig.Command("START ALL ITEMS");

                // Up to 20 s for all four calls; on failure the message lists what was dialled.
                Assert.True(Wait.Until(() => sipp.Dialled.Count == 4, 20000), string.Join(",", sipp.Dialled));
                Assert.Equal(new[] { "4044", "4042", "4043", "4041" }, sipp.Dialled);
            }
        }

        /// <summary>
        /// Strategy 0 puts B, which has no attempt yet, ahead of A; strategy 1 keeps the order
        /// number, so A at order 1 goes first.
        /// </summary>
        [Theory]
        [InlineData(0, "4042")]
        [InlineData(1, "4041")]
        public void RedialStrategyChoosesWhichRepeatComesFirst(int strategy, string first)
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 2))
            using (QueueRig rig = new QueueRig(1))
            {
                rig.AddCallManager(sipp.Port);
                rig.Core.settings.Strategy = strategy;
                // Both wait to be redialled; the first in the file has had one attempt more.
                QueueItem a = Item(rig, "A", "4041", 1, QueueItemStates.ReadyToSetRepeatTimer);
                a.QueueItemInfo.SummaryAttempts = 1;
                Item(rig, "B", "4042", 2, QueueItemStates.ReadyToSetRepeatTimer);

                // No START command is sent: only the timers can take these items out of
                // ReadyToSetRepeatTimer and dial them.
                rig.Core.queueManager.StartTimers();
                Assert.True(Wait.Until(() => sipp.Dialled.Count == 2, 15000), string.Join(",", sipp.Dialled));
                // The full loop gives every number its attempt before any gets one more; the
                // repeated-attempts strategy redials in order as soon as a line is free.
                Assert.Equal(first, sipp.Dialled[0]);
            }
        }

        [Fact]
        public void BusyNumberIsRedialledAfterItsWrapUpBeforeATryIsSpent()
        {
            // Three calls are allowed because the one item is dialled three times before it is
            // given up.
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 3))
            using (QueueRig rig = new QueueRig(1))
            {
                rig.AddCallManager(sipp.Port);
                rig.Command("QUEUE OPEN", rig.File("busy.csv", Header + "A,486,0,5,1," + TestScenario.Tone() + ",1\n"));
                rig.Command("START ALL ITEMS");
                QueueItem item = rig.Core.QueueItems[0];

                // The first two busy answers keep the item's one try; the third spends it.
                Assert.True(Wait.Until(() => item.QueueItemState == QueueItemStates.Unsuccessful, 30000), rig.Text);
                Assert.Equal(new[] { "486", "486", "486" }, sipp.Dialled);
                // Each entry is cut after its first colon, so "A1.U1:..." becomes "A1.U1:"; the
                // labels are the first attempt and its two repeats.
                Assert.Equal(new[] { "A1:", "A1.U1:", "A1.U2:" }, item.CallStateByAttempts.Select(a => a.Substring(0, a.IndexOf(':') + 1)));
                // The single try is spent only by the third busy answer.
                Assert.Equal(0, item.QueueItemOptions.Tries);
            }
        }

        [Fact]
        public void CallManagersBeyondTheLicensedCountAreNeverUsed()
        {
            using (Sipp sipp = new Sipp("uas_queue.xml", calls: 2))
            using (QueueRig rig = new QueueRig(0))
            {
                CallManager.CallManager first = rig.AddCallManager(sipp.Port);
                // Both call managers point at the same Sipp port, so only the licence decides
                // which one is used.
                rig.AddCallManager(sipp.Port);
                string scenario = TestScenario.Tone();
                rig.Command("QUEUE OPEN", rig.File("two.csv", Header + "A,4041,0,5,1," + scenario + ",1\nB,4042,0,5,1," + scenario + ",1\n"));

                // No licence: the queue says so and places no call.
                string free = rig.Command("QUEUE GET FREE CM");
                Assert.Contains("Can use CMs: 0", free);
                Assert.Contains("Coudn't find free CM.", free);
                Assert.Contains("License Not Found. Queue cannot start.", rig.Command("START ALL ITEMS"));
                // This waits the full 2.5 s and expects no call at all in that time.
                Assert.False(Wait.Until(() => sipp.Dialled.Count > 0, 2500));
                // The refused start leaves every item where QUEUE OPEN put it.
                Assert.All(rig.Core.QueueItems, i => Assert.Equal(QueueItemStates.ReadyToStart, i.QueueItemState));

                // One licensed channel: only the first call manager dials, one item after the other.
                rig.Core.settings.ocm = 1;
                Assert.Contains("CM Found: " + first.accountName, rig.Command("QUEUE GET FREE CM"));
                // No second START is sent: the test expects the queue to dial once ocm is raised.
                Assert.True(Wait.Until(() => rig.Core.QueueItems.All(i => i.QueueItemState == QueueItemStates.Unsuccessful), 15000), rig.Text);
                // Exactly two calls, one per item, each with its single try.
                Assert.Equal(2, sipp.Dialled.Count);
                // Both calls went through the first manager even though the second was added and
                // free.
                Assert.All(rig.Core.QueueItems, i => Assert.Equal(first.AccountID, i.QueueItemCall.AccountID));
            }
        }

        [Fact]
        public void StuckCallsAreTakenBackAfterTheirTimeouts()
        {
            // No Sipp here: no call is placed, the call states are written by hand and only the
            // timeout checks act on them.
            using (QueueRig rig = new QueueRig(0))
            {
                // Ringing for over 90 s, with no try left.
                QueueItem ringing = Item(rig, "A", "301", 1, QueueItemStates.Performing);
                ringing.QueueItemCall.AccountName = "queue->301";
                ringing.QueueItemCall.CallState = CallStates.Ringing;
                // 95 s of ringing is over the 90 s limit.
                ringing.QueueItemCall.CallStartTime = DateTime.Now.AddSeconds(-95);
                // Talking for over 240 s, with a try left.
                QueueItem talking = Item(rig, "B", "302", 2, QueueItemStates.Performing);
                talking.QueueItemOptions.Tries = 2;
                talking.QueueItemCall.AccountName = "queue->302";
                talking.QueueItemCall.CallState = CallStates.Talking;
                // Started 260 s ago and answered 250 s ago, so the talk time is past 240 s either
                // way.
                talking.QueueItemCall.CallStartTime = DateTime.Now.AddSeconds(-260);
                talking.QueueItemCall.CallAnswerTime = DateTime.Now.AddSeconds(-250);
                // Ringing, but only for 30 s.
                QueueItem fresh = Item(rig, "C", "303", 3, QueueItemStates.Performing);
                fresh.QueueItemCall.AccountName = "queue->303";
                fresh.QueueItemCall.CallState = CallStates.Ringing;
                fresh.QueueItemCall.CallStartTime = DateTime.Now.AddSeconds(-30);

                rig.Core.queueManager.StartTimers();
                // Only the ringing item is waited for; the talking one is then checked at once.
                Assert.True(Wait.Until(() => ringing.QueueItemState == QueueItemStates.Unsuccessful, 5000), ringing.QueueItemState.ToString());
                Assert.Equal(QueueItemStates.ReadyToRepeat, talking.QueueItemState);
                // The timeout spends one of the talking item's two tries and leaves it to repeat.
                Assert.Equal(1, talking.QueueItemOptions.Tries);
                // 30 s of ringing is under the limit, so this call is left alone.
                Assert.Equal(QueueItemStates.Performing, fresh.QueueItemState);
            }
        }
    
        [Fact]
        public void DebugLogItemDumpsAnItemThatHasNotBeenAnswered()
        {
            using (QueueRig rig = new QueueRig(0))
            {
                // A unique callee name lets the dump be picked out of older files in the same
                // folder.
                string name = "debug" + Guid.NewGuid().ToString("N");
                Item(rig, name, "301", 1, QueueItemStates.Idle);
                // "0" is the index of the only item the test added.
                rig.Command("DEBUG LOG ITEM", "0");
                string folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Debug");
                // Reads every file in Logs/Debug and returns the first text holding the name, or
                // null while none does.
                Func<string> dump = () => System.IO.Directory.GetFiles(folder).Select(System.IO.File.ReadAllText).FirstOrDefault(t => t.Contains(name));
                Assert.True(Wait.Until(() => dump() != null, 10000), "no dump of the item");
                // The field name, spaces and then the line end: CallAnswerTime is printed with no
                // value.
                Assert.Matches(@"CallAnswerTime +\r", dump());
                Assert.Contains("QUEUE CALL INFO", dump());
            }
        }

        [Fact]
        public void CallCommandsTakeOnlyTheNumberOfAnActiveCallManager()
        {
            using (QueueRig rig = new QueueRig(1))
            {
                CallManager.CallManager active = rig.AddCallManager(5);
                // A second account that is not active.
                SyroNix.Core.ocm_SIP_Accounts.Add(new GlobalTypes.Configurations.SIP.SipAccount { accountID = Guid.NewGuid(), AccountName = "idle" });
                rig.Command("CALL BYE", "1");
                string hold = rig.Command("CALL HOLD", "1");
                // Only the active account is listed, as entry 0.
                Assert.Contains("Nr: 0 - " + active.accountName, hold);
                Assert.DoesNotContain("idle", hold);
                // An entry without a dash, and the empty one after the prompt's trailing comma, are skipped.
                string ivr = rig.Command("IVR CALLS", "cm1-200,cm0,");
                // cm1 points past the only listed manager, entry 0, so the command rejects it and
                // starts no IVR call.
                Assert.Contains("Incorrect Number!", ivr);
                Assert.DoesNotContain("Starting IVR Call", ivr);
            }
        }
    }
}
