/*
 * Places pooled decoration objects on the world's hex cells. BeginLayout maps each cell type code
 * to the decoration types the world's keywords allow, then decorates every cell. Each cell's
 * choice, count, placement, rotation and scale come from its fixed cell random value, so a cell
 * gets the same layout each time. Cell changes and clears remove a cell's decorations with a
 * shrink animation and regenerate them, while Update plays spawn and removal animations and
 * returns finished items to their type's pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecorManager : MonoBehaviour
{
    public Decoration[] DecorationTypes;

    private DecorInstances[] decorInstances;
    /// <summary>
    /// Keys are codes from GetTypeCode, with '\0' standing for any unrevealed cell; values are
    /// indices into DecorationTypes.
    /// </summary>
    private Dictionary<char, List<int>> decorationSets = new Dictionary<char, List<int>>();

    /// <summary>
    /// The DecorationTypes entries are templates, hidden so that only the pooled copies show.
    /// </summary>
    public void Awake()
    {
        for (int i = 0; i < DecorationTypes.Length; i++)
        {
            DecorationTypes[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pools are made once and reused: every used instance is hidden at once and counts are reset
    /// before the cell layout is redone.
    /// </summary>
    public void BeginLayout(World world)
    {
        world.RequireLoad();
        if (decorInstances == null)
        {
            decorInstances = new DecorInstances[DecorationTypes.Length];
            for (int i = 0; i < decorInstances.Length; i++)
            {
                decorInstances[i] = new DecorInstances
                {
                    Items = new List<DecorInstance>()
                };
            }
        }
        for (int i = 0; i < decorInstances.Length; i++)
        {
            var decor = decorInstances[i];
            for (int j = 0; j < decor.Used; j++)
            {
                decor.Items[j].Deactivate(false);
            }
            decor.Used = 0;
        }

        decorationSets.Clear();
        for (int i = 0; i < DecorationTypes.Length; i++)
        {
            var type = DecorationTypes[i];
            // A type with no keywords fits every world; otherwise one matching keyword is enough.
            bool keywordValid = type.Keywords.Length == 0;
            for (int j = 0; j < type.Keywords.Length; j++)
            {
                if (System.Array.IndexOf(world.Keywords, type.Keywords[j]) >= 0)
                {
                    keywordValid = true;
                    break;
                }
            }
            if (keywordValid)
            {
                for (int j = 0; j < type.CellTypes.Length; j++)
                {
                    char ctype = type.CellTypes[j];
                    if (!decorationSets.ContainsKey(ctype))
                    {
                        decorationSets.Add(ctype, new List<int>());
                    }
                    var set = decorationSets[ctype];
                    set.Add(i);
                }
            }
        }

        for (int i = 0; i < world.Height; i++)
        {
            for (int j = 0; j < world.Width; j++)
            {
                var pnt = new PointH(j, i);
                GenerateCellDecor(world, pnt);
            }
        }
    }

    public void EndLayout(World world)
    {
        for (int i = 0; i < decorInstances.Length; i++)
        {
            var decor = decorInstances[i];
            for (int j = 0; j < decor.Used; j++)
            {
                var item = decor.Items[j];
                item.Deactivate(false);
                decor.Items[j] = item;
            }
            decor.Used = 0;
        }
    }

    /// <summary>
    /// Only types flagged HasDynamics are scanned, and the flag stays set while any item is
    /// mid-animation. ActiveTime holds the state: positive is when a 1 s spawn animation began,
    /// negative is minus the time a 0.3 s removal began, and 0 means no animation, whose wt reaches
    /// 1 after the first second of play.
    /// </summary>
    public void Update()
    {
        if (decorInstances == null) return;

        for (int j = 0; j < decorInstances.Length; j++)
        {
            var decor = decorInstances[j];
            if (!decor.HasDynamics) continue;

            decor.HasDynamics = false;
            for (int i = 0; i < decor.Used; i++)
            {
                var item = decor.Items[i];
                var type = DecorationTypes[item.DecorId];
                var visual = type.Visuals[item.VisualId];

                int rnd = item.Position.GetCellRandomI();

                float dt = Time.time - Mathf.Abs(item.ActiveTime);

                var tr = item.Visuals.transform;
                float wt = item.ActiveTime < 0f ? Mathf.InverseLerp(0f, 0.3f, dt) : Mathf.InverseLerp(0f, 1f, dt);
                // Recomputes the scale GenerateCellDecor chose, from the same cell random value.
                var startScl = visual.localScale * Mathf.Lerp(type.ScaleMin, type.ScaleMax, (rnd % 13) / 13f);

                if (item.ActiveTime < 0f)
                {
                    float xy = Easing.PowerIn(1f, 0f, 2f, wt);
                    tr.localScale = Vector3.Scale(startScl, new Vector3(xy, Easing.BackOut(0f, 1f, 2f, 1f - wt), xy));
                }
                else
                {
                    tr.localScale = startScl * Easing.BubbleEase(0f, 1f, 0.5f, 7f, wt);
                }

                if (wt < 1f)
                {
                    decor.HasDynamics = true;
                }
                else if (item.ActiveTime < 0f)
                {
                    // A finished removal is moved past Used so the live items stay contiguous; i--
                    // rechecks the slot that shifted down.
                    decor.Items.RemoveAt(i--);
                    decor.Used--;
                    item.Deactivate(false);
                    decor.Items.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Unrevealed cells all map to '\0', so they only get decorations that list that code.
    /// </summary>
    private char GetTypeCode(Map.Cell cell)
    {
        if (!cell.Revealed) return '\0';
        return cell.Type;
    }

    /// <summary>
    /// With animate set, items spawn at zero scale for Update to grow.
    /// </summary>
    public void GenerateCellDecor(World world, PointH pnt, bool animate = false)
    {
        pnt = world.WrapPoint(pnt);
        int seed = pnt.GetCellRandomI();

        var cell = world.GetCell_Wrap(pnt);
        List<int> decorSet = null;
        if (!decorationSets.TryGetValue(GetTypeCode(cell), out decorSet)) return;
        if (decorSet == null || decorSet.Count == 0) return;

        float chanceTotal = 0;
        for (int i = 0; i < decorSet.Count; i++)
        {
            chanceTotal += DecorationTypes[decorSet[i]].SpawnChance;
        }

        // Picks a type in proportion to SpawnChance; when the chances total less than 1, the
        // remainder is the chance of no decoration. Example: with chances 0.5 and 0.3 and seed %
        // 51 = 45, r = 0.882, minus 0.5 is 0.382, minus 0.3 is 0.082 > 0, so nothing spawns; seed
        // % 51 = 20 gives r = 0.392 and picks the first type.
        float r = (seed % 51) / 51f * Mathf.Max(1f, chanceTotal);
        int decorIndex = -1;
        for (int i = 0; i < decorSet.Count; i++)
        {
            r -= DecorationTypes[decorSet[i]].SpawnChance;
            if (r <= 0f)
            {
                decorIndex = decorSet[i];
                break;
            }
        }

        if (decorIndex == -1) return;

        var chunk = world.GetChunkAt(pnt);
        if (chunk == null)
        {
            Debug.LogError("Unable to find chunk at " + pnt);
            return;
        }

        var decor = DecorationTypes[decorIndex];
        int count = decor.CountMin;
        int extra = decor.CountMax - decor.CountMin;
        if (extra > 0)
        {
            // Example: CountMin 1 and CountMax 3 give 1 plus (seed / 3) % 3, so 1 to 3 items.
            count += (seed / 3) % (extra + 1);
        }

        var ct = world.GetCellType((char)cell);
        var pos = pnt.ToVector2().Y(ct.ModulateHeightI(seed));
        // Chooses one of three hex directions by column parity; an odd seed turns it to the
        // opposite side.
        int edgePos = (pnt.PackedX + (pnt.IsHalf ? 0 : 1)) % 3 + ((seed % 2 == 0) ? 0 : 3);
        Vector2 dir = PointH.Directions[edgePos].ToVector2();
        // per is dir turned a quarter turn, so it runs along that edge.
        Vector2 per = new Vector2(dir.y, -dir.x);
        float inset = Mathf.Lerp(decor.InsetVarianceMin, decor.InsetVarianceMax, (seed % 9) / 9f);

        switch (decor.SpawnMode)
        {
            case Decoration.SpawnModes.Edge:
                // Edge slides the point along the edge by up to half the outer radius either way.
                // Corner puts it at half the outer radius, the end of the edge.
                pos += (dir * (PointH.HexInnerRadius - inset) + per * (PointH.HexOuterRadius * ((seed % 33) / 33f - 0.5f))).Y(0);
                break;
            case Decoration.SpawnModes.Corner:
                pos += (dir * (PointH.HexInnerRadius - inset) + per * (PointH.HexOuterRadius / 2f)).Y(0);
                break;
            case Decoration.SpawnModes.Any:
                // Scatters over a square of half-width InsetVarianceMax around the cell centre.
                float xs = (seed % 32) / 32f;
                float ys = ((seed / 5) % 32) / 32f;
                float rad = decor.InsetVarianceMax;
                pos += new Vector3(Mathf.Lerp(-rad, rad, xs), 0f, Mathf.Lerp(-rad, rad, ys));
                break;
        }
        // edgePos * 60 turns the item to face its chosen edge.
        float yr = decor.AlignToEdge ? edgePos * 60f : 0f;
        yr += Mathf.Lerp(decor.RotationVarianceMin, decor.RotationVarianceMax, (seed / 3 % 32) / 32f);
        float scl = Mathf.Lerp(decor.ScaleMin, decor.ScaleMax, (seed % 13) / 13f);

        for (int i = 0; i < count; i++)
        {
            int di = Require(pnt, decorIndex, animate, chunk.transform);
            var instance = decorInstances[decorIndex].Items[di];
            var tvis = decor.Visuals[instance.VisualId];
            // The visual keeps its template's local rotation, turned by yr about the up axis.
            instance.Visuals.rotation = Quaternion.AngleAxis(yr, Vector3.up) * decor.Visuals[instance.VisualId].localRotation;
            instance.Visuals.localScale = animate ? Vector3.zero : tvis.localScale * scl;
            // The chunk is the parent, so the position is stored relative to its Min.
            instance.Visuals.localPosition = pos - chunk.Min.ToVector2().Y(0);
            if (count > 1)
            {
                // With several items, each template's local position, rotated and scaled, spreads
                // them apart; a single item stays on the spot.
                instance.Visuals.localPosition += Quaternion.AngleAxis(yr, Vector3.up) * tvis.localPosition * scl;
            }
            seed = seed >> 1;
        }
    }

    /// <summary>
    /// A cell has only one decoration type, so the outer loop stops after the first type with a
    /// live item here. From that item on, the run of consecutive items on this point is marked for
    /// animated removal. If none is found, j equals Used and nothing changes.
    /// </summary>
    public void ClearDecorations(World world, PointH pnt)
    {
        pnt = world.WrapPoint(pnt);
        var cell = world.GetCell_Wrap(pnt);
        List<int> decorSet = null;
        if (decorationSets.TryGetValue(GetTypeCode(cell), out decorSet))
        {
            for (int i = 0; i < decorSet.Count; i++)
            {
                int decorIndex = decorSet[i];
                var decor = decorInstances[decorIndex];
                int j = 0;
                for (; j < decor.Used; j++)
                {
                    // Items already being removed are passed over.
                    if (decor.Items[j].Position == pnt && decor.Items[j].ActiveTime >= 0f)
                    {
                        i = decorSet.Count;
                        break;
                    }
                }
                for (; j < decor.Used; j++)
                {
                    var di = decor.Items[j];
                    if (di.Position != pnt) break;
                    di.Deactivate(true);
                    // DecorInstance is a struct, so the changed copy must be written back.
                    decor.Items[j] = di;
                    decor.HasDynamics = true;
                }
            }
        }
    }

    /// <summary>
    /// Works like ClearDecorations, but keeps the decorations when the new cell type also allows
    /// their type. GenerateCellDecor reads the cell from world, so world must already hold newCell.
    /// New decoration animates in only where the old cell was revealed.
    /// </summary>
    public void NotifyCellChanged(World world, PointH pnt, Map.Cell oldCell, Map.Cell newCell)
    {
        pnt = world.WrapPoint(pnt);
        List<int> decorSet = null;
        if (decorationSets.TryGetValue(GetTypeCode(oldCell), out decorSet))
        {
            for (int i = 0; i < decorSet.Count; i++)
            {
                int decorIndex = decorSet[i];
                var decor = DecorationTypes[decorIndex];
                var decorInfo = decorInstances[decorIndex];
                int j = 0;
                for (; j < decorInfo.Used; j++)
                {
                    // Items already being removed are passed over.
                    if (decorInfo.Items[j].Position == pnt && decorInfo.Items[j].ActiveTime >= 0f)
                    {
                        if (System.Array.IndexOf(decor.CellTypes, GetTypeCode(newCell)) >= 0)
                        {
                            return;
                        }
                        i = decorSet.Count;
                        break;
                    }
                }
                for (; j < decorInfo.Used; j++)
                {
                    var di = decorInfo.Items[j];
                    if (di.Position != pnt) break;
                    di.Deactivate(true);
                    decorInfo.Items[j] = di;
                    decorInfo.HasDynamics = true;
                }
            }
        }
        GenerateCellDecor(world, pnt, oldCell.Revealed);
    }

    /// <summary>
    /// Hands out the slot at Used, growing the pool when it is full. New copies cycle through the
    /// type's visuals by pool size, so a slot keeps its visual variant. Setting HasDynamics makes
    /// Update animate or settle the item.
    /// </summary>
    private int Require(PointH pnt, int decorId, bool animate = false, Transform parent = null)
    {
        var decorInfo = decorInstances[decorId];
        if (decorInfo.Used >= decorInfo.Items.Count)
        {
            var visuals = DecorationTypes[decorId].Visuals;
            int vi = decorInfo.Items.Count % visuals.Length;
            decorInfo.Items.Add(new DecorInstance
            {
                Visuals = visuals[vi].Instantiate(transform, false, false),
                DecorId = decorId,
                VisualId = vi,
            });
        }
        var instance = decorInfo.Items[decorInfo.Used];
        instance.Visuals.gameObject.SetActive(false);
        instance.Position = pnt;
        instance.Visuals.SetParent(parent, false);
        instance.Activate(animate);
        int item = decorInfo.Used;
        decorInfo.Items[item] = instance;
        decorInfo.Used++;
        decorInfo.HasDynamics = true;
        return item;
    }

    private struct DecorInstance
    {
        public PointH Position;
        public Transform Visuals;
        public int DecorId;
        public int VisualId;
        public float ActiveTime;

        public void Deactivate(bool animate)
        {
            if (animate)
            {
                // The extra 0.0001 keeps the value negative even at time zero, so it still reads
                // as removing.
                ActiveTime = -Time.time - 0.0001f;
            }
            else
            {
                // Without animation the visual is hidden at once and ActiveTime is left unchanged.
                Visuals.gameObject.SetActive(false);
            }
        }

        public void Activate(bool animate)
        {
            Visuals.gameObject.SetActive(true);
            ActiveTime = animate ? Time.time : 0f;
        }
    }

    /// <summary>
    /// Items before Used are live; those after it are hidden pooled copies waiting for Require.
    /// </summary>
    private class DecorInstances
    {
        public bool HasDynamics;
        public List<DecorInstance> Items;
        public int Used;
    }
}
