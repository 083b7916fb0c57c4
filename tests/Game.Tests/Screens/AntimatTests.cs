/*
 * Checks that Antimat masks entries of its static word list: in chat only whole words are masked,
 * case ignored, while in names any occurrence inside a word is masked.
 */
using Client.Chat;
using Xunit;

namespace Game.Tests.Screens
{
    public class AntimatTests
    {
        [Fact]
        public void BannedWordsAreMaskedAsWordsInChatAndAnywhereInNames()
        {
            var antimat = new Antimat("***");
            Assert.Equal("a darn text", antimat.RemoveMat("a darn text"));
            Antimat.Words.Add("darn");
            try
            {
                Assert.Equal("a *** text, darnation", antimat.RemoveMat("a DARN text, darnation"));
                Assert.Equal("Mr***edKing", antimat.RemoveMat("MrDarnedKing", false));
            }
            finally
            {
                // Words is static, so clearing it keeps the added word out of other tests.
                Antimat.Words.Clear();
            }
        }
    }
}
