/*
 * Drives a building's visible damage and destruction. SetDestroyedPercent fires each phase's
 * effects once as health falls and, when shake materials are set, swaps renderer materials between
 * three damage stages, each with a shaking and a still variant. Update keeps the shaking variant
 * for three seconds after the last hit and applies the short horizontal bounce that ShakeBounce
 * requests. Setting Death runs a coroutine that shows the final explosion, hides the intact
 * geometry after a delay and reveals the ruined mesh, while SetRuined does the same at once.
 * Material copies are cached in a static dictionary keyed by the original material, so buildings
 * sharing a material also share its copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.GameEngine;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Components {
	public class ShowDestroyedBuilding : MonoBehaviour, IShowDestroyed, IHomeRestore, IShakeBounce, IShowDeath, IComponent {
		public DestroyPhase[] DestroyPhases;
		public GameObject[] ChangeShakeMaterials;
		public bool DisableShaking;
		public GameObject FinalExplosionSubmesh;
		public GameObject RuinedSubmesh;
		public float ChangeToRuinedDelay = 0.5f;
		public bool RandomRuinedRotation = true;

		/// <summary>
		/// Starts at -1 so the first SetDestroyedPercent call is never skipped as a repeat.
		/// </summary>
		private int _lastPercent = -1;
		private bool _death;

		private List<DestroyPhase> _phases;
		private BuildingRandomTrees _destroyTree;

		private const int ReplaceMaterialsStadies = 3;
		/// <summary>
		/// Shared by all instances: original material to its copies, indexed [stage, 0 = shaking /
		/// 1 = still].
		/// </summary>
		private static readonly Dictionary<Material, Material[,]> ReplaceMaterials = new Dictionary<Material, Material[,]>();
		/// <summary>
		/// Per instance, indexed [ChangeShakeMaterials index, stage, 0 = shaking / 1 = still].
		/// </summary>
		private Material[,,] _newMaterials;
		/// <summary>
		/// -1 means no damage stage is applied yet, and Update ignores shaking until one is.
		/// </summary>
		private int _lastMatIndex = -1;

		private const float ShakeDuration = 3f;
		private float _lastHitTime;
		private bool _lastShaked;

		public bool Death {
			get {
				return _death;
			}
			set {
				// Only the first switch to true starts the coroutine; setting false afterwards
				// does not reset _death.
				if (value && !_death) {
					_death = true;
					StartCoroutine(ShowDeath());
				}
			}
		}

		public bool NeedDestroyContainer {
			get {
				return false;
			}
		}

		public float ShakeBounceAmplitude = 1f;
		public float ShakeBounceDuration = 0.3f;
		/// <summary>
		/// Y is zero, so the bounce moves only along X and Z.
		/// </summary>
		private readonly Vector3 _shakeBounceDelta = new Vector3(0.03f, 0, 0.03f);
		private float _startShakeBounce;
		/// <summary>
		/// Offset currently added to localPosition; each frame adds only the difference, so the
		/// position returns to where it was once the bounce ends.
		/// </summary>
		private Vector3 _lastShakeBounce;

		/// <summary>
		/// For every phase effect that resolves to a prefab, reserves at least 16 pooled copies, or
		/// collects its materials for warm-up when no battle pool exists; inactive effects that are
		/// not prefabs are warmed up directly. The final explosion reserves 4.
		/// </summary>
		public void PrepareForBattle() {
			InstantiateBase o;
			var battlePoolManager = Share.Pools != null ? Share.Pools.BattlePool : null;
			if (DestroyPhases != null)
				foreach (var d in DestroyPhases) {
					if (d.EnabledEffects != null)
						foreach (var u in d.EnabledEffects) {
							o = InstantiateBase.PreInstantiate(u);
							if (o != null) {
								if (battlePoolManager != null)
									battlePoolManager.SetPoolMinCount(o.PrefabLink, 16);
								else
									MaterialWarmUp.CollectMaterialsFromObject(o.PrefabLink);
							} else if (!u.activeSelf) {
								MaterialWarmUp.CollectMaterialsFromObject(u);
							}
						}
				}

			if (FinalExplosionSubmesh != null) {
				o = InstantiateBase.PreInstantiate(FinalExplosionSubmesh);
				if (o != null) {
					if (battlePoolManager != null)
						battlePoolManager.SetPoolMinCount(o.PrefabLink, 4);
					else
						MaterialWarmUp.CollectMaterialsFromObject(o.PrefabLink);
				}
			} else {
				Debug.LogWarning($"Building {gameObject} has not FinalExplosionSubmesh", gameObject);
			}

			o = InstantiateBase.PreInstantiate(RuinedSubmesh);
			if (o != null)
				MaterialWarmUp.CollectMaterialsFromObject(o.PrefabLink);

			CreateDestroyedMaterials();

			if (_destroyTree == null)
				_destroyTree = GetComponent<BuildingRandomTrees>();

			if (_destroyTree != null && RuinedSubmesh != null)
				_destroyTree.PrepareForBattle(RuinedSubmesh.transform);
		}

		/// <summary>
		/// Repeated percents are ignored. A phase fires when percent drops to or below its Percent
		/// and is then removed, so it fires only once; for example, a phase at 50 fires on the
		/// first call with 50 or less.
		/// </summary>
		public void SetDestroyedPercent(int percent) {
			if (_lastPercent == percent)
				return;
			_lastPercent = percent;
			_lastHitTime = Time.time;

			if (_phases == null) {
				// Works on a copy so that removing fired phases leaves the serialized array
				// intact.
				_phases = new List<DestroyPhase>(DestroyPhases);
				CreateDestroyedMaterials();
				_destroyTree = GetComponent<BuildingRandomTrees>();
			}

			// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
			for (var i = _phases.Count; i-- > 0;) {
				var ph = _phases[i];
				if (ph == null || ph.Percent < percent)
					continue;

				_phases.RemoveAt(i);

				foreach (var go in ph.DisableEffects)
					if (go != null)
						go.SetActive(false);

				foreach (var go in ph.EnabledEffects)
					if (go != null)
						go.SetActive(true);
			}

			if (_newMaterials != null) {
				// Maps health to a stage: 100 gives -1 (no change), 70 gives (1-60/90)*3 = 1, so
				// stage 0; 40 gives 2, so stage 1; 10 or less gives 3, so stage 2.
				var newMatIndex = Mathf.RoundToInt(Mathf.Clamp01(1 - (percent-10) / 90f) * ReplaceMaterialsStadies) - 1;
				if (newMatIndex >= 0 && _lastMatIndex != newMatIndex) {
					_lastMatIndex = newMatIndex;
					// A new stage starts in the shaking variant unless shaking is disabled, and
					// Update switches it back after ShakeDuration.
					_lastShaked = !DisableShaking;
					UpdateShakeMaterials();
				}
			}
		}

		public void NeighborDropDown(BitGrid.Side side, bool skipAnimation) {
		}

		/// <summary>
		/// False is ignored; there is no path back from ruined.
		/// </summary>
		public void SetRuined(bool ruined) {
			if (!ruined)
				return;
			ShowFastDeath();
			MaterialUtils.ChangeMaterialAllChilds(RuinedSubmesh, Share.PrefabLinks.Buildings.RuinedBuilding);
		}

		public void ShakeBounce(float pause = 0f) {
			// Ignored after death, while a bounce is pending or running, or when amplitude or
			// duration is not positive.
			if (_death || _startShakeBounce > 0 || ShakeBounceAmplitude <= 0 || ShakeBounceDuration <= 0)
				return;
			// The pause pushes the start into the future, and Update treats the resulting negative
			// progress as waiting.
			_startShakeBounce = Time.time + pause;
		}

		public void Update() {
			if (!DisableShaking && _lastMatIndex >= 0) {
				// Shaking lasts ShakeDuration (3 s) after the last hit time recorded in
				// SetDestroyedPercent.
				var shaked = (Time.time < _lastHitTime + ShakeDuration);
				if (shaked != _lastShaked) {
					_lastShaked = shaked;
					UpdateShakeMaterials();
				}
			}
			if (_startShakeBounce > 0) {
				// Progress is negative during the pause and ends the bounce at 1 or more.
				var a = (Time.time - _startShakeBounce)/ShakeBounceDuration;
				if (a >= 0) {
					Vector3 bounce;
					if (a >= 1) {
						_startShakeBounce = 0;
						bounce = Vector3.zero;
					} else {
						// Oscillates at sin(time*100); with amplitude 1 the offset reaches at most
						// 0.03 on X and Z.
						bounce = _shakeBounceDelta * (Mathf.Sin(Time.time * 100f) * ShakeBounceAmplitude);
					}
					transform.localPosition += bounce - _lastShakeBounce;
					_lastShakeBounce = bounce;
				}
			}
		}

		/// <summary>
		/// Row i of _newMaterials was built from ChangeShakeMaterials[i], so the array order must
		/// not change after creation.
		/// </summary>
		private void UpdateShakeMaterials() {
			if (_newMaterials == null)
				return;
			for (var i = 0; i < ChangeShakeMaterials.Length; i++) {
				var mr = ChangeShakeMaterials[i].GetComponent<MeshRenderer>();
				mr.sharedMaterial = _newMaterials[i, _lastMatIndex, _lastShaked ? 0 : 1];
			}
		}

		/// <summary>
		/// Runs only once per instance. Stage k uses percent (k+1)/3, giving 1/3, 2/3 and 1, so the
		/// last stage keeps the original shader values.
		/// </summary>
		private void CreateDestroyedMaterials() {
			if (_newMaterials != null || ChangeShakeMaterials == null || ChangeShakeMaterials.Length <= 0)
				return;
			var count = ChangeShakeMaterials.Length;
			_newMaterials = new Material[count, ReplaceMaterialsStadies, 2];
			for (var i = 0; i < count; i++) {
				var go = ChangeShakeMaterials[i];
				var mr = go.GetComponent<MeshRenderer>();
				var origMat = mr.sharedMaterial;

				Material[,] replaceMats;
				const int unshakeId = 1;
				const int shakeId = 0;
				if (!ReplaceMaterials.TryGetValue(origMat, out replaceMats)) {
					replaceMats = new Material[ReplaceMaterialsStadies, 2];
					for (var k = 0; k < ReplaceMaterialsStadies; k++) {
						// ReSharper disable once PossibleLossOfFraction
						var percent = (k+1) / (float) ReplaceMaterialsStadies;
						replaceMats[k, shakeId] = CreateNewMaterial(origMat, true, percent);
						replaceMats[k, unshakeId] = CreateNewMaterial(origMat, false, percent);
					}
					ReplaceMaterials.Add(origMat, replaceMats);
				}

				for (var j = 0; j < ReplaceMaterialsStadies; j++)
					for (var s = 0; s < 2; s++)
						_newMaterials[i, j, s] = replaceMats[j, s];
			}
		}

		/// <summary>
		/// Scales the shake amplitude from 0 toward its original value, and the damage values from
		/// 1 toward their originals, by percent; for example, percent 1/3 with an original damage
		/// value of 0.4 gives 1 + (0.4-1)/3 = 0.8.
		/// </summary>
		private Material CreateNewMaterial(Material origMat, bool shaked, float percent) {
			var copyMat = Instantiate(origMat);
			copyMat.name = $"{origMat.name}_{Mathf.RoundToInt(percent*100)}%{(shaked ? " shacked" : string.Empty)}";
			copyMat.CopyPropertiesFromMaterial(origMat);// ВАЖНЫЙ ШАГ - копировать свойства других материалов
			// ReSharper disable StringLiteralTypo
			copyMat.EnableKeyword("WELVALIO_KW_5");
			// ReSharper restore StringLiteralTypo
			float orig;
			if (shaked) {
				// амплитуда является пропорцией от начальной
				orig = copyMat.GetFloat(ShaderConstants.MaterialShakeAmplitudeId);
				copyMat.SetFloat(ShaderConstants.MaterialShakeAmplitudeId, Mathf.Lerp(0, orig, percent));
				// Because copies are cached per original material, every building using that
				// material gets the same random phase.
				copyMat.SetFloat(ShaderConstants.MaterialShakeRandomPhaseId, UnityEngine.Random.value);
			} else {
				copyMat.SetFloat(ShaderConstants.MaterialShakeAmplitudeId, 0);
			}
			orig = copyMat.GetFloat(ShaderConstants.MaterialDmg1Id);
			copyMat.SetFloat(ShaderConstants.MaterialDmg1Id, Mathf.Lerp(1, orig, percent));
			orig = copyMat.GetFloat(ShaderConstants.MaterialDmg2Id);
			copyMat.SetFloat(ShaderConstants.MaterialDmg2Id, Mathf.Lerp(1, orig, percent));

			MaterialWarmUp.AddMaterial(copyMat);

			return copyMat;
		}

		/// <summary>
		/// Disables the turret, shows the explosion, waits ChangeToRuinedDelay, turns off all
		/// visuals except the two submeshes, then shows the ruin and hides the trees.
		/// </summary>
		private IEnumerator ShowDeath() {
			DisableTurret();

			if (FinalExplosionSubmesh != null)
				FinalExplosionSubmesh.SetActive(true);

			yield return new WaitForSeconds(ChangeToRuinedDelay);

			DisableAll(gameObject);

			RuinedEnable();

			if (_destroyTree != null)
				_destroyTree.HideAllTrees();

		}

		/// <summary>
		/// Unlike ShowDeath, this has no delay, hides the explosion and deactivates whole branches
		/// instead of disabling components.
		/// </summary>
		private void ShowFastDeath() {
			DisableTurret();

			if (FinalExplosionSubmesh != null)
				FinalExplosionSubmesh.SetActive(false);


			DisableAllFast(RuinedSubmesh);

			RuinedEnable();
		}

		private void RuinedEnable() {
			if (RuinedSubmesh == null)
				return;
			if (RandomRuinedRotation)
				RuinedSubmesh.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 4) * 90, 0);
			RuinedSubmesh.SetActive(true);
		}

		/// <summary>
		/// Only a turret controller that is a MonoBehaviour can be disabled this way.
		/// </summary>
		private void DisableTurret() {
			var go = GetComponent<ITurretController>();
			var obj = go as MonoBehaviour;
			if (obj != null) obj.enabled = false;
		}

		/// <summary>
		/// Recurses through the hierarchy, skipping inactive subtrees and both submeshes with their
		/// children. Per object it disables only the first match among particle emission, Renderer
		/// and Animator, but always visits the children.
		/// </summary>
		private void DisableAll(GameObject o) {
			if (o == RuinedSubmesh || o == FinalExplosionSubmesh || !o.activeSelf)
				return;

			var effect = o.GetComponent<ParticleSystem>();
			if (effect != null) {
				var eff = effect.emission;
				eff.enabled = false;
			} else {
				var renderer = o.GetComponent<Renderer>();
				if (renderer != null) {
					renderer.enabled = false;
				} else {
					var animator = o.GetComponent<Animator>();
					if (animator != null) {
						animator.enabled = false;
					}
				}
			}

			var t = o.transform;
			for (var i = 0; i < t.childCount; i++) {
				DisableAll(t.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// Builds the path from the root down to exclude's parent, and at each level deactivates
		/// every child except the next node on the path. At the last level every child is
		/// deactivated, including exclude itself, which RuinedEnable then reactivates.
		/// </summary>
		private void DisableAllFast(GameObject exclude) {
			var root = transform;
			var parents = new List<Transform> {root};
			if (exclude != null)
				for (var t = exclude.transform.parent; t != null && t != root; t = t.parent)
					parents.Insert(1, t);

			for (var i = 0; i < parents.Count; i++) {
				var t = parents[i];
				var excl = i + 1 < parents.Count ? parents[i + 1] : null;
				for (var j = 0; j < t.childCount; j++) {
					var ch = t.GetChild(j);
					if (ch != excl)
						ch.gameObject.SetActive(false);
				}
			}
		}
	}
}
