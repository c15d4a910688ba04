/*
 * Attaches a sound scenario file to a queue item and marks whether it can be used. A file found
 * under Sounds in the application base directory is validated through IvrConfiguration the first
 * time its base name appears, and on success the caller's usedScenarios list is extended. Names
 * already in that list only update the item's names. A missing file marks the item incompatible
 * and sets a not-found tooltip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Animation;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Queue.Item;
using GlobalTypes.IVR;

namespace GlobalTypes
{
    public class ItemWaveBasedScenarioSetter
    {
        public void SetScenario(QueueItem item, PhoneKey phoneKey, List<PhoneKey> phoneKeys, string scenario, List<string> usedScenarios, bool server )
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\" + scenario))
            {
                // Matched by name without extension, so "a.wav" after "a.mp3" counts as already
                // used and is not validated again.
                if (!usedScenarios.Contains(Path.GetFileNameWithoutExtension(scenario)))
                {
                    IvrConfiguration configuration = new IvrConfiguration();
   
                        // A non-empty key list takes precedence, and the single phoneKey is
                        // replaced by PhoneKey.None.
                        if (phoneKeys.Count > 0)
                        {
                            configuration.SetWavBased(scenario, PhoneKey.None, phoneKeys);
                        }
                        else
                        {
                            configuration.SetWavBased(scenario, phoneKey, null);
                        }

                        item.QueueItemOptions.ScenarioName = Path.GetFileNameWithoutExtension(scenario);
                        item.QueueItemOptions.ViewScenarioName = scenario;

                        item.UncompatibleScenario = !configuration.IsWavFormatCorrect;

                        if (!item.UncompatibleScenario)
                        {
                            usedScenarios.Add(item.QueueItemOptions.ScenarioName);

                            if (!item.QueueItemOptions.Scenarios.Contains(item.QueueItemOptions.ScenarioName))
                            {
                                item.QueueItemOptions.Scenarios.Add(item.QueueItemOptions.ScenarioName);
                            }
                        }
                        else
                        {
                            item.ScenarioErrorTooltip = "Incorrect wav format!";
                        }
                }
                else
                {
                    // UncompatibleScenario and the tooltip keep whatever values the item already
                    // had.
                    item.QueueItemOptions.ScenarioName = Path.GetFileNameWithoutExtension(scenario);
                    item.QueueItemOptions.ViewScenarioName = scenario;
                }
            }
            else
            {
                item.UncompatibleScenario = true;
                item.QueueItemOptions.ScenarioName = Path.GetFileNameWithoutExtension(scenario);
                item.QueueItemOptions.ViewScenarioName = scenario;
                item.ScenarioErrorTooltip = "File " + scenario + " not found!";
            }
        }
    }
}
