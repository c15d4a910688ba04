/*
 * Pairs an IVR node point with an attempt count and has no behavior, so callers set and read both
 * values.
 */
using GlobalTypes.Call;
using GlobalTypes.Configurations;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using GlobalTypes;
using GlobalTypes.Log;
using LaNet.TCP.TcpConsole;

namespace CallManager.IVR
{
    internal class TransferAttepmts
    {
        public IvrNodePoint NodeID { get; set; }
        public int Attempts { get; set; }

        public TransferAttepmts()
        {

        }
    }
}
