// Stand-in for UnityEngine.UI (graphics, selectables, layout, VertexHelper) and UnityEngine's Canvas, CanvasGroup and
// UIVertex: they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool blocksRaycasts { get; set; } = true;
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper : IDisposable
	{
		readonly List<UIVertex> vertices = new List<UIVertex>();
		readonly List<int> indices = new List<int>();

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			int start = vertices.Count;
			vertices.AddRange(verts);
			if (indices != null)
				foreach (int i in indices)
					this.indices.Add(start + i);
		}

		/// <summary>
		/// Dispose releases nothing in this stub. Unity's VertexHelper gives its lists back to a
		/// pool.
		/// </summary>
		public void Dispose()
		{
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color graphicColor = Color.white;

		public virtual Color color
		{
			get => graphicColor;
			set => graphicColor = value;
		}

		public virtual bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform => transform as RectTransform;

		// Nothing is drawn, so the mesh is never rebuilt.
		public virtual void SetVerticesDirty()
		{
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		string value = "";

		public virtual string text
		{
			get => value;
			set => this.value = value;
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public Graphic targetGraphic { get; set; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// This stub reacts to any pointer button and checks only its own interactable flag.
			// Unity's Button answers the left button alone and also honours the interactable flag
			// of parent CanvasGroups.
			if (IsActive() && interactable)
				onClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		float sliderValue;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1;
		public RectTransform fillRect { get; set; }

		public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

		// As Unity's: a changed value is sent to the listeners.
		public virtual float value
		{
			get => sliderValue;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == sliderValue)
					return;
				sliderValue = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Toggle : Selectable
	{
		bool on;

		public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

		public bool isOn
		{
			get => on;
			set
			{
				if (value == on)
					return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour
	{
	}
}
