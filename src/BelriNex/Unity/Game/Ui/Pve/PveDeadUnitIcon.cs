/*
 * Screen-space icon with a count that floats up from a world point while fading. When the flight
 * ends, it destroys its pool entry if one was passed to Run. Icons started close together are
 * staggered through static timing shared by all instances.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using BelriNex.Unity.Game;
	using static global::Unity.Utils.PoolManager;

	public class PveDeadUnitIcon : MonoBehaviour
	{
		public Image Icon;

		public TextMeshProUGUI Text;

		public CanvasGroup ContentContainer;

		public Image BgImage;

		public Color BgImageStartColor;

		public Color BgImageEndColor;

		public float FlyingTime = 1.2f;

		public float MaxDeltaY = 150;

		public float MaxDeltaX = 50;

		Transform _transform;

		Camera _cam;

		PooledObject? _pool;

		Vector3 _worldPosition;

		float _startTime;

		float _duration;

		float _maxDy;

		/// <summary>
		/// Static fields, shared by every icon, that stagger icons started in quick succession.
		/// </summary>
		static float _lastStartTime;

		static float _delay;

		const float StartDy = -30f;

		public void Run(Sprite iconSprite, int count, Vector3 worldPosition, PooledObject? pool = null)
		{
			_pool = pool;
			if (iconSprite != null && Icon != null)
			{
				if (Icon.sprite != iconSprite)
				{
					Icon.sprite = iconSprite;
				}
			}

			if (Text != null)
			{
				Text.text = count.ToString();
			}

			_worldPosition = worldPosition;
			_startTime = Time.time;
			// An icon started within 0.5 s of the previous one waits a further 0.75 s and stays
			// hidden until then. Three icons started in the same frame begin flying at 0, 0.75 and
			// 1.5 s.
			if (_startTime - _lastStartTime > 0.5f)
			{
				_delay = 0f;
			}
			else
			{
				_delay += 0.75f;
				ContentContainer.gameObject.SetActive(false);
			}

			_lastStartTime = _startTime;
			_startTime += _delay;
			_duration = FlyingTime;
			_maxDy = MaxDeltaY;
			SetPosition(0, StartDy, 1f);
		}

		public void Update()
		{
			if (_duration > 0f)
			{
				// Before the delayed start time the value clamps to 0, so the icon stays hidden at
				// its start offset.
				var time = Mathf.Clamp01((Time.time - _startTime) / _duration);
				if (time >= 1)
				{
					_duration = 0;
					if (_pool.HasValue)
					{
						_pool.Value.Destroy();
					}
				}
				else
				{
					if (time > 0f && !ContentContainer.gameObject.activeSelf)
					{
						ContentContainer.gameObject.SetActive(true);
					}

					var dy = Mathf.Lerp(0, _maxDy, time) + StartDy;
					// Alpha falls with the square of progress, so at half way it is still 0.75.
					var a = Mathf.Lerp(1f, 0f, time * time);
					SetPosition(0, dy, a);
					BgImage.color = Color.Lerp(BgImageStartColor, BgImageEndColor, time);
				}
			}
		}

		void SetPosition(float dx, float dy, float alpha)
		{
			if (_transform == null)
			{
				_transform = this.transform;
			}

			if (_cam == null)
			{
				_cam = Camera.main;
			}

			// The screen position is recomputed from the world point on every call, so the icon
			// follows camera movement.
			_transform.position = _cam.WorldToScreenPoint(_worldPosition) + new Vector3(dx, dy);
			ContentContainer.alpha = alpha;
		}
	}
}
