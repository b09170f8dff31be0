using UnityEngine;

/// <summary>
/// Celebrates a fully covered planet: the overlay names the planet, three stings play in turn and
/// the camera gives a small shake; the sequence switches itself off with the overlay.
/// </summary>
public class Sequence_PlanetComplete : MonoBehaviour
{
	public Overlay_Reveal RevealOverlay;

	Planet planet;
	int count;

	const float Sound1 = 0f, Sound2 = 0.6f, Sound3 = 1.2f;

	public void Initialise(Planet _planet, int _count)
	{
		planet = _planet;
		count = _count;

		RevealOverlay.Initialise(0.5f, 4f);
		RevealOverlay.TXT_Stats.text = planet.Name + " complete!" + (count > 1 ? " x" + count : string.Empty);
		gameObject.SetActive(true);
	}

	public void Update()
	{
		var audio = Scene.Instance.AudioManager;
		float t0 = RevealOverlay.TimeSinceBegin - Time.deltaTime - 0.001f, t1 = RevealOverlay.TimeSinceBegin;
		if (t0 <= Sound1 && t1 > Sound1)
			audio.PlanetComplete0.PlayOrNull();
		if (t0 <= Sound2 && t1 > Sound2)
			audio.PlanetComplete1.PlayOrNull();
		if (t0 <= Sound3 && t1 > Sound3)
			audio.PlanetComplete2.PlayOrNull();

		if (RevealOverlay.TimeUntilEnd <= 0)
			gameObject.SetActive(false);
	}
}
