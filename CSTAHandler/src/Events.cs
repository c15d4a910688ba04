/*
 * Routes each decoded message to the right subscribers. The constructor first clears every handler
 * on the caller's message and error delegates. It then wires one category object to each internal
 * event and attaches handleMessage and handleError, so this instance alone receives them.
 * handleMessage raises AllEvents for every message, then matches the runtime type against fixed
 * lists and raises the one category or public event that covers it. Errors go unchanged to
 * ErrorEvents.
 */
using System;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;

namespace CSTAHandler
{
    /// <summary>
    /// Class Events keeps track of which events are to be reported to the PBX
    /// and handles their delivery to the applications at the applications request.
    /// </summary>
    public class Events
    {
        // Callback ids TCPConnector passes with a delivered message and with a link-down.
        internal const int MESSAGE_ARRIVED = 1, LOGICAL_LINK_DOWN = 2;

        #region Public Event Handlers 
        /// <summary>
        /// Notifies message sent/recieved
        /// </summary>
        public event MessageHandler AllEvents;
        
        /// <summary>
        /// Notifies Socket  errors.
        /// </summary>
        public event ErrorHandler ErrorEvents;
        
        
        /// <summary>
        /// CDR Report Event
        /// </summary>
        public event CDRReportDelegate CDRReportEvent;

                
        /// <summary>
        /// Notifies Data collected Event
        /// </summary>
        public event DataCollectedDelegate DataCollectedEvent;
             
        #endregion

        #region Internal Event Handlers
        /// <summary>
        /// These are the backing delegates for the category objects below. The constructor hands
        /// each one by reference to its category object, and handleMessage raises the one whose
        /// message types match. While a field is null, nothing is raised for its types.
        /// </summary>
        internal event CSTAEventReportDelegate CallControlEvents;
        internal event CSTAEventReportDelegate PhysicalDeviceFeatureEvents;
        internal event CSTAEventReportDelegate LogicalDeviceFeatureEvents;
        internal event CSTAEventReportDelegate DeviceMaintenanceEvents;
        internal event CSTAEventReportDelegate SolbetorPrivateEvents;
        internal event CSTAEventReportDelegate SolbetorHotelControlsEvents;
        internal event CSTAEventReportDelegate SolbetorSystemDataChangedEvents;
        internal event CSTAEventReportDelegate SolbetorSystemStatusEvents;
        internal event CSTAEventReportDelegate SolbetorSystemDataRevisionEvents;
        internal event CSTAEventReportDelegate SolbetorContainerActiveDeviceChangedEvents;
        internal event CSTAEventReportDelegate SolbetorContainerStatusEvents;
        internal event CSTAEventReportDelegate SolbetorContainerChangedEvents; 
        #endregion

