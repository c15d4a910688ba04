/*
 * Decides what an IVR node does after its latest key by returning an ActionResult. The result
 * holds the chosen action, an exit mode and the collected keys. The checks run in a fixed order:
 * first an action that ends on an end key (LISTEN_IVR_BACK or VALIDATION), then COLLECT_KEYS, then
 * an exact key-sequence match. If none of these decides, it keeps collecting while some action's
 * sequence is still longer than the keys so far, and otherwise reports OnError.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallManager.IVR
{
    class RecievedKeyProcessing
    {
        IvrNode node;
        PhoneKey key;

        public RecievedKeyProcessing(IvrNode node, PhoneKey key)
        {
            this.node = node;
            this.key = key;
        }

        public ActionResult GetActionResult()
        {
            // The default result means keep collecting: no action, no keys, ExitMode Continue.
            ActionResult result = new ActionResult()
            {
                Action = null,
                CollectedKeys = string.Empty,
                ExitMode = ExitModes.Continue
            };

            // Only the first LISTEN_IVR_BACK or VALIDATION action in NodeActions order is
            // considered.
            IvrAction tillKeyAction = CheckTillEndKeyActionsExist(node);

            if (tillKeyAction != null)
            {
                IvrAction TillEndKeyActionIsCompleted = CheckTillEndKeyActionIsCompleted(node, tillKeyAction);
                if (TillEndKeyActionIsCompleted != null)
                {
                    if (TillEndKeyActionIsCompleted.actionType == IvrActions.VALIDATION)
                    {

                        // Database validation is asked first and file validation only if it fails;
                        // on success, CollectedKeys is left empty.
                        if (IvrGlobalEvents.OnEventDB_ValidationRequested(node.NodeCollectedKeys, node.ivr.callManager.RunningItem.QueueItemCall.Phone))
                        {
                            result.Action = TillEndKeyActionIsCompleted;
                            result.ExitMode = ExitModes.OnSuccess;
                            return result;
                        }
                        else if (IvrGlobalEvents.OnEventFileValidationRequested(node.NodeCollectedKeys, node.ivr.callManager.RunningItem.QueueItemCall.Phone))
                        {
                            result.Action = TillEndKeyActionIsCompleted;
                            result.ExitMode = ExitModes.OnSuccess;
                            return result;
                        }
                        else
                        {
                            // There is no return here, so the COLLECT_KEYS and sequence checks
                            // below still run and may replace this result.
                            result.ExitMode = ExitModes.OnError;
                        }
                    }
                    else if (TillEndKeyActionIsCompleted.actionType == IvrActions.LISTEN_IVR_BACK)
                    {
                        result.Action = TillEndKeyActionIsCompleted;
                        result.ExitMode = ExitModes.OnSuccess;
                        // The keys string includes the end key, since completion means the last
                        // collected key equals it.
                        result.CollectedKeys = PhoneKeyConvertor.GetKeysString(node.NodeCollectedKeys);
                        return result;
                    }
                }
                else
                {
                    // The end key has not been pressed yet; going over the maximum gives OnError
                    // and falls through to the later checks, otherwise collection continues.
                    if (node.NodeCollectedKeys.Count > tillKeyAction.MaximumNimerOfCollectedKeys)
                    {
                        result.ExitMode = ExitModes.OnError;
                        result.CollectedKeys = PhoneKeyConvertor.GetKeysString(node.NodeCollectedKeys);
                    }
                    else
                    {
                        return result;
                    }
                }


            }

            tillKeyAction = CheckCollectKeysActionsExist(node);
            if (tillKeyAction != null)
            {
                // Example with a maximum of 4 and 6 keys: the loop removes index 5 and then index
                // 4, leaving the first 4 keys, and returns OnSuccess with them.
                if (node.NodeCollectedKeys.Count >= tillKeyAction.MaximumNimerOfCollectedKeys)
                {
                    result.Action = tillKeyAction;
                    if (node.NodeCollectedKeys.Count > tillKeyAction.MaximumNimerOfCollectedKeys)
                    {
                        for (int i = node.NodeCollectedKeys.Count; i > tillKeyAction.MaximumNimerOfCollectedKeys; i--)
                        {
                            if (i != 0)
                                node.NodeCollectedKeys.RemoveAt(i - 1);
                            else
                                node.NodeCollectedKeys.RemoveAt(0);
                        }
                    }
                    result.CollectedKeys = PhoneKeyConvertor.GetKeysString(node.NodeCollectedKeys);
                    result.ExitMode = ExitModes.OnSuccess;
                    return result;
                }
                else
                {
                    return result;
                }
            }

            // The first action whose sequence has the same length and the same keys wins, so order
            // in NodeActions settles ties.
            IvrAction actionSeq = GetActionWhereSequenceMatches(node);

            if (actionSeq != null)
            {
                result.Action = actionSeq;
                result.ExitMode = ExitModes.OnSuccess;
                result.CollectedKeys = IvrAction.KeyListToString(node.NodeCollectedKeys);
                return result;
            }


            // Any action with a longer sequence, COLLECT_KEYS or end-key actions included, keeps
            // the node listening.
            if (IsAnyActionNotReachedTheLength(node))
            {
                return result;
            }
            else
            {
                result.ExitMode = ExitModes.OnError;
                return result;
            }
            
           
        }





        IvrAction CheckTillEndKeyActionsExist(IvrNode node)
        {
            List<IvrAction> actionToExecute = new List<IvrAction>();
            foreach (var action in node.NodeActions)
            {
                if (action.actionType == IvrActions.LISTEN_IVR_BACK)
                    return action;
                else if (action.actionType == IvrActions.VALIDATION)
                    return action;
            }
            return null;
        }

        IvrAction CheckCollectKeysActionsExist(IvrNode node)
        {
            List<IvrAction> actionToExecute = new List<IvrAction>();
            foreach (var action in node.NodeActions)
            {
                if (action.actionType == IvrActions.COLLECT_KEYS)
                    return action;
            }
            return null;
        }

        /// <summary>
        /// Needs at least one collected key, as Last() throws on an empty list.
        /// </summary>
        IvrAction CheckTillEndKeyActionIsCompleted(IvrNode node, IvrAction tillEndKeyAction)
        {
            if (node.NodeCollectedKeys.Last() == tillEndKeyAction.sequenceEndKey)
                return tillEndKeyAction;
            else
                return null;

        }

        IvrAction GetActionWhereSequenceMatches(IvrNode node)
        {
            foreach (var action in node.NodeActions)
            {
                if (node.NodeCollectedKeys.Count == action.actionKeySequence.Count)
                {
                    if (IsSequenceMatch(action))
                    {                        
                        return action;                        
                    }
                }
            }
            return null;
        }

        bool IsAnyActionNotReachedTheLength(IvrNode node)
        {
            foreach (var action in node.NodeActions)
            {
                if (node.NodeCollectedKeys.Count < action.actionKeySequence.Count)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the node field, not a parameter; GetActionWhereSequenceMatches checks the lengths
        /// are equal first, so the indexing stays in range.
        /// </summary>
        bool IsSequenceMatch(IvrAction action)
        {
            for (int i = 0; i < node.NodeCollectedKeys.Count; i++)
            {
                if (node.NodeCollectedKeys[i] != action.actionKeySequence[i])
                    return false;
            }
            return true;
        }
    }
}
