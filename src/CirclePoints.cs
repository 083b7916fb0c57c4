/*
 * Lays out Count UI images evenly around a circle of Radius in the local x–y plane, starting at
 * angle 0 and going counter-clockwise. Scale shrinks from MaxScale toward MinScale and colour
 * blends from StartColor toward EndColor. RecreateImages, also offered in the component's context
 * menu, removes all existing children first.
 */
using System;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

public class CirclePoints : MonoBehaviour
{
	public Sprite Image;
	public int Count;
	public float Radius;
	public float MaxScale = 1f;
	public float MinScale = 0.4f;
	public Color StartColor = Color.white;
	public Color EndColor = Color.white;

	[ContextMenu("Update")]
	public void RecreateImages()
	{
		if (Radius <= 0)
		{
			throw new ArgumentException("Distance must be > 0");
		}

		ClearChildrens();
		// Angle step; Count 4 gives π/2, placing points at (R,0), (0,R), (-R,0) and (0,-R).
		float espaco = 2 * Mathf.PI / Count;

		float angle = 0f;
		for (int n = 0; n < Count; n++)
		{

			// Tops out at (Count-1)/Count, e.g. 0.75 for four points, so the last point never
			// fully reaches MinScale or EndColor.
			float t = (float)n / Count;

			CreateImageAt(new Vector3(Radius * Mathf.Cos(angle), Radius * Mathf.Sin(angle), 0f),
				Mathf.Lerp(MaxScale, MinScale, t),
				Color.Lerp(StartColor, EndColor, t)
				);
			angle += espaco;
		}
	}

	private void ClearChildrens()
	{
		Transform tr = transform;
		int childCount = tr.childCount;
		// Children are removed from the last index down. In play mode Destroy is deferred, so
		// removed children still count in CreateImageAt's name numbering.
		while (childCount-- > 0)
		{
			if (Application.isPlaying)
				Destroy(tr.GetChild(childCount).gameObject);
			else
				DestroyImmediate(tr.GetChild(childCount).gameObject);
		}
	}

	private void CreateImageAt(Vector3 pos, float scale, Color color)
	{
		int childCount = transform.childCount + 1;
		string objName = Image != null ? Image.name : "point";
		var container = new GameObject(objName + " (" + childCount + ")");
		container.transform.SetParent(transform, false);
		container.transform.localPosition = pos;
		container.transform.localRotation = Quaternion.identity;
		container.transform.localScale = new Vector3(scale, scale, 1f);
		var img = container.AddComponent<Image>();
		img.raycastTarget = false;
		if (Image != null)
		{
			img.sprite = Image;
			img.color = color;
			img.SetNativeSize();
			img.preserveAspect = true;
		}

		// constraint
		RectTransform childRect = container.RectTransform();
		RectTransform parentRect = gameObject.RectTransform();
		// Turns the pixel offsets into fractions of the parent rect and folds them into the
		// anchors. After the offsets are zeroed, the child keeps its place relative to the parent
		// when the parent resizes.
		var newMinAnchor = new Vector2(childRect.anchorMin.x + childRect.offsetMin.x / parentRect.rect.width,
			childRect.anchorMin.y + childRect.offsetMin.y / parentRect.rect.height);
		var newMaxAnchor = new Vector2(childRect.anchorMax.x + childRect.offsetMax.x / parentRect.rect.width,
			childRect.anchorMax.y + childRect.offsetMax.y / parentRect.rect.height);
		childRect.anchorMin = newMinAnchor;
		childRect.anchorMax = newMaxAnchor;
		childRect.offsetMax = childRect.offsetMin = new Vector2(0, 0);
	}
}
