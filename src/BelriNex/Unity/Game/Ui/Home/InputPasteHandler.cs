/*
 * On iPhone, turns a long press on a TextMeshPro input field into a text edit menu whose chosen
 * string is inserted at the caret. OnInputPress starts a timer coroutine and OnInputRelease
 * cancels it, so only a press held for both PressDuration seconds and MinFramesDuration frames
 * opens the menu.
 */
using System.Collections;
using Common.Nexus;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	[RequireComponent(typeof(TMP_InputField))]
	public class InputPasteHandler : MonoBehaviour
	{
		public TMP_InputField InputField;
		public float PressDuration = 0.4f;
		public int MinFramesDuration = 6;

		private Coroutine _pressCoroutine;

		public void OnInputPress()
		{
			if (!gameObject.activeInHierarchy || !Platform.IPhone)
			{
				return;
			}

			if (_pressCoroutine != null)
			{
				StopCoroutine(_pressCoroutine);
			}

			_pressCoroutine = StartCoroutine(PressRoutine());
		}

		private IEnumerator PressRoutine()
		{
			int startFrame = Time.frameCount;
			float startTime = Time.time;
			// Both limits must pass: with 0.4 s and 6 frames, a press held 0.5 s over only 4
			// frames keeps waiting.
			while (startFrame + MinFramesDuration > Time.frameCount || startTime + PressDuration > Time.time)
			{
				yield return new WaitForEndOfFrame();
			}

			// Text and caret are captured when the menu opens, and the insertion is built from
			// that snapshot.
			string text = InputField.text;
			int p = InputField.caretPosition;
			TextEditMenuLayer.OpenMenu(s =>
			{
				InputField.text = text.Substring(0, p) + s + text.Substring(p);
			});
			_pressCoroutine = null;
		}

		public void OnInputRelease()
		{
			if (_pressCoroutine != null)
			{
				StopCoroutine(_pressCoroutine);
			}
			_pressCoroutine = null;
		}
	}
}
