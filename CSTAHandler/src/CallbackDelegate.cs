/*
 * Signature of the IConnector.Callback property: an id, a byte buffer, its size and an error code.
 */
namespace CSTAHandler
{
    public delegate void CallbackDelegate(int id, byte[] buffer, int size, int err_code);
}
