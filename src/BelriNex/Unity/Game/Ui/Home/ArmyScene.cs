/*
 * Wraps ArmyLayer in a scene named Army with a transparent backing mode, creating and initializing
 * the layer once in the constructor. Bind and Overview choose the first tab and return the scene
 * for chaining. While the scene is active, queue changes of constructed producer buildings and
 * city weapon changes are forwarded to the layer's refresh. Deactivation unsubscribes them and
 * clears the one-time close action.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class ArmyScene : SceneBase
	{
        private readonly ArmyLayer _layer;

        public ArmyScene() 
            : base("Army", BackingSceneMode.Transparent)
        {
            _layer = InstantiateLayer<ArmyLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _layer.Init();
        }

        public ArmyLayer Layer
        {
            get { return _layer; }
        }
        
        protected override void Init()
        {
        }
        
        public ArmyScene Bind(ProducerBuilding producer)
        {
            _layer.Bind(producer);
            return this;            
        }
        
		public ArmyScene Overview()
		{
            _layer.BindSummary();
            return this;
		}

		/// <summary>
		/// Returns null for every touch list.
		/// </summary>
		protected override IInputState CreateInputState(IList<Touch> touches)
		{
			return null;
		}

        protected override void OnActivated()
        {
            base.OnActivated();

            AddHandlers();
            OnSomethingChanged();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            RemoveHandlers();
            Layer.SetCloseAction(null);
        }

        private void AddHandlers()
        {
            // Subscribes the producer buildings that are constructed when activation runs.
            // RemoveHandlers repeats the same query to unsubscribe.
            foreach (ProducerBuilding b in BuildingsUtils.ConstructedBuildings<ProducerBuilding>(Share.City.Buildings))
            {
                b.QueueChanged += OnSomethingChanged;
            }

            Share.City.Weapons.Changed += OnSomethingChanged;
        }

        private void RemoveHandlers()
        {
            foreach (ProducerBuilding b in BuildingsUtils.ConstructedBuildings<ProducerBuilding>(Share.City.Buildings))
            {
                b.QueueChanged -= OnSomethingChanged;
            }

            Share.City.Weapons.Changed -= OnSomethingChanged;
        }

        /// <summary>
        /// The action is stored on the layer, runs when it closes, and is cleared on deactivation.
        /// </summary>
        public void SetOneTimeOnClose(Action onClose)
        {
            Layer.SetCloseAction(onClose);
        }

        private void OnSomethingChanged()
        {
            _layer.OnSomethingUpdated();
        }
    }
}
