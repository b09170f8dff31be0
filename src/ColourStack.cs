using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Timed tints (dims, flashes, pulses) shown by the Graphic on this object. Each instance fades in
/// over FadeIn, holds until Duration seconds after its start, then fades out over FadeOut; the
/// instances are composited in order over clear.
/// </summary>
public class ColourStack : MonoBehaviour
{
	public class Instance
	{
		public Color Tint;
		public float FadeIn;
		public float FadeOut;
		public float Duration;
		public float StartTime;

		public float GetWeight(float time)
		{
			var t = time - this.StartTime;
			var fadeIn = this.FadeIn > 0f ? Mathf.Clamp01(t / this.FadeIn) : 1f;
			var fadeOut = t <= this.Duration ? 1f : this.FadeOut > 0f ? Mathf.Clamp01(1f - (t - this.Duration) / this.FadeOut) : 0f;

			return fadeIn * fadeOut;
		}

		public bool IsFinished(float time)
		{
			return time - this.StartTime > this.Duration + this.FadeOut;
		}
	}

	private readonly List<Instance> instances = new List<Instance>();
	private Graphic graphic;
	private bool tinted = true;

	public void Awake()
	{
		this.graphic = this.GetComponent<Graphic>();
	}

	public Instance AddInstance(Color tint, float fadeIn, float fadeOut, float duration = 0f)
	{
		var instance = new Instance
		{
			Tint = tint,
			FadeIn = fadeIn,
			FadeOut = fadeOut,
			Duration = duration,
			StartTime = Time.time,
		};

		this.instances.Add(instance);
		return instance;
	}

	/// <summary>
	/// Starts the instance's fade-out now.
	/// </summary>
	public void DisableInstance(Instance instance)
	{
		instance.Duration = Mathf.Min(instance.Duration, Time.time - instance.StartTime);
	}

	public void LateUpdate()
	{
		if (this.instances.Count == 0 && !this.tinted)
			return;

		var colour = Color.clear;

		for (var i = 0; i < this.instances.Count; i++)
		{
			var instance = this.instances[i];

			if (instance.IsFinished(Time.time))
			{
				this.instances.RemoveAt(i--);
				continue;
			}

			// Each tint is laid over what is below it, by its alpha times its weight.
			var a = Mathf.Clamp01(instance.Tint.a * instance.GetWeight(Time.time));
			var alpha = a + colour.a * (1f - a);

			if (alpha > 0f)
			{
				var rgb = (instance.Tint * a + colour * (colour.a * (1f - a))) / alpha;
				colour = new Color(rgb.r, rgb.g, rgb.b, alpha);
			}
		}

		this.tinted = this.instances.Count > 0;

		if (this.graphic != null)
		{
			// With nothing to show the graphic is switched off so it catches no touches.
			this.graphic.color = colour;
			this.graphic.enabled = colour.a > 0f;
		}
	}
}
