// Stand-in for UnityEngine's rendering types (Mesh, Material, Shader, textures, Sprite, renderers, ParticleSystem,
// GL, Gizmos, Graphics, ImageConversion): they keep what is set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
		RGBA32 = 4
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])(value ?? new Vector2[0]).Clone(); }
		public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? new Color[0]).Clone(); }
		public int vertexCount => verts.Length;
		/// <summary>
		/// Bounds change only when set here: assigning triangles or calling SetTriangles leaves
		/// them as they were, whereas Unity recalculates a mesh's bounds when triangles are
		/// assigned.
		/// </summary>
		public Bounds bounds { get; set; }

		// All submeshes' triangles; setting makes it the one submesh.
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var s in subMeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
			}
		}

		public int subMeshCount
		{
			get => subMeshes.Count;
			set
			{
				while (subMeshes.Count < value)
					subMeshes.Add(new int[0]);
				if (value >= 0 && subMeshes.Count > value)
					subMeshes.RemoveRange(value, subMeshes.Count - value);
			}
		}

		/// <summary>
		/// Indices are not checked against vertexCount here; Unity rejects triangles that reference
		/// vertices past the end of the vertex array and reports an error.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= subMeshes.Count)
				throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			subMeshes[submesh] = (int[])triangles.Clone();
		}

		public int[] GetIndices(int submesh) => (int[])subMeshes[submesh].Clone();

		public void Clear()
		{
			verts = new Vector3[0];
			norms = new Vector3[0];
			uvs = new Vector2[0];
			cols = new Color[0];
			for (int i = 0; i < subMeshes.Count; i++)
				subMeshes[i] = new int[0];
			bounds = new Bounds();
		}

		public void MarkDynamic()
		{
		}
	}

	public class Shader : Object
	{
		internal static readonly HashSet<string> globalKeywords = new HashSet<string>();
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
		public static void SetGlobalFloat(string name, float value) => globals[name] = value;
		public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
		public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		HashSet<string> keywords = new HashSet<string>();

		public Material(Material source)
		{
			if ((object)source == null)
				return;
			name = source.name;
			renderQueue = source.renderQueue;
			props = new Dictionary<string, object>(source.props);
			keywords = new HashSet<string>(source.keywords);
		}

		/// <summary>
		/// Starts at 2000 (the Geometry queue) for every material; in Unity the default comes from
		/// the material's shader.
		/// </summary>
		public int renderQueue { get; set; } = 2000;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		/// <summary>
		/// Nothing is bound or drawn; the call always reports success.
		/// </summary>
		public bool SetPass(int pass) => true;

		public void SetFloat(string name, float value) => props[name] = value;
		public void SetColor(string name, Color value) => props[name] = value;
		public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
		public void SetTexture(string name, Texture value) => props[name] = value;
		public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
	}

	public class Texture : Object
	{
		public int width { get; protected internal set; }
		public int height { get; protected internal set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		internal Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		/// <summary>
		/// The texture format, mipChain and linear arguments are ignored; only the size is kept,
		/// and every pixel starts as a zeroed Color32.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			Resize(width, height);
		}

		internal void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[Math.Max(0, w * h)];
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length < pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		public Color32[] GetPixels32() => (Color32[])pixels.Clone();

		/// <summary>
		/// A no-op here, since SetPixels32 already writes straight into the stored pixels, unlike
		/// Unity, where changes reach the GPU copy only through Apply.
		/// </summary>
		public void Apply()
		{
		}

		// Nothing is ever rendered, so there is nothing to copy from the active render texture.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
		{
		}

		/// <summary>
		/// The depth and format arguments are ignored; no pixel storage is made.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }

		// There is no device here to lose the texture's contents.
		public bool IsCreated() => true;

		public void DiscardContents()
		{
		}
	}

	public sealed class Sprite : Object
	{
	}

	public static class ImageConversion
	{
		// Not JPEG: the stand-in's own lossless form (magic, width, height, RGBA bytes), read back by LoadImage.
		static readonly byte[] Magic = { (byte)'S', (byte)'T', (byte)'X', (byte)'1' };

		public static byte[] EncodeToJPG(this Texture2D tex)
		{
			byte[] data = new byte[12 + tex.pixels.Length * 4];
			Magic.CopyTo(data, 0);
			BitConverter.GetBytes(tex.width).CopyTo(data, 4);
			BitConverter.GetBytes(tex.height).CopyTo(data, 8);
			for (int i = 0; i < tex.pixels.Length; i++)
			{
				Color32 c = tex.pixels[i];
				data[12 + i * 4] = c.r;
				data[13 + i * 4] = c.g;
				data[14 + i * 4] = c.b;
				data[15 + i * 4] = c.a;
			}
			return data;
		}

		/// <summary>
		/// Accepts only the form written by EncodeToJPG above, so real PNG or JPEG data gives false
		/// and leaves the texture untouched; markNonReadable is ignored. Unity instead decodes PNG
		/// and JPEG files.
		/// </summary>
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 12 || data[0] != Magic[0] || data[1] != Magic[1] || data[2] != Magic[2] || data[3] != Magic[3])
				return false;
			int w = BitConverter.ToInt32(data, 4), h = BitConverter.ToInt32(data, 8);
			if (w < 0 || h < 0 || data.Length < 12 + (long)w * h * 4)
				return false;
			tex.Resize(w, h);
			for (int i = 0; i < tex.pixels.Length; i++)
				tex.pixels[i] = new Color32(data[12 + i * 4], data[13 + i * 4], data[14 + i * 4], data[15 + i * 4]);
			return true;
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		int instancedFor;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set
			{
				if (shared.Length == 0)
					shared = new Material[1];
				shared[0] = value;
				instancedFor = 0;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])shared.Clone();
			set
			{
				shared = (Material[])(value ?? new Material[0]).Clone();
				instancedFor = 0;
			}
		}

		// As Unity: the first read gives this renderer (not its clones) its own copies of the shared materials.
		public Material[] materials
		{
			get
			{
				if (instancedFor != GetInstanceID())
				{
					for (int i = 0; i < shared.Length; i++)
						if (shared[i] != null)
							shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
					instancedFor = GetInstanceID();
				}
				return (Material[])shared.Clone();
			}
			set => sharedMaterials = value;
		}

		public Material material
		{
			get
			{
				Material[] m = materials;
				return m.Length > 0 ? m[0] : null;
			}
			set => sharedMaterial = value;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public sealed class LineRenderer : Renderer
	{
		/// <summary>
		/// Always holds exactly two points, with no positionCount, so an index outside 0 and 1
		/// throws IndexOutOfRangeException.
		/// </summary>
		Vector3[] points = new Vector3[2];

		public void SetPosition(int index, Vector3 position) => points[index] = position;
		public Vector3 GetPosition(int index) => points[index];
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public sealed class ParticleSystem : Component
	{
		bool emissionEnabled = true;
		float shapeRadius = 1;

		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		/// <summary>
		/// No particles are added, unlike Unity, where Emit spawns count particles at once.
		/// </summary>
		public void Emit(int count) { }

		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled
			{
				get => system.emissionEnabled;
				set => system.emissionEnabled = value;
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system) { this.system = system; }

			public float radius
			{
				get => system.shapeRadius;
				set => system.shapeRadius = value;
			}
		}
	}

	public sealed class GL
	{
		public const int QUADS = 7;

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void TexCoord(Vector3 v) { }
		public static void Color(Color c) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadIdentity() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode
	{
		Zero = 0,
		One = 1,
		DstColor = 2,
		SrcColor = 3,
		OneMinusDstColor = 4,
		SrcAlpha = 5,
		OneMinusSrcColor = 6,
		DstAlpha = 7,
		OneMinusDstAlpha = 8,
		SrcAlphaSaturate = 9,
		OneMinusSrcAlpha = 10
	}
}
