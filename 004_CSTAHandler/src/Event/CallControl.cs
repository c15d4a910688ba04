using System;

namespace CSTAHandler.Event
{
     /// <summary>
     /// Splits call-control reports by their concrete type into one typed event each.
     /// </summary>
     public class CallControl
    {
        /// <summary>
        /// The delegate is passed by ref so the removals and the new subscription change the
        /// caller's field.
        /// </summary>
        internal CallControl(ref CSTAEventReportDelegate CallControlEvent)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in CallControlEvent?.GetInvocationList() ?? new Delegate[] { null })
            {
                CallControlEvent -= eventHandler;
            }
            // After the clear this handler is the only subscriber, so creating a second instance
            // takes over from the first.
            CallControlEvent += HandleCallControlEvent;
        }

        

        /// <summary>
        /// Each message raises at most one event; a type not listed here is dropped without notice.
        /// </summary>
        private void HandleCallControlEvent(CSTAEventReportArgument callContolEventMessage)
        {
             // Order matters only if one report type derives from another; the first match wins.
             if (callContolEventMessage is CSTAHandler.Protocol.ConferencedEvent)
            {
                ConferencedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.ConferencedEvent);
            }
             else if (callContolEventMessage is CSTAHandler.Protocol.ConnectionClearedEvent)
            {
                // Uses the same null check as the other branches, written out in full.
                if (ConnectionClearedEvent != null)
                {
                    ConnectionClearedEvent(callContolEventMessage as CSTAHandler.Protocol.ConnectionClearedEvent);
                }
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.DeliveredEvent)
            {
                DeliveredEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.DeliveredEvent);
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.DivertedEvent)
            {
                DivertedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.DivertedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.EstablishedEvent)
            {
                EstablishedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.EstablishedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.FailedEvent)
            {
                FailedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.FailedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.HeldEvent)
            {
                HeldEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.HeldEvent);
            }
             else if (callContolEventMessage is CSTAHandler.Protocol.NetworkReachedEvent)
             {
                 NetworkReachedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.NetworkReachedEvent);
             }
             else if(callContolEventMessage is CSTAHandler.Protocol.OriginatedEvent)
             {
                 OriginatedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.OriginatedEvent);
             }
             else if (callContolEventMessage is CSTAHandler.Protocol.QueuedEvent)
             {
                 QueuedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.QueuedEvent);
             }
            else if (callContolEventMessage is CSTAHandler.Protocol.RetrievedEvent)
            {
                RetrievedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.RetrievedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.ServiceInitiatedEvent)
            {
                ServiceInitiatedEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.ServiceInitiatedEvent);
            }
            else if (callContolEventMessage is CSTAHandler.Protocol.TransferredEvent)
            {
                TransferredEvent?.Invoke(callContolEventMessage as CSTAHandler.Protocol.TransferredEvent);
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
