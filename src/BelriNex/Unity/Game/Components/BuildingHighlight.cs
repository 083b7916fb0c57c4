/*
 * Highlights a building by swapping each target renderer's shared material for a cloned copy and
 * animating that copy's color and intensity by selection state. It also plays a short scale bounce
 * when selection goes from None to Ok. Setting State only records the change and enables the
 * component. The next Update applies the change through StateChanged, then advances the bounce via
 * BuildingScaleUp.DoScaleUp and the per-renderer AnimateMaterial entries. Clones live in a static
 * cache that every instance shares, and the component disables itself when nothing is left to
 * animate.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class BuildingHighlight : MonoBehaviour, IBuildingHighlight
    {
        /// <summary>
        /// Maps each original material to its single highlight clone, so every renderer using the
        /// same original gets the same clone and animating it recolors all of them at once; no code
        /// in this class removes entries.
        /// </summary>
        private static readonly Dictionary<Material, Material> ReplaceMaterials = new Dictionary<Material, Material>();

        /// <summary>
        /// Half-period of the pulse: intensity runs 0 to 1 over 0.8 s and back, e.g. Time.time 1.2
        /// gives 1.2 / 0.8 = 1.5 and PingPong(1.5, 1) = 0.5.
        /// </summary>
        public const float HighlightDuration = 0.8f;
        public static readonly Color NormalColor = Color.white;
        public static readonly Color NewColor = Color.green;
        public static readonly Color HighlightColor = new Color(0.7f, 0.7f, 0.7f, 1);
        public static readonly Color WrongColor = new Color(0.8f, 0.0f, 0.0f, 1);

        [Header("Подсветка выделенного здания (что выделять)")]
        public MeshRenderer[] ApplyTo;

        private SelectionState _state;

        /// <summary>
        /// Parallel to ApplyTo by index; null until Init has captured the renderers' materials.
        /// </summary>
        private Material[] _originalMaterials;
        /// <summary>
        /// Null while State is None, which is how Update skips animation; otherwise it holds one
        /// entry per ApplyTo renderer.
        /// </summary>
        private AnimateMaterial[] _animate;

        /// <summary>
        /// Time.time when the bounce started; 0 means no bounce is running.
        /// </summary>
        private float _scaleAnimStartTime;

        private bool _needStateUpdate;

        private EffectsOnBuildingScript _effectsOnBuilding;

        /// <summary>
        /// A change is not applied here: it sets _needStateUpdate and re-enables the component so
        /// that the next Update calls StateChanged. Only None to Ok starts the bounce, and
        /// assigning the current value does nothing.
        /// </summary>
        public SelectionState State
        {
            get { return _state; }
            set
            {
                if (value != _state)
                {
                    if (_state == SelectionState.None && value == SelectionState.Ok)
                    {
                        DoAnimScale();
                    }

                    _state = value;
                    _needStateUpdate = true;

                    if (!enabled)
                    {
                        enabled = true;
                    }
                }
            }
        }

        private void Awake()
        {
            // Starting in None keeps Update from running until State is first set.
            if (State == SelectionState.None)
            {
                enabled = false;
            }

            // May be null; StateChanged checks it before playing effects.
            _effectsOnBuilding = GetComponent<EffectsOnBuildingScript>();
        }

        public void Update()
        {
            // Runs before the bounce so that StateChanged has filled an empty ApplyTo with this
            // object's renderer before DoScaleUp iterates it.
            if (_needStateUpdate)
            {
                _needStateUpdate = false;
                StateChanged();
            }

            if (_scaleAnimStartTime > 0)
            {
                // DoScaleUp returns false once 0.2 s have passed, after it has set the scale back
                // to 1.
                if (!BuildingScaleUp.DoScaleUp(_scaleAnimStartTime, ApplyTo))
                {
                    _scaleAnimStartTime = 0;
                }
            }

            if (_animate != null)
            {
                var intensity = Mathf.PingPong(Time.time / HighlightDuration, 1);

                var needReInit = false;
                foreach (var am in _animate)
                {
                    if (am == null) continue;

                    // A flag on any entry triggers one re-initialisation, which runs after every
                    // entry has been animated this frame.
                    if (am.MaterialsChanged) needReInit = true;

                    am.DoAnimate(intensity);
                }

                // Something replaced the renderer materials, so the cached originals are stale.
                // Restore originals only where the highlight copy is still applied, drop the cache,
                // go through None so Init captures the new materials, then reapply the previous state.
                if (needReInit)
                {
                    var prevState = State;

                    if (_originalMaterials != null)
                    {
                        for (var i = 0; i < ApplyTo.Length; ++i)
                        {
                            if (ApplyTo[i].sharedMaterial == ReplaceMaterials[_originalMaterials[i]])
                            {
                                ApplyTo[i].sharedMaterial = _originalMaterials[i];
                            }
                        }
                    }
                    _originalMaterials = null;

                    // Going through the setter and then calling StateChanged directly applies None
                    // at once with the cache cleared, so Init records whatever materials the
                    // renderers now have.
                    State = SelectionState.None;
                    StateChanged();

                    // This sets the update flag again, so the previous state is reapplied with
                    // fresh clones on the next Update; for that one frame the renderers show their
                    // new originals.
                    State = prevState;
                }
            }
        }

        /// <summary>
        /// Applies the current State to every renderer: it captures the originals on first use,
        /// puts back the original for None or the cached clone for the other states, and builds the
        /// AnimateMaterial that Update drives.
        /// </summary>
        private void StateChanged()
        {
            // With no targets configured, falls back to the MeshRenderer on this object.
            if (ApplyTo == null || ApplyTo.Length == 0)
            {
                ApplyTo = new[] { GetComponent<MeshRenderer>() };
            }

            if (_originalMaterials == null)
            {
                _originalMaterials = Init();
                // Init returns null when a renderer or its material is missing. In that case
                // nothing is swapped, _animate keeps its previous value, and the next call tries
                // Init again.
                if (_originalMaterials == null)
                {
                    return;
                }
            }

            // Allocated before the loop, so None leaves it null and every other state fills one
            // slot per renderer.
            _animate = State == SelectionState.None ? null : new AnimateMaterial[ApplyTo.Length];

            for (var i = 0; i < ApplyTo.Length; ++i)
            {
                var mesh = ApplyTo[i];
                var newMaterial = ReplaceMaterials[_originalMaterials[i]];

                AnimateMaterial animate;

                switch (State)
                {
                    case SelectionState.None:
                        newMaterial = _originalMaterials[i];
                        animate = null;
                        break;
                    case SelectionState.Ok:
                        // This is inside the loop, so PlayEffects runs once per renderer in
                        // ApplyTo.
                        if (_effectsOnBuilding != null)
                        {
                            _effectsOnBuilding.PlayEffects();
                        }
                        
                        // Reads the original's intensity so that the pulse starts at 1.5 times it,
                        // e.g. 2 becomes 3, and moves toward 1.
                        var intensity = _originalMaterials[i].GetFloat(ShaderConstants.MaterialIntensityId);
                        animate = new AnimateMaterial()
                        {
                            Mesh = mesh,
                            Mat = newMaterial,
                            ColorEnabled = true,
                            StartColor = NormalColor,
                            EndColor = HighlightColor,
                            IntensityEnable = true,
                            StartIntensity = intensity * 1.5f,
                            EndIntensity = 1,
                        };
                        break;
                    case SelectionState.Bad:
                        // Start and end values match, so Bad shows a steady red at intensity 2
                        // whatever the pulse value.
                        animate = new AnimateMaterial()
                        {
                            Mesh = mesh,
                            Mat = newMaterial,
                            ColorEnabled = true,
                            StartColor = WrongColor,
                            EndColor = WrongColor,
                            IntensityEnable = true,
                            StartIntensity = 2,
                            EndIntensity = 2,
                        };
                        break;
                    case SelectionState.New:
                        // Animates color only, white to green, and leaves intensity as copied from
                        // the original.
                        animate = new AnimateMaterial()
                        {
                            Mesh = mesh,
                            Mat = newMaterial,
                            ColorEnabled = true,
                            StartColor = NormalColor,
                            EndColor = NewColor,
                        };
                        break;
                    default:
                        throw new Exception("Undefined SelectionState=" + State);
                }

                // Assigns the shared clone rather than a per-renderer instance, which is the
                // object Update later compares against when restoring originals.
                mesh.sharedMaterial = newMaterial;

                if (_animate != null)
                {
                    _animate[i] = animate;
                }
            }

            // The component stays enabled only while there is something to animate, so None turns
            // Update off.
            enabled = _animate != null;
        }

        private void DoAnimScale()
        {
            _scaleAnimStartTime = Time.time;
        }

        /// <summary>
        /// Records each renderer's current shared material and creates a clone for any original not
        /// yet cached. It logs and returns null at the first missing renderer or material, so
        /// callers treat the whole set as not ready.
        /// </summary>
        private Material[] Init()
        {
            var materials = new Material[ApplyTo.Length];

            for (var i = 0; i < ApplyTo.Length; i++)
            {
                var m = ApplyTo[i];
                if (m == null)
                {
                    Debug.LogError("BuildingHighlight has null ApplyTo at " + gameObject.FullName(), gameObject);
                    return null;
                }

                var originalMaterial = m.sharedMaterial;
                if (originalMaterial == null)
                {
                    Debug.LogWarning("Null sharedMaterial at " + m.gameObject.FullName(), m);
                    return null;
                }

                materials[i] = originalMaterial;

                if (!ReplaceMaterials.ContainsKey(originalMaterial))
                {
                    // Besides Instantiate, the clone gets the original's properties and shader
                    // keywords copied explicitly, and a _Selected suffix on its name.
                    var newMaterial = Instantiate(originalMaterial);
                    newMaterial.name = originalMaterial.name + "_Selected";
                    newMaterial.CopyPropertiesFromMaterial(originalMaterial);
                    foreach (var keyword in originalMaterial.shaderKeywords)
                    {
                        newMaterial.EnableKeyword(keyword);
                    }
                    ReplaceMaterials.Add(originalMaterial, newMaterial);
                }
            }

            return materials;
        }
    }
}
