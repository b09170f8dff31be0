/*
 * Builds a procedural strand mesh. For each of Count strands, Generator walks the Segments and
 * adds a random offset, sampled inside each segment's AreaOffset bounds, to the previous point. At
 * each point it emits a left/right vertex pair, or a single vertex when Width is not positive,
 * coloured by a random sample of that segment's gradient. Consecutive rows are joined into
 * triangles, and PushToMesh then replaces the contents of the MeshFilter's shared mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class GrassMesh : MonoBehaviour
{
	[Serializable]
	public class Segment
    {
		public Gradient Colour;
		public Bounds AreaOffset = new Bounds(new Vector3(0.0f, 0.2f,0.0f), new Vector3(0.1f, 0.2f, 0.1f));
		public float Width = 0.1f;
    }

	public bool DoUpdate;
	public Segment[] Segments;
	public int Count = 5;

	[ContextMenu("Update Mesh")]
	public void UpdateMesh()
	{
		// Generator owns its lists, so UpdateMesh must run before PushToMesh; PushToMesh only
		// copies what has been accumulated.
		Generator gen = new Generator(this);
		gen.UpdateMesh();

		MeshFilter filter = this.GetComponent<MeshFilter>();
		if (filter == null)
			return;

		if (filter.sharedMesh == null)
			filter.sharedMesh = new Mesh { name = "Grass" };

		Mesh mesh = filter.sharedMesh;
		gen.PushToMesh(mesh);
	}

	public void Update()
	{
		if (!DoUpdate)
			return;
		// The flag is cleared before rebuilding, so ticking it in the inspector triggers one
		// rebuild on the next Update.
		DoUpdate = false;
		UpdateMesh();
	}

	public struct Generator
	{
		public readonly GrassMesh Grass;

		private List<Vector3> vertices;
		private List<Color> colors;
		private List<int> indices;

		public Generator(GrassMesh grass)
		{
			this.Grass = grass;

			vertices = new List<Vector3>();
			colors = new List<Color>();
			indices = new List<int>();
		}

		public void UpdateMesh()
        {
			List<int> left = new List<int>();
			List<int> right = new List<int>();

			for (int r = 0; r < Grass.Count; r++)
            {
				// Every strand starts at the origin and offsets accumulate, so each point is the
				// sum of all earlier offsets. With the default bounds, each segment adds 0.1 to
				// 0.3 in y, so three segments end between 0.3 and 0.9 high.
				Vector3 prev = Vector3.zero;

				for (int i = 0; i < Grass.Segments.Length; i++)
                {
					Segment data = Grass.Segments[i];
					Vector3 offset = prev + new Vector3(
						Mathf.Lerp(data.AreaOffset.min.x, data.AreaOffset.max.x, UnityEngine.Random.value),
						Mathf.Lerp(data.AreaOffset.min.y, data.AreaOffset.max.y, UnityEngine.Random.value),
						Mathf.Lerp(data.AreaOffset.min.z, data.AreaOffset.max.z,UnityEngine.Random.value)
					);
					Color col = data.Colour.Evaluate(UnityEngine.Random.value);
					float width = data.Width;
					if (width > 0)
					{
						left.Add(AddVertex(offset + Vector3.left * width / 2, col));
						right.Add(AddVertex(offset + Vector3.right * width / 2, col));
					}
					else
					{
						left.Add(AddVertex(offset, col));
                    }
					prev = offset;
				}

				// Each pair of rows forms two triangles, (L[i-1], L[i], R[i-1]) and (R[i-1], L[i],
				// R[i]). The second triangle is skipped when row i has no right vertex.
				for (int i = 1; i < left.Count; i++)
				{
					indices.Add(left[i - 1]);
					indices.Add(left[i]);
					indices.Add(right[i - 1]);

					if (i >= right.Count)
						continue;

					indices.Add(right[i - 1]);
					indices.Add(left[i]);
					indices.Add(right[i]);
				}

				// These lists hold the rows of one strand only; the vertex indices in them point
				// into the shared vertex list.
				left.Clear();
				right.Clear();
			}
        }

		/// <summary>
		/// Appends to the parallel vertex and colour lists and returns the new vertex's index, for
		/// use in triangles.
		/// </summary>
		private int AddVertex(Vector3 point, Color colour)
		{
			vertices.Add(point);
			colors.Add(colour);
			return vertices.Count - 1;
		}

		public void PushToMesh(Mesh mesh)
		{
			// Clearing first drops the old triangles, so assigning a vertex array of a different
			// length does not conflict with them.
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.colors = colors.ToArray();
			mesh.triangles = indices.ToArray();
		}
	}
}
