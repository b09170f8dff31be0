// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, local/world TRS with real matrices, UI rect layout.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPos;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;
		internal Transform parentTr;
		internal readonly List<Transform> children = new List<Transform>();

		// Any change anywhere bumps the version; matrices are cached per transform until it changes.
		static int version = 1;
		int cacheVersion, inverseVersion;
		Matrix4x4 l2w, w2l;

		internal Transform()
		{
		}

		internal static void Changed()
		{
			version++;
		}

		public virtual Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; Changed(); }
		}

		public virtual Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; Changed(); }
		}

		public virtual Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; Changed(); }
		}

		void UpdateMatrices()
		{
			if (cacheVersion == version)
				return;
			Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
			l2w = parentTr == null ? local : parentTr.localToWorldMatrix * local;
			cacheVersion = version;
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { UpdateMatrices(); return l2w; }
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				UpdateMatrices();
				if (inverseVersion != version)
				{
					w2l = l2w.inverse;
					inverseVersion = version;
				}
				return w2l;
			}
		}

		public Vector3 position
		{
			get { return parentTr == null ? localPosition : parentTr.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = parentTr == null ? value : parentTr.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation
		{
			get { return parentTr == null ? localRotation : parentTr.rotation * localRotation; }
			set { localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentTr == null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Transform parent
		{
			get { return parentTr; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				Transform next = null;
				foreach (var ch in t.children)
					if (ch.name == part)
					{
						next = ch;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentTr)
				return;
			for (Transform t = p; t != null; t = t.parentTr)
				if (t == this)
				{
					Debug.LogError("SetParent: a transform can't be parented to its own child");
					return;
				}
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			if (parentTr != null)
			{
				if (p == null)
				{
					Transform root = parentTr;
					while (root.parentTr != null)
						root = root.parentTr;
					go.sceneData = root.go.sceneData;
				}
				parentTr.children.Remove(this);
			}
			parentTr = p;
			if (p != null)
				p.children.Add(this);
			Changed();
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			Engine.RefreshTree(go);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public int GetSiblingIndex()
		{
			if (parentTr != null)
				return parentTr.children.IndexOf(this);
			int i = 0;
			var scene = go.sceneData;
			foreach (var g in Engine.gameObjects)
			{
				if (g == go)
					return i;
				if (!g.destroyed && g.tr.parentTr == null && g.sceneData == scene)
					i++;
			}
			return 0;
		}

		public void SetSiblingIndex(int index)
		{
			// On a root transform this stub leaves the order unchanged. Unity's SetSiblingIndex
			// also reorders root objects within their scene.
			if (parentTr == null)
				return;
			var list = parentTr.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
			Changed();
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTr != null)
					t = t.parentTr;
				return t;
			}
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return localToWorldMatrix.MultiplyPoint3x4(p);
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(p);
		}
	}

	// The pivot's place (anchoredPosition) is what is kept; localPosition follows the parent's rect.
	// A root RectTransform with a Canvas is a screen-space canvas, sized to the screen: without a worldCamera
	// world units are screen pixels (overlay); with one, the canvas faces that camera at PlaneDistance and
	// fills its view (screen-space camera), so the camera maps canvas points back to the same pixels.
	public sealed class RectTransform : Transform
	{
		internal Vector2 aMin = new Vector2(0.5f, 0.5f);
		internal Vector2 aMax = new Vector2(0.5f, 0.5f);
		internal Vector2 aPos;
		internal Vector2 sDelta = new Vector2(100f, 100f);
		internal Vector2 piv = new Vector2(0.5f, 0.5f);
		internal float posZ;

		internal RectTransform()
		{
		}

		public Vector2 anchorMin
		{
			get { return aMin; }
			set { aMin = value; Changed(); }
		}

		public Vector2 anchorMax
		{
			get { return aMax; }
			set { aMax = value; Changed(); }
		}

		public Vector2 anchoredPosition
		{
			get { return aPos; }
			set { aPos = value; Changed(); }
		}

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(aPos.x, aPos.y, posZ); }
			set { aPos = new Vector2(value.x, value.y); posZ = value.z; Changed(); }
		}

		public Vector2 sizeDelta
		{
			get { return sDelta; }
			set { sDelta = value; Changed(); }
		}

		public Vector2 pivot
		{
			get { return piv; }
			set { piv = value; Changed(); }
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(aPos.x - sDelta.x * piv.x, aPos.y - sDelta.y * piv.y); }
			set
			{
				Vector2 cur = offsetMin;
				float dx = value.x - cur.x, dy = value.y - cur.y;
				sDelta = new Vector2(sDelta.x - dx, sDelta.y - dy);
				aPos = new Vector2(aPos.x + dx * (1f - piv.x), aPos.y + dy * (1f - piv.y));
				Changed();
			}
		}

		public Vector2 offsetMax
		{
			get { return new Vector2(aPos.x + sDelta.x * (1f - piv.x), aPos.y + sDelta.y * (1f - piv.y)); }
			set
			{
				Vector2 cur = offsetMax;
				float dx = value.x - cur.x, dy = value.y - cur.y;
				sDelta = new Vector2(sDelta.x + dx, sDelta.y + dy);
				aPos = new Vector2(aPos.x + dx * piv.x, aPos.y + dy * piv.y);
				Changed();
			}
		}

		/// <summary>
		/// This stub fixes the plane distance at 100. Unity's Canvas.planeDistance only defaults to
		/// 100 and can be set.
		/// </summary>
		const float PlaneDistance = 100f;

		Canvas ScreenCanvas
		{
			get
			{
				if (parentTr is RectTransform)
					return null;
				foreach (var c in go.components)
					if (c is Canvas canvas)
						return canvas;
				return null;
			}
		}

		bool IsScreenCanvas
		{
			get { return ScreenCanvas != null; }
		}

		Camera CanvasCamera
		{
			get
			{
				Camera cam = ScreenCanvas?.worldCamera;
				return cam != null ? cam : null;
			}
		}

		Vector2 ScreenCanvasSize
		{
			get
			{
				Camera cam = CanvasCamera;
				if (cam == null)
					return new Vector2(Screen.width, Screen.height);
				Rect pr = cam.pixelRect;
				return new Vector2(pr.width, pr.height);
			}
		}

		public override Quaternion localRotation
		{
			get
			{
				Camera cam = CanvasCamera;
				return cam != null ? cam.transform.rotation : base.localRotation;
			}
			set { base.localRotation = value; }
		}

		public override Vector3 localScale
		{
			get
			{
				Camera cam = CanvasCamera;
				if (cam == null)
					return base.localScale;
				float h = cam.pixelRect.height;
				float unit = cam.orthographic ? 2f * cam.orthographicSize / h
					: 2f * PlaneDistance * (float)System.Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / h;
				return new Vector3(unit, unit, unit);
			}
			set { base.localScale = value; }
		}

		Rect ParentRect
		{
			get { return parentTr is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size;
				// A screen canvas here always gets the full pixel size with no CanvasScaler
				// factor. In Unity a scaler's scale factor divides this size and sets the canvas
				// localScale.
				if (IsScreenCanvas)
					size = ScreenCanvasSize;
				else
				{
					Rect pr = ParentRect;
					size = new Vector2(pr.width * (aMax.x - aMin.x) + sDelta.x, pr.height * (aMax.y - aMin.y) + sDelta.y);
				}
				return new Rect(-piv.x * size.x, -piv.y * size.y, size.x, size.y);
			}
		}

		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				return new Vector2(pr.x + pr.width * (aMin.x + (aMax.x - aMin.x) * piv.x),
					pr.y + pr.height * (aMin.y + (aMax.y - aMin.y) * piv.y));
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				if (IsScreenCanvas)
				{
					Camera cam = CanvasCamera;
					if (cam != null)
						return cam.ViewportToWorldPoint(new Vector3(piv.x, piv.y, PlaneDistance));
					return new Vector3(Screen.width * piv.x, Screen.height * piv.y, posZ);
				}
				Vector2 a = AnchorReference;
				return new Vector3(a.x + aPos.x, a.y + aPos.y, posZ);
			}
			set
			{
				Vector2 a = AnchorReference;
				aPos = new Vector2(value.x - a.x, value.y - a.y);
				posZ = value.z;
				Changed();
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			Matrix4x4 m = localToWorldMatrix;
			fourCornersArray[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
