/*
 * Builds the embedded web server's route table and the handlers behind it, reading most bodies
 * from files under SyroNix.Core.WebRoot as UTF-8 text. A POST to /login checks the MD5 credentials
 * and records the caller's browser in SyroNix.Core.currentBrowser, which CompileCSS later uses to
 * pick a stylesheet. An accepted login also stores a fresh session value in static fields and sets
 * it as a cookie. SignedInLogin recognises that cookie or Basic credentials and gates ForceBan and
 * RestartConfirmed, which raise the class's static events for outside subscribers. SignOut clears
 * the stored session and removes the rights file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SimHttpServer;
using SimHttpServer.Models;
using SimHttpServer.RouteHandlers;
using GlobalTypes.Configurations.Users;

namespace WebSockets.Server
{
    /// <summary>
    /// All state is static, so it is shared by every request the server handles, and there is only
    /// one page session at a time.
    /// </summary>
    class RoutesSetup
    {       
        // The page's session: the cookie value handed out at its accepted login, and that login.
        private static string session;
        private static string sessionLogin;

        /// <summary>
        /// Returns a new list on each call, with a separate FileSystemRouteHandler instance for
        /// each static-file route. Patterns without ^ or $ are unanchored, so as regexes they match
        /// anywhere in the path, and the unescaped dots in patterns such as \w+.txt match any
        /// character.
        /// </summary>
        public static List<Route> Setup()
        {
            var routes = new List<Route>
            {
                new Route
                {
                    Callable = (request) => HomeIndex(request),
                    UrlRegex = @"^\/$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => ForceBan(request),
                    UrlRegex = "forcebanconfirmed",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => RestartConfirmed(request),
                    UrlRegex = "restartservice",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/\w+/\w+.txt",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/\w+/\w+.png$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => LoginAttempt(request),
                    UrlRegex = "/login",
                    Method = "POST"
                },

                new Route
                {
                    Callable = (request) => CompileCSS(request),
                    UrlRegex = "/smdrmux.css",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/JS/md5.min.js$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/JS/md5.min.js.map$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/JS/ljs.js$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/JS/users-ex.js$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = new FileSystemRouteHandler
                    {
                        BasePath = SyroNix.Core.WebRoot
                    }.Handle,
                    UrlRegex = @"^/JS/lsel.js$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => SendXml(request),
                    UrlRegex = @"^/\w+/\w+.xml$",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => UpgradeToWS(request),
                    UrlRegex = @"/logrnd",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => UpgradeToWS(request),
                    UrlRegex = @"/setuplongtimeconnection",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => SendFavicon(request),
                    UrlRegex = @"/favicon.ico",
                    Method = "GET"
                },
                new Route
                {
                    Callable = (request) => SignOut(request),
                    UrlRegex = @"/SignOut",
                    Method = "GET"
                }
            };

            return routes;
        }

        private static HttpResponse SendFavicon(HttpRequest request)
        {
            // The icon bytes are decoded as UTF-8 text and sent back through ContentAsUTF8, like
            // the other bodies.
            string content = string.Empty;
            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + "favicon.ico", FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                content = reader.ReadToEnd();
            }
            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = content,
                ReasonPhrase = "OK",
                StatusCode = "200"
            };

            return response;
        }
        private static HttpResponse HomeIndex(HttpRequest request)
        {
            string content = string.Empty;
            // Every request routed here, including ForceBan's and unauthenticated calls, gets this
            // same page.
            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + "\\WS\\indexaa.html", FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                content = reader.ReadToEnd();
            }
            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = content,
                ReasonPhrase = "OK",
                StatusCode = "200"
            };

            return response;
        }
        private static HttpResponse CompileCSS(HttpRequest request)
        {
            // The browser string comes from the most recent login, not from this request. It must
            // contain an underscore, or indexing [1] throws. For example, "MS+Edge_44" splits into
            // "MS+Edge" and "44".
            string browserfull = SyroNix.Core.currentBrowser.ToString();
            string browser = browserfull.Split('_')[0];
            string browserver = browserfull.Split('_')[1];

            string contentCMN = string.Empty;
            string contentAddonCSS = string.Empty;
            string filenameAddonCSS;
            // The comparison is lowercase, so "MS+Edge" becomes "ms+edge" and selects the
            // selectms.css add-on. Any other browser name falls through to selectfc.css.
            if (browser.ToLower() == "explorer" || browser.ToLower() == "ms+edge")
            {
                filenameAddonCSS = "\\CSS\\selectms.css";
            }
            else
            {
                filenameAddonCSS = "\\CSS\\selectfc.css";
            }
            // The requested path, here /smdrmux.css, is appended directly to WebRoot and read as
            // the common part of the stylesheet.
            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + request.Path, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                contentCMN = reader.ReadToEnd();
            }
            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + filenameAddonCSS, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                contentAddonCSS = reader.ReadToEnd();
            }
            // The browser-specific add-on is appended after the common CSS, so its rules come
            // later in the combined sheet.
            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = contentCMN + contentAddonCSS,
                ReasonPhrase = "OK",
                StatusCode = "200"
            };
            response.Headers.Add("Content-Type", "text/css");
            return response;
        }

        private static HttpResponse SendXml(HttpRequest request)
        {
            string content = string.Empty;
            // Serves whatever .xml file the route pattern admitted, located by appending the
            // request path to WebRoot.
            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + request.Path, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                content = reader.ReadToEnd();
            }
            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = content,
                ReasonPhrase = "OK",
                StatusCode = "200"
            };
            response.Headers.Add("Content-Type", "text/xml");
            return response;
        }

        private static HttpResponse SendScript(HttpRequest request)
        {
            string content = string.Empty;
            // Works like SendXml but labels the body as JavaScript.
            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + request.Path, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                content = reader.ReadToEnd();
            }
            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = content,
                ReasonPhrase = "OK",
                StatusCode = "200"
            };
            response.Headers.Add("Content-type", "application/x-javascript");
            return response;
        }

        private static HttpResponse LoginAttempt(HttpRequest request)
        {
            // The POST body is parsed into named form fields: uname, pswencm (the MD5 text) and
            // browser.
            var parser = new SimHttpServer.Helpers.HttpContentParser(request.Content);
            var parameters = parser.Parameters;

            // Only the %40 escape is decoded, so an e-mail style login arrives with its @. Other
            // percent escapes stay as sent.
            var username = parameters["uname"].Replace("%40", "@");
            string md5text = parameters["pswencm"];
            // Stored globally before the credentials are checked, so even a rejected attempt
            // changes the browser that CompileCSS will see.
            SyroNix.Core.currentBrowser = parameters["browser"];
            string content = string.Empty;
            // The check is given SyroNix.Core.rnd along with the login and MD5 text.
            bool accepted = Authorization.CheckLoginMD5(username, md5text, SyroNix.Core.rnd) == AuthResult.accepted;
            if (accepted)
            {
                // The "N" format gives 32 hex digits with no hyphens. Replacing the stored value
                // means any earlier page cookie stops matching in SignedInLogin.
                session = Guid.NewGuid().ToString("N");
                sessionLogin = username;
                bool activeSessionFound = false;
                if (WebServer.openConnections.Count > 0)
                {
                    // Each open connection is cast to MuxWebSocketService. Any connection whose
                    // details carry a non-empty md5text counts as an active session, and the reply
                    // becomes the forceban.asp page instead of the configuration page.
                    foreach (IService service in WebServer.openConnections)
                    {
                        if (!string.IsNullOrEmpty(((MuxWebSocketService)service)._connectionDetails.md5text))
                        {
                            activeSessionFound = true;
                            using (FileStream fs = File.Open(SyroNix.Core.WebRoot + "\\JS\\forceban.asp", FileMode.Open))
                            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                            {
                                content = reader.ReadToEnd();
                            }
                        }
                    }
                }
                // Rights are set up and the configuration page is sent only when no connection
                // already holds a session.
                if (!activeSessionFound)
                {
                    Helper.SetupRights(SyroNix.Core.WebRoot, username, Authorization.psw);
                    using (FileStream fs = File.Open(SyroNix.Core.WebRoot + "\\JS\\smdrmux_conf.asp", FileMode.Open))
                    using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                    {
                        content = reader.ReadToEnd();
                    }
                }
            }
            else
            {
                // A rejected login still answers with status 200; only the body text signals the
                // failure.
                content = "AUTHORIZATION ERROR!";
            }

            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = content,
                ReasonPhrase = "OK",
                StatusCode = "200"
            };
            // The cookie is sent on every accepted login, including the case where forceban.asp is
            // returned. HttpOnly keeps page scripts from reading it.
            if (accepted) response.Headers.Add("Set-Cookie", "session=" + session + "; Path=/; HttpOnly");

            return response;
        }

        /// <summary>
        /// The login of the request's sender: the page's by the session cookie of its accepted
        /// login, another client's by its Basic credentials (the login and the MD5 of the password,
        /// as its web socket login sends them). Null when the sender has not signed in.
        /// </summary>
        private static string SignedInLogin(HttpRequest request)
        {
            string value;
            // The cookie check is a substring match on "session=" plus the stored value, and it is
            // skipped once SignOut has cleared the session.
            if (session != null && request.Headers.TryGetValue("Cookie", out value) && value.Contains("session=" + session)) return sessionLogin;
            if (request.Headers.TryGetValue("Authorization", out value) && value.StartsWith("Basic "))
            {
                // Substring(6) drops the "Basic " prefix. The base64 text is decoded and split at
                // the first colon only. For example, "admin:5f4dcc..." yields the login "admin"
                // and the MD5 text "5f4dcc...", so colons later in the value stay in the second
                // part.
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(6))).Split(new[] { ':' }, 2);
                if (credentials.Length == 2 && Authorization.CheckLogin(credentials[0], credentials[1]) == AuthResult.accepted) return credentials[0];
            }
            return null;
        }

        private static HttpResponse UpgradeToWS(HttpRequest request)
        {
            // The handler answers both socket-related paths with an empty 200 body and does
            // nothing more.
            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = "",
                ReasonPhrase = "OK",
                StatusCode = "200"
            };

            return response;
        }

        private static HttpResponse ForceBan(HttpRequest request)
        {
            // A caller who has not signed in just gets the home page, and no event is raised.
            if (SignedInLogin(request) == null) return HomeIndex(request);
            // Subscribers are notified before the rights file is removed.
            On_EventForceBan();

            if (File.Exists(SyroNix.Core.WebRoot + "Config\\rights.xml"))
            {
                File.Delete(SyroNix.Core.WebRoot + "Config\\rights.xml");
                Console.WriteLine("\r\nForceBan method deleted the rights file.");
            }
            return HomeIndex(request);
        }

        private static HttpResponse RestartConfirmed(HttpRequest request)
        {
            // Permission comes from the signed-in user's rights. A missing user, missing rights,
            // or a disabled restart flag all produce the 403 below.
            User user = OCM_Users.GetUserByLogin(SignedInLogin(request));
            if (user == null || user.UserRights == null || !user.UserRights.IsServiceRestartEnabled)
            {
                return new HttpResponse() { ContentAsUTF8 = "AUTHORIZATION ERROR!", ReasonPhrase = "Forbidden", StatusCode = "403" };
            }
            On_EventRestarServiceRequest();

            HttpResponse response = new HttpResponse()
            {
                ContentAsUTF8 = "Service restarted.",
                ReasonPhrase = "OK",
                StatusCode = "200"
            };

            return response;
        }

        private static HttpResponse SignOut(HttpRequest request)
        {
            // After this the page cookie no longer matches, but Basic credentials are still
            // accepted by SignedInLogin.
            session = null;
            if (File.Exists(SyroNix.Core.WebRoot + "Config\\rights.xml"))
            {
                File.Delete(SyroNix.Core.WebRoot + "Config\\rights.xml");
            }
            return null;
        }

        public static event RestartServiceRequest EventRestarServiceRequest;
        private static void On_EventRestarServiceRequest()
        {
            // With no subscribers attached, raising the event does nothing.
            if (EventRestarServiceRequest != null) EventRestarServiceRequest();
        }
        public static event ForceBanHandler EventForceBan;
        private static void On_EventForceBan()
        {
            // Same pattern as the restart event: it is invoked only when at least one handler is
            // attached.
            if (EventForceBan != null) EventForceBan();
        }
    }
}
