/*
 * Gathers registered scar instances into one quad each, grouped by texture, and renders them in
 * one of two modes. Baked mode draws the quads with GL into a 256x256 render texture published as
 * the global _ScarTex, and _ScarTex_ST maps world XZ over the render area into it. Mesh mode fills
 * a dynamic mesh with one submesh per texture; ScarRenderer shows it when set, and LateUpdate
 * draws it otherwise. Nothing appears until UpdateRender runs after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI = UnityEngine.UI;

public class ScarMap : MonoBehaviour
{
    public MeshRenderer Ground;
    public Rect Area = new Rect(-10, -10, 20, 20);
    public Modes Mode = Modes.Baked;
    public Material ScarMaterial;
    public MeshRenderer ScarRenderer;

    List<ScarInstance> scars = new List<ScarInstance>();
    ScarVertices scarVertices;
    int scarDirtyFrame = 0;
    bool requireFullUpdate;
    int vcolorHash;

    public static readonly Vector3[] _quadVertices = { 0.5f * new Vector3(1, 0, -1), 0.5f * new Vector3(-1, 0, -1), 0.5f * new Vector3(-1, 0, 1), 0.5f * new Vector3(1, 0, 1) };
    public static readonly Vector2[] _quadTex = { new Vector2(1, 0), new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1) };
    public static readonly int[] _quadIndices = { 0, 1, 2, 0, 2, 3 };

    public RenderTexture scarTexture;

    public void OnEnable() {
        SetProperties();
    }

    public void LateUpdate() {
        if(Mode == Modes.Mesh && ScarRenderer == null && scarVertices != null) {
            int layer = 0;
            for(int i = 0; i < scarVertices.Batches.Count; i++) {
                var batch = scarVertices.Batches[i];
                if(!batch.HasData) continue;
                // The variable called layer is passed as the submesh index. It counts only batches
                // with data, which matches the order in which UpdateRender assigns submeshes.
                Graphics.DrawMesh(scarVertices.Mesh, Matrix4x4.identity, batch.Material, 0, null, layer++);
            }
        }
    }
    public void Register(ScarInstance instance, bool enable) {
        if(enable) scars.Add(instance);
        else scars.Remove(instance);
        NotifyDirty();
        // Any add or remove forces a full mesh rebuild on the next UpdateRender, since submesh
        // counts and indices may change.
        requireFullUpdate = true;
    }

    [Serializable]
    class ScarVertices {
        public Vector3[] Vertices;
        public Vector2[] TexCoords;
        public Color[] Colors;
        public Material[] Materials;
        public Mesh Mesh;
        public List<Batch> Batches = new List<Batch>();

        public class Batch {
            public Material Material;
            public Texture2D Texture;
            public List<int> Indices = new List<int>();
            public bool HasData { get { return Indices.Count > 0; } }
        }
        /// <summary>
        /// Empties every batch's indices but keeps the batches. Arrays are reallocated only when
        /// the scar count changes, and true tells the caller to refill texture coordinates and
        /// rebuild fully.
        /// </summary>
        public bool Begin(int scarCount) {
            for(int i = 0; i < Batches.Count; i++) {
                Batches[i].Indices.Clear();
            }
            if(Vertices == null || Vertices.Length != scarCount * 4) {
                Vertices = new Vector3[scarCount * 4];
                TexCoords = new Vector2[Vertices.Length];
                Colors = new Color[Vertices.Length];
                return true;
            } else return false;
        }

        /// <summary>
        /// Matches by texture reference with a linear search. A new texture gets a copy of the
        /// reference material with that texture set as _MainTex.
        /// </summary>
        public Batch RequireBatch(Texture2D texture, Material refMaterial) {
            for(int i = 0; i < Batches.Count; i++) {
                if(Batches[i].Texture == texture) return Batches[i];
            }
            refMaterial = new Material(refMaterial);
            refMaterial.SetTexture("_MainTex", texture);
            Batches.Add(new Batch() { Texture = texture, Material = refMaterial });
            return Batches.Last();
        }
    }

    public void SetMode(Modes mode) {
        Mode = mode;
        if(Ground != null) {
            Ground.material.SetTexture("_ScarTex", Mode == Modes.Baked ? scarTexture : null);
        }
        scarDirtyFrame = int.MinValue;
    }

    public Rect GetWorldArea() {
        var area = Area;
        area.position += transform.position.XZ();
        return area;
    }

    public enum Modes { None, Baked, Mesh }
    public void UpdateRender() {
        if(Camera.main == null) return;
        // Starts from an inverted rectangle (xMin 1000, xMax -1000) and expands it to include the
        // XZ points ProjectTo gives for rays through the four viewport corners.
        Area = new Rect(1000, 1000, -2000, -2000);
        for(int y = 0; y < 2; y++) for(int x = 0; x < 2; x++) {
            var p0 = Camera.main.ViewportPointToRay(new Vector3(x, y));
            var v3 = p0.ProjectTo(Vector3.up);
            Area = Area.ExpandToInclude(v3.XZ());
        }
        UpdateRender(Area);
    }
    public void UpdateRender(Rect area) {
        Area = area;
        if(scarVertices == null) {
            scarVertices = new ScarVertices();
        }

        if(Mode == Modes.Baked && scarTexture == null) {
            scarTexture = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
            scarDirtyFrame = int.MinValue;
            SetProperties();
        }

        var worldToLocal = Matrix4x4.identity;

        // For an area at (-10, -10) sized 20x20, _ScarTex_ST is (0.05, 0.05, 0.5, 0.5), so world x
        // = -10 maps to -0.5 + 0.5 = 0 and x = 10 maps to 1.
        if(Mode == Modes.Baked) {
            // Bake to texture
            Shader.SetGlobalVector("_ScarTex_ST", new Vector4(1 / area.width, 1 / area.height, -area.x / area.width, -area.y / area.height));
            if(Mode == Modes.Baked) {
                // Rotating -90 degrees about X sends world Z to Y, and the translation moves the
                // area's minimum corner to the origin. World point (x, z) thus lands at (x - xMin,
                // z - yMin) in LoadPixelMatrix space.
                worldToLocal = Matrix4x4.TRS(new Vector3(-area.xMin, -area.yMin, 0), Quaternion.AngleAxis(-90, Vector3.right), Vector3.one) * transform.worldToLocalMatrix;
                scarTexture.DiscardContents();
                RenderTexture.active = scarTexture;
                GL.PushMatrix();
                GL.LoadIdentity();
                GL.LoadPixelMatrix(0, area.width, 0, area.height);
                GL.Clear(false, true, Color.clear);
            }
        }

        var updated = scarVertices.Begin(scars.Count);
        if(updated) {
            for(int i = 0; i < scars.Count; i++) {
                int vi = i * 4;
                for(int j = 0; j < _quadVertices.Length; j++) scarVertices.TexCoords[vi + j] = _quadTex[j];
            }
            requireFullUpdate = true;
        }

        int hash = 0;
        for(int i = 0; i < scars.Count; i++) {
            var scar = scars[i];

            var objectToWorld = scar.transform.localToWorldMatrix;
            // Without PreserveHeight the matrix's vertical translation is zeroed, dropping the
            // scar's height offset.
            if(!scar.PreserveHeight) objectToWorld.m13 = 0;

            int vi = i * 4;
            int ti = i * 6;

            // Each scar adds six indices to its texture's batch: triangles (vi, vi+1, vi+2) and
            // (vi, vi+2, vi+3).
            var batch = scarVertices.RequireBatch(scar.Texture, ScarMaterial);

            // Set triangles
            for(int j = 0; j < _quadIndices.Length; j++) batch.Indices.Add(vi + _quadIndices[j]);

            // Set verts
            for(int j = 0; j < _quadVertices.Length; j++) {
                // Adding 0.5 turns a unit-quad corner into a 0–1 point, so (0.5, 0, -0.5) becomes
                // (1, 0). scar.Size.Lerp then places it in the scar's rectangle before the world
                // transform.
                var quadVertex = scar.Size.Lerp((_quadVertices[j] + new Vector3(0.5f, 0, 0.5f)).XZ()).Y(0);
                scarVertices.Vertices[vi + j] = objectToWorld.MultiplyPoint3x4(quadVertex);
                scarVertices.Colors[vi + j] = scar.Color;
            }
            // The summed colour hash lets the mesh path skip re-uploading colours when none
            // changed.
            hash += scar.Color.GetHashCode();
        }

        if(Mode == Modes.Baked) {
            // Bake to texture
            for(int bi = 0; bi < scarVertices.Batches.Count; bi++) {
                var batch = scarVertices.Batches[bi];
                if(!batch.HasData) continue;
                batch.Material.SetPass(0);
                GL.Begin(GL.QUADS);
                // Steps six indices at a time and takes the first, which is the quad's base
                // vertex, then emits its four vertices in order as one GL quad.
                for(int ii = 0; ii < batch.Indices.Count; ii += 6) {
                    int i = batch.Indices[ii];
                    GL.Color(scarVertices.Colors[i]);
                    for(int j = 0; j < 4; j++) {
                        GL.TexCoord(scarVertices.TexCoords[i + j]);
                        GL.Vertex(worldToLocal.MultiplyPoint3x4(scarVertices.Vertices[i + j]));
                    }
                }
                GL.End();
            }
        } else {
            if(scarVertices.Mesh == null) {
                scarVertices.Mesh = new Mesh() { name = "Terrain Scars" };
                scarVertices.Mesh.MarkDynamic();
                if(ScarRenderer != null) ScarRenderer.GetComponent<MeshFilter>().sharedMesh = scarVertices.Mesh;
            }
            var mesh = scarVertices.Mesh;
            if(requireFullUpdate) {
                // Clearing first lets the vertex array shrink without the old triangles referring
                // past its end.
                mesh.Clear();
                mesh.vertices = scarVertices.Vertices;
                mesh.uv = scarVertices.TexCoords;
            } else {
                mesh.vertices = scarVertices.Vertices;
            }
            if(vcolorHash != hash || requireFullUpdate) {
                mesh.colors = scarVertices.Colors;
                vcolorHash = hash;
            }
            if(requireFullUpdate) {
                int subMeshCount = 0;
                for(int bi = 0; bi < scarVertices.Batches.Count; bi++) {
                    if(scarVertices.Batches[bi].HasData) subMeshCount++;
                }
                mesh.subMeshCount = subMeshCount;
                int subMeshIndex = 0;
                for(int bi = 0; bi < scarVertices.Batches.Count; bi++) {
                    if(!scarVertices.Batches[bi].HasData) continue;
                    mesh.SetTriangles(scarVertices.Batches[bi].Indices.ToArray(), subMeshIndex++);
                }
                mesh.bounds = new Bounds(Vector3.zero, new Vector3(100, 1, 100));
                if(ScarRenderer != null) {
                    var materials = ScarRenderer.sharedMaterials;
                    // The renderer's material array is reused only when its length equals the
                    // submesh count. Each non-empty batch's material is placed in submesh order.
                    if(materials == null || materials.Length != subMeshIndex) materials = new Material[subMeshIndex];
                    int mi = 0;
                    for(int bi = 0; bi < scarVertices.Batches.Count; bi++) {
                        var batch = scarVertices.Batches[bi];
                        if(!batch.HasData) continue;
                        materials[mi] = batch.Material;
                        mi++;
                    }
                    ScarRenderer.sharedMaterials = materials;
                }
                requireFullUpdate = false;
            }
        }
        if(Mode == Modes.Baked) {
            GL.PopMatrix();
            RenderTexture.active = null;
        }
        // NotifyDirty lowers scarDirtyFrame to the current frame, SetMode and a new texture set it
        // to int.MinValue, and a finished update sets it to int.MaxValue.
        scarDirtyFrame = int.MaxValue;
    }

    /// <summary>
    /// Publishes the scar texture globally and enables the ENABLE_SCARS keyword only in Baked mode.
    /// </summary>
    [ContextMenu("Set Properties")]
    void SetProperties() {
        Shader.SetGlobalTexture("_ScarTex", scarTexture);
        if(Mode == Modes.Baked) {
            Shader.EnableKeyword("ENABLE_SCARS");
        } else {
            Shader.DisableKeyword("ENABLE_SCARS");
        }
    }

    [ContextMenu("Mark Dirty")]
    public void NotifyDirty() {
        scarDirtyFrame = Mathf.Min(scarDirtyFrame, Time.frameCount);
    }

    public void OnDrawGizmosSelected() {
        var area = Area;
        area.position += transform.position.XZ();
        Gizmos.DrawWireCube(area.center.Y(0), area.size.Y(0.1f));
    }
}