        #region Public Events Categories
       /// <summary>
       /// Object to deal with call control Events.
       /// </summary>
       public CSTAHandler.Event.CallControl CallControl { get; private set; }
       /// <summary>
       /// Object to deal with Physical and logical device events.
       /// </summary>
       public CSTAHandler.Event.PhysicalDeviceFeature PhysicalDeviceFeature { get; private set; }
        /// <summary>
        /// Object to deal with Physical and logical device events.
        /// </summary>
        public CSTAHandler.Event.LogicalDeviceFeature LogicalDeviceFeature { get; private set; }
        /// <summary>
        /// Object to deal with device maintenance Events.
        /// </summary>
        public CSTAHandler.Event.DeviceMaintenance DeviceMaintenance { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor Vendor specific Events.
        /// </summary>
        public CSTAHandler.Event.SolbetorPrivate SolbetorPrivate { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor Hotel Control Events.
        /// </summary>
        public CSTAHandler.Event.HotelControl SolbetorHotelControl { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor Any System Data changed Events.
        /// </summary>
        public CSTAHandler.Event.SystemDataChanged SolbetorAnySystemDataChanged { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor System Status Events.
        /// </summary>
        public CSTAHandler.Event.SystemStatus SolbetorSystemStatus { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor System Data Revision Events.
        /// </summary>
        public CSTAHandler.Event.SystemDataRevision SolbetorSystemDataRevision { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor Container Active Device.
        /// </summary>
        public CSTAHandler.Event.ContainerADchanged SolbetorContainerADChanged { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor Container Status.
        /// </summary>
        public CSTAHandler.Event.ContainerStatus SolbetorContainerStatusChanged { get; private set; }
        /// <summary>
        /// Object to deal with Solbetor Container Service Changed.
        /// </summary>
        public CSTAHandler.Event.ContainerChanged SolbetorContainerChangedEvent { get; private set; }
        #endregion

        /// <summary>
        /// messageEvent and errorEvent are the caller's own delegate variables, passed by reference
        /// so that the removals and additions below change the caller's variable rather than a
        /// copy.
        /// </summary>
        internal Events(ref MessageHandler messageEvent, ref ErrorHandler errorEvent)
        {
            // Runs before anything is attached, so every earlier handler is removed, including one
            // from an older Events instance; afterwards handleMessage and handleError are the only
            // subscribers.
            UnsubscribeFromAllEvents(ref messageEvent, ref errorEvent);
            // Each internal event is passed by reference, which lets the category object assign to
            // this instance's backing field directly. The twelve calls pair each category property
            // with its own event, so a mismatch would route a group's messages to the wrong
            // object.
            CallControl = new CSTAHandler.Event.CallControl(ref CallControlEvents);
            PhysicalDeviceFeature = new CSTAHandler.Event.PhysicalDeviceFeature(ref PhysicalDeviceFeatureEvents);
            LogicalDeviceFeature = new CSTAHandler.Event.LogicalDeviceFeature(ref LogicalDeviceFeatureEvents);
            DeviceMaintenance = new CSTAHandler.Event.DeviceMaintenance(ref DeviceMaintenanceEvents);
            SolbetorPrivate = new CSTAHandler.Event.SolbetorPrivate(ref SolbetorPrivateEvents);
            SolbetorHotelControl = new CSTAHandler.Event.HotelControl(ref SolbetorHotelControlsEvents);
            SolbetorAnySystemDataChanged = new CSTAHandler.Event.SystemDataChanged(ref SolbetorSystemDataChangedEvents);
            SolbetorSystemStatus = new CSTAHandler.Event.SystemStatus(ref SolbetorSystemStatusEvents);
            SolbetorSystemDataRevision= new CSTAHandler.Event.SystemDataRevision(ref SolbetorSystemDataRevisionEvents);
            SolbetorContainerADChanged = new CSTAHandler.Event.ContainerADchanged(ref SolbetorContainerActiveDeviceChangedEvents);
            SolbetorContainerStatusChanged = new CSTAHandler.Event.ContainerStatus(ref SolbetorContainerStatusEvents);
            SolbetorContainerChangedEvent = new CSTAHandler.Event.ContainerChanged(ref SolbetorContainerChangedEvents);

            // The handlers are attached last, after the clearing step, so that step cannot remove
            // them.
            messageEvent += handleMessage;
            errorEvent += handleError;
        }

        #region Event handling Methods.

        /// <summary>
        /// Passes errors on untouched with the original sender; when no one subscribes to
        /// ErrorEvents, the error is dropped.
        /// </summary>
        private void handleError(object sender, ErrorArgs Args)
        {
            // Raising an event with no subscribers would throw NullReferenceException, hence the
            // check; the same guard appears before every raise in handleMessage.
            if (ErrorEvents != null)
                ErrorEvents(sender, Args);

        }


        /// <summary>
        /// Dispatch order matters. AllEvents sees every message first, and the call-control tests
        /// stand in their own if block. All later tests form one else-if chain on the runtime type,
        /// so a message reaches at most one group after call control. Because the chain uses is, a
        /// subclass of a type tested earlier is taken by the earlier branch.
        /// </summary>
        private void handleMessage(Message message)
        {
            // All Events
            if (AllEvents != null)
            {
                // Fires for every message, including those that also go to a category or public
                // event below and those matched nowhere, so AllEvents alone sees unrouted
                // messages.
                AllEvents(message);
            }
            

         
            // Call Control Events
            if (CallControlEvents != null)
            {
                // The thirteen call-control types are tested only when someone subscribes. Each
                // goes out cast with as, which gives null instead of throwing if a type is not a
                // CSTAEventReportArgument. A type missing from this list never reaches
                // CallControlEvents.
                if (message is ConferencedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is ConnectionClearedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is DeliveredEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is DivertedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is EstablishedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is FailedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is HeldEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is NetworkReachedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is OriginatedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is QueuedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is RetrievedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is ServiceInitiatedEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
                else if (message is TransferredEvent)
                    CallControlEvents(message as CSTAEventReportArgument);
            }


            // Physical Device Feature Events
            if (message is ButtonPressEvent)
            {
                // The null check sits inside the branch, so a matched physical device message with
                // no subscriber still ends the chain and is not tried against later branches.
                if (PhysicalDeviceFeatureEvents != null)
                    PhysicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is MessageWaitingEvent)
            {
                if (PhysicalDeviceFeatureEvents != null)
                    PhysicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is MicrophoneMuteEvent)
            {
                if (PhysicalDeviceFeatureEvents != null)
                    PhysicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is RingerStatusEvent)
            {
                if (PhysicalDeviceFeatureEvents != null)
                    PhysicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is SpeakerVolumeEvent)
            {
                if (PhysicalDeviceFeatureEvents != null)
                    PhysicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }



            // Logical Device Feature Events
            else if (message is AgentBusyEvent)
            {
                // Logical device types follow the same pattern: once matched here, they reach
                // LogicalDeviceFeatureEvents only and never the device maintenance or vendor
                // branches further down.
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AgentLoggedOffEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AgentLoggedOnEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AgentNotReadyEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AgentReadyEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AgentWorkingAfterCallEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AutoAnswerEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is AutoWorkModeEvent)
            {
                // AutoWorkModeEvent derives from CSTAEventReportArgument, so the as cast passes
                // the event itself, and its device, flag and interval reach subscribers intact.
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is CallBackEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is CallBackMessageEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }
            else if (message is ForwardingEvent)
            {
                if (LogicalDeviceFeatureEvents != null)
                    LogicalDeviceFeatureEvents(message as CSTAEventReportArgument);
            }


            // Device Maintenance Events
            else if (message is BackInServiceEvent)
            {
                // Out-of-service and back-in-service messages share DeviceMaintenanceEvents, so a
                // subscriber tells them apart by runtime type.
                if (DeviceMaintenanceEvents != null)
                    DeviceMaintenanceEvents(message as CSTAEventReportArgument);
            }
            else if (message is OutOfServiceEvent)
            {
                if (DeviceMaintenanceEvents != null)
                    DeviceMaintenanceEvents(message as CSTAEventReportArgument);
            }



            // Vendor Specific
            else if (message is CDRReport)
            {
                // CDRReport and DataCollected derive from Invoke rather than
                // CSTAEventReportArgument, so they go straight to public events typed for their
                // own class instead of through an internal category event.
                if (CDRReportEvent != null)
                    CDRReportEvent(message as CDRReport);
            }
            else if (message is DataCollected)
            {
                if (DataCollectedEvent != null)
                    DataCollectedEvent(message as DataCollected);
            }
            else if (message is SolbetorPrivateEvent)
            {
                // This compiles only because SolbetorPrivateEvent converts to the parameter type
                // of CSTAEventReportDelegate; the same holds for each vendor branch below.
                if (SolbetorPrivateEvents != null)
                    SolbetorPrivateEvents(message as SolbetorPrivateEvent);
            }
            else if (message is SwitchingFunctionsDevicesChanged)
            {
                if (SolbetorPrivateEvents != null)
                {
                }
            }
            else if (message is SolbetorRoomStatusEvt)
            {
                if (SolbetorHotelControlsEvents != null)
                    SolbetorHotelControlsEvents(message as SolbetorRoomStatusEvt);
            }
            else if (message is SolbetorAnyDataChangedEvent)
            {
                // Each remaining vendor type maps to exactly one internal event, one branch per
                // type; a new vendor message type needs both a branch here and its own internal
                // event to be delivered.
                if (SolbetorSystemDataChangedEvents != null)
                    SolbetorSystemDataChangedEvents(message as SolbetorAnyDataChangedEvent);
            }
            else if (message is SolbetorSystemDataStatusEvt)
            {
                if (SolbetorSystemStatusEvents != null)
                    SolbetorSystemStatusEvents(message as SolbetorSystemDataStatusEvt);
            }
            else if (message is SolbetorSystemDataRevisionEntity)
            {
                // Only a SolbetorSystemDataRevisionEntity passed in as a message is raised here.
                // One built inside an EscapeServiceResult stays a property of that result, because
                // the message's runtime type is then EscapeServiceResult.
                if (SolbetorSystemDataRevisionEvents != null)
                    SolbetorSystemDataRevisionEvents(message as SolbetorSystemDataRevisionEntity);
            }
            else if (message is SolbetorActiveDeviceChangedEvt)
            {
                // Active device changes in a container are raised on their own event, separate
                // from the container status and container service changed events below.
                if (SolbetorContainerActiveDeviceChangedEvents != null)
                    SolbetorContainerActiveDeviceChangedEvents(message as SolbetorActiveDeviceChangedEvt);
            }
            else if (message is SolbetorContainerStatusEntity)
            {
                if (SolbetorContainerStatusEvents != null)
                    SolbetorContainerStatusEvents(message as SolbetorContainerStatusEntity);
            }
            else if (message is SolbetorContainerServiceChangedEntity)
            {
                // This is the last branch: a message matching none of the types above raises only
                // AllEvents.
                if (SolbetorContainerChangedEvents != null)
                    SolbetorContainerChangedEvents(message as SolbetorContainerServiceChangedEntity);
            }
        }

        #endregion



        #region Utilities Method
        /// <summary>
        /// Empties both delegate variables owned by the caller; its one caller is the constructor,
        /// before this instance subscribes.
        /// </summary>
        private void UnsubscribeFromAllEvents(ref MessageHandler messageEvent, ref ErrorHandler errorEvent)
        {
            // GetInvocationList returns a separate array of the current subscribers, so removing
            // from messageEvent inside the loop does not disturb the iteration. The ?. operator
            // yields null when there are no subscribers, and the check below skips that case.
            Delegate[] m = messageEvent?.GetInvocationList();
            if (m != null)
            {
                foreach (Delegate del in m)
                {
                    // Each -= builds a new delegate and writes it through ref to the caller's
                    // variable; with three subscribers the loop runs three times and leaves the
                    // variable null.
                    messageEvent -= (MessageHandler)del;
                }
            }

            // Clears the error delegate the same way, reusing the array variable.
            m = errorEvent?.GetInvocationList();
            if (m != null)
            {
                foreach (Delegate del in m)
                {
                    errorEvent -= (ErrorHandler)del;
                }
            }
        } 
        #endregion

    }
    
}
