/*
 * Unity component holding the four audio collections and the environment presets for each scene.
 * Enumerating it yields the collections in the fixed order Ui, Units, Explosions, Engines, which
 * is how SoundManager broadcasts sound-set changes. CopyValues copies each collection from the
 * matching one on another instance.
 */
using System.Collections;
using System.Collections.Generic;
using BelriNex.Unity.Game.Audio;
using Unity.Sounds;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class AudioLinks : MonoBehaviour, IEnumerable<IAudioCollection>
    {
        public bool ReloadOnPlay;
        public AudioUiCollection Ui;
        public AudioUnitCollection Units;
        public AudioExplosionCollection Explosions;
        public AudioEngineCollection Engines;

        public EnvironmentSoundsPreset HomeScenePreset;
        public EnvironmentSoundsPreset BattleScenePreset;
        public EnvironmentSoundsPreset PveBattleScenePreset;
        public EnvironmentSoundsPreset PveMapScenePreset;
        public EnvironmentSoundsPreset ClanWarScenePreset;
        public EnvironmentSoundsPreset IntroScenePreset;

        public int Count
        {
            // Fixed at 4 to match the four yields below; both must change together.
            get { return 4; }
        }

        public IEnumerator<IAudioCollection> GetEnumerator()
        {
            yield return Ui;
            yield return Units;
            yield return Explosions;
            yield return Engines;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyValues(AudioLinks other)
        {
            Ui.CopyValues(other.Ui);
            Units.CopyValues(other.Units);
            Explosions.CopyValues(other.Explosions);
            Engines.CopyValues(other.Engines);
        }
    }
}
