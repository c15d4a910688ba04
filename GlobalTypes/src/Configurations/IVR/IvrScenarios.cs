using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GlobalTypes.Configurations.IVR
{
    public class IvrScenarios
    {
        /// <summary>
        /// Names of the scenario files (*.scn) in the folder, without extension, sorted; empty when
        /// the folder does not exist.
        /// </summary>
        public static List<string> GetScenariosList(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder, "*.scn").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
        }
    }
}
