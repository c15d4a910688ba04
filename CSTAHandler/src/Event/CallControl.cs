/*
 * Routes call-control event reports to typed events. The constructor takes over the caller's
 * CSTAEventReportDelegate field by reference and attaches HandleCallControlEvent to it. That
 * handler tests each incoming CSTAEventReportArgument against the call-event types and raises the
 * matching public event, passing the message cast to that type. Subscribers listen on the thirteen
 * public events. A message of no listed type, or one whose event has no subscriber, goes nowhere.
 */
using System;

namespace CSTAHandler.Event
{
     public class CallControl
    {
        /// <summary>
        /// Internal, so only code in this assembly can build it. Because the delegate is passed by
        /// ref, the caller's own field is rewritten, not a local copy.
        /// </summary>
        internal CallControl(ref CSTAEventReportDelegate CallControlEvent)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in CallControlEvent?.GetInvocationList() ?? new Delegate[] { null })
            {
                // Removes every handler on the field, not just this object's. If the field starts
                // null, the fallback one-element array makes the loop subtract null once, which
                // leaves it null.
                CallControlEvent -= eventHandler;
            }
            // From here on the field holds exactly one handler, this instance's. Any dispatcher
            // built earlier on the same field is cut off.
            CallControlEvent += HandleCallControlEvent;
        }

        

        /// <summary>
        /// The first matching type test wins, so each message raises at most one event.
        /// </summary>
        private void HandleCallControlEvent(CSTAEventReportArgument callContolEventMessage)
        {
             // Type names are fully qualified because each one shares its name with an event
             // member of this class, and an unqualified name would resolve to that member.
             if (callContolEventMessage is CSTAHandler.ConferencedEvent)
            {
                ConferencedEvent?.Invoke(callContolEventMessage as CSTAHandler.ConferencedEvent);
            }
             else if (callContolEventMessage is CSTAHandler.ConnectionClearedEvent)
            {
                // Same effect as the ?. form in the other branches: nothing is raised when there
                // are no subscribers.
                if (ConnectionClearedEvent != null)
                {
                    ConnectionClearedEvent(callContolEventMessage as CSTAHandler.ConnectionClearedEvent);
                }
            }
            else if (callContolEventMessage is CSTAHandler.DeliveredEvent)
            {
                DeliveredEvent?.Invoke(callContolEventMessage as CSTAHandler.DeliveredEvent);
            }
            else if (callContolEventMessage is CSTAHandler.DivertedEvent)
            {
                DivertedEvent?.Invoke(callContolEventMessage as CSTAHandler.DivertedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.EstablishedEvent)
            {
                EstablishedEvent?.Invoke(callContolEventMessage as CSTAHandler.EstablishedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.FailedEvent)
            {
                FailedEvent?.Invoke(callContolEventMessage as CSTAHandler.FailedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.HeldEvent)
            {
                HeldEvent?.Invoke(callContolEventMessage as CSTAHandler.HeldEvent);
            }
             else if (callContolEventMessage is CSTAHandler.NetworkReachedEvent)
             {
                 NetworkReachedEvent?.Invoke(callContolEventMessage as CSTAHandler.NetworkReachedEvent);
             }
             else if(callContolEventMessage is CSTAHandler.OriginatedEvent)
             {
                 OriginatedEvent?.Invoke(callContolEventMessage as CSTAHandler.OriginatedEvent);
             }
             else if (callContolEventMessage is CSTAHandler.QueuedEvent)
             {
                 QueuedEvent?.Invoke(callContolEventMessage as CSTAHandler.QueuedEvent);
             }
            else if (callContolEventMessage is CSTAHandler.RetrievedEvent)
            {
                RetrievedEvent?.Invoke(callContolEventMessage as CSTAHandler.RetrievedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.ServiceInitiatedEvent)
            {
                ServiceInitiatedEvent?.Invoke(callContolEventMessage as CSTAHandler.ServiceInitiatedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.TransferredEvent)
            {
                TransferredEvent?.Invoke(callContolEventMessage as CSTAHandler.TransferredEvent);
            }
            
        }


        #region Call Control events


        public event ConferencedEventDelegate ConferencedEvent;

        public event ConnectionClearedEventDelegate ConnectionClearedEvent;

        public event DeliveredEventDelegate DeliveredEvent;

        public event DivertedEventDelegate DivertedEvent;

        public event EstablishedEventDelegate EstablishedEvent;

        public event FailedEventDelegate FailedEvent;

        public event HeldEventDelegate HeldEvent;

        public event NetworkReachedEventDelegate NetworkReachedEvent;

        public event OriginatedEventDelegate OriginatedEvent;

         public event QueuedEventDelegate QueuedEvent;

         public event RetrievedEventDelegate RetrievedEvent;

        public event ServiceInitiatedEventDelegate ServiceInitiatedEvent;

         public event TransferredEventDelegate TransferredEvent;

         #endregion
    }
}
