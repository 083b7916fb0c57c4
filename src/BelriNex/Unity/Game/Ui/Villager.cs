/*
 * Controls a villager's look, animator parameters and smoke particles. Start finds the Animator
 * and the child particle system and measures the smoke duration. StartAnimation picks a random
 * variation for the mode and sets the "Variation" and "Mode" integers and the playback speed.
 */
using System;
using Unity.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Ui
{
	public class Villager : MonoBehaviour
	{
		public Transform BodyRoot;
		public SkinnedMeshRenderer Body;
		public MeshRenderer Head;
		public Animator Animator;

		private ParticleSystem _smokes;
		/// <summary>
		/// Variation counts indexed by (int)AnimationMode: Idle 8, Walk 3, Run 3, Express 8. The
		/// order must match the enum.
		/// </summary>
		private readonly int[] _animationVariations = new[] { 8, 3, 3, 8 };

		public enum AnimationMode
		{
			Idle = 0,
			Walk = 1,
			Run = 2,
			Express = 3
		}

		public float SmokeAnimationDuration { get; private set; }

		private void Start()
		{
			if(Animator == null)
			{
				Animator = GetComponent<Animator>();
			}

			if(Animator == null)
			{
				Debug.LogWarningFormat("Animator is null on villager {0}", gameObject.FullName());
			}

			_smokes = GetComponentInChildren<ParticleSystem>();
			if(_smokes != null)
			{
				// Emission duration plus the constant start lifetime gives the time until the last
				// particle emitted fades out.
				SmokeAnimationDuration = _smokes.main.duration + _smokes.main.startLifetime.constant;
			}
		}

		public void SetLook(Material bodyMaterial, Material headMaterial)
		{
			if(Body != null)
			{
				// sharedMaterial swaps the material without creating a per-renderer copy.
				Body.sharedMaterial = bodyMaterial;
			}

			if(Head != null)
			{
				Head.sharedMaterial = headMaterial;
			}
		}

		private void StartAnimation(AnimationMode mode, int variation, float speed)
		{
			// Calls made before the animator exists or is initialized are ignored.
			if(Animator == null || !Animator.isInitialized) return;
            if (mode != AnimationMode.Express)
            {
                Animator.StopPlayback();
            }
			Animator.SetInteger("Variation", variation);
			Animator.SetInteger("Mode", (int) mode);
			Animator.speed = speed;
		}

		public void StartAnimation(AnimationMode mode, float speed = 1)
		{
			// The variation is drawn with the requested mode's count before Walk is mapped to Run;
			// Random.Range excludes the maximum, so Walk yields 0 to 2.
			var variation = Random.Range(0, _animationVariations[(int) mode]);
			if(mode == AnimationMode.Walk) mode = AnimationMode.Run;
			StartAnimation(mode, variation, speed);
		}

		public void StartSmokeAnimation()
		{
			if(_smokes != null)
			{
				_smokes.Play();
			}
		}	
	}
}
