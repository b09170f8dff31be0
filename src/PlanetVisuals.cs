/*
 * Animates one planet's presentation each LateUpdate. The planet turns to face the SolarManager
 * camera, spins and pulses in once revealed, and toggles its completion particles, thumbnail and
 * percentage text from the planet's state. Timing comes from the planet UI's time since reveal,
 * with CriticalTime marking the reveal moment itself.
 */
using System;
using flip;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlanetVisuals : MonoBehaviour
{
	public const float CriticalTime = 1.3f;

	public Planet Planet;
	public ParticleSystem CompleteParticles;
	public Renderer[] GlowRenderers;
	public Renderer ThumbnailRenderer;

	public Transform Visuals;

	public PlanetMesh PlanetMesh;
	public TextMeshPro TXT_Complete;
	public UIPlanetItem PlanetItem;

	[NonSerialized]
	SolarManager manager;
	public void Awake()
	{
		manager = GetComponentInParent<SolarManager>();
	}

	DT_CompletePercent compDT = new DT_CompletePercent(DynamicText.None);

	public void Initialise(Planet planet)
	{
		Planet = planet;
		PlanetMesh.UpdateWithPlanet(planet);
	}

	public void SetThumbnail(Texture thumbnail)
	{
		// Renderer.material gives this renderer its own material copy; the tint takes the world
		// colour but keeps the existing alpha.
		var mat = ThumbnailRenderer.material;
		mat.mainTexture = thumbnail;
		var world = Planet.WorldData.GetWorldPrefab();
		if(world != null)
		{
			var col = mat.GetColor("_TintColor");
			mat.SetColor("_TintColor", world.WorldColour.SetA(col.a));
		}
	}

	public void LateUpdate()
	{
		if(Planet == null)
		{
			gameObject.SetActive(false);
			return;
		}

		// Rotate
		var viewTf = manager.Camera.transform;
		var viewVect = viewTf.position - transform.position;
		transform.localRotation = Quaternion.LookRotation(-viewVect, viewTf.up);

		var planetUI = Planet.PlanetUI;

		// With no planet UI, the planet counts as revealed long ago, so the spin and pulse are
		// already finished.
		var timeSinceReveal = planetUI != null ? planetUI.GetTimeSinceReveal(Planet) : 1000f;

		// Spin in
		PlanetMesh.transform.localRotation = Quaternion.AngleAxis(Easing.PowerOut(15f, 0, 8f, Mathf.InverseLerp(0f, 4f, timeSinceReveal - CriticalTime)), Vector3.right);

		var completed = Planet.IsUnlocked && (timeSinceReveal > CriticalTime || Planet.Stats.Visited);

		if(CompleteParticles != null)
			CompleteParticles.gameObject.SetActive(Planet.Stats.Covered);

		if(ThumbnailRenderer != null)
			ThumbnailRenderer.gameObject.SetActive(completed);

		if(TXT_Complete != null)
			TXT_Complete.gameObject.SetActive(completed && Planet.Stats.Unlocked);

		var revealing = timeSinceReveal < CriticalTime + 2f && !Planet.Stats.Visited;
		var planetScale = 0.86f;
		if(revealing)
		{
			var toReveal = timeSinceReveal - CriticalTime;

			var revealParts = Planet.PlanetManager.PART_PlanetReveal;

			// This is true only on the frame where toReveal crosses zero, so the effects, sound
			// and selection fire once.
			if(toReveal - Time.deltaTime < 0f && toReveal >= 0f)
			{
				revealParts.transform.position = transform.position;
				var shape = revealParts.shape;
				revealParts.Play();
				Scene.Instance.AudioManager.PlanetReveal.PlayOrNull();
				Planet.PlanetUI.Select(Planet, true);
				Scene.Instance.TimeQuality.Require(1f, 0f);
			}

			// A decaying wobble: the 0.2 amplitude shrinks by a factor of 0.005 per second, so at
			// 1 s it is 0.001.
			var pulseOut = toReveal < 0f ? 1f : 1f - 0.2f * Mathf.Sin(toReveal * 25f) * Mathf.Pow(0.005f, toReveal);
			planetScale *= pulseOut;
		}

		PlanetMesh.transform.localScale = Vector3.one * planetScale;

		// Completion text
		var world = Planet.WorldData.GetWorldPrefab();

		if(TXT_Complete != null && TXT_Complete.gameObject.activeSelf)
		{
			var sinceUnlock = Planet.Stats.GetTimeSinceState(PlanetStates.Unlocked);

			// Pops in with an overshoot over 0.3 s after unlock, scaled by the item's visibility;
			// the text is rebuilt only when compDT.Set reports a change.
			TXT_Complete.transform.localScale = Vector3.one * Easing.BackOut(0f, 1f, 0.5f, Mathf.InverseLerp(0f, 0.3f, sinceUnlock)) * (PlanetItem == null ? 1f : PlanetItem.GetPercentVis());
			if(compDT.Set(Planet.Stats.CompletePercentage, false))
				TXT_Complete.text = (100f * compDT.Value).ToString("0") + "%";

			if(world != null)
				TXT_Complete.color = Color.Lerp(Color.white, world.WorldColour, 0.45f);
		}
	}
}
