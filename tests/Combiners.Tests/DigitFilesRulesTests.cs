/*
 * Checks which prompt file names the combiners pick, in play order, when a number is spoken in
 * English or Russian. Each case builds a PlayVariable action and runs AssemblySound with justCheck
 * set. It then compares the space-separated wavCombineResult with the expected list.
 */
using System;
using GlobalTypes.IVR;
using Xunit;

namespace Combiners.Tests
{
    // The words a number is spoken in, as the ordered digit prompts each combiner picks (checked
    // only, as the IVR checks a variable before playing it).
    public class DigitFilesRulesTests
    {
        /// <summary>
        /// Startup.Run has an empty body, but calling it makes Startup's static constructor run
        /// once before the first test; that constructor sets the working directory and creates the
        /// AssemblyLoader.
        /// </summary>
        public DigitFilesRulesTests()
        {
            Startup.Run();
        }

        /// <summary>
        /// Builds a PlayVariable action with TTS off and the given gender, so the result is a list
        /// of wav names; the default Males.m matters only where a language changes its forms.
        /// </summary>
        private static string Files(string language, string variable, Males male = Males.m)
        {
            var action = new IvrAction { actionType = IvrActions.PlayVariable, UseTts = false, VariableMale = male };
            var getter = new DynamicDataGetter();
            getter.AssemblySound(action, "testNode", variable, language, justCheck: true);
            return getter.wavCombineResult;
        }

        /// <summary>
        /// In English, 105 becomes three prompts (1, hundred, 5), a minus sign is its own leading
        /// entry, and "N" with no digits gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("N0", "0.wav")]
        [InlineData("N21", "20.wav 1.wav")]
        [InlineData("N105", "1.wav hundred.wav 5.wav")]
        [InlineData("N1000000", "1.wav million.wav")]
        [InlineData("N-7", "NF-Minus 7.wav")]
        [InlineData("N", "")]
        public void English(string variable, string files)
        {
            Assert.Equal(files, Files("en", variable));
        }

        /// <summary>
        /// In Russian, 105 is two prompts ("100.wav 5.wav"), and the gender picks the form of 1:
        /// "1f.wav" for Males.f, and "1m.wav" at the end of 21 for Males.m.
        /// </summary>
        [Theory]
        [InlineData("N0", Males.m, "0.wav")]
        [InlineData("N1", Males.f, "1f.wav")]
        [InlineData("N21", Males.m, "20.wav 1m.wav")]
        [InlineData("N105", Males.m, "100.wav 5.wav")]
        [InlineData("N2000", Males.m, "2f.wav 1000p2.wav")]
        [InlineData("N11000", Males.m, "11.wav 1000p5.wav")]
        [InlineData("N10000000", Males.m, "10.wav 1000000p5.wav")]
        [InlineData("N-7", Males.m, "NF-минус 7.wav")]
        public void Russian(string variable, Males male, string files)
        {
            Assert.Equal(files, Files("ru", variable, male));
        }
    }
}
