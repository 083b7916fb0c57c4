/*
 * Moves the object along an arc around a centre at Speed degrees per second, from StartAngle
 * toward EndAngle. It blends radius and height along the way, keeps facing the centre, and
 * disables itself when the arc is done.
 */
using System.Collections;
using UnityEngine;

public class CircleMovingAroundBase : MonoBehaviour
{
	public float StartHeight;
	public float EndHeight;

	public float StartRadius;
	public float EndRadius;

	public float Speed;

	public float StartAngle;
	public float EndAngle;

	private Vector3 _center;
	private Vector3 _curPosition;
	private float _elapsedAngle;

	public void Run(Vector3 center)
	{
		_center = center;
		enabled = true;
		StopAllCoroutines();
		StartCoroutine(Animate());
	}

	public void OnDisable()
	{
		StopAllCoroutines();
	}

	private IEnumerator Animate()
	{
		_elapsedAngle = 0f;

		// The abs values let a negative Speed sweep the other way; with angles 0 to 90 and Speed
		// 45, the arc takes about two seconds.
		while (Mathf.Abs(_elapsedAngle) <= Mathf.Abs(EndAngle - StartAngle))
		{
			//increase by speed-second and Time.deltaTime
			_elapsedAngle += Speed * Time.deltaTime;

			// Fraction of the arc travelled, used for both blends; it can slightly exceed 1 on the
			// last frame.
			float t = _elapsedAngle / (EndAngle - StartAngle);

			float radians = (StartAngle + _elapsedAngle) * Mathf.Deg2Rad;
			float radius = Mathf.Lerp(StartRadius, EndRadius, t);
			float height = Mathf.Lerp(StartHeight, EndHeight, t);

			_curPosition.x = _center.x + radius * Mathf.Cos(radians);
			_curPosition.z = _center.z + radius * Mathf.Sin(radians);
			// Height is an absolute world y, not relative to the centre's y.
			_curPosition.y = height;

			transform.position = _curPosition;
			transform.rotation = Quaternion.LookRotation(_center - transform.position);
			yield return null;
		}
		enabled = false;
	}
}
