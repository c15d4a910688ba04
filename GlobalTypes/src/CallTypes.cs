namespace GlobalTypes
{
    namespace Call
    {
        /// <summary>
        /// CallStates mixes signalling phases with events such as dtmfReceived. The states travel as
        /// numbers, so new members go after undefined; the other parts' names for the same states
        /// are aliases.
        /// </summary>
        public enum CallStates { idle, trying, ringing, answeredRinging, answered, talk, hold, transfer, failed, canceled, ending, byeByRemote, dtmfReceived, undefined,
            Ended, Hangup, IvrStarted, HandShaking,
            CALL_INITIAL, CALL_INVITE_NOSIPACC, CALL_INVITE_ERROR, CALL_WAITING_QUEUE, CALL_ERROR_QUEUE,
            ALERTING, IN_PROGRESS, IVR, INITIALIZED, UNREGISTERED, RELESED, NOCALL,
            none, restoreConnection, restoreinProgress, gsmdisconnect, callRejected, rejectedBYmultyDalling,
            callFinishedbyHostDialler, inputSequenceFinished,

            Idle = idle, IDLE = idle, FREE = idle,
            Trying = trying, TRYING = trying, Calling = trying, Dialing = trying, callStarted = trying,
            Ringing = ringing, RINGING = ringing, DestinationRinging = ringing, ringingStarted = ringing,
            Answered = answered, DestinationAnswer = answered, CONFIRMED = answered,
            Talking = talk, Established = talk, Connected = talk, callTalking = talk,
            OnHold = hold, callOnHold = hold,
            Error = failed, errorDALLING = failed,
            Cancelled = canceled, Response = canceled,
            CallEnding = ending, Terminating = ending,
            calldiconnectedbyabonent = byeByRemote,
            Undefined = undefined, UNDEFINED = undefined, NotSet = undefined,
            Terminated = Ended, TERMINATED = Ended, Closed = Ended, AfterCall = Ended,
            HANGED_UP = Hangup }
        public enum CallResults { idle, inProgress, answered, listened, confirmed, successful, unsuccessful, serverError,
            Undefined, BUSY, ERROR, START, WAITING,
            Idle = idle, Successful = successful, Success = successful, SUCCESS = successful, Unsuccessful = unsuccessful,
            UNDEFINED = Undefined }
        /// <summary>
        /// The action a call offers next. The manager's names: UNDEFINED before a call (Call),
        /// CALL while dialling (Cancel), HANG once answered (Bye).
        /// </summary>
        public enum CallControlAction { Call, Cancel, Bye, Undefined, Nothing, CURRENT,
            CALL = Cancel, HANG = Bye, UNDEFINED = Call, Idle = Nothing, Reject = Cancel }
        public delegate void RingTimeExpiredHandler(Call call);
    }


}
