/*
 * Unity UI layout element that reports only a preferred height: the tallest child's preferred
 * height plus twice Margins, never less than MinHeight. Every other value is -1, which the layout
 * system ignores, and priority 1 lets it override lower-priority elements. Lifecycle hooks mark
 * the layout for rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Unity.Utils {
	public class PreferredHeightFitter : UIBehaviour, ILayoutElement {
		public int Margins;
		public int MinHeight;

		#region ILayoutElement implementation

		public void CalculateLayoutInputHorizontal() {}
		public void CalculateLayoutInputVertical() {}

		public float minWidth { get { return -1f; } }
		public float preferredWidth { get { return -1f; } }
		public float flexibleWidth { get { return -1f; } }
		public float minHeight { get { return -1f; } }

		public float preferredHeight {
			get {
				float res = -1f;
				// The children come from Utils.AllChildren with its flag set to false.
				foreach (var child in Utils.AllChildren(gameObject.transform, false)) {
					var resChild = LayoutUtility.GetPreferredHeight(Utils.RectTransform(child)) + Margins * 2;
					res = Math.Max(res, resChild);
				}
				// Example: children of 40 and 60 with Margins 5 give 50 and 70, and a MinHeight of
				// 80 then yields 80. With no children the result is MinHeight.
				return Math.Max(MinHeight, res);
			}
		}

		public float flexibleHeight { get { return -1f; } }
		public int layoutPriority { get { return 1; } }

		#endregion

		protected override void OnEnable() {
			base.OnEnable();
			SetDirty();
		}

		protected override void OnTransformParentChanged() {
			SetDirty();
		}

		protected override void OnDisable() {
			SetDirty();
			base.OnDisable();
		}

		protected override void OnDidApplyAnimationProperties() {
			SetDirty();
		}

		protected override void OnBeforeTransformParentChanged() {
			SetDirty();
		}

		protected void SetDirty() {
			// Marking is skipped while the component is inactive.
			if (!IsActive())
				return;

			LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}
	}
}
