/*
 * Runs the artifact screen: the constructor creates its UI layer, and entering the scene stack
 * loads the artifact prefab asynchronously. The loaded instance is parented under Root, moved to
 * the main camera's pose, and given the number of collected pieces to display. When Set is called
 * with playAddNewPart, the layer and the model first show one piece fewer. The model then plays
 * its add animation, and its OnAddedNewFace callback updates the layer to the full count. Leaving
 * the stack destroys the instance, so the next entry loads a fresh one.
 */
using System.Collections.Generic;
using Common.Nexus;
using static global::Unity.Bundles.ConfigWithBundleList;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using Unity.Utils;
using Debug = UnityEngine.Debug;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Pve
{
    public class ArtifactScene : SceneBase
    {
        private const string ArtifactPrefabName = "ArtifactContainer";

        #region Fields
        private readonly ArtifactLayer _layer;
        private GameObject _artefact;
        private bool _playAddNewPart;
        #endregion

        public ArtifactScene()
            : base("Artifact", BackingSceneMode.Transparent)
        {
            _layer = InstantiateLayer<ArtifactLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
        }

        #region Properties
        /// <summary>
        /// Fixed total number of artifact pieces, used as the denominator on the layer.
        /// </summary>
        public static int ArtifactAllPieces
        {
            get { return 6; }
        }

        /// <summary>
        /// Collected count is taken from NumberOfSetBits of the user's PvE quest artifact value.
        /// </summary>
        public static int ArtifactCollectedPieces
        {
            get { return Share.User.Pve.Quests.Artifact.NumberOfSetBits(); }
        }
        #endregion

        #region Methods
        public void Set(bool playAddNewPart)
        {
            _playAddNewPart = playAddNewPart;
            // Hides the piece about to be animated; for example, 3 collected with playAddNewPart
            // gives 2 of 6, and Mathf.Max keeps 0 collected from going negative.
            _layer.UpdateInfo(Mathf.Max(0, ArtifactCollectedPieces - ((playAddNewPart) ? 1 : 0)), ArtifactAllPieces, false);
            // Does nothing until the prefab has loaded; OnArtifactLoaded repeats the placement
            // once the instance exists.
            PositionArtifact();
        }

        protected override void Init()
        {
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.PveArtifact, 0);
            // Repeated on every activation so the model follows the main camera's current pose.
            PositionArtifact();
            UiBackground3D.Enable(this);
        }

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            // The instance survives only while the scene is on the stack, so a null here means the
            // prefab must be loaded again.
            if (_artefact == null)
            {
                Share.PrefabLinks.PveLinks.LoadPrefab(ArtifactPrefabName, OnArtifactLoaded);
            }
            else
            {
                // Kept hidden until PositionArtifact reactivates it on activation.
                _artefact.SetActive(false);
            }
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            if (_artefact != null)
            {
                Object.Destroy(_artefact);
                // Nulling the field makes the next OnEnterSceneStack start a new load.
                _artefact = null;
            }
            UiBackground3D.Disable();
        }

        private void OnArtifactLoaded(string prefabName, Object prefab)
        {
            // The load can finish after the scene has left the stack; the result is then dropped,
            // so no instance is left behind.
            if (!OnStack) return;
            if (prefab == null)
            {
                Debug.LogWarning("Error load artifact prefab");
                return;
            }
            var parent = Root.transform;
            _artefact = (GameObject)Object.Instantiate(prefab);
            // With worldPositionStays set to false, the prefab's own local transform is kept
            // relative to Root.
            _artefact.transform.SetParent(parent, false);
            PositionArtifact();
        }

        private void PositionArtifact()
        {
            if (_artefact == null) return;
            _artefact.SetActive(true);
            // Needs a camera tagged as main in the scene.
            var cameraTransform = Camera.main.transform;
            _artefact.transform.position = cameraTransform.position;
            _artefact.transform.localRotation = cameraTransform.localRotation;
            // Same count as in Set: one fewer while the add animation is pending, never below
            // zero.
            var parts = Mathf.Max(0, (!_playAddNewPart) ? ArtifactCollectedPieces : (ArtifactCollectedPieces - 1));
            var behaviour = _artefact.GetComponentInChildren<ArtifactAnimation>();
            behaviour.Set(parts);
            if (_playAddNewPart)
            {
                behaviour.AddOneFace();
                behaviour.OnAddedNewFace = OnAddedNewFace;
            }
            else behaviour.OnAddedNewFace = null;
        }

        private void OnAddedNewFace()
        {
            // Called by the animation when the new face is added; the layer now shows the full
            // collected count.
            _layer.UpdateInfo(ArtifactCollectedPieces, ArtifactAllPieces, _playAddNewPart);
        }

        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            return null;
        }
        #endregion
    }
}
