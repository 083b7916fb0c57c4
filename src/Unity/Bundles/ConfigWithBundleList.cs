/*
 * Resolves prefab ids to objects, either from direct links given to Init or from the asset bundles
 * named in ObjectsList. LoadPrefab answers at once from the _linkedPrefabs cache or from an
 * already loaded bundle and returns true; otherwise it queues a wait, starts the bundle load and
 * returns false. When a bundle arrives, OnBundleLoaded fills its LoadedBundle and DoneWait replays
 * the queued LoadPrefab calls, which then hit the loaded bundle. _usedBundles records which
 * bundles were requested, so ResetUsedBundles can cancel waits and UnloadUnusedBundles can unload
 * the rest; Clear does both and forgets every loaded bundle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Bundles
{
	public class ConfigWithBundleList: ScriptableObject
	{
		[Header("Какими бандлами управляем")]
		public string[]	BundleNames;

		[Tooltip("Сразу загружать в память все префабы из бандлов (стоит только когда префабов много и они юзаются ~100%)")]
		public bool	PreloadAllPrefabs;

		[HideInInspector]
		public ObjectFromBundleInfo[] ObjectsList;


		[NonSerialized]
		private Dictionary<string, UnityEngine.Object>		_linkedPrefabs;

		[NonSerialized]
		private Dictionary<string, LoadedBundle>			_loadedBundles;

		[NonSerialized]
		private HashSet<string>								_usedBundles;

		[NonSerialized]
		private List<WaitBundle>							_waits;

		public bool	Done
		{
			// True when no request is waiting; a list that was never created counts as done.
			get { return _waits == null || _waits.Count == 0; }
		}

		public bool	UseDirectLinks
		{
			get;
			private set;
		}

		public event Action OnAllBundlesLoaded;

		/// <summary>
		/// Calls handler synchronously and returns true when the answer is known now, even if that
		/// answer is null. Returns false when the handler will run later, from DoneWait, or with
		/// null from ResetUsedBundles.
		/// </summary>
		public bool		LoadPrefab(string prefabName, PrefabLoadedFromBundle handler)
		{
			if (prefabName == null)
			{
				Debug.LogWarning("prefabName is null");
				if (handler != null)
					handler(null, null);
				return true;
			}

			// Загружаем из памяти
			UnityEngine.Object alreadyLoadedIcon;
			if (_linkedPrefabs != null && _linkedPrefabs.TryGetValue(prefabName, out alreadyLoadedIcon))
			{
				if (handler != null)
					handler(prefabName, alreadyLoadedIcon);
				return true;
			}

			// Не грузим из бандла если просто задали прямые ссылки
			ObjectFromBundleInfo info = Find(prefabName);
			// In direct-link mode any id missing from the cache is treated as unknown, because
			// bundles are never loaded in that mode.
			if (UseDirectLinks || info == null)
			{
				if (UseDirectLinks)
					Debug.LogWarning("Undefined prefab=\"" + prefabName + "\" in config without bundles");
				else
					Debug.LogWarning("Undefined BundleName for prefab=\"" + prefabName + "\"");

				if (_linkedPrefabs == null)
					_linkedPrefabs = new Dictionary<string, UnityEngine.Object>(32);
				// Caching null makes a second request for the same id return at the cache check
				// above.
				_linkedPrefabs.Add(prefabName, null);

				if (handler != null)
					handler(prefabName, null);
				return true;
			}

			if (_loadedBundles == null)
				_loadedBundles = new Dictionary<string, LoadedBundle>(4);

			if (_usedBundles == null)
				_usedBundles = new HashSet<string>();

			string bundleName = info.BundleName;
			// Only the first request for a bundle since the last reset calls StopUnloadBundle.
			if (_usedBundles.Add(bundleName))
				BundleUtils.StopUnloadBundle(bundleName);

			// Не лягает бандл?
			LoadedBundle bundleInfo;
			if (_loadedBundles.TryGetValue(bundleName, out bundleInfo))
			{
				// Уже лежит
				if (bundleInfo.Loaded)
				{
					if (handler != null)
						handler(prefabName, bundleInfo.GetPrefab(info.PrefabPath));
					return true;
				}
			}
			else
			{
				bundleInfo = new LoadedBundle(bundleName);
				_loadedBundles.Add(bundleName, bundleInfo);
			}

			// Добавляем к ожиданию загрузки
			AddWait(prefabName, bundleName, handler);

			// Стартуем загрузку бандла
			ReStartLoadBundle(bundleInfo);

			// Отложенная загрузка префаба
			return false;
		}

		public string	FindBundleName(string prefabName)
		{
			var info = Find(prefabName);
			return info != null ?
				info.BundleName :
				null;
		}

		public bool		ContainPrefabName(string prefabName)
		{
			return Find(prefabName) != null;
		}

		public bool		IsBundleLoaded(string bundleName)
		{
			// Direct-link mode never loads bundles, so every bundle reports as loaded.
			if (UseDirectLinks)
				return true;

			LoadedBundle info;
			return _loadedBundles != null && _loadedBundles.TryGetValue(bundleName, out info) && info.Loaded;
		}

		/// <summary>
		/// A non-null links config switches to direct-link mode and seeds the cache; null switches
		/// back to bundle mode without clearing the cache.
		/// </summary>
		public void		Init(ConfigWithBundleLinks configWithoutBundles)
		{
			// Установим локальные ссылки
			if (configWithoutBundles != null)
			{
				UseDirectLinks = true;

				AddDirectLinks(configWithoutBundles.Links);
			}
			else
				UseDirectLinks = false;
		}

		public void AddDirectLinks(IList<UnityEngine.Object> prefabs)
		{
			if (_linkedPrefabs == null)
				_linkedPrefabs = new Dictionary<string, UnityEngine.Object>(32);

			foreach (var prefab in prefabs)
			{
				// Загружаем в память все сучшествующие префабы и индексируем по имени
				if (prefab != null)
				{
					var prefabId = GetPrefabId(prefab);
					// Indexer assignment lets a later prefab with the same id replace an earlier
					// one instead of throwing.
					_linkedPrefabs[prefabId] = prefab;
				}
			}
		}

		public void AddDirectLink(UnityEngine.Object prefab)
		{
			if (prefab != null)
				AddDirectLink(prefab, GetPrefabId(prefab));
		}
		public void AddDirectLink(UnityEngine.Object prefab, string prefabId)
		{
			if (_linkedPrefabs == null)
				_linkedPrefabs = new Dictionary<string, UnityEngine.Object>(32);

			_linkedPrefabs[prefabId] = prefab;
		}

		/// <summary>
		/// Example: a GameObject named Chair whose PrefabIdForBundle has PrefabId chair_red gets
		/// chair_red. If the PrefabId is empty, or the asset is not a GameObject, the id stays
		/// Chair.
		/// </summary>
		public static string GetPrefabId(UnityEngine.Object prefab)
		{
			if (prefab == null)
				return null;

			// Базовый Id=имя объекта, но можно переназначить через компонент
			string prefabId = prefab.name;

			GameObject gameObject = prefab as GameObject;
			if (gameObject != null)
			{
				// Можно переназначить Id объекта
				PrefabIdForBundle idComponent = gameObject.GetComponent<PrefabIdForBundle>();
				if (idComponent != null)
				{
					if (!string.IsNullOrEmpty(idComponent.PrefabId))
						prefabId = idComponent.PrefabId;
				}
			}

			return prefabId;
		}

		/// <summary> Сброс информации о том, какие префабы реально требуются </summary>
		public void		Clear()
		{
			// Resetting the used bundles first makes UnloadUnusedBundles treat every loaded bundle
			// as unused. Dropping the dictionary afterwards makes any load still in flight unload
			// itself in OnBundleLoaded.
			ResetUsedBundles();

			UnloadUnusedBundles();

			_loadedBundles = null;
		}

		/// <summary> Сброс информации о том, какие префабы реально требуются </summary>
		public void		ResetUsedBundles(Func<string, bool> filter = null)
		{
			if (_usedBundles == null)
				return;

			// Names are collected first because the set cannot be changed while it is being
			// enumerated.
			var removed = new List<string>();
			foreach (var bundleName in _usedBundles)
			{
				if (filter == null || filter(bundleName))
					removed.Add(bundleName);
			}

			foreach (var bundleName in removed)
			{
				_usedBundles.Remove(bundleName);

				// Удяляем из ожидания снятые бандлы
				if (_waits != null)
				{
					for (int i = 0; i < _waits.Count; i++)
					{
						var wait = _waits[i];
						if (wait.BundleName == bundleName)
						{
							if (wait.Handler != null)
								wait.Handler(wait.PrefabName, null);
							// Each cancelled wait gets a null result; the decrement keeps the
							// index on the element that slid into the removed slot.
							_waits.RemoveAt(i--);
						}
					}

					// The check runs after each removed bundle, so the event is raised once for
					// every removed bundle processed while the list is empty.
					if (_waits.Count == 0 && OnAllBundlesLoaded != null)
						OnAllBundlesLoaded();
				}
			}
		}

		/// <summary>
		/// Returns true if at least one bundle was unloaded.
		/// </summary>
		public bool		UnloadUnusedBundles()
		{
			bool unloadBefore = false;
			if (_loadedBundles != null)
			{
				foreach (var loadedBundle in _loadedBundles.Values)
				{
					var bundle = loadedBundle.Bundle;
					// Only entries whose AssetBundle has arrived are considered, and names are
					// compared in their short form.
					if (bundle != null)
					{
						var bundleName = BundleUtils.ShortBundleName(bundle.name);
						if (_usedBundles == null || !_usedBundles.Contains(bundleName))
						{
							// Бандл не используется в данной игре - снесем его
							unloadBefore = true;

							BundleUtils.UnloadBundle(bundleName, true);

							// Если бандл начали загружать, то остановим
							loadedBundle.TimeStartLoading = 0;
						}
					}
				}
			}
			return unloadBefore;
		}

		// ---------------------------------------------------------------------------
		#region Private methods

		private void	ReStartLoadBundle(LoadedBundle loadedBundle)
		{
			var timeStartLoading = loadedBundle.TimeStartLoading;
			// Starts a load only if none is running or the running one began more than 60
			// real-time seconds ago. For example, with a load started at 100 s, a request at 130 s
			// waits on it and a request at 170 s restarts it.
			if (timeStartLoading <= 0 || Time.realtimeSinceStartup - timeStartLoading > 60)
			{
				loadedBundle.TimeStartLoading = Time.realtimeSinceStartup;

				// With PreloadAllPrefabs the load hands every object to OnBundleLoaded; otherwise
				// prefabs are loaded one by one later in GetPrefab.
				if (PreloadAllPrefabs)
					BundleUtils.LoadBundleWithAllPrefabs(loadedBundle.Name, OnBundleLoaded);
				else
					BundleUtils.LoadBundle(loadedBundle.Name, OnBundleLoadedWithoutAllObjects);
			}
		}

		private void	OnBundleLoadedWithoutAllObjects(AssetBundle bundle)
		{
			OnBundleLoaded(bundle, null);
		}

		private void	OnBundleLoaded(AssetBundle bundle, UnityEngine.Object[] allObjects)
		{
			// A null bundle leaves its waits queued, and TimeStartLoading stays set, so a later
			// request restarts the load only after 60 seconds.
			if (bundle == null)
				return;

			var bundleName = BundleUtils.ShortBundleName(bundle.name);
			LoadedBundle loadedBundle;
			// No entry means the bundle was dropped while it was loading, for example by Clear.
			if (_loadedBundles == null || !_loadedBundles.TryGetValue(bundleName, out loadedBundle))
			{
				// Бандл больше не нужен - сносим
				BundleUtils.UnloadBundle(bundleName, true);
				return;
			}

			loadedBundle.TimeStartLoading = 0;
			// Set marks the entry Loaded before DoneWait checks IsBundleLoaded.
			loadedBundle.Set(bundle, allObjects);

			DoneWait();
		}

		#region Waits

		private void	AddWait(string prefabName, string bundleName, PrefabLoadedFromBundle handler)
		{
			if (_waits == null)
				_waits = new List<WaitBundle>(32);

			_waits.Add(new WaitBundle(prefabName, bundleName, handler));
		}

		/// <summary>
		/// Removes the waits whose bundle is now loaded and raises OnAllBundlesLoaded if none
		/// remain. It then replays each removed request through LoadPrefab, which now answers from
		/// the loaded bundle.
		/// </summary>
		private void	DoneWait()
		{
			if (_waits == null)
				return;

			List<WaitBundle> doneList = null;
			var n = _waits.Count;
			// Walking backwards lets RemoveAt run without skipping entries, but it fills doneList
			// in reverse order, so handlers run newest request first.
			while (n-- > 0)
			{
				var wait = _waits[n];
				if (IsBundleLoaded(wait.BundleName))
				{
					if (doneList == null)
						doneList = new List<WaitBundle>(n);
					doneList.Add(wait);

					_waits.RemoveAt(n);
				}
			}

			if (_waits.Count == 0)
			{
				// The event fires before the replayed handlers below run.
				_waits = null;

				if (OnAllBundlesLoaded != null)
					OnAllBundlesLoaded();
			}

			if (doneList != null)
			{
				for (int i = 0; i < doneList.Count; i++)
				{
					var wait = doneList[i];
					LoadPrefab(wait.PrefabName, wait.Handler);
				}
			}
		}

		private class WaitBundle
		{
			public readonly string						PrefabName;
			public readonly string 						BundleName;
			public readonly PrefabLoadedFromBundle Handler;

			public WaitBundle(string prefabName, string bundleName, PrefabLoadedFromBundle handler)
			{
				PrefabName = prefabName;
				BundleName = bundleName;
				Handler = handler;
			}
		}

		#endregion

		/// <summary>
		/// Linear scan; the first entry with a matching PrefabId wins.
		/// </summary>
		private ObjectFromBundleInfo	Find(string prefabId)
		{
			foreach (var info in ObjectsList)
			{
				if (info.PrefabId == prefabId)
					return info;
			}

			// Префаб задан прямой ссылкой
			if (_linkedPrefabs != null && _linkedPrefabs.ContainsKey(prefabId))
				return new ObjectFromBundleInfo { PrefabId = prefabId };

			return null;
		}

		[Serializable]
		public class	ObjectFromBundleInfo
		{
			public string	PrefabId;
			public string	PrefabPath;
			public string	BundleName;
		}

		/// <summary>
		/// Load state of one bundle: the AssetBundle once it arrives, plus a per-name cache of the
		/// prefabs taken from it.
		/// </summary>
		protected class	LoadedBundle
		{
			private readonly string								_bundleName;
			public Dictionary<string, UnityEngine.Object>		AllPrefabs;	// Если грузим боунделы с подгрузкой всех префабов, то будем держать тут

			public LoadedBundle(string bundleName)
			{
				_bundleName = bundleName;
			}

			public AssetBundle	Bundle
			{
				get;
				private set;
			}

			public bool			WithAllObjects
			{
				get;
				private set;
			}

			public string		Name
			{
				// Before the bundle arrives, the name given to the constructor is used.
				get { return Bundle != null ? BundleUtils.ShortBundleName(Bundle.name) : _bundleName; }
			}

			public float TimeStartLoading
			{
				get;
				set;
			}

			public bool Loaded
			{
				// Only Set creates AllPrefabs, so an entry is Loaded only after its bundle has
				// arrived.
				get { return AllPrefabs != null && Bundle != null; }
			}

			/// <summary>
			/// Looks up the cache first. On a miss in a bundle loaded without all objects, it loads
			/// the asset by name and keeps the first object returned. The result, even null, is
			/// cached, so each name is loaded and warned about at most once.
			/// </summary>
			public UnityEngine.Object	GetPrefab(string prefabName)
			{
				if (AllPrefabs == null)
					return null;
				UnityEngine.Object icon;
				if (!AllPrefabs.TryGetValue(prefabName, out icon))
				{
					if (!WithAllObjects && Bundle != null)
					{
						// Загружен только интересующий нас префаб
						var loadedAssetWithSubAssets = Bundle.LoadAssetWithSubAssets(prefabName);
						if (loadedAssetWithSubAssets.Length > 0)
						{
							icon = loadedAssetWithSubAssets[0];
						}
						else
						{
							// For bundle names containing a dot, a path like ui/icons/star is
							// retried as star. cut must be above zero, so a name whose only slash
							// is its first character is not retried.
							if (Bundle.name.Contains("."))
							{
								// Не нашли - попробуем без имени папки
								int cut = prefabName.LastIndexOf('/');
								if (cut > 0)
								{
									loadedAssetWithSubAssets = Bundle.LoadAssetWithSubAssets(prefabName.Substring(cut + 1));
									if (loadedAssetWithSubAssets.Length > 0)
										icon = loadedAssetWithSubAssets[0];
								}
							}
						}
					}

					AllPrefabs.Add(prefabName, icon);

					if (icon == null)
					{
						if (Bundle == null)
							Debug.LogWarning("Try load prefab=\"" + prefabName + "\" at bundle=" + Name + " but bundle is unloaded");
						else
							Debug.LogWarning("Undefined prefab=\"" + prefabName + "\" at bundle=" + Name);
					}
				}
				return icon;
			}

			public void	Set(AssetBundle bundle, UnityEngine.Object[] allObjects)
			{
				Bundle = bundle;
				// Each Set builds a fresh cache; without allObjects it starts empty and GetPrefab
				// fills it lazily.
				AllPrefabs = new Dictionary<string, UnityEngine.Object>(128);

				if (allObjects != null)
				{
					WithAllObjects = true;
					foreach (var o in allObjects)
					{
						// Грузим ВСЕ что есть в данном бандле
						if (o != null)
							AllPrefabs[o.name] = o;
					}
				}
			}
		}

		public delegate void PrefabLoadedFromBundle(string prefabName, UnityEngine.Object prefab);

		public class PrefabInfo
		{
			public ObjectFromBundleInfo		Info;
			public UnityEngine.Object			DirectLink;
		}

		#endregion
	}
}
