/*
 * Base for client messages, adding a HEADER value and a CLIENTID string to each one.
 */
using GlobalTypes.Interaction;
using Newtonsoft.Json;

namespace GlobalTypes.Interaction
{
    public class Jheader
    {
        [JsonProperty("HEADER")] public Jheaders Header { get; set; }

        [JsonProperty("CLIENTID")] public string CLIENTID { get; set; }
    }
}
