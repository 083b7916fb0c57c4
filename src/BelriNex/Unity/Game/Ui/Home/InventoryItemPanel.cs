/*
 * One inventory cell showing a building's rendered image, count and level, which can be tapped or
 * dragged out of the list. The parent InventoryPanel forwards its drag events to DoDrag and
 * DoEndDrag for the cell registered in OnPointerDown. The first DoDrag call arms a drag; moving
 * more than 10 px upward starts it, and the image is then reparented to the enclosing UI layer and
 * follows the pointer. Once the pointer rises above the image height plus 20 canvas units, the
 * drag ends, scrolling is stopped and the drag callback gets the screen position.
 */
using BelriNex.Model.Config;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class InventoryItemPanel : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
	{
		public delegate void OnInventoryBuilding(int descriptionId, int level, Vector2 screenPos);

		/// <summary>
		/// Largest pixel size handed to the building renderer.
		/// </summary>
		private const int MaxInventoryItemImageSize = 256;

		public TextMeshProUGUI Count;
		public TextMeshProUGUI Level;
		public RawImage Image;

		private int _buildingDescriptionId;
		private int _level;

		private OnInventoryBuilding _onBuildingClick;
		private OnInventoryBuilding _onBuildingDrag;

		/// <summary>
		/// _draggingWaitStart means armed but not yet moving and _dragging means the image follows
		/// the pointer; both false means idle.
		/// </summary>
		private bool _dragging;
		private bool _draggingWaitStart;
		private Vector2 _dragStartPos;
		private Transform _dragParent;
		/// <summary>
		/// Captured only the first time a drag starts, while _dragParent is still null, and reused
		/// by every later drag.
		/// </summary>
		private Transform _origImageParent;
		private Vector3 _origImagePos;
		private int _origSiblingIndex;
		private float _origImageHeight;

		private Texture2D _emptyTexture;

		public int BuildingDescriptionId
		{
			get
			{
				return _buildingDescriptionId;
			}
		}

		public int BuildingLevel
		{
			get
			{
				return _level;
			}
		}

		public void Set(int descId, int level, int count, OnInventoryBuilding onBuildingClick, OnInventoryBuilding onBuildingDrag)
		{
			if (_emptyTexture == null)
			{
				_emptyTexture = global::Unity.Utils.EmptyTexture.GetEmptyTexture();
			}

			// A fresh cell still has id 0, so it shows the shared empty texture before the first
			// render.
			if (_buildingDescriptionId == 0)
			{
				Image.texture = _emptyTexture;
			}

			_buildingDescriptionId = descId;
			_level = level;

			_onBuildingClick = onBuildingClick;
			_onBuildingDrag = onBuildingDrag;

			UpdateCount(count);
			Level.text = global::Unity.Localization.LangUtils.Lang("Level") + " " + level;
			BuildingDescription descr = Share.ConfigCity.Building[descId];
			// The rendered texture belongs to this cell; OnDestroy destroys it unless it is the
			// shared empty one.
			BuildingRendererHelper.RenderBuildingToTexture(descr, _level, Image, MaxInventoryItemImageSize);
		}

		public void UpdateCount(int count)
		{
			Count.text = "x" + count;
		}

		public void DoDrag(PointerEventData eventData)
		{
			Vector2 cPos = eventData.position;
			if (_draggingWaitStart)
			{
				// Only upward movement counts: a start at y 100 and a pointer at y 111 gives 11 >
				// 10, while sideways or downward moves never start a drag and leave the list
				// scrolling.
				if (cPos.y - _dragStartPos.y > 10)
				{
					StartDrag();
				}
			}
			else if (_dragging)
			{
				// Dividing by scaleFactor turns screen pixels into canvas units: with scale 2 and
				// height 150, the drag ends above y 340 px.
				if (cPos.y / Share.UiEngine.UiCanvas.scaleFactor > _origImageHeight + 20)
				{
					// Ends first so the image is back in its cell before scrolling is stopped and
					// the callback runs.
					DoEndDrag();
					InventoryPanel panel = GetInventoryPanel();
					if (panel != null)
					{
						panel.StopDrag();
					}

					if (_onBuildingDrag != null)
					{
						_onBuildingDrag(_buildingDescriptionId, _level, cPos);
					}
				}
				else
				{
					// Clamped so the image can't be pulled below where the drag began.
					if (cPos.y < _dragStartPos.y)
					{
						cPos.y = _dragStartPos.y;
					}

					Vector3 wpos;
					if (RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform)_dragParent, cPos, eventData.pressEventCamera, out wpos))
					{
						Image.transform.position = wpos;
					}
				}
			}
			else
			{
				// The first call only records the start point and arms the drag.
				_dragStartPos = eventData.position;
				_dragging = false;
				_draggingWaitStart = true;
			}
		}

		public void DoEndDrag()
		{
			_draggingWaitStart = false;
			if (_dragging)
			{
				_dragging = false;
				Image.transform.SetParent(_origImageParent, false);
				Image.transform.localPosition = _origImagePos;
				Image.transform.SetSiblingIndex(_origSiblingIndex);
			}

			InventoryPanel panel = GetInventoryPanel();
            // Clears the registration only if it still points at this cell.
            if (panel != null && panel.DrggableElement == this)
			{
				panel.DrggableElement = null;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// A click fires unless dragging, or armed after moving 10 px or more (squared distance
			// 100): a move of (6, 6) gives 72, so the click still fires.
			if (!_dragging && (!_draggingWaitStart || (_dragStartPos - eventData.position).sqrMagnitude < 100))
			{
				if (_onBuildingClick != null)
				{
					_onBuildingClick(_buildingDescriptionId, _level, eventData.position);
				}
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			InventoryPanel panel = GetInventoryPanel();
			if (panel != null)
			{
				panel.DrggableElement = this;
			}
		}

		public void OnDestroy()
		{
			if (Image != null)
			{
				Texture t = Image.texture;
				if (t != null && t != _emptyTexture)
				{
					Image.texture = _emptyTexture;
					Destroy(t);
				}
			}
		}

		protected InventoryPanel GetInventoryPanel()
		{
			return gameObject.FindComponentInParents<InventoryPanel>();
		}

		private void StartDrag()
		{
			_draggingWaitStart = false;
			// If no UiLayerBase parent is found the method returns with the drag disarmed, and the
			// next DoDrag call arms it again.
			if (_dragParent == null)
			{
				global::Unity.GameEngine.UiLayerBase layer = gameObject.FindComponentInParents<global::Unity.GameEngine.UiLayerBase>();
				if (layer != null)
				{
					_dragParent = layer.transform;
				}
				else
				{
					Debug.LogError("Undefined UiLayerBase in parents for " + gameObject.FullName(), gameObject);
				}

				if (_dragParent == null || Image == null)
				{
					return;
				}

				_origImageParent = Image.transform.parent;
				_origImagePos = Image.transform.localPosition;
				_origSiblingIndex = Image.transform.GetSiblingIndex();
			} 

			_dragging = true;
			// Measured once, on the first drag.
			if (_origImageHeight == 0)
			{
				_origImageHeight = Image.RectTransform().GetHeight();
			}
			// worldPositionStays keeps the image at the same place on screen while it moves to the
			// layer.
			Image.transform.SetParent(_dragParent, true);
		}
	}
}
