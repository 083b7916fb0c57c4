/*
 * Drives a tip bubble whose Animator bool "Open" plays the open and close transitions. UpdateText
 * stores the text and shows or hides the panel, and Show and Hide flip _opened and the animator.
 * _animating records that a transition was started, so OnDisable leaves the animator running
 * mid-transition. OnStartAnimation and OnEndAnimation re-run Show or Hide from the current state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class TipPanelController : MonoBehaviour
	{
		public TextMeshProUGUI TipText;

		private Animator _animator;
		private string _text;
		private bool _opened;
		private bool _animating;
		private const string OpenParameter = "Open";
		private System.Action _onClick;

		public void SetAction(System.Action onClick)
		{
			_onClick = onClick;
		}

		public bool Opened
		{
			get
			{
				return _opened;
			}
		}
		public void OnDisable()
		{
			if (_animator != null && !_animating)
			{
				_animator.enabled = false;
			}
		}

		public void UpdateText(string txt)
		{
			_text = txt;
			// The Animator is looked up lazily; without one the text is stored, but the panel is
			// neither shown nor hidden.
			if (_animator == null)
			{
				_animator = GetComponent<Animator>();
			}
			if (_animator != null)
			{
				// Updating the text on an open panel first closes it. A later OnStartAnimation
				// call while closed with non-empty text opens it again with the new text.
				if (string.IsNullOrEmpty(_text) || _opened)
				{
					Hide();
				}
				else
				{
					Show();
				}
			}
		}
		public void OnStartAnimation()
		{
			if (_opened)
			{
				TipText.text = _text;
			}
			else
			{
				if (string.IsNullOrEmpty(_text))
				{
					Hide();
				}
				else
				{
					Show();
				}
			}
		}
		public void OnEndAnimation()
		{
			if (_opened)
			{
				Show();
			}
		}

		private void Show()
		{
			TipText.text = _text;
			if (!_opened)
			{
				gameObject.SetActive(true);
				_opened = true;
				_animator.enabled = true;
				_animator.SetBool(OpenParameter, _opened);
				_animating = true;
			}
			else
			{
				_animating = false;
			}
		}

		private void Hide()
		{
			// When the panel was not open, or its object is inactive in the hierarchy, there is
			// nothing to animate, so the flag stays true and the object is deactivated at once.
			bool huimmdiately = true;
			if (_opened)
			{
				_opened = false;
				if (gameObject.activeInHierarchy)
				{
					huimmdiately = false;
					_animator.enabled = true;
					_animator.SetBool(OpenParameter, _opened);
					_animating = true;
				}

			}
			if (huimmdiately)
			{
				gameObject.SetActive(false);
				_animating = false;
			}
		}

		public void OnClick()
		{
			if (_onClick != null)
				_onClick();
		}
	}
}
