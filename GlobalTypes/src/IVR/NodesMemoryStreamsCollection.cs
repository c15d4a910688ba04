/*
 * Process-wide thread-safe map of byte arrays by string key; null until a caller assigns it.
 */
using GlobalTypes.Configurations.IVR;
using System.Collections.Concurrent;

namespace GlobalTypes.IVR
{
    public class NodesMemoryStreamsCollection
    {
        public static ConcurrentDictionary<string, byte[]> ByteArrayCollection { get; set; }                
    }
}
