/*
 * Controls a special-offer button that appears with an animation, counts down to the offer's end
 * and tints its particles by offer kind. Init stores the click and appear callbacks, and Set
 * attaches the deadline and offer. Show loads the icon and activates the object, and the animator
 * then reports completion through OnEndAppearAnimation. Clicks are ignored while the appear
 * animation is running.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
	public class SpecialOfferButtonScript : MonoBehaviour {
		public CountDownTimerScript Timer;
		public ParticleSystem ShineParticles;
		public ParticleSystem SparksParticles;
		public Image Icon;

		private Action _onClick;
		private Action _onAppeared;
		private Animator _animator;
		/// <summary>
		/// True only after OnEndAppearAnimation. It is reset by Hide and by any change of offer.
		/// </summary>
		private bool _fullAppeared;
		private bool _animating;
		private int _iconId;

		private readonly Color _shineYellowColor = new Color(0.91764706f, 0.89411765f, 0.4862745f, 0.7176471f);
		private readonly Color _sparksYellowColor = new Color(0.8156863f, 0.79607844f, 0.42745098f, 1f);

		private readonly Color _shineVioletColor = new Color(0.7882353f, 0.4862745f, 0.91764706f, 0.7176471f);
		private readonly Color _sparksVioletColor = new Color(0.7137255f, 0.42745098f, 0.8156863f, 1f);

		private readonly Color _shineGreenColor = new Color(0.15686275f, 0.78431374f, 0.49803922f, 0.7176471f);
		private readonly Color _sparksGreenColor = new Color(0.14117648f, 1f, 0.60784316f, 1f);

		public SpecialOffer LastOffer { get; private set; }


		public void Start() {
			_animator = GetComponent<Animator>();
		}

		public void Show() {
			// A button that is still mid-appear is hidden first, so the appear runs again from the
			// start.
			if (gameObject.activeSelf && !_fullAppeared) {
				Hide();
			}
			if (!gameObject.activeSelf) {
				// Activation waits for the icon load callback, so the button never appears without
				// its icon.
				Share.ImageManager.LoadSpecialOfferIcon(_iconId, Icon,
					() => {
						gameObject.SetActive(true);
						_animating = true;
						_fullAppeared = false;
					});
			} else {
				Share.ImageManager.LoadSpecialOfferIcon(_iconId, Icon);
			}
		}

		public void Hide() {
			if (gameObject.activeSelf) {
				gameObject.SetActive(false);
				Share.ImageManager.UnloadSpriteFromImage(Icon);
				if (_animator != null) {
					// Re-enables the animator that OnDisable turned off, so the next activation
					// plays again.
					_animator.enabled = true;
				}
			}
			_fullAppeared = false;
		}

		public void OnDisable() {
			if (_animator != null) {
				_animating = false;
				_animator.enabled = false;
			}
		}

		public void OnEndAppearAnimation() {
			_animating = false;
			_fullAppeared = true;
			if (_onAppeared != null) {
				_onAppeared();
			}
		}

		public void Init(Action onClick, Action onAppeared) {
			_onClick = onClick;
			_onAppeared = onAppeared;
		}
		
		public void Set(DateTime to, SpecialOffer offer, Action onZero) {
			// With no onZero given, the timer hides the button when it expires.
			Timer.SetAction(onZero ?? Hide).Set(to);
			// Only a changed offer resets the appear state, icon id and particle colours. Repeated
			// calls with the same offer only move the timer.
			if (!LastOffer.Equals(offer)) {
				_fullAppeared = false;
				LastOffer = offer;
				_iconId = GetOfferIconId(offer);
				UpdateParticlesColors();
			}
		}

		private void UpdateParticlesColors() {
			var shineMain = ShineParticles.main;
			var sparksMain = SparksParticles.main;
			// Id 1 uses violet and id 3 uses green. Ids 0, 2 and 4 all fall to yellow.
			switch (_iconId) {
				case 1:
					shineMain.startColor = _shineVioletColor;
					sparksMain.startColor = _sparksVioletColor;
					break;
				case 3:
					shineMain.startColor = _shineGreenColor;
					sparksMain.startColor = _sparksGreenColor;
					break;
				default:
					shineMain.startColor = _shineYellowColor;
					sparksMain.startColor = _sparksYellowColor;
					break;
			}
		}

		public void OnClick() {
			if (!_animating) {
				if (_onClick != null) {
					_onClick();
				}
			}
		}

		/// <summary> 0-нет, 1 - gems, 2 - hq, 3 - lab и тд</summary>
		private int GetOfferIconId(SpecialOffer offer) {
			// Checks run in order and the first match wins, so an offer that passes several checks
			// gets the lowest id.
			if (offer.IsNone) {
				return 0;
			}
			if (offer.IsGemsOffer()) {
				return 1;
			}
			if (offer.IsHqOffer()) {
				return 2;
			}
			if (offer.IsLabOffer()) {
				return 3;
			}
			if (offer.IsResourceOffer()) {
				return 4;
			}
			return 0;
		}
	}
}
