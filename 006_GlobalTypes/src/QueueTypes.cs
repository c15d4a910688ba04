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
            /// finished and errorIntegrationFailed have fixed values 200 and 500; noitems follows
            /// as 501, and the members before finished count up from zero.
            /// </summary>
            public enum QueueStates { idle, loaded, started,startedByUser, stoppedByUser, userAction, running, paused, finished=200, errorIntegrationFailed=500, noitems}
         
        }

        namespace Item
        {

            public delegate void QueueItemCurrentPhoneChangedHandler(QueueItem item);
        
            public enum QueueItemStates
            {
                /// <summary>
                /// Explicit values pin idle 0, successful 2, unsuccessful 3, inProgress 4, paused 8
                /// and removed 13; the members between them count up, so confirmed is 11 and
                /// incorrectScenario is 12.
                /// </summary>
                idle=0,waitStart,  successful=2, unsuccessful=3,
                inProgress=4, wait, readyToRepeat,wrapUp, paused=8,
                answered, listened, confirmed, incorrectScenario,
                removed=13
            }

             

            public enum QueueItemActions { Call, Cancel }
            /// <summary>
            /// The event args parameter defaults to null, so callers may omit it.
            /// </summary>
            public delegate void ItemStatesChanged(object item, System.ComponentModel.PropertyChangedEventArgs e=null);
        }
    }
}
