/*
 * Static UI helpers: the "UI" layer index, wiring click listeners to named child buttons, fitting
 * an object's bounds inside its parent rect, and clipboard copy and paste chosen by the Platform
 * flags.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Unity.Utils
{
	public static class UiUtils
	{
		public static int Layer { get; private set; }

		static UiUtils()
		{
			// NameToLayer gives -1 when no layer of that name exists.
			Layer = LayerMask.NameToLayer("UI");
		}

		/// <summary>Adds a click handler for the given button.</summary>
		/// <returns>Button component.</returns>
		public static Button ListenButton(this Transform parent, string name,
		                                  UnityAction listener)
		{
			// Both failure paths log an error and return null, so callers must check the result
			// before using it.
			Transform t = parent.FindRecursive(name);
			if (t == null)
			{
				Debug.LogErrorFormat("Cannot find button: {0}", name);
				return null;
			}
			Button button = t.gameObject.GetComponent<Button>();
			if (button == null)
			{
				Debug.LogErrorFormat("Object does not have button component: {0}", name);
				return null;
			}
			button.onClick.AddListener(listener);
			return button;
		}

		/// <summary>Adds a click handler for the given button.</summary>
		/// <returns>Button component.</returns>
		public static Button ListenButton(this Canvas canvas, string name,
		                                  UnityAction listener)
		{
			return ListenButton(canvas.transform, name, listener);
		}

		/// <summary>Positions the object inside the parent.</summary>
		public static void InscribeInParent(this GameObject obj, Bounds bounds)
		{
			RectTransform transform = obj.transform.parent.RectTransform();
			if (transform == null)
			{
				return; // nothing to do
			}

			// size of the parent
			Vector2 size = transform.rect.size;

			Vector3 objSize = bounds.size;
			// Bounds that are flat in x or y are skipped, leaving scale and position unchanged and
			// avoiding a division by zero.
			if (objSize.x > Mathf.Epsilon && objSize.y > Mathf.Epsilon)
			{
				// The smaller ratio keeps both axes inside; e.g. a 200x100 parent and 50x50 bounds
				// give min(4, 2) = 2.
				float scale = Mathf.Min(size.x/objSize.x, size.y/objSize.y);
				obj.transform.localScale = Vector3.one*scale;
				// Puts the scaled bounds center on the rect center: the pivot term moves from the
				// pivot to the middle, e.g. pivot (0,0) and size 200x100 give (100, 50), then
				// center times scale is subtracted.
				obj.transform.localPosition = new Vector3(size.x*(0.5f - transform.pivot.x) - bounds.center.x*scale,
					size.y*(0.5f - transform.pivot.y) - bounds.center.y*scale, 0);
			}
		}

		public static void PasteFromClipboard(Action<string> pasteAction)
		{
			// A null action means nothing is read; otherwise the action always runs, receiving
			// null on platforms without a branch here, Android included.
			if (pasteAction != null)
			{
				string text;
				if (Platform.Editor || Platform.Standalone || Platform.Web)
				{
					text = GUIUtility.systemCopyBuffer;
				}
				else if (Platform.IPhone)
				{
					text = IPhoneUtils.CopyFromClipboard();
				}
				else
				{
					text = null;
				}
				pasteAction(text);
			}
		}

		public static void CopyToClipboard(string text)
		{
			// Platforms not listed are ignored without any message.
			if (Platform.Editor || Platform.Standalone || Platform.Web)
			{
				GUIUtility.systemCopyBuffer = text;
			}
			else if (Platform.Android)
			{
				AndroidUtils.CopyToClipboard(text);
			}
			else if (Platform.IPhone)
			{
				IPhoneUtils.CopyToClipboard(text);
			}
		}
	}
}
