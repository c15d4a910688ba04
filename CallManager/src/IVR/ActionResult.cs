using GlobalTypes.IVR;

namespace CallManager.IVR
{
    /// <summary>
    /// What RecievedKeyProcessing decided for the keys a node has collected: the action reached
    /// (null while none), the keys it took, and how the node goes on.
    /// </summary>
    class ActionResult
    {
        public IvrAction Action { get; set; }
        public string CollectedKeys { get; set; }
        public ExitModes ExitMode { get; set; }
    }
}
