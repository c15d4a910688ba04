/*
 * Checks IVR scenario files before they are used: a scenario is XML deserialized from the
 * Scenarios folder into an IvrConfiguration, and its TTS setup and its wav message files are then
 * validated. CheckScenarioCanRun gives a plain yes or no. The other check methods collect
 * WavFileFailure records, where an empty list means nothing was found wrong. Every TTS-using check
 * first goes through CheckAwsKeys, which decides whether the selected TTS provider is usable, and
 * only then walks the steps and nodes. Failure lists can be turned into text, and the key sequence
 * of a scenario's first action can be read out; the class keeps no state, and all file paths are
 * relative to the process's current directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using TcpConsole = LaNet.TCP.TcpConsole;
using GlobalTypes;
using GlobalTypes.IVR;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.TTS;
using GlobalTypes.Configurations.AppSettings;

namespace GlobalTypes.Configurations
{
    /// <summary>
    /// Static helpers with no fields, so calls share nothing but the file system and the settings
    /// object passed in.
    /// </summary>
    public class Helpers
    {
        /// <summary>
        /// Answers true only if the scenario file exists, deserializes, and either passes its TTS
        /// provider check or has a first message file on disk; each refusal except the key-file
        /// cases is logged to the TCP console.
        /// </summary>
        public static bool CheckScenarioCanRun(string scnFileName, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            // The extension is always added here, so callers pass a bare name: "  main " becomes
            // "main.scn".
            scnFileName = scnFileName.Trim() + ".scn";
            if (!String.IsNullOrEmpty(scnFileName))
            {
                if (File.Exists(Path.Combine("Scenarios", scnFileName)))
                {
                    var ivrConfig = new IvrConfiguration();
                    // The file is read through the "Scenarios\" string path, while existence was
                    // tested with Path.Combine.
                    ivrConfig = (IvrConfiguration)GlobalTypes.Configurations.IVR.Serializaton.DeserializeXmlToObj("Scenarios\\" + scnFileName);
                    // A null result means the XML could not be turned into an IvrConfiguration, so
                    // the scenario is refused.
                    if (ivrConfig == null)
                    {
                        TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " - couldn't desrialize!");
                        return false;
                    }

                    // For a TTS scenario the answer comes from the provider settings; only when no
                    // provider flag is set does control fall through to the wav check below.
                    if (ivrConfig.UseTTS)
                    {
                        // Without settings, the AWS keys are looked for in rootkey.csv instead.
                        if (settings == null)
                        {
                            if (File.Exists("rootkey.csv"))
                            {
                                string aKey = "", sKey = "";
                                using (StreamReader sr = new StreamReader("rootkey.csv", System.Text.Encoding.UTF8))
                                {
                                    // The first line is taken as the access key line and the
                                    // second as the secret key line; a file with fewer lines
                                    // leaves a null, which fails the emptiness test below.
                                    aKey = sr.ReadLine();
                                    sKey = sr.ReadLine();
                                }
                                if (!String.IsNullOrEmpty(aKey) && !String.IsNullOrEmpty(sKey))
                                {
                                    // A line carrying its prefix must have text after it:
                                    // "AWSAccessKeyId=" alone becomes an empty string and fails,
                                    // while a non-empty line without the prefix is accepted as is.
                                    if (aKey.StartsWith("AWSAccessKeyId=")) { if (String.IsNullOrEmpty(aKey.Replace("AWSAccessKeyId=", ""))) return false; }
                                    if (sKey.StartsWith("AWSSecretKey=")) { if (String.IsNullOrEmpty(sKey.Replace("AWSSecretKey=", ""))) return false; }
                                    return true;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        // AWS is tested before Google and Windows, so when several flags are set
                        // only the AWS keys decide the result.
                        if (settings.UseAwsTTS)
                        {
                            if (String.IsNullOrEmpty(settings.Akey) || String.IsNullOrEmpty(settings.Skey))
                            {
                                TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " uses Amazon TTS, but settings have not Akey or Skey!");
                                return false;
                            }
                            return true;
                        }
                        // Choosing Google TTS always makes the scenario unrunnable here.
                        if (settings.UseGoogleTTS)
                        {
                            return false;
                        }
                        if (settings.UseWinTTS)
                        {
                            return true;
                        }
                    }

                    // Only the first node of the first step is checked; backslashes are turned
                    // into the platform separator so Windows-style paths in the scenario also
                    // resolve elsewhere.
                    bool res = File.Exists(ivrConfig.steps[0].Nodes[0].MessageFile.Replace('\\', Path.DirectorySeparatorChar));
                    if (!res)
                    {
                        TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " uses wav file, that doesn't exists! ");
                    }
                    return res;
                }
                else
                {
                    // A missing scenario file is logged and refused.
                    TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " doesn't exists! ");
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Loads the named scenario and lists every problem found rather than stopping at the first
        /// one, except that a load failure or a failed TTS check ends the run with that single
        /// failure.
        /// </summary>
        public static List<WavFileFailure> CheckScenarioIsCorrect(string scnFileName, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            List<WavFileFailure> failures = new List<WavFileFailure>();
            // This initial value is never added; each failure is built fresh before it goes into
            // the list.
            WavFileFailure fail = new WavFileFailure();
            scnFileName = scnFileName.Trim() + ".scn";

            if (!String.IsNullOrEmpty(scnFileName))
            {
                if (File.Exists(Path.Combine("Scenarios", scnFileName)))
                {
                    var ivrConfig = new IvrConfiguration();
                    ivrConfig = (IvrConfiguration)GlobalTypes.Configurations.IVR.Serializaton.DeserializeXmlToObj("Scenarios\\" + scnFileName);
                    if (ivrConfig == null)
                    {
                        TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " - couldn't desrialize!");

                        // A scenario that cannot be deserialized is reported under its file name
                        // with IncorrectScnFileFormat.
                        fail = new WavFileFailure()
                        {
                            FileName = scnFileName,
                            FailureCode = FailureCodes.IncorrectScnFileFormat
                        };
                        failures.Add(fail);
                        return failures;
                    }

                    if (ivrConfig.UseTTS)
                    {
                        // When the scenario uses TTS, a failed provider check is returned alone
                        // and no wav files are examined.
                        fail = CheckAwsKeys(ivrConfig, scnFileName, settings);

                        if (fail.FailureCode != FailureCodes.NoError)
                        {
                            failures.Add(fail);
                            return failures;
                        }
                    }

                    // Every node of every step is visited; nodes that speak by TTS or have no
                    // message file are skipped.
                    foreach (IvrStepBase step in ivrConfig.steps)
                    {
                        foreach (IvrNodeBase node in step.Nodes)
                        {
                            if (!node.UseTTS && !String.IsNullOrEmpty(node.MessageFile))
                            {
                                // Existence is tested on the separator-converted path, while the
                                // format check below receives the path exactly as written in the
                                // scenario.
                                if (File.Exists(node.MessageFile.Replace('\\', Path.DirectorySeparatorChar)))
                                {
                                    if (!ivrConfig.CheckPcmFormat(node.MessageFile))
                                    {
                                        // A format failure carries the scenario file name, whereas
                                        // a missing-file failure carries the wav path itself.
                                        fail = new WavFileFailure()
                                        {
                                            FileName = scnFileName,
                                            FailureCode = FailureCodes.IncorrectWavFormat
                                        };
                                        failures.Add(fail);
                                    }
                                }
                                else
                                {
                                    fail = new WavFileFailure()
                                    {
                                        FileName = node.MessageFile,
                                        FailureCode = FailureCodes.WavFileNotExists
                                    };
                                    failures.Add(fail);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A missing scenario file gives a single ScnFileNotExists failure.
                    TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " doesn't exists! ");
                    fail = new WavFileFailure()
                    {
                        FileName = scnFileName,
                        FailureCode = FailureCodes.ScnFileNotExists
                    };
                    failures.Add(fail);
                    return failures;
                }
            }
            // An empty list here means the scenario passed all checks.
            return failures;
        }

        /// <summary>
        /// Same wav and TTS checks as CheckScenarioIsCorrect, but on an already loaded
        /// configuration: scnFileName is only a label with no extension added, and message paths
        /// are tested as written, without separator conversion.
        /// </summary>
        public static List<WavFileFailure> CheckIsIvrConfigCorrect(IvrConfiguration ivrConfig, string scnFileName, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            WavFileFailure fail = new WavFileFailure();
            List<WavFileFailure> failures = new List<WavFileFailure>();

            // A failed provider check is returned alone, before any node is examined.
            if (ivrConfig.UseTTS)
            {
                fail = CheckAwsKeys(ivrConfig, scnFileName, settings);

                if (fail.FailureCode != FailureCodes.NoError)
                {
                    failures.Add(fail);
                    return failures;
                }
            }

            foreach (IvrStepBase step in ivrConfig.steps)
            {
                foreach (IvrNodeBase node in step.Nodes)
                {
                    // Only non-TTS nodes with a message file are checked; TTS nodes are not
                    // validated here.
                    if (!node.UseTTS)
                    {
                        if (!String.IsNullOrEmpty(node.MessageFile))
                        {
                            if (File.Exists(node.MessageFile))
                            {
                                if (!ivrConfig.CheckPcmFormat(node.MessageFile))
                                {
                                    fail = new WavFileFailure()
                                    {
                                        FileName = scnFileName,
                                        FailureCode = FailureCodes.IncorrectWavFormat
                                    };
                                    failures.Add(fail);
                                }
                            }
                            else
                            {
                                fail = new WavFileFailure()
                                {
                                    FileName = node.MessageFile,
                                    FailureCode = FailureCodes.WavFileNotExists
                                };
                                failures.Add(fail);
                            }
                        }
                    }
                }
            }
            return failures;
        }

        /// <summary>
        /// Validates a loaded configuration and, beyond the wav checks, requires a TTS provider to
        /// be selected and each TTS node's language to appear in an enabled voice list.
        /// </summary>
        public static List<WavFileFailure> CheckScenarioIsCorrect2(IvrConfiguration ivrConfig, string scnFileName, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            List<WavFileFailure> failures = new List<WavFileFailure>();
            WavFileFailure fail = new WavFileFailure();
            // The extension is added to the label only, so failures name "main.scn" for an input
            // of "main".
            scnFileName = scnFileName.Trim() + ".scn";

            if (ivrConfig.UseTTS)
            {
                // With neither AWS nor Windows TTS selected a TTS scenario fails at once; Google
                // alone counts as not selected here.
                if (!settings.UseAwsTTS && !settings.UseWinTTS)
                {
                    fail = new WavFileFailure()
                    {
                        FileName = scnFileName,
                        FailureCode = FailureCodes.TTS_IsNotSelectedWhileScenarioUseTTS
                    };
                    failures.Add(fail);
                    return failures;
                }

                // The provider key check runs only after a provider is known to be selected.
                fail = CheckAwsKeys(ivrConfig, scnFileName, settings);

                if (fail.FailureCode != FailureCodes.NoError)
                {
                    failures.Add(fail);
                    return failures;
                }
            }

            foreach (IvrStepBase step in ivrConfig.steps)
            {
                foreach (IvrNodeBase node in step.Nodes)
                {
                    if (!node.UseTTS)
                    {
                        if (!String.IsNullOrEmpty(node.MessageFile))
                        {
                            // The file may be found by its own path or under "Sounds\", and its
                            // format is read from the path where it was found.
                            if ((File.Exists(node.MessageFile)) || (File.Exists("Sounds\\" + node.MessageFile)))
                            {
                                if (!ivrConfig.CheckPcmFormat(File.Exists(node.MessageFile) ? node.MessageFile : "Sounds\\" + node.MessageFile))
                                {
                                    fail = new WavFileFailure()
                                    {
                                        FileName = scnFileName,
                                        FailureCode = FailureCodes.IncorrectWavFormat
                                    };
                                    failures.Add(fail);
                                }
                            }
                            else
                            {
                                // A file found in neither place is reported by its path as written
                                // in the scenario.
                                fail = new WavFileFailure()
                                {
                                    FileName = node.MessageFile,
                                    FailureCode = FailureCodes.WavFileNotExists
                                };
                                failures.Add(fail);
                            }
                        }
                    }
                    else
                    {
                        // A TTS node passes when any voice of an enabled provider has a language
                        // code starting with the node's language: "en" matches "en-US" and
                        // "en-GB"; with both providers enabled, either list is enough.
                        bool exists = false;
                        if (settings.UseAwsTTS)
                        {
                            // The AWS voice list is consulted only when AWS TTS is selected.
                            foreach (VoiceProperties v in settings.AwsLangVoice.Values)
                            {
                                if (v.LanguageCode.StartsWith(node.language))
                                {
                                    exists = true; break;
                                }
                            }
                        }
                        if (settings.UseWinTTS)
                        {
                            foreach (VoiceProperties v in settings.WinLangVoice.Values)
                            {
                                // Windows voices with no language code are skipped.
                                if (v.LanguageCode != null && v.LanguageCode.StartsWith(node.language))
                                {
                                    exists = true; break;
                                }
                            }
                        }

                        // If no enabled list holds a matching voice, including when neither AWS
                        // nor Windows is enabled, the node is reported with its step's Name as
                        // BranchName and its NodeName as StepName.
                        if (!exists)
                        {
                            fail = new WavFileFailure()
                            {
                                FileName = node.MessageFile,
                                FailureCode = FailureCodes.NodeLanguageIsNotInVoiceList,
                                BranchName = step.Name,
                                StepName = node.NodeName
                            };
                            failures.Add(fail);
                        }
                    }
                }
            }
            return failures;
        }

        /// <summary>
        /// Same as CheckScenarioIsCorrect2 except for wav files: only existing files whose path
        /// begins with "TempWav\" or "Sounds\" have their format checked, and a missing file or one
        /// elsewhere produces no failure.
        /// </summary>
        public static List<WavFileFailure> CheckScenarioIsCorrect3(IvrConfiguration ivrConfig, string scnFileName, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            List<WavFileFailure> failures = new List<WavFileFailure>();
            WavFileFailure fail = new WavFileFailure();
            scnFileName = scnFileName.Trim() + ".scn";

            if (ivrConfig.UseTTS)
            {
                if (!settings.UseAwsTTS && !settings.UseWinTTS)
                {
                    fail = new WavFileFailure()
                    {
                        FileName = scnFileName,
                        FailureCode = FailureCodes.TTS_IsNotSelectedWhileScenarioUseTTS
                    };
                    failures.Add(fail);
                    return failures;
                }

                fail = CheckAwsKeys(ivrConfig, scnFileName, settings);

                if (fail.FailureCode != FailureCodes.NoError)
                {
                    failures.Add(fail);
                    return failures;
                }
            }

            foreach (IvrStepBase step in ivrConfig.steps)
            {
                foreach (IvrNodeBase node in step.Nodes)
                {
                    if (!node.UseTTS)
                    {
                        if (!String.IsNullOrEmpty(node.MessageFile))
                        {
                            // The prefix is matched in its backslash form, so a path written as
                            // "TempWav/x.wav" is not checked.
                            if ((File.Exists(node.MessageFile)) && node.MessageFile.StartsWith("TempWav\\"))
                            {
                                if (!ivrConfig.CheckPcmFormat(node.MessageFile))
                                {
                                    fail = new WavFileFailure()
                                    {
                                        FileName = scnFileName,
                                        FailureCode = FailureCodes.IncorrectWavFormat
                                    };
                                    failures.Add(fail);
                                }
                            }
                            // A path cannot begin with both prefixes, so each node adds at most
                            // one format failure.
                            if ((File.Exists(node.MessageFile)) && (node.MessageFile.StartsWith("Sounds\\")))
                            {
                                if (!ivrConfig.CheckPcmFormat(node.MessageFile))
                                {
                                    fail = new WavFileFailure()
                                    {
                                        FileName = scnFileName,
                                        FailureCode = FailureCodes.IncorrectWavFormat
                                    };
                                    failures.Add(fail);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Language matching follows the same prefix rule and provider selection as
                        // in CheckScenarioIsCorrect2.
                        bool exists = false;
                        if (settings.UseAwsTTS)
                        {
                            foreach (VoiceProperties v in settings.AwsLangVoice.Values)
                            {
                                if (v.LanguageCode.StartsWith(node.language))
                                {
                                    exists = true; break;
                                }
                            }
                        }
                        if (settings.UseWinTTS)
                        {
                            foreach (VoiceProperties v in settings.WinLangVoice.Values)
                            {
                                if (v.LanguageCode != null && v.LanguageCode.StartsWith(node.language))
                                {
                                    exists = true; break;
                                }
                            }
                        }

                        // Unmatched TTS nodes are reported by step Name and NodeName, one failure
                        // per node.
                        if (!exists)
                        {
                            fail = new WavFileFailure()
                            {
                                FileName = node.MessageFile,
                                FailureCode = FailureCodes.NodeLanguageIsNotInVoiceList,
                                BranchName = step.Name,
                                StepName = node.NodeName
                            };
                            failures.Add(fail);
                        }
                    }
                }
            }
            return failures;
        }

        /// <summary>
        /// Returns one WavFileFailure describing whether the TTS prerequisites are met, with
        /// NoError meaning they are; despite the name it also judges Google and Windows TTS.
        /// </summary>
        public static WavFileFailure CheckAwsKeys(IvrConfiguration ivrConfig, string scnFileName, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            WavFileFailure fail;
            // Without settings the keys come from rootkey.csv under the same rules as
            // CheckScenarioCanRun, giving AWS_KeysNotFound where that method returns false.
            if (settings == null)
            {
                if (File.Exists("rootkey.csv"))
                {
                    string aKey = "", sKey = "";
                    using (StreamReader sr = new StreamReader("rootkey.csv", System.Text.Encoding.UTF8))
                    {
                        aKey = sr.ReadLine();
                        sKey = sr.ReadLine();
                    }
                    if (!String.IsNullOrEmpty(aKey) && !String.IsNullOrEmpty(sKey))
                    {
                        if (aKey.StartsWith("AWSAccessKeyId=")) { if (String.IsNullOrEmpty(aKey.Replace("AWSAccessKeyId=", ""))) return new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.AWS_KeysNotFound }; }
                        if (sKey.StartsWith("AWSSecretKey=")) { if (String.IsNullOrEmpty(sKey.Replace("AWSSecretKey=", ""))) return new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.AWS_KeysNotFound }; }
                        fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.NoError };
                    }
                    else
                        fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.AWS_KeysNotFound };
                }
                else
                    fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.AWS_KeysNotFound };
            }
            else
            {
                // AWS takes precedence, so with both AWS and Windows enabled the Windows voice
                // list is not checked here.
                if (settings.UseAwsTTS)
                {
                    // Both keys must be non-empty; a missing one is also logged to the TCP
                    // console.
                    if (String.IsNullOrEmpty(settings.Akey) || String.IsNullOrEmpty(settings.Skey))
                    {
                        TcpConsole.TcpConsole.WriteLine("\r\n" + new string('-', 20) + " Scenario " + scnFileName + " uses Amazon TTS, but settings have not Akey or Skey!");
                        fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.AWS_KeysNotFound };
                    }
                    else
                        fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.NoError };
                }
                else
                    if (settings.UseGoogleTTS)
                {
                    // Google TTS is always reported as AWS_KeysNotFound.
                    fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.AWS_KeysNotFound }; ;
                }
                else
                    if (settings.UseWinTTS)
                {
                    // Windows TTS with an empty voice list gives VoicesNotSet before any node is
                    // looked at.
                    if (settings.WinLangVoice.Values == null || settings.WinLangVoice.Values.Count == 0)
                    {
                        fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.VoicesNotSet };
                    }
                    else
                    {
                        // Only TTS nodes of the first step are checked here, unlike the per-node
                        // loops in CheckScenarioIsCorrect2 and 3, which walk every step.
                        List<IvrNodeBase> nodes = ivrConfig.steps[0].Nodes.Where(n => n.UseTTS).ToList();
                        foreach (IvrNodeBase node in nodes)
                        {
                            // The language match uses the same prefix rule as the per-node checks.
                            // A voice with a null language code is skipped.
                            int cnt = settings.WinLangVoice.Values.Where(v => v.LanguageCode != null && v.LanguageCode.StartsWith(node.language)).Count();
                            if (cnt == 0)
                            {
                                // Here the location is given by NodePoint numbers rather than
                                // names, and only the first unmatched node is returned.
                                fail = new WavFileFailure()
                                {
                                    FileName = scnFileName,
                                    FailureCode = FailureCodes.NodeLanguageIsNotInVoiceList,
                                    BranchName = node.NodePoint.StepNumber.ToString(),
                                    StepName = node.NodePoint.NodeNumber.ToString()
                                };
                                return fail;
                            }
                        }
                        // Every first-step TTS node found at least one Windows voice.
                        fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.NoError };
                    }
                }
                else
                    fail = new WavFileFailure() { FileName = scnFileName, FailureCode = FailureCodes.NoError };
            }
            return fail;
        }

        /// <summary>
        /// Builds one line per failure in list order, each ended by "\r\n"; an empty list gives an
        /// empty string.
        /// </summary>
        public static string GetScenarioFailureDescription(List<WavFileFailure> failures)
        {
            string description = String.Empty;
            foreach (WavFileFailure fail in failures)
            {
                // A failure for "a.scn" with IncorrectWavFormat adds "a.scn Error:
                // IncorrectWavFormat".
                description = description + fail.FileName + " Error: " + fail.FailureCode.ToString() + "\r\n";
            }
            return description;
        }

        /// <summary>
        /// Loads the named scenario and returns the key sequence of the first action of the first
        /// node of the first step as a comma-separated string, or an empty string when any part of
        /// that chain is missing.
        /// </summary>
        public static string GetScenarioConfirmationButtons(string ivrConfigName)
        {
            string ret = String.Empty;
            // The name is given without extension; ".scn" is appended here.
            IvrConfiguration ivrConfig = (IvrConfiguration)GlobalTypes.Configurations.IVR.Serializaton.DeserializeXmlToObj("Scenarios\\" + ivrConfigName + ".scn");
            if (ivrConfig != null)
            {
                // Each level is checked for null or emptiness before indexing, so a scenario
                // without such an action yields "" rather than an error.
                if (ivrConfig.steps[0].Nodes != null)
                {
                    if (ivrConfig.steps[0].Nodes.Count > 0 && ivrConfig.steps[0].Nodes[0] != null)
                    {
                        if (ivrConfig.steps[0].Nodes[0].NodeActions != null && ivrConfig.steps[0].Nodes[0].NodeActions.Count > 0 && ivrConfig.steps[0].Nodes[0].NodeActions[0] != null)
                        {
                            if (ivrConfig.steps[0].Nodes[0].NodeActions[0].actionKeySequence != null && ivrConfig.steps[0].Nodes[0].NodeActions[0].actionKeySequence.Count > 0)
                            {
                                foreach (PhoneKey key in ivrConfig.steps[0].Nodes[0].NodeActions[0].actionKeySequence)
                                {
                                    // Each key is converted to its text form and followed by a
                                    // comma: keys converting to "1" and "2" give "1,2,".
                                    ret = ret + PhoneKeyConvertor.PhoneKeyToString(key) + ",";
                                }
                                // The trailing comma is removed, turning "1,2," into "1,2".
                                ret = ret.TrimEnd(new char[] { ',' });
                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
