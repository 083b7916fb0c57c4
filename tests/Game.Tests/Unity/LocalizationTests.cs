using System;
using Unity.Localization;
using Xunit;

namespace Game.Tests.Unity
{
    public class LocalizationTests
    {
        [Fact]
        public void LangReadsTheShippedVocabularyAndTimesAreWrittenWithItsUnits()
        {
            Assert.Equal("en", Lang.Instance.Language);
            Assert.Equal("2h 5m ago", new TimeSpan(2, 5, 30).ToUIString_Ago());
            // at most two units unless detailed; a part second counts as a whole one
            Assert.Equal("1m 05s", new TimeSpan(0, 0, 1, 4, 200).ToUiString());
            Assert.Equal("3d 0m 07s", new TimeSpan(3, 0, 0, 7).ToUiString(null, true));
        }
    }
}
