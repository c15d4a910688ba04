// Stand-in for the SimHttpServer routing API (not available as a package): a route is a method and a regex on the request path.
using System;

namespace SimHttpServer.Models
{
    public class Route
    {
        public Func<HttpRequest, HttpResponse> Callable { get; set; }
        public string UrlRegex { get; set; }
        public string Method { get; set; }
    }
}
