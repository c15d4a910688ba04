/*
 * Hands IVR scenario files to the server's file exchanger when the websocket client is connected.
 * Otherwise it copies each scenario file from the Scenarios folder into a Modified folder under
 * the application base directory. One overload does this for a single configuration; the other
 * gathers names for a list of configurations and hands them over in one call. A TTS scenario goes
 * out with no sound file, and a WAV scenario goes with the message file of its first node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Queue.Item;
using WebSocketSharp;
using GlobalTypes.Interaction;
using Newtonsoft.Json;
using System.Windows;

namespace PrivoLor.Helpers
{
    public class ScenarioUpdate
    {
        private MonitorUI monitorUI;
        public ScenarioUpdate(MonitorUI monitorUI)
        {
            this.monitorUI = monitorUI;
        }

        public void SyncronizeScenario(IvrConfiguration ivrConfiguration)
        {
            string scenarioName = ivrConfiguration.ScenarioName;

            // The client counts as connected only when the client, its socket and the socket's
            // IsAlive all hold; any missing piece falls through to the local copy branch.
            if (monitorUI.wsClient != null && monitorUI.wsClient.ws != null && monitorUI.wsClient.ws.IsAlive)
            {
                if (ivrConfiguration.UseTTS)
                {
                    if (!String.IsNullOrEmpty(scenarioName))
                    {
                        // A TTS scenario is queued with a null sound name, and an empty scenario
                        // name queues nothing.
                        monitorUI.fileExchanger.DelayedCheckStart(scenarioName + ".scn", null);
                    }
                }
                string wavFile = "";
                
                // Assumes at least one step with at least one node, otherwise this throws; a null
                // MessageFile gives no sound file. The "Sounds\" prefix is removed, so "Sounds\hello.wav"
                // becomes "hello.wav". TTS scenarios are not queued here with a sound file.
                wavFile = ivrConfiguration.steps[0].Nodes[0].MessageFile?.Replace("Sounds\\", "");
                if (!ivrConfiguration.UseTTS && !String.IsNullOrEmpty(scenarioName) && !String.IsNullOrEmpty(wavFile))
                {
                    monitorUI.fileExchanger.DelayedCheckStart(scenarioName + ".scn", wavFile);
                }

            }
            else
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Modified"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Modified");
                }
                // Overwrite is on, so a repeated sync replaces the earlier copy; a missing source
                // scenario file makes File.Copy throw.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Scenarios\\" + scenarioName + ".scn", AppDomain.CurrentDomain.BaseDirectory + "\\Modified\\" + scenarioName + ".scn", true);
            }
        }


        public void SyncronizeScenario(List<IvrConfiguration> ivrConfigurations)
        {
            // These are parallel lists: a .scn name is added for every configuration, and a sound
            // entry for each non-TTS one and for each TTS one that has a name.
            List<string> scenarioFileNames = new List<string>();
            List<string> soundFileNames = new List<string>();
            foreach (IvrConfiguration ivrConfiguration in ivrConfigurations)
            {
                string scenarioName = ivrConfiguration.ScenarioName;
                scenarioFileNames.Add(scenarioName + ".scn");

                if (ivrConfiguration.UseTTS)
                {
                    if (!String.IsNullOrEmpty(scenarioName))
                    {
                        soundFileNames.Add(null);
                    }
                }
                else
                {
                    // Unlike the single overload, this has no null check: a non-TTS configuration
                    // whose first node has no MessageFile throws NullReferenceException.
                    soundFileNames.Add(ivrConfiguration.steps[0].Nodes[0].MessageFile.Replace("Sounds\\", ""));
                }
            }
            if (monitorUI.wsClient != null && monitorUI.wsClient.ws != null && monitorUI.wsClient.ws.IsAlive)
            {
                monitorUI.fileExchanger.DelayedCheckStart(scenarioFileNames, soundFileNames);

            }
            else
            {
                foreach (string scenarioFileName in scenarioFileNames)
                {
                    // Only the first pass creates the folder; later passes find it already
                    // present.
                    if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Modified"))
                    {
                        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Modified");
                    }
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Scenarios\\" + scenarioFileName, AppDomain.CurrentDomain.BaseDirectory + "\\Modified\\" + scenarioFileName, true);
                }
            }
        }
    }
}
