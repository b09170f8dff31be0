/*
 * Turns a list of hex coordinates into a mesh of filled hexagons, one per hex. Each hexagon is
 * lifted to its cell type's height for that hex and tinted with the type's colour. UpdateMesh
 * fills a fresh Generator's own lists and then replaces the contents of the MeshFilter's shared
 * mesh. World must be set through Initialise first.
 */
using System.Collections.Generic;
using UnityEngine;


public class HexHighlight : MonoBehaviour {
	public static readonly float CellRadius = PointH.HexOuterRadius * 1.0f;

	[HideInInspector]
	public World World;
	public PointH[] Hexes;

	public void Initialise (World world) {
		World = world;
	}

	public void UpdateWithHexes (PointH[] points) {
		Hexes = points;
		UpdateMesh ();
	}

	[ContextMenu ("Update Mesh")]
	public void UpdateMesh () {
		var generator = new Generator (this);
		generator.UpdateMesh ();

		var mf = GetComponent<MeshFilter> ();
		if (mf == null) { return; }

		if (mf.sharedMesh == null) {
			mf.sharedMesh = new Mesh () { name = "Highlight" };
		}
		var mesh = mf.sharedMesh;
		generator.PushToMesh (mesh);
	}


	public struct Generator {
		public readonly HexHighlight Highlight;

		private List<Vector3> vertices;
		private List<Vector2> uvs;
		private List<Color> colors;
		private List<int> indices;


		public Generator (HexHighlight highlight) {
			Highlight = highlight;

			vertices = new List<Vector3> ();
			uvs = new List<Vector2> ();
			colors = new List<Color> ();
			indices = new List<int> ();
		}


		public void UpdateMesh () {
			var world = Highlight.World;
			var points = GridChunk.HexVertices;

			for (int i = 0; i < Highlight.Hexes.Length; i++) {
				var hex = Highlight.Hexes[i];
				var cell = world.GetCell_Wrap (hex);
				var type = world.GetCellType (cell);

				var seed = hex.GetCellRandomI ();
				// The seed from the hex feeds ModulateHeightI, and the extra 0.01 lifts the
				// highlight just above that height.
				var center = hex.ToVector2 ().Y (type.ModulateHeightI (seed) + 0.01f);

				int vertStart = vertices.Count;

				for (int j = 0; j < points.Length; j++) {
					// Halving the corner offset and adding 0.5 maps it into uv space, so a corner
					// at (-1, 0) gets uv (0, 0.5).
					AddVertex (center + points[j].Y (0) * CellRadius,
							   points[j] / 2.0f + Vector2.one * 0.5f,
							   type.Color);
				}
				// The triangles fan out from the first corner: j = 2..5 gives (0,1,2), (0,2,3),
				// (0,3,4) and (0,4,5) relative to vertStart, covering six corners.
				for (int j = 2; j < 6; j++) {
					indices.Add (vertStart);
					indices.Add (vertStart + j - 1);
					indices.Add (vertStart + j);
				}
			}
		}

		int AddVertex (Vector3 point, Vector2 uv, Color colour) {
			vertices.Add (point);
			uvs.Add (uv);
			colors.Add (colour);

			return vertices.Count - 1;
		}

		public void PushToMesh (Mesh mesh) {
			mesh.Clear ();
			mesh.vertices = vertices.ToArray ();
			mesh.uv = uvs.ToArray ();
			mesh.colors = colors.ToArray ();
			mesh.triangles = indices.ToArray ();
		}
	}
}
