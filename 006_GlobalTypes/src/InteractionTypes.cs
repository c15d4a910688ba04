namespace GlobalTypes
{
    namespace Interaction
    {
        /// <summary>
        /// Message headers exchanged between client and server; most requests are paired with a
        /// matching Ack member directly after them.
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
            /// <summary>
            /// FileReceivedAck has no request partner; it follows FileIntent and FileIntentAck.
            /// </summary>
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
            /// RemoveItems is the last member and has no Ack pair.
            /// </summary>
            RemoveItems

        }

        /// <summary>
        /// Tells the receiver what to do with the payload, such as appending or replacing data or
        /// saving a file.
        /// </summary>
        public enum Jinstructions
        {
            append,replace, updateUser, updateItem,
            saveSoundFile, saveScnFile,
            saveReportFile, saveNotSentReport

        }
    }
}
