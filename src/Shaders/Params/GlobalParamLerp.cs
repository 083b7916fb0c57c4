/*
 * Runs a timed or manual blend between two equal-length arrays of IGlobalLightLerp objects, as a
 * component on a given GameObject. The static Start checks the arrays, activates the object,
 * reuses or adds the component and calls Init; Update then turns elapsed time into a percent each
 * frame. Each To element is lerped toward its From element with t = 1 - percent, so percent 0
 * shows From's values and Done shows To's values and stops the component.
 */
using WELVALIO.Scripts.Params;
using UnityEngine;

namespace Shaders.Params
{
	public class GlobalParamLerp : MonoBehaviour
	{
		public IGlobalLightLerp[] From;
		public IGlobalLightLerp[] To;
		public float Duration;
		private float _startTime;
		private bool _running;



		public static void Start(GameObject parent, IGlobalLightLerp[] from, IGlobalLightLerp[] to, float duration)
		{
			// Null, empty or mismatched arrays make Start do nothing.
			if (from != null && to != null && from.Length == to.Length && from.Length > 0)
			{
				if (!parent.activeSelf)
				{
					parent.SetActive(true);
				}
				GlobalParamLerp component = parent.GetComponent<GlobalParamLerp>();
				if (component == null)
				{
					component = parent.AddComponent<GlobalParamLerp>();
				}
				component.Init(from, to, duration);
			}
		}

		public static void SetPercent(GameObject parent, float percent)
		{
			GlobalParamLerp component = parent.GetComponent<GlobalParamLerp>();
			if (component != null)
			{
				component.SetPercent(percent);
			}
			else
			{
				Debug.LogWarning("Undefined GlobalParamLerp at " + parent);
			}
		}

		public void Init(IGlobalLightLerp[] from, IGlobalLightLerp[] to, float duration)
		{
			this.From = from;
			this.To = to;
			this.Duration = duration;
			// A negative duration means manual mode: From's values are applied once and SetPercent
			// must be called to advance. A zero duration finishes inside the first Update call.
			if (duration >= 0.0f)
			{
				_startTime = Time.time;
				_running = true;
				enabled = true;
				Update();
			}
			else
			{
				_startTime = 0.0f;
				_running = false;
				enabled = false;
				SetPercent(0.0f);
			}
		}

		public void SetPercent(float percent)
		{
			if (percent >= 1.0f)
			{
				Done();
			}
			else
			{
				percent = 1.0f - Mathf.Clamp01(percent);
				for (int i = 0; i < From.Length; i++)
				{
					To[i].Lerp(From[i], percent);
				}
			}
		}

		public void Update()
		{
			// Idle unless a blend is running; this is also why Done resets it.
			if (_running)
			{
				SetPercent((Duration > 0.0f) ? ((Time.time - _startTime) / Duration) : 1.0f);
			}
		}

		private void Done()
		{
			_startTime = 0;
			_running = false;
			enabled = false;
			for ( int i = 0; i < From.Length; ++i)
			{
				IGlobalLightLerp from = From[i];
				IGlobalLightLerp to = To[i];
				to.Lerp(from, 0.0f);				
			}
		}
	}
}
