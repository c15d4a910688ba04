// Stand-in for the SimHttpServer routing API (not available as a package): splits a form body (name=value&...) into its parameters.
using System.Collections.Generic;

namespace SimHttpServer.Helpers
{
    public class HttpContentParser
    {
        /// <summary>
        /// Values stay as the form encoded them ("%40", "+"): the callers undo what they need.
        /// </summary>
        public Dictionary<string, string> Parameters { get; private set; }

        public HttpContentParser(string content)
        {
            Parameters = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            foreach (string pair in content.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                {
                    Parameters[pair] = string.Empty;
                }
                else
                {
                    Parameters[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                }
            }
        }
    }
}
