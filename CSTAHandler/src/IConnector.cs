/*
 * Contract for a transport that opens, sends raw bytes, closes, and reports received data through
 * Callback.
 */
namespace CSTAHandler
{
    public interface IConnector
    {
        int Open();
        int Send(byte[] message);
        int Close();
        bool IsConnected {get; set;}
        CallbackDelegate Callback { get; set; }
    }
}
