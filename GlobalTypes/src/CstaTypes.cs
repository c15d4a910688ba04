/*
 * Callback signatures for two call-integration event sources: the first four take SynchroData, the
 * rest take CstaSynchroData, except the established-event handler, which takes nothing.
 * Subscribers get only the data object, no sender.
 */
using LaNet.Integration;



namespace GlobalTypes
{
    namespace Integration
    {
        public delegate void CarmonaEstablishedEventHandler(SynchroData synchroData);
        public delegate void CarmonaCallDataRequestHandler(SynchroData synchroData);
        public delegate void CarmonaCallDataRequesAcktHandler(SynchroData synchroData);
        public delegate void CarmonaCallDataOriginatedtHandler(SynchroData synchroData);
        

        public delegate void CstaEstablishedEventHandler();
        public delegate void CstaCallDataRequestHandler(CstaSynchroData synchroData);
        public delegate void CstaCallDataRequesAcktHandler(CstaSynchroData synchroData);

        public delegate void CstaCallDataOriginatedtHandler(CstaSynchroData synchroData);
    }

}
