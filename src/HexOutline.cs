/*
 * Traces the outline of a set of hexes and builds a thin ribbon mesh along it. UpdateWithHexes
 * finds each hex side whose neighbour lies outside the set, chains those sides into closed
 * Borders, and calls UpdateMesh. UpdateMesh runs a Generator that places an inner and an outer
 * vertex at every corner between consecutive sides and joins them into quads. Heights come from
 * the World, so Initialise must run before the first update.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


public class HexOutline : MonoBehaviour {
	public static readonly float CellRadius = PointH.HexOuterRadius * 1.0f;

	[Serializable]
	public struct EdgeData {
		/// <summary>
		/// Marks a boundary side by the hex it belongs to and the index into PointH.Directions of
		/// the neighbour across it.
		/// </summary>
		public PointH Hex;
		public int EdgeId;
		public EdgeData (PointH pnt, int edge) { Hex = pnt; EdgeId = edge; }

		public PointH Direction => PointH.Directions[EdgeId];
		public Vector2 DirectionV => Direction.ToVector2 ();
		public Vector2 ToVector2 () => Hex.ToVector2 ();
	}
	[Serializable]
	public class Border {
		public EdgeData[] Points;
	}

	struct EdgeIterator {
		public int EdgeId;
		public EdgeIterator (int id) { EdgeId = id; }

		public PointH Direction => PointH.Directions[EdgeId];
		public Vector2 DirectionV => Direction.ToVector2 ();

		public void Next () { EdgeId = (EdgeId + 1) % PointH.Directions.Length; }
		public void Prev () { EdgeId = (EdgeId + PointH.Directions.Length - 1) % PointH.Directions.Length; }

		public static bool operator == (EdgeIterator i1, EdgeIterator i2) { return i1.EdgeId == i2.EdgeId; }
		public static bool operator != (EdgeIterator i1, EdgeIterator i2) { return i1.EdgeId != i2.EdgeId; }
		public override bool Equals (object obj) { return base.Equals (obj); }
		public override int GetHashCode () { return EdgeId.GetHashCode (); }
	}

	[HideInInspector]
	public World World;
	public Border[] Borders;
	/// <summary>
	/// These two values move the ribbon's inner and outer edges off the traced corners; the
	/// defaults give a ribbon 0.04 wide.
	/// </summary>
	public float InnerInflate = -0.02f;
	public float OuterInflate = 0.02f;

	public void Initialise (World world) {
		World = world;
	}


	public void UpdateWithHexes (PointH[] points) {
		var borderEdges = new List<EdgeData> ();
		for (int i = 0; i < points.Length; i++) {
			var hex = points[i];
			for (int j = 0; j < PointH.Directions.Length; j++) {
				var neighbour = hex + PointH.Directions[j];
				// A side counts as a border side when the neighbour across it is not in the input.
				if (Array.IndexOf (points, neighbour) < 0) {
					borderEdges.Add (new EdgeData (hex, j));
				}
			}
		}

		var borders = new List<Border> ();
		while (borderEdges.Count > 0) {
			var line = new List<EdgeData> ();
			line.Add (borderEdges[0]);
			borderEdges.RemoveAt (0);
			for (int i = 0; i < borderEdges.Count; i++) {
				var next = borderEdges[i];
				// On a match, the side moves into the line and i becomes -1, so the loop restarts
				// at 0 after its increment; the line ends once a full pass finds no joining side.
				if (Joins (line[line.Count - 1], next)) {
					line.Add (next);
					borderEdges.RemoveAt (i--);
					i = -1;
				}
			}
			borders.Add (new Border () { Points = line.ToArray () });
		}

		Borders = borders.ToArray ();
		UpdateMesh ();
	}

	/// <summary>
	/// Two sides join when the second is the next side of the same hex (for example edge 5 followed
	/// by edge 0 with six directions). They also join when the second belongs to another hex facing
	/// the same outside cell with an edge id one lower.
	/// </summary>
	private bool Joins (EdgeData e0, EdgeData e1) {
		return (e1.Hex == e0.Hex && e1.EdgeId == (e0.EdgeId + 1) % PointH.Directions.Length)
			|| (e1.Hex + PointH.Directions[e1.EdgeId] == e0.Hex + PointH.Directions[e0.EdgeId] 
				&& e1.EdgeId == (e0.EdgeId + PointH.Directions.Length - 1) % PointH.Directions.Length);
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
		public readonly HexOutline Highlight;

		private List<Vector3> vertices;
		private List<Vector2> uvs;
		private List<Color> colors;
		private List<int> indices;


		public Generator (HexOutline highlight) {
			Highlight = highlight;

			vertices = new List<Vector3> ();
			uvs = new List<Vector2> ();
			colors = new List<Color> ();
			indices = new List<int> ();
		}



		public void UpdateMesh () {
			var inner = Highlight.InnerInflate;
			var outer = Highlight.OuterInflate;
			var world = Highlight.World;

			for (int i = 0; i < Highlight.Borders.Length; i++) {
				var border = Highlight.Borders[i];
				int bstart = vertices.Count;

				for (int j = 0; j < border.Points.Length; j++) {
					var hexEdgeA = border.Points[j];
					var hexEdgeB = border.Points[(j + 1) % border.Points.Length];

					var A = hexEdgeA.DirectionV;
					var B = hexEdgeB.DirectionV;

					// Sides joined on one hex step the edge id up, while sides joined across two
					// hexes step it down, so the sign of this term separates the two cases; a
					// negative value selects the half-radius offset.
					var cross = (B.x) * (A.y) - (B.y) * (A.x);

					var ct = world.GetCellType (world.GetCell_Wrap (hexEdgeA.Hex));
					var hc = ct.ModulateHeightI (hexEdgeA.Hex.GetCellRandomI ());
					// k = 0 gives the inner vertex and k = 1 the outer one, both pushed from the
					// midpoint of the two hex centres along the bisector of the two directions.
					for (int k = 0; k < 2; k++) {
						var delta = (A + B).normalized;

						AddVertex (((hexEdgeA.ToVector2 () + hexEdgeB.ToVector2 ()) / 2 + delta * ((cross < 0 ? CellRadius / 2 : CellRadius) + (k == 0 ? inner : outer))).Y (hc),
									new Vector2 (j, k),
									Color.white);
					}
				}

				for (int j = bstart; j < vertices.Count; j += 2) {
					// k is the next pair within this border, wrapping back to bstart: with bstart
					// 10 and three sides, j = 14 gives k = 10.
					int k = ((j + 2) - bstart) % (vertices.Count - bstart) + bstart;
					indices.Add (j);
					indices.Add (j + 1);
					indices.Add (k + 1);

					indices.Add (j);
					indices.Add (k + 1);
					indices.Add (k);
				}
			}
		}



		EdgeIterator GetCorner (PointH p0, PointH p1) {
			var d = p1 - p0;
			var id = Array.IndexOf (PointH.Directions, d);
			return new EdgeIterator (id);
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
