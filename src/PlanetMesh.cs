/*
 * Builds the planet's static surface mesh from a character map by projecting a 14 by 16 window of
 * hex cells onto a unit sphere as six-corner polygons. UpdateWithPlanet must run first, because it
 * fills Cache with the map size, window offset and sphere pole that Spherize and the Generator
 * read. The Generator gathers vertices, uvs, colours and indices in static lists shared by all
 * instances, copies them into the shared mesh, and Dispose empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using flip;
using UnityEngine;

public class PlanetMesh : MonoBehaviour
{
	public const int GWidth = 14;
	public const int GHeight = 16;
	public Planet Planet;
	public bool HideWater;
	public CacheData Cache;

	public int O;

	public Vector3 Spherize(PointH pnt)
	{
		return Spherize(pnt.ToVector2());
	}

	public Vector3 Spherize(Vector2 pos)
	{
		float shrunk;
		return Spherize(pos, Cache, out shrunk);
	}

	/// <summary>
	/// Maps a map-plane point onto a unit sphere, where every 4 units from Centre is one radian
	/// from the pole at z = -1. For example, 4 units right of Centre gives dst 1 and about (0.84,
	/// 0, -0.54). Past 4π the distance is clamped to π, and dst returns the clamped value.
	/// </summary>
	public static Vector3 Spherize(Vector2 pos, CacheData cache, out float dst)
	{
		var offsetted = (pos - cache.Centre) / 4f;
		dst = offsetted.magnitude;
		var dir = dst > 0f ? (offsetted / dst) : Vector2.zero;
		dst = Mathf.Min(dst, Mathf.PI);
		return (dir * Mathf.Sin(dst)).Z(-Mathf.Cos(dst));
	}

	public void UpdateWithPlanet(Planet planet)
	{
		this.Planet = planet;

		var scene = Scene.Instance;
		var worldMan = scene != null ? scene.Game.WorldManager : null;
		var world = worldMan != null ? worldMan.GetWorld(planet) : null;
		var data = world != null ? world.Data : Map.ReadMapData( planet.Map);

		var width = data.GetLength(0);
		var height = data.GetLength(1);

		// Centres the window on the map, with the row offset rounded down to an even number
		// (height 30 gives (30-16)/4*2 = 6), so rows keep the odd/even parity the stitching
		// depends on.
		var offset = new PointH((width - GWidth) / 2, (height - GHeight) / 4 * 2);

		var centre = new PointH(width / 2, height / 2).ToVector2();

		Cache = new CacheData
		{
			Width = width,
			Height = height,
			Offset = offset,
			Centre = centre,
		};

		UpdateMesh();
	}

	[ContextMenu("Update Mesh")]
	public void UpdateMesh()
	{
		var mesh = RequireMesh();

		PushToMesh(this, Cache, mesh);
	}

	public Mesh RequireMesh()
	{
		var meshFilter = GetComponent<MeshFilter>();
		if(meshFilter == null)
			return null;

		if(meshFilter.sharedMesh == null)
			meshFilter.sharedMesh = new Mesh { name = "Planet" };

		return meshFilter.sharedMesh;
	}

	public static void PushToMesh(PlanetMesh planetMesh, CacheData cache, Mesh mesh)
	{
		// The using block matters because the buffers are static and only Dispose clears them, so
		// each build starts empty even after an exception.
		using (var gen = new Generator())
		{
			gen.UpdateMesh(planetMesh, cache);
			gen.PushToMesh(mesh);
		}
	}

	public struct Generator : IDisposable
	{
		private static List<Vector3> vertices = new List<Vector3>();
		private static List<Vector2> uvs = new List<Vector2>();
		private static List<Color> colors = new List<Color>();
		private static List<int> indices = new List<int>();

		private static Vector2[] offsets = new Vector2[]
		{
			new Vector2(-PointH.HexHSize / 2f, PointH.HexOuterRadius / 2f),
			new Vector2(0f, PointH.HexOuterRadius),
			new Vector2(PointH.HexHSize / 2f, PointH.HexOuterRadius / 2f),
			new Vector2(PointH.HexHSize / 2f, -PointH.HexOuterRadius / 2f),
			new Vector2(0f, -PointH.HexOuterRadius),
			new Vector2(-PointH.HexHSize / 2f, -PointH.HexOuterRadius / 2f),
		};

		struct PolyMeshData
		{
			public int[] Indices;
		}

		public void UpdateMesh(PlanetMesh planetMesh, CacheData cache)
		{
			var planet = planetMesh.Planet;

			var scene = Scene.Instance;
			var worldMan = scene != null ? scene.Game.WorldManager : null;
			if(worldMan == null)
				worldMan = UnityEngine.Object.FindObjectOfType<WorldManager>();

			var prefab = planet.WorldData.WorldPrefab;
			if(prefab == null)
				prefab = worldMan.WorldPrefab;

			var world = worldMan.GetWorld(planet);

			var map = world != null ? world.Data : Map.ReadMapData(planet.Map);

			var polyMeshes = new PolyMeshData[GWidth, GHeight];

			var offset = cache.Offset;
			var centre = cache.Centre;

			for(var y = 0; y < GHeight; y++)
			{
				for(var x = 0; x < GWidth; x++)
				{
					var pos = offset + new PointH(x, y);
					// Clamping makes window cells beyond the map repeat the nearest edge cell.
					var cell = map[Mathf.Clamp(pos.PackedX, 0, cache.Width - 1), Mathf.Clamp(pos.PackedY, 0, cache.Height - 1)];
					var centreCubicPos = pos.ToVector2();
					var cellType = prefab.CellTypes.GetCellType(cell);

					var polyMesh = new PolyMeshData{ Indices = new int[offsets.Length] };

					for(var d = 0; d < offsets.Length; d++)
					{
						// Corners start inset to 80% of the hex size; only corners expected to be
						// shared move out to the exact corner below.
						var cubicPos = centreCubicPos + offsets[d] * 0.8f;
						float dd;
						var point = PlanetMesh.Spherize(cubicPos, cache, out dd);
						var height = cellType == null ? 0f : cellType.ModulateHeightI(pos.GetCellRandomI());

						var colorSeed = false;

						if(planetMesh.HideWater && cell == '.')
						{
							height -= 7f;
							colorSeed = true;
						}

						var isWater = cell == '.';

						var vertIndex = -1;
						// Checks the two neighbours touching corner d, in directions d-1 and d
						// shifted by O, with +24 keeping the index positive. A built neighbour of
						// the same water/land kind lends its matching corner (d+2 or d+4) and ends
						// the search. A same-kind neighbour in the window but not built yet gives
						// -2, and anything else leaves -1 for a private inset vertex.
						for(var od = -1; od <= 0; od++)
						{
							var p = pos + PointH.Directions[(d + od + planetMesh.O + 24) % 6];
							if(p.PackedX < 0 || p.PackedX >= cache.Width || p.PackedY < 0 || p.PackedY >= cache.Height)
								continue;
							var neighbour = map[p.PackedX, p.PackedY];
							if((neighbour == '.') == isWater)
							{
								var off = p - offset;
								if(off.PackedX < 0 || off.PackedX >= GWidth || off.PackedY < 0 || off.PackedY >= GHeight)
									continue;
								var np = polyMeshes[off.PackedX, off.PackedY];
								if(np.Indices != null)
								{
									vertIndex = np.Indices[(d + od * 2 + 4 + 24) % 6];
									break;
								}
								else
									vertIndex = -2;
							}
						}

						if(vertIndex >= 0)
							polyMesh.Indices[d] = vertIndex;
						else
						{
							// -2 means a later cell will reuse this vertex, so it sits on the
							// exact corner to meet that neighbour.
							if(vertIndex == -2)
							{
								cubicPos = centreCubicPos + offsets[d] * 1f;
								point = PlanetMesh.Spherize(cubicPos, cache, out dd);
							}

							// Height raises the radius by 10% per unit, and the uv puts Centre at
							// (0.5, 0.5). The colour fades from dim blue at distance 2.4 or more
							// to white at the pole.
							var pi = AddVertex(
								point * (1f + height * 0.1f),
								(cubicPos - centre) * 0.1f + new Vector2(0.5f, 0.5f),
								colorSeed ? Color.black : Color.Lerp(new Color(0.6f, 0.6f, 1f, 1f) * 0.2f, Color.white, Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(2.4f, 0f, dd)))
								);

							polyMesh.Indices[d] = pi;
						}
					}

					polyMeshes[x, y] = polyMesh;
				}
			}

			var polyOrder = new Point2[GWidth * GHeight];
			for(var y = 0; y < GHeight; y++)
			{
				for(var x = 0; x < GWidth; x++)
				{
					polyOrder[x + y * GWidth] = new Point2(x, y);
				}
			}

			// Cells farthest from the window middle come first, so central cells' triangles land
			// later in the index buffer; the sort is stable, so ties keep row-major order.
			polyOrder = polyOrder.OrderByDescending(p => (p - new Point2(GWidth / 2, GHeight / 2)).LengthSquared).ToArray();

			for(var p = 0; p < polyOrder.Length; p++)
			{
				var x = polyOrder[p].X;
				var y = polyOrder[p].Y;

				var meshData = polyMeshes[x, y];

				for(var d = 2; d < meshData.Indices.Length; d++)
				{
					indices.Add(meshData.Indices[0]);
					indices.Add(meshData.Indices[d - 1]);
					indices.Add(meshData.Indices[d]);
				}

				// Stitches fill the gaps left by inset corners. Where both ends of an edge were
				// shared, the quad's indices repeat (v1 == v2 and v3 == v4), and both halves are
				// dropped.
				if(x > 0)
				{
					var neighMesh = polyMeshes[x - 1, y];
					Stitch(neighMesh.Indices[2], meshData.Indices[0], meshData.Indices[5], neighMesh.Indices[3]);
				}

				if(y > 0)
				{
					// Rows are staggered: on even rows the previous row's touching cells are at
					// x-1 and x, and on odd rows at x and x+1.
					var offBreak = y % 2 == 0 ? -1 : 0;
					if(x + offBreak >= 0)
					{
						var neighMesh = polyMeshes[x + offBreak, y - 1];
						Stitch(neighMesh.Indices[2], neighMesh.Indices[1], meshData.Indices[5], meshData.Indices[4]);
					}

					if(x + offBreak + 1 < GWidth)
					{
						var neighMeshAlt = polyMeshes[x + offBreak + 1, y - 1];
						Stitch(neighMeshAlt.Indices[1], neighMeshAlt.Indices[0], meshData.Indices[4], meshData.Indices[3]);
					}

					if(x + offBreak >= 0 && x + offBreak + 1 < GWidth)
					{
						var neighMesh1 = polyMeshes[x + offBreak, y - 1];
						var neighMesh2 = polyMeshes[x + offBreak + 1, y - 1];
						Stitch(neighMesh1.Indices[2], meshData.Indices[4], neighMesh2.Indices[0]);
					}

					if(x > 0)
					{
						var neighMesh1 = polyMeshes[x - 1, y];
						var neighMesh2 = polyMeshes[x + offBreak, y - 1];

						Stitch(neighMesh1.Indices[3], meshData.Indices[5], neighMesh2.Indices[1]);
					}
				}
			}
		}

		private void Stitch(int v1, int v2, int v3, int v4)
		{
			Stitch(v1, v2, v3);
			Stitch(v1, v3, v4);
		}

		private void Stitch(int v1, int v2, int v3)
		{
			if(v1 == v2 || v2 == v3 || v3 == v1)
				return;

			indices.Add(v1);
			indices.Add(v2);
			indices.Add(v3);
		}

		private int AddVertex(Vector3 point, Vector2 uv, Color color)
		{
			vertices.Add(point);
			uvs.Add(uv);
			colors.Add(color);

			return vertices.Count - 1;
		}

		/// <summary>
		/// Clear runs first so the old triangle list never refers past the new vertex array.
		/// </summary>
		public void PushToMesh(Mesh mesh)
		{
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.colors = colors.ToArray();
			mesh.triangles = indices.ToArray();
		}

		public void Dispose()
		{
			vertices.Clear();
			uvs.Clear();
			colors.Clear();
			indices.Clear();
		}
	}

	[Serializable]
	public struct CacheData
	{
		public int Width;
		public int Height;
		public PointH Offset;
		public Vector2 Centre;
	}
}
