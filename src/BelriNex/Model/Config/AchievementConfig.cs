/*
 * Config item holding achievement levels in a jagged array, registered under
 * ConfigItemId.Achievement with its own sign and a ConfigSerialization.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class AchievementConfig : ConfigItem
    {
        public const uint Sign = 0x13CF0005;

        public AchievementLevel[][] Achievements;

        public AchievementConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) :
            base(logFactory, ConfigItemId.Achievement, Sign, new ConfigSerialization<AchievementConfig>(ioProvider))
        {
        }
    }
}
