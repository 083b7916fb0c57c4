/*
 * Floating, pooled text that shows an amount of a resource at a world position. StartAnimation
 * colours the text by resource, records its resting position and timestamps the start. Each Update
 * then moves the text up by MoveUpDelta, fades it and grows it from MinScale toward MaxScale.
 * After MoveUpDuration seconds, Done disables the object and returns it to its pool.
 */
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class AddResources : IconJointWorldPosition
	{
		public float MoveUpDelta = 100.0f;
		public float MoveUpDuration = 1.5f;

		public Vector3 MinScale = Vector3.one;
		public Vector3 MaxScale = Vector3.one;

		public TextMeshProUGUI TextObject;

		private float _startTime;
		private RectTransform _transformRect;
		private Vector2 _beginPos, _endPos;

		private global::Unity.Utils.PoolManager.PooledObject _returnPool;

		#region IMPLEMENTATION

		public string Text
		{
			get
			{
				return TextObject.text;
			}
			set
			{
				TextObject.text = value;
			}
		}

		public void StartAnimation(BelriNex.Model.Types.ResourceId resourceId, string text, Vector3 worldPos, global::Unity.Utils.PoolManager.PooledObject returnPool)
		{
			Text = text;
			switch (resourceId)
			{
				case BelriNex.Model.Types.ResourceId.Gems:
					{
						TextObject.color = new Color(0.992f, 0.262f, 1f);
						break;
					}
				case BelriNex.Model.Types.ResourceId.Gold:
					{
						TextObject.color = new Color(1.0f, 0.917f, 0.0f);
						break;
					}
				case BelriNex.Model.Types.ResourceId.Steam:
					{
						TextObject.color = new Color(0.925f, 0.968f, 1.0f);
						break;
					}
				default:
					{
						Debug.LogWarning("Unknown resource type: " + resourceId);
						TextObject.color = Color.white;
						break;
					}
			}

			_returnPool = returnPool;

			// Runs only on first use, so a reused pooled object keeps its original resting
			// position rather than its moved one.
			if (_transformRect == null)
			{
				_transformRect = (RectTransform)TextObject.transform;

				_beginPos = _transformRect.anchoredPosition;

				ScaleIconByDistance = UiJointTransformComponent.DefaultScaleIconByDistance;
			}
			_endPos = _beginPos;
			_endPos.y += MoveUpDelta;

			_startTime = Time.time;

			TextObject.transform.localScale = MinScale;

			WorldPosition = worldPos;

			Enabled = true;
			Visible = false;
		}

		public override void Update()
		{
			base.Update();

			// A zero start time means idle; Done resets it to zero.
			if (_startTime > 0.0f)
			{
				// Progress runs from 0 to 1 over MoveUpDuration. For example, with 1.5 s, at 0.75
				// s the value is 0.5: the text has moved 0.25 of the distance, alpha is about
				// 0.97, and scale has reached MaxScale.
				var lerp = (Time.time - _startTime) / MoveUpDuration;
				_transformRect.anchoredPosition = Vector2.Lerp(_beginPos, _endPos, lerp * lerp);

				var color = TextObject.color;
				color.a = Mathf.Lerp(1.0f, 0.0f, lerp * lerp * lerp * lerp * lerp);
				TextObject.color = color;

				// Vector3.Lerp clamps, so the scale reaches MaxScale halfway through and stays
				// there.
				TextObject.transform.localScale = Vector3.Lerp(MinScale, MaxScale, lerp * 2);

				if (lerp >= 1.0f)
				{
					Done();
				}
			}
		}

		private void Done()
		{
			_startTime = 0.0f;
			Enabled = false;
			// Returns this object to its pool once the animation ends.
			_returnPool.Destroy();
		}

		#endregion

	}
}
