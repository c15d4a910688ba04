// Stand-in for the SimHttpServer routing API (not available as a package): serves the file under BasePath that the request path names.
using System;
using System.IO;
using SimHttpServer.Models;

namespace SimHttpServer.RouteHandlers
{
    public class FileSystemRouteHandler
    {
        public string BasePath { get; set; }

        public HttpResponse Handle(HttpRequest request)
        {
            string relative = Uri.UnescapeDataString(request.Path).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            string file = Path.Combine(BasePath, relative);
            if (!File.Exists(file))
            {
                return new HttpResponse
                {
                    ContentAsUTF8 = "Not Found",
                    ReasonPhrase = "Not Found",
                    StatusCode = "404"
                };
            }
            HttpResponse response = new HttpResponse
            {
                Content = File.ReadAllBytes(file),
                ReasonPhrase = "OK",
                StatusCode = "200"
            };
            response.Headers.Add("Content-Type", GetContentType(Path.GetExtension(file)));
            return response;
        }

        private static string GetContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".html":
                case ".htm":
                case ".asp":
                    return "text/html; charset=utf-8";
                case ".js":
                    return "application/javascript";
                case ".map":
                    return "application/json";
                case ".css":
                    return "text/css";
                case ".txt":
                    return "text/plain; charset=utf-8";
                case ".xml":
                    return "text/xml";
                case ".png":
                    return "image/png";
                case ".ico":
                    return "image/x-icon";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
