// Stand-in for the SimHttpServer routing API (not available as a package): the answer a route gives.
using System;
using System.Collections.Generic;
using System.Text;

namespace SimHttpServer.Models
{
    public class HttpResponse
    {
        public string StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public byte[] Content { get; set; }
        public Dictionary<string, string> Headers { get; set; }

        public string ContentAsUTF8
        {
            get { return Content == null ? null : Encoding.UTF8.GetString(Content); }
            set { Content = value == null ? null : Encoding.UTF8.GetBytes(value); }
        }

        public HttpResponse()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
