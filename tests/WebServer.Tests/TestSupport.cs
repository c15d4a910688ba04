using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using GlobalTypes.Interaction;
using LaNet.Utilits;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Shared;
using WebSocketSharp;
using Xunit;

namespace WebServer.Tests
{
    /// <summary>
    /// A web socket client that speaks as the Monitor does (009 WS_Client, LoginHandler, MessageHandler):
    /// "random" first, then a Jlogin; json answers are told apart by their header.
    /// </summary>
    internal sealed class MonitorClient : IDisposable
    {
        private const int Timeout = 10000;
        private readonly WebSocket ws;
        private readonly List<string> texts = new List<string>();
        private readonly List<byte[]> binaries = new List<byte[]>();
        private int textsTaken;
        private int binariesTaken;

        public MonitorClient(int port, string path = "/setuplongtimeconnection")
        {
            ws = new WebSocket("ws://127.0.0.1:" + port + path);
            ws.OnMessage += (sender, e) =>
            {
                lock (texts)
                {
                    if (e.IsText) texts.Add(e.Data);
                    else if (e.IsBinary) binaries.Add(e.RawData);
                    Monitor.PulseAll(texts);
                }
            };
            ws.WaitTime = TimeSpan.FromSeconds(5);
            ws.Connect();
            Assert.True(ws.IsAlive, "web socket did not open");
        }

        public void Send(string text) => ws.Send(text);

        public void Send(Jheader message) => ws.Send(JsonConvert.SerializeObject(message));

        /// <summary>
        /// "random" → "rnd:&lt;n&gt;:&lt;endpoint&gt;"; returns n.
        /// </summary>
        public int Random()
        {
            Send("random");
            string answer = NextText(t => t.StartsWith("rnd:"));
            return Convert.ToInt32(answer.Split(':')[1]);
        }

        /// <summary>
        /// The Monitor's login: PASSWORD is the MD5 of the password, SCHECK the MD5 of the negated random number.
        /// </summary>
        public Jlogin Login(string login, string password)
        {
            int rnd = Random();
            Send(new Jlogin
            {
                Header = Jheaders.LOGIN,
                SELECTEDLOGIN = login,
                PASSWORD = EnrMD5.Result(password),
                SCHECK = EnrMD5.Result((Convert.ToInt64(rnd) * -1).ToString()),
                ENDPOIINT = "127.0.0.1:0",
                CLIENTTYPE = "PRIVOLOR"
            });
            return Next<Jlogin>(Jheaders.LOGINRESULT);
        }

        /// <summary>
        /// The next json message with this header (other messages are passed over).
        /// </summary>
        public T Next<T>(Jheaders header, int timeoutMs = Timeout) where T : Jheader
        {
            string text = NextText(t => HeaderOf(t) == header, timeoutMs);
            return JsonConvert.DeserializeObject<T>(text, new ExpandoObjectConverter());
        }

        public string NextText(Func<string, bool> match, int timeoutMs = Timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (texts)
            {
                while (true)
                {
                    for (int i = textsTaken; i < texts.Count; i++)
                    {
                        if (match(texts[i]))
                        {
                            textsTaken = i + 1;
                            return texts[i];
                        }
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("no such message; received:\n" + string.Join("\n", texts));
                    }
                    Monitor.Wait(texts, left);
                }
            }
        }

        public byte[] NextBinary(int timeoutMs = Timeout)
        {
            return Take(binaries, ref binariesTaken, timeoutMs);
        }

        private T Take<T>(List<T> list, ref int taken, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (texts)
            {
                while (list.Count <= taken)
                {
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero) throw new TimeoutException("nothing received");
                    Monitor.Wait(texts, left);
                }
                return list[taken++];
            }
        }

        /// <summary>
        /// As the Monitor reads it: a text that is no json message has no header.
        /// </summary>
        public static Jheaders? HeaderOf(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<Jheader>(text, new ExpandoObjectConverter())?.Header;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            if (ws.IsAlive) ws.Close();
        }
    }

    internal static class Http
    {
        /// <summary>
        /// The session cookie of the last accepted login, sent with each GET as the browser does.
        /// </summary>
        public static string Cookie;

        public static string Get(string url, string authorization = null)
        {
            using (WebClient client = new WebClient())
            {
                if (Cookie != null) client.Headers[HttpRequestHeader.Cookie] = Cookie;
                if (authorization != null) client.Headers[HttpRequestHeader.Authorization] = authorization;
                return client.DownloadString(url);
            }
        }

        public static string PostForm(string url, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string answer = client.UploadString(url, "POST", body);
                if (client.ResponseHeaders["Set-Cookie"] != null) Cookie = client.ResponseHeaders["Set-Cookie"].Split(';')[0];
                return answer;
            }
        }

        /// <summary>
        /// The login page's steps (JS/ljs.js): the random number over /logrnd, that socket closed, then the form
        /// with pswencm = MD5(MD5(password) + random number).
        /// </summary>
        public static string WebLogin(WebCore web, string user, string password)
        {
            int rnd;
            using (MonitorClient rndSocket = new MonitorClient(web.Port, "/logrnd"))
            {
                rnd = rndSocket.Random();
            }
            // The login is answered from the open connections: the random number's socket must be gone.
            Assert.True(Wait.Until(() => WebSockets.Server.WebServer.openConnections.Count == 0, 5000));
            return PostForm(web.BaseUrl + "/login", "uname=" + user + "&pswencm=" + EnrMD5.Result(EnrMD5.Result(password) + rnd) + "&browser=chrome_120");
        }
    }
}
