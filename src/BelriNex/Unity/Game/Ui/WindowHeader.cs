/*
 * Runs a window's title bar: it shows a title and optional back and close buttons that call the
 * actions the owner supplies. The Text field holds a localization key, which is resolved again on
 * every language change from Start until OnDestroy unsubscribes. SetText clears the key so a
 * literal title is not overwritten. Child objects are found by name the first time anything needs
 * them.
 */
using System;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Unity.Game.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class WindowHeader : MonoBehaviour
	{
		public string Text;

		private TextMeshProUGUI _text;
		private Button _backButton;
		private Button _closeButton;
		private Action _backAction = null;
		private Action _closeAction = null;
		private GameObject _title;

		public GameObject Title
		{
			get
			{
				if (_title == null)
				{
					FindComponents();
				}
				return _title;
			}
		}

		public bool HasBack
		{
			get { return _backAction != null; }
		}

		private void Start()
		{
			Lang.Instance.LanguageChanged += LangChanged;
			LangChanged();
		}

		private void OnDestroy()
		{
			Lang.Instance.LanguageChanged -= LangChanged;
		}

		/// <summary>
		/// GetOrDefault falls back to the key itself, so a missing translation shows the raw key.
		/// </summary>
		private void LangChanged()
		{
			if (!string.IsNullOrEmpty(Text))
			{
				DoSetText(Lang.Instance.GetOrDefault(Text, Text));
			}
		}

		private void FindComponents()
		{
			// _text also serves as the found-already flag; the back button, close button and title
			// are optional children looked up by name.
			if (_text == null)
			{
				_text = gameObject.FindRecursive("Text").GetComponent<TextMeshProUGUI>();
				var go = gameObject.FindRecursive("BackButton");
				if (go != null)
				{
					_backButton = go.GetComponent<Button>();
				}
				go = gameObject.FindRecursive("CloseButton");
				if (go != null)
				{
					_closeButton = go.GetComponent<Button>();
				}
				_title = gameObject.FindRecursive("Title");
			}
		}

		public WindowHeader SetText(string text)
		{
			// Clearing the key stops later language changes from replacing this literal text.
			Text = string.Empty;
			DoSetText(text);
			return this;
		}

		public WindowHeader SetLangText(string text)
		{
			Text = text;
			DoSetText(Lang.Instance.GetOrDefault(Text, Text));
			return this;
		}

		public WindowHeader SetClose(Action action)
		{
			FindComponents();
			_closeAction = action;
			// A null action hides the button.
			_closeButton.gameObject.SetActive(action != null);
			return this;
		}

		public WindowHeader SetBack(Action action)
		{
			FindComponents();
			_backAction = action;
			_backButton.gameObject.SetActive(action != null);
			return this;
		}

		public void OnClose()
		{
			// The click sound plays even when no close action is set.
			AudioSoundExt.PlaySingle(AudioSounds.CloseButtonClick, true);
			if (_closeAction != null)
			{
				_closeAction();
			}
		}

		public void OnBack()
		{
			if (_backAction != null)
			{
				_backAction();
			}
		}

		private WindowHeader DoSetText(string text)
		{
			FindComponents();
			_text.text = text;
			return this;
		}
	}
}
