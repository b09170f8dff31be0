// Stand-in for Unity's EventSystem input module and graphic raycaster: delivers a simulated touch to the pointer
// handlers under a screen point, topmost UI first (the last raycast-target Graphic drawn there), bubbling up the
// hierarchy to the first handler as ExecuteEvents does. The host and the tests call Tap and Drag.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public static class PointerInput
	{
		const float FrameStep = 1f / 30f;

		/// <summary>The topmost raycast-target Graphic under a screen point, or null.</summary>
		public static GameObject Raycast(Vector2 screen)
		{
			GameObject hit = null;
			foreach (var go in Engine.AllObjects<GameObject>(false))
				if (go.transform.parent == null)
					Visit(go.transform, screen, ref hit);
			return hit;
		}

		static void Visit(Transform t, Vector2 screen, ref GameObject hit)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			var graphic = t.GetComponent<Graphic>();
			if (graphic != null && graphic.enabled && graphic.raycastTarget && Blocks(t) && Contains(t as RectTransform, screen))
				hit = t.gameObject;
			for (int i = 0; i < t.childCount; i++)
				Visit(t.GetChild(i), screen, ref hit);
		}

		static bool Blocks(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled && !group.blocksRaycasts)
					return false;
			}
			return true;
		}

		static bool Contains(RectTransform rt, Vector2 screen)
		{
			if (rt == null)
				return false;
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			var canvas = rt.GetComponentInParent<Canvas>();
			var cam = canvas != null ? canvas.worldCamera : null;
			float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
			foreach (var c in corners)
			{
				Vector3 p = cam != null ? cam.WorldToScreenPoint(c) : c;
				xMin = Mathf.Min(xMin, p.x);
				yMin = Mathf.Min(yMin, p.y);
				xMax = Mathf.Max(xMax, p.x);
				yMax = Mathf.Max(yMax, p.y);
			}
			return screen.x >= xMin && screen.x <= xMax && screen.y >= yMin && screen.y <= yMax;
		}

		/// <summary>The first enabled component of type T on the object or its parents.</summary>
		public static T Handler<T>(GameObject go) where T : class
		{
			for (var t = go != null ? go.transform : null; t != null; t = t.parent)
				foreach (var c in t.GetComponents<Component>())
					if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
						return handler;
			return null;
		}

		static PointerEventData Data(Vector2 position, Vector2 press)
		{
			return new PointerEventData(EventSystem.current) { pointerId = 0, position = position, pressPosition = press };
		}

		/// <summary>A touch: down, one frame, up (and a click when released over the pressed handler), one frame.</summary>
		public static void Tap(Vector2 screen)
		{
			var hit = Raycast(screen);
			var down = Handler<IPointerDownHandler>(hit);
			var click = Handler<IPointerClickHandler>(hit);
			Input.SimulateMouseDown(0, screen);
			down?.OnPointerDown(Data(screen, screen));
			Engine.Step(FrameStep);
			Input.SimulateMouseUp(0, screen);
			(down as IPointerUpHandler ?? Handler<IPointerUpHandler>(hit))?.OnPointerUp(Data(screen, screen));
			if (click != null && click == Handler<IPointerClickHandler>(Raycast(screen)))
				click.OnPointerClick(Data(screen, screen));
			Engine.Step(FrameStep);
		}

		/// <summary>A drag from one screen point to another over the given number of frames.</summary>
		public static void Drag(Vector2 from, Vector2 to, int frames)
		{
			var hit = Raycast(from);
			var down = Handler<IPointerDownHandler>(hit);
			var drag = Handler<IDragHandler>(hit);
			Input.SimulateMouseDown(0, from);
			down?.OnPointerDown(Data(from, from));
			Engine.Step(FrameStep);
			Vector2 last = from;
			for (int i = 1; i <= frames; i++)
			{
				Vector2 p = Vector2.Lerp(from, to, (float)i / frames);
				var data = Data(p, from);
				data.delta = p - last;
				data.dragging = true;
				if (i == 1)
					Handler<IBeginDragHandler>(hit)?.OnBeginDrag(data);
				drag?.OnDrag(data);
				last = p;
				Engine.Step(FrameStep);
			}
			Handler<IEndDragHandler>(hit)?.OnEndDrag(Data(to, from));
			Input.SimulateMouseUp(0, to);
			(down as IPointerUpHandler ?? Handler<IPointerUpHandler>(hit))?.OnPointerUp(Data(to, from));
			Engine.Step(FrameStep);
		}
	}
}
