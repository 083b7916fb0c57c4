/*
 * Parses a small language text into key/value pairs, then looks keys up through a vocabulary and
 * renders text through a translator that falls back to its default language.
 */
using System.Linq;
using Common.Localization;
using Common.Nexus;
using Xunit;

namespace Game.Tests.Localization
{
    public class LangReaderTests
    {
        /// <summary>
        /// The sample covers a comment line, a CRLF line end, spaces around the colon, a backslash
        /// that carries the value onto the next line, and a line with no colon that is dropped.
        /// </summary>
        private const string Text = "# comment\r\nui.ok: OK\nui.back :  Back\nmulti: one\\\ntwo\nbroken line\n";

        [Fact]
        public void ReadsKeysValuesAndContinuedLines()
        {
            var pairs = new LangReader(LogMaker.Console, Text).ToList();
            Assert.Equal(new[] { "ui.ok", "ui.back", "multi" }, pairs.Select(p => p.Key));
            Assert.Equal(new[] { "OK", "Back", "one\ntwo" }, pairs.Select(p => p.Value));
        }

        [Fact]
        public void VocabularyFindsKeysByFullNameAndByPrefix()
        {
            var vocabulary = new Vocabulary(LogMaker.Console, new LangReader(null, Text), "en");
            string value;
            Assert.True(vocabulary.GetKey("ui", "back", out value));
            Assert.Equal("Back", value);
            Assert.Equal(new[] { "ui.ok", "ui.back" }, vocabulary.AllWithPrefix("ui"));
            // An unknown key gives false and sets the out value to null.
            Assert.False(vocabulary.GetKey("ui.none", out value, true));
            Assert.Null(value);

            var translator = new Translator(LogMaker.Console);
            translator.Add("en", vocabulary, true);
            // There is no "de" vocabulary, so rendering uses the "en" one that was added with
            // true. Each bracketed argument is looked up as a key before it is put into the
            // format.
            Assert.Equal("OK / Back", translator.Render("de", "{0} / {1}", "[ui.ok]", "[ui.back]"));
        }
    }
}
