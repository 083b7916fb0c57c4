using System;
using Unity.Localization;
using UnityEngine;
using Xunit;

namespace Game.Tests.Unity
{
    public class LocalizationTests
    {
        [Fact]
        public void LangReadsTheVocabularyAndTimesAreWrittenWithItsUnits()
        {
            Resources.Register("lang/lang", new TextAsset("{\"default\": \"en\", \"known\": {\"en\": \"English\"}}"));
            Resources.Register("lang/lang_en", new TextAsset(
                "Time.Days: d\nTime.Hours: h\nTime.Minutes: m\nTime.Seconds: s\nShop.Shield: Shield for {0}\n"));

            Assert.Equal("en", Lang.Instance.Language);
            Assert.Equal("Shield for 2h 5m", "Shop.Shield".Lang(new TimeSpan(2, 5, 30).ToUiString()));
            // at most two units unless detailed; a part second counts as a whole one
            Assert.Equal("1m 05s", new TimeSpan(0, 0, 1, 4, 200).ToUiString());
            Assert.Equal("3d 0m 07s", new TimeSpan(3, 0, 0, 7).ToUiString(null, true));
        }
    }
}
