/*
 * Serializes an object to JSON, creating a fresh DefaultContractResolver when the settings supply
 * none, so calls do not share a resolver's contract cache.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GlobalTypes.Interaction
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Can be used instead of JsonConvert.SerializeObject to avoid reusing contract resolvers.
        /// </summary>
        public static string SerializeObjectNoCache<T>(this T obj, JsonSerializerSettings settings = null)
        {
            settings = settings ?? new JsonSerializerSettings();
            var isDefaultContractResolver = settings.ContractResolver == null;
            if (isDefaultContractResolver)
                settings.ContractResolver = new DefaultContractResolver();
            try
            {
                return JsonConvert.SerializeObject(obj, settings);
            }
            finally
            {
                // The caller's settings object gets its null resolver back even when serialization
                // throws, so it leaves as it came in.
                if (isDefaultContractResolver)
                    settings.ContractResolver = null;
            }
        }
    }
}
