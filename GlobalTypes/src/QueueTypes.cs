/*
 * Queue and queue-item state enums, the actions an item can take, and callbacks for a change of an
 * item's current phone and for item state changes. Several members carry explicit numbers, and
 * many are aliases of earlier ones.
 */
using GlobalTypes.Configurations;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using System.Collections.Generic;

namespace GlobalTypes
{
    namespace Queue
    {
        namespace Queue
        {

            /// <summary>
            /// Explicit numbers break the count: idle to paused are 0 to 7, finished is 200,
            /// errorIntegrationFailed 500 and the members after it count on from 501 (noitems 501,
            /// Processing 502), while Stopped is 500.
            /// </summary>
            public enum QueueStates { idle, loaded, started,startedByUser, stoppedByUser, userAction, running, paused, finished=200, errorIntegrationFailed=500, noitems,
                Processing, Finalized, Pausing, Resuming,
                Idle = idle, Running = running, RUNNING = running, Finished = finished,
                Prepared = started, Stopped = errorIntegrationFailed, ScenarioOrCSVFilesNotExists = noitems }
         
        }

        namespace Item
        {

            public delegate void QueueItemCurrentPhoneChangedHandler(QueueItem item);
        
            /// <summary>
            /// A member inserted before an explicitly numbered one takes that number and silently
            /// becomes its alias; a new member after waitStart would get 2, the value of
            /// successful. After removed (13) the count goes on from Ready (14) to QN_SCENARIO_SENT
            /// (25).
            /// </summary>
            public enum QueueItemStates
            {
                idle=0,waitStart,  successful=2, unsuccessful=3,
                inProgress=4, wait, readyToRepeat,wrapUp, paused=8,
                answered, listened, confirmed, incorrectScenario,
                removed=13,
                // Ready and the states up to Aborted can be started again; Completed and those
                // after it are finished.
                Ready, ReadyToSetRepeatTimer, Queued, QUEUE_ITEM_STATE_GETTING_RESULT, QUEUE_ITEM_STATE_WAIT_RESULT, Aborted,
                Completed, EMPTY, QN_DISABLED, QN_ANYWAYDISABLED, QN_INPROGRESS_STATIC, QN_SCENARIO_SENT,

                Idle = idle, IDLE = idle,
                WaitForStart = waitStart,
                Successful = successful, Successfull = successful, QN_SUCCESSFUL = successful, QUEUE_ITEM_STATE_COMPLETE = successful,
                Unsuccessful = unsuccessful, Unsuccsessful = unsuccessful, QN_UNSUCCESSFUL = unsuccessful, QUEUE_ITEM_STATE_ERROR = unsuccessful,
                InProgress = inProgress, Performing = inProgress, QN_INPROGRESS = inProgress, QUEUE_ITEM_STATE_IN_PROCESS = inProgress,
                Waiting = wait,
                ReadyToRepeat = readyToRepeat,
                PlusWrapUp = wrapUp,
                OnHold = paused,
                IncompleteIvrStructure = incorrectScenario,
                ReadyToStart = Ready, QUEUE_ITEM_STATE_WAITING_2_HANDLE = Ready,
                // The manager's WAITING: an item the queue dials once started.
                WAITING = Ready,
                DONE = Completed, QN_FINALIZED = Completed
            }

             

            public enum QueueItemActions { Call, Cancel, None, PROCCESS, ITEM_UNDEF, NONE = None, Nothing = None }
            /// <summary>
            /// e is optional, so invoking with only the item passes null event arguments.
            /// </summary>
            public delegate void ItemStatesChanged(object item, System.ComponentModel.PropertyChangedEventArgs e=null);
        }
    }
}
