/*
 * Exercises the IVR scenario helpers against files in a temporary WorkDir: a default scenario is
 * saved to Scenarios, then listed, reloaded and checked against the Sounds folder. Other tests
 * cover putting an item's variable into a play action, joining digit prompts from WavNumbers into
 * one in-memory wave, checking typed variable strings and printing phone keys. Relative paths such
 * as Path.Combine("Scenarios", ...) resolve inside the WorkDir because WorkDir sets the current
 * directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using NAudio.Wave;
using Xunit;
using ScenarioHelpers = GlobalTypes.Configurations.Helpers;

namespace GlobalTypes.Tests
{
    public class ScenarioTests
    {
        [Fact]
        public void ScenarioIsSavedListedLoadedAndChecked()
        {
            using (var dir = new WorkDir())
            {
                // WorkDir.Wav writes the prompt as an 8000 Hz, 16-bit mono tone; the scenario
                // "promo" is expected to use Sounds/promo.wav.
                dir.Wav(Path.Combine("Sounds", "promo.wav"));
                var builder = new IvrConfiguration();
                builder.SetNewDefault("promo", PhoneKey.Five);
                Assert.True(builder.IsWavFormatCorrect);

                Assert.Contains("promo", IvrScenarios.GetScenariosList(dir.File("Scenarios")));
                // This first load reads the file while nothing else holds it. The second load,
                // below, runs while a FileStream opened with FileShare.Read is still open, so it
                // passes only if the deserializer asks for read access with read sharing.
                var loaded = (IvrConfiguration)Serializaton.DeserializeXmlToObj(Path.Combine("Scenarios", "promo.scn"));
                // Two calls starting at once load it at the same time.
                using (new FileStream(Path.Combine("Scenarios", "promo.scn"), FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.NotNull(Serializaton.DeserializeXmlToObj(Path.Combine("Scenarios", "promo.scn")));
                // Single() fails the test unless the default scenario has exactly one step, that
                // step has one node, and that node has one action.
                IvrNodeBase node = loaded.steps.Single().Nodes.Single();
                IvrAction action = node.NodeActions.Single();
                Assert.Equal(IvrActions.CheckSequence, action.actionType);
                Assert.Equal(new List<PhoneKey> { PhoneKey.Five }, action.actionKeySequence);
                Assert.Equal(ExitInstructions.CancelConfirmed, action.exitPointer.SuccessExitInstruction);
                // The node's timer exit is expected to point to node 2.
                Assert.Equal(2, node.NodeExitPointers.OnTimerPoint.NodeNumber);
                // The confirmation buttons come back as text: the PhoneKey.Five given to
                // SetNewDefault is expected as "5".
                Assert.Equal("5", ScenarioHelpers.GetScenarioConfirmationButtons("promo"));

                // An empty list means no failure was found. After the wave is deleted, exactly one
                // failure is expected; a scenario name with no .scn file gives ScnFileNotExists.
                Assert.Empty(ScenarioHelpers.CheckScenarioIsCorrect("promo", new Settings()));
                File.Delete(dir.File(Path.Combine("Sounds", "promo.wav")));
                Assert.Equal(FailureCodes.WavFileNotExists, ScenarioHelpers.CheckScenarioIsCorrect("promo", new Settings()).Single().FailureCode);
                Assert.Equal(FailureCodes.ScnFileNotExists, ScenarioHelpers.CheckScenarioIsCorrect("other", new Settings()).Single().FailureCode);
            }
        }

        [Fact]
        public void SoundInAnotherFormatFailsTheScenarioCheck()
        {
            using (var dir = new WorkDir())
            {
                // The same tone at 16000 Hz instead of the default 8000 Hz is expected to be
                // rejected with IncorrectWavFormat.
                dir.Wav(Path.Combine("Sounds", "wide.wav"), sampleRate: 16000);
                new IvrConfiguration().SetNewDefault("wide", PhoneKey.None);
                Assert.Equal(FailureCodes.IncorrectWavFormat, ScenarioHelpers.CheckScenarioIsCorrect("wide", new Settings()).Single().FailureCode);
            }
        }

        [Fact]
        public void VariableOfTheItemIsSpokenByTheAction()
        {
            using (new WorkDir())
            {
                new AssemblyLoader();
                var action = new IvrAction("", new List<PhoneKey>(), IvrActions.PlayVariable,
                    new ExitPointer(), PhoneKey.Hash, null, "%2", useTts: true);
                var node = new IvrNodeBase(false, new IvrNodePoint(0, 0, PhoneKey.None), "", "", new List<IvrAction> { action }, "0.Sum");

                // The action is set to "%2", and the variable string carries "%2N125", so the text
                // prepared for TTS is expected to be "125", without the "%2" prefix and the N
                // after it.
                new CombineVariableMessages(node, "%1SHello%2N125%3D2031-01-02", null, null);
                Assert.Equal("125", action.messTtsText);
            }
        }

        [Fact]
        public void DigitPromptsAreJoinedIntoOneWave()
        {
            using (var dir = new WorkDir())
            {
                dir.Wav(Path.Combine("WavNumbers", "1.wav"), seconds: 0.1);
                dir.Wav(Path.Combine("WavNumbers", "2.wav"), seconds: 0.25);
                using (var assembler = new WavInMemoryAssembler("1.wav 2.wav 7.wav", "WavNumbers"))
                {
                    assembler.ms.Position = 0;
                    byte[] bytes = assembler.ms.ToArray();
                    // In a WAV file the four bytes at offset 4 hold the RIFF chunk size: the whole
                    // length minus the 8 bytes of the "RIFF" tag and the size field itself. The
                    // check shows the header matches the joined length.
                    Assert.Equal(bytes.Length - 8, System.BitConverter.ToInt32(bytes, 4));   // RIFF size
                    using (var reader = new WaveFileReader(new MemoryStream(bytes)))
                    {
                        Assert.Equal(8000, reader.WaveFormat.SampleRate);
                        // 1.wav lasts 0.1 s and 2.wav lasts 0.25 s at 8000 Hz. That makes 800 +
                        // 2000 samples of 2 bytes each, so 5600 bytes of data are expected.
                        Assert.Equal((800 + 2000) * 2, reader.Length);                        // 7.wav is missing
                    }
                }
            }
        }

        [Fact]
        public void VariableFormatsAreChecked()
        {
            // Five variables share one string, each "%index" followed by a letter and a value. The
            // result has one line per variable, split on CRLF, and a line is empty where the value
            // passed. Here 12.5 passes as N, "x$EUR" fails as M, a 2001 date is rejected as
            // earlier than the current year, 25:99 fails as T, and "free" passes as S.
            string result = VarFormatChecker.CheckVariableFormat("%1N12.5%2Mx$EUR%3D2001-01-01%4T25:99%5Sfree");
            Assert.Equal(new[] { "", "M_Error", "D_Error: Year is less than current!", "T_Error", "" },
                result.Split(new[] { "\r\n" }, System.StringSplitOptions.None).Take(5));
            // With a space where the letter should be, the checker is expected to return one
            // message rather than per-line results.
            Assert.Equal("Var Type not defined", VarFormatChecker.CheckVariableFormat("%1 12"));
        }

        [Fact]
        public void PhoneKeysAreShownAsDialled()
        {
            // PhoneKey.None adds no entry, so six keys give five space-separated symbols.
            Assert.Equal("1 * # 0 D", PhoneKeyConvertor.GetKeysString(new List<PhoneKey> { PhoneKey.One, PhoneKey.Star, PhoneKey.Hash, PhoneKey.Zero, PhoneKey.D, PhoneKey.None }));
            // numeric_asterisk is expected to print the same "*" as PhoneKey.Star.
            Assert.Equal("*", PhoneKeyConvertor.PhoneKeyToString(PhoneKey.numeric_asterisk));
        }
    }
}
