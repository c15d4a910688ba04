/*
 * Checks the web server's HTTP routes against a live WebCore: the login page and its static files,
 * sign-in by the MD5 challenge, refused logins, the ban offered when a Monitor already controls,
 * and the restart route. Logins take their random number from a web socket opened by MonitorClient
 * and post the form through Http, whose static Cookie carries the session into later GETs. Tests
 * read and reset shared static state (Http.Cookie, SyroNix.Initialization.ExitCode), so the
 * restart test clears it in finally.
 */
using System;
using System.IO;
using Shared;
using Xunit;

namespace WebServer.Tests
{
    public class HttpRoutesTests
    {
        public HttpRoutesTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            ProgramFolder.Use();
        }

        [Fact]
        public void LoginPageIsServedAndTheRightMd5SignsIn()
        {
            using (WebCore web = new WebCore())
            {
                // With no session the root is the login form, with the uname and pswencm fields
                // the form post uses.
                string page = Http.Get(web.BaseUrl + "/");
                Assert.Contains("action=\"/login\"", page);
                Assert.Contains("name=\"uname\"", page);
                Assert.Contains("name=\"pswencm\"", page);
                // The script is served exactly as it lies in WebRoot.
                Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebRoot", "JS", "md5.min.js")), Http.Get(web.BaseUrl + "/JS/md5.min.js"));

                string settingsPage = Http.WebLogin(web, "admin", "admin");
                Assert.Contains("id=\"configtext\"", settingsPage);
                // The browser field of the posted form is recorded as the current browser.
                Assert.Equal("chrome_120", SyroNix.Core.currentBrowser);

                // The page's style sheet: the common one plus the one for the browser that signed in.
                string css = Http.Get(web.BaseUrl + "/CSS/smdrmux.css");
                Assert.Contains("font-family", css);
                // The browser-specific sheet is expected to be appended at the end of the common
                // one.
                Assert.EndsWith(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebRoot", "CSS", "selectfc.css")), css);
                Assert.Contains("<Settings", Http.Get(web.BaseUrl + "/Config/settings.xml"));

                // A socket that has not signed in controls nothing: the page still signs in.
                using (MonitorClient idle = new MonitorClient(web.Port))
                    Assert.Contains("id=\"configtext\"", PostLoginKeepingController(web, idle));
            }
        }

        [Fact]
        public void LoginWithAWrongPasswordOrUnknownUserIsRefused()
        {
            using (WebCore web = new WebCore())
            {
                // A wrong password and an empty user name both get the same plain refusal.
                Assert.Equal("AUTHORIZATION ERROR!", Http.WebLogin(web, "admin", "wrong"));
                Assert.Equal("AUTHORIZATION ERROR!", Http.WebLogin(web, "", "admin"));
            }
        }

        [Fact]
        public void SecondControllerIsOfferedAndThenForcesABan()
        {
            using (WebCore web = new WebCore())
            using (MonitorClient controller = new MonitorClient(web.Port))
            {
                // The Monitor socket signs in first and so holds control.
                Assert.True(controller.Login("admin", "admin").RESULT.ADICTIONARY.ContainsKey("approved"));

                // Signing in on the page while the Monitor controls offers the ban.
                string offer = PostLoginKeepingController(web, controller);
                Assert.Contains("/forcebanconfirmed", offer);

                string index = Http.Get(web.BaseUrl + "/forcebanconfirmed");
                Assert.Contains("action=\"/login\"", index);
                // The controlling socket is told it was banned by a plain text message.
                Assert.Equal("youareforcebanned", controller.NextText(t => t == "youareforcebanned"));
            }
        }

        [Fact]
        public void RestartRouteStopsTheServiceForARestart()
        {
            using (WebCore web = new WebCore())
            {
                try
                {
                    // Not signed in: refused.
                    Http.Cookie = null;
                    // WebClient throws WebException on an error status, so the refusal shows up as
                    // this exception.
                    Assert.Throws<System.Net.WebException>(() => Http.Get(web.BaseUrl + "/restartservice"));
                    Assert.Equal(0, SyroNix.Initialization.ExitCode);

                    // Signed in on the page, the user has the restart right.
                    Http.WebLogin(web, "admin", "admin");
                    Assert.Equal("Service restarted.", Http.Get(web.BaseUrl + "/restartservice"));
                    Assert.Equal(1, SyroNix.Initialization.ExitCode);
                    // The restart records who asked for it.
                    Assert.Equal("Administrator", SyroNix.Initialization.Restarter);

                    // The Monitor's request: its login and the MD5 of its password.
                    SyroNix.Initialization.ExitCode = 0;
                    Http.Cookie = null;
                    // Base64 of "admin:" followed by the MD5 of "admin", the Monitor's form of
                    // credentials.
                    string basic = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("admin:" + LaNet.Utilits.EnrMD5.Result("admin")));
                    Assert.Equal("Service restarted.", Http.Get(web.BaseUrl + "/restartservice", basic));
                    Assert.Equal(1, SyroNix.Initialization.ExitCode);
                }
                finally
                {
                    // ExitCode is static, so it is put back even when an assert fails.
                    SyroNix.Initialization.ExitCode = 0;
                }
            }
        }

        /// <summary>
        /// The page's login while another socket stays open: its random number comes from that socket.
        /// </summary>
        private static string PostLoginKeepingController(WebCore web, MonitorClient controller)
        {
            int rnd = controller.Random();
            // pswencm is MD5 of MD5("admin") followed by the random number's digits, e.g. with 42
            // the text hashed ends in "42".
            return Http.PostForm(web.BaseUrl + "/login", "uname=admin&pswencm=" + LaNet.Utilits.EnrMD5.Result(LaNet.Utilits.EnrMD5.Result("admin") + rnd) + "&browser=chrome_120");
        }
    }
}
