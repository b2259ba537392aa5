using System.Threading.Tasks;
using WelsaLin.Com.Q2A.Utilities;
using Xunit;

namespace WelsaLin.Com.Tests
{
    public class TransTests
    {
        /// <summary>Run on the main thread, as the app's page runs it, so a running app's use of the
        /// shared cache does not come in between.</summary>
        static Task<string> Literate(string word, bool yieldProc = false) => Host.Run(async () =>
        {
            await Trans.Instance.Literate(word, yieldProc);
            return Trans.Instance.WordCache[word.ToLower()];
        });

        [Theory]
        [InlineData("nama", "ነመ")]          // plain: short a is the first order
        [InlineData("bishaan", "ቢሻን")]      // digraph sh, long aa the fourth order, bare n the sixth
        [InlineData("dhugaa", "ዹጋ")]        // dh is DDA
        [InlineData("beekumsa", "ቤኩምሰ")]    // long ee written once
        [InlineData("dubbii", "ዱቢ")]        // geminate written once
        [InlineData("haddhaa", "ሀዻ")]       // geminate digraph
        [InlineData("ba'e", "በኤ")]          // glottal
        [InlineData("OROMOO", "ኦሮሞ")]       // initial vowel, upper case
        public async Task Literate_WritesEachKindOfSyllable(string word, string ethiopic)
        {
            Assert.Equal(ethiopic, await Literate(word));
        }

        [Theory]
        [InlineData("deemi?", "ዴሚ፧")]
        [InlineData("2ffaa,", "2ፋ፣")]
        public async Task Literate_WritesPunctuationAndDigits(string word, string ethiopic)
        {
            Assert.Equal(ethiopic, await Literate(word));
        }

        [Fact]
        public async Task Literate_PassesUnknownCharactersAndQuotesThrough()
        {
            Assert.Equal("'ኮፍé!'", await Literate("'kofé!'", true));
        }

        [Fact]
        public void LetterByLetter_GivesEachCharacterAlone()
        {
            Assert.Equal("ብኤ፣\"", Trans.Instance.LiteralDictionary["B"] + Trans.Instance.LiteralDictionary["e"] + Trans.Instance.LiteralDictionary[","] + Trans.Instance.LiteralDictionary["\""]);
            Assert.Equal("7፧", Trans.Instance.GraphemeDictionary["7"] + Trans.Instance.GraphemeDictionary["?"]);
        }
    }
}
