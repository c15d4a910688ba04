// Stand-in for the SimHttpServer routing API (not available as a package): one parsed HTTP/1.1 request.
using System.Collections.Generic;

namespace SimHttpServer.Models
{
    public class HttpRequest
    {
        public string Method { get; set; }
        /// <summary>
        /// The request target without its query string, as sent (not decoded).
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Header names are matched without regard to case.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }
        /// <summary>
        /// The body, read by Content-Length and decoded as UTF-8.
        /// </summary>
        public string Content { get; set; }
    }
}
