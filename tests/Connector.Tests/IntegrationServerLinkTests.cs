/*
 * Starts the core against a local integration server to test the link. The server listens on a
 * port chosen by the OS, and LinkFolder writes that port into settings.xml before the Core is
 * built and reads it. ConsoleCapture types console commands and collects their output for the
 * assertions. RegistrationData.timeDelta is static and shared, so tests set it to five hours
 * first; only the link can then bring it below one second. Each test disposes the core before
 * stopping the server, in a finally block, so the next test starts clean.
 */
using System;
using System.Globalization;
using System.Threading;
using GlobalTypes.AppData;
using LaNet.Integration;
using LaNet.TCP;
using Shared;
using SyroNix;
using Xunit;

namespace Connector.Tests
{
    /// <summary>
    /// SyroNix's integration server connector, started by the core from the settings, against the
    /// integration server stand-in.
    /// </summary>
    public class IntegrationServerLinkTests
    {
        // The user the service logs in as.
        private const string Login = "OCM", Password = "<password>";

        /// <summary>
        /// xUnit makes a new instance for each test, so every test runs with the invariant culture,
        /// whatever the machine's settings.
        /// </summary>
        public IntegrationServerLinkTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ApprovedLoginStartsHeartbeatsThatSetTheTimeDelta()
        {
            // This server accepts the same login and password the service uses; Start(0) lets the
            // OS choose the port and returns it.
            IntegrationServer.IntegrationServer server = new IntegrationServer.IntegrationServer(Login, Password, null);
            int port = server.Start(0);
            using (new LinkFolder(true, port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                // Five hours can only drop under one second if a heartbeat reply overwrites the
                // delta.
                RegistrationData.timeDelta = TimeSpan.FromHours(5);
                Core core = new Core("", false, false);
                try
                {
                    // There is no wait here: the state must already be Connected when the Core
                    // constructor returns.
                    Assert.Equal(ConnectionStates.Connected, core.cControllerState);
                    // The first heartbeat goes a second after the login is approved.
                    Assert.True(Wait.Until(() => RegistrationData.timeDelta < TimeSpan.FromSeconds(1), 20000), console.Text);

                    // The time-delta reply is compared with the current value formatted the same
                    // way, so the delta is read after the heartbeat has set it.
                    console.Type("BRALERIO STATE");
                    console.Type("GET TIME DELTA");
                    Assert.True(console.WaitFor("Time delta between this machine and Bralerio Server machine is: " + RegistrationData.timeDelta, 20000), console.Text);
                    Assert.Contains("Bralerio Contact Center connection state: " + core.cControllerState, console.Text);
                }
                finally
                {
                    // The core is disposed first, so its link does not try to reconnect to a
                    // server that is stopping.
                    core.Dispose();
                    server.Stop();
                }
            }
        }

        [Fact]
        public void RefusedLoginClosesTheLinkWithoutHeartbeats()
        {
            // A different password makes the server refuse the login.
            IntegrationServer.IntegrationServer server = new IntegrationServer.IntegrationServer(Login, "another password", null);
            int port = server.Start(0);
            using (new LinkFolder(true, port))
            using (new ConsoleCapture())
            {
                RegistrationData.timeDelta = TimeSpan.FromHours(5);
                Core core = new Core("", false, false);
                try
                {
                    // The link counts as closed once the core has cleared its TCP client.
                    Assert.True(Wait.Until(() => core.cController.BralerioServerTcpClient == null, 20000));
                    // Waiting 1.5 s runs past the point where the first heartbeat would go, so a
                    // delta still at five hours shows that none was handled.
                    Thread.Sleep(1500);
                    Assert.Equal(TimeSpan.FromHours(5), RegistrationData.timeDelta);
                }
                finally
                {
                    core.Dispose();
                    server.Stop();
                }
            }
        }

        [Fact]
        public void StoppedServerIsReconnectedAndLoggedInAgain()
        {
            IntegrationServer.IntegrationServer server = new IntegrationServer.IntegrationServer(Login, Password, null);
            int port = server.Start(0);
            using (new LinkFolder(true, port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                try
                {
                    // SocketID above zero means the link is up; the null check covers the time
                    // before the client exists.
                    Assert.True(Wait.Until(() => core.cController.BralerioServerTcpClient?.SocketID > 0, 20000), console.Text);

                    // After the server stops, the core must report ServerClosed before a new
                    // server takes the same port.
                    server.Stop();
                    Assert.True(Wait.Until(() => core.cControllerState == ConnectionStates.ServerClosed, 20000), console.Text);
                    bool loggedIn = false;
                    // The callback spots the server's log line ending in "approved", which shows
                    // that the reconnected core logged in again.
                    server = new IntegrationServer.IntegrationServer(Login, Password, s => { if (s.EndsWith("approved")) loggedIn = true; });
                    server.Start(port);

                    // The wait is 40 s, twice the others, because it covers both reconnecting and
                    // logging in.
                    Assert.True(Wait.Until(() => loggedIn, 40000), console.Text);
                    Assert.Equal(ConnectionStates.Connected, core.cControllerState);
                }
                finally
                {
                    core.Dispose();
                    server.Stop();
                }
            }
        }

        [Fact]
        public void SynchroRequestOfACallIsAnsweredAndItsEventsReachTheCallManager()
        {
            IntegrationServer.IntegrationServer server = new IntegrationServer.IntegrationServer(Login, Password, null);
            int port = server.Start(0);
            using (new LinkFolder(true, port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                try
                {
                    // Behind the licence check: the test grants one channel itself.
                    core.settings.ocm = 1;
                    // SetActiveCallManagers returns how many it started; one is expected because
                    // ocm was set to 1.
                    Assert.Equal(1, core.SetActiveCallManagers(1));
                    CallManager.CallManager cm = core.ActiveCallManagers[0];
                    SynchroData originated = null;
                    // The handler is attached before any request, so the originated event cannot
                    // be missed.
                    cm.synchroDataProvider.EventOriginated += data => originated = data;
                    Assert.True(Wait.Until(() => core.cController.BralerioServerTcpClient?.SocketID > 0, 20000), console.Text);

                    // What the call manager sends when its call to 5551234 starts.
                    cm.synchroDataProvider.OnEventCallDataRequest(new SynchroData(-1, cm.sipAccount.Ext, "5551234", cm.AccountID, DateTime.Now - cm.timeDelta));
                    // The answer names the first call as ID 1, with originator 101 taken from the
                    // extension LinkFolder gave the account.
                    Assert.True(Wait.Until(() => cm.synchroData != null, 20000), console.Text);
                    Assert.Equal(1L, cm.synchroData.CallID);
                    Assert.Equal("101", cm.synchroData.Originator);
                    Assert.Equal("5551234", cm.synchroData.Destination);

                    // The server reports the call as originated from 101 to 5551234; the event
                    // that reaches the provider must carry call ID 1 and this call manager's
                    // AccountID.
                    Assert.True(server.Originated("101", "5551234"));
                    Assert.True(Wait.Until(() => originated != null, 20000));
                    Assert.Equal(1L, originated.CallID);
                    Assert.Equal(cm.AccountID, originated.AccountID);

                    // After Established, the call manager logs that its synchro data matched.
                    Assert.True(server.Established("101", "5551234"));
                    Assert.True(console.WaitFor("Synchro Datas match at Established Event.", 20000), console.Text);
                }
                finally
                {
                    core.Dispose();
                    server.Stop();
                }
            }
        }
    }
}
