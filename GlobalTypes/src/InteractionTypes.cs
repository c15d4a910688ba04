/*
 * Message headers and payload instructions for the client and server queue protocol. Jheaders
 * lists each message, mostly as a request followed by its Ack, then the server's queue-set
 * requests, then alias names that reuse the earlier numbers. Jinstructions says what to do with a
 * delivered payload, such as appending, replacing or saving a sound, scenario or report file. No
 * member has an explicit number, so each takes its position in the list.
 */
namespace GlobalTypes
{
    namespace Interaction
    {
        /// <summary>
        /// Numbering runs from Login at zero in declaration order, so inserting or moving a member
        /// before the alias block shifts every later value, and the aliases move with their
        /// targets; for example AddItem is 33 and AddItemAck 34.
        /// </summary>
        public enum Jheaders
        {
            Login,
            LoginAck,
            NeedCurrentQueue,
            NeedWholeCurrentQueue,
            NeedCurrentQueueAck,
            StartItem,
            StartItemAck,
            StartSelected,
            StartSelectedAck,
            RestartSelected, //включить выбранных
            RestartSelectedAck,
            RestartAll,  //включить всех
            RestartAllAck,
            StartAll,
            StartAllAck,
            StopItem,
            StopItemAck,
            StopSelected,
            StopSelectedAck,
            StopAll,
            StopAllAck,
            ExportQueue,
            ExportQueueAck,
            ImportQueue,
            ImportQueueAck,
            PauseItem,
            PauseItemAck,
            ResumeItem,
            ResumeItemAck,
            PauseAll,
            PauseAllAck,
            ResumeAll,
            ResumeAllAck,
            AddItem,
            AddItemAck,
            UpdateItem,
            UpdateItemAck,
            RemoveItem,
            RemoveItemAck,
            ItemChanged,
            ItemChangedAck,
            FileIntent,
            FileIntentAck,
            FileReceivedAck,

            UpdateUser,
            UpdateUserAck,
            InfoEelment,
            InfoEelmentAck,
            Request,
            RequestAck,

            RestartItem,
            RestartItemAck,
            StopItemSuccessful,
            StopItemSuccessfulAck,
            ForceQueueSend,
            ForceQueueSendAck,
            /// <summary>
            /// RemoveItems has no Ack pair.
            /// </summary>
            RemoveItems,

            // Server queue-set requests and their answers
            JQUEUEREPEAT, JQUEUEREPEAT_ACKNOWLEDGE, JQUEUE_THIS_ITEM_SENT, JQUEUE_THIS_ITEM_SENT_ACK,
            /// <summary>
            /// The _MNY, _FINAL and _SENT_TO_SERVER members are separate values, not aliases, so a
            /// switch over headers sees each as its own case.
            /// </summary>
            JQUEUEREPEAT_MNY, JQUEUEREPEAT_MNY_FINAL, JQUEUEREPEAT_ACKNOWLEDGE_FINAL,
            JQUEUEBREAK, JQUEUEBREAK_ACKNOWLEDGE, JQUEUENEXT, JQUEUENEXT_ACKNOWLEDGE,
            JQUEUE_CLEAR_SETS, JQUEUE_CLEAR_SETS_SENT_TO_SERVER,
            JQUEUEREDIAL_NO_ANSWER, JQUEUEREDIAL_NO_ANSWER_SENT_TO_SERVER, JQUEUEREDIAL_BUSY, JQUEUEREDIAL_BUSY_SENT_TO_SERVER,
            JQUEUE_SKIP, JQUEUE_SKIP_SENT_TO_SERVER, JQUEUE_ITEM_SET_INLINED, JQUEUE_ITEMS_INLINED_SENT_TO_SERVER,
            JQUEUE_SET_FINALIZE, JQUEUE_SET_INLINED, JQUEUE_SET_OPERATION_SENT_TO_SERVER,
            JQUEUE_DELETE_WHOLE_PEDIGREE, JQUEUE_PEDIGREE_OPERATION_SENT_TO_SERVER,
            JQUEUE_TIMERS_CHANGED, JQUEUE_TIMERS_CHANGED_ACK,
            JFILE_SEND_COMPLETE,
            QUEUE_ITEM_REMOTECHANGED,

