/*
 * Builds a shoreline strip around each island outline computed by GridIslands. For every
 * Border.Island polyline, Generator drops near-duplicate points and computes an outward normal per
 * point. It then relaxes runs of normals whose offset lines cross within the strip width. From
 * those normals it emits a shadow strip into submesh 0 and three ripple layers into submesh 1. All
 * buffers are static lists shared by every Generator value, so one build has to be pushed and then
 * disposed before the next begins. PushToMesh can tile the result four times by the map size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridIslandShore : MonoBehaviour
{
    public static readonly float CellRadius = PointH.HexOuterRadius * 1f;

    public GridIslands Islands;
    public GridIslands.Border[] Borders;

    public float ShadowWidth = 0.2f;
    public float RippleWidth = 0.2f;

    public void UpdateBorders(GridIslands islands)
    {
        Islands = islands;
        Borders = islands.Borders;

        UpdateMesh();
    }

    [ContextMenu("Update Mesh")]
    public void UpdateMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
            return;
        if (filter.sharedMesh == null)
            filter.sharedMesh = new Mesh { name = "GridShore" };

        // The using block runs Dispose, which empties the static buffers after the push.
        using (Generator generator = new Generator(this))
        {
            generator.UpdateMesh();

            generator.PushToMesh(filter.sharedMesh, Islands.EnableRepeats);
        }
    }
	public struct Generator : IDisposable
	{
		public readonly GridIslandShore Shore;

		/// <summary>
		/// Static state is shared across Generator values. Dispose is the only place that empties
		/// these buffers.
		/// </summary>
		static List<Vector3> vertices = new List<Vector3>();
		static List<Vector2> uvs = new List<Vector2>();
		static List<Vector3> normals = new List<Vector3>();

        /// <summary>
        /// The list order sets the submesh index: indices1 (shadow) becomes submesh 0 and indices2
        /// (ripple) becomes submesh 1.
        /// </summary>
        static List<List<int>> batches = new List<List<int>>();
		static List<int> indices1 = new List<int>();
        static List<int> indices2 = new List<int>();

		static Generator()
		{
            batches.Add(indices1);
            batches.Add(indices2);
        }

        public Generator(GridIslandShore shore)
        {
            this.Shore = shore;
        }

        public void UpdateMesh()
        {
            for (int b = 0; b < Shore.Borders.Length; b++)
            {
                GridIslands.Border islands = Shore.Borders[b];

                foreach (var item in islands.Island)
                {
                    // A point closer than about 0.055 (squared distance 0.003) to the last kept
                    // point is skipped, so no zero-length edges reach the normal step.
                    if (_points.Count != 0)
                        if ((_points[_points.Count - 1] - item).sqrMagnitude <= 0.003f)
                            continue;
                    _points.Add(item);
                }
                // For open borders this is -1, which removes the last quad. Loops below use
                // corners.Count + offset * 2, since each point owns two corners.
                int offset = islands.Wraps ? 0 : -1;

                // Normals + Calculate
                for (int i = 0; i < _points.Count; i++)
                {
                    // Neighbours wrap on closed borders and clamp at the ends of open ones. At an
                    // open end one edge then has zero length, its normalized direction is zero,
                    // and the normal comes from the single real edge.
                    Vector2 a = islands.Wraps ? _points[(i + _points.Count - 1) % _points.Count] : _points[Mathf.Max(i - 1, 0)];
                    Vector2 b2 = _points[i % _points.Count];
                    Vector2 c = islands.Wraps ? _points[(i + 1) % _points.Count] : _points[Mathf.Min(i + 1, _points.Count - 1)];

                    // Normal turns a direction by a quarter turn, (x, y) to (y, -x), giving the
                    // perpendicular of each adjacent edge.
                    Vector2 left = Normal((b2 - a).normalized);
                    Vector2 right = Normal((c - b2).normalized);

                    Vector2 normal = (left + right).normalized;
                    float normLength = 1;
                    if (islands.Wraps || (i > 0 && i < _points.Count - 1))
                    {
                        // On a straight run the dot product is 1 and the normal stays unit length.
                        // At a turn it is smaller, clamped to at least 0.1, so the normal grows up
                        // to 10 times. It stays unit when the cross product's z is negative.
                        normLength = Mathf.Max(0.1f,Vector2.Dot(left, right));

                        if (Vector3.Cross(left, right).z < 0)
                        {
                            normLength = 1;
                        }

                        normal /= normLength;
                    }

                    _normals.Add(normal);
                    _normals2.Add(normal);
                    _normalD.Add(normLength);
                }

                float maxWidth = Mathf.Max(Shore.RippleWidth, Shore.ShadowWidth);

                // Two relaxation passes run from each start point i. j walks forward while the
                // offset lines of points i+j and i+j+1 cross within the strip width. If the first
                // pair is already clear, j stays 0 and nothing changes. Otherwise every point from
                // i to i+j is aimed at the average of their offset positions, so the whole run
                // meets at one spot at distance maxWidth.
                for (int k = 0; k < 2; k++)
                {
                    for (int i = 0; i < _normals.Count; i++)
                    {
                        for (int j = 0; j < _normals.Count; j++)
                        {
                            int ind1 = (i + j) % _normals.Count;
                            int ind2 = (i + j + 1) % _normals.Count;

                            Vector2 n1 = _normals[ind1];
                            Vector2 n2 = _normals[ind2];
                            Vector2 p1 = _points[ind1];
                            Vector2 p2 = _points[ind2];

                            IntersectLines(
                                p1, n1,
                                p2, n2,
                                out float v0, out float v1
                            );

                            // IntersectLines gives the distance along each normal to the crossing
                            // point. A positive value below maxWidth, plus a small tolerance,
                            // means the offset strip would fold over itself.
                            if ((v0 > 0 && v0 < maxWidth + 0.001f) || (v1 > 0 && v1 < maxWidth + 0.001f))
                                continue;

                            if (j == 0)
                                break;

                            Vector2 mid = Vector2.zero;
                            for (int p = 0; p <= j; p++)
                            {
                                int ind = (i + p) % _normals.Count;
                                mid += _points[ind] + _normals[ind] * maxWidth;
                            }
                            mid /= j + 1;

                            for (int p = 0; p <= j; p++)
                            {
                                int ind = (i + p) % _normals.Count;
                                // Dividing by maxWidth means point + normal * maxWidth lands
                                // exactly on mid.
                                _normals[ind] = (mid - _points[ind]) / maxWidth;
                            }

                            // The merged run is skipped, together with the loop's own increment.
                            i += j;

                            break;
                        }
                    }
                }

                // Corners come in pairs per point: index 2n is the vertex on the coastline and
                // 2n+1 is the one offset by ShadowWidth.
                List<int> corners = new List<int>();

                for (int i = 0; i < _points.Count; i++)
                {
                    Vector3 point = _points[i].Y(0);
                    Vector3 norm = _normals[i].Y(0);

                    // uv.x is the point's index along the border, and uv.y is 0 on the coast and 1
                    // at the outer edge.
                    int i0 = AddVertex(
                        point,
                        new Vector2(i, 0), norm
                    );
                    int i1 = AddVertex(
                        point + norm * Shore.ShadowWidth,
                        new Vector2(i, 1), norm
                    );
                    corners.Add(i0);
                    corners.Add(i1);
                }

                _normals.Clear();
                _normals2.Clear();
                _points.Clear();

                if (Shore.ShadowWidth > 0)
                {
                    // d wraps to 0, so on closed borders the last quad connects back to the first.
                    // Each quad is the triangles (c, d+1, c+1) and (c, d, d+1).
                    for (int c = 0; c < corners.Count + offset * 2; c += 2)
                    {
                        int d = (c + 2) % corners.Count;

                        indices1.Add(corners[c]);
                        indices1.Add(corners[d + 1]);
                        indices1.Add(corners[c + 1]);

                        indices1.Add(corners[c]);
                        indices1.Add(corners[d]);
                        indices1.Add(corners[d + 1]);
                    }
                }

                if (Shore.RippleWidth > 0)
                {
                    // Each of the three layers copies every coastline vertex and places a partner
                    // RippleWidth along the point's normal. The vertex normals carry l/3 in y (0,
                    // 1/3 or 2/3), which tells the layers apart in the data.
                    for (int l = 0; l < 3; l++)
                    {
                        for (int c = 0; c < corners.Count; c += 2)
                        {
                            int k1 = corners[c];
                            int k2 = corners[c + 1];

                            Vector3 corner = vertices[k1];

                            AddVertex(corner, uvs[k1], normals[k1] + Vector3.up*l/3);
                            AddVertex(corner + normals[k2] * Shore.RippleWidth, uvs[k2], normals[k2] + Vector3.up * l / 3);
                        }

                        for (int c = 0; c < corners.Count + offset * 2; c += 2)
                        {
                            // Corner indices are absolute, and each layer appends corners.Count
                            // vertices after the shadow corners. So layer l's copy of vertex v
                            // sits at v + (l+1) * corners.Count; with 10 corners, layer 0's copy
                            // of vertex 3 is 13.
                            int kw = (l + 1) * corners.Count;
                            int d = (c + 2) % corners.Count;
                            indices2.Add(kw + corners[c]);
                            indices2.Add(kw + corners[d + 1]);
                            indices2.Add(kw + corners[c + 1]);

                            indices2.Add(kw + corners[c]);
                            indices2.Add(kw + corners[d]);
                            indices2.Add(kw + corners[d + 1]);
                        }
                    }
                }
            }
        }

        private static List<Vector2> _points = new List<Vector2>();
        private static List<Vector2> _normals = new List<Vector2>();
        private static List<Vector2> _normals2 = new List<Vector2>();
        private static List<float> _normalD = new List<float>();

        Vector2 Normal(Vector2 nrm)
        {
            return new Vector2(nrm.y, -nrm.x);
        }

        private int AddVertex(Vector3 point, Vector2 uv, Vector3 nrm)
        {
            vertices.Add(point);
            uvs.Add(uv);
			normals.Add(nrm);
            return vertices.Count - 1;
        }

        public void PushToMesh(Mesh mesh, bool includeRepeats = false)
        {
			mesh.Clear();

			// Tile r is shifted by (r / 2) map widths in x and (r % 2) map heights in z, giving
			// offsets (0,0), (0,H), (W,0) and (W,H).
			int repeats = includeRepeats ? 4 : 1;

			int vertCountIn = vertices.Count * repeats;
			Vector3[] vertsOut = new Vector3[vertCountIn];
			Vector2[] uvsOut = new Vector2[vertCountIn];
			Vector3[] nrmOut = new Vector3[vertCountIn];

			for (int r = 0; r < repeats; r++)
			{
				int off = vertices.Count * r;
				Vector3 offset = new Vector3((r / 2) * Shore.Islands.Map.Width * PointH.HexHSize, 0f, (r % 2) * Shore.Islands.Map.Height * PointH.HexVSize);

				for (int i = 0; i < vertices.Count; i++)
				{
					vertsOut[off + i] = offset + vertices[i];
					uvsOut[off + i] = uvs[i];
					nrmOut[off + i] = normals[i];
				}
			}

			mesh.vertices = vertsOut;
			mesh.uv = uvsOut;
			mesh.normals = nrmOut;

			mesh.subMeshCount = batches.Count;
			for (int b = 0; b < batches.Count; b++)
			{
				List<int> indices = batches[b];
				// Each submesh's indices are copied once per tile and shifted by that tile's
				// vertex offset, so each tile refers only to its own vertices.
				int[] indsOut = new int[indices.Count * repeats];

				for (int r = 0; r < repeats; r++)
				{
					int offVerts = vertices.Count * r;
					int offInds = indices.Count * r;

					for (int i = 0; i < indices.Count; i++)
					{
						indsOut[offInds + i] = offVerts + indices[i];
					}
				}

				mesh.SetTriangles(indsOut, b);
			}
		}

		public void Dispose()
		{
            vertices.Clear();
            uvs.Clear();
            normals.Clear();
            indices1.Clear();
            indices2.Clear();
        }
	}

    /// <summary>
    /// Solves l0p + l0d*t0 = l1p + l1d*t1 with 2D cross products and returns t0 and t1. For
    /// near-parallel directions both are -1, which the caller's positive-range test treats as no
    /// crossing.
    /// </summary>
    public static void IntersectLines(Vector2 l0p, Vector2 l0d, Vector2 l1p, Vector2 l1d, out float l0lerp, out float l1lerp)
    {
        Vector2 d2 = l0p - l1p;

        float RxS = l0d.x * l1d.y - l0d.y * l1d.x;

        if (Mathf.Approximately(RxS, 0))
        {
            l0lerp = -1;
            l1lerp = -1;
            return;
        }

        l0lerp = (d2.y * l1d.x - d2.x * l1d.y) / RxS;
        l1lerp = (d2.y * l0d.x - d2.x * l0d.y) / RxS;
    }
}
