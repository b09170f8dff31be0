/*
 * On activation, fills a debug text with the device names, play time and prestige figures, and a
 * compact galaxy map; each frame it scales the page in or out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIDevInfo : UIPage
{
	public Text TXT_SystemInfo;

	public override void Activate()
	{
		base.Activate();

		Game game = Scene.Instance.Game;
		GameStats stats = game.Stats;

		string galaxyStr = string.Empty;

		for (int x = 0; x < game.Galaxies.Length; x++)
		{
			Galaxy galaxy = game.Galaxies[x];
			// Each galaxy adds G if unlocked or g if not, then one letter per planet, but only
			// when some planet is not Hidden. For example, an unlocked galaxy with a Visited and a
			// Hidden planet gives GVn, and a locked one with every planet Hidden gives just g.
			galaxyStr += (galaxy.GetIsUnlocked() ? "G" : "g");

			string planetStr = string.Empty;
			bool anyVisited = false;

			for (int y = 0; y < galaxy.Planets.Length; y++)
			{
				Planet planet = galaxy.Planets[y];
				PlanetStates state = planet.Stats.PlanetState;

				if (state != PlanetStates.Hidden) anyVisited = true;

				planetStr += state == PlanetStates.Hidden ? "n"
					: state == PlanetStates.Unlockable ? "u"
					: state == PlanetStates.Unlocked ? "U"
					: state == PlanetStates.Visited ? "V"
					: state == PlanetStates.Cleared ? "c"
					: state == PlanetStates.Covered ? "C"
					: "?";
			}

			if (anyVisited) galaxyStr += planetStr;
		}

		string update = "?";

		update = "A";

		TXT_SystemInfo.text = update + " "
			+ SystemInfo.deviceModel + " " + SystemInfo.graphicsDeviceName +
			"\n" +
			"Time " + stats.ActiveGameTime.TotalMinutes.ToString("0") + " / " + stats.TimeSincePrestige.TotalMinutes.ToString("0") + "x" + stats.PrestigeCount +
			"\n" +
			galaxyStr
			;
	}

	public override void Deactivate()
	{
		// The object stays active after deactivation so that Update can play the 0.2 s shrink
		// before disabling it.
		Deactivate_NoDisable();
	}

	public void Update()
	{
		transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 2, GetActivation(0.3f, 0.2f));

		if (!IsActive && TimeSinceDeactivation > 0.2f)
		{
			gameObject.SetActive(false);
		}
	}
}
