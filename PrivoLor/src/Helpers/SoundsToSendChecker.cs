/*
 * Looks up the sound file names used by the WAV-based scenarios of a queue file, through the
 * static CsvWorker helper and the monitor's server settings, and returns that list as is.
 */
using GlobalTypes.Configurations;
using GlobalTypes.Queue.Item;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using GlobalTypes.Configurations.IVR;

namespace PrivoLor.Helpers
{
    public class SoundsToSendChecker
    {
        public static List<string> GetFilesFromWavBasedScenarios(string queueFileName, MonitorUI monitorUI)
        {
            CsvWorker csvWorker = new CsvWorker(monitorUI.serverSettings);
            List<string> newSoundFileNames = CsvWorker.GetSoundsFromWavBasedScenarious(queueFileName, monitorUI.serverSettings, false);

            
            return newSoundFileNames;

        }

    }


}
