/*
 * Lazily creates one popup TextEditMenuLayer, kept inactive until it is first used. OpenMenu with
 * an action shows only the Paste button, and OpenMenu with text shows only Copy. Each button
 * handler passes the clipboard to the stored action or copies the stored text, then closes the
 * shared instance.
 */
using System;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class TextEditMenuLayer : MenuLayerBase
    {
		public GameObject PasteButton;
		public GameObject CopyButton;

		Action<string> _pasteAction;
		string _text;
		static TextEditMenuLayer _instance;

		static void Init()
		{
			if (_instance == null) {
				_instance = Share.UiLayerManager.InstantiateLayer<TextEditMenuLayer> (LayerUiMode.Popup);
				_instance.gameObject.SetActive (false);
			}
		}

		public static void OpenMenu(Action<string> pasteAction)
		{
			Init ();
			_instance.ShowMenu (pasteAction);
		}

		public static void OpenMenu(string text)
		{
			Init ();
			_instance.ShowMenu (text);
		}

		public static void Close()
		{
			if (_instance != null)
				_instance.CloseMenu ();
		}

		/// <summary>
		/// Clears any stored text; a null action leaves the menu unopened.
		/// </summary>
		void ShowMenu(Action<string> pasteAction)
		{
			_pasteAction = pasteAction;
			_text = null;

			if (pasteAction != null) {
				CopyButton.SetActive (false);
				PasteButton.SetActive (true);
				OpenMenu ();
			}
		}

		/// <summary>
		/// Clears any stored paste action; null text leaves the menu unopened.
		/// </summary>
		void ShowMenu(string text)
		{
			_pasteAction = null;
			_text = text;

			if (text != null) {
				PasteButton.SetActive (false);
				CopyButton.SetActive (true);
				OpenMenu ();
			}
		}

		public void OnPasteButtonClick()
		{
			UiUtils.PasteFromClipboard (_pasteAction);
			Close ();
		}

		public void OnCopyButtonClick()
		{
			UiUtils.CopyToClipboard (_text);
			Close ();
		}
    }
}
