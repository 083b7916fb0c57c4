/*
 * Context-menu tool that rebuilds child Image objects at even spacing along the BezierSpline on
 * this object. It validates its inputs, removes all existing children, builds a distance table for
 * the curve, then walks t from 0 in steps of Distance, adding one image per step.
 */
using System;
using WELVALIO.Scripts;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Ui {
	
	[RequireComponent(typeof (BezierSpline))]
	public class SplinePoints : MonoBehaviour {
		public Sprite Image;
		public float Distance = 10;

		[ContextMenu("Update")]
		public void RecreateImages() {
			var spline = GetComponent<BezierSpline>();
			if (spline == null) {
				throw new ArgumentException("Need component BezierSpline");
			}
			if (Distance <= 0) {
				throw new ArgumentException("Distance must be > 0");
			}
			ClearChildrens();
			Vector3[] points = spline.Points;
			if (points == null || points.Length < 4) {
				throw new ArgumentException("Need bezier points");
			}
			var table = new CurveDistanceTable();
			table.Init(points.Length * 10, spline.GetPoint);
			
			int counter = 0;
			float t = 0;
			while (t <= 1) {
				CreateImageAt(spline.GetPoint(t));
				t = table.GetTimeMoveByDist(t, Distance);
				Debug.Log("" + counter + ". t=" + t);
				// Stops after 1000 points so a very small Distance cannot loop forever.
				if (++counter >= 1000) {
					throw new Exception("Too much points!");
				}
			}
		}

		private void ClearChildrens() {
			Transform t = transform;
			int count = t.childCount;
			// Removes children from the last index down.
			while (count-- > 0) {
				// In play mode Destroy is deferred to the end of the frame, so childCount, and the
				// name suffix in CreateImageAt, still count the old children until then.
				if (Application.isPlaying) {
					Destroy(t.GetChild(count).gameObject);
				} else {
					DestroyImmediate(t.GetChild(count).gameObject);
				}
			}
		}

		private void CreateImageAt(Vector3 worldPos) {
			// Suffix is 1-based and follows the current child count.
			int counter = transform.childCount + 1;
			string name = Image == null ? "point" : Image.name;
			var point = new GameObject(name + " (" + counter + ")");
			point.transform.SetParent(transform, false);
			Vector3 pos = transform.InverseTransformPoint(worldPos);
			pos.z = 0;
			point.transform.localPosition = pos;
			point.transform.localRotation = Quaternion.identity;
			point.transform.localScale = Vector3.one;
			var image = point.AddComponent<Image>();
			image.raycastTarget = false;
			if (Image != null) {
				image.sprite = Image;
				// Native size only applies when a sprite exists. Otherwise the Image keeps its
				// default size.
				image.SetNativeSize();
			}
		}
	}
}
