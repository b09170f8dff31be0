/*
 * Plays a timed reveal overlay. Initialise sets a begin time after a delay and an end time,
 * activates the object, and tells the camera manager an overlay is showing. Each LateUpdate then
 * derives the background, flare, glow, pulse ring, reveal items and hex scales from the time since
 * begin and the time until end. Once the end passes it deactivates the object, which makes
 * OnDisable withdraw both camera notifications. Awake captures the base background colour and item
 * scales that these steps scale against.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Overlay_Reveal : MonoBehaviour {
	public const float PulseTime = 0.78f;
	
	public const float PulseMid = 0.02f;
	public const float PulseEnd = 0.30f;

	public const float FlareTime = 0.80f;

	public Transform Pivot;
	public MeshRenderer BGRenderer;
	public MeshRenderer FlareRenderer;
	public MeshRenderer GlowRenderer;
	public SpriteRenderer PulseRing;

	public Transform[] RevealItems;
	public Transform[] Hexes;

	private Vector3[] revealItem_Scales;

	public TextMeshPro TXT_Stats;


	private Color bgColor;

	private float beginTime;
	private float endTime;

	public float InDuration = 1f;
	public float OutDuration = 1f;

	public float TimeSinceBegin { get { return Time.time - beginTime; } }
	public float TimeUntilEnd { get { return endTime - Time.time; } }
	public float Duration { get { return endTime - beginTime; } }

	public void Awake () {
		bgColor = BGRenderer.material.color;

		revealItem_Scales = new Vector3[RevealItems.Length];
		for (int i = 0; i < RevealItems.Length; i++) {
			if (RevealItems[i]) {
				revealItem_Scales[i] = RevealItems[i].localScale;
			}
		}
	}

	public void Initialise (float delay, float duration) {
		// During the delay TimeSinceBegin is negative, so the InverseLerp and Clamp01 terms below
		// stay at 0.
		beginTime = Time.time + delay;
		endTime = beginTime + duration;
		gameObject.SetActive (true);
		Scene.Instance.CameraManager.NotifyOverlay (this, true);
	}

	/// <summary>
	/// Moves only the end, which also changes Duration and therefore when the reveal items start
	/// shrinking.
	/// </summary>
	public void ForceSetEnd (float delay) {
		endTime = Time.time + delay;
	}


	public float GetActivation (float inFade = 1f, float outFade = 1f, float inDelay = 0f, float outDelay = 0f) {
		return Mathf2.Unlerp (0, inFade, TimeSinceBegin - inDelay)
			 * Mathf2.Unlerp (0, outFade, TimeUntilEnd - outDelay);
	}

	public void OnDisable () {
		Scene.Instance.CameraManager.NotifyOpaqueOverlay (this, false);
		Scene.Instance.CameraManager.NotifyOverlay (this, false);
	}

	public float GetActivationIn (float time) { return Mathf.Clamp01 ((time - beginTime) / InDuration); }
	public float GetActivationOut (float time) { return Mathf.Clamp01 (-(time - endTime) / OutDuration); }
	/// <summary>
	/// Fades in over InDuration from beginTime and out over OutDuration ending at endTime; with
	/// InDuration 1, half a second after begin the value is 0.5.
	/// </summary>
	public float GetActivationAt (float time, float inDelay = 0f, float outDelay = 0f) { return GetActivationIn (time - inDelay) * GetActivationOut (time + outDelay); }

	public void LateUpdate () {
		if (BGRenderer != null) {
			var actO = GetActivationAt (Time.time, 0, 0);
			// The background darkens toward black by at most PulseEnd (30%) between 0.7 s and 5 s
			// after begin, while its alpha follows the activation.
			BGRenderer.material.color = Color.Lerp (bgColor, Color.black, PulseEnd * Easing.PowerOut (0f, 1f, 2, Mathf.InverseLerp (0.7f, 5f, TimeSinceBegin))).SetA (actO);
			Scene.Instance.CameraManager.NotifyOpaqueOverlay (this, actO >= 0.99f);
		}
		if (FlareRenderer != null) {
			FlareRenderer.material.color = FlareRenderer.material.color.SetA (Mathf.InverseLerp (0f, 0.2f, TimeSinceBegin - FlareTime) * GetActivationOut (Time.time));
		}

		if (GlowRenderer != null) {
			// The glow fades in from 0.2 s before FlareTime to 0.1 s after it, dims to half over
			// the next 0.4 s, and fades out over the last 2 s.
			GlowRenderer.material.color = GlowRenderer.material.color.SetA (
				Mathf.InverseLerp (-0.2f, 0.1f, TimeSinceBegin - FlareTime)
				* Mathf.Lerp (1f, 0.5f, Mathf.InverseLerp (0f, 0.4f, TimeSinceBegin - FlareTime))
				*   Mathf.InverseLerp (0, 2f, TimeUntilEnd));
		}

		if (PulseRing != null) {
			float t = TimeSinceBegin - PulseTime;
			// Measured from PulseTime, the ring fades in over 0.02 s and out by 0.30 s, while its
			// scale grows from 0.14 to 0.15 and then to 0.75.
			PulseRing.color = PulseRing.color.SetA (
				t < PulseMid
				? Mathf.InverseLerp (0, PulseMid, t)
				: Easing.PowerOut (1, 0, 3, Mathf.InverseLerp (PulseMid, PulseEnd, t)));
			PulseRing.transform.localScale = Vector3.one * (
				Mathf.Lerp (0.14f, 0.15f, Mathf.InverseLerp (0, PulseMid, t))
				+ Mathf.Lerp (0f, 0.6f, Mathf.InverseLerp (PulseMid, PulseEnd, t)));
			PulseRing.enabled = PulseRing.color.a > 0;
		}

		for (int i = 0; i < RevealItems.Length; i++) {
			var item = RevealItems[i];
			if (item == null) { continue; }
			// Items appear 0.05 s before FlareTime and grow over 0.7 s with a 0.04 s stagger per
			// index. They shrink over 0.4 s starting 1 s before the end.
			item.gameObject.SetActive (TimeSinceBegin > FlareTime - 0.05f);
			item.transform.localScale = Vector3.LerpUnclamped (Vector3.one * 0, revealItem_Scales[i], Easing.BubbleEase (0, 1f, 1, 5, Mathf.Clamp01 ((TimeSinceBegin - (FlareTime + 0.04f * i)) / (0.7f))) * Easing.PowerIn (1, 0, 3, Mathf.Clamp01 ((TimeSinceBegin - (Duration - 1f)) / (0.4f))));
		}

		for (int i = 0; i < Hexes.Length; i++) {
			var hex = Hexes[i];
			hex.localScale = Vector3.one * Easing.PowerOut (1, 1.1f, 2, Mathf.InverseLerp (0f, PulseEnd, TimeSinceBegin - FlareTime - FlareTime - i * 0.05f));
		}

		if (TimeUntilEnd <= 0) {
			gameObject.SetActive (false);
		}
	}

	float NormaliseQ (float time, float inDuration, float midPoint, float outDuration, float duration) {
		int T0 = 0;
		float T1 = inDuration;
		float T2 = midPoint;
		float T3 = duration - outDuration;
		float T4 = duration;

		if (time < T0) {
			return 0;
		} else if (time < T1) {
			return Mathf.InverseLerp (T0, T1, time) * 0.25f;
		} else if (time < T2) {
			return Mathf.InverseLerp (T1, T2, time) * 0.25f + 0.25f;
		} else if (time < T3) {
			return Mathf.InverseLerp (T2, T3, time) * 0.25f + 0.50f;
		} else if (time < T4) {
			return Mathf.InverseLerp (T3, T4, time) * 0.25f + 0.75f;
		} else {
			return 1;
		}
	}
}
