/*
 * Answers four fixed text commands from a web client with plain text built from the running core's
 * state. Any other text is echoed back as unknown.
 */
using System.Text;
using GlobalTypes.Configurations;

namespace SyroNix.CLI
{
    /// <summary>
    /// The web socket side command line: the plain texts a web client may send instead of a json
    /// message. The answer goes back to that client as text.
    /// </summary>
    public class WS_Commander
    {
        public static string MakeCommand(string command)
        {
            // Before Starter.xCore is set there is no state to report, so a fixed message is
            // returned.
            Core core = Starter.xCore;
            if (core == null)
            {
                return "Service is not initialized.";
            }

            StringBuilder sb = new StringBuilder();

            // The whole text must match exactly: case counts and nothing is trimmed.
            switch (command)
            {
                case "show apps":
                    // The queue counts as running only when the queue manager exists and its
                    // IsRunning is set.
                    sb.AppendLine(core.settings.AppVersion)
                      .AppendLine("Queue is " + (core.queueManager != null && core.queueManager.IsRunning ? "" : "NOT ") + "running")
                      .AppendLine("Active call managers: " + core.ActiveCallManagers.Count)
                      .AppendLine("Licensed channels: " + core.settings.ocm);
                    break;
                case "show pbxs":
                    // The integration server line shows the stored connection state. The PBX line
                    // says "connected" only when the worker and its handler exist and report
                    // IsConnected.
                    if (core.settings.IsBralerioUsed)
                    {
                        sb.AppendLine("Integration server " + core.settings.SrvIP + ":" + core.settings.SrvPort + " " + core.cControllerState);
                    }
                    else
                    {
                        sb.AppendLine("PBX " + core.settings.SrvIP + ":" + core.settings.SrvPort + " " +
                            (core.PbxWorker?.pbxHandler != null && core.PbxWorker.pbxHandler.IsConnected ? "connected" : "not connected"));
                    }
                    break;
                case "print settings":
                    // The whole settings object goes back as serialized XML text.
                    sb.Append(XmlObjectSerialization.SerializeObjToMemory(core.settings));
                    break;
                case "get connections":
                    sb.Append(core.wsServer != null ? core.wsServer.GetAllConnectionDetails() : "Web Server is not initialized.");
                    break;
                default:
                    sb.Append("Unknown command: " + command);
                    break;
            }

            return sb.ToString();
        }
    }
}
