/*
 * Checks the hex grid's offset-row coordinates: each cell's six neighbours, distance, the area
 * iterator, wrapping across the map's edges, and round trips between cells and world points.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PointHTests
{
	/// <summary>
	/// Collects the packed coordinates one step away along each of PointH.Directions; as a set,
	/// their order does not matter.
	/// </summary>
	static HashSet<(int, int)> Neighbours(int x, int y)
	{
		var p = new PointH(x, y);
		return new HashSet<(int, int)>(PointH.Directions.Select(d => ((p + d).PackedX, (p + d).PackedY)));
	}

	[Fact]
	public void NeighboursFollowOffsetRows()
	{
		// Odd rows sit half a cell right, so an even row reaches x-1..x above and below, an odd row x..x+1
		Assert.Equal(new HashSet<(int, int)> { (1, 2), (3, 2), (1, 1), (2, 1), (1, 3), (2, 3) }, Neighbours(2, 2));
		Assert.Equal(new HashSet<(int, int)> { (1, 3), (3, 3), (2, 2), (3, 2), (2, 4), (3, 4) }, Neighbours(2, 3));

		var c = new PointH(2, 3);
		foreach (var d in PointH.Directions)
		{
			Assert.Equal(1, PointH.Distance(c, c + d));
			// Every neighbour's centre lies HexHSize away, to four decimals, so all six steps have
			// the same length.
			Assert.Equal(PointH.HexHSize, ((c + d).ToVector2() - c.ToVector2()).magnitude, 4);
		}
	}

	[Fact]
	public void DistanceAndAreaIterator()
	{
		Assert.Equal(3, PointH.Distance(new PointH(0, 0), new PointH(3, 0)));
		Assert.Equal(2, PointH.Distance(new PointH(0, 0), new PointH(1, 2)));
		Assert.Equal(3, PointH.Distance(new PointH(0, 0), new PointH(-2, -3)));

		var centre = new PointH(4, 5);
		var seen = new HashSet<PointH>();
		var it = new HexAreaIterator(centre, 2);
		while (it.IsValid)
		{
			Assert.True(PointH.Distance(centre, it.Get()) <= 2);
			seen.Add(it.Get());
			it.Next();
		}
		// A radius-2 area holds 1 + 6 + 12 = 19 distinct cells, all within distance 2.
		Assert.Equal(19, seen.Count);
	}

	[Fact]
	public void WrapKeepsNeighboursAcrossTheSeams()
	{
		var map = new GameObject("m").AddComponent<Map>();
		map.Width = 6;
		map.Height = 4;

		// On a 6 by 4 map, direction 2 from 0,0 leaves both edges and wraps to the opposite
		// corner, 5,3.
		Assert.Equal(new PointH(5, 3), map.WrapPoint(new PointH(0, 0) + PointH.Directions[2]));
		for (int y = 0; y < map.Height; y++)
		{
			for (int x = 0; x < map.Width; x++)
			{
				var c = new PointH(x, y);
				for (int d = 0; d < 6; d++)
				{
					var n = map.WrapPoint(c + PointH.Directions[d]);
					Assert.True(map.IsInBounds(n));
					// Direction (d + 3) % 6 is the opposite of d, so stepping back from a wrapped
					// neighbour must return to c.
					Assert.Equal(c, map.WrapPoint(n + PointH.Directions[(d + 3) % 6]));
				}
			}
		}
		Object.DestroyImmediate(map.gameObject);
	}

	[Fact]
	public void WorldPointRoundTrip()
	{
		for (int y = -3; y < 4; y++)
		{
			for (int x = -3; x < 4; x++)
			{
				var c = new PointH(x, y);
				Vector2 v = c.ToVector2();
				Assert.Equal(c, new PointH(v));
				for (int d = 0; d < 6; d++)
				{
					Vector2 dir = PointH.DirectionV[d].normalized;
					// A point 0.9 of the inner radius out stays in the cell; 1.1 crosses into the
					// neighbour that way.
					Assert.Equal(c, new PointH(v + dir * PointH.HexInnerRadius * 0.9f));
					Assert.Equal(c + PointH.Directions[d], new PointH(v + dir * PointH.HexInnerRadius * 1.1f));
				}
			}
		}
	}
}
