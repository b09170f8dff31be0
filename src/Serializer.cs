using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One binary stream, read or written by the same calls. Serialize returns true only when it read a
/// value; writing never changes the caller's variable. Reading past the end throws EndOfStreamException.
/// </summary>
public abstract class Serializer
{
	static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	protected BinaryReader reader;
	protected BinaryWriter writer;

	public int Version { get; set; }
	public bool IsReading => reader != null;
	public bool IsWriting => writer != null;

	public string Scope { get; internal set; } = string.Empty;

	public bool Serialize(ref byte value)
	{
		if (IsReading) value = reader.ReadByte(); else writer.Write(value);
		return IsReading;
	}
	public bool Serialize(ref sbyte value)
	{
		if (IsReading) value = reader.ReadSByte(); else writer.Write(value);
		return IsReading;
	}
	public bool Serialize(ref short value)
	{
		if (IsReading) value = reader.ReadInt16(); else writer.Write(value);
		return IsReading;
	}
	public bool Serialize(ref ushort value)
	{
		if (IsReading) value = reader.ReadUInt16(); else writer.Write(value);
		return IsReading;
	}
	public bool Serialize(ref int value)
	{
		if (IsReading) value = reader.ReadInt32(); else writer.Write(value);
		return IsReading;
	}
	public bool Serialize(ref float value)
	{
		if (IsReading) value = reader.ReadSingle(); else writer.Write(value);
		return IsReading;
	}
	/// <summary>
	/// A flag byte keeps null apart from empty; the text is length-prefixed UTF-8, so '\0' and every char survive.
	/// </summary>
	public bool Serialize(ref string value)
	{
		if (IsReading)
		{
			value = reader.ReadBoolean() ? reader.ReadString() : null;
		}
		else
		{
			writer.Write(value != null);
			if (value != null)
				writer.Write(value);
		}
		return IsReading;
	}

	public byte SerializeInline(byte value) { Serialize(ref value); return value; }
	public short SerializeInline(short value) { Serialize(ref value); return value; }
	public ushort SerializeInline(ushort value) { Serialize(ref value); return value; }
	public int SerializeInline(int value) { Serialize(ref value); return value; }
	public float SerializeInline(float value) { Serialize(ref value); return value; }
	public uint SerializeInline(uint value)
	{
		if (IsReading) value = reader.ReadUInt32(); else writer.Write(value);
		return value;
	}

	/// <summary>
	/// Whole seconds since 1970 (UTC), truncated, stored plus one so 0 stays DateTime.MinValue.
	/// </summary>
	public void SerializeLQ(ref DateTime value)
	{
		if (IsReading)
		{
			uint s = reader.ReadUInt32();
			value = s == 0 ? DateTime.MinValue : Epoch.AddTicks((s - 1) * TimeSpan.TicksPerSecond);
		}
		else
		{
			DateTime utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
			long s = value == DateTime.MinValue ? 0 : Math.Clamp((utc.Ticks - Epoch.Ticks) / TimeSpan.TicksPerSecond, 0, uint.MaxValue - 1) + 1;
			writer.Write((uint)s);
		}
	}
	/// <summary>
	/// Whole seconds, truncated.
	/// </summary>
	public void SerializeLQ(ref TimeSpan value)
	{
		if (IsReading)
			value = new TimeSpan(reader.ReadUInt32() * TimeSpan.TicksPerSecond);
		else
			writer.Write((uint)Math.Clamp(value.Ticks / TimeSpan.TicksPerSecond, 0, uint.MaxValue));
	}
	/// <summary>
	/// Half floats, cut towards zero.
	/// </summary>
	public void SerializeLQ(ref Vector2 value)
	{
		if (IsReading)
		{
			float x = (float)reader.ReadHalf();
			value = new Vector2(x, (float)reader.ReadHalf());
		}
		else
		{
			writer.Write(TruncateHalf(value.x));
			writer.Write(TruncateHalf(value.y));
		}
	}
	/// <summary>
	/// Top 24 bits of the float: full range, about 5 digits, cut towards zero.
	/// </summary>
	public void SerializeMQ(ref float value)
	{
		if (IsReading)
		{
			uint bits = (uint)reader.ReadUInt16() << 8;
			bits |= reader.ReadByte();
			value = BitConverter.UInt32BitsToSingle(bits << 8);
		}
		else
		{
			uint bits = BitConverter.SingleToUInt32Bits(value) >> 8;
			writer.Write((ushort)(bits >> 8));
			writer.Write((byte)bits);
		}
	}

