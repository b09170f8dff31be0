/*
 * Plays short melt effects for cells. Melt spawns a copy of a revealed cell's mesh at the cell's
 * height and rotation and switches its materials to an alpha-blended melt variant. Update destroys
 * each copy and its materials two seconds after its start. Starts are staggered so each melt
 * begins at least 0.1 seconds after the latest one queued.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridChunkMelt : MonoBehaviour
{
    struct MeltInstance {
        public float BeginTime;
        public MeshRenderer Visuals;
    }
    private List<MeltInstance> instances = new List<MeltInstance>();

    public void Melt(Map map, PointH pos, Map.Cell cell) {
        if (!cell.Revealed) { return; }
        var cellType = map.GetCellType(cell);
        // Same per-cell seed as GridChunk, so the copy matches the mesh drawn there.
        int seed = pos.GetCellRandomI();

        var selectedMesh = cellType.ModulateSelectI(seed);
        var instance = selectedMesh.Instantiate<MeshRenderer>(transform, true);
        instance.SetLayer(gameObject.layer);

        // Small offset up and along -z from the cell's own surface.
        instance.transform.position = pos.ToVector2().Y(cellType.ModulateHeightI(seed)) + new Vector3(0, 0.01f, -0.01f);
        instance.transform.rotation = cellType.ModulateRotationI(seed) * instance.transform.rotation;

        MeltInstance meltInst = new MeltInstance ();
        meltInst.BeginTime = Time.timeSinceLevelLoad;
        meltInst.Visuals = instance;

        // E.g. three melts requested in one frame at time 5 start at 5, 5.1 and 5.2.
        for (int a = 0; a < instances.Count; a++) {
            meltInst.BeginTime = Mathf.Max (meltInst.BeginTime, instances [a].BeginTime + 0.1f);
        }

        // materials returns per-renderer copies, so these changes leave the shared materials
        // alone.
        foreach (var mtl in instance.materials) {
            mtl.EnableKeyword ("ENABLE_MELT");
            mtl.EnableKeyword ("ENABLE_GENGPOS");
            mtl.DisableKeyword ("ENABLE_VCOLOR");
            mtl.SetFloat ("_MeltTime", meltInst.BeginTime);
            mtl.SetFloat ("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mtl.SetFloat ("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Draws one queue step after the source material.
            mtl.renderQueue++;
        }

        instances.Add(meltInst);
    }

    public void Clear() {
        for (int a = 0; a < instances.Count; a++) {
            // The material copies made in Melt go with the copy.
            foreach (var mtl in instances[a].Visuals.materials) { Destroy(mtl); }
            Destroy(instances[a].Visuals.gameObject);
        }
        instances.Clear();
    }

    public void Update() {
        for (int a = 0; a < instances.Count; a++) {
            var inst = instances[a];

            var lifetime = Time.timeSinceLevelLoad - inst.BeginTime;
            // Lifetime counts from the staggered start, so a queued melt waits before its two
            // seconds begin.
            if (lifetime > 2) {
                foreach (var mtl in inst.Visuals.materials) { Destroy(mtl); }
                Destroy(inst.Visuals.gameObject);
                // a-- keeps the loop from skipping the entry that moves into the removed slot.
                instances.RemoveAt(a--);
            }
        }
    }
}
