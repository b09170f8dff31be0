/*
 * Builds a vertical skirt mesh that hangs under each island border. UpdateBorders stores the
 * borders and calls UpdateMesh, which runs a Generator inside a using block and writes its output
 * into the MeshFilter's shared mesh. The Generator keeps its vertex, uv, colour and point buffers
 * in static lists shared by every instance. It must therefore push to the mesh before Dispose
 * clears those lists, and two generators must not be filled at the same time. With repeats
 * enabled, the mesh holds four offset copies of the geometry.
 */
using System.Collections.Generic;
using UnityEngine;


public class GridWaterUnder : MonoBehaviour {
	public static readonly float CellRadius = PointH.HexOuterRadius * 1.0f;

	public GridIslands Islands;
	public GridIslands.Border[] Borders;
	public Vector3 Delta = Vector3.down;

	public void UpdateBorders (GridIslands islands) {
		Islands = islands;
		Borders = islands.Borders;
		UpdateMesh ();
	}

	[ContextMenu ("Update Mesh")]
	public void UpdateMesh () {
		var mf = GetComponent<MeshFilter> ();
		// Returning here before the generator is created means none of the static buffers get
		// filled.
		if (mf == null) { return; }

		using (var meshgen = new Generator (this)) {
			meshgen.UpdateMesh ();
			if (mf.sharedMesh == null) {
				mf.sharedMesh = new Mesh () { name = "Highlight" };
			}
			// Islands must already be set, as UpdateBorders does, before EnableRepeats is read
			// here.
			meshgen.PushToMesh (mf.sharedMesh, Islands.EnableRepeats);
		}
	}


	public struct Generator : System.IDisposable {
		static List<Vector3> vertices = new List<Vector3> ();
		static List<Vector2> uvs = new List<Vector2> ();
		static List<Color> colors = new List<Color> ();
		static List<Vector2> _points = new List<Vector2> ();
		static List<float> _normalD = new List<float> ();

		public readonly GridWaterUnder WaterUnder;
		private List<List<int>> batches;

		public Generator (GridWaterUnder waterUnder) {
			WaterUnder = waterUnder;
			batches = new List<List<int>> ();
		}


		public void UpdateMesh () {
			var indices = new List<int> ();
			var indices2 = new List<int> ();
			batches.Add (indices);
			batches.Add (indices2);

			for (int i = 0; i < WaterUnder.Borders.Length; i++) {
				var border = WaterUnder.Borders[i];

				foreach (var h in border.Island) {
					// Consecutive points closer than a squared distance of 0.003 are merged, so
					// the ring never repeats a point.
					if (_points.Count != 0 && (_points[_points.Count - 1] - h).sqrMagnitude <= 0.003f) { continue; }
					_points.Add (h);
				}

				var top = new List<int> ();
				for (int j = 0; j < _points.Count; j++) {
					var h = _points[j];
					var P = h.Y (0);

					// Each point gives a top vertex (uv.y 0, opaque white) and a vertex shifted by
					// Delta (uv.y 1, all channels zero), so top holds top/bottom pairs at even/odd
					// positions.
					int pTop = AddVertex (P, new Vector2 (j, 0.000f), Color.white * 1f);
					int pBot = AddVertex (P + WaterUnder.Delta, new Vector2 (j, 1.000f), Color.white * 0f);

					top.Add (pTop);
					top.Add (pBot);
				}
				_points.Clear ();

				for (int j = 0; j < top.Count; j += 2) {
					// k is the next pair, wrapping to 0 on the last pair so the ring closes; with
					// 3 points, top has 6 entries and j = 4 gives k = 0.
					int k = (j + 2) % top.Count;
					indices.Add (top[j + 0]);
					indices.Add (top[k + 1]);
					indices.Add (top[j + 1]);

					indices.Add (top[j + 0]);
					indices.Add (top[k + 0]);
					indices.Add (top[k + 1]);
				}
			}
		}



		Vector2 Normal (Vector2 nrm) {
			return new Vector2 (nrm.y, -nrm.x);
		}

		int AddVertex (Vector3 point, Vector2 uv, Color color) {
			vertices.Add (point);
			uvs.Add (uv);
			colors.Add (color);

			return vertices.Count - 1;
		}



		public void PushToMesh (Mesh mesh, bool includeRepeats = false) {
			mesh.Clear ();

			// Without repeats there is one copy; with repeats there are four, laid out one after
			// another in a single vertex array.
			int count = includeRepeats ? 4 : 1;
			int vertCount = vertices.Count * count;

			var verts = new Vector3[vertCount];
			var uvsOut = new Vector2[vertCount];
			var colorsOut = new Color[vertCount];

			for (int copy = 0; copy < count; copy++) {
				int vertOffset = vertices.Count * copy;
				// copy runs 0..3: copy / 2 picks the x tile and copy % 2 the z tile, giving offsets
				// (0,0), (0,H), (W,0), (W,H).
				var offset = new Vector3 ((copy / 2) * WaterUnder.Islands.Map.Width * PointH.HexHSize, 0, (copy % 2) * WaterUnder.Islands.Map.Height * PointH.HexVSize);
				for (int i = 0; i < vertices.Count; i++) {
					verts[vertOffset + i] = offset + vertices[i];
					uvsOut[vertOffset + i] = uvs[i];
					colorsOut[vertOffset + i] = colors[i];
				}
			}

			mesh.vertices = verts;
			mesh.uv = uvsOut;
			mesh.colors = colorsOut;


			mesh.subMeshCount = batches.Count;
			for (int i = 0; i < batches.Count; i++) {
				var batch = batches[i];
				var indices = new int[batch.Count * count];
				for (int copy = 0; copy < count; copy++) {
					int vertOffset = vertices.Count * copy;
					int indexOffset = batch.Count * copy;
					for (int j = 0; j < batch.Count; j++) {
						// Indices for each copy are shifted by its number times the base vertex
						// count to address that copy's vertices.
						indices[indexOffset + j] = vertOffset + batch[j];
					}
				}
				mesh.SetTriangles (indices, i);
			}
		}


		public void Dispose () {
			vertices.Clear ();
			uvs.Clear ();
			colors.Clear ();
		}
	}
}
