/*
 * A purchase button that shows a resource cost and runs an action on click when the city has
 * enough of that resource. The cost and the disabled state are either fixed values or functions
 * polled in Update, which refreshes the text, the icon and the red shortfall color. On click, a
 * disabled button shows its warning, and a button whose city lacks the resource opens a gems
 * dialog or a not-enough dialog.
 */
using System;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui
{
	public class CostButton : MonoBehaviour
	{
		public ResourceId Resource;
		public bool SkipNotEnoughCheck;

		TextMeshProUGUI _cost;
		Image _icon;
		Image _buttonImage;
		Action _action;
		Color _normColor, _normColorButton;

		int _costVal;
		Func<int> _costFunc;
		Func<bool> _costDisabled;
		bool _disabled;
		string _disabledWarning;

		int Cost
		{
			get { return _costFunc != null ? _costFunc() : _costVal; }
		}

		/// <summary>
		/// Child objects are looked up once, on first use, and their starting colors are kept as
		/// the normal colors to restore later.
		/// </summary>
		void FindComponents()
		{
			if(_cost == null)
			{
				_cost = gameObject.FindRecursive("Cost").GetComponent<TextMeshProUGUI>();
				_icon = gameObject.FindRecursive("Icon").GetComponent<Image>();
				_buttonImage = gameObject.FindRecursive("Button").GetComponent<Image>();

				_normColor = _cost.color;
				_normColorButton = _buttonImage.color;
			}
		}

		public void Set(Cost cost, Action action)
		{
			Set(cost.Resource, cost.Value, action);
		}

		public void Set(int cost, Action action)
		{
			Set(Resource, cost, action);
		}

		public void Set(Func<int> cost, Action action)
		{
			Set(Resource, cost, action);
		}

		public void Set(ResourceId resource, int cost, Action action)
		{
			SetCost(resource, cost);
			_action = action;
			_costFunc = null;
		}

		/// <summary>
		/// The function is called once now for the shown value, then polled by Update.
		/// </summary>
		public void Set(ResourceId resource, Func<int> cost, Action action)
		{
			SetCost(resource, cost());
			_costFunc = cost;
			_action = action;
		}

		public void SetAction(Action action)
		{
			FindComponents();
			_action = action;
		}

		/// <summary>
		/// Ends by enabling the button and dropping any disabled function, so SetDisabled(Func)
		/// must be called after Set or SetCost. A cost of 0 hides the icon and reads as Free.
		/// </summary>
		public void SetCost(ResourceId resource, int cost)
		{
			FindComponents();
			Resource = resource;
			_icon.sprite = Share.PrefabLinks.GetResourceSprite(resource);
			_costVal = cost;
			_cost.text = CostString(_costVal);
			_icon.gameObject.SetActive(cost > 0);

			SetDisabled(false);
		}

		string CostString(int cost)
		{
			return cost > 0 ? TimeUtils.ToStringWithSpaces(cost) : LangUtils.Lang("Free");
		}

		public bool Enough
		{
			get { return Share.City.Resources.Value[Resource] >= Cost; }
		}

		void UpdateColor()
		{
			// Gems never turn red, and a disabled button keeps its gray text.
			if(!_disabled)
				_cost.color = !Enough && Resource != ResourceId.Gems ? ConfigGraphics.UiLightRedColor : _normColor;
		}

		/// <summary>
		/// Freezes the current cost and disabled state by dropping both functions.
		/// </summary>
		public void FixValues()
		{
			_costFunc = null;
			_costDisabled = null;
		}

		public void Update()
		{
			UpdateColor();
			if(_costFunc != null)
			{
				var c = _costFunc();
				if(c != _costVal)
				{
					_costVal = c;
					_cost.text = CostString(c);
					_icon.gameObject.SetActive(c > 0);
				}
			}
			if(_costDisabled != null)
			{
				var b = _costDisabled();
				if(b != _disabled)
					_setDisabled(b, _disabledWarning);
			}
		}

		public void SetDisabled(Func<bool> disabled, string disabledWarning = null)
		{
			_costDisabled = disabled;
			_disabledWarning = disabledWarning;
			var b = _costDisabled();
			// !_disabled equals b here, since this branch runs only when the two differ.
			if(b != _disabled)
				_setDisabled(!_disabled, disabledWarning);
		}

		public void SetDisabled(bool disabled, string disabledWarning = null)
		{
			_costDisabled = null;
			_setDisabled(disabled, disabledWarning);
		}

		/// <summary>
		/// Disabling grays the text from the normal color and gives the button the icon's material
		/// and color; enabling restores both and recomputes the text color.
		/// </summary>
		void _setDisabled(bool disabled, string disabledWarning = null)
		{
			_disabled = disabled;
			if(disabled)
			{
				var gray = _normColor.grayscale;
				_icon.color = ColorUtils.ColorInactive;
				_cost.color = new Color(gray, gray, gray);
				_buttonImage.material = _icon.material;
				_buttonImage.color = _icon.color;
				_disabledWarning = disabledWarning;
			}
			else
			{
				_icon.color = ColorUtils.ColorNormal;
				_buttonImage.material = null;
				_buttonImage.color = _normColorButton;
				UpdateColor();
			}
		}

		public void OnClick()
		{
			if(_disabled)
			{
				if(_disabledWarning != null)
					MessageBoxLayer.Warning(_disabledWarning);
				return;
			}

			// SkipNotEnoughCheck runs the action even when the city is short; otherwise the
			// not-enough dialog receives the action.
			if(Enough || SkipNotEnoughCheck)
			{
				if(_action != null)
					_action();
			}
			else
			{
				if(Resource == ResourceId.Gems)
					MessageBoxLayer.ShowMoreGems();
				else
					MessageBoxLayer.ShowNotEnough(new Cost(Resource, Cost), _action);
			}
		}
	}
}
