/*
 * Plays a PlayVariable action through CombineVariableMessages, then checks the single WAV it
 * writes to the action's VariableMemoryStream. Play builds a node with one action whose
 * ActionVariable "%1" is the prefix of the variables string, and requires an empty
 * wavCombineResult. AssertWav reads the 44-byte header field by field and requires the data length
 * to equal the prompt count times PromptBytes, so the tests count the joined prompts from the
 * stream's size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GlobalTypes.IVR;
using Xunit;

namespace Combiners.Tests
{
    // A node's PlayVariable action as the IVR plays it: CombineVariableMessages picks the combiner
    // loaded by name (AssemblyLoader, ????Combiner.dll) and joins the digit prompts of WavNumbers/<lang>.
    public class VariableMessageTests
    {
        // Each placeholder prompt holds 800 samples of 16-bit silence.
        private const int PromptBytes = 1600;

        public VariableMessageTests()
        {
            Startup.Run();
        }

        /// <summary>
        /// The variables string begins with the action's variable name "%1" and then gives the
        /// value, as in "%1N21"; the returned action carries the combined stream and the file name.
        /// </summary>
        private static IvrAction Play(string language, string variables, Males male = Males.m)
        {
            var action = new IvrAction { actionType = IvrActions.PlayVariable, ActionVariable = "%1", UseTts = false, VariableMale = male };
            var node = new IvrNodeBase { NodeName = "testNode", language = language, NodeActions = new List<IvrAction> { action } };
            var combined = new CombineVariableMessages(node, variables, null, null);
            Assert.Equal(string.Empty, combined.wavCombineResult);
            return action;
        }

        /// <summary>
        /// Worked size for two prompts: 44 + 2 × 1600 = 3244 bytes in total, a RIFF size field of
        /// 3236 (total less 8) and a data size of 3200.
        /// </summary>
        private static void AssertWav(MemoryStream wav, int prompts)
        {
            // Reads from a copy made by ToArray, so the action's own stream keeps its position.
            var reader = new BinaryReader(new MemoryStream(wav.ToArray()));
            Assert.Equal(44 + prompts * PromptBytes, (int)wav.Length);
            Assert.Equal("RIFF", new string(reader.ReadChars(4)));
            Assert.Equal((int)wav.Length - 8, reader.ReadInt32());
            Assert.Equal("WAVEfmt ", new string(reader.ReadChars(8)));
            // The fmt chunk's size field is read only to move past it and is not checked.
            reader.ReadInt32();
            Assert.Equal(1, reader.ReadInt16());     // PCM
            Assert.Equal(1, reader.ReadInt16());     // mono
            Assert.Equal(8000, reader.ReadInt32());
            // The byte rate is 8000 samples × 2 bytes = 16000, and the block align is 2, which
            // matches mono 16-bit audio.
            Assert.Equal(16000, reader.ReadInt32());
            Assert.Equal(2, reader.ReadInt16());
            Assert.Equal(16, reader.ReadInt16());
            Assert.Equal("data", new string(reader.ReadChars(4)));
            Assert.Equal(prompts * PromptBytes, reader.ReadInt32());
        }

        [Fact]
        public void EnglishNumberIsCombinedIntoOneWav()
        {
            // In English, 21 is "20.wav 1.wav", so two prompts are expected; the file name must
            // start with the folder, then the node name and a dash.
            IvrAction action = Play("en", "%1N21");
            Assert.StartsWith("VairiabelFiles" + Path.DirectorySeparatorChar + "testNode-", action.messFileName);
            AssertWav(action.VariableMemoryStream, 2);
        }

        [Fact]
        public void RussianNumberIsCombinedIntoOneWav()
        {
            // The Russian female 2105 must give exactly four prompts.
            IvrAction action = Play("ru", "%1N2105", Males.f);
            AssertWav(action.VariableMemoryStream, 4);
        }

        [Fact]
        public void TimeIsCombinedFromHourAndMinute()
        {
            // 14:05 must give two prompts in all, which fits one for the hour and one for the
            // minute.
            AssertWav(Play("en", "%1T14:05").VariableMemoryStream, 2);
        }
    }
}
