/*
 * Traces the outlines of a hex-cell mask and builds a raised island mesh along them.
 * UpdateWithHexes collects every cell edge whose neighbour, wrapped across the map seam, lies
 * outside the mask, then chains edges with Joins into closed loops or open runs (Border).
 * Generator turns each border into an inner ring, an outer top ring and two trim rings below it,
 * and stores the top ring's XZ positions in Border.Island. UpdateMesh pushes the mesh, then hands
 * the borders to the shore and underwater components, which read those positions. LateUpdate
 * shifts the object by whole map sizes to follow the camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridIslands : MonoBehaviour
{
    public static readonly float CellRadius = PointH.HexOuterRadius * 1f;

    [HideInInspector]
    public Map Map;
    public Border[] Borders;

    public float InnerInflate = -0.02f;
    public float OuterInflate = 0.02f;

    public float Height = 0.8f;

    public Color IslandTrimLowerColour = Color.Lerp(Color.black,Color.white,0.1f);
    public Color IslandTrimUpperColour = Color.Lerp(Color.black,Color.white,0.3f);

    public GridIslandShore Shore;

    public GridWaterUnder WaterUnder;

    private MeshFilter[] repeats;

    public bool EnableRepeats = true;

    public void Initialise(Map map)
    {
        Map = map;
    }

    public void UpdateWithHexes(MapBitmask mask)
    {
        // The iterator visits the cells set in the mask.
        MapBitmask.Iterator it = new MapBitmask.Iterator(mask);
        while (it.HasCurrent)
        {
            PointH p = it.Point;
            for (int i = 0; i < PointH.Directions.Length; i++)
            {
                PointH d = p + PointH.Directions[i];
                // Wrapping lets a cell on the map edge compare against its neighbour across the
                // seam instead of off the map.
                d = Map.WrapPoint(d);

                if (mask[d])
                    continue;
                grassEdges.Add(new EdgeData(p,i));
            }
            it.Next();
        }

        // Chains are grown from the first remaining edge. Whenever an edge attaches to the tail or
        // the head it is moved into the chain, and setting i to -1 restarts the scan at 0. A chain
        // ends when one full scan adds nothing.
        List<Border> islands = new List<Border>();

        while (grassEdges.Count > 0)
        {
            List<EdgeData> newEdge = new List<EdgeData>();
            newEdge.Add(grassEdges[0]);
            grassEdges.RemoveAt(0);
            for (int i = 0; i < grassEdges.Count; i++)
            {
                EdgeData e = grassEdges[i];

                if (Joins(newEdge[newEdge.Count - 1], e))
                {
                    newEdge.Add(e);
                    grassEdges.RemoveAt(i--);
                    i = -1;
                    continue;
                }
                if (Joins(e, newEdge[0]))
                {
                    newEdge.Insert(0, e);
                    grassEdges.RemoveAt(i--);
                    i = -1;
                    continue;
                }
            }
            islands.Add(
                new Border
                {
                    Points = newEdge.ToArray(),
                    Wraps = Joins(newEdge[newEdge.Count - 1], newEdge[0]),
                }
            );
        }
        grassEdges.Clear();

        Borders = islands.ToArray();

        UpdateMesh();
    }

    /// <summary>
    /// Static scratch list shared by all instances, filled and emptied within one UpdateWithHexes
    /// call.
    /// </summary>
    static List<EdgeData> grassEdges = new List<EdgeData>();

    [Serializable]
    public struct EdgeData
    {
        public PointH Hex;
        public int EdgeId;

        public EdgeData(PointH pnt, int edge)
        {
            Hex = pnt;
            EdgeId = edge;
        }

        /// <summary>
        /// The offset to the neighbouring cell across this edge.
        /// </summary>
        public PointH Direction => PointH.Directions[EdgeId];
        public Vector2 DirectionV => Direction.ToVector2();

        public Vector2 ToVector2()
        {
            return Hex.ToVector2();
        }
    }

    [Serializable]
    public class Border
    {
        public EdgeData[] Points;
        public Vector2[] Island;
        public bool Wraps;
    }

    /// <summary>
    /// A cyclic edge index. Next and Prev step modulo the direction count, so Prev from 0 gives the
    /// last direction.
    /// </summary>
    struct EdgeIterator
    {
        public int EdgeId;

        public EdgeIterator(int id)
        {
            EdgeId = id;
        }

        public PointH Direction => PointH.Directions[EdgeId];
        public Vector2 DirectionV => Direction.ToVector2();

        public void Next()
        {
            EdgeId = (EdgeId + 1) % PointH.Directions.Length;
        }

        public void Prev()
        {
            EdgeId = (EdgeId + PointH.Directions.Length - 1) % PointH.Directions.Length;
        }

        public static bool operator ==(EdgeIterator i1, EdgeIterator i2)
        {
            return i1.EdgeId == i2.EdgeId;
        }

        public static bool operator !=(EdgeIterator i1, EdgeIterator i2)
        {
            return i1.EdgeId != i2.EdgeId;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return EdgeId.GetHashCode();
        }
    }

    public struct Generator : IDisposable
    {
        public readonly GridIslands Islands;

        public Generator(GridIslands islands)
        {
            this.Islands = islands;
        }

        /// <summary>
        /// Static buffers shared by every Generator value; Dispose empties them after each push.
        /// </summary>
        static List<Vector3> vertices = new List<Vector3>();
        static List<Vector2> uvs = new List<Vector2>();
        static List<Color> colors = new List<Color>();
        static List<int> indices = new List<int>();

        public void UpdateMesh()
        {
            // c1 (dark grey) colours the inner ring and c2 (mid grey) the top outer ring.
            Color c1 = Color.Lerp(Color.black,Color.white,0.2f);
            Color c2 = Color.Lerp(Color.black,Color.white,0.5f);
            Color c2b = Islands.IslandTrimUpperColour;
            Color c3 = Islands.IslandTrimLowerColour;

            Map map = Islands.Map;
            // On a World, the trim colours are multiplied by the planet's colours times 2, so a
            // planet colour of 0.5 grey leaves the trim unchanged.
            World world = map as World;
            if (world != null)
            {
                c3 *= world.Planet.WorldData.IslandTrimLowerColour * 2;
                c2b *= world.Planet.WorldData.IslandTrimUpperColour * 2;
            }

            // Both aliases point to the same list, so walls and trims end up in one triangle
            // array.
            List<int> unders = indices;
            List<int> trims = indices;

            for (int b = 0; b < Islands.Borders.Length; b++)
            {
                Border islands = Islands.Borders[b];
                List<int> left = new List<int>();
                List<int> right = new List<int>();
                List<int> rightB = new List<int>();
                List<int> rightC = new List<int>();

                int nextQuad = 0;
                int nextQuadRight = 0;

                // Each iteration places vertices at the corner between edge e and its successor
                // es. Open borders start at -1 with a synthetic edge before the first one, and use
                // a synthetic successor after the last, so both ends get a corner.
                for (int i = islands.Wraps ? 0 : -1; i < islands.Points.Length; i++)
                {
                    EdgeData e;
                    EdgeData es;
                    if (i == -1)
                    {
                        es = islands.Points[0];
                        e = new EdgeData(es.Hex + PointH.Directions[(es.EdgeId + 1) % PointH.Directions.Length], (es.EdgeId + 5) % PointH.Directions.Length);
                    }
                    else
                    {
                        e = islands.Points[i];
                        if (i == islands.Points.Length - 1)
                        {
                            if (islands.Wraps)
                                es = islands.Points[0];
                            else
                                es = new EdgeData(e.Hex + PointH.Directions[(e.EdgeId + 5) % PointH.Directions.Length], (e.EdgeId + 1) % PointH.Directions.Length);
                        }
                        else
                        {
                            es = islands.Points[i + 1];
                        }
                    }
                    Vector2 d1 = e.DirectionV;
                    Vector2 d2 = es.DirectionV;
                    // The 2D cross product of the two edge directions gives the turn's side. For a
                    // positive value the inner vertex sits at half CellRadius, otherwise at a full
                    // CellRadius.
                    float angle = d2.x * d1.y - d2.y * d1.x;

                    Vector2 dir = (d1 + d2).normalized;

                    left.Add(AddVertex(
                        VectorExt.Y((e.ToVector2() + es.ToVector2()) / 2  +
                            dir * (angle > 0 ? GridIslands.CellRadius / 2 : GridIslands.CellRadius)
                        , Islands.Height),
                        new Vector2(i, 0), c1
                    ));

                    // A per-cell value in [0, 22/23] jitters the outer radius, so r ranges from
                    // 1.1 * CellRadius to about 1.1 * CellRadius + 0.29.
                    float fn = (e.Hex.GetCellRandomI() % 23) / 23f;

                    float r = GridIslands.CellRadius * 1.1f + 0.3f * fn;

                    // When the corner lies between two different cells, r moves 30% toward
                    // CellRadius for each side whose neighbouring edge also changes cell. For
                    // example, 1.1R becomes 1.07R after one step.
                    if (e.Hex != es.Hex && i >= 0)
                    {
                        EdgeData es1 = islands.Points[i == 0 ? islands.Points.Length - 1 : i - 1];
                        EdgeData es2 = islands.Points[(i + 2) % islands.Points.Length];

                        if (es1.Hex != e.Hex)
                        {
                            r = Mathf.Lerp(r, GridIslands.CellRadius * 1f, 0.3f);
                        }
                        if (es2.Hex != es.Hex)
                        {
                            r = Mathf.Lerp(r, GridIslands.CellRadius * 1f, 0.3f);
                        }
                    }
                    
                    Vector3 inset = VectorExt.Y((e.ToVector2() + es.ToVector2()) / 2 + dir * r, 0);
                    
                    // The top edge sits at Height. The lip is 0.1 lower and pushed 0.05 outward
                    // along dir, and the base is at y = 0, with uv.y values of 1, 1.1 and 2.
                    right.Add(AddVertex(inset + Vector3.up * Islands.Height, new Vector2(i, 1), c2));
                    rightB.Add(AddVertex(inset + Vector3.up * (Islands.Height - 0.1f) + (VectorExt.Y(dir, 0)*0.05f), new Vector2(i, 1.1f), c2b));
                    rightC.Add(AddVertex(inset + Vector3.zero, new Vector2(i, 2), c3));

                    // Two cursors zip the inner and outer rings together. Each emits a triangle as
                    // soon as its ring has a vertex ahead, and since each iteration adds one
                    // vertex to each ring, every corner step yields one quad.
                    while (left.Count >= nextQuad + 2)
                    {
                        unders.Add(left[nextQuad]);
                        unders.Add(left[nextQuad + 1]);
                        unders.Add(right[nextQuadRight]);

                        nextQuad++;
                    }

                    while (right.Count >= nextQuadRight + 2)
                    {
                        unders.Add(right[nextQuadRight]);
                        unders.Add(left[nextQuad]);
                        unders.Add(right[nextQuadRight + 1]);

                        nextQuadRight++;
                    }
                }

                // On closed borders the strip is joined from the last corner back to the first.
                if (islands.Wraps)
                {
                // Mid Wrap
                unders.Add(right[right.Count - 1]);
                unders.Add(left[left.Count - 1]);
                unders.Add(right[0]);

                // Mid Wrap
                unders.Add(left[left.Count - 1]);
                unders.Add(left[0]);
                unders.Add(right[0]);
                }

                // Two wall strips run from the top edge to the lip and from the lip to the base.
                StitchQuads(trims, right, rightB, islands.Wraps);
                StitchQuads(trims, rightB, rightC, islands.Wraps);


                // The top outer ring, flattened to XZ, is the outline GridIslandShore reads as
                // Border.Island.
                islands.Island = new Vector2[right.Count];
                for (int i = 0; i < right.Count; i++)
                {
                    islands.Island[i] = vertices[right[i]].XZ();
                }

                left.Clear();
                right.Clear();
            }
        }

        private void StitchQuads(List<int> indices, List<int> right, List<int> rightB, bool wrap = true)
        {
            // Open strips stop one pair short, so the last vertex is not joined to the first.
            for (int i = 0; i < right.Count + (wrap ? 0 : -1); i++)
            {
                int j = (i + 1) % right.Count;

                indices.Add(right[j]);
                indices.Add(rightB[j]);
                indices.Add(right[i]);

                indices.Add(rightB[j]);
                indices.Add(rightB[i]);
                indices.Add(right[i]);
            }
        }

        private EdgeIterator GetCorner(PointH p0, PointH p1)
        {
            PointH direction = p1 - p0;
            // IndexOf gives -1 when p1 is not a direct neighbour of p0.
            int index = Array.IndexOf(PointH.Directions, direction);

            return new EdgeIterator(index);
        }

        private int AddVertex(Vector3 point, Vector2 uv, Color colour)
        {
            vertices.Add(point);
            uvs.Add(uv);
            colors.Add(colour);
            return vertices.Count - 1;
        }

        public void PushToMesh(Mesh mesh,bool includeRepeats = false)
        {

            mesh.Clear();

            // With repeats, the mesh is copied into a 2x2 block offset by whole map sizes, to
            // cover wrapping.
            int repeats = includeRepeats ? 4 : 1;

			int vertCountIn = vertices.Count * repeats;
			Vector3[] vertsOut = new Vector3[vertCountIn];
			Vector2[] uvsOut = new Vector2[vertCountIn];
			Color[] colsOut = new Color[vertCountIn];
			int[] indsOut = new int[indices.Count * repeats];

			for (int r = 0; r < repeats; r++)
			{
				int off = vertices.Count * r;
				Vector3 offset = new Vector3((r / 2) * Islands.Map.Width * PointH.HexHSize, 0f, (r % 2) * Islands.Map.Height * PointH.HexVSize);

				for (int i = 0; i < vertices.Count; i++)
				{
					vertsOut[off + i] = offset + vertices[i];
					uvsOut[off + i] = uvs[i];
					colsOut[off + i] = colors[i];
				}

				int off2 = indices.Count * r;
				for (int i = 0; i < indices.Count; i++)
				{
					indsOut[off2 + i] = off + indices[i];
				}
			}

			mesh.vertices = vertsOut;
			mesh.uv = uvsOut;
			mesh.colors = colsOut;
			mesh.triangles = indsOut;
		}

        public void Dispose()
        {
            vertices.Clear();
			uvs.Clear();
			colors.Clear();
			indices.Clear();
        }
    }

    /// <summary>
    /// Returns true when e1 continues the outline from e0. That is the case in two situations: both
    /// edges are on the same cell and e1's id is one lower, or both face the same outside cell and
    /// e1's id is one higher (turning around to a neighbouring cell).
    /// </summary>
    private bool Joins(EdgeData e0, EdgeData e1)
    {
        if (e1.Hex == e0.Hex && e0.EdgeId == (e1.EdgeId + 1) % PointH.Directions.Length)
        {
            return true;
        }


        var dir0 = e1.Hex + PointH.Directions[e1.EdgeId];
        var dir1 = e0.Hex + PointH.Directions[e0.EdgeId];
        if (dir0 == dir1 && e0.EdgeId == (e1.EdgeId + PointH.Directions.Length - 1) % PointH.Directions.Length)
        {
            return true;
        }

        return false;
    }

    [ContextMenu("Update Mesh")]
    public void UpdateMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
            return;
        if (filter.sharedMesh == null)
            filter.sharedMesh = new Mesh{ name = "Islands" };

        Mesh mesh = filter.sharedMesh;

        using (Generator generator = new Generator(this))
        {
            generator.UpdateMesh();

            generator.PushToMesh(mesh, EnableRepeats);
        }

        // This must follow the push, because Shore and WaterUnder read the Island outlines the
        // generator has just written.
        if (Shore != null)
            Shore.UpdateBorders(this);
        if (WaterUnder != null)
            WaterUnder.UpdateBorders(this);

        // Runs only in play mode, since the repositioning needs the scene's main camera.
        if (Application.isPlaying)
        {
            UpdateRepeatPositions();
        }
    }

    public void LateUpdate()
    {
        UpdateRepeatPositions();
    }

    private void UpdateRepeatPositions()
    {
        if (!EnableRepeats)
            return;
        
        Camera cam = Scene.Instance.CameraManager.MainCamera;
        Vector3 mid = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f)).ProjectTo(Vector3.up, 0.0f);

		if (Map == null)
			return;

        Vector2 o = Map.Centre;
		Vector2 sz = new Vector2(Map.Width * PointH.HexHSize, Map.Height * PointH.HexVSize);

		Vector3 pos = transform.position;
		// Snaps to whole map sizes. With sz.x = 100 and the view centre 130 past the map centre,
		// 1.3 - 0.5 rounds to 1, so x = 100 and the 2x2 tile block stays under the view.
		pos.x = Mathf.Round((mid.x - o.x) / sz.x - 0.5f) * sz.x;
		pos.z = Mathf.Round((mid.z - o.y) / sz.y - 0.5f) * sz.y;

        transform.position = pos;
    }
}
