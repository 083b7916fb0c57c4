/*
 * Plays a short healing highlight on a unit's renderers. StartRecovery swaps each renderer's
 * material for a cached copy and enables the component. Update then moves colour and intensity
 * back and forth until HighlightDuration has passed. After that, Done puts the original shared
 * materials back and disables the component. The copies are cached per original material in a
 * static dictionary shared by all instances.
 */
using System.Collections.Generic;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class UnitRecovered : MonoBehaviour
	{
		/// <summary>
		/// Static, so all units using the same original material share one highlight copy; the
		/// shown code never removes entries.
		/// </summary>
		private static readonly Dictionary<Material, Material> ReplaceMaterials = new Dictionary<Material, Material>();

		public float HighlightDuration = 1f;
		public float HighlightPeriod = 0.4f;
		public float HighlightIntensity1 = 1f;
		public float HighlightIntensity2 = 2.2f;
		public Color HighlightColor1 = Color.white;
		public Color HighlightColor2 = new Color(0.529f, 1f, 0.608f);

		[Header("Подсветка лечения юнита (что подсвечивать)")]
		public Renderer[] ApplyTo;

		private float _startTime;
		private Material[] _originalMaterials;
		private AnimateMaterial[] _animate;

		public void StartRecovery()
		{
			// A _startTime of 0 means idle; calling again during playback only restarts the timer
			// and does not swap materials a second time.
			var alreadyPlay = _startTime != 0f;
			_startTime = Time.time;
			if (!alreadyPlay)
			{
				enabled = true;
				SwitchMaterials(true);
			}
		}

		private void SwitchMaterials(bool toRecovery)
		{
			if (_originalMaterials == null)
				Init();
			for (var i = 0; i < ApplyTo.Length; i++)
			{
				var render = ApplyTo[i];
				if (toRecovery)
					_animate[i] = CreateAnimate(render);
				else
					render.sharedMaterial = _originalMaterials[i];
			}
		}

		public void Start()
		{
			// Stays disabled until StartRecovery, so Update does not run on idle units.
			enabled = false;
		}

		public void Update()
		{
			var passed = Time.time - _startTime;
			if (passed < HighlightDuration)
			{
				// t rises over one HighlightPeriod and falls over the next; with passed 0.6 and
				// period 0.4, PingPong(1.5, 1) gives 0.5.
				var t = Mathf.PingPong(passed/HighlightPeriod, 1f);
				foreach (var animate in _animate)
					animate.DoAnimate(t);
			}
			else
				Done();
		}

		private void Done()
		{
			_startTime = 0f;
			SwitchMaterials(false);
			enabled = false;
		}

		private AnimateMaterial CreateAnimate(Renderer mesh)
		{
			var m1 = mesh.sharedMaterial;
			// Relies on Init having cached a copy of this exact material; a material Init never
			// saw makes the lookup throw KeyNotFoundException.
			var m2 = ReplaceMaterials[m1];
			mesh.sharedMaterial = m2;

			var animate = new AnimateMaterial
			{
				Mesh = mesh,
				Mat = m2,
				ColorEnabled = true,
				StartColor = HighlightColor1,
				EndColor = HighlightColor2,
				IntensityEnable = true,
				StartIntensity = HighlightIntensity1,
				EndIntensity = HighlightIntensity2
			};

			return animate;
		}

		void Init()
		{
			// When nothing is assigned, it falls back to this object's MeshRenderer.
			if (ApplyTo == null || ApplyTo.Length == 0)
			{
				var mesh = GetComponent<MeshRenderer>();
				ApplyTo = new Renderer[] { mesh };
			}
			_animate = new AnimateMaterial[ApplyTo.Length];
			_originalMaterials = new Material[ApplyTo.Length];
			for (var i = 0; i < ApplyTo.Length; i++)
			{
				var mesh = ApplyTo[i];
				if (mesh == null)
				{
					Debug.LogError("UnitRecovered has null apply to at "+gameObject, gameObject);
					continue;
				}
				var m1 = mesh.sharedMaterial;
				_originalMaterials[i] = m1;
				if (!ReplaceMaterials.ContainsKey(m1))
				{
					var m2 = Instantiate(m1);
					m2.name = m1.name + "_Recovered";
					// Shader keywords are turned on one by one so the copy keeps the original's
					// keyword state.
					m2.CopyPropertiesFromMaterial(m1);
					foreach (var keyword in m1.shaderKeywords)
						m2.EnableKeyword(keyword);
					ReplaceMaterials.Add(m1, m2);
				}
			}
		}
	}
}
