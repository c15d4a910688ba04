using System;
using System.IO;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using SyroNix;

namespace OCM_Manager.Helpers
{
    /// <summary>
    /// Makes the Sounds and Scenarios folders beside the program and writes the default scenario
    /// (the one the IVR falls back to) when Scenarios has none.
    /// </summary>
    public class DefaultScenarioBuilder
    {
        public DefaultScenarioBuilder()
        {
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds"));
            string scenarios = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Core.ivrScenariosFolder);
            Directory.CreateDirectory(scenarios);

            if (IvrScenarios.GetScenariosList(scenarios).Count == 0)
            {
                new IvrConfiguration().SetNewDefault("default", PhoneKey.numeric_asterisk, null);
            }
        }
    }
}
