/*
 * Describes the serialized audio configuration in four groups: UI sounds, unit launch, movement
 * and death sounds, explosions and engine sounds. Each entry turns its scene flags into a SoundSet
 * bitmask and lists its clip paths. Each collection, the first time it is used, turns its entries
 * into AudioClipInfo objects keyed by id, plus one default info per clip slot. OnChangeSoundSet
 * passes the new set to every info and calls onLoad once all of them have reported back, and
 * CopyValues builds deep copies of the serialized entries.
 */
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio
{
	[System.Serializable]
	public abstract class AudioConfigEntryBase
	{
		public bool UsingAtStart = false;
		public bool UsingInHome = true;
		public bool UsingInBattle = true;
		public bool UsingInPve = true;

		/// <summary>
		/// Builds the bitmask from the four flags; with the defaults (home, battle and PvE on,
		/// start off) it is HomeScene | BattleScene | PveScene.
		/// </summary>
		public int Usages()
		{
			int usages = 0;
			if (UsingInHome)
				usages |= (int) SoundSet.HomeScene;

			if (UsingInBattle)
				usages |= (int) SoundSet.BattleScene;

			if (UsingInPve)
				usages |= (int) SoundSet.PveScene;

			if (UsingAtStart)
				usages |= (int) SoundSet.Preload;

			return usages;
		}

		public abstract void AddPaths(List<string> paths);

		/// <summary>
		/// Null or empty paths are skipped, so entries without a clip add nothing; duplicate paths
		/// are kept.
		/// </summary>
		protected void AddPath(List<string> paths, string path)
		{
			if (!string.IsNullOrEmpty(path))
				paths.Add(path);
		}

		public void CopyBaseValues(AudioConfigEntryBase other)
		{
			UsingAtStart = other.UsingAtStart;
			UsingInHome = other.UsingInHome;
			UsingInBattle = other.UsingInBattle;
			UsingInPve = other.UsingInPve;
		}
	}

	[System.Serializable]
	public abstract class AudioEntriesCollection<T> : IAudioCollection, IEnumerable<AudioConfigEntryBase>, IEnumerable where T : AudioConfigEntryBase
	{
		public T[] Entries;
		public T Default;

		private bool _inited;

		private readonly HashSet<int> _storedIds = new HashSet<int>();

		/// <summary>
		/// Ids are unique per collection: the first entry with an id wins and later ones are
		/// dropped. Id 0 is dropped without a warning because the unit collection's GetId returns 0
		/// for an empty or unknown unit id.
		/// </summary>
		private bool CheckStored(int id)
		{
			if (_storedIds.Contains(id))
			{
				if (id != 0) Debug.LogWarningFormat("Collection already has item with id {0}", id);
				return false;
			}
			_storedIds.Add(id);

			return true;
		}

		protected abstract int GetId(T entry);

		protected abstract void StoreEntry(T entry);

		/// <summary>
		/// Runs once per instance and returns true only on that first run; overrides use the true
		/// result to create their default infos once. Null entries are skipped.
		/// </summary>
		public virtual bool Init()
		{
			if (_inited) return false;

			foreach (T entry in Entries)
			{
				if (entry != null && CheckStored(GetId(entry)))
					StoreEntry(entry);
			}

			_inited = true;

			return true;
		}

		/// <summary>
		/// Init runs first so the dictionaries are filled. defValue is passed by ref so the default
		/// field is read after Init has assigned it; a plain argument would be read before the call
		/// and be null on the first lookup.
		/// </summary>
		protected AudioClipInfo ClipInfo<TKey>(Dictionary<TKey, AudioClipInfo> dic, TKey id, ref AudioClipInfo defValue)
		{
			Init();
			return dic.GetOrDefault(id, defValue);
		}

		/// <summary>
		/// Subclasses call this first so the dictionaries exist before they count them.
		/// </summary>
		public virtual void OnChangeSoundSet(SoundSet newSet, System.Action onLoad = null)
		{
			Init();
		}

		/// <summary>
		/// Yields every entry in order and then Default, so n entries yield n + 1 items.
		/// </summary>
		public IEnumerator<AudioConfigEntryBase> GetEnumerator()
		{
			for (int i = 0; i < Entries.Length; i++)
				yield return Entries[i];

			yield return Default;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Default's paths come first, then each entry's in array order.
		/// </summary>
		public void AddResourcesPaths(List<string> paths)
		{
			Default.AddPaths(paths);

			foreach (T entry in Entries)
				entry.AddPaths(paths);
		}
	}

	#region UI
	[System.Serializable]
	public class AudioUiEntry : AudioConfigEntryBase
	{
		public AudioSounds Type;
		public string ClipPath;
		[Range(0f, 1f)]
		public float Volume = 1f;

		/// <summary>
		/// Copies the scene flags through CopyBaseValues and then every field, so the copy shares
		/// no state with other.
		/// </summary>
		public AudioUiEntry(AudioUiEntry other)
		{
			CopyBaseValues(other);

			Type = other.Type;
			ClipPath = other.ClipPath;
			Volume = other.Volume;
		}

		public override void AddPaths(List<string> paths)
		{
			AddPath(paths, ClipPath);
		}
	}

	[System.Serializable]
	public class AudioUiCollection : AudioEntriesCollection<AudioUiEntry>
	{
		/// <summary>
		/// Built by Init with silent set, so an empty default path logs nothing.
		/// </summary>
		private AudioClipInfo _default;

		private readonly Dictionary<AudioSounds, AudioClipInfo> _clips = new Dictionary<AudioSounds, AudioClipInfo>();

		/// <summary>
		/// The enum value is the id, so a second entry for the same sound type is dropped with a
		/// warning.
		/// </summary>
		protected override int GetId(AudioUiEntry entry)
		{
			return (int) entry.Type;
		}

		/// <summary>
		/// An entry with no path gets no dictionary item.
		/// </summary>
		protected override void StoreEntry(AudioUiEntry entry)
		{
			if (string.IsNullOrEmpty(entry.ClipPath)) return;

			_clips[entry.Type] = new AudioClipInfo(entry.ClipPath, entry.Volume, entry.Usages());
		}

		public override bool Init()
		{
			if (base.Init())
			{
				// Created here rather than in StoreEntry because Default is not part of Entries.
				_default = new AudioClipInfo(Default.ClipPath, Default.Volume, Default.Usages(), false, true);
				return true;
			}
			return false;
		}

		public AudioClipInfo ClipInfo(AudioSounds type)
		{
			return ClipInfo(_clips, type, ref _default);
		}

		public override void OnChangeSoundSet(SoundSet newSet, System.Action onLoad = null)
		{
			base.OnChangeSoundSet(newSet, onLoad);

			// One count per stored clip plus one for the default; each info's OnChangeSoundSet
			// calls callback once, directly or after its load, so with three clips counter starts
			// at 4 and onLoad runs on the fourth call. A clip that needs no load calls back at
			// once, inside this loop.
			int counter = _clips.Count + 1;
			System.Action callback = delegate
			{
				if ((--counter) <= 0 && onLoad != null)
					onLoad();
			};
			foreach (KeyValuePair<AudioSounds, AudioClipInfo> pair in _clips)
				pair.Value.OnChangeSoundSet(newSet, callback);

			_default.OnChangeSoundSet(newSet, callback);
		}

		/// <summary>
		/// Copies through the entry copy constructors, so later edits to either collection's
		/// entries do not affect the other. The clip infos are not rebuilt: if Init already ran on
		/// this instance, it will not read the new entries.
		/// </summary>
		public void CopyValues(AudioUiCollection other)
		{
			Default = new AudioUiEntry(other.Default);

			Entries = new AudioUiEntry[other.Entries.Length];
			for (int i = 0; i < Entries.Length; i++)
				Entries[i] = new AudioUiEntry(other.Entries[i]);
		}
	}
	#endregion

	#region Unit
	[System.Serializable]
	public class AudioUnitEntry : AudioConfigEntryBase
	{
		public string Id;
		public bool Important;
		public string LaunchClipPath;
		public string MovementClipPath;
		public string DeathClipPath;

		[Range(0f, 1f)]
		public float LaunchVolume = 1f;
		[Range(0f, 1f)]
		public float MovementVolume = 1f;
		[Range(0f, 1f)]
		public float DeathVolume = 1f;

		public AudioUnitEntry(AudioUnitEntry other)
		{
			CopyBaseValues(other);

			Id = other.Id;
			Important = other.Important;
			LaunchClipPath = other.LaunchClipPath;
			LaunchVolume = other.LaunchVolume;
			MovementClipPath = other.MovementClipPath;
			MovementVolume = other.MovementVolume;
			DeathClipPath = other.DeathClipPath;
			DeathVolume = other.DeathVolume;
		}

		public override void AddPaths(List<string> paths)
		{
			AddPath(paths, LaunchClipPath);
			AddPath(paths, MovementClipPath);
			AddPath(paths, DeathClipPath);
		}
	}

	[System.Serializable]
	public class AudioUnitCollection : AudioEntriesCollection<AudioUnitEntry>
	{
		private AudioClipInfo _defaultLaunch;
		private AudioClipInfo _defaultMovement;
		private AudioClipInfo _defaultDeath;

		private readonly Dictionary<int, AudioClipInfo> _launchClips = new Dictionary<int, AudioClipInfo>();
		private readonly Dictionary<int, AudioClipInfo> _movementClips = new Dictionary<int, AudioClipInfo>();
		private readonly Dictionary<int, AudioClipInfo> _deathClips = new Dictionary<int, AudioClipInfo>();

		protected override int GetId(AudioUnitEntry entry)
		{
			// Unit ids are resolved through the city config by lowercase string; an empty or
			// unknown id yields 0, so at most one such entry is stored, under key 0.
			if (string.IsNullOrEmpty(entry.Id)) return 0;

			var unit = Share.ConfigCity.Unit[entry.Id.ToLower()];
			if (unit == null)
			{
				Debug.LogWarningFormat("Unit with id {0} was not found", entry.Id);
				return 0;
			}

			return unit.Id;
		}

		protected override void StoreEntry(AudioUnitEntry entry)
		{
			// GetId runs a second time here, so an unknown id logs its warning again.
			var id = GetId(entry);
			// Launch and death clips are marked important; movement clips are not.
			if (!string.IsNullOrEmpty(entry.LaunchClipPath))
				_launchClips[id] = new AudioClipInfo(entry.LaunchClipPath, entry.LaunchVolume, entry.Usages(), true);

			if (!string.IsNullOrEmpty(entry.MovementClipPath))
				_movementClips[id] = new AudioClipInfo(entry.MovementClipPath, entry.MovementVolume, entry.Usages());

			if (!string.IsNullOrEmpty(entry.DeathClipPath))
				_deathClips[id] = new AudioClipInfo(entry.DeathClipPath, entry.DeathVolume, entry.Usages(), true);
		}

		public override bool Init()
		{
			if (base.Init())
			{
				_defaultLaunch = new AudioClipInfo(Default.LaunchClipPath, Default.LaunchVolume, Default.Usages(), true, true);
				_defaultMovement = new AudioClipInfo(Default.MovementClipPath, Default.MovementVolume, Default.Usages(), false, true);
				_defaultDeath = new AudioClipInfo(Default.DeathClipPath, Default.DeathVolume, Default.Usages(), true, true);
				return true;
			}
			return false;
		}

		public AudioClipInfo LaunchClip(int unitId)
		{
			return ClipInfo(_launchClips, unitId, ref _defaultLaunch);
		}

		public AudioClipInfo MovementClip(int unitId)
		{
			return ClipInfo(_movementClips, unitId, ref _defaultMovement);
		}

		public AudioClipInfo DeathClip(int unitId)
		{
			return ClipInfo(_deathClips, unitId, ref _defaultDeath);
		}

		public override void OnChangeSoundSet(SoundSet newSet, System.Action onLoad = null)
		{
			base.OnChangeSoundSet(newSet, onLoad);

			// Three dictionaries plus the three default infos; for example 2 launch, 2 movement
			// and 1 death clip give 8 callbacks before onLoad runs.
			int counter = _launchClips.Count + _movementClips.Count + _deathClips.Count + 3;
			System.Action callback = delegate
			{
				if ((--counter) <= 0 && onLoad != null)
					onLoad();
			};
			foreach (var pair in _launchClips)
				pair.Value.OnChangeSoundSet(newSet, callback);

			foreach (var pair in _movementClips)
				pair.Value.OnChangeSoundSet(newSet, callback);

			foreach (var pair in _deathClips)
				pair.Value.OnChangeSoundSet(newSet, callback);

			_defaultLaunch.OnChangeSoundSet(newSet, callback);
			_defaultMovement.OnChangeSoundSet(newSet, callback);
			_defaultDeath.OnChangeSoundSet(newSet, callback);
		}

		public void CopyValues(AudioUnitCollection other)
		{
			Default = new AudioUnitEntry(other.Default);

			Entries = new AudioUnitEntry[other.Entries.Length];
			for (int i = 0; i < Entries.Length; i++)
				Entries[i] = new AudioUnitEntry(other.Entries[i]);
		}
	}
	#endregion

	#region Explosion
	[System.Serializable]
	public class AudioExplosionEntry : AudioConfigEntryBase
	{
		public BattlePoolManager.Effect Id;
		public bool Important;
		public string ExplosionClipPath;
		[Range(0f, 1f)]
		public float ExplosionVolume = 1f;

		public AudioExplosionEntry(AudioExplosionEntry other)
		{
			CopyBaseValues(other);

			Id = other.Id;
			Important = other.Important;
			ExplosionClipPath = other.ExplosionClipPath;
			ExplosionVolume = other.ExplosionVolume;
		}

		public override void AddPaths(List<string> paths)
		{
			AddPath(paths, ExplosionClipPath);
		}
	}

	[System.Serializable]
	public class AudioExplosionCollection : AudioEntriesCollection<AudioExplosionEntry>
	{
		private AudioClipInfo _defaultExplosion;

		private readonly Dictionary<BattlePoolManager.Effect, AudioClipInfo> _explosionClips = new Dictionary<BattlePoolManager.Effect, AudioClipInfo>();

		/// <summary>
		/// The enum value is the id, so each effect can have one entry.
		/// </summary>
		protected override int GetId(AudioExplosionEntry entry)
		{
			return (int) entry.Id;
		}

		protected override void StoreEntry(AudioExplosionEntry entry)
		{
			if (string.IsNullOrEmpty(entry.ExplosionClipPath)) return;

			// Importance comes from the entry here, unlike the unit collection, which fixes it per
			// slot.
			_explosionClips[entry.Id] = new AudioClipInfo(entry.ExplosionClipPath, entry.ExplosionVolume, entry.Usages(), entry.Important);
		}

		public override bool Init()
		{
			if (base.Init())
			{
				_defaultExplosion = new AudioClipInfo(Default.ExplosionClipPath, Default.ExplosionVolume, Default.Usages(), Default.Important, true);
				return true;
			}
			return false;
		}

		public AudioClipInfo ExplosionClip(BattlePoolManager.Effect effect)
		{
			return ClipInfo(_explosionClips, effect, ref _defaultExplosion);
		}

		public override void OnChangeSoundSet(SoundSet newSet, System.Action onLoad = null)
		{
			base.OnChangeSoundSet(newSet, onLoad);

			// One callback per stored explosion clip plus one for the default.
			int counter = _explosionClips.Count + 1;
			System.Action callback = delegate
			{
				if ((--counter) <= 0 && onLoad != null)
					onLoad();
			};
			foreach (var pair in _explosionClips)
				pair.Value.OnChangeSoundSet(newSet, callback);

			_defaultExplosion.OnChangeSoundSet(newSet, callback);
		}

		public void CopyValues(AudioExplosionCollection other)
		{
			Default = new AudioExplosionEntry(other.Default);

			Entries = new AudioExplosionEntry[other.Entries.Length];
			for (int i = 0; i < Entries.Length; i++)
				Entries[i] = new AudioExplosionEntry(other.Entries[i]);
		}
	}
	#endregion

	#region Engine
	[System.Serializable]
	public class AudioEngineEntry : AudioConfigEntryBase
	{
		public EngineSound Id;
		public string ClipPath;
		[Range(0f, 1f)]
		public float Volume = 1f;

		public AudioEngineEntry(AudioEngineEntry other)
		{
			CopyBaseValues(other);

			Id = other.Id;
			ClipPath = other.ClipPath;
			Volume = other.Volume;
		}

		public override void AddPaths(List<string> paths)
		{
			AddPath(paths, ClipPath);
		}
	}

	[System.Serializable]
	public class AudioEngineCollection : AudioEntriesCollection<AudioEngineEntry>
	{
		private AudioClipInfo _default;

		private readonly Dictionary<EngineSound, AudioClipInfo> _engineSounds = new Dictionary<EngineSound, AudioClipInfo>();

		protected override int GetId(AudioEngineEntry entry)
		{
			return (int) entry.Id;
		}

		protected override void StoreEntry(AudioEngineEntry entry)
		{
			if (string.IsNullOrEmpty(entry.ClipPath)) return;

			_engineSounds[entry.Id] = new AudioClipInfo(entry.ClipPath, entry.Volume, entry.Usages());
		}

		public override bool Init()
		{
			if (base.Init())
			{
				_default = new AudioClipInfo(Default.ClipPath, Default.Volume, Default.Usages(), false, true);
				return true;
			}
			return false;
		}

		public AudioClipInfo EngineSound(EngineSound sound)
		{
			return ClipInfo(_engineSounds, sound, ref _default);
		}

		public override void OnChangeSoundSet(SoundSet newSet, System.Action onLoad = null)
		{
			base.OnChangeSoundSet(newSet, onLoad);

			// Same counting as the other collections: stored engine sounds plus the default.
			int counter = _engineSounds.Count + 1;
			System.Action callback = delegate
			{
				if ((--counter) <= 0 && onLoad != null)
					onLoad();
			};
			foreach (KeyValuePair<EngineSound, AudioClipInfo> pair in _engineSounds)
				pair.Value.OnChangeSoundSet(newSet, callback);

			_default.OnChangeSoundSet(newSet, callback);
		}

		public void CopyValues(AudioEngineCollection other)
		{
			Default = new AudioEngineEntry(other.Default);

			Entries = new AudioEngineEntry[other.Entries.Length];
			for (int i = 0; i < Entries.Length; i++)
				Entries[i] = new AudioEngineEntry(other.Entries[i]);
		}
	}
	#endregion
}
