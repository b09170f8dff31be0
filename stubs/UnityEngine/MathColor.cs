// Stand-in for UnityEngine.Color, Color32 and Gradient (with its colour/alpha keys).
using System;

namespace UnityEngine
{
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }

		public static Color red => new Color(1, 0, 0, 1);
		public static Color green => new Color(0, 1, 0, 1);
		public static Color blue => new Color(0, 0, 1, 1);
		public static Color white => new Color(1, 1, 1, 1);
		public static Color black => new Color(0, 0, 0, 1);
		public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
		public static Color clear => new Color(0, 0, 0, 0);

		public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Color LerpUnclamped(Color a, Color b, float t) =>
			new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
		public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
		public static Color operator *(float d, Color a) => a * d;
		public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);
		public static bool operator ==(Color a, Color b)
		{
			Color d = a - b;
			return d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a < 1e-10f;
		}
		public static bool operator !=(Color a, Color b) => !(a == b);

		public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	public struct Color32 : IEquatable<Color32>
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

		public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

		public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color32 c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	// Blend mode: linear between keys, the end keys held outside them. A new Gradient is white, opaque.
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		GradientAlphaKey[] alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

		/// <summary>
		/// Any number of keys is kept here, while Unity's Gradient holds at most eight colour keys
		/// and eight alpha keys.
		/// </summary>
		public GradientColorKey[] colorKeys
		{
			get => (GradientColorKey[])colors.Clone();
			set => colors = Sorted(value, k => k.time);
		}

		public GradientAlphaKey[] alphaKeys
		{
			get => (GradientAlphaKey[])alphas.Clone();
			set => alphas = Sorted(value, k => k.time);
		}

		static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			T[] s = (T[])keys.Clone();
			Array.Sort(s, (p, q) => time(p).CompareTo(time(q)));
			return s;
		}

		static float Blend(int n, Func<int, float> time, Func<int, float> value, float t)
		{
			if (t <= time(0))
				return value(0);
			for (int i = 1; i < n; i++)
			{
				float t0 = time(i - 1), t1 = time(i);
				if (t <= t1)
					return Mathf.LerpUnclamped(value(i - 1), value(i), t1 > t0 ? (t - t0) / (t1 - t0) : 1);
			}
			return value(n - 1);
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = colors.Length;
			if (n > 0)
			{
				c.r = Blend(n, i => colors[i].time, i => colors[i].color.r, time);
				c.g = Blend(n, i => colors[i].time, i => colors[i].color.g, time);
				c.b = Blend(n, i => colors[i].time, i => colors[i].color.b, time);
			}
			if (alphas.Length > 0)
				c.a = Blend(alphas.Length, i => alphas[i].time, i => alphas[i].alpha, time);
			return c;
		}
	}
}
