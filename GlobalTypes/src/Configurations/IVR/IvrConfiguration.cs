/*
 * Builds IVR scenario configurations. Each builder method puts nodes and their key-driven actions
 * into one step, wraps that step in a new IvrConfiguration, and marks the first node's point as
 * the start. Every builder except SetNew with doNotSerialize then saves the result as XML at
 * Scenarios\<name>.scn and returns it. The builders read and write ScenarioName, UseTTS, Language
 * and IsWavFormatCorrect on the instance they are called on, while the object they return is a
 * separate instance. Sound files are looked up by name in the Sounds folder of the working
 * directory, and ProcessSoundFile can convert them with ffmpeg.exe before a node refers to them.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace GlobalTypes.Configurations.IVR
{
    /// <summary>
    /// One scenario: its steps, the node it starts from, and the flags the builders below fill in.
    /// It is marked [Serializable] and has a parameterless constructor, and the builders save it
    /// through Serializaton.SerializeObjToXml.
    /// </summary>
    [Serializable]
    public class IvrConfiguration
    {
        /// <summary>
        /// Every builder in this class sets this to its first node's point, (0, 0) with
        /// PhoneKey.Zero, and sets the same point as the step's StepStartNodePoint.
        /// </summary>
        public IvrNodePoint startNodePoint;

        public string ScenarioName { get; set; }
        public bool UseTTS { get; set; }
        /// <summary>
        /// No builder here assigns this, so the configurations they return keep false.
        /// </summary>
        public bool IvrForIncoming { get; set; } = false;

        public string Language { get; set; }

        public List<IvrStepBase> steps { get; set; }
        /// <summary>
        /// The builders store this on the instance they are called on, not on the configuration
        /// they return.
        /// </summary>
        public bool IsWavFormatCorrect { get; set; }
        public bool IsDtmfRequired { get; set; }
        /// <summary>
        /// The parameterless constructor leaves this false, but the other constructor's
        /// isScenarioSimple parameter defaults to true.
        /// </summary>
        public bool IsScenarioSimple { get; set; } = false;

        /// <summary>
        /// Sets nothing and creates no folders, so steps stays null until it is assigned.
        /// </summary>
        public IvrConfiguration()
        {
        }

        /// <summary>
        /// steps ends up referring to the caller's list, so later changes to that list show here.
        /// The builders rely on the defaults: UseTTS false, Language "ru" and IsScenarioSimple
        /// true.
        /// </summary>
        public IvrConfiguration(List<IvrStepBase> _steps, bool useTTS = false, string language = "ru", bool isScenarioSimple = true)
        {
            steps = new List<IvrStepBase>();
            steps = _steps;
            UseTTS = useTTS;
            IsScenarioSimple = isScenarioSimple;
            Language = language;

            // Both folders are relative to the working directory. Creating them here means the
            // save to Scenarios\<name>.scn that follows every builder has a folder to write into.
            if (!Directory.Exists("Sounds"))
                Directory.CreateDirectory("Sounds");
            if (!Directory.Exists("Scenarios"))
                Directory.CreateDirectory("Scenarios");
        }

        /// <summary>
        /// Builds a fixed five-node demo scenario in one step and saves it under the current
        /// ScenarioName. An empty or null name becomes "Default", so the file is
        /// Scenarios\Default.scn.
        /// </summary>
        public IvrConfiguration SetDefault()
        {
            if (String.IsNullOrEmpty(ScenarioName))
                ScenarioName = "Default";

            // The entry node at (0, 0). The key sequences 0-1, 0-2 and 0-3 each give a first exit
            // point of (0, 1), (0, 2) and (0, 3), the points of the nodes built below, with
            // ContinueIVR as the first exit instruction.
            IvrNodeBase node0Impl = new IvrNodeBase(true, new IvrNodePoint(0, 0, PhoneKey.Zero),
                FilePath: "Sounds//node0.wav", TextToSpeech: "greetings",
                actions: new List<IvrAction>()
                {
                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Zero, PhoneKey.One},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                            new IvrNodePoint(0, 1, PhoneKey.Zero),
                            new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Zero, PhoneKey.Two},
                    IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 2, PhoneKey.Zero),
                            new IvrNodePoint(0, 1, PhoneKey.Zero),
                            new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Zero, PhoneKey.Three},
                    IvrActions.Continue, new ExitPointer(new IvrNodePoint(0, 3, PhoneKey.Zero),
                                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                                                         ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2)
                },
            "NODE0", true);

            // Node at (0, 1). Each of its single-key actions (1, 2 or 3) sends every exit back to
            // (0, 1).
            IvrNodeBase node1Impl = new IvrNodeBase(true, new IvrNodePoint(0, 1, PhoneKey.One),
                FilePath: "Sounds//node1.wav", TextToSpeech: "node1",
                actions: new List<IvrAction>()
                {
                    new IvrAction("node1.wav", new List<PhoneKey>() { PhoneKey.One},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node1.wav", new List<PhoneKey>() { PhoneKey.Two},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node1.wav", new List<PhoneKey>() { PhoneKey.Three},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2)
                },
            "NODE1", true);

            // Node at (0, 2). Its actions expect three-key sequences (2-2-1, 2-2-2, 2-2-3), and
            // each one leads back to (0, 1).
            IvrNodeBase node2Impl = new IvrNodeBase(true, new IvrNodePoint(0, 2, PhoneKey.Two),
                FilePath: "Sounds//node2.wav", TextToSpeech: "node2",
                actions: new List<IvrAction>()
                {
                    new IvrAction("node2.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.One},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node2.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.Two},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node2.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.Three},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.ContinueIVR, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2)
                },
            "NODE2", true);

            // Node at (0, 3). All three exit instructions of every action here are Cancel,
            // including the action with an empty key list.
            IvrNodeBase node3Impl = new IvrNodeBase(true, new IvrNodePoint(0, 3, PhoneKey.None),
                FilePath: "Sounds//callOperator.wav",
                TextToSpeech: "thanks", actions: new List<IvrAction>()
                {
                     new IvrAction("node0.wav", new List<PhoneKey>() { },
                         IvrActions.Continue,
                         new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                         PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.Two},
                         IvrActions.Continue,
                         new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                         PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.Three},
                         IvrActions.Continue,
                         new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                                         new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                         PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2)
                     }, "NODE_CALLOPERATOR", true);

            // Node at (0, 4). It is the only node in this scenario built with false as its first
            // argument. Its actions match node3's, so every exit instruction is Cancel.
            IvrNodeBase node4Impl = new IvrNodeBase(false, new IvrNodePoint(0, 4, PhoneKey.None),
                FilePath: "Sounds//thanks_ru.wav",
                TextToSpeech: "thanks",
                actions: new List<IvrAction>()
                {
                    new IvrAction("node0.wav", new List<PhoneKey>() { },
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.Two},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),

                    new IvrAction("node0.wav", new List<PhoneKey>() { PhoneKey.Two, PhoneKey.Two, PhoneKey.Three},
                        IvrActions.Continue,
                        new ExitPointer(new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                                        new IvrNodePoint(0, 1, PhoneKey.Zero),
                            ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                        PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2)
                },  "NODE_BYE", true);

            // All five nodes go into one step, so the scenario has no second step to move to.
            IvrStepBase step1 = new IvrStepBase("Greetings", 5000, 0, new List<IvrNodeBase>() {
                node0Impl, node1Impl, node2Impl, node3Impl, node4Impl});

            // The new instance gets its settings from the constructor defaults. This method does
            // not copy ScenarioName to it, so the returned object's name stays null even though
            // the file is named after this instance's name.
            IvrConfiguration configuration = new IvrConfiguration(new List<IvrStepBase>() { step1 });

            // The step and the configuration must both point at node0, because node0's point is
            // where the scenario starts.
            step1.StepStartNodePoint = node0Impl.NodePoint;
            configuration.startNodePoint = node0Impl.NodePoint;

            configuration.IsDtmfRequired = true;

            // The file name comes from this instance's ScenarioName, for example
            // Scenarios\Default.scn.
            Serializaton.SerializeObjToXml(configuration, "Scenarios\\" + ScenarioName + ".scn");

            return configuration;
        }

        /// <summary>
        /// Builds a one-node scenario that plays &lt;scenarioName&gt;.wav from Sounds and waits for
        /// confirmKey, which defaults to Star. phoneKeys only affects IsDtmfRequired here and adds
        /// no action.
        /// </summary>
        public IvrConfiguration SetNewDefault(string scenarioName = "default", PhoneKey confirmKey = PhoneKey.Star, List<PhoneKey> phoneKeys = null)
        {
            ScenarioName = scenarioName;
            // For example, "promo" gives "promo.wav" joined to the Sounds folder.
            string wavFileName = Path.Combine("Sounds", scenarioName + ".wav");
            // If the check fails and ffmpeg converts the file, wavFileName comes back as a bare
            // file name with no Sounds folder. In every other case it keeps the combined path, and
            // that value becomes the node's FilePath.
            ProcessSoundFile(ref wavFileName);
            string confSndName = Path.Combine("Sounds", "beep.wav");
            // One of the two confirmKey branches below always runs, so these values are always
            // replaced by 1000 and 5000 in this method.
            int sleepDuration = 80;
            int waitExitkeyTimeout = 100;

            List<IvrAction> actions = new List<IvrAction>();
            // With no confirm key, the action waits for the sequence {None}. Every exit
            // instruction is Cancel.
            if (confirmKey == PhoneKey.None)
            {
                IvrAction action = new IvrAction(wavFileName, new List<PhoneKey>() { confirmKey }, IvrActions.CheckSequence,
                    new ExitPointer(new IvrNodePoint(-1, -1, confirmKey), new IvrNodePoint(-1, -1, PhoneKey.None),
                    new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.Cancel, ExitInstructions.Cancel,
                    ExitInstructions.Cancel), PhoneKey.Hash);
                // Sets the sequence end key again, to the same Hash key already passed to the
                // constructor.
                action.sequenceEndKey = PhoneKey.Hash;
                actions.Add(action);
                sleepDuration = 1000;
                waitExitkeyTimeout = 5000;
            }
            // With a confirm key, the first exit instruction is CancelConfirmed, which is what
            // sets this branch apart from the one above.
            if (confirmKey != PhoneKey.None)
            {
                IvrAction action = new IvrAction(wavFileName, new List<PhoneKey>() { confirmKey }, IvrActions.CheckSequence,
                    new ExitPointer(new IvrNodePoint(-1, -1, confirmKey),
                        new IvrNodePoint(-1, -1, PhoneKey.None),
                        new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.CancelConfirmed,
                        ExitInstructions.Cancel, ExitInstructions.Cancel), PhoneKey.Hash);
                actions.Add(action);
                sleepDuration = 1000;
                waitExitkeyTimeout = 5000;
            }

            // The single node takes the wait and sleep values chosen above. Its own exit pointer
            // has (0, 2) as its second point, while every exit instruction is Cancel.
            IvrNodeBase step1 = new IvrNodeBase(true, new IvrNodePoint(0, 0, PhoneKey.Zero),
            FilePath: wavFileName, TextToSpeech: "no text to speech defined",
            actions: actions,
            description: "STEP 1", waitDtmfTimout: waitExitkeyTimeout, TimeWhileWaitForSounFileFinish: sleepDuration,
            exitPointer: new ExitPointer(new IvrNodePoint(-1, -1, PhoneKey.None),
                new IvrNodePoint(0, 2, PhoneKey.None),
                new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.Cancel, ExitInstructions.Cancel,
                ExitInstructions.Cancel));

            IvrStepBase step = new IvrStepBase("BRANCH 1", 4500, 0, new List<IvrNodeBase>() { step1 });

            IvrConfiguration configuration = new IvrConfiguration(new List<IvrStepBase>() { step });
            configuration.UseTTS = false;

            step.StepStartNodePoint = step1.NodePoint;
            configuration.startNodePoint = step1.NodePoint;
            // wavFileName is never empty here, so the PCM check always runs. It looks up the file
            // by name in Sounds, whatever folder wavFileName holds.
            IsWavFormatCorrect = !String.IsNullOrEmpty(wavFileName) ? CheckPcmFormat("Sounds\\" + Path.GetFileName(wavFileName)) : false;
            // For example, calling with confirmKey None and no phoneKeys gives false, while the
            // default Star gives true.
            configuration.IsDtmfRequired = ((phoneKeys != null && phoneKeys.Count > 0) || confirmKey != PhoneKey.None);
            configuration.IsScenarioSimple = true;
            // Saves to Scenarios\<scenarioName>.scn. The returned object's ScenarioName stays
            // unset.
            Serializaton.SerializeObjToXml(configuration, "Scenarios\\" + ScenarioName + ".scn");
            return configuration;
        }

        /// <summary>
        /// Builds a two-node queue-test scenario. Node0 plays an info prompt, and when confirmKey
        /// is pressed its exit leads to node1, which plays a confirmation. The prompts are either
        /// per-language sound files or text-to-speech strings, depending on this instance's UseTTS
        /// and Language.
        /// </summary>
        public IvrConfiguration CreateTestScenario(PhoneKey confirmKey)
        {
            // These placeholders stay in place when UseTTS is on but Language is not "ru", "en" or
            // "ro". Without TTS they are still passed as TextToSpeech.
            string infoText = "Ops! Text is absent!";
            string confirmText = "Ops.Text is absent!";

            string snd1 = "QueueTestSound.wav";
            string snd2 = "QueueTestConfirmSound.wav";

            // Without TTS the sound names get the language as a prefix. For example, "en" gives
            // enQueueTestSound.wav and enQueueTestConfirmSound.wav, while any other language keeps
            // the names unprefixed.
            if (!UseTTS)
            {
                if (Language == "ru") { snd1 = "ru" + snd1; snd2 = "ru" + snd2; }
                if (Language == "en") { snd1 = "en" + snd1; snd2 = "en" + snd2; }
                if (Language == "ro") { snd1 = "ro" + snd1; snd2 = "ro" + snd2; }
            }
            else
            {
                if (Language == "ru")
                {
                    // The request to press a key is appended only when a confirm key is given, so
                    // the PhoneKey.None version just announces the test call.
                    infoText = "Это тестовый звонок, для проверки работы очереди." + (confirmKey == PhoneKey.None ? "" : " Нажмите звездочку.");
                    confirmText = "Подтверждено";
                }
                if (Language == "en")
                {
                    infoText = "This is the queue test call." + (confirmKey == PhoneKey.None ? "" : "Please, press star.");
                    confirmText = "Confirmed";
                }
                if (Language == "ro")
                {
                    infoText = "Acesta este un apel de test, pentru a verifica funcționarea coadajului." + (confirmKey == PhoneKey.None ? "" : "Apăsați butonul steuța.");
                    confirmText = "Confirmat";
                }
            }

            // The scenario name, and so the saved file name, depends only on whether a confirm key
            // is given.
            ScenarioName = confirmKey == PhoneKey.None ? "QueueTestScenario" : "QueueTestConfirmScenario";

            // Node0 has one action on confirmKey, and its first exit points to (0, 1), which is
            // node1's point. In the positional arguments, 5000 and then 70 or 1000 take the same
            // slots that SetWavBased fills with its wait timeout and sleep duration, so a confirm
            // prompt gets the longer value.
            IvrNodeBase step1 = new IvrNodeBase(true, new IvrNodePoint(0, 0, PhoneKey.Zero),
            FilePath: "Sounds//" + snd1,
            TextToSpeech: infoText,
            actions: new List<IvrAction>()
            {
                new IvrAction(snd1, new List<PhoneKey>() { confirmKey}, IvrActions.Cancel, new ExitPointer(new IvrNodePoint(0, 1, confirmKey),
                                new IvrNodePoint(-1, -1, PhoneKey.Zero),
                                new IvrNodePoint(-1, -1, PhoneKey.Zero),
                    ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel),
                PhoneKey.Hash, null, "", 5000, 10, false, Males.m, 2),
            }, "NODE0", true, 5000, null, null, confirmKey == PhoneKey.None ? 70 : 1000, Language);

            // Node1 has no actions, so it only plays its sound or text and waits 200 for DTMF.
            IvrNodeBase step2 = new IvrNodeBase(true, new IvrNodePoint(0, 1, PhoneKey.None),
                FilePath: "Sounds//" + snd2,
                TextToSpeech: confirmText, actions: new List<IvrAction>(), description: "NODE1",
                waitDtmfTimout: 200, TimeWhileWaitForSounFileFinish: 1000, language: Language);

            // Both nodes go into the single "Test" step, with node0 first.
            IvrStepBase step1Impl = new IvrStepBase("Test", 4500, 0, new List<IvrNodeBase>() { step1, step2 });

            IvrConfiguration configuration = new IvrConfiguration(new List<IvrStepBase>() { step1Impl });
            // UseTTS is copied from this instance, but Language is not, so the returned object
            // keeps "ru". The nodes themselves carry this instance's Language.
            configuration.UseTTS = UseTTS;

            step1Impl.StepStartNodePoint = step1.NodePoint;
            configuration.startNodePoint = step1.NodePoint;

            // DTMF is required only when a confirm key is given, matching the choice of scenario
            // name above.
            configuration.IsDtmfRequired = confirmKey != PhoneKey.None;

            Serializaton.SerializeObjToXml(configuration, "Scenarios\\" + ScenarioName + ".scn");

            return configuration;
        }
        /// <summary>
        /// Builds a one-node scenario around an existing sound file and names the scenario after
        /// that file.
        /// </summary>
        public IvrConfiguration SetWavBased(string wavFileName, PhoneKey confirmKey,
                                            List<PhoneKey> phoneKeys = null)
        {
            // For example, "C:\in\hello.mp3" gives the scenario name "hello" and wavFile
            // "hello.mp3". The folder part is dropped, so the file must already be in Sounds.
            ScenarioName = Path.GetFileNameWithoutExtension(wavFileName);
            string wavFile = Path.GetFileName(wavFileName);
            // If conversion runs, wavFile becomes "hello.wav". Otherwise the original name is
            // kept.
            ProcessSoundFile(ref wavFile);
            int sleepDuration = 80;
            int waitExitkeyTimeout = 100;

            List<IvrAction> actions = new List<IvrAction>();

            // A non-null phoneKeys adds a sequence action even when the list is empty. An empty
            // list still leaves IsDtmfRequired false unless a confirm key is given.
            if (phoneKeys != null)
            {
                IvrAction action = new IvrAction(wavFile, phoneKeys, IvrActions.CheckSequence,
                    new ExitPointer(new IvrNodePoint(-1, -1, confirmKey), new IvrNodePoint(-1, -1, PhoneKey.None),
                    new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.CancelConfirmed, ExitInstructions.Cancel,
                    ExitInstructions.Cancel), PhoneKey.Hash);
                actions.Add(action);
                sleepDuration = 1000;
                waitExitkeyTimeout = 5000;
            }

            // This check is independent of the one above, so both actions can be added, in this
            // order. When neither is added, actions stays empty and the 80/100 defaults are kept.
            if (confirmKey != PhoneKey.None)
            {
                IvrAction action = new IvrAction(wavFile, new List<PhoneKey>() { confirmKey }, IvrActions.CheckSequence,
                    new ExitPointer(new IvrNodePoint(-1, -1, confirmKey),
                        new IvrNodePoint(-1, -1, PhoneKey.None),
                        new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.CancelConfirmed,
                        ExitInstructions.Cancel, ExitInstructions.Cancel),
                    PhoneKey.Hash);
                actions.Add(action);
                sleepDuration = 1000;
                waitExitkeyTimeout = 5000;
            }

            // Unlike the other builders, this node gets false as its first argument and a fixed
            // language of "en". Its own exit pointer uses (-1, -1) for all three points, and every
            // exit instruction is Cancel.
            IvrNodeBase step1 = new IvrNodeBase(false, new IvrNodePoint(0, 0, PhoneKey.Zero),
            FilePath: "Sounds\\" + Path.GetFileName(wavFile), TextToSpeech: "no text to speech defined",
            actions: actions,
            "NODE0", true, waitExitkeyTimeout, null, null, sleepDuration, "en",
            new ExitPointer(new IvrNodePoint(-1, -1, PhoneKey.None),
                new IvrNodePoint(-1, -1, PhoneKey.None),
                new IvrNodePoint(-1, -1, PhoneKey.None),
                ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel));

            IvrStepBase step1Impl = new IvrStepBase("Greetings", 4500, 0, new List<IvrNodeBase>() { step1 });

            IvrConfiguration configuration = new IvrConfiguration(new List<IvrStepBase>() { step1Impl });
            // This is the only builder that copies ScenarioName onto the returned configuration.
            configuration.ScenarioName = ScenarioName;
            configuration.UseTTS = false;

            step1Impl.StepStartNodePoint = step1.NodePoint;
            configuration.startNodePoint = step1.NodePoint;
            // The result goes to this instance, not to the returned configuration. An unconverted
            // file that is not in the expected format gives false here.
            IsWavFormatCorrect = CheckPcmFormat("Sounds\\" + Path.GetFileName(wavFile));
            // For example, phoneKeys {1, 2} with confirmKey None gives true, while an empty list
            // with None gives false.
            configuration.IsDtmfRequired = ((phoneKeys != null && phoneKeys.Count > 0) || confirmKey != PhoneKey.None);

            Serializaton.SerializeObjToXml(configuration, "Scenarios\\" + ScenarioName + ".scn");

            return configuration;
        }

        /// <summary>
        /// Builds a one-node scenario with no sound file, for a caller to fill in later.
        /// doNotSerialize returns it without writing any file.
        /// </summary>
        public IvrConfiguration SetNew(string scenarioName, PhoneKey confirmKey, List<PhoneKey> phoneKeys = null, bool doNotSerialize = false)
        {
            ScenarioName = scenarioName;
            // Because the file name is empty, the node's FilePath and its action's sound name are
            // both empty.
            string wavFile = string.Empty;
            int sleepDuration = 80;
            int waitExitkeyTimeout = 100;

            List<IvrAction> actions = new List<IvrAction>();
            // As in SetNewDefault, one of these two branches always runs, so the timings always
            // end up as 1000 and 5000.
            if (confirmKey == PhoneKey.None)
            {
                IvrAction action = new IvrAction(wavFile, new List<PhoneKey>() { confirmKey }, IvrActions.CheckSequence,
                    new ExitPointer(new IvrNodePoint(-1, -1, confirmKey), new IvrNodePoint(-1, -1, PhoneKey.None),
                    new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.Cancel, ExitInstructions.Cancel,
                    ExitInstructions.Cancel), PhoneKey.Hash);
                action.sequenceEndKey = PhoneKey.Hash;
                actions.Add(action);
                sleepDuration = 1000;
                waitExitkeyTimeout = 5000;
            }
            // Here a confirm key gives ContinueIVR as the first exit instruction, unlike the
            // CancelConfirmed used by SetNewDefault and SetWavBased.
            if (confirmKey != PhoneKey.None)
            {
                IvrAction action = new IvrAction(wavFile, new List<PhoneKey>() { confirmKey }, IvrActions.CheckSequence,
                    new ExitPointer(new IvrNodePoint(-1, -1, confirmKey),
                        new IvrNodePoint(-1, -1, PhoneKey.None),
                        new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.ContinueIVR,
                        ExitInstructions.Cancel, ExitInstructions.Cancel), PhoneKey.Hash);
                actions.Add(action);
                sleepDuration = 1000;
                waitExitkeyTimeout = 5000;
            }

            IvrNodeBase step1 = new IvrNodeBase(true, new IvrNodePoint(0, 0, PhoneKey.Zero),
            FilePath: wavFile, TextToSpeech: "no text to speech defined",
            actions: actions,
            description: "1. NEW STEP", waitDtmfTimout: waitExitkeyTimeout, TimeWhileWaitForSounFileFinish: sleepDuration,
            exitPointer: new ExitPointer(new IvrNodePoint(-1, -1, PhoneKey.None),
                new IvrNodePoint(-1, -1, PhoneKey.None),
                new IvrNodePoint(-1, -1, PhoneKey.None), ExitInstructions.Cancel, ExitInstructions.Cancel,
                ExitInstructions.Cancel));

            IvrStepBase step = new IvrStepBase("BRANCH 1", 4500, 0, new List<IvrNodeBase>() { step1 });

            IvrConfiguration configuration = new IvrConfiguration(new List<IvrStepBase>() { step });
            configuration.UseTTS = false;

            step.StepStartNodePoint = step1.NodePoint;
            configuration.startNodePoint = step1.NodePoint;
            // wavFile is always empty in this method, so this always stores false on this instance
            // and never opens a file.
            IsWavFormatCorrect = !String.IsNullOrEmpty(wavFile) ? CheckPcmFormat("Sounds\\" + Path.GetFileName(wavFile)) : false;
            configuration.IsDtmfRequired = ((phoneKeys != null && phoneKeys.Count > 0) || confirmKey != PhoneKey.None);
            // When doNotSerialize is true, nothing is written and the folders created by the
            // constructor stay as they are.
            if (!doNotSerialize)
            {
                Serializaton.SerializeObjToXml(configuration, "Scenarios\\" + ScenarioName + ".scn");
            }
            return configuration;
        }

        /// <summary>
        /// Reads the first 44 characters through a StreamReader and compares three byte pairs at
        /// fixed offsets (24–25, 34–35, 22–23). It returns false at the first mismatch and true
        /// only if all three match.
        /// </summary>
        public bool CheckPcmFormatOld(string fileName)
        {
            using (StreamReader streamReader = new StreamReader(fileName))
            {
                char[] fileHeader = new char[44];

                // If the file is too short to reach offset 24, the unread chars stay zero and the
                // first comparison returns false. Convert.ToByte throws OverflowException for any
                // char above 255.
                streamReader.Read(fileHeader, 0, 44);

                if (Convert.ToByte(fileHeader[24]) != 0x40 || Convert.ToByte(fileHeader[25]) != 0x1F)
                {
                    return false;
                }

                if (Convert.ToByte(fileHeader[34]) != 0x10 || Convert.ToByte(fileHeader[35]) != 0x00)
                {
                    return false;
                }

                if (Convert.ToByte(fileHeader[22]) != 0x01 || Convert.ToByte(fileHeader[23]) != 0x00)
                {
                    return false;
                }

                return true;
            }
        } 

        /// <summary>
        /// Returns whatever WavFile.readData reports for the file. The decoded audio arrays it
        /// fills are thrown away, so this serves only as a yes-or-no format check.
        /// </summary>
        public bool CheckPcmFormat(string fileName)
        {
            double[] audio = null, sampleAudio = null;
            WavFile wf = new WavFile(fileName);
            return wf.readData(ref audio, ref sampleAudio);
        }

        /// <summary>
        /// Проверяет формат звукового файла и при необходимости пытается конвертировать его с помощью ffmpeg
        /// </summary>
        public void ProcessSoundFile(ref string WavFileName)
        {
            if (!CheckPcmFormat("Sounds\\" + Path.GetFileName(WavFileName)))
            {
                // Conversion needs both the registration setting and an ffmpeg.exe in the working
                // directory. Without either, a file in the wrong format is kept as it is and
                // WavFileName does not change.
                if (AppData.RegistrationData.ConvertSoundByFfmpeg && File.Exists("ffmpeg.exe"))
                {
                    string wav = "Sounds\\" + Path.GetFileName(WavFileName);
                    // A ".wav" source has the same name as the output. It is renamed with a
                    // leading underscore first, so ffmpeg reads "Sounds\_x.wav" and writes
                    // "Sounds\x.wav" instead of reading and writing the same file. The check
                    // ignores case, so ".WAV" is renamed too.
                    try
                    {
                        if (string.Equals(Path.GetExtension(WavFileName), ".wav", StringComparison.OrdinalIgnoreCase))
                        {
                            File.Move("Sounds\\" + Path.GetFileName(WavFileName), "Sounds\\_" + Path.GetFileName(WavFileName));
                            wav = "Sounds\\_" + Path.GetFileName(WavFileName);
                        }

                        using (Process myProcess = new Process())
                        {
                            myProcess.StartInfo.FileName = "ffmpeg.exe";
                            // The output is always Sounds\<name>.wav, converted to one channel,
                            // 16-bit little-endian PCM at 8000 Hz. -y lets it overwrite the file.
                            // For example, "talk.mp3" is read from Sounds\talk.mp3 and written to
                            // Sounds\talk.wav.
                            myProcess.StartInfo.Arguments = "-i \"" + wav + "\" -ac 1 -acodec pcm_s16le -ar 8000  -y \"Sounds\\" + Path.GetFileName(WavFileName).Replace(Path.GetExtension(WavFileName), ".wav") + "\"";
                            myProcess.StartInfo.WindowStyle =
                                ProcessWindowStyle.Hidden;
                            myProcess.Start();
                            // Waits at most 10000 ms. The method carries on whether or not ffmpeg
                            // has exited by then.
                            myProcess.WaitForExit(10000);
                        }
                        // The caller's name becomes a bare file name with a .wav extension, such
                        // as "talk.wav", with no Sounds folder.
                        WavFileName = Path.GetFileName(WavFileName).Replace(Path.GetExtension(WavFileName), ".wav");
                        // Both the source and the converted file get the current UTC time as their
                        // last-write time.
                        File.SetLastWriteTimeUtc(wav, DateTime.UtcNow);
                        File.SetLastWriteTimeUtc("Sounds\\" + WavFileName, DateTime.UtcNow);
                        Console.WriteLine("ffmpeg convertion successful!");
                    }
                    catch (Exception)
                    {
                        // Any exception in this block is only written to the console, and
                        // WavFileName keeps its old value. A ".wav" source may already have been
                        // moved to its "_" name by then.
                        Console.WriteLine("ffmpeg convertion failed!");
                    }
                }
            }
        }
    }
}
