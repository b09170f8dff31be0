/*
 * Renders one 4x4 block of hex map cells as a single combined mesh. Initialise places a chunk, and
 * MarkDirty makes LateUpdate rebuild it at most once per frame through UpdateMesh, which runs a
 * Generator inside a using block. The Generator walks the chunk's cells and copies each visible
 * cell's chosen grid mesh with its per-cell height and rotation. It shades each vertex by how the
 * neighbouring cells rise or fall, and groups indices by material into submeshes. Its vertex and
 * batch buffers are static and shared, so Dispose has to run before the next rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class GridChunk : MonoBehaviour
{
    [HideInInspector] public Map Map;
    [HideInInspector] public PointH Min;
    /// <summary>
    /// When true, unrevealed cells are left out of the mesh.
    /// </summary>
    public bool FilterFOW = true;

    /// <summary>
    /// Chunks are 4x4 cells.
    /// </summary>
    public const int Size = 4;

    public static readonly float CellRadius = PointH.HexOuterRadius * 0.97f;
    /// <summary>
    /// Min offset by half a chunk, e.g. Min (8,4) gives (10,6).
    /// </summary>
    public PointH Centre { get { return Min + new PointH(Size / 2, Size / 2); } }
    public PointH Max { get { return Min + new PointH(Size, Size); } }

    public void Initialise(Map map, PointH min) {
        Map = map;
        Min = min;
        // Cells are then built in chunk-local coordinates relative to Min.
        transform.localPosition = Min.ToVector2().Y(0);
    }

    public CellData RequireCells() {
        return new CellData(Min, Map);
    }

    /// <summary>
    /// Half-open range from Min to Max in packed coordinates, widened by inflate on every side;
    /// e.g. Min (4,8) with inflate 1 accepts x 3 to 8 and y 7 to 12.
    /// </summary>
    public bool Contains(PointH pos, int inflate = 0) {
        return pos.PackedX >= Min.PackedX - inflate && pos.PackedY >= Min.PackedY - inflate &&
            pos.PackedX < Max.PackedX + inflate && pos.PackedY < Max.PackedY + inflate;
    }

    public void LateUpdate() {
        if (Map == null) { return; }

        // Several MarkDirty calls in one frame lead to one rebuild.
        if (isDirty) {
            UpdateMesh();
            isDirty = false;
        }
    }

    private bool isDirty = false;

    [ContextMenu("Update Mesh")]
    public void UpdateMesh() {
        // The using block empties the shared buffers even when there is no MeshFilter and the
        // method returns early.
        using (var generator = new Generator(this)) {
            generator.UpdateMesh();
           
            var meshFilter = GetComponent<MeshFilter>();
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshFilter == null) { return; }
            // Created once, then refilled on each rebuild.
            if (meshFilter.sharedMesh == null) { meshFilter.sharedMesh = new Mesh() { name = "Grid Chunk" }; }
            var mesh = meshFilter.sharedMesh;

            generator.PushToMesh(mesh, meshRenderer);
        }
    }

    public void MarkDirty() {
        isDirty = true;
    }

    /// <summary>
    /// Six unit vectors at 60 degree steps, starting at (0,1), then about (0.87,0.5), and so on.
    /// </summary>
    public static readonly Vector2[] HexVertices = new Vector2[6];
    static GridChunk() {
        for (int a = 0; a < 6; a++) {
            float frac = a / 6f * Mathf.PI * 2;
            HexVertices[a] = new Vector2(Mathf.Sin(frac), Mathf.Cos(frac));
        }
    }

    #region Util

    #region CellData
    /// <summary>
    /// The chunk's cell window; Width and Height are always Size.
    /// </summary>
    public struct CellData
    {
        public PointH Min;
        public readonly int Width, Height;
        public readonly Map Map;
        public CellData(PointH min, Map map) {
            Min = min;
            Width = GridChunk.Size;
            Height = GridChunk.Size;
            Map = map;
        }
    }
    #endregion

    #region Generator
    public struct Generator : IDisposable
    {
        public readonly GridChunk Chunk;

        public Generator(GridChunk chunk) {
            Chunk = chunk;
        }

        /// <summary>
        /// Indices that share one material; each batch becomes one submesh.
        /// </summary>
        struct Batch
        {
            public Material Material;
            public List<int> Indices;
        }
        /// <summary>
        /// Static buffers shared by every Generator: two rebuilds must not overlap, and Dispose
        /// empties them.
        /// </summary>
        private static List<Vector3> vertices = new List<Vector3>();
        private static List<Vector2> uvs = new List<Vector2>();
        private static List<Vector3> norms = new List<Vector3>();
        private static List<Color> colors = new List<Color>();
        private static List<Batch> batches = new List<Batch>();

        #region Render

        /// <summary>
        /// VDPs holds, for each vertex and each neighbour direction, how strongly the vertex sits
        /// on the edge facing that neighbour.
        /// </summary>
        struct MeshDataCache {
            public Vector3[] Vertices;
            public float[] VDPs;
        }

        /// <summary>
        /// Keyed by mesh and the transform baked in, as that depends on the cell type's random
        /// rotation.
        /// </summary>
        private static Dictionary<(Mesh, Matrix4x4), MeshDataCache> meshDataCaches = new Dictionary<(Mesh, Matrix4x4), MeshDataCache> ();

        /// <summary>
        /// Looks batches up by material. The returned struct is a copy, but it shares the Indices
        /// list, so indices added through it reach the stored batch.
        /// </summary>
        private Batch RequireBatch(Material material) {
            for (int a = 0; a < batches.Count; a++) {
                if (batches[a].Material == material) { return batches[a]; }
            }
            var batch = new Batch() { Material = material, Indices = new List<int>() };
            batches.Add(batch);
            return batch;
        }

        /// <summary>
        /// Appends every visible cell of the chunk to the shared buffers; PushToMesh then uploads
        /// them.
        /// </summary>
        public void UpdateMesh() {

            Color ambient = Color.Lerp(Scene.Instance.CameraManager.ClearCamera.backgroundColor, Color.white, 0.1f);

            var cellData = Chunk.RequireCells();

            int minX = cellData.Min.PackedX;
            // Clamped so chunks on the map's far edge stop at its width and height.
            int maxX = Mathf.Min(cellData.Min.PackedX + cellData.Width, cellData.Map.Width);
            int minY = cellData.Min.PackedY;
            int maxY = Mathf.Min(cellData.Min.PackedY + cellData.Height, cellData.Map.Height);

            for (int y = minY; y < maxY; y++) {
                for (int x = minX; x < maxX; x++) {
                    var lp = new PointH(x - cellData.Min.PackedX, y - cellData.Min.PackedY);
                    var worldPos = new PointH(x, y);

                    var cell = cellData.Map.GetCell(worldPos);
                    if (Chunk.FilterFOW && !cell.Revealed) { continue; }

                    var cellType = cellData.Map.GetCellType(cell);

                    // One seed per cell position keeps height, chosen mesh and rotation the same
                    // across rebuilds; GridChunkMelt and GridDataTex use the same seed.
                    int seed = worldPos.GetCellRandomI();

                    Vector3 rpos = lp.ToVector2().Y(cellType.ModulateHeightI(seed));
                    // Index of this cell's first vertex; submesh indices are shifted by it below.
                    int baseVertex = vertices.Count;

                    if (cellType.GridMeshes.Length == 0) { continue; }

                    var selectedMesh = cellType.ModulateSelectI(seed);
                    if (!selectedMesh.enabled) { continue; }
                    var localMtx = (Matrix4x4.TRS(Vector3.zero, cellType.ModulateRotationI(seed), Vector3.one)) * cellType.transform.worldToLocalMatrix * selectedMesh.transform.localToWorldMatrix;
                    // Translation is dropped so only rotation and scale are baked in; the cell's
                    // position comes from rpos.
                    localMtx.m03 = 0;
                    localMtx.m13 = 0;
                    localMtx.m23 = 0;
                    var meshFilter = selectedMesh.GetComponent<MeshFilter>();

                    var mesh = meshFilter.sharedMesh;
                    var srcVertices = mesh.vertices;
                    var srcUVs = mesh.uv;
                    var srcColors = mesh.colors;
                    if (srcUVs != null && srcUVs.Length == 0) { srcUVs = null; }
                    if (srcColors != null && srcColors.Length == 0) { srcColors = null; }
                    MeshDataCache meshCache;
                    // The weights depend only on the mesh and the baked matrix, so each pair is
                    // computed once and reused for every cell that shares it.
                    if (!meshDataCaches.TryGetValue ((mesh, localMtx), out meshCache)) {
                        meshCache = new MeshDataCache ();
                        meshCache.Vertices = new Vector3 [srcVertices.Length];
                        meshCache.VDPs = new float[srcVertices.Length * PointH.Directions.Length];
                        for (int src = 0; src < srcVertices.Length; src++) {
                            var vtx = localMtx.MultiplyPoint3x4(srcVertices[src]);
                            meshCache.Vertices [src] = vtx;
                            for (int f = 0; f < PointH.Directions.Length; f++) {
                                // Projects the vertex onto the neighbour direction; vertices on
                                // the far side get no weight.
                                float vdp = Vector2.Dot(PointH.DirectionV[f], vtx.XZ());
                                if (vdp <= 0) { continue; }

                                vdp /= PointH.HexOuterRadius;
                                // Normalised by the hex radius and raised to the 10th power, so
                                // only vertices near that edge count: 0.9 gives about 0.35, 0.5
                                // about 0.001.
                                float pow = Mathf.Pow(Mathf.Clamp01(vdp), 10);

                                meshCache.VDPs [src * PointH.Directions.Length + f] = pow;
                            }
                        }
                        meshDataCaches.Add ((mesh, localMtx), meshCache);
                    }

                    for (int src = 0; src < srcVertices.Length; src++) {
                        var vtx = localMtx.MultiplyPoint3x4(srcVertices[src]);
                        // Once rpos is added, no vertex sits below local height -0.2.
                        if (vtx.y < -0.2f - rpos.y) { vtx.y = -0.2f - rpos.y; }
                        Color col = srcColors != null ? srcColors [src] : Color.gray;
                        float value = 0;
                        float total = 1;
                        for (int f = 0; f < PointH.Directions.Length; f++) {
                            float vdp = meshCache.VDPs[src * PointH.Directions.Length + f];
                            if (vdp <= float.Epsilon) { continue; }

                            var rrpos = worldPos + PointH.Directions[f];
                            var rcell = cellData.Map.GetCell_Wrap(rrpos);
                            var rtype = cellData.Map.GetCellType(rcell);
                            // A neighbour holding an entity counts as 0.1 higher.
                            float rheight = rtype.ModulateHeightI(rrpos.GetCellRandomI()) + (rcell.Entity != null ? 0.1f : 0);
                            float heightDiff = (rheight - rpos.y);
                            // atan bounds the effect of tall steps; a rise of 0.2 contributes
                            // about 1.96 times the weight.
                            value += vdp * Mathf.Atan (heightDiff / 0.2f) * 2.5f;
                            // total starts at 1, so the division below is never by zero and weak
                            // edge weights stay damped.
                            total += vdp;
                        }
                        // Base grey 0.5 is lightened towards 1 when neighbours sit lower, darkened
                        // towards 0 when they sit higher, and darkened again for vertices below
                        // zero. E.g. one full-weight neighbour 0.2 higher gives value 1.96 and
                        // total 2, so sum is about 0.01.
                        float sum = 0.5f;
                        sum = Mathf.Lerp (sum, 1, Mathf.Pow (0.5f * Mathf.Max(0, (-value)/total * 1.5f), 3));
                        sum = Mathf.Lerp (sum, 0, Mathf.Clamp01 (value / total));
                        sum = Mathf.Lerp (sum, 0, Mathf.Clamp01 (-vtx.y * 3));
                        col = new Color(sum, sum, sum, 1);

                        // The normal channel carries the cell's packed x and y, plus 0 for half
                        // cells or 1 otherwise, instead of a surface direction.
                        AddVertex(rpos + vtx, srcUVs != null ? srcUVs[src] : Vector2.zero, new Vector3(worldPos.PackedX, worldPos.PackedY, worldPos.IsHalf ? 0 : 1), col);
                    }

                    // Each submesh joins the batch for its material, with indices shifted onto
                    // this cell's vertices.
                    for (int smIndex = 0; smIndex < mesh.subMeshCount; smIndex++) {
                        var batchIndices = mesh.GetIndices(smIndex);
                        var b = RequireBatch(selectedMesh.sharedMaterials[smIndex]);
                        for (int a = 0; a < batchIndices.Length; a++) {
                            b.Indices.Add(batchIndices[a] + baseVertex);
                        }
                    }
                }
            }
        }

        private int AddVertex(Vector3 point, Vector2 uv, Vector3 nrm, Color colour) {
            vertices.Add(point);
            uvs.Add(uv);
            norms.Add(nrm);
            colors.Add(colour);
            return vertices.Count - 1;
        }

        /// <summary>
        /// Clear runs first so old triangles never reference vertices past the new count; submesh i
        /// takes batch i's triangles and renderer material i.
        /// </summary>
        public void PushToMesh(Mesh mesh, MeshRenderer renderer) {
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.normals = norms.ToArray();
            mesh.colors = colors.ToArray();

            mesh.subMeshCount = batches.Count;
            var mats = new Material[mesh.subMeshCount];
            for (int a = 0; a < mesh.subMeshCount; a++) {
                mats[a] = batches[a].Material;
                mesh.SetTriangles(batches[a].Indices.ToArray(), a);
            }
            renderer.sharedMaterials = mats;
        }
        #endregion

        #endregion

        #region Dispose
        /// <summary>
        /// Empties the static buffers so the next Generator starts from nothing.
        /// </summary>
        public void Dispose() {
            vertices.Clear();
            uvs.Clear();
            norms.Clear();
            colors.Clear();
            batches.Clear();
        }
        #endregion
    }
    #endregion
}
