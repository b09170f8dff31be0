/*
 * When UpdateBounds is called, measures its own rectangle (CurrentRect) and FullRT's (FullRect) in
 * the viewport space of the parent canvas's camera. The layout overrides are empty, so it
 * positions no children.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICameraBounds : LayoutGroup
{
	Canvas canvas;

	public RectTransform FullRT;

	public Rect FullRect;
	public Rect CurrentRect;

	public void OnEnable()
	{
		base.OnEnable();
		canvas = GetComponentInParent<Canvas>();
	}

	public void UpdateBounds()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		if (canvas == null)
		{
			return;
		}

		RectTransform rt = (RectTransform)transform;

		CurrentRect = GetViewportRect(rt);
		FullRect = GetViewportRect(FullRT);
	}

	private Rect GetViewportRect(RectTransform rt)
	{
		// Each corner is taken from the local rect, moved to world space, then projected into 0 to
		// 1 viewport coordinates.
		Camera camera = canvas.worldCamera;

		var bounds = rt.rect;

		Vector3 lt = rt.TransformPoint(bounds.min);
		Vector3 rb = rt.TransformPoint(bounds.max);

		lt = camera.WorldToViewportPoint(lt);
		rb = camera.WorldToViewportPoint(rb);

		return Rect.MinMaxRect(lt.x, lt.y, rb.x, rb.y);
	}

	public override void CalculateLayoutInputVertical()
	{

	}

	public override void SetLayoutHorizontal()
	{

	}

	public override void SetLayoutVertical()
	{

	}
}
