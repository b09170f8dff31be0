/*
 * Shows details of the planet or galaxy selected on the parent page and animates the panel in and
 * out. Once the tab has been active for 0.1s, each Update refreshes the dynamic text fields. It
 * draws bonus and gate icons from a two-bit-per-slot mask through UpdateItems, toggles objects by
 * planet state and scales in the discovered transforms. It then fades and squashes the panel by
 * its activation value. After deactivation, Update keeps running and disables the object once the
 * activation falls to zero.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class UIPlanetInfo : UITab
{
	[HideInInspector]
	public UIGamePage ParentPage;

	public DynamicTextSet DynamicText;
	public CanvasGroup Group;
	public Slider SLD_Complete;

	public bool FallbackToActiveGalaxy;

	[Serializable]
	public class GrapeData
	{
		public Image IMG_Prefab;
		public Sprite Activated;
		public Sprite Enabled;
		public Sprite Disabled;

		[HideInInspector]
		public Image[] instances;
	}

	public GrapeData Grape;
	public GrapeData Gate;

	[Serializable]
	public struct PlanetStateEnable
	{
		public GameObject Object;

		public bool Unselected;
		public bool Unvisited;
		public bool Visited;
		public bool Cleared;
		public bool Covered;
	}

	public PlanetStateEnable[] StateEnables;

	public GameObject[] EnableHarvest;
	public GameObject[] EnableNoHarvest;

	[Header("Unvisited")]
	public RectTransform[] DiscoveredTransforms;

	public Game Game
	{
		get
		{
			return ParentPage.Game;
		}
	}

	//=================================================================================================================//

	DT_CompletePercent pcompDT;
	DT_CompletePercent gcompDT;
	DT_Float pincDT;
	DT_Float pcountDT;
	DT_Float pbcurDT;
	DT_Float pbmaxDT;
	DT_Float gincDT;

	/// <summary>
	/// base.Awake runs first. The icon prefabs are hidden so that only their instances show.
	/// </summary>
	new public void Awake()
	{
		base.Awake();

		ParentPage = GetComponentInParent<UIGamePage>();

		DynamicText.Initialise();

		if (Grape.IMG_Prefab != null)
		{
			Grape.IMG_Prefab.gameObject.SetActive(false);
		}
		if (Gate.IMG_Prefab != null)
		{
			Gate.IMG_Prefab.gameObject.SetActive(false);
		}
	}

	public override void Activate()
	{
		// The panel starts flat on Y so that Update can grow it in.
		transform.localScale = new Vector3(1, 0, 1);
		base.Activate();
	}

	public override void Deactivate()
	{
		// The object stays enabled so Update can play the fade-out. Update disables it once the
		// activation reaches zero, and calling it here applies the first frame at once.
		Deactivate_NoDisable();
		Update();
	}

	public void Update()
	{
		base.Update();

		bool finishedAnimation = true;
		if (IsActive && TimeSinceActivation >= 0.1f)
		{
			var selected = ParentPage.SelectedItem;
			var planet = selected as Planet;
			var galaxy = selected as Galaxy;

			if (galaxy == null && FallbackToActiveGalaxy)
			{
				galaxy = Game.Galaxy;
			}

			if (planet != null)
			{
				// The text wrappers are created on first use and reused while IsValid holds.
				if (!pcompDT.IsValid)
				{
					pcompDT = new DT_CompletePercent(DynamicText.GetDynamic("PlanetComplete"));
				}
				if (!pincDT.IsValid)
				{
					pincDT = new DT_Float(DynamicText.GetDynamic("PlanetIncome"));
				}
				if (!pcountDT.IsValid)
				{
					pcountDT = new DT_Float(DynamicText.GetDynamic("PlanetPlants"));
				}
				if (!pbcurDT.IsValid)
				{
					pbcurDT = new DT_Float(DynamicText.GetDynamic("BonusCurrent"));
				}
				if (!pbmaxDT.IsValid)
				{
					pbmaxDT = new DT_Float(DynamicText.GetDynamic("BonusMax"));
				}

				var world = Game.WorldManager.GetWorld(planet);
				int currentBonus = 0;
				for (int i = 0; i < planet.WorldData.BonusCount; i++)
				{
					if (planet.IsCollectableEnabled(i))
					{
						currentBonus++;
					}
				}

				DynamicText.SetDynamic("PlanetName", planet.Name);
				DynamicText.SetDynamic("PlanetDescription", planet.Description);
				pcompDT.Set(planet.Stats.CompletePercentage, false);
				if (world != null)
				{
					// Per-second income times 60 gives a per-minute figure. When no world is
					// loaded, the field keeps its previous value.
					pincDT.Set(world.EstimateIncomePerSecond() * 60f, false, 0f);
				}
				pcountDT.Set(planet.Stats.PlantCount, false, 0f);
				pbcurDT.Set(currentBonus, false, 0f);
				pbmaxDT.Set(planet.WorldData.BonusCount, false, 0f);

				for (int i = 0; i < EnableHarvest.Length; i++)
				{
					// A planet without a loaded world has no harvest.
					EnableHarvest[i].SetActive(world != null && world.HasHarvest);
				}
				for (int i = 0; i < EnableNoHarvest.Length; i++)
				{
					EnableNoHarvest[i].SetActive(world == null || !world.HasHarvest);
				}

				if (Grape.IMG_Prefab != null)
				{
					int bcount = planet.WorldData.BonusCount;
					uint mask = 0;
					for (int i = 0; i < bcount; i++)
					{
						if (planet.IsCollectableEnabled(i))
						{
							// Each slot takes two bits, and bonuses only ever set the low bit,
							// meaning Enabled. Bonuses 0 and 2 enabled gives 1 | 1<<4 = 0x11.
							mask |= (uint)1 << (i * 2);
						}
					}

					UpdateItems(Grape, bcount, mask);
				}

				if (Gate.IMG_Prefab != null)
				{
					int gcount = planet.WorldData.GateCount;
					uint mask = 0;
					for (int i = 0; i < gcount; i++)
					{
						// Disabled connections leave state 0, meaning Disabled.
						if (!planet.IsPlanetConnectionEnabled(i)) continue;

						var pc = planet.GetPlanetConnection(i);

						// A connection to a locked planet gets state 1. Any other connection, an
						// unlocked planet or a non-planet, gets 3.
						mask |= (uint)((pc is Planet && !((Planet)pc).Stats.Unlocked ? 1 : 3) << (i * 2));
					}

					UpdateItems(Gate, gcount, mask);

					for (int i = 0; i < Gate.instances.Length; i++)
					{
						var img = Gate.instances[i];
						float anim = 0;
						// Locked gates wobble. anim cycles over 3s, offset 2.7s per index, and the
						// scale is 1 + 0.2·sin(40·anim)·InverseLerp(0.6,0,anim)², so each shake
						// dies out 0.6s into its cycle.
						if ((mask >> (i * 2) & 3) == 1)
						{
							anim = (Time.time + i * 2.7f) % 3f;
						}
						img.transform.localScale = Vector3.one * (anim <= 0 ? 1 : 1 + 0.2f * Mathf.Sin(anim * 40f) * Mathf.Pow(Mathf.InverseLerp(0.6f, 0f, anim), 2));
					}
				}
			}
			if (galaxy != null)
			{
				if (!gcompDT.IsValid)
				{
					gcompDT = new DT_CompletePercent(DynamicText.GetDynamic("GalaxyComplete"));
				}
				if (!gincDT.IsValid)
				{
					gincDT = new DT_Float(DynamicText.GetDynamic("GalaxyIncomeMin"));
				}

				DynamicText.SetDynamic("GalaxyName", galaxy.Name);
				DynamicText.SetDynamic("GalaxyDescription", galaxy.Description);
				gcompDT.Set(galaxy.GetCompletePercentage(), false);
				gincDT.Set(galaxy.EstimateIncomePerSecond() * 60f, true, 0f);
			}
			DynamicText.Push();

			if (SLD_Complete != null)
			{
				// The planet's percentage is used first, then the galaxy's, else 0.
				SLD_Complete.value = planet != null ? planet.Stats.CompletePercentage : galaxy != null ? galaxy.GetCompletePercentage() : 0f;
			}

			for (int i = 0; i < StateEnables.Length; i++)
			{
				var se = StateEnables[i];

				// With no planet the Unselected flag is used. A state not listed here hides the
				// object.
				se.Object.SetActive(
					planet == null
					? se.Unselected
					: planet.Stats.PlanetState == PlanetStates.None
					? se.Unvisited
					: planet.Stats.PlanetState == PlanetStates.Visited
					? se.Visited
					: planet.Stats.PlanetState == PlanetStates.Cleared
					? se.Cleared
					: planet.Stats.PlanetState == PlanetStates.Covered
					? se.Covered
					: false
				);
			}

			// With no planet or a visited planet, 100 puts the transforms at full size
			// immediately. An unvisited planet animates them from activation, each staggered by
			// 0.05s.
			float discoverShowTime = planet == null || planet.Stats.Visited ? 100 : TimeSinceActivation;
			for (int i = 0; i < DiscoveredTransforms.Length; i++)
			{
				if (DiscoveredTransforms[i] == null) continue;

				DiscoveredTransforms[i].localScale =
					Vector3.one *
					Easing.BubbleEase(0f, 1f, 0.7f, 5, Mathf.InverseLerp(0f, 1f, discoverShowTime - i * 0.05f));
			}
			// While the discover animation runs, the panel is held at full alpha and scale instead
			// of the activation curve.
			if (discoverShowTime < 0.5f)
			{
				finishedAnimation = false;
			}
		}

		float a = GetActivation(0.5f, 0.1f, 0.1f, 0f);
		bool finalShowing = IsActive && TimeSinceActivation >= 0.1f;

		if (finishedAnimation)
		{
			if (Group != null) Group.alpha = finalShowing ? Easing.PowerOut (0, 1, 6, a) : Easing.PowerOut (0, 1, 3, a);
			// scA squashes Y, and X is stretched by 1/(0.7·scA+0.3) to compensate. At scA=0.3, X ≈
			// 1.96, and at scA=1, X = 1.
			float scA = finalShowing ? (a == 0 ? 0 : Easing.PowerOut(0.3f, 1, 16, a)) : Easing.PowerOut (0, 1, 3, a);
			float scB = finalShowing ? Easing.PowerOut(0, 1, 30, a) : Easing.PowerOut (0, 1, 4, a);
			transform.localScale = new Vector3(1f / (scA * 0.7f + 0.3f), scA, 1f) * scB;
		}
		else
		{
			if (Group != null) Group.alpha = 1;
			transform.localScale = Vector3.one;
		}

		if (!IsActive && a <= float.Epsilon)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Resizes the instance array to count, destroying extras, keeping the first ones and creating
	/// missing ones from IMG_Prefab under its parent. It then sets each sprite from its two-bit
	/// state: 2 or 3 is Activated, 1 is Enabled and 0 is Disabled.
	/// </summary>
	private void UpdateItems(GrapeData items, int count, uint mask)
	{
		if (items.IMG_Prefab != null)
		{
			if (items.instances.Length != count)
			{
				var newinstances = new Image[count];

				if (items.instances != null)
				{
					for (int i = count; i < items.instances.Length; i++)
					{
						UnityEngine.Object.Destroy(items.instances[i].gameObject);
					}
					for (int i = 0; i < Mathf.Min(count, items.instances.Length); i++)
					{
						newinstances[i] = items.instances[i];
					}
				}

				for (int i = 0; i < count; i++)
				{
					if (newinstances[i] == null)
					{
						newinstances[i] = items.IMG_Prefab.Instantiate(items.IMG_Prefab.transform.parent, true, false);
					}
				}

				items.instances = newinstances;
			}

			for (int i = 0; i < count; i++)
			{
				var state = mask >> (i * 2) & 3;

				items.instances[i].sprite = (
					state >= 2 ? items.Activated :
					state >= 1 ? items.Enabled :
					items.Disabled
				);
			}
		}
	}

	public void ForceRevealPlanet(Image img)
	{
		var selected = ParentPage.SelectedItem;
		var planet = selected as Planet;

		int i;
		// The loop searches backwards for the clicked image's gate index and leaves i at -1 if
		// none matches.
		for (i = Gate.instances.Length - 1; i >= 0; i--)
		{
			if (Gate.instances[i] == img) break;
		}

		// The selected item is used as a planet here, and only an enabled connection to another
		// planet gets unlocked.
		if (i >= 0 && planet.IsPlanetConnectionEnabled(i))
		{
			var other = planet.GetPlanetConnection(i) as Planet;

			if(other != null)
			{
				other.MarkUnlocked(false);
			}
		}
	}
}
