/*
 * Builds a random grid of water ('.') and land ('D') cells by hill climbing. GenerateRandom starts
 * from a coin-flip layout, then repeatedly mutates a copy and keeps it whenever Score does not get
 * worse. Score works from the stats that GenerateStats returns. GenerateStats labels connected
 * regions of like cells in the shared _regionIds array, then counts land and water regions, their
 * sizes and the land–water edges. The finished layout is written to DataStr as text and handed to
 * Map.LoadMap.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class WorldGenerator : MonoBehaviour
{
    public Map Map;
    public Map.Cell[,] Data;
    [Multiline]
    public string DataStr;

    /// <summary>
    /// Number of mutate-and-compare rounds in GenerateRandom; each round calls GenerateStats twice.
    /// </summary>
    public int GenerationIterations = 300;

    [Header("Generation parameters")]
    public int Width = 8;
    public int Height = 8;

    public int IslandCount = 1;
    public int OceanCount = 1;

    public float IslandCountImportance = 100;
    public float OceanCountImportance = 10;

    public float IslandSizeConsistencyImportance = 1;
    public float OceanSizeConsistencyImportance = 1;

    [Range(0, 1)]
    public float LandCoverage = 0.6f;

    public float LandCoverageImportance = 1;

    public float Perimeter = 50;
    public float PerimeterImportance = 0.5f;

    /// <summary>
    /// -1 draws a fresh seed from Unity's generator; any other value makes the same parameters give
    /// the same layout.
    /// </summary>
    public int Seed = -1;

    /// <summary>
    /// Region id per cell, reused by every GenerateStats call; its 32 by 32 size bounds Width and
    /// Height.
    /// </summary>
    private static readonly int[,] _regionIds = new int[32, 32];

    /// <summary>
    /// Measurements of one layout that Score compares with the targets; any cell whose Type is not
    /// '.' counts as land.
    /// </summary>
    public struct WorldStats
    {
        public int LandIslands;
        public int WaterIslands;

        /// <summary>
        /// Count of (land cell, direction) pairs whose neighbour is water, so one land cell can add
        /// several.
        /// </summary>
        public int Perimeter;

        public Range LandSize;
        public Range WaterSize;

        public struct Range
        {
            public int Min;
            public int Total;
            public int Max;
            public int Count;
            public int Difference
            {
                get
                {
                    // A type with no region has no spread.
                    return this.Count == 0 ? 0 : this.Max - this.Min;
                }
            }
        }
    }

    private struct IDData
    {
        public int Id;
        public char Type;
        public int Count;
    }

    /// <summary>
    /// Lower is better; each term is a weighted distance from a target. Example: on an 8 by 8 grid
    /// with 32 land cells, coverage is 32/64 = 0.5, so against 0.6 that term adds 0.1 * 100 *
    /// LandCoverageImportance = 10.
    /// </summary>
    private float Score(WorldStats stats)
    {
        return Mathf.Abs(stats.LandIslands - this.IslandCount) * this.IslandCountImportance
             + Mathf.Abs(stats.WaterIslands - this.OceanCount) * this.OceanCountImportance

             + Mathf.Abs(stats.Perimeter - this.Perimeter) * this.PerimeterImportance

             + stats.WaterSize.Difference * this.OceanSizeConsistencyImportance
             + stats.LandSize.Difference * this.IslandSizeConsistencyImportance

             + Mathf.Abs((float)stats.LandSize.Total / this.Width / this.Height - this.LandCoverage) * 100 * this.LandCoverageImportance;
    }

    [ContextMenu("Generate Random")]
    public void GenerateRandom()
    {
        int seed = this.Seed;
        if (seed == -1)
            seed = UnityEngine.Random.Range(0, 32767);
        System.Random random = new System.Random(seed);

        this.Data = new Map.Cell[this.Width, this.Height];
        for (int y = 0; y < this.Height; ++y)
            for (int x = 0; x < this.Width; ++x)
                this.Data[x, y] = new Map.Cell(random.Next(0, 2) == 0 ? '.' : 'D', false);

        // Each round overwrites five random cells of a copy, and the same cell can be hit twice.
        // The copy is kept when its score is no higher, so ties let the layout drift.
        for (int i = 0; i < this.GenerationIterations; ++i)
        {
            WorldStats cstats = this.GenerateStats(this.Data);

            Map.Cell[,] ndata = (Map.Cell[,])this.Data.Clone();

            for (int t = 0; t < 5; ++t)
                ndata[random.Next(0, this.Width), random.Next(0, this.Height)] = new Map.Cell(random.Next(0, 2) == 0 ? '.' : 'D', false);

            WorldStats nstats = this.GenerateStats(ndata);

            if (this.Score(nstats) <= this.Score(cstats))
                this.Data = ndata;
        }

        // This also refills _regionIds with this layout's region ids, which the log string below
        // reads.
        WorldStats stats = this.GenerateStats(this.Data);

        this.DataStr = string.Empty;
        string str = string.Empty;
        // Rows go from the top y down, and odd rows are indented by one space to give an
        // offset-row picture; the logged str also tags each cell with its region id.
        for (int y = this.Height - 1; y >= 0; --y)
        {
            if (y % 2 == 1)
                this.DataStr += " ";
            for (int x = 0; x < this.Width; ++x)
            {
                str += string.Empty + this.Data[x, y].Type + _regionIds[x, y] + " ";
                this.DataStr += this.Data[x, y].Type + " ";
            }
            str += '\n';
            this.DataStr += '\n';
        }
        Debug.Log("Seed: " + seed + "\nWater: " + stats.WaterIslands + " Land: " + stats.LandIslands + " Perimeter: " + stats.Perimeter + "\n" + str);


        if (this.Map != null)
            this.Map.LoadMap(this.Data);
    }

    private static readonly PointH[] _directionsTL = new PointH[] { new PointH(-1, 0), new PointH(-1, -1), new PointH(0, -1), };
    private static readonly PointH[] _directionsTLR = new PointH[] { new PointH(-1, 0), new PointH(-1, -1), new PointH(0, -1), new PointH(1, 0), };
    private static readonly PointH[] _directionsTLB = new PointH[] { new PointH(0, 1), new PointH(-1, 1), new PointH(-1, 0), new PointH(-1, -1), new PointH(0, -1), new PointH(1, 0), };
    private static readonly PointH[] _directionsTLBR = PointH.Directions;
    private static readonly List<IDData> _idData = new List<IDData>();



    /// <summary>
    /// Labels regions in one row-major pass. Each cell joins any already-labelled same-type
    /// neighbour in PointH.Directions through AttemptJoin, and gets a new id if none matched.
    /// Merges leave ids non-contiguous, so the tallies use a list searched by id.
    /// </summary>
    private WorldStats GenerateStats(Map.Cell[,] data)
    {
        int width = data.GetLength(0);
        int height = data.GetLength(1);
        int[,] ids = _regionIds;
        int effectiveId = 0;

        for (int y = 0; y < height; ++y)
            for (int x = 0; x < width; ++x)
                ids[x, y] = -1;

        for (int y = 0; y < height; ++y)
            for (int x = 0; x < width; ++x)
            {
                PointH pos = new PointH(x, y);
                PointH[] val = _directionsTLBR;
                for (int i = 0; i < val.Length; ++i)
                {
                    PointH n = pos + val[i];

                    // Only the high edges wrap in this pass; a neighbour off the low edges is
                    // skipped.
                    if (n.PackedX >= width)
                        n.PackedX -= width;
                    if (n.PackedY >= height)
                        n.PackedY -= height;

                    if (n.PackedX >= 0 && n.PackedY >= 0)
                        this.AttemptJoin(data, ids, n, pos);
                }

                if (ids[pos.PackedX, pos.PackedY] == -1)
                    ids[pos.PackedX, pos.PackedY] = effectiveId++;
            }
        
        WorldStats stats = new WorldStats();

        List<IDData> idData = _idData;
        for (int y = 0; y < height; ++y)
            for (int x = 0; x < width; ++x)
            {
                if (data[x, y].Type != '.')
                {
                    // Unlike the labelling pass, perimeter neighbours wrap on both edges.
                    for (int i = 0; i < PointH.Directions.Length; ++i)
                    {
                        PointH tpos = new PointH(x, y) + PointH.Directions[i];
                        if (tpos.PackedX < 0)
                            tpos.PackedX += width;
                        else if (tpos.PackedX >= width)
                            tpos.PackedX -= width;
                        if (tpos.PackedY < 0)
                            tpos.PackedY += height;
                        else if (tpos.PackedY >= height)
                            tpos.PackedY -= height;
                        if (data[tpos.PackedX, tpos.PackedY].Type == '.')
                            stats.Perimeter++;
                    }
                }

                // The search runs from the end, where the newest region sits; ci stays -1 when the
                // id is new.
                int ci = idData.Count - 1;
                for (; ci >= 0; --ci)
                    if (idData[ci].Id == ids[x, y])
                        break;

                // The first cell seen with an id adds its region to the island count for its type.
                if (ci < 0)
                {
                    idData.Add(new IDData() { Id = ids[x, y], Type = data[x, y].Type, Count = 1 });
                    if (data[x, y].Type == '.')
                        stats.WaterIslands++;
                    else
                        stats.LandIslands++;
                }
                else
                {
                    var val = idData[ci];
                    ++val.Count;
                    idData[ci] = val;
                }
            }

        // Min starts at int.MaxValue so the first region size replaces it; a type with no region
        // keeps it, and Difference then gives 0.
        stats.LandSize = new WorldStats.Range() { Min = int.MaxValue };
        stats.WaterSize = new WorldStats.Range() { Min = int.MaxValue };
        for (int i = 0; i < idData.Count; ++i)
        {
            int size = idData[i].Count;
            // Range is a struct, so cr is a copy that must be written back below.
            WorldStats.Range cr = idData[i].Type == '.' ? stats.WaterSize : stats.LandSize;

            cr.Min = Mathf.Min(cr.Min, size);
            cr.Max = Mathf.Max(cr.Max, size);
            cr.Total += size;
            cr.Count++;
            if (idData[i].Type == '.')
                stats.WaterSize = cr;
            else
                stats.LandSize = cr;
        }

        // The list is static and shared, so it is emptied before the next call.
        idData.Clear();
        return stats;
    }

    /// <summary>
    /// Gives dst the id of a same-typed, already-labelled src. If dst already had an id, each
    /// earlier-scanned cell with that old id is relabelled, so the two regions merge. Only cells
    /// before dst are scanned, because later ones are still -1. Example: a cell took id 4, then
    /// touches a neighbour with id 2; every earlier 4 becomes 2.
    /// </summary>
    private void AttemptJoin(Map.Cell[,] data, int[,] ids, PointH src, PointH dst)
    {
        if (data[src.PackedX, src.PackedY].Type == data[dst.PackedX, dst.PackedY].Type)
        {
            int id = ids[src.PackedX, src.PackedY];
            if (id == -1)
                return;
            int orgId = ids[dst.PackedX, dst.PackedY];
            if (orgId != -1)
            {
                int width = data.GetLength(0);
                for (int y = 0; y <= dst.PackedY; ++y)
                    for (int x = 0, c = y == dst.PackedY ? dst.PackedX : width; x < c; ++x)
                        if (ids[x, y] == orgId)
                            ids[x, y] = id;
            }
            ids[dst.PackedX, dst.PackedY] = id;
        }
    }
}
