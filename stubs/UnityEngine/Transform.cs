// Stands in for Unity's transform hierarchy (UnityEngine.Transform, RectTransform).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal void ResetHierarchy() { children = new List<Transform>(); parentTransform = null; }
        internal virtual void CopyFrom(Transform t)
        {
            localPos = t.localPos; localRot = t.localRot; localScl = t.localScl;
            parentTransform = t.parentTransform; children = t.children;
            foreach (var c in children) c.parentTransform = this;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(t)] = this;
        }
        internal void AttachTo(Transform p) { parentTransform = p; p.children.Add(this); }

        public bool hasChanged { get; set; }
        public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRot; set { localRot = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentTransform == null ? m : parentTransform.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            for (var t = p; t != null; t = t.parentTransform) if (t == this) return;
            var pos = position; var rot = rotation; var scale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            hasChanged = true;
            FrameLoop.Sync(gameObject);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;
        public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTransform) if (t == p) return true; return false; }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.parentTransform; if (t == null) return null; continue; }
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);
        /// <summary>
        /// Walks a copy of the child list taken when enumeration starts, so reparenting children
        /// inside a foreach neither skips nor repeats any; Unity's enumerator reads the live
        /// children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) =>
            position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = rotation * (Quaternion.Inverse(rotation) * q * rotation);
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition
        {
            // anchoredPosition is worked out from localPosition on every read, so changing
            // anchors, pivot or the parent's size moves anchoredPosition while localPosition stays
            // put; in Unity, setting anchors keeps anchoredPosition and moves the object. Example:
            // the parent rect is 200 wide and centred, and anchors go from 0.5 to 0. Here a
            // localPosition.x of 0 then reads as an anchoredPosition.x of 100.
            get { var p = localPosition - (Vector3)AnchorReference(); return new Vector2(p.x, p.y); }
            set { var a = AnchorReference(); localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var p = anchoredPosition; return new Vector3(p.x, p.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        // the rectangle in local space, from the parent's size and the anchors
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize(), anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            var anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
        }
        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentSize();
            var s = sizeDelta;
            s[(int)axis] = size - parentSize[(int)axis] * (anchorMax[(int)axis] - anchorMin[(int)axis]);
            sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            var end = edge == Edge.Top || edge == Edge.Right;
            var a = end ? 1f : 0f;
            var min = anchorMin; min[axis] = a; anchorMin = min;
            var max = anchorMax; max[axis] = a; anchorMax = max;
            var sd = sizeDelta; sd[axis] = size; sizeDelta = sd;
            var pos = anchoredPosition;
            pos[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchoredPosition = pos;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (var i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        /// <summary>
        /// Empty here because rect, anchoredPosition and the offsets are derived anew on each read;
        /// Unity uses this call to recompute its stored rectangle data.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }

    [System.Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16, ScaleX = 32, ScaleY = 64, ScaleZ = 128,
        AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048, SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = 6, AnchorMin = 768, AnchorMax = 3072, Anchors = 3840, SizeDelta = 12288, Pivot = 49152
    }
    // only the editor shows which properties a layout drives; nothing is kept
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}
