/*
 * Runs the shop screen. It shows a grid of category buttons, and when one is clicked it fills a
 * shared pool of shop buttons with that category's goods (gem packs and storage fills, shields, or
 * buildings), then switches to the content view. Init must run first: it stores the purchase
 * callbacks, builds the category buttons from config, creates the button pool and picks the row
 * count. Each fill walks the pool with LoopBegin/LoopGet/LoopEnd and queues images on a sync
 * loader, whose Commit runs the load callback. Scrolling is applied again one frame later by
 * Scroller, or kept until OnEnable if the layer is inactive.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using global::Common.Nexus;
	using global::Unity.GameEngine;
	using global::Unity.ImageLoader;
	using global::Unity.Localization;
	using global::Unity.Statistics;
	using global::Unity.Utils;
	using Common;
	using Model.Config;
	using Model.Types;
	using Model.User;
	using Unity.Game.Components;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
	using TimeSpan = System.TimeSpan;
	using Utils = global::Common.Nexus.Utils;

	public class ShopLayer : UiLayerWithFrame
	{
		public RectTransform Categories;
		public ScrollRect CategoryContent;
		public HorizontalLayourForTextAndIcons ContentLayout;
		public FlexGridLayout CategoriesLayout;

		public GameObject ShopOfferButton;
		public GameObject ShopCategoryButtonPrefab;
		public GameObject ShopButtonPrefab;

		public GameObject HeaderGemsDiscountPanel;
		public GameObject HeaderGiftsPanel;

		public ResourceLayoutController GoldController;
		public ResourceLayoutController SteamController;
		public ResourceLayoutController GemsController;

		/// <summary>
		/// Pool of content buttons shared by every category. Each fill reuses it from the start and
		/// attaches new Clicked handlers.
		/// </summary>
		private PlainUiCache<ShopButton> _buttons;

		/// <summary>
		/// Purchase callbacks from Init. _treasureBuy gets the amount, cost and resource of a
		/// storage fill, _gemsBuy gets a good id, and _shieldBuy gets a shield duration and price.
		/// </summary>
		private UnityAction<int, int, ResourceId> _treasureBuy;
		private UnityAction<string> _gemsBuy;
		private UnityAction<SpecialOffer> _offerBuy;
		private UnityAction<TimeSpan, int> _shieldBuy;
		private UnityAction<ICityObjectDescription> _buildingBuy;

		private System.Action _onClose;
		private System.Action _onTreasureOpened;

		/// <summary>
		/// Resources whose storage fill was cut down to capacity during the current treasure pass.
		/// Later fills for the same resource are skipped. Cleared at the start of each pass.
		/// </summary>
		private readonly List<ResourceId> _skipReses = new List<ResourceId>();
		private readonly List<ShopCategoryButton> _shopCategoryButtons = new List<ShopCategoryButton>();

		private RealGood[] _goods;

		/// <summary>
		/// Content grid rows, 1 or 2, set in PrepareLayoutsInit. Used to turn a button index into a
		/// column when scrolling, and as the slot the tutorial building is swapped into.
		/// </summary>
		private int _lines;
		/// <summary>
		/// Building id of the tutorial target from the last BuildingCategory call, or 0 for none.
		/// Close reports it.
		/// </summary>
		private int _tutorialDesc;
		/// <summary>
		/// Normalized scroll position waiting for OnEnable; -1 means nothing is pending.
		/// </summary>
		private float _scrollingPos = -1;
		/// <summary>
		/// Lets Update report StatisticUtils.InShop only once.
		/// </summary>
		private bool _flurried;

		/// <summary>
		/// Layout values computed by PrepareLayouts and applied by ShowOffer. _offerAspect and
		/// _offerRatio are used in the category grid, and _offerAspectFull in the content view.
		/// </summary>
		private float _offerAspect = 0.7f;
		private float _offerAspectFull = 0.7f;
		private float _offerRatio = 1f;

		private ShopSpecialOfferButton _specialOfferButtonController;

		public bool IsTreasureCategory { get; private set; }

		protected override bool HaveCloseAnimation
		{
			get { return false; }
		}

		protected override void PlaySound(bool active)
		{
		}

		public void Init(System.Action onCloseClick, System.Action onTreasureOpened, UnityAction<int, int, ResourceId> onTreasureBuy, 
			UnityAction<string> onGemsBuy, UnityAction<TimeSpan, int> onShieldBuy, UnityAction<ICityObjectDescription> onBuildingBuy, 
			UnityAction<SpecialOffer> onBuyOffer, RealGood[] goods)
		{
			_onClose = onCloseClick;
			_onTreasureOpened = onTreasureOpened;
			_treasureBuy = onTreasureBuy;
			_gemsBuy = onGemsBuy;
			_offerBuy = onBuyOffer;
			_shieldBuy = onShieldBuy;
			_buildingBuy = onBuildingBuy;
			_goods = goods;

			Header.SetClose(Close);
			UpdateDiscountHeaderVisibility();

			var categories = Share.ConfigCity.Shop.GetShopCategories();

			foreach (var category in categories)
			{
				// Copy of the loop variable captured by the default click handler, so each handler
				// keeps its own category.
				var category1 = category;
				var button = ShopCategoryButton.Instantiate(category, ShopCategoryButtonPrefab, Categories);

				switch (category)
				{
					case "treasure":
						button.Click += delegate
						{
							// Freeze key 5 blocks input while images load. The callback from
							// OnLoadCategory unfreezes the same key once the loader commits.
							Share.UiEngine.Freezer.Freeze(5);

							TreasureCategory(ResourceId.Gems, OnLoadCategory("Shop.Treasure"), false);
						};
						break;
					case "shield":
						button.Click += delegate
						{
							Share.UiEngine.Freezer.Freeze(5);
							ShieldCategory(OnLoadCategory("Shop.Shield"));
						};
						break;
					default:
						button.Click += delegate
						{
							Share.UiEngine.Freezer.Freeze(5);
							// The header key capitalizes the first letter, so "army" becomes
							// "Shop.Army".
							BuildingCategory(category1, 0, false, OnLoadCategory("Shop." + char.ToUpper(category1[0]) + category1.Substring(1)), false);
						};
						break;
				}

				_shopCategoryButtons.Add(button);
			}

			// The factory ignores the index; every new button is parented under the scroll
			// content.
			_buttons = new PlainUiCache<ShopButton>(index =>
				ShopButton.Instantiate(ShopButtonPrefab, CategoryContent.content)
			);

			_specialOfferButtonController = ShopOfferButton.GetComponent<ShopSpecialOfferButton>();

			PrepareLayoutsInit();
		}

		public void OnHeaderGiftsPanelClick()
		{
			if (!IsTreasureCategory)
			{
				Share.UiEngine.Freezer.Freeze(5);

				TreasureCategory(ResourceId.Gems, OnLoadCategory("Shop.Treasure"), false);
			}

			// Scrolls to item 2, which DoScrollCategory divides by the row count to get a column.
			DoScrollCategory(2, _buttons);
		}

		private void UpdateDiscountHeaderVisibility()
		{
			// Gifts panel needs a ready session, a valid clan and a positive ClanGifts config
			// value.
			HeaderGiftsPanel.SetActive(Share.Client.SessionActiveAndReady && Share.User.Clan.Valid && Share.ConfigCity.Misc.ClanGifts > 0);

			// Discount panel appears only while the gifts panel is hidden, and only when the
			// config discount equals 1 or the user has no purchases and is not in the tutorial.
			HeaderGemsDiscountPanel.SetActive(!HeaderGiftsPanel.activeSelf && (Share.ConfigCity.Shop.Discount == 1 || !(Share.User.Payments.HasPurchases || QuestsUtils.InTutorial())));
		}

		private void PrepareLayoutsInit()
		{
			var layout = ContentLayout.RectTransform();
			var width = layout.GetWidth();
			var height = layout.GetHeight();

			var flexGrid = CategoryContent.content.GetComponent<FlexGridLayoutUnity>();

			// A content area wider than 2:1 gets one row (ratio 0.62, padding 25); otherwise it
			// gets two rows (ratio 0.93, no padding). For example, 1600x600 gives 2.67, so one
			// row.
			if (width / height > 2)
			{
				_lines = flexGrid.Lines = 1;
				flexGrid.Ratio = 0.62f;
				ContentLayout.padding.bottom = ContentLayout.padding.top = 25;
			}
			else
			{
				_lines = flexGrid.Lines = 2;
				flexGrid.Ratio = 0.93f;
				ContentLayout.padding.bottom = ContentLayout.padding.top = 0;
			}
		}

		private void PrepareLayouts()
		{
			var layout = ContentLayout.RectTransform();
			var width = layout.GetWidth();
			var height = layout.GetHeight();

			if (PaymentUtils.Offer() != null)
			{
				// Compares a quarter of the width with 0.7 of the height. For width 1000 and
				// height 800 this is 250/560 ≈ 0.45; with two rows it is raised to 0.65, giving a
				// full aspect of 0.455.
				var ratio = width * 0.25f/ (height * 0.7f);
				if (ratio < 1)
				{
					if (_lines > 1 && ratio < 0.65f)
					{
						ratio = 0.65f;
					}

					_offerAspectFull = 0.7f * ratio;
					ContentLayout.aspect = _offerAspectFull;
				}

				// Width left beside the offer panel is split into three columns minus two
				// spacings. Cell height is half the height minus half a spacing, for two category
				// rows.
				var catSize = width - height * ContentLayout.aspect;
				var catWidth = (catSize - CategoriesLayout.Spacing.x * 2) / 3;
				var catHeight = height / 2 - CategoriesLayout.Spacing.y / 2;

				// When a cell would be taller than width/1.15, the cell ratio is clamped to
				// 1..1.15. The offer's icon ratio and aspect are then rescaled to match the new
				// row height.
				if(catWidth / 1.15 < catHeight)
				{
					CategoriesLayout.Ratio = MathUtils.Clamp(catWidth / catHeight, 1, 1.15f);
					var newOfferRatio = (catWidth / CategoriesLayout.Ratio + CategoriesLayout.Spacing.y / 2) / (height / 2);
					_offerRatio = newOfferRatio;
					_offerAspect = ContentLayout.aspect / newOfferRatio;
					ContentLayout.IconsRatio = _offerRatio;
					ContentLayout.aspect = _offerAspect;
				}
			}
		}

		private void Close()
		{
			// A tutorial close event is sent only if a tutorial building was shown.
			if(QuestsUtils.InTutorial() && _tutorialDesc != 0)
			{
				Share.Statistic.SendRepeatingEvent(string.Format("tutorial_shop_{0}_close", Share.ConfigCity.Building[_tutorialDesc].Name), null, true, true);
			}

			_onClose();
		}

		public void OnEnable()
		{
			// Applies a scroll that DoScrollCategory requested while the layer was inactive.
			if (_scrollingPos >= 0)
			{
				StartCoroutine(Scroller(_scrollingPos));
				_scrollingPos = -1;
			}		
		}
		public void Start()
		{
			CategoryContent.horizontalNormalizedPosition = 0;
			// Prices refresh when billing costs change and after any client payment.
			Billing.OnCostsUpdated += UpdatePrices;

			Share.Client.Payment += (p, v) => UpdatePrices();
		}

		/// <summary>
		/// Returns the loader callback used by category clicks. It shows the content with the
		/// localized header, then releases freeze key 5.
		/// </summary>
		private System.Action OnLoadCategory(string headerKey)
		{
			return delegate
			{
				ShowCategoryContent(headerKey.Lang());
				Share.UiEngine.Freezer.Unfreeze(5);
			};
		}

		/// <summary>
		/// All category images go on one sync loader, and onLoad, which may be null, runs on
		/// Commit.
		/// </summary>
		public void ShowCategoryImages(System.Action onLoad)
		{
			var loader = Share.ImageManager.SyncLoader();
			foreach (var button in _shopCategoryButtons)
			{
				Share.ImageManager.AddShopCategoryToLoad(loader, button.Image, button.CategoryName);
			}
			loader.Commit(onLoad);
		}

		public void ClearImages()
		{
			var rectTransform = CategoryContent.content;
			// Walks every child of the content, pooled ones included, and expects a ShopButton on
			// each.
			for (var i = 0; i < rectTransform.childCount; i++)
			{
				var button = rectTransform.GetChild(i).GetComponent<ShopButton>();

				Share.ImageManager.UnloadSpritesFromImages(button.Image, button.Image50, button.Image75);
			}

			foreach (var button in _shopCategoryButtons)
				Share.ImageManager.UnloadSpriteFromImage(button.Image);

			PaymentUtils.WaitGems(false);

			if (_specialOfferButtonController != null)
				_specialOfferButtonController.Clear();
		}

		/// <summary>
		/// Returns to the category grid. The back button is cleared and the offer uses the grid
		/// aspect.
		/// </summary>
		public void ShowCategories()
		{
			IsTreasureCategory = false;

			PaymentUtils.WaitGems(false);

			Categories.gameObject.SetActive(true);

			foreach (var categoryButton in _shopCategoryButtons)
				categoryButton.Prepare();

			CategoryContent.gameObject.SetActive(false);

			ShowOffer(true, true);

			Header.SetBack(null);
			Header.SetLangText("Shop");

			UpdateCategoriesHighlights();
		}

		private void UpdateCategoriesHighlights()
		{
			int highlighted;
			var highlightCategory = ShopScene.HighlightCategory(out highlighted);

			for (var i = 0; i < _shopCategoryButtons.Count; i++)
			{
				var categoryButton = _shopCategoryButtons[i];

				// Only the button named by ShopScene.HighlightCategory is highlighted; all others
				// are reset.
				if (highlightCategory != null && highlightCategory == categoryButton.CategoryName)
					categoryButton.Highlight = true;
				else
					categoryButton.Highlight = false;
			}
		}

		/// <summary>
		/// Public entry points fill a category, then load category images with no callback.
		/// </summary>
		public void ShowShieldCategory(System.Action onLoad)
		{
			ShieldCategory(onLoad);
			ShowCategoryImages(null);
		}

		public void ShowBuilder(System.Action onLoad)
		{
			// Opens resources with the builder's building type highlighted.
			BuildingCategory("resources", 0, false, onLoad, true, Share.ConfigCity.Building[SpecialBuilding.Builder].Id);
			ShowCategoryImages(null);
		}

		public void ShowResourcesCategory(System.Action onLoad)
		{
			BuildingCategory("resources", 0, false, onLoad);
			ShowCategoryImages(null);
		}

		public void ShowArmyCategory(System.Action onLoad)
		{
			BuildingCategory("army", 0, false, onLoad);
			ShowCategoryImages(null);
		}

		public void ShowTutorial(int descId)
		{
			BuildingCategory(Share.ConfigCity.Shop.FindCategory(descId), descId);
			// No back button, so the user stays in the tutorial category.
			Header.SetBack(null);
		}

		public void TreasureCategory(ResourceId scrollTo, System.Action onLoad, bool showImmediately = true)
		{
			IsTreasureCategory = true;

			StatisticUtils.ShopCategory("treasure");

			_skipReses.Clear();
			var uiCache = _buttons;
			uiCache.LoopBegin();

			var city = Share.User.City;
			var scrollPos = 0;

			var sib = Share.ImageManager.SyncLoader();
			int j;
			// Goods are listed in order up to the first Offer good. Goods flagged
			// IsRussianSocialOnly are skipped off that platform.
			for (j = 0; j < _goods.Length; j++)
			{
				var buyGemsData = _goods[j];

				if(buyGemsData.Offer)
					break;

				if (buyGemsData.IsRussianSocialOnly && !GamePlatform.RussianSocial)
					continue;

				var button = uiCache.LoopGet();
				button.TreasureCount.Set(ResourceId.Gems, buyGemsData.Amount, false);

				// Price and bonus are filled in the loader callback. The bonus is half the amount
				// for users with no purchases outside the tutorial, so 500 gems shows 250. A clan
				// bonus of ClanGifts is added when it applies.
				button.SetGemsButton(sib, string.Format("BuyGems.{0}", buyGemsData.Id).Lang(), j, () =>
				{
					button.GemsCost.text = ShopScene.GetPriceWithCurrency(buyGemsData);
					var clanBonus = Share.User.Clan.Valid && buyGemsData.OkForClanGifts && Share.ConfigCity.Misc.ClanGifts > 0;
					button.SetBonus(Share.User.Payments.HasPurchases || QuestsUtils.InTutorial() ? 0 : (int)(buyGemsData.Amount * 0.5f), clanBonus ? Share.ConfigCity.Misc.ClanGifts : 0);
					if (clanBonus)
					{
						var bonus = Lang.Instance.GetOrDefault(string.Format("BuyGems.{0}clangifts", buyGemsData.Id));
						button.SetDescription(bonus, "Gifts.ShopInfo".Lang(buyGemsData.Price));
						button.ShowInfoButton();
					}
				});
				button.Clicked += () => _gemsBuy(buyGemsData.Id);
			}

			for (var index = 0; index < Share.ConfigCity.Shop.Treasure.Length; index++)
			{
				var constant = Share.ConfigCity;
				var treasureInfo = constant.Shop.Treasure[index];
				var res = treasureInfo.Resource;

				// Scroll target is the pool count before this entry, taken before the skip check.
				if (scrollTo == res)
					scrollPos = uiCache.Count;

				// Full storages and resources already capped by an earlier fill are skipped.
				if (_skipReses.Contains(res) || city.Resources.Value[res] >= city.Buildings.ResourceCapacity(res))
					continue;

				var button = uiCache.LoopGet();
				// Fill is a percentage of capacity. With capacity 10000 and 50%, count is 5000;
				// with 7000 stored, 12000 exceeds capacity by 2000, so count becomes 3000 and the
				// resource is marked as capped.
				var count = city.Buildings.ResourceCapacity(res)*treasureInfo.Percent/100;

				if (city.Resources.Value[res] + count > city.Buildings.ResourceCapacity(res))
				{
					count -= (city.Resources.Value[res] + count) - city.Buildings.ResourceCapacity(res);
					_skipReses.Add(treasureInfo.Resource);
				}

				button.TreasureCount.Set(res, count, false);
				var cost = city.Config.Shop.ResourcePrice(count, res, 1);

				button.SetResourcesButton(sib, "Shop.FillStorage.Title".Lang(treasureInfo.Percent), index, cost);
				button.Clicked += () => _treasureBuy(count, cost, res);
			}

			// Commit is queued before LoopEnd closes the pool pass.
			sib.Commit(onLoad);

			uiCache.LoopEnd();

			if(showImmediately)
				ShowCategoryContent("Shop.Treasure".Lang());

			// Steam scrolls to the position after the last button.
			if (scrollTo == ResourceId.Steam)
				scrollPos = uiCache.Count;

			DoScrollCategory(scrollPos, uiCache);

			if (_onTreasureOpened != null)
				_onTreasureOpened();
		}

		private void DoScrollCategory(int scrollPos, PlainUiCache<ShopButton> buttons)
		{
			// Index becomes a column, normalized over Count-1. Item 6 with two rows is column 3;
			// with 10 buttons that gives 3/9 ≈ 0.33.
			if (_lines != 0)
				scrollPos /= _lines;

			var horizontalPos = (float) scrollPos/(buttons.Count - 1);

			CategoryContent.horizontalNormalizedPosition = horizontalPos;

			// Position is set now and set again after a frame by Scroller. If inactive, it is
			// stored for OnEnable.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(Scroller(horizontalPos));
			}
			else
			{
				_scrollingPos = horizontalPos;
			}
		}

		private void ShieldCategory(System.Action onLoad = null)
		{
			IsTreasureCategory = false;

			StatisticUtils.ShopCategory("shield");

			var uiCache = _buttons;
			uiCache.LoopBegin();

			// Snapshot of the shield config pairs: the key is the duration, and the value carries
			// the price.
			var shieldDicts = Share.ConfigCity.Shop.Shield.ToArray();
			var length = shieldDicts.Length;

			var sib = Share.ImageManager.SyncLoader();

			for (var index = 0; index < length; index++)
			{
				var pair = shieldDicts[index];

				var button = uiCache.LoopGet();
				button.SetDescription(sib, pair, index);

				button.Clicked += () => _shieldBuy(pair.Key, pair.Value.Price);
			}

			// Shield content is shown only after images load, inside the Commit callback.
			sib.Commit(() =>
			{
				if (onLoad != null)
					onLoad();
						
				ShowCategoryContent("Shop.Shield".Lang());
			});

			uiCache.LoopEnd();

			PaymentUtils.WaitGems(false);
		}

		public void BuildingCategory(string category, int tutorialDesc = 0, bool blankFill = false, 
			System.Action onLoad = null, bool showImmediately = true, int highlightedType = 0)
		{
			StatisticUtils.ShopCategory(category);

			IsTreasureCategory = false;

			_tutorialDesc = tutorialDesc;
			var uiCache = _buttons;
			uiCache.LoopBegin();

			var sortedByType = Share.ConfigCity.Shop.Categories[category];

			var index = 0;

			// Move tutorial element to the front
			if (tutorialDesc != 0)
			{
				// Moves the tutorial building into slot _lines. This changes the config's own
				// array in place, so it is swapped back at the end.
				index = System.Array.IndexOf(sortedByType, tutorialDesc);
				Utils.Swap(ref sortedByType[_lines], ref sortedByType[index]);
			}

			var length = sortedByType.Length;
			
			// The explicit highlightedType wins. Only when it is 0 or less does ShopScene supply
			// the category and overwrite it.
			var isHighlightCat = highlightedType > 0 || ShopScene.HighlightCategory(out highlightedType) == category;
			
			var lastPos = 0;

			var sib = Share.ImageManager.SyncLoader();

			for (var i = 0; i < length; i++)
			{
				var type = sortedByType[i];
				var description = Share.ConfigCity.Building[type];

				var tutorial = description.Id == tutorialDesc;

				var button = uiCache.LoopGet();

				button.SetDescription(description, sib, blankFill);

				if (isHighlightCat && highlightedType == type)
				{
					button.SetHighlight();
					// Remembers the highlighted button's index as the scroll target.
					lastPos = i;
				}
		
				if (tutorial)
					button.ShowTutorialArrow();

				if (tutorialDesc == 0 && description.SpecialType != SpecialBuilding.Decoration)
					button.ShowInfoButton();

				// In tutorial mode only the tutorial building gets a purchase handler.
				if (tutorialDesc != 0 && !tutorial)
					continue;
	
				button.Clicked += () =>
				{
					if (QuestsUtils.InTutorial())
						Share.Statistic.SendRepeatingEvent(string.Format("tutorial_shop_{0}_buy", description.Name), null, true, true);
					else
						Share.Statistic.SendRepeatingEvent("shop_buy", new Dictionary<string, string> { { "name", description.Name } }, true, true);

					_buildingBuy(description);
				};
			}

			if(QuestsUtils.InTutorial() && tutorialDesc != 0)
				Share.Statistic.SendRepeatingEvent(string.Format("tutorial_shop_{0}_open", Share.ConfigCity.Building[tutorialDesc].Name), null, true, true);

			// The editor category also lists obstacles, except the named ones.
			if (Share.IsEditor && category == "editor")
			{
				foreach (var description in Share.ConfigCity.Obstacle.Descriptions)
				{
					if (description.Name == "Island8_Grass" || description.Name == "Island9_Grass" || description.Name == "Stump" ||
						description.Name == "Island2" || description.Name == "Island6" || description.Name == "Island5" || description.Name == "Island7")
						continue;

					var button = uiCache.LoopGet();

					button.SetDescription(description, sib);
					var desc = description;
					button.Clicked += () => _buildingBuy(desc);
				}
			}

			sib.Commit(onLoad);
			uiCache.LoopEnd();

			PaymentUtils.WaitGems(false);

			if (showImmediately)
				ShowCategoryContent(("Shop." + char.ToUpper(category[0]) + category.Substring(1)).Lang());
			// Resets scroll, then, outside the tutorial, scrolls to the highlighted button (0 if
			// none).
			CategoryContent.horizontalNormalizedPosition = 0;

			// Move back
			if (tutorialDesc != 0)
			{
				Utils.Swap(ref sortedByType[_lines], ref sortedByType[index]);
			}
			else
				DoScrollCategory(lastPos, uiCache);
		}

		public void Update()
		{
			if (!_flurried)
			{
				StatisticUtils.InShop();
				_flurried = true;
			}
		}

		/// <summary>
		/// Activation recomputes the offer layout, binds Backspace and refreshes the header panels.
		/// Deactivation drops every hotkey bound to this layer.
		/// </summary>
		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);

			if (value)
			{
				PrepareLayouts();

				Share.Hotkeys.AddListenerKeyDown(KeyCode.Backspace, OnBack, gameObject);

				UpdateDiscountHeaderVisibility();
			}
			else
			{
				Share.Hotkeys.RemoveAllForLayer(gameObject);
			}
		}

		private bool OnBack(KeyCode key)
		{
			// Returns true only when Backspace was handled by a back action.
			if (key == KeyCode.Backspace && Header.HasBack)
			{
				Header.OnBack();
				return true;
			}

			return false;
		}

		private void ShowCategoryContent(string headerText)
		{
			Categories.gameObject.SetActive(false);
			CategoryContent.gameObject.SetActive(true);
			// The offer shows in the content view only for treasure, detected by comparing the
			// localized header text.
			ShowOffer("Shop.Treasure".Lang().Equals(headerText), false);
			
			Header.SetBack(ShowCategories);
			Header.SetText(headerText);
		}

		public void HideOffer()
		{
			ShowOffer(false, false);
		}
		
		private void ShowOffer(bool show, bool categories)
		{
			// Showing needs a current offer. The grid uses the computed aspect and ratio; content
			// uses icon ratio 1 and the full aspect, at least 0.62 with two rows.
			if (show)
				show = PaymentUtils.Offer() != null;

			if (show)
			{
				var offer = PaymentUtils.Offer();
				if (offer != null)
				{
					_specialOfferButtonController.Set(offer.Value, OnOfferClick);
				}
			}
			else
			{
				_specialOfferButtonController.Clear();
			}
			
			ShopOfferButton.SetActive(show);
			if (categories)
			{
				ContentLayout.IconsRatio = _offerRatio;
				ContentLayout.aspect = _offerAspect;
			}
			else
			{
				ContentLayout.IconsRatio = 1;
				ContentLayout.aspect = _lines <= 1 ? _offerAspectFull : Mathf.Max(_offerAspectFull, 0.62f);
			}
		}

		private void OnOfferClick()
		{
			// The offer is checked again at click. If it is gone, the panel is hidden; otherwise
			// DoCheckEnough must pass before buying.
			var offer = PaymentUtils.Offer();

			if (offer == null)
			{
				_specialOfferButtonController.Clear();
				ShopOfferButton.SetActive(false);

				return;
			}

			if (_specialOfferButtonController.DoCheckEnough())
			{
				_offerBuy(offer.Value);
			}
		}

		private void UpdatePrices()
		{
			// Refreshes the price on every pooled button, plus the offer when it is visible.
			for (var index = 0; index < _buttons.Count; index++)
			{
				var category = _buttons[index];
				category.UpdatePrice();
			}
			
			if (ShopOfferButton.activeSelf && _specialOfferButtonController != null)
				_specialOfferButtonController.UpdatePrice();

			UpdateDiscountHeaderVisibility();
		}

		private IEnumerator Scroller(float pos)
		{
			// Waits one frame before setting the position.
			yield return null;
			CategoryContent.horizontalNormalizedPosition = pos;
		}
	}
}
