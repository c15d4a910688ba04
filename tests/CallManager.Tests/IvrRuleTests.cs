/*
 * Drives one IVR node directly, with no call or media, by feeding it keys one at a time and
 * checking which exit it picks. Start wires the node's completion to the shared completed event,
 * Press sends keys, and each test then reads the node's exit pointer. Completion is checked with
 * WaitOne(0), so a key that finishes the node must do so before ProcessPhoneKeySequence returns;
 * only the timer test waits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CallManager.IVR;
using GlobalTypes.Call;
using GlobalTypes.IVR;
using Xunit;

namespace CallManagerTests
{
    /// <summary>
    /// How a node turns keys into an exit: the action whose sequence the keys complete, the
    /// error exit for keys no action takes, the key counts of collecting actions and the timer
    /// exit.
    /// </summary>
    public class IvrRuleTests
    {
        /// <summary>
        /// Every node this class starts sets this event and none resets it, so a test that starts a
        /// second node must call Reset first.
        /// </summary>
        private readonly ManualResetEvent completed = new ManualResetEvent(false);

        public IvrRuleTests()
        {
            Env.Start();
        }

        private IvrNode Start(ExitPointer exits, bool ignoreIncorrect, int keyWaitTime, params IvrAction[] actions)
        {
            IVR ivr = new IVR(true, new Call(null));
            IvrNode node = new IvrNode(ivr, false, new IvrNodePoint(0, 0, PhoneKey.None), null, null, actions.ToList(), "rules",
                ignoreIncorrect, keyWaitTime, -1, "en", exits, false, false);
            // The handler is attached before StartNode, so a node that finishes at once still sets
            // completed.
            node.EventeNodeCompleted += n => completed.Set();
            node.StartNode(true);
            return node;
        }

        private void Press(IvrNode node, params PhoneKey[] keys)
        {
            foreach (PhoneKey key in keys)
                node.ProcessPhoneKeySequence(key);
        }

        [Fact]
        public void KeysTakeTheActionWhoseSequenceTheyComplete()
        {
            // Both actions begin with One, so after One the node cannot choose and waits for more
            // digits. Three then completes only the second action, numbered 1, whose exit is node
            // 6 with ApprovedExit.
            IvrNode node = Start(Env.Exits(-1, ExitInstructions.Disconnect, 8, ExitInstructions.Disconnect, 9, ExitInstructions.Disconnect), false, 3000,
                Env.Action(IvrActions.CheckSequence, Env.Exits(5, ExitInstructions.ContinueIVR), PhoneKey.One, PhoneKey.Two),
                Env.Action(IvrActions.CheckSequence, Env.Exits(6, ExitInstructions.ApprovedExit), PhoneKey.One, PhoneKey.Three));

            Press(node, PhoneKey.One);
            Assert.True(node.IsWaitMoreDigits);
            Assert.False(completed.WaitOne(0));

            Press(node, PhoneKey.Three);
            Assert.True(completed.WaitOne(0));
            Assert.Equal(6, node.NodeExitPointer.workingExitPoint.NodeNumber);
            Assert.Equal(ExitInstructions.ApprovedExit, node.NodeExitPointer.workinExitInstruction);
            Assert.Equal(1, node.ActionsWithCollectedKeys.NodeActionCollectedKeys.Single().ActionNumber);
        }

        [Fact]
        public void UnknownKeyLeavesThroughTheErrorExitUnlessIgnored()
        {
            // Both nodes share these exits and this action and differ only in ignoreIncorrect;
            // Seven starts no action's sequence.
            ExitPointer exits = Env.Exits(-1, ExitInstructions.Disconnect, 8, ExitInstructions.Disconnect, 9, ExitInstructions.ContinueIVR);
            IvrAction action = Env.Action(IvrActions.CheckSequence, Env.Exits(5, ExitInstructions.ContinueIVR), PhoneKey.One);

            // The strict node ends at once through the error exit, node 9 with ContinueIVR.
            IvrNode strict = Start(exits, false, 3000, action);
            Press(strict, PhoneKey.Seven);
            Assert.True(completed.WaitOne(0));
            Assert.Equal(9, strict.NodeExitPointer.workingExitPoint.NodeNumber);
            Assert.Equal(ExitInstructions.ContinueIVR, strict.NodeExitPointer.workinExitInstruction);

            completed.Reset();
            // The lenient node drops Seven without collecting it and keeps waiting, so a later One
            // still takes the action's exit, node 5.
            IvrNode lenient = Start(exits, true, 3000, action);
            Press(lenient, PhoneKey.Seven);
            Assert.False(completed.WaitOne(0));
            Assert.Empty(lenient.NodeCollectedKeys);
            Press(lenient, PhoneKey.One);
            Assert.True(completed.WaitOne(0));
            Assert.Equal(5, lenient.NodeExitPointer.workingExitPoint.NodeNumber);
        }

        [Fact]
        public void CollectingActionsStopAtTheirMaximumNumberOfKeys()
        {
            // COLLECT_KEYS has no key sequence; it ends on its third key and keeps the keys
            // space-separated, giving "4 5 6".
            IvrAction collect = Env.Action(IvrActions.COLLECT_KEYS, Env.Exits(5, ExitInstructions.ContinueIVR));
            collect.MaximumNimerOfCollectedKeys = 3;
            IvrNode collecting = Start(Env.Exits(-1, ExitInstructions.Disconnect, 8, ExitInstructions.Disconnect, 9, ExitInstructions.Disconnect), false, 3000, collect);
            Press(collecting, PhoneKey.Four, PhoneKey.Five);
            Assert.False(completed.WaitOne(0));
            Press(collecting, PhoneKey.Six);
            Assert.True(completed.WaitOne(0));
            Assert.Equal(5, collecting.NodeExitPointer.workingExitPoint.NodeNumber);
            Assert.Equal("4 5 6", collecting.ActionsWithCollectedKeys.NodeActionCollectedKeys.Single().CollectedKeys);

            completed.Reset();
            // With an end key and a maximum of 4, four keys leave the action waiting for Hash; a
            // fifth key goes past the maximum and ends the node through the error exit, node 9,
            // not the action's exit.
            IvrAction tillHash = Env.Action(IvrActions.LISTEN_IVR_BACK, Env.Exits(5, ExitInstructions.ContinueIVR));
            tillHash.MaximumNimerOfCollectedKeys = 4;
            tillHash.sequenceEndKey = PhoneKey.Hash;
            IvrNode tooMany = Start(Env.Exits(-1, ExitInstructions.Disconnect, 8, ExitInstructions.Disconnect, 9, ExitInstructions.Disconnect), false, 3000, tillHash);
            Press(tooMany, PhoneKey.One, PhoneKey.Two, PhoneKey.Three, PhoneKey.Four);
            Assert.False(completed.WaitOne(0));
            Press(tooMany, PhoneKey.Five);
            Assert.True(completed.WaitOne(0));
            Assert.Equal(9, tooMany.NodeExitPointer.workingExitPoint.NodeNumber);
        }

        [Fact]
        public void NoKeyInTimeLeavesThroughTheTimerExitOrDisconnects()
        {
            // With a 300 ms key wait and no key, nothing may finish within 150 ms, but the node
            // must leave within 2 s through the timer exit, node 8 with ContinueIVR.
            IvrNode waiting = Start(Env.Exits(-1, ExitInstructions.Disconnect, 8, ExitInstructions.ContinueIVR, 9, ExitInstructions.Disconnect), false, 300,
                Env.Action(IvrActions.CheckSequence, Env.Exits(5, ExitInstructions.ContinueIVR), PhoneKey.One));
            Assert.False(completed.WaitOne(150));
            Assert.True(completed.WaitOne(2000));
            Assert.Equal(8, waiting.NodeExitPointer.workingExitPoint.NodeNumber);
            Assert.Equal(ExitInstructions.ContinueIVR, waiting.NodeExitPointer.workinExitInstruction);

            completed.Reset();
            // With no exits and no actions the node still ends on its timer, as a disconnect to a
            // point whose step number is -1.
            IvrNode withoutExits = Start(null, false, 300);
            Assert.True(completed.WaitOne(2000));
            Assert.Equal(-1, withoutExits.NodeExitPointer.workingExitPoint.StepNumber);
            Assert.Equal(ExitInstructions.Disconnect, withoutExits.NodeExitPointer.workinExitInstruction);
        }
    }
}
