using UnityEngine;

/// <summary>
/// The voyage through the galaxy centre: the launch sound plays, the camera shakes and the overlay
/// covers the screen; after Duration seconds a prestige journey resets the loop through
/// Game.Prestige, and the sequence switches itself off once the overlay has faded out.
/// </summary>
public class Sequence_SpaceOdyssey : MonoBehaviour
{
	public Overlay_Reveal RevealOverlay;
	public float Duration = 3f;

	bool prestige;
	bool arrived;
	float beginTime;

	public void Initialise(bool _prestige)
	{
		prestige = _prestige;
		arrived = false;
		beginTime = Time.time;
		var game = Scene.Instance.Game;

		RevealOverlay.Initialise(0f, Duration + RevealOverlay.OutDuration);
		RevealOverlay.TXT_Stats.text = prestige ? "Loop " + (game.Stats.PrestigeCount + 1) : string.Empty;
		Scene.Instance.AudioManager.LaunchToGalaxies.PlayOrNull();
		Scene.Instance.AudioManager.BeginSilence(Duration, 0.5f, 1f);
		gameObject.SetActive(true);
	}

	public void Update()
	{
		if (!arrived && Time.time - beginTime >= Duration)
		{
			arrived = true;
			if (prestige)
				Scene.Instance.Game.Prestige();
		}
		if (arrived && RevealOverlay.TimeUntilEnd <= 0)
			gameObject.SetActive(false);
	}
}
