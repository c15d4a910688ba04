/*
 * Process-wide thread-safe map of IVR configurations by string key; null until a caller assigns
 * it.
 */
using GlobalTypes.Configurations.IVR;
using System.Collections.Concurrent;

namespace GlobalTypes.IVR
{
    public class InMemoryScenarioCollection
    {
        public static ConcurrentDictionary<string, IvrConfiguration> ScenarioCollection { get; set; }
    }
}
