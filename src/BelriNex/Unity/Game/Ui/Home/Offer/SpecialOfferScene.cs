/*
 * Owns one SpecialOfferLayer and closes the scene when the layer closes or its timer reaches zero.
 * Buying asks for confirmation before passing the offer to PaymentUtils.BuyOffer. Entering the
 * stack stops any moving camera, reactivation rechecks that the offer is still current, and
 * leaving the stack unloads sprites.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using BelriNex.Unity.Game.Ui.Home.Offer;
using BelriNexShare = BelriNex.Unity.Game.Share;
using BelriNex.Model.User;
using BelriNex.Model.Types;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using ShareUtils = BelriNex.Unity.Game.ShareUtils;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class SpecialOfferScene : SceneBase
	{
		public SpecialOfferLayer Layer { get; private set; }
		
		public SpecialOfferScene()
			: base("SpecialOffer", BackingSceneMode.Transparent)
		{
			Layer = InstantiateLayer<SpecialOfferLayer>(BelriNexShare.UiLayerManager, LayerUiMode.Base, true);
			Layer.Init(Close, OnBuy, Close);
		}

		private void OnBuy()
		{
			var offer = PaymentUtils.Offer();
			
			if (offer.HasValue)
			{
			
				// When the confirm box returns false, the purchase goes ahead at once; otherwise
				// it runs from the confirm callback.
				if (!MessageBoxLayer.ShowConfirmSpecialOfferBuy(offer.Value, (() => OnSpecialOfferConfirm(offer.Value))))
				{
					OnSpecialOfferConfirm(offer.Value);
				}
			}
			else
			{
				// There is no active offer any more, so there is nothing to buy.
				Close();
			}
		}

		private void OnSpecialOfferConfirm(SpecialOffer offer)
		{
			PaymentUtils.BuyOffer(offer);
			Close();
		}

		protected override void OnActivated()
		{
			base.OnActivated();
			Layer.CheckOffer();
		}

		protected override void OnEnterSceneStack()
		{
			base.OnEnterSceneStack();

			if (BelriNexShare.Graphics.Camera3D.AnimatorMoving)
			{
				BelriNexShare.Graphics.Camera3D.StopAnimatorMove();
				BelriNexShare.Graphics.ResetCamera();
			}
		}

		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();
			Layer.UnloadSprites();
		}

		protected override void Init()
		{
		}

		protected override IInputState CreateInputState(IList<Touch> touches)
		{
			return null;
		}
	}
}
