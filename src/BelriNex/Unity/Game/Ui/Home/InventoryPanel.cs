/*
 * A ScrollRect that scrolls as usual and forwards its drag events to the inventory cell registered
 * on pointer down. StopDrag, called when a cell is dragged out, blocks further OnDrag handling
 * until the gesture ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class InventoryPanel : ScrollRect
	{
		public InventoryItemPanel DrggableElement;

		private bool _stopped;

		public void StopDrag()
		{
			_stopped = true;
			DrggableElement = null;
			StopMovement();
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (_stopped)
			{
				return;
			}

			base.OnDrag(eventData);
			if (DrggableElement != null)
			{
				// A cell that was disabled or destroyed mid-gesture is dropped instead of being
				// driven.
				if (DrggableElement.gameObject != null && DrggableElement.gameObject.activeInHierarchy)
				{
					DrggableElement.DoDrag(eventData);
				}
				else
				{
					DrggableElement = null;
				}
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			// Reset at every gesture end, so the next drag scrolls again.
			_stopped = false;
			base.OnEndDrag(eventData);
			if (DrggableElement != null)
			{
				InventoryItemPanel elem = DrggableElement;
				DrggableElement = null;
				if (elem.gameObject != null && elem.gameObject.activeInHierarchy)
				{
					elem.DoEndDrag();
				}
			}
		}
	}
}
