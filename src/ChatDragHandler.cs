/*
 * Forwards Unity pointer down, up and drag events on this object to callbacks supplied through
 * Init. Any callback that is null, including every event before Init runs, is simply ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ChatDragHandler : MonoBehaviour,
	IPointerDownHandler,
	IPointerUpHandler,
	IDragHandler
{
	private Action<PointerEventData> _onPointerDown;
	private Action<PointerEventData> _onPointerUp;
	private Action<PointerEventData> _onDrag;

	public void Init(Action<PointerEventData> onPointerDown, Action<PointerEventData> onPointerUp, Action<PointerEventData> onDrag)
	{
		_onPointerDown = onPointerDown;
		_onPointerUp = onPointerUp;
		_onDrag = onDrag;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (_onDrag != null)
		{
			_onDrag.Invoke(eventData);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (_onPointerDown != null)
		{
			_onPointerDown.Invoke(eventData);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (_onPointerUp != null)
		{
			_onPointerUp.Invoke(eventData);
		}
	}
}
