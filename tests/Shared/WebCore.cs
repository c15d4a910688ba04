using System;
using System.Reflection;
using Xunit;

namespace Shared
{
    /// <summary>
    /// A core built past the licence check (as the manager builds it) whose web server is started the
    /// way the service starts it, on a free port of 127.0.0.1. The test output folder is the service's
    /// folder (settings.xml, ocmusers.xml).
    /// </summary>
    internal sealed class WebCore : IDisposable
    {
        public SyroNix.Core Core { get; }
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        static WebCore()
        {
            ProgramFolder.Use();
        }

        public WebCore()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Core = new SyroNix.Core("", true, false);
            SyroNix.Starter.xCore = Core;
            Port = ProgramFolder.FreeTcpPort();
            Core.settings.WS_IPaddress = "127.0.0.1";
            Core.settings.Port = Port;
            typeof(SyroNix.Core).GetMethod("StartWebServer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Core, null);
            Assert.NotNull(Core.wsServer);
        }

        public void Dispose()
        {
            SyroNix.Starter.xCore = null;
            Core.Dispose();
        }
    }
}
