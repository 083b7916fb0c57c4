/*
 * Editor-side component that writes audio clip paths into an AudioLinks object. Clips are assigned
 * per key in four inspector arrays (UI sounds, units, explosions, engines), each with a default
 * entry, and Export runs one exporter per category. Each exporter first builds a key-to-clip
 * dictionary from its inspector array. It then walks the matching AudioLinks entry list, asks
 * ResourcesUtils.AssetPath for the path of each clip it finds, writes that path into the entry,
 * and finally exports the default. AudioLinks and every array and default entry must be assigned
 * before Export, since they are dereferenced directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Storage
{
	public class SoundLinker : MonoBehaviour
	{
		/// <summary>
		/// Target that receives the exported paths; its Ui, Units, Explosions and Engines sections
		/// are read and written by the matching exporter.
		/// </summary>
		public AudioLinks AudioLinks;

		/// <summary>
		/// Base for every inspector entry: pairs a lookup key, whose type differs per category,
		/// with the clips held by the subclass.
		/// </summary>
		[Serializable]
		public class AudioEntry<T>
		{
			public T Id;

			protected AudioEntry(T id)
			{
				Id = id;
			}
		}

		[Serializable]
		public class UiAudioEntry : AudioEntry<AudioSounds>
		{
			public AudioClip Clip;

			UiAudioEntry(AudioSounds id, AudioClip clip)
				: base(id)
			{
				Clip = clip;
			}
		}

		/// <summary>
		/// UI clips keyed by AudioSounds; UiDefault feeds AudioLinks.Ui.Default.
		/// </summary>
		[Space(20)]
		public UiAudioEntry[] Ui;
		public UiAudioEntry UiDefault;

		/// <summary>
		/// Unit entries keyed by a string id carry three independent clips; any of them may be left
		/// null and is then skipped on export.
		/// </summary>
		[Serializable]
		public class UnitAudioEntry : AudioEntry<string>
		{
			public AudioClip LaunchClip;
			public AudioClip MovementClip;
			public AudioClip DeathClip;

			public UnitAudioEntry(string id, AudioClip launchClip, AudioClip moveClip, AudioClip deathClip)
				: base(id)
			{
				LaunchClip = launchClip;
				MovementClip = moveClip;
				DeathClip = deathClip;
			}
		}

		[Space(10)]
		public UnitAudioEntry[] Units;
		public UnitAudioEntry UnitsDefault;

		/// <summary>
		/// Explosion clips keyed by BattlePoolManager.Effect values.
		/// </summary>
		[Serializable]
		public class ExplosionAudioEntry : AudioEntry<BattlePoolManager.Effect>
		{
			public AudioClip Clip;

			public ExplosionAudioEntry(BattlePoolManager.Effect id, AudioClip clip)
				: base(id)
			{
				Clip = clip;
			}
		}

		[Space(10)]
		public ExplosionAudioEntry[] Explosions;
		public ExplosionAudioEntry ExplosionsDefault;

		/// <summary>
		/// Engine clips keyed by EngineSound values.
		/// </summary>
		[Serializable]
		public class EngineAudioEntry : AudioEntry<EngineSound>
		{
			public AudioClip Clip;

			public EngineAudioEntry(EngineSound id, AudioClip clip)
				: base(id)
			{
				Clip = clip;
			}
		}

		[Space(10)]
		public EngineAudioEntry[] Engines;
		public EngineAudioEntry EnginesDefault;

		[Button("Export")]
		public bool ExportAssets;

		void ExportUi()
		{
			// Builds the AudioSounds-to-clip map. A duplicate key logs a warning and the later
			// array entry overwrites the earlier one, so entries [A→x, A→y] leave the map holding
			// A→y.
			var count = Ui.Length;

			var dict = new Dictionary<AudioSounds, AudioClip>();
			for (var i = 0; i < count; i++)
			{
				var entry = Ui[i];
				if (dict.ContainsKey(entry.Id))
				{
					Debug.LogWarningFormat("Found several audio clips for the same type {0}", entry.Id);
				}
				dict[entry.Id] = entry.Clip;
			}

			// The second pass is driven by AudioLinks.Ui.Entries, not by the inspector array:
			// inspector entries with no matching link entry are ignored, and link entries with no
			// clip get a warning and keep their old path.
			count = AudioLinks.Ui.Entries.Length;
			for (var i = 0; i < count; i++)
			{
				var type = AudioLinks.Ui.Entries[i].Type;
				AudioClip clip;
				if (dict.TryGetValue(type, out clip))
				{
					var path = ResourcesUtils.AssetPath(clip);
					// An empty path leaves the previously stored ClipPath untouched rather than
					// clearing it.
					if (!string.IsNullOrEmpty(path))
					{
						AudioLinks.Ui.Entries[i].ClipPath = path;
					}
				}
				else
				{
					Debug.LogWarningFormat("Clip was not found for type {0}", type);
				}
			}
			// The default is exported after the entries and follows the same rule: only a
			// non-empty path overwrites.
			var path1 = ResourcesUtils.AssetPath(UiDefault.Clip);
			if (!string.IsNullOrEmpty(path1))
			{
				AudioLinks.Ui.Default.ClipPath = path1;
			}
		}

		void ExportUnits()
		{
			var count = Units.Length;

			// One dictionary per clip slot, so an entry that only sets MovementClip does not hide
			// a LaunchClip given by another entry with the same id.
			var dictLaunch = new Dictionary<string, AudioClip>();
			var dictMove = new Dictionary<string, AudioClip>();
			var dictDeath = new Dictionary<string, AudioClip>();
			for (var i = 0; i < count; i++)
			{
				var entry = Units[i];
				// Null clips are skipped, so they neither trigger the duplicate warning nor
				// overwrite a clip already collected for that id.
				if (entry.LaunchClip != null)
				{
					if (dictLaunch.ContainsKey(entry.Id))
					{
						Debug.LogWarningFormat("Found several audio clips for the same type {0}", entry.Id);
					}
					dictLaunch[entry.Id] = entry.LaunchClip;
				}
				if (entry.MovementClip != null)
				{
					if (dictMove.ContainsKey(entry.Id))
					{
						Debug.LogWarningFormat("Found several audio clips for the same type {0}", entry.Id);
					}
					dictMove[entry.Id] = entry.MovementClip;
				}
				if (entry.DeathClip != null)
				{
					if (dictDeath.ContainsKey(entry.Id))
					{
						Debug.LogWarningFormat("Found several audio clips for the same type {0}", entry.Id);
					}
					dictDeath[entry.Id] = entry.DeathClip;
				}
			}

			count = AudioLinks.Units.Entries.Length;
			for (var i = 0; i < count; i++)
			{
				var id = AudioLinks.Units.Entries[i].Id;

				// found becomes true if any of the three slots has a clip for this id, and the
				// warning fires only when all three are missing. For example, an id with only a
				// DeathClip updates DeathClipPath and logs nothing.
				var found = false;
				AudioClip clip;
				if (dictLaunch.TryGetValue(id, out clip))
				{
					var path = ResourcesUtils.AssetPath(clip);
					if (!string.IsNullOrEmpty(path))
					{
						AudioLinks.Units.Entries[i].LaunchClipPath = path;
					}
					found = true;
				}
				if (dictMove.TryGetValue(id, out clip))
				{
					var path = ResourcesUtils.AssetPath(clip);
					if (!string.IsNullOrEmpty(path))
					{
						AudioLinks.Units.Entries[i].MovementClipPath = path;
					}
					found = true;
				}
				if (dictDeath.TryGetValue(id, out clip))
				{
					var path = ResourcesUtils.AssetPath(clip);
					if (!string.IsNullOrEmpty(path))
					{
						AudioLinks.Units.Entries[i].DeathClipPath = path;
					}
					found = true;
				}
				if (!found)
				{
					Debug.LogWarningFormat("Clip was not found for type {0}", id);
				}
			}
			// Each default slot is exported independently; an empty path for one slot leaves that
			// slot's stored path as it was.
			var path1 = ResourcesUtils.AssetPath(UnitsDefault.LaunchClip);
			if (!string.IsNullOrEmpty(path1))
			{
				AudioLinks.Units.Default.LaunchClipPath = path1;
			}
			path1 = ResourcesUtils.AssetPath(UnitsDefault.MovementClip);
			if (!string.IsNullOrEmpty(path1))
			{
				AudioLinks.Units.Default.MovementClipPath = path1;
			}
			path1 = ResourcesUtils.AssetPath(UnitsDefault.DeathClip);
			if (!string.IsNullOrEmpty(path1))
			{
				AudioLinks.Units.Default.DeathClipPath = path1;
			}
		}

		void ExportExplosions()
		{
			// Same two-pass scheme as ExportUi, keyed by effect; duplicates warn and the last one
			// wins.
			var count = Explosions.Length;

			var dict = new Dictionary<BattlePoolManager.Effect, AudioClip>();
			for (var i = 0; i < count; i++)
			{
				var entry = Explosions[i];
				if (dict.ContainsKey(entry.Id))
				{
					Debug.LogWarningFormat("Found several audio clips for the same type {0}", entry.Id);
				}
				dict[entry.Id] = entry.Clip;
			}

			count = AudioLinks.Explosions.Entries.Length;
			for (var i = 0; i < count; i++)
			{
				var id = AudioLinks.Explosions.Entries[i].Id;
				AudioClip clip;
				if (dict.TryGetValue(id, out clip))
				{
					var path = ResourcesUtils.AssetPath(clip);
					if (!string.IsNullOrEmpty(path))
					{
						AudioLinks.Explosions.Entries[i].ExplosionClipPath = path;
					}
				}
				else
				{
					Debug.LogWarningFormat("Clip was not found for type {0}", id);
				}
			}
			var path1 = ResourcesUtils.AssetPath(ExplosionsDefault.Clip);
			if (!string.IsNullOrEmpty(path1))
			{
				AudioLinks.Explosions.Default.ExplosionClipPath = path1;
			}
		}

		void ExportEngines()
		{
			// Same two-pass scheme keyed by EngineSound; link entries with no inspector clip keep
			// their stored ClipPath and log a warning.
			var count = Engines.Length;

			var dict = new Dictionary<EngineSound, AudioClip>();
			for (var i = 0; i < count; i++)
			{
				var entry = Engines[i];
				if (dict.ContainsKey(entry.Id))
				{
					Debug.LogWarningFormat("Found several audio clips for the same type {0}", entry.Id);
				}
				dict[entry.Id] = entry.Clip;
			}

			count = AudioLinks.Engines.Entries.Length;
			for (var i = 0; i < count; i++)
			{
				var id = AudioLinks.Engines.Entries[i].Id;
				AudioClip clip;
				if (dict.TryGetValue(id, out clip))
				{
					var path = ResourcesUtils.AssetPath(clip);
					if (!string.IsNullOrEmpty(path))
					{
						AudioLinks.Engines.Entries[i].ClipPath = path;
					}
				}
				else
				{
					Debug.LogWarningFormat("Clip was not found for type {0}", id);
				}
			}
			var path1 = ResourcesUtils.AssetPath(EnginesDefault.Clip);
			if (!string.IsNullOrEmpty(path1))
			{
				AudioLinks.Engines.Default.ClipPath = path1;
			}
		}

		/// <summary>
		/// Runs the four exporters in a fixed order. Each one touches only its own section of
		/// AudioLinks, so the order only affects the order of logged warnings. An exception in one,
		/// such as from an unassigned array, stops the exporters after it.
		/// </summary>
		public void Export()
		{
			ExportUi();
			ExportUnits();
			ExportExplosions();
			ExportEngines();
		}
	}
}
