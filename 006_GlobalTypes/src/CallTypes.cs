namespace GlobalTypes
{
    namespace Call
    {
        /// <summary>
        /// CallStates mixes signalling phases with events such as dtmfReceived; undefined is last,
        /// so inserting members before it shifts the numeric values of those after.
        /// </summary>
        public enum CallStates { idle, trying, ringing, answeredRinging, answered, talk, hold, transfer, failed, canceled, ending, byeByRemote, dtmfReceived, undefined }
        public enum CallResults { idle, inProgress, answered, listened, confirmed, successful, unsuccessful, serverError }
        public enum CallControlAction { Call, Cancel, Bye }
        public delegate void RingTimeExpiredHandler(Call call);
    }


}
