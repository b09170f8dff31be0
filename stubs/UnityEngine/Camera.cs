// Stand-in for UnityEngine.Camera: real perspective/orthographic projection between world, viewport and
// screen (Screen.width/height, or the target texture); Render draws nothing.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		static readonly System.Collections.Generic.List<Camera> all = new System.Collections.Generic.List<Camera>();

		float fov = 60f, orthoSize = 5f;
		bool ortho;
		Rect viewport = new Rect(0f, 0f, 1f, 1f);
		RenderTexture target;

		internal Camera()
		{
			all.RemoveAll(c => c.destroyed);
			all.Add(this);
		}

		// Screen-space-camera canvases follow these, so a change invalidates cached transforms.
		public float fieldOfView
		{
			get { return fov; }
			set { fov = value; Transform.Changed(); }
		}

		public bool orthographic
		{
			get { return ortho; }
			set { ortho = value; Transform.Changed(); }
		}

		public float orthographicSize
		{
			get { return orthoSize; }
			set { orthoSize = value; Transform.Changed(); }
		}

		public float nearClipPlane { get; set; } = 0.3f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Rect rect
		{
			get { return viewport; }
			set { viewport = value; Transform.Changed(); }
		}

		public RenderTexture targetTexture
		{
			get { return target; }
			set { target = value; Transform.Changed(); }
		}

		/// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var cam in all)
				{
					if (cam.destroyed || !cam.isActiveAndEnabled)
						continue;
					if (cam.CompareTag("MainCamera"))
						return cam;
					if (first == null)
						first = cam;
				}
				return first;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		public float aspect
		{
			// Read-only here and always derived from the pixel rect, with 1 for a zero height;
			// Unity's aspect can also be set, and the set ratio holds until it is reset.
			get
			{
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// Half extents of the view at distance z in front of the camera.
		Vector2 HalfExtents(float z)
		{
			float h = orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 e = HalfExtents(v.z);
			return new Vector3((v.x / e.x + 1f) * 0.5f, (v.y / e.y + 1f) * 0.5f, v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 e = HalfExtents(position.z);
			var local = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Quaternion rot = transform.rotation;
			float near = nearClipPlane;
			Vector2 e = HalfExtents(near);
			var local = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, near);
			Vector3 origin = transform.position + rot * local;
			Vector3 dir = orthographic ? rot * Vector3.forward : rot * local;
			return new Ray(origin, dir.normalized);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		public void Render()
		{
		}
	}
}
