/*
 * Shows a timed title-and-text panel that slides in from the top, holds, and slides back within
 * three seconds. Show sets the texts and picks a new activationTime; LateUpdate derives everything
 * from the time since then and hides the object once Duration has passed. A negative elapsed time
 * is a short clear phase, in which the old panel retracts before the new text comes in.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInfoTracker : MonoBehaviour
{
	const float Duration = 3;
	const float ClearDur = 0.1f;
	const float InDur = 0.3f;
	const float OutDur = 0.3f;

	public RectTransform InfoPanel;

	public Text TXT_Title;
	public Text TXT_Text;
	private RectTransformInfo TXT_TextInfo;
	
	private float activationTime = -100;
	private float pulseTime = -100;

	public float TimeSinceActivation { get { return Time.time - activationTime; } }
	public float TimeSincePulse { get { return Time.time - pulseTime; } }
	
	public void Awake()
	{
		if (activationTime == 0)
		{
			gameObject.SetActive(false);
		}
	}

	public void Show(string title, string text)
	{
		if(gameObject.activeSelf)
		{
			// Showing the same texts again only holds the panel fully in and starts a pulse on the
			// text.
			if(TXT_Title.text == title && TXT_Text.text == text)
			{
				activationTime = Time.time - InDur;
				pulseTime = Time.time;
				return;
			}
		}

		TXT_Title.text = title;
		TXT_Text.text = text;

		float timeSinceActivation = TimeSinceActivation;

		float prevActivation = Mathf.Clamp01(timeSinceActivation < InDur ? Mathf.Abs(timeSinceActivation) / InDur : (Duration - timeSinceActivation) / OutDur);

		// An inactive panel starts at zero. A panel in its exit gets the elapsed time whose entry
		// matches its current height; e.g. 2.85 s, half out, becomes 0.15 s. Otherwise, elapsed
		// time goes negative by prevActivation × ClearDur, so a fully shown panel retracts over
		// 0.1 s.
		activationTime = Time.time + (!gameObject.activeSelf ? 0 : timeSinceActivation > Duration - OutDur ? -prevActivation * OutDur : prevActivation * ClearDur);

		gameObject.SetActive(true);
	}

	public void LateUpdate()
	{
		var timeSinceActivation = TimeSinceActivation;

		if (timeSinceActivation >= Duration)
		{
			gameObject.SetActive(false);
			return;
		}

		if(TXT_TextInfo == null)
		{
			TXT_TextInfo = new RectTransformInfo(TXT_Text.rectTransform);
		}

		float activation = (timeSinceActivation < 0 ? Mathf.InverseLerp(0, ClearDur, -timeSinceActivation) :
			Mathf.InverseLerp(0, InDur, timeSinceActivation) *
			Mathf.InverseLerp(0, OutDur, Duration - timeSinceActivation)
			);

		if(timeSinceActivation > 0)
		{
			activation = Easing.PowerOut(0, 1, 3, activation);
		}

		// Fix the anchor at the top
		Vector2 anchorMin = InfoPanel.anchorMin;
		Vector2 anchorMax = InfoPanel.anchorMax;
		// Both vertical anchors move together, from the parent's top edge at activation 0 to its
		// bottom at activation 1.
		anchorMin.y = anchorMax.y = 1 - activation;
		InfoPanel.anchorMin = anchorMin;
		InfoPanel.anchorMax = anchorMax;

		// The text stays transparent until 0.1 s, so it is hidden through the clear phase; it then
		// fades in while sliding from -30 to 0, finishing at 0.5 s.
		float activation2 = Mathf.InverseLerp(ClearDur, 0.5f, timeSinceActivation);

		TXT_TextInfo.Offset = new Vector2(Easing.PowerOut(-30, 0, 3, activation2), 0);
		TXT_Text.color = TXT_Text.color.SetA(activation2);

		// pulseTime is positive only after a repeat Show has started a pulse.
		if(pulseTime > 0)
		{
			var timeSincePulse = TimeSincePulse;
			RectTransform rect = TXT_Text.rectTransform;

			// The 10% sine swing shrinks by a factor of 0.0004 each second, so at 0.5 s it is
			// about 0.2%.
			rect.localScale = Vector3.one * (1 + 0.1f * Mathf.Sin(timeSincePulse * 20) * Mathf.Pow(0.0004f, timeSincePulse));
		}
	}
}