	/// <summary>
	/// Writes items[index]'s FileId; reading finds the item by id (index unused), null when absent.
	/// </summary>
	public T SerializeFindChar<T>(T[] items, int index) where T : class, ISerializedItemChar
	{
		T item = IsWriting ? items[index] : null;
		char id = (char)SerializeInline((ushort)(item != null ? item.FileId : '\0'));
		return IsWriting ? item : ISerializdExt.FindChar(items, id);
	}

	static Half TruncateHalf(float v)
	{
		Half h = (Half)v;
		if (Math.Abs((float)h) > Math.Abs(v))
			h = BitConverter.UInt16BitsToHalf((ushort)(BitConverter.HalfToUInt16Bits(h) - 1));
		return h;
	}
}

public class SerialReader : Serializer
{
	public SerialReader(Stream stream)
	{
		reader = new BinaryReader(stream);
	}
}

public class SerialWriter : Serializer
{
	public SerialWriter(Stream stream)
	{
		writer = new BinaryWriter(stream);
	}

	public void Flush()
	{
		writer.Flush();
	}
}

/// <summary>
/// Labels a section of the stream: while open, the serializer's Scope names the path of sections.
/// Writes nothing.
/// </summary>
public class SerializerDebug : IDisposable
{
	readonly Serializer serializer;
	readonly string outer;

	public SerializerDebug(Serializer serializer, string label)
	{
		this.serializer = serializer;
		outer = serializer.Scope;
		serializer.Scope = outer + "/" + label;
	}

	public void Dispose()
	{
		serializer.Scope = outer;
	}
}

/// <summary>
/// Writes only the notable items: a count, then each item's FileId as Get hands it out.
/// Reading finds each item by id (null when absent); items not in the stream are left alone.
/// </summary>
public class SerializerNotable<T> : IDisposable where T : class, ISerializedItemChar, ISerializedItemNotable
{
	readonly Serializer serializer;
	readonly T[] items;
	readonly List<T> notables = new List<T>();

	public int Count { get; private set; }

	public SerializerNotable(Serializer serializer, T[] items)
	{
		this.serializer = serializer;
		this.items = items;
		if (serializer.IsWriting && items != null)
		{
			foreach (T item in items)
			{
				if (item.IsNotable)
					notables.Add(item);
			}
		}
		Count = serializer.SerializeInline((ushort)notables.Count);
	}

	public T Get(int index)
	{
		T item = serializer.IsWriting ? notables[index] : null;
		char id = (char)serializer.SerializeInline((ushort)(item != null ? item.FileId : '\0'));
		return serializer.IsWriting ? item : ISerializdExt.FindChar(items, id);
	}

	public void Dispose()
	{
	}
}

public static class ISerializdExt
{
	/// <summary>
	/// Logs items sharing a FileId: a save could not tell them apart.
	/// </summary>
	public static void CheckDuplicatesChar<T>(T[] items) where T : ISerializedItemChar
	{
		if (items == null)
			return;
		var seen = new Dictionary<char, T>();
		foreach (T item in items)
		{
			if (item == null)
				continue;
			if (seen.TryGetValue(item.FileId, out T first))
				Debug.LogError("Duplicate FileId '" + item.FileId + "': " + first + " and " + item);
			else
				seen.Add(item.FileId, item);
		}
	}

	internal static T FindChar<T>(T[] items, char id) where T : class, ISerializedItemChar
	{
		if (items == null)
			return null;
		foreach (T item in items)
		{
			if (item != null && item.FileId == id)
				return item;
		}
		return null;
	}
}
