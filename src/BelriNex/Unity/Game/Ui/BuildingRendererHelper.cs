/*
 * Draws 3D building models into UI RawImage elements, one request at a time, through a single
 * shared off-screen renderer. AddToRender queues requests and shows a placeholder. OnUpdate is
 * hooked to the per-frame event only while work is pending. It takes the head request, has
 * LoadBuildingPrefab build and arrange a model in the load callback, and hands it to
 * BuildingRendererSimple, which fits it to the camera view. Static-texture requests store the
 * finished texture by description id and level, so later requests for the same pair are served at
 * once. All coordination runs through the static fields: the queue, the current request and the
 * load flag.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public static class BuildingRendererHelper
	{
		/// <summary>
		/// Created on first use of Renderer from the UI model camera and shared by every request,
		/// which is why only one building is handled at a time.
		/// </summary>
		private static BuildingRendererSimple _renderer;
		/// <summary>
		/// Per-instance copy of the last island ground material; the previous copy is destroyed
		/// before a new one is taken, so at most one is kept alive.
		/// </summary>
		private static Material _tempMaterial;
		/// <summary>
		/// Reset when a load starts and set by the load callback; OnUpdate will not complete the
		/// current request until it is true.
		/// </summary>
		private static bool _onPrefabLoaded;
		/// <summary>
		/// Finished static textures keyed by GetKey; filled only for static-texture requests.
		/// </summary>
		private static readonly Dictionary<int, Texture2D> BuildingCacheImages = new Dictionary<int, Texture2D>();
		/// <summary>
		/// Pending requests in arrival order; OnUpdate always takes index 0.
		/// </summary>
		private static readonly List<QueueBuildingToTexture> QueueToRender = new List<QueueBuildingToTexture>();
		/// <summary>
		/// Request currently being loaded and rendered, or null when idle.
		/// </summary>
		private static QueueBuildingToTexture _waitRender;

		private static BuildingRendererSimple Renderer
		{
			get
			{
				if (_renderer == null)
				{
					_renderer = new BuildingRendererSimple(Share.PrefabLinks.UiModelCamera);
				}
				return _renderer;
			}
		}

		/// <summary>
		/// Never reads or writes the texture cache: each call queues a fresh render and the result
		/// is not stored.
		/// </summary>
		public static void RenderBuildingToImage(BuildingDescription description, int level, RawImage image, int maxImageSize = 1024)
		{
			AddToRender(description, level, image, maxImageSize, false);
		}

		/// <summary>
		/// The first finished render for this description and level is cached; later calls for the
		/// same pair get that texture immediately without queuing.
		/// </summary>
		public static void RenderBuildingToTexture(BuildingDescription description, int level, RawImage image, int maxSize = 1024)
		{
			AddToRender(description, level, image, maxSize, true);
		}

		/// <summary>
		/// Goes through Renderer, so it creates the shared renderer if none exists yet.
		/// </summary>
		public static void Disable()
		{
			Renderer.Enabled = false;
		}

		/// <summary>
		/// Only pending requests are dropped; a request already in _waitRender still completes and
		/// can put its texture back into the cache.
		/// </summary>
		public static void ClearBuildingTextureCache()
		{
			BuildingCacheImages.Clear();
			QueueToRender.Clear();
		}

		/// <summary>
		/// Builds the display model inside the load callback: walls become three segments on a
		/// size-2 island, multi-cell buildings (not traps or turrets) sit on an island matching
		/// their width, and everything else is shown as the bare prefab.
		/// </summary>
		private static void LoadBuildingPrefab(BuildingDescription description, int level)
		{
			_onPrefabLoaded = false;
			Share.PrefabLinks.Buildings.LoadBuildingPrefab(description, level, BuildingDestination.Home, delegate(string prefabName, UnityEngine.Object o)
		    {
		        // Marked finished before the type check, so a load that yields no GameObject still
		        // lets OnUpdate move on, but no new model is handed to the renderer.
		        _onPrefabLoaded = true;
		        var prefab = o as GameObject;
		        if (prefab == null)
		        {
		            return;
		        }
		        GameObject buildingGo = UnityEngine.Object.Instantiate(prefab);
		        int islandSize = description.Width.IntValue;
		        List<Renderer> toScale = null;
		        GameObject model;
		        Vector3 offset = Vector3.zero;
		        // Decorative trees are hidden so only the building itself is drawn.
		        BuildingRandomTrees randomTrees = buildingGo.GetComponent<BuildingRandomTrees>();
		        if (randomTrees != null)
		        {
		            randomTrees.HideAllTrees();
		        }

		        if (description.IsWall)
		        {
		            // Three copies spaced one unit apart along x (-1.3, -0.3, 0.7) at z -1.1; the
		            // first gets SetWalls(false, false) and the next two SetWalls(true, false).
		            model = CreateInfoContainer(2, false);
		            buildingGo.transform.SetParent(model.transform, false);
		            buildingGo.transform.localPosition = new Vector3(-1.3f, 0f, -1.1f);
		            WallJoiner joiner = buildingGo.GetComponent<WallJoiner>();
		            joiner.SetWalls(false, false);
		            buildingGo = UnityEngine.Object.Instantiate(prefab);
		            buildingGo.transform.SetParent(model.transform, false);
		            buildingGo.transform.localPosition = new Vector3(-0.3f, 0f, -1.1f);
		            joiner = buildingGo.GetComponent<WallJoiner>();
		            joiner.SetWalls(true, false);
		            buildingGo = UnityEngine.Object.Instantiate(prefab);
		            buildingGo.transform.SetParent(model.transform, false);
		            buildingGo.transform.localPosition = new Vector3(0.7f, 0f, -1.1f);
		            joiner = buildingGo.GetComponent<WallJoiner>();
		            joiner.SetWalls(true, false);
		        }
		        else if (islandSize > 1 && !description.IsTrap && !description.IsTurret)
		        {
		            // Ships use the island variant with a hole.
		            model = CreateInfoContainer(islandSize, description.SpecialType == SpecialBuilding.Ship);
		            buildingGo.transform.SetParent(model.transform, false);
		            buildingGo.transform.localPosition = Vector3.zero;
                    // Camps skip all ground and fill adjustments and are shown as instantiated.
                    if (description.SpecialType != SpecialBuilding.Camp)
                    {
		                GameObject groundGo = Utils.FindRecursive(buildingGo, "Ground");
                        if (groundGo != null)
                        {
                            MeshRenderer groundRenderer = groundGo.GetComponent<MeshRenderer>();
                            if (groundRenderer != null)
                            {
                                if (_tempMaterial != null)
                                {
                                    UnityEngine.Object.Destroy(_tempMaterial);
                                }
                                // Reading .material gives this renderer its own material instance,
                                // so clearing its textures below does not alter the shared asset.
                                _tempMaterial = groundRenderer.material;
                                _tempMaterial.mainTexture = null;
                                if (_tempMaterial.HasProperty(ShaderConstants.MaterialMainAlphaId))
                                {
                                    _tempMaterial.SetTexture(ShaderConstants.MaterialMainAlphaId, null);
                                }
                            }
                        }
                        IBuildingChangeFill changeFill = buildingGo.GetComponentInChildren<IBuildingChangeFill>();
                        if (changeFill != null)
                        {
                            // Buildings with a fill component are always shown full.
                            changeFill.SetFill(Model.User.BuildingFill.Full);
                            if (description.SpecialType == SpecialBuilding.SteamMine || description.SpecialType == SpecialBuilding.SteamStorage)
                            {
                                if (changeFill is StorageBuildingSwitcher2)
                                {
                                    ((StorageBuildingSwitcher2)changeFill).DisableEffectInFill();
                                }
                            }
                        }
                        if (description.SpecialType == SpecialBuilding.SteamMine)
                        {
                            // Glow rings are hidden here; OnModelUpdated re-enables them with a
                            // material scaled to the final model scale.
                            toScale = FixGlowRing(buildingGo);
                        }
                    }
		        }
		        else
		        {
		            // Traps, turrets and single-cell buildings get no island container.
		            model = buildingGo;
		            if (description.IsTrap)
		            {
		                var wiggles = buildingGo.GetComponentsInChildren<TranslateWiggle>();
		                foreach (TranslateWiggle wiggle in wiggles)
		                {
		                    // Wiggle animation is switched off so the trap renders still.
		                    wiggle.RotateOnlyWhenVisible = false;
		                    wiggle.enabled = false;
		                }
		            }
                    else if (description.IsTurret)
                    {
                        // Both ground objects are hidden so the turret is drawn without its base.
                        GameObject groundGo = Utils.FindRecursive(buildingGo, "Ground");
                        if (groundGo != null)
                        {
                            groundGo.gameObject.SetActive(false);
                        }
                        groundGo = Utils.FindRecursive(buildingGo, "Ground_Turrets");
                        if (groundGo != null)
                        {
                            groundGo.gameObject.SetActive(false);
                        }

                        if (description.SpecialType == SpecialBuilding.TurretAirSweeper || description.SpecialType == SpecialBuilding.TurretTesla)
                        {
                            // Lifts these two turret types 0.2 units; the offset is added after
                            // fitting in OnModelUpdated.
                            offset = new Vector3(0f, 0.2f, 0f);
                        }

		                var turret = buildingGo.GetComponentInChildren<ITurretController>();
                        if (turret != null)
		                {
                            // Adds a rotation component that turns the turret continuously in the
                            // preview.
                            buildingGo.AddComponent<HomeTurretRotateSimple>().Init(turret, Vector3.back, 40f);
		                }
		            }
		        }
		        // Offset and scale list are stored before the model is handed over; OnModelUpdated
		        // reads both and clears the scale list after use.
		        Renderer.SetModelOffset(offset);
		        Renderer.SetToScale(toScale);
		        Renderer.SetModel(model);
		    });
		}

		/// <summary>
		/// Null images are ignored. A cache hit is possible only for static textures; otherwise the
		/// request is queued and the image shows a placeholder. Duplicate requests are not merged,
		/// so the same image queued twice renders twice.
		/// </summary>
		private static void AddToRender(BuildingDescription description, int level, RawImage image, int maxSize, bool staticTexture)
		{
			if (image == null)
			{
				return;
			}

		    int key = GetKey(description, level);
			Texture2D tex;
			if (!staticTexture || !BuildingCacheImages.TryGetValue(key, out tex))
			{
			    // Subscribes when the queue goes from empty to non-empty, removing any existing
			    // subscription first, so OnUpdate is never added twice while work is pending.
			    if (QueueToRender.Count == 0)
			    {
			        MonoBehaviourEvents.Instance.OnUpdate -= OnUpdate;
			        MonoBehaviourEvents.Instance.OnUpdate += OnUpdate;
			    }
			    QueueToRender.Add(new QueueBuildingToTexture
			    {
                    Description = description,
			        Level = level,
			        Image = image,
			        MaxSize = maxSize,
                    StaticTexture = staticTexture,
                });
			    // Placeholder shown until OnUpdate completes this request.
			    tex = EmptyTexture.GetEmptyTexture();
			}
		    image.texture = tex;
		}

		/// <summary>
		/// Runs once per frame while work is pending. For the current request it calls
		/// RenderToRawImage once, guarded by CalculatedSize, and a true result defers completion to
		/// a later frame. It then finishes when the load callback has run and the renderer is
		/// ready. When idle it starts the next request, and it unsubscribes once nothing is left.
		/// </summary>
		private static void OnUpdate()
		{
		    if (_waitRender != null)
		    {
		        // The image was destroyed, so the request is abandoned without caching.
		        if (_waitRender.Image == null)
		        {
		            _waitRender = null;
		        }
		        else
		        {
		            bool wait = false;
		            if (!_waitRender.CalculatedSize)
		            {
		                _waitRender.CalculatedSize = true;
                        if (Renderer.RenderToRawImage(_waitRender.Image, Share.UiEngine.UiCanvas.scaleFactor, _waitRender.MaxSize))
                        {
		                    wait = true;
		                }
		            }
                    // Completion needs the load callback to have run and the renderer to report
                    // Ready.
                    if (!wait && _onPrefabLoaded && Renderer.Ready)
                    {
                        if (_waitRender.StaticTexture)
                        {
                            Texture2D tex = Renderer.GetTexture();
                            _waitRender.Image.texture = tex;
                            // Overwrites any existing entry for the same key.
                            BuildingCacheImages[GetKey(_waitRender.Description, _waitRender.Level)] = tex;
                        }
                        _waitRender = null;
                    }
		        }
		    }
		    if (_waitRender == null)
		    {
		        // Skips queued requests whose images were destroyed in the meantime.
		        while (QueueToRender.Count > 0 && QueueToRender[0].Image == null)
		        {
		            QueueToRender.RemoveAt(0);
		        }
                if (QueueToRender.Count > 0)
                {
                    _waitRender = QueueToRender[0];
                    QueueToRender.RemoveAt(0);
		            // The next load starts in the same frame; its completion is checked on later
		            // frames.
		            LoadBuildingPrefab(_waitRender.Description, _waitRender.Level);
                }
		    }
		    if (_waitRender == null && QueueToRender.Count == 0)
		    {
                MonoBehaviourEvents.Instance.OnUpdate -= OnUpdate;
		    }
		}

		private static int GetKey(BuildingDescription description, int level)
		{
			// Id in the upper bits, level in the low 16: id 3, level 5 gives 3<<16 | 5 = 196613.
			// Keys stay distinct only while level is within 0–65535.
			return description.Id << 16 | level;
		}

		/// <summary>
		/// Returns an empty root holding the island prefab at its origin; callers parent the
		/// building under the same root.
		/// </summary>
		private static GameObject CreateInfoContainer(int islandSize, bool withHole)
		{
			var container = new GameObject("BuildingInfoModel");
			GameObject go = UnityEngine.Object.Instantiate(Share.PrefabLinks.GetInfoIslandBySize(islandSize, withHole));
			go.transform.SetParent(container.transform, false);
			go.transform.localPosition = Vector3.zero;
			return container;
		}

		/// <summary>
		/// Deactivates every MeshRenderer whose only shared material is named "Glow Ring" and
		/// returns them, or null if none match.
		/// </summary>
		private static List<Renderer> FixGlowRing(GameObject bld)
		{
		    List<Renderer> renderers = null;
		    MeshRenderer[] renderersArr = bld.GetComponentsInChildren<MeshRenderer>();
		    foreach (MeshRenderer renderer in renderersArr)
		    {
		        if (renderer.sharedMaterials.Length == 1 && renderer.sharedMaterials[0].name == "Glow Ring")
		        {
		            renderer.gameObject.SetActive(false);
		            if (renderers == null)
		            {
		                renderers = new List<Renderer>();
		            }
		            renderers.Add(renderer);
		        }
		    }
		    return renderers;
		}
	}

    /// <summary>
    /// One pending render request; CalculatedSize records that RenderToRawImage has already been
    /// called for it.
    /// </summary>
    internal class QueueBuildingToTexture
    {
        public BuildingDescription Description;
        public int Level;
        public RawImage Image;
        public int MaxSize;
        public bool StaticTexture;
        public bool CalculatedSize;
    }

    /// <summary>
    /// Positions and scales the current model so it fills the render camera view at a fixed viewing
    /// angle.
    /// </summary>
    internal class BuildingRendererSimple : ModelRendererSimple
    {
        /// <summary>
        /// Upper limit on the fit scale, so small models are not blown up past 1.4×.
        /// </summary>
        private const float MaxScale = 1.4f;
        private static readonly Quaternion DefRotation = Quaternion.Euler(-20f, -45f, 20f);
        /// <summary>
        /// Scaled copies keyed by original material and shared by all instances; a copy keeps the
        /// scale from its first creation, and later calls reuse it unchanged.
        /// </summary>
        private static readonly Dictionary<Material, Material> ReplaceMaterials = new Dictionary<Material, Material>(); 

        private Vector3 _localOffset;
        private List<Renderer> _toScale;

        public BuildingRendererSimple(GameObject prefab) : base(prefab)
        {
        }

        public void SetModelOffset(Vector3 localOffset)
        {
            _localOffset = localOffset;
        }

        public void SetToScale(List<Renderer> toScale)
        {
            _toScale = toScale;
        }

        /// <summary>
        /// Resets the transform, measures bounds with no rotation and unit scale, then applies
        /// DefRotation. It measures a bounding box through the rotated transform against the
        /// camera's view size, scales by the smaller ratio, and moves the box centre to the view
        /// centre.
        /// </summary>
        protected override void OnModelUpdated()
        {
            if (Model == null)
            {
                return;
            }

            Transform tr = Model.transform;
            tr.localPosition = Vector3.zero;
            tr.localRotation = Quaternion.identity;
            tr.localScale = Vector3.one;
            Bounds bounds = Model.CalcBounds();
            tr.localRotation = DefRotation;
            Vector3 ext = bounds.extents;
            // For a flat building with extents (2,1,2), the ratio is 0.5, so the factor is 4 and
            // the height box runs from -1 to 0.25. Only the lower part then counts for height fit
            // and centring. A model taller than it is wide uses its full height.
            float heightFactor = ext.y / Mathf.Max(ext.x, ext.z) > 1f ? 1 : 4;
            Vector3 offset = bounds.center - tr.position;
            // Opposite bottom corners across the x–z diagonal; after rotation their x distance
            // gives the model's on-screen width.
            Vector3 beginCube = new Vector3(ext.x, -ext.y, -ext.z) + offset;
            Vector3 endCube = new Vector3(-ext.x, -ext.y, ext.z) + offset;
            Vector3 heightCubeEnd = new Vector3(ext.x, ext.y / heightFactor, ext.z) + offset;
            Vector3 heightCubeBegin = new Vector3(-ext.x, -ext.y, -ext.z) + offset;

            // Measures the view on a plane 70% of the way from the near to the far clip plane.
            float dist = Mathf.Lerp(RenderCamera.nearClipPlane, RenderCamera.farClipPlane, 0.7f);
            Vector3 leftDownPoint = RenderCamera.ViewportToWorldPoint(new Vector3(0f, 0f, dist));
            Vector3 rightUpPoint = RenderCamera.ViewportToWorldPoint(new Vector3(1f, 1f, dist));
            Vector3 centralPoint = RenderCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, dist));

            float width = rightUpPoint.x - leftDownPoint.x;
            // Measured while localScale is still one, so this ratio is directly the scale that
            // fills the width.
            float scaleX = Mathf.Abs(width / (tr.TransformPoint(beginCube).x - tr.TransformPoint(endCube).x));

            float height = rightUpPoint.y - leftDownPoint.y;
            float scaleY = Mathf.Abs(height / (tr.TransformPoint(heightCubeEnd).y - tr.TransformPoint(heightCubeBegin).y));
            // The smaller ratio keeps both dimensions in view: scaleX 2.0 and scaleY 1.2 give 1.2,
            // and anything above 1.4 is capped.
            float newScale = Mathf.Min(scaleX, scaleY);
            if (newScale > MaxScale)
            {
                newScale = MaxScale;
            }

            tr.localScale = new Vector3(newScale, newScale, newScale);
            // Centre of the measured box after scaling, in world space; subtracting it from the
            // view centre centres the model.
            Vector3 c = tr.TransformPoint(
                Mathf.Lerp(endCube.x, beginCube.x, 0.5f),
                Mathf.Lerp(heightCubeBegin.y, heightCubeEnd.y, 0.5f),
                Mathf.Lerp(heightCubeBegin.z, heightCubeEnd.z, 0.5f)
                );
            Vector3 p = centralPoint - c;
            tr.localPosition = p + _localOffset;
            if (_toScale != null)
            {
                foreach (Renderer r in _toScale)
                {
                    if (r != null)
                    {
                        // Glow ring sprite scale follows the model scale, then the renderer is
                        // shown again; the list is cleared so this happens once per model.
                        r.material = GetScaled(r.sharedMaterial, newScale);
                        r.gameObject.SetActive(true);
                    }
                }
                _toScale = null;
            }
        }

        /// <summary>
        /// Copies the material and multiplies its sprite-scale property by scale, caching the copy
        /// per original material.
        /// </summary>
        private static Material GetScaled(Material origMaterial, float scale)
        {
            Material newMaterial;
            if (!ReplaceMaterials.TryGetValue(origMaterial, out newMaterial))
            {
                newMaterial = UnityEngine.Object.Instantiate(origMaterial);
                newMaterial.CopyPropertiesFromMaterial(origMaterial);
                float curScale = newMaterial.GetFloat(ShaderConstants.MaterialSpriteScaleId);
                newMaterial.SetFloat(ShaderConstants.MaterialSpriteScaleId, curScale * scale);
                ReplaceMaterials[origMaterial] = newMaterial;
            }

            return newMaterial;
        }
    }
}
