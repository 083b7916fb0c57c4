/*
 * Serializable settings for one environment: the three track names that
 * AudioEngine.PlayEnvironmentMusic turns into streaming URLs, plus volume bounds.
 */
using System;

namespace Unity.Sounds {
    [Serializable]
    public class EnvironmentSoundsPreset {
        public string SkySoundPath;
        public string LandSoundPath;
        public string EnvironmentMusicPath;

        public float MinSkySoundVolume;
        public float MaxSkySoundVolume;
        public float MinLandSoundVolume;
        public float MaxLandSoundVolume;
        public float EnvironmentVolume;

        public float MinEffectsVolume;
        public float MaxEffectsVolume;

        /// <summary>
        /// Sky defaults to its maximum volume, land to its minimum.
        /// </summary>
        public float DefaultSkySoundVolume {
            get { return MaxSkySoundVolume; }
        }

        public float DefaultLandSoundVolume {
            get { return MinLandSoundVolume; }
        }

    }
}
