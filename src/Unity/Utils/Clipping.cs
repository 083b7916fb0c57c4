/*
 * Builds a frame of four quad meshes that sit just outside the edges of a parent RectTransform, so
 * the material drawn on them covers whatever lies past the rect. The constructor creates a Root
 * object stretched over the parent at depth z and adds one quad per side, each anchored to the
 * middle of its edge. It then sizes the quads once from the parent's current rect. Resize must be
 * called again whenever the parent's size changes, and all four sides share the one material
 * passed in.
 */
using UnityEngine;
using System;

namespace Unity.Utils {

    public class Clipping
    {
        readonly float _frameSize;
        RectTransform _left, _right, _top, _bottom;
        
        public Clipping(RectTransform parent, Material material, float size, float z)
        {
            _frameSize = size;
            Root = new GameObject("Clipping");
            var rootTransform = Root.AddComponent<RectTransform>();
            rootTransform.SetParent(parent);
            rootTransform.localScale = Vector3.one;
            rootTransform.anchorMin = Vector2.zero;
            rootTransform.anchorMax = Vector2.one;
            rootTransform.localPosition = new Vector3(0, 0, z);
            rootTransform.offsetMin = Vector2.zero; 
            rootTransform.offsetMax = Vector2.zero;

            _left = CreateClippingSide(rootTransform, material, "Left");
            _left.pivot = new Vector2(1f, 0.5f);
            _left.anchorMin = _left.anchorMax = new Vector2(0f, 0.5f);

            _right = CreateClippingSide(rootTransform, material, "Right");
            _right.pivot = new Vector2(0f, 0.5f);
            _right.anchorMin = _right.anchorMax = new Vector2(1f, 0.5f);

            _top = CreateClippingSide(rootTransform, material, "Top");
            _top.pivot = new Vector2(0.5f, 0f);
            _top.anchorMin = _top.anchorMax = new Vector2(0.5f, 1f);

            _bottom = CreateClippingSide(rootTransform, material, "Bottom");
            _bottom.pivot = new Vector2(0.5f, 1f);
            _bottom.anchorMin = _bottom.anchorMax = new Vector2(0.5f, 0f);

            Utils.SetLayer(Root, UiUtils.Layer);
            Resize(parent.rect.size);
        }

        public GameObject Root{get;private set;}
        
        static RectTransform CreateClippingSide(RectTransform rootTransform, Material material, string name)
        {
            // CreatePrimitive adds a MeshCollider, which is destroyed so the frame has no
            // collider; Destroy takes effect at the end of the frame.
            var obj = GameObject.CreatePrimitive(PrimitiveType.Quad);
            obj.name = name;
            var sideTransform = obj.AddComponent<RectTransform>();
            sideTransform.SetParent(rootTransform);
            UnityEngine.Object.Destroy(obj.GetComponent<MeshCollider>());
            obj.GetComponent<Renderer>().sharedMaterial = material;
            return sideTransform;
        }
        
        public void Resize(Vector2 rectSize)
        {
            // Left and right bars are the rect height plus two frame widths tall, so they also
            // fill the corners, while top and bottom span only the rect width. For a 200 by 100
            // rect and a frame of 10, the sides are 10 by 120 and top and bottom are 200 by 10.
            var wh = new Vector2(_frameSize, _frameSize * 2f + rectSize.y);
            _left.sizeDelta = wh;
            // The Quad mesh is one unit square centred on the transform, so localScale sets its
            // visible size and sizeDelta only keeps the rect in step.
            _left.localScale = new Vector3(wh.x, wh.y, 1f);
            // Moving the centre half a frame width outward from the edge anchor puts the whole
            // quad outside the parent rect, touching its edge.
            _left.anchoredPosition3D = new Vector3(-_frameSize / 2f, 0, 0);

            _right.sizeDelta = wh;
            _right.localScale = new Vector3(wh.x, wh.y, 1f);
            _right.anchoredPosition3D = new Vector3(_frameSize / 2f, 0, 0);

            wh = new Vector2(rectSize.x, _frameSize);
            _top.sizeDelta = wh;
            _top.localScale = new Vector3(wh.x, wh.y, 1f);
            _top.anchoredPosition3D = new Vector3(0 , _frameSize / 2f, 0);

            _bottom.sizeDelta = wh;
            _bottom.localScale = new Vector3(wh.x, wh.y, 1f);
            _bottom.anchoredPosition3D = new Vector3(0, -_frameSize / 2f, 0);
            
        }
    }
}
