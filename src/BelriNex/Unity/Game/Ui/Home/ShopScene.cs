/*
 * Presents the shop as a scene built around a single ShopLayer. The constructor wires the layer's
 * callbacks to this class's purchase handlers for treasure, shields, buildings and special offers.
 * Most public Show* methods freeze scene UI, ask the layer for one category and pass
 * PushAndUnfreeze as the ready callback, so the scene is pushed and unfrozen only once the layer
 * calls back. Gem purchases call the city service first with a false final flag and repeat the
 * call with true only when it returns Success; other replies go to ShowBuyForGemsReply. The static
 * helpers share the scratch array _tempInts, filled with per-description building counts, to find
 * buildings still placeable at the current HQ level.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using ResourceId = BelriNex.Model.Types.ResourceId;
using SpecialBuilding = BelriNex.Model.Config.SpecialBuilding;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class ShopScene : SceneBase
	{
		private readonly ShopLayer _shopLayer;

		public ShopScene()
			: base ("Shop")
		{
			// The layer is created through the shared UI layer manager in Base mode and kept for
			// the scene's lifetime.
			this._shopLayer = this.InstantiateLayer<ShopLayer> (Share.UiLayerManager, LayerUiMode.Base);
			// Callback order is close, treasure opened, treasure buy, real-goods buy, shield buy,
			// building buy and offer buy, followed by the configured real goods list.
			this._shopLayer.Init (
				this.Close,
				this.OnTreasureOpened,
				this.TreasureBuyWithConfirm,
				PaymentUtils.GoodsBuy,
				this.ShieldBuy,
				this.BuildingBuy,
				this.ConfirmAndBuyOffer,
				Share.ConfigCity.Shop.RealGoods
				);

			// Preselects the "defence" category with a null ready callback, so constructing the
			// scene pushes nothing onto the scene stack.
			this._shopLayer.BuildingCategory("defence", 0, true, null, true);
			// The social billing helper is set up only when a social network exists;
			// GetPriceWithCurrency uses the same test to pick a price source.
			if (Share.Socnet != null)
				BillingSocialHelper.Init ();
		}

		private void ConfirmAndBuyOffer (SpecialOffer offer)
		{
			// When the confirm call returns false, the offer is bought at once; otherwise the
			// purchase runs only from the dialog's confirm action.
			if (!MessageBoxLayer.ShowConfirmSpecialOfferBuy (offer, () => PaymentUtils.BuyOffer (offer)))
				PaymentUtils.BuyOffer (offer);
		}

		private void Push ()
		{
			// Backgrounds are disabled before the shop goes onto the scene stack.
			Share.Graphics.DisableBackgrounds ();
			Share.Scenes.Push (this);
		}

		/// <summary>
		/// Serves as the layer's ready callback and releases the Scene freeze set by the Show*
		/// methods.
		/// </summary>
		private void PushAndUnfreeze ()
		{
			Push ();
			Share.UiEngine.Freezer.Unfreeze (UiFreezeType.Scene);
		}

		public void ShowCategories ()
		{
			// Categories get the push callback through ShowCategoryImages, so the scene appears
			// only after the layer calls it.
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.ShowCategoryImages (this.PushAndUnfreeze);
			this._shopLayer.ShowCategories ();
		}

		public void ShowTreasureCategory ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			// Opens the Gems treasure page; SetBack(null) clears the header's back action.
			this._shopLayer.TreasureCategory (ResourceId.Gems, this.PushAndUnfreeze, true);
			this._shopLayer.Header.SetBack (null);
		}

		/// <summary>
		/// Gold and Steam open their own pages; Gems and every other resource fall back to the Gems
		/// page.
		/// </summary>
		public void ShowTreasureResource (ResourceId resource)
		{
			switch (resource) {
				case ResourceId.Gold:
					this.ShowTreasureGold ();
					break;
				case ResourceId.Steam:
					this.ShowTreasureSteam ();
					break;
				default:
					this.ShowTreasureCategory ();
					break;
			}
		}

		public void ShowTreasureGold ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.TreasureCategory (ResourceId.Gold, this.PushAndUnfreeze, true);
			this._shopLayer.Header.SetBack (null);
		}

		public void ShowTreasureSteam ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.TreasureCategory (ResourceId.Steam, this.PushAndUnfreeze, true);
			this._shopLayer.Header.SetBack (null);
		}

		public void ShowShieldCategory ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.ShowShieldCategory (this.PushAndUnfreeze);
		}

		public void ShowBuilder ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.ShowBuilder (this.PushAndUnfreeze);
		}

		public void ShowBuilding (int descId)
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			// The category is looked up from descId, and descId is also passed to the layer. The
			// ready callback goes to BuildingCategory, so ShowCategoryImages gets null.
			this._shopLayer.BuildingCategory (Share.ConfigCity.Shop.FindCategory (descId), 0, false, this.PushAndUnfreeze, true, descId);
			this._shopLayer.ShowCategoryImages (null);
		}

		public void ShowResourcesCategory ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.ShowResourcesCategory (this.PushAndUnfreeze);
		}

		public void ShowArmyCategory ()
		{
			Share.UiEngine.Freezer.Freeze (UiFreezeType.Scene);
			this._shopLayer.ShowArmyCategory (this.PushAndUnfreeze);
		}

		/// <summary>
		/// Pushes straight away, without freezing and without waiting on the layer.
		/// </summary>
		public void ShowTutorial (int descId)
		{
			this._shopLayer.ShowTutorial (descId);
			this.Push ();
		}

		public void HideOffer ()
		{
			this._shopLayer.HideOffer ();
		}

		private void OnTreasureOpened ()
		{
		}

		/// <summary>
		/// Opens a confirm dialog; its action checks the purchase with false, commits with true
		/// only on Success, and closes the shop either way.
		/// </summary>
		private void ShieldBuy (TimeSpan shield, int cost)
		{
			Action action = () => {
				var err = Share.CityService.BuyShield (shield, false);
				if (err == ChangeCityReply.Success) {
					Share.CityService.BuyShield (shield, true);
				} else {
					ShowBuyForGemsReply (err, "ShieldBuy " + shield + " cost=" + cost);
				}
				this.Close ();
			};

			MessageBoxLayer.ShowConfirmShieldBuy (shield, cost, action);
		}

		/// <summary>
		/// Steam purchases skip the confirmation dialog; other resources buy only after the player
		/// confirms.
		/// </summary>
		private void TreasureBuyWithConfirm (int count, int cost, ResourceId resource)
		{
			if (resource == ResourceId.Steam) {
				this.TreasureBuy (count, cost, resource);
				
			} else {
				MessageBoxLayer.ShowConfirmTreasureBuy (count, cost, resource, () => this.TreasureBuy (count, cost, resource));
			}
		}

		private void TreasureBuy (int count, int cost, ResourceId resource)
		{
			// The first call passes false as its last flag; the second, with true, runs only when
			// the first returns Success.
			var err = Share.CityService.BuyResource (count, resource, false, false);
			if (err == ChangeCityReply.Success) {
				Share.CityService.BuyResource (count, resource, false, true);
			} else {
				ShowBuyForGemsReply (err, "TreasureBuy count=" + count + ", cost=" + cost + ", res=" + resource);
			}

			// The shop closes whether or not the purchase succeeded.
			this.Close ();
		}

		/// <summary>
		/// NoResources prompts for more gems; every other reply is only logged together with the
		/// context string.
		/// </summary>
		private void ShowBuyForGemsReply (ChangeCityReply reply, string err)
		{
			switch (reply) {
				case ChangeCityReply.NoResources:
					MessageBoxLayer.ShowMoreGems ();
					break;
				default:
                    UnityEngine.Debug.LogError("Can't buy for gems. ChangeCityReply=" + reply + " at " + err);
					break;
			}
		}

		/// <summary>
		/// Raised with the chosen description after the shop has closed.
		/// </summary>
		public event Action<ICityObjectDescription> Build;

		private void BuildingBuy (ICityObjectDescription description)
		{
			this.Close ();

			if (this.Build != null)
				this.Build (description);
		}

		protected override void Init ()
		{
		}

		/// <summary>
		/// The shop scene supplies no touch input state of its own.
		/// </summary>
		protected override IInputState CreateInputState (IList<Touch> touches)
		{
			return null;
		}

		protected override void OnActivated ()
		{
			base.OnActivated ();

			// Store billing is not initialised while a tutorial runs.
			if (!QuestsUtils.InTutorial ())
				Billing.Init ();
		}

		protected override void OnExitSceneStack ()
		{
			// Layer images are released before the base class handles leaving the scene stack.
			this._shopLayer.ClearImages ();
			base.OnExitSceneStack ();
		}

		/// <summary>
		/// mul reaches only the social price path; a null price becomes an empty string, so callers
		/// can test with IsNullOrEmpty.
		/// </summary>
		public static string GetPriceWithCurrency(RealGood price, float mul = 1f)
		{
			var priceString = Share.Socnet == null ? Billing.GetCost (price) : BillingSocialHelper.GetCost (price, mul);
			if (priceString == null)
				priceString = string.Empty;
			return priceString;
		}

		/// <summary>
		/// Shared scratch buffer indexed by description Id and holding how many buildings of each
		/// type exist; every user refills it before reading.
		/// </summary>
		private static int[] _tempInts = new int[50];

		/// <summary>
		/// Counts placeable buildings in one category, or in every category when the name is null.
		/// A type below its limit adds limit minus existing, but walls add 1. For example, limit 3
		/// with 1 built adds 2, while a wall with 40 of 100 built adds 1. Builders, decorations and
		/// Ids outside the buffer are skipped.
		/// </summary>
		public static int CountAvailableInCategory (string categoryName = null)
		{
			var config = Share.ConfigCity;
			var buildings = Share.City.Buildings;
			int count = 0;
			// Cleared so that no counts from an earlier call remain before CountTypes fills it.
			ArrayUtils.Fill (_tempInts, 0);
			BuildingsUtils.CountTypes (buildings, _tempInts);

			foreach (var cat in config.Shop.Categories.Keys) {
				if (categoryName != null && cat.Equals (categoryName) == false)
					continue;

				foreach (var bldId in config.Shop.Categories[cat]) {
					var desc = config.Building[bldId];
					int descId = desc.Id;
					if (desc.SpecialType == SpecialBuilding.Builder
					    || desc.SpecialType == SpecialBuilding.Decoration || descId < 0 ||
					    descId >= _tempInts.Length)
						continue;

					int limit = desc.AvailableCount (buildings.HqLevel ());
					int exist = _tempInts[descId];

					if (exist < limit)
						count += desc.IsWall ? 1 : limit - exist;
				}
			}

			return count;
		}

		private static readonly string[] HighlightCategories = {"resources", "army", "defence"};

		/// <summary>
		/// Returns the shop category holding a building the current tip quest asks for, with that
		/// building's Id in desc. It returns null, with desc 0, before the home scene exists,
		/// during a tutorial, without a tip quest, or when the quest is not a level-1 build.
		/// </summary>
		public static string HighlightCategory (out int desc)
		{
			desc = 0;
			if (!Share.PrimaryScenes.HomeSceneMade ()) {
				return null;
			}

			if (QuestsUtils.InTutorial ()) {
				return null;
			}

			int questId = Share.PrimaryScenes.HomeScene.Layer.TipQuestId;
			if (questId <= 0)
				return null;

			Quest quest;
			var config = Share.User.Config;
			quest = config.Quest[questId];
			if (quest == null)
				return null;

			var condition = quest.CompleteCondition as BuildCondition;
			// Only BuildCondition quests with Level 1 or lower qualify; upgrade quests return
			// null.
			if (condition == null || condition.Level > 1)
				return null;

			ArrayUtils.Fill (_tempInts, 0);
			BuildingsUtils.CountTypes (Share.City.Buildings, _tempInts);

			var buildings = Share.City.Buildings;
			var c = Share.ConfigCity;

			// Quest buildings are tried in order, and each is searched through resources, army and
			// defence. The first one still below its limit wins.
			foreach (var questBuildingId in condition.Descriptions) {
				foreach (var category in HighlightCategories) {
					foreach (var bldId in c.Shop.Categories[category]) {
						var buildingDesc = c.Building[bldId];

						if (buildingDesc.Id != questBuildingId)
							continue;

						int limit = buildingDesc.AvailableCount (buildings.HqLevel ());
						int exist = _tempInts[questBuildingId];

						if (exist < limit) {
							desc = questBuildingId;
							return category;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Sets cat and desc to each candidate before testing it, so on false they hold the last
		/// entry examined, not null and 0. It reads _tempInts as the last fill left it.
		/// </summary>
		private static bool DoSearchHighlight (out string cat, out int desc, int seconds)
		{
			var config = Share.ConfigCity;
			var buildings = Share.City.Buildings;
			cat = null;
			desc = 0;

			foreach (var category in HighlightCategories) {
				foreach (var bldId in config.Shop.Categories[category]) {
					var buildingDescription = config.Building[bldId];
					int descId = buildingDescription.Id;

					int limit = buildingDescription.AvailableCount (buildings.HqLevel ());
					int exist = _tempInts[descId];

					desc = descId;
					cat = category;

					// A candidate must be below its limit, not a builder or wall, affordable at
					// level 1, and have a level-0 build time under the given seconds.
					if (exist < limit
					    && buildingDescription.SpecialType != SpecialBuilding.Builder
					    && buildingDescription.SpecialType != SpecialBuilding.Wall
					    && Share.City.Resources.CanPay (buildingDescription.Level (1).Cost)
					    && buildingDescription.Level (0).BuildTime < TimeSpan.FromSeconds (seconds))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Lists buildings from the three highlight categories with their remaining count, limit
		/// minus existing. Traps and spell factories are included only when NeedObservatory is
		/// false.
		/// </summary>
		public static List<KeyValuePair<BuildingDescription, int>> AvailableBuildings ()
		{
			List<KeyValuePair<BuildingDescription, int>> res = null;
			ArrayUtils.Fill (_tempInts, 0);
			BuildingsUtils.CountTypes (Share.City.Buildings, _tempInts);

			var c = Share.ConfigCity;
			var buildings = Share.City.Buildings;
			foreach (var category in HighlightCategories) {
				foreach (var bldId in c.Shop.Categories[category]) {
					var desc = c.Building[bldId];
					int descId = desc.Id;

					int limit = desc.AvailableCount (buildings.HqLevel ());
					int exist = _tempInts[descId];

					if (exist < limit && desc.SpecialType != SpecialBuilding.Builder
					    && ((desc.SpecialType != SpecialBuilding.Trap
					         && desc.SpecialType != SpecialBuilding.SpellFactory) || !QuestsUtils.NeedObservatory())) {
						// Created lazily, so the method returns null rather than an empty list
						// when nothing is available.
						if (res == null) {
							res = new List<KeyValuePair<BuildingDescription, int>> ();
						}

						res.Add (new KeyValuePair<BuildingDescription, int> (desc, limit - exist));
					}
				}
			}

			return res;
		}

		public static bool SpecialOfferPriceAvailable()
		{
			// In the editor, prices are always reported as available.
			if (global::Unity.Utils.Platform.Editor)
				return true;
			
			var offer = PaymentUtils.Offer();
			if(!offer.HasValue)
				return false;

			SpecialOffer value = offer.Value;
			bool hasPrice = true;
			// Only RealGood offers need a store price; every other offer type counts as priced.
			if (value.Type == OfferType.RealGood)
			{
				var gd = PaymentUtils.Good(value);
				hasPrice = !string.IsNullOrEmpty (GetPriceWithCurrency(gd));
				if(hasPrice && gd.Extra == RealGoodExtra.Builder){
					// Builder offers also need a price for a second configured good. When that
					// good is not found, the offer's own price check stands.
					var builderGood = SpecialOfferUtils.IsBuilder1PlusOffer (value) ? "gems2" : "builder1old";
					var bldRealGood = Share.ConfigCity.Shop.FindGood (builderGood);
					if(bldRealGood != null)
						hasPrice = !string.IsNullOrEmpty (GetPriceWithCurrency(bldRealGood.GetValueOrDefault()));
				}
			}

			return hasPrice;
		}
	}
}
