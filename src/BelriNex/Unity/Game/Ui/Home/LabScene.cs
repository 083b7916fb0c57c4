/*
 * Scene that owns a LabLayer and turns its callbacks into city requests for a bound laboratory.
 * Bind must run before either callback fires, because both use _lab.Index. Entering the scene
 * stack loads the high-poly unit assets, activation switches the background to the high-poly unit
 * environment, and leaving unloads the layer's images and disables the unit renderer.
 */
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Ui.Home
{
    using System;
    using UnityEngine;
    using Model.Config;
    using Model.User;
    using global::Unity.GameEngine;
    using Model.Types;

    public class LabScene : SceneBase
    {
        private LaboratoryBuilding _lab;

        private readonly LabLayer _layer;

        public LabScene()
            : base("Lab", BackingSceneMode.Transparent)
        {
            _layer = InstantiateLayer<LabLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
            _layer.Init();
        }

        public void Bind(LaboratoryBuilding lab)
        {
            _lab = lab;
            _layer.Bind(lab, OnNow, OnResearch);
        }

        private void OnResearch(IWeaponDescription desc)
        {
            // The reply to the call with false decides whether the same call is repeated with
            // true. Only on Success is the research recorded in statistics and sent again with
            // true; any other reply is only logged.
            var rv = Share.Client.City.Research(_lab.Index, desc.Type, desc.Id, false);
            if (rv == ChangeCityReply.Success)
            {
                StatisticUtils.Research(desc);
                Share.Client.City.Research(_lab.Index, desc.Type, desc.Id, true);
            }
            else
            {
                Debug.LogWarning("need message box error on start research " + rv);
            }
        }

        private void OnNow()
        {
            // Same pattern: the reply to the call with false gates the call with true, and any
            // other reply is only logged.
            var rv = Share.CityService.ImmediateComplete(_lab.Index, false);
            if ( rv == ChangeCityReply.Success )
            {
                Share.CityService.ImmediateComplete(_lab.Index, true);
            }
            else
            {
                Debug.LogWarningFormat("Immedaite complete failed: {0}", rv);
            }
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            _layer.UnloadImages();
            UnitRendererHelper.Disable();
        }

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();

            Share.PrefabLinks.UnitLinks.LoadHighpoly();
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.HighpolyUnits, 0);
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
        {
            return null;
        }
    }
}
