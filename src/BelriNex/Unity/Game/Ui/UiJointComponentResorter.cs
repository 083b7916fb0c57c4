/*
 * Restacks floating UI markers so that markers for farther objects sit below nearer ones in
 * sibling order. CheckCameraForNeedRsort runs a resort only while the camera pitch is under
 * MinXRotate and the camera has moved more than MinDistance units since the last resort.
 */
using System;
using System.Collections.Generic;
using Unity.Utils;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
	public class UiJointComponentResorter
	{
		/// <summary>
		/// This evaluates to 5 and is squared before the comparison with sqrMagnitude, so the
		/// threshold is 5 world units.
		/// </summary>
		private const float MinDistance = 1f * 1f * 5f;
		private const float MinXRotate = 55f;

		private readonly List<UiJointTransformComponent> _tempUiJoints = new List<UiJointTransformComponent>();
		private readonly List<UiJointTransformComponent> _allComponents = new List<UiJointTransformComponent>();
		private Vector3 _lastCameraPosition;

		public void CheckCameraForNeedRsort(Camera cam, IList<Container<IComponent>> containers)
		{
			var cameraTransform = cam.transform;
			var cameraRotation = cameraTransform.localRotation.eulerAngles;
			// eulerAngles.x lies in 0..360, so only pitches from 0 up to 55 degrees pass this
			// check.
			if (Mathf.Abs(cameraRotation.x) < MinXRotate)
			{
				if ((_lastCameraPosition - cameraTransform.position).sqrMagnitude > MinDistance * MinDistance)
				{
					_lastCameraPosition = cameraTransform.position;
					Resort(containers);
				}
			}
		}

		public void Resort(IList<Container<IComponent>> containers)
		{
			_allComponents.Clear();
			int len = containers.Count;
			for (int i = 0; i < len; i++)
			{
				var cont = containers[i];
				// Containers holding a single component are skipped, and only visible markers are
				// collected.
				if (cont.Count <= 1) continue;
				cont.GetAllOf(_tempUiJoints);
				int cLen = _tempUiJoints.Count;
				while (cLen-- > 0)
				{
					var component = _tempUiJoints[cLen];
					if (component.Visible)
					{
						_allComponents.Add(component);
					}
				}
			}
			// Sorted farthest first. Distance differences under half a unit round to 0 and compare
			// as equal.
			_allComponents.Sort(CompareComponents);
			int lastId = -1;
			for (int i = 0, icount = _allComponents.Count; i < icount; i++)
			{
				var c = _allComponents[i];
				var tr = c.UiComponent;
				var id = tr.GetSiblingIndex();
				// A nearer marker with a lower sibling index than one already passed is moved to
				// lastId, above it; lastId keeps the highest index seen.
				if (id < lastId)
				{
					tr.SetSiblingIndex(lastId);
				}
				else
				{
					lastId = id;
				}
			}
		}

		private static int CompareComponents(UiJointTransformComponent x, UiJointTransformComponent y)
		{
			return Mathf.RoundToInt(y.LastDistanceFromCamera - x.LastDistanceFromCamera);
		}
	}
}
