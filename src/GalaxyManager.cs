/*
 * Owns the galaxy list. It initialises each galaxy with its index and hides its planets, shows
 * only unlocked galaxies on a visit, unlocks the next galaxy when one completes, and shows the
 * galaxy centre once the second-to-last galaxy is complete.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class GalaxyManager : SolarManager {

	public override float DesiredDistance => 12.0f;

	public Galaxy[] Galaxies;

	public GCentre GalaxyCentre;
	public GGreenhouse GreenhouseGalaxy;

	public void Initialise() {
		for(int i = 0; i < Galaxies.Length; ++i) {
			Galaxies[i].Initialise(i);
			Galaxies[i].PlanetsParent.gameObject.SetActive(false);
		}
	}

	public bool GetCanPrestige() {
		// Prestige depends on the second-to-last galaxy, so at least two galaxies are required.
		Galaxy g = Galaxies[Galaxies.Length - 2];
		return g.GetIsComplete();
	}

	public void NotifyVisit() {
		if(GreenhouseGalaxy != null && Game.Stats.PrestigeCount >= 1) {
			GreenhouseGalaxy.NotifyUnlocked(true);
			GreenhouseGalaxy.Planets[0].MarkUnlocked(true);
		}

		// Disable locked galaxies
		for(int i = 0; i < Galaxies.Length; ++i) {
			Galaxies[i].gameObject.SetActive(Galaxies[i].GetIsUnlocked());
		}

		GalaxyCentre.gameObject.SetActive(GetCanPrestige());
	}

	[ContextMenu("Pull Galaxies")]
	public void PullGalaxies() {
		Galaxies = GetComponentsInChildren<Galaxy>();
	}

	public override void AugmentExtents(float[] planeC, Vector3[] planeDirs, int importanceThreshold) {
		SolarManager.AugmentExtents(GalaxyCentre, planeC, planeDirs);

		// With a threshold of 1 or more, only the galaxy centre contributes to the extents.
		if(importanceThreshold >= 1) {
			return;
		}

		base.AugmentExtents(planeC, planeDirs, importanceThreshold);
	}

	public void NotifyGalaxyComplete(Galaxy galaxy) {
		int i = Array.IndexOf(Galaxies, galaxy);
		// Only galaxies at index 0–2 unlock a successor. A galaxy not in the list gives -1 here,
		// which unlocks index 0.
		if(i + 1 < 4) {
			Galaxy next = Galaxies[i + 1];
			next.NotifyUnlocked();
		}
	}

	public float GetCompletePercentage() {
		float v = 0;
		for(int i = 0; i < Galaxies.Length; ++i) {
			v += Galaxies[i].GetCompletePercentage();
		}

		// This is a sum, not an average, so it can reach the galaxy count.
		return v;
	}
}