            // The names the server and the clients use for the members above: one number per message.
            LOGIN = Login,
            /// <summary>
            /// LOGINRESULT and LOGIN_ACK both equal LoginAck (1), so either name sends the same
            /// number, and ToString on that value gives one of the three names, not necessarily the
            /// one used to set it.
            /// </summary>
            LOGIN_ACK = LoginAck, LOGINRESULT = LoginAck,
            GET_CHANGES = NeedCurrentQueue,
            GET_CHANGES_FORCE = NeedWholeCurrentQueue,
            JQUEUELOAD_GETCHANGES = NeedCurrentQueueAck, QUEUE = NeedCurrentQueueAck,
            JQUEUE_ITEM_START = StartItem,
            JQUEUE_START = StartSelected,
            JQUEUE_ITEM_STOP = StopItem,
            JQUEUE_ITEM_STOPSUCCESSFUL = StopItemSuccessful,
            JQUEUE_ITEM_RESET = RestartItem,
            JQUEUE_ITEMS_EDITED = UpdateItem,
            JQUEUE_ITEMS_REMOVED = RemoveItems,
            /// <summary>
            /// QUEUEITEMADD maps to AddItemAck (34), not AddItem (33), and QUEUEITEMDEL to
            /// RemoveItemAck (38), so pick an alias by the number the other side expects, not by
            /// its name.
            /// </summary>
            QUEUEITEMADD = AddItemAck,
            QUEUEITEMDEL = RemoveItemAck,
            QUEUEITEMCHANGE = ItemChanged,
            FILEINTENT = FileIntent, FILE_INTEND = FileIntent, JSCN_PARAMETERS_SENT = FileIntent,
            FILE_TRANSFER_REQUESTED = FileIntentAck, JSCN_PARAMETERS_RECEIVED_ACK = FileIntentAck,
            FILE_CACHED = FileReceivedAck, JSOUND_FILE_WAS_SENT_BY_CLIENT_TO_SERVER = FileReceivedAck,
            Update = UpdateUser, UPDATEPROVIDERIP = UpdateUser,
            Info = InfoEelment, INFO = InfoEelment, QUEUE_INFO = InfoEelment, ack_comm_log = InfoEelment,
            /// <summary>
            /// SETCONTROLS shares Request's number (48) with three other names, so a receiver
            /// cannot tell a set-controls message from a plain request by header alone.
            /// </summary>
            REQUEST = Request, JREQUEST = Request, JREQUEST_FROM_CLIENT = Request, SETCONTROLS = Request,
            REQUESTACKNOWLEDGE = RequestAck, JREQUEST_FROM_SERVER = RequestAck,
            CMD_FULFILLED_QUEUE_LIST = ForceQueueSend, FORCEENQUEUE = ForceQueueSend,
            JQUEUE_FORCESEND_ACK = ForceQueueSendAck, FORCEENQUEUED = ForceQueueSendAck
        }

        /// <summary>
        /// append is zero and Undefined is eight, so an unassigned Jinstructions value reads as
        /// append, not Undefined.
        /// </summary>
        public enum Jinstructions
        {
            append,replace, updateUser, updateItem,
            saveSoundFile, saveScnFile,
            saveReportFile, saveNotSentReport,
            Undefined, QueueCsvFile, UpdateFile,

            SendingUsers = updateUser,
            WavMohFile = saveSoundFile, DELIVERSOUND = saveSoundFile,
            ScenarioCollection = saveScnFile, DELIVERSCENARIO = saveScnFile,
            ReportFile = saveReportFile,
            NotSentReportFile = saveNotSentReport

        }
    }
}
