/*
 * Writes values with SerialWriter into a memory stream and reads them back with SerialReader in
 * the same order, checking null and full-range strings, the low-quality forms of dates, time spans
 * and vectors, and a read past a cut stream's end.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SerializerTests
{
	/// <summary>
	/// Reads from a copy of the written bytes, so the reader starts at position 0.
	/// </summary>
	static SerialReader Reader(MemoryStream written)
	{
		return new SerialReader(new MemoryStream(written.ToArray()));
	}

	[Fact]
	public void StringsKeepNullAndEveryChar0To255()
	{
		var chars = new char[256];
		for (int c = 0; c < 256; c++)
			chars[c] = (char)c;
		string all = new string(chars);
		string none = null;
		var ms = new MemoryStream();
		var w = new SerialWriter(ms);
		// Writing a null string returns false; the entry still takes space, as the read of b
		// afterwards shows.
		Assert.False(w.Serialize(ref none));
		w.Serialize(ref all);
		w.Flush();

		var r = Reader(ms);
		string a = "x", b = null;
		// The entry written as null reads back as true and overwrites "x" with null.
		Assert.True(r.Serialize(ref a));
		r.Serialize(ref b);
		Assert.Null(a);
		Assert.Equal(all, b);
	}

	[Fact]
	public void LowQualityTruncatesAndKeepsEdgeValues()
	{
		var date = new DateTime(2026, 12, 13, 20, 30, 15, 999, DateTimeKind.Utc);
		var min = DateTime.MinValue;
		var time = TimeSpan.FromSeconds(59.99);
		var zero = TimeSpan.Zero;
		var focus = new Vector2(123.456f, -0.3333f);
		var origin = new Vector2(0, 0);
		var ms = new MemoryStream();
		var w = new SerialWriter(ms);
		w.SerializeLQ(ref date);
		w.SerializeLQ(ref min);
		w.SerializeLQ(ref time);
		w.SerializeLQ(ref zero);
		w.SerializeLQ(ref focus);
		w.SerializeLQ(ref origin);
		w.Flush();
		// The low-quality write leaves the caller's values untouched; only the stored form is
		// reduced.
		Assert.Equal(999, date.Millisecond);
		Assert.Equal(123.456f, focus.x);
		// Six values in fewer than 48 bytes, under eight bytes each on average.
		Assert.True(ms.Length < 8 + 8 + 8 + 8 + 8 + 8);

		var r = Reader(ms);
		// Each target starts at another value so the read is seen to overwrite it.
		DateTime date2 = default, min2 = DateTime.UtcNow;
		TimeSpan time2 = default, zero2 = TimeSpan.MaxValue;
		Vector2 focus2 = default, origin2 = new Vector2(1, 1);
		r.SerializeLQ(ref date2);
		r.SerializeLQ(ref min2);
		r.SerializeLQ(ref time2);
		r.SerializeLQ(ref zero2);
		r.SerializeLQ(ref focus2);
		r.SerializeLQ(ref origin2);
		// Milliseconds are dropped: 20:30:15.999 reads back as 20:30:15, still UTC, and 59.99
		// seconds as 59.
		Assert.Equal(new DateTime(2026, 12, 13, 20, 30, 15, DateTimeKind.Utc), date2);
		Assert.Equal(DateTimeKind.Utc, date2.Kind);
		Assert.Equal(DateTime.MinValue, min2);
		Assert.Equal(TimeSpan.FromSeconds(59), time2);
		Assert.Equal(TimeSpan.Zero, zero2);
		// Vectors lose a little precision toward zero: 123.456 returns between 123.3 and 123.456.
		Assert.InRange(focus2.x, 123.3f, 123.456f);
		Assert.InRange(focus2.y, -0.3333f, -0.33f);
		Assert.Equal(0f, origin2.x);
		Assert.Equal(0f, origin2.y);
	}

	[Fact]
	public void ReadingPastTheEndThrows()
	{
		string text = "a map string";
		var ms = new MemoryStream();
		var w = new SerialWriter(ms);
		w.SerializeInline((ushort)20);
		w.Serialize(ref text);
		w.Flush();
		var cut = ms.ToArray();

		// Three bytes cut off: the version reads in full but the string runs past the end.
		var r = new SerialReader(new MemoryStream(cut, 0, cut.Length - 3));
		r.Version = r.SerializeInline((ushort)0);
		Assert.Equal(20, r.Version);
		string back = null;
		Assert.Throws<EndOfStreamException>(() => r.Serialize(ref back));
	}
}
