/*
 * Runs the steps of the intro cutscene on scene objects. Each public method turns on effects,
 * animators or scene roots for one moment of the sequence. None of them is called inside this
 * class, so the order comes from whatever calls them. Awake puts everything in its starting state,
 * and Update attaches the sky once it exists and feeds the animation's progress into the
 * background blend.
 */
using System;
using BelriNex.Unity.Game.Audio;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro {
	public class CharactersController : MonoBehaviour {
		public string CameraAnimParameterName = "state";
		public float BackgroundColorLerpDuration = 2f;

		public Action<float> StartBackgroundColorLerp { get; set; }

		public MainIntroController MainController;

		public GameObject[] BaseExplosions;

		public GameObject BulletHits;

		public Mover Mover;

		public Animator CargoFallAnimator;
		public Animator Ship2DeathAnimator;

		public GameObject[] Ship2EnableObjects;
		public GameObject[] Ship2DisableObjects;

		public Animator CameraAnimator;
		public Animator VignetteAnimator;

		public Animator ShipUpDownAnimator;

		public Animator[] HelicoptersFinalPosesAnimators;

		public ParticleSystem CloudsDownOnCamera;
		public GameObject[] HelicoptersFire;
		public GameObject[] Ship1ExplosionEffects;

		public GameObject Scene1;
		public GameObject Scene2;

		public Animator SelfAnimator;

		private GameObject _sky;

		public void Awake() {
			// Everything that a later step turns on starts off here.
			for (int i = 0; i < BaseExplosions.Length; i++) {
				BaseExplosions[i].SetActive(false);
			}

			DisableBulletHits();
			SelfAnimator = GetComponent<Animator>();
			CargoFallAnimator.enabled = false;
			Ship2DeathAnimator.enabled = false;
			Mover.enabled = false;
			VignetteAnimator.enabled = false;

			for (int i = 0; i < HelicoptersFinalPosesAnimators.Length; i++) {
				HelicoptersFinalPosesAnimators[i].enabled = false;
			}
		}

		public void EnableBulletHits() {
		}

		public void DisableBulletHits() {
		}

		public void Update() {
			if (_sky == null) {
				// IntroSkyHorizon may wake after this object, so the lookup repeats every frame
				// until a sky exists. The sky is then moved back to its recorded position and
				// handed to Mover once.
				_sky = IntroSkyHorizon.GameObject;
				if (_sky != null) {
					_sky.transform.position = IntroSkyHorizon.DefaultPosition;
					Mover.SetSkyObject(_sky);
				}
			}

			if (SelfAnimator.isActiveAndEnabled && SelfAnimator.speed > 0f && Share.PrefabLinks != null) {
				// normalizedTime on layer 0 goes from 0 to 1 over one pass of the current state
				// and rises past 1 after loops. It drives the intro background blend only while
				// this animator is enabled and playing.
				Share.PrefabLinks.BgScript.SetSwitchPercent(BackgroundEnvironment.BackgroundType.Intro, SelfAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);
			}
		}

		public void HelicoptersStartFire() {
			for (int i = 0; i < HelicoptersFire.Length; i++) {
				HelicoptersFire[i].SetActive(true);
			}
			EnableBulletHits();
		}

		public void MakeExplosion(int id) {
			AudioSoundExt.Play(BattlePoolManager.Effect.IntroExplosion);
			// id indexes BaseExplosions and must be within its length.
			BaseExplosions[id].SetActive(true);
		}

		public void SwitchCameraState() {
			CameraAnimator.SetInteger(CameraAnimParameterName, 1);
		}

		public void StartMoveCamera() {
			Mover.enabled = true;
			Mover.StartMove1();
			VignetteAnimator.enabled = true;
		}

		public void SteepTurn() {
			Mover.StartMove2();
		}

		public void Dialog() {
			MainController.ShowDialog();
		}

		public void Ship1Death() {
			AudioSoundExt.Play(BattlePoolManager.Effect.IntroExplosion);
			for (int i = 0; i < Ship1ExplosionEffects.Length; i++) {
				Ship1ExplosionEffects[i].SetActive(true);
			}
			MainController.PlayFallingSound();
		}

		public void Ship2Death() {
			AudioSoundExt.Play(BattlePoolManager.Effect.IntroExplosion);
			//Animate death

			Ship2DeathAnimator.enabled = true;
			// Objects in the disable list are turned off before those in the enable list are
			// turned on, so an object in both lists ends up active.
			CargoFallAnimator.enabled = true;

			for (int i = 0; i < Ship2DisableObjects.Length; i++) {
				Ship2DisableObjects[i].SetActive(false);
			}
			for (int i = 0; i < Ship2EnableObjects.Length; i++) {
				Ship2EnableObjects[i].SetActive(true);
			}
		}

		public void Pause() {
			// Stops the main and vignette animators but leaves the camera running. PauseCamera
			// stops the camera separately, and UnPause sets all three back to speed 1.
			SelfAnimator.speed = 0f;
			VignetteAnimator.speed = 0f;
		}

		public void PauseCamera() {
			CameraAnimator.speed = 0f;
		}

		public void UnPause() {
			SelfAnimator.speed = 1f;
			CameraAnimator.speed = 1f;
			VignetteAnimator.speed = 1f;
		}

		public void HelicoptersFinalPoses() {
			if (HelicoptersFinalPosesAnimators != null) {
				for (int i = 0; i < HelicoptersFinalPosesAnimators.Length; i++) {
					HelicoptersFinalPosesAnimators[i].enabled = true;
				}
			}
		}

		public void PauseShipUpDown() {
			var clips = ShipUpDownAnimator.GetCurrentAnimatorClipInfo(0);
			if (clips.Length > 0) {
				var clip = clips[0];
				// Sets the wrap mode of the clip playing on layer 0 to Once; nothing changes if no
				// clip is playing.
				clip.clip.wrapMode = WrapMode.Once;
			}
		}

		public void GoScene2() {
			Scene1.SetActive(false);
			Scene2.SetActive(true);
		}
	}
}
