/*
 * Single hidden, persistent object that forwards mouse wheel deltas to one static callback. Init
 * stores the callback, replacing any earlier one, and creates the object on the first call.
 * OnWheel passes each delta on while a callback is set.
 */
using UnityEngine;

namespace Unity.Utils
{
	public class LockMouseWheel : MonoBehaviour
	{
		public delegate void OnMouseWheel(float delta);

		private const string MouseWheelManagerGameobject = "LockMouseWheel";

	    private static LockMouseWheel _instance;
		private static OnMouseWheel _wheelEvent;

		public static void Init(OnMouseWheel wheelEvent)
		{
			_wheelEvent = wheelEvent;

			// AddComponent runs Awake at once, which sets _instance. Later Init calls therefore
			// only swap the callback.
			if (_instance == null)
			{
				GameObject instance = new GameObject(MouseWheelManagerGameobject);
				instance.AddComponent<LockMouseWheel>();
			}
		}

		public void Awake()
		{
			// Any extra instance destroys its whole GameObject, so the first one stays the only
			// one.
			if (_instance != null)
			{
				Debug.LogError("LockMouseWheel must be only one");
				Destroy(gameObject);
				return;
			}

			_instance = this;
			gameObject.name = MouseWheelManagerGameobject;
			// HideAndDontSave together with DontDestroyOnLoad keeps the object out of the
			// hierarchy and alive across scene loads.
			gameObject.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(gameObject);
		}

		public void OnWheel(float delta)
		{
			if (_wheelEvent != null)
				_wheelEvent(delta);
		}
	}
} // Namespace Unity.Utils
