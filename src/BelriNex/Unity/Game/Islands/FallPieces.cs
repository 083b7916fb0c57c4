/*
 * Animates a piece dropping out of view as a coroutine on a caller-supplied MonoBehaviour, then
 * deactivates the piece and invokes an optional callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
public static class FallPieces
{
	private const int HeightDown = 50;
	private const float TweenHeight = 0.2f;
	private const float TweenStartSpeed = 4f;
	private const float TweenAcceleration = 10f;
	private const float PiecehideScaleHeight = 13f;

	public static void DoFallPiece(MonoBehaviour updater, GameObject obj, Action onDone = null)
	{
		if (obj != null && obj.activeSelf)
		{
			// A null or inactive object is not animated, and the callback then runs at once,
			// synchronously.
			updater.StartCoroutine(Update(obj, onDone, true));
		} else if (onDone != null)
		{
			onDone();
		}
	}

	public static IEnumerator Update(GameObject obj, Action onDone, bool disableOnDone)
	{
		Transform t = obj.transform;
		float distance = TweenHeight;
		float time = 0f;
		// Start speed ranges from 2 to 6 and acceleration from 8 to 12, so pieces fall at
		// different rates.
		float startSpeed = (TweenStartSpeed) * UnityEngine.Random.Range(0.5f, 1.5f);
		float acc = TweenAcceleration * UnityEngine.Random.Range(0.8f, 1.2f);
		t.Translate(0f, -distance, 0f);
		while (distance < HeightDown)
		{
			float dt = (startSpeed + acc * time) * Time.deltaTime;
			t.Translate(0f, -dt, 0f, Space.World);
			distance += dt;
			time += Time.deltaTime;
			// Scale holds at 1 until 13 units of drop, then shrinks linearly to 0 at 50. For
			// example, at 31.5 units it is 1 - 18.5/37 = 0.5.
			float scale = Mathf.Clamp01(1f - (distance - PiecehideScaleHeight) / (HeightDown - PiecehideScaleHeight));
			if (scale < 1f && scale > 0f)
			{
				t.localScale = new Vector3(scale, scale, scale);
			}
			yield return null;
		}
		if (disableOnDone && obj.activeSelf)
		{
			obj.SetActive(false);
		}
		if (onDone != null)
		{
			onDone();
		}
	}
}
}
