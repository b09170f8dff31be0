/*
 * Feeds a small map text through Map.ReadMapData and SetMapData, then checks the size and each
 * cell's type and data as read.
 */
using UnityEngine;
using Xunit;

public class MapReaderTests
{
	[Fact]
	public void DataDigitsBelongToTheCellBefore()
	{
		// The last line is row 0; "a3" is one cell of type 'a' with data '3'
		var text = "a3b..\r\n....\r\n\r\ng2Gc c\n";
		var map = new GameObject("m").AddComponent<Map>();
		map.SetMapData(Map.ReadMapData(new TextAsset(text)));

		// Width counts cells, not characters: "a3b.." is a3, b, ., . and the blank line adds no
		// row, so four lines give three rows.
		Assert.Equal(4, map.Width);
		Assert.Equal(3, map.Height);
		Assert.Equal('g', map.GetCell(new PointH(0, 0)).Type);
		Assert.Equal('2', map.GetCell(new PointH(0, 0)).Data);
		Assert.Equal('G', map.GetCell(new PointH(1, 0)).Type);
		Assert.Equal('\0', map.GetCell(new PointH(1, 0)).Data);
		Assert.Equal((char)1, map.GetCell(new PointH(3, 0)).Data);
		Assert.Equal('a', map.GetCell(new PointH(0, 2)).Type);
		Assert.Equal('3', map.GetCell(new PointH(0, 2)).Data);
		Assert.Equal('b', map.GetCell(new PointH(1, 2)).Type);
		Assert.Equal('.', map.GetCell(new PointH(3, 2)).Type);
		Object.DestroyImmediate(map.gameObject);
	}
}
