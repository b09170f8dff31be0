/*
 * Builds a mesh that outlines a set of hex cells. UpdateWithHexes collects every cell edge whose
 * neighbour lies outside the set, chains those edges into borders with Joins, stores them in
 * Borders and calls UpdateMesh. UpdateMesh runs a Generator over Borders. The Generator places two
 * vertex pairs per edge at heights taken from the World's cell types and joins consecutive pairs
 * into a quad strip, then writes the result into the MeshFilter's shared mesh. Initialise must set
 * World before a mesh is built, because the Generator reads cell types from it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TMPro;

public class FOW : MonoBehaviour {

	public const float RelSize = 1f;
	public static readonly float CellRadius = PointH.HexOuterRadius * RelSize;

	[HideInInspector]
	public World World;
	public Border[] Borders;

	/// <summary>
	/// These offsets are added to the vertex distance for the inner (l == 0) and outer (l == 1)
	/// rows, so with the defaults the band is 0.04 units wide.
	/// </summary>
	public float InnerInflate = -0.02f;
	public float OuterInflate =  0.02f;

	[Serializable]
	public struct EdgeData {
		public EdgeData(PointH pnt, int edge) {
			Hex = pnt;
			EdgeId = edge;
		}

		public PointH Hex;
		public int EdgeId;

		public PointH Direction {
			get { return PointH.Directions[EdgeId]; }
		}
		public Vector2 DirectionV {
			get { return Direction.ToVector2(); }
		}

		public Vector2 ToVector2() {
			return Hex.ToVector2();
		}
	}

	[Serializable]
	public class Border {
		public EdgeData[] Points;
	}

	public void Initialise(World world) {
		World = world;
	}

	/// <summary>
	/// Array.IndexOf scans the whole input for each neighbour, so the edge search grows with the
	/// square of the cell count. An empty array yields no borders and an empty mesh.
	/// </summary>
	public void UpdateWithHexes(PointH[] points) {
		List<EdgeData> edgesLeft = new List<EdgeData>();

		// Fill in edges
		for(int i = 0; i < points.Length; ++i) {
			PointH cell = points[i];

			for(int j = 0; j < PointH.Directions.Length; ++j) {
				PointH edgeHex = cell + PointH.Directions[j];
				if(Array.IndexOf(points, edgeHex) < 0) {
					edgesLeft.Add(new EdgeData(cell, j));
				}
			}
		}

		// Construct borders
		List<Border> borders = new List<Border>();
		while(edgesLeft.Count > 0) {
			List<EdgeData> border = new List<EdgeData>();
			border.Add(edgesLeft[0]);
			edgesLeft.RemoveAt(0);

			for(int j = 0; j < edgesLeft.Count; ++j) {
				EdgeData edge = edgesLeft[j];

				// After a join, j is reset to -1 so the next scan starts at the head of the
				// remaining edges, now matching against the new tail. A border ends when a full
				// pass finds no edge that joins its last one.
				if(Joins(border[border.Count - 1], edge)) {
					border.Add(edge);
					edgesLeft.RemoveAt(j--);
					j = -1;
				}
			}
			borders.Add(new Border() { Points = border.ToArray() });
		}

		Borders = borders.ToArray();

		UpdateMesh();
	}

	/// <summary>
	/// e1 follows e0 in one of two ways: as the next edge of the same hex, where the id is one
	/// higher and wraps around so the last direction is followed by 0; or as an edge of a different
	/// hex that faces the same outside neighbour, with an id one lower.
	/// </summary>
	private bool Joins(EdgeData e0, EdgeData e1) {
		return (e1.Hex == e0.Hex && e1.EdgeId == (e0.EdgeId + 1) % PointH.Directions.Length) ||
			(e1.Hex + PointH.Directions[e1.EdgeId] == e0.Hex + PointH.Directions[e0.EdgeId] && e1.EdgeId == (e0.EdgeId + PointH.Directions.Length - 1) % PointH.Directions.Length);
	}

	[ContextMenu("Update Mesh")]
	public void UpdateMesh() {
		Generator generator = new Generator(this);
		generator.UpdateMesh();

		// Without a MeshFilter the generated data is discarded.
		var v = GetComponent<MeshFilter>();
		if(v == null) {
			return;
		}

		if(v.sharedMesh == null) {
			v.sharedMesh = new Mesh() { name = "Highlight" };
		}

		Mesh mesh = v.sharedMesh;
		generator.PushToMesh(mesh);
	}

	/// <summary>
	/// Steps an edge id cyclically around the direction table; equality compares only EdgeId.
	/// </summary>
	private struct EdgeIterator {
		public EdgeIterator(int id) {
			EdgeId = id;
		}

		public int EdgeId;

		public PointH Direction {
			get { return PointH.Directions[EdgeId]; }
		}
		public Vector2 DirectionV {
			get { return Direction.ToVector2(); }
		}

		public void Next() {
			EdgeId = (EdgeId + 1) % PointH.Directions.Length;
		}
		public void Prev() {
			EdgeId = (EdgeId + PointH.Directions.Length - 1) % PointH.Directions.Length;
		}

		public static bool operator ==(EdgeIterator i1, EdgeIterator i2) {
			return i1.EdgeId == i2.EdgeId;
		}
		public static bool operator !=(EdgeIterator i1, EdgeIterator i2) {
			return i1.EdgeId != i2.EdgeId;
		}
		public override bool Equals(object obj) {
			return base.Equals(obj);
		}
		public override int GetHashCode() {
			return EdgeId.GetHashCode();
		}
	}

	public struct Generator {
		public readonly FOW FOW;

		private List<Vector3> vertices;
		private List<Vector2> uvs;
		private List<Color> colors;
		private List<int> indices;

		public Generator(FOW fow) {
			FOW = fow;
			vertices = new List<Vector3>();
			uvs = new List<Vector2>();
			colors = new List<Color>();
			indices = new List<int>();
		}

		public void UpdateMesh() {
			float innerI = FOW.InnerInflate;
			float outerI = FOW.OuterInflate;

			World world = FOW.World;

			for(int i = 0; i < FOW.Borders.Length; ++i) {
				Border border = FOW.Borders[i];

				int vidFirst = vertices.Count;
				for(int j = 0; j < border.Points.Length; ++j) {
					
					EdgeData p0 = border.Points[j];
					EdgeData p1 = border.Points[(j + 1) % border.Points.Length];

					Vector2 d0 = p0.DirectionV;
					Vector2 d1 = p1.DirectionV;

					// The sign of this 2D cross product of the two edge directions picks the
					// vertex distance: a negative value uses half of CellRadius, otherwise the
					// full CellRadius is used.
					float signed = d1.x * d0.y - d1.y * d0.x;

					CellType cType0 = world.GetCellType((char)world.GetCell_Wrap(p0.Hex));
					CellType cType1 = world.GetCellType((char)world.GetCell_Wrap(p1.Hex));

					// Each edge produces two vertex pairs at the same horizontal position, the
					// first at p0's cell height and the second at p1's. Within each pair the inner
					// row comes first, and the uv stores (edge index, row).
					for(int k = 0; k < 2; ++k) {
						float height = k == 0 ? cType0.ModulateHeightI(p0.Hex.GetCellRandomI()) : cType1.ModulateHeightI(p1.Hex.GetCellRandomI());

						for(int l = 0; l < 2; ++l) {
							Vector2 d = (d0 + d1).normalized;

							// The position is the midpoint of the two hex centres, pushed outward
							// along the bisector of their edge directions.
							AddVertex(((p0.ToVector2() + p1.ToVector2()) / 2 + d * (((signed < 0 ? CellRadius / 2.0f : CellRadius)) + (l == 0 ? innerI : outerI))).Y(height), new Vector2(j, l), Color.white);
						}
					}
				}

				for(int j = vidFirst; j < vertices.Count; j += 2) {
					// This wraps to the first pair of the border. For a border of 2 edges (8
					// vertices, vidFirst 0), j = 6 gives 8 % 8 = 0.
					int vidLast = (j + 2 - vidFirst) % (vertices.Count - vidFirst) + vidFirst;

					indices.Add(j + 0);
					indices.Add(j + 1);
					indices.Add(vidLast + 1);

					indices.Add(j + 0);
					indices.Add(vidLast + 1);
					indices.Add(vidLast + 0);
				}
			}

		}

		private EdgeIterator GetCorner(PointH p0, PointH p1) {
			PointH diff = p1 - p0;

			// If the two hexes are not neighbours, IndexOf gives -1 and that becomes the
			// iterator's id.
			int id = Array.IndexOf(PointH.Directions, diff);
			return new EdgeIterator(id);

		}

		private int AddVertex(Vector3 point, Vector2 uv, Color colour) {
			vertices.Add(point);
			uvs.Add(uv);
			colors.Add(colour);
			return vertices.Count - 1;
		}

		public void PushToMesh(Mesh mesh) {
			// Clear comes first so that assigning a shorter vertex array does not conflict with
			// the old triangle indices.
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.colors = colors.ToArray();
			mesh.triangles = indices.ToArray();
		}
	}
}
