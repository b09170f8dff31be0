/*
 * Acts as the world's home plant and dispatcher for bots that work friendly plants. Each SimUpdate
 * clears destroyed flea bots, hatches flea eggs up to capacity, and keeps the picker bot count at
 * the tech level. It then advances all bots and hands out untaken plants: picker bots pick
 * flowered ones, while flea bots discard flowered plants or, failing those, any non-attacking
 * plant. GetChillOffset gives picker bots resting offsets around StarPivot, and a tap plays an
 * animation and a sound and raises the seeder.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlantMother : MapEntity, ITapInteractable
{
	public static readonly PointH[] Points = { new PointH(0, 0), new PointH(0, -1), new PointH(-1,  -1) };

	/// <summary>
	/// Resting offsets near StarPivot, used by GetChillOffset and drawn as gizmos.
	/// </summary>
	private static Vector3[] chillPositions = {
		new Vector3(0.7f, 0.4f, 0.3f),
		new Vector3(-0.4f, 0.1f, 0.3f),
		new Vector3(0.4f, -0.3f, 0.3f),
		new Vector3(-0.2f, -0.5f, 0.3f),
		new Vector3(0.1f, 0.2f, 0.4f),
		new Vector3(-0.1f, 0.6f, 0.3f)
	};

	public Animator Animator;
	public PickerBot PickerBotPrefab;
	public Transform StarPivot;
	bool enableWarm;

	[NonSerialized]
	public List<PickerBot> PickerBots = new List<PickerBot>();
	[NonSerialized]
	public List<FleaBot> FleaBots = new List<FleaBot>();
	[NonSerialized]
	public List<EFleaBotEgg> FleaEggs = new List<EFleaBotEgg>();

	List<PlantFriendly> _floweredPlants = new List<PlantFriendly>();
	List<PlantFriendly> _fallbackPlants = new List<PlantFriendly>();

	public bool IsHostile
	{
		get
		{
			return FleaBots.Count > 0;
		}
	}

	// --- Init ---

	public override void Initialise(World world)
	{
		world.MotherPlant = this;
		base.Initialise(world);
	}

	public void OnEnable()
	{
		enableWarm = true;
		// The warm-up is deferred by Invoke; PlaySpawn clears enableWarm first so the Grow
		// animation is not skipped ten seconds ahead.
		Invoke("WarmAnimator", 0f);
	}

	public void WarmAnimator()
	{
		if (!enableWarm)
			return;

		if(Animator.isActiveAndEnabled) {
			Animator.Update(10f);
		}
	}

	// --- Bots ---

	[ContextMenu("Spawn Bot")]
	void SpawnBot()
	{
		var bot = PickerBotPrefab.Instantiate(transform);
		PickerBots.Add(bot);

		bot.Initialise(this);
		// Starts ten units above the plant in its local space, targeting the plant itself.
		bot.transform.position = transform.TransformPoint(Vector3.up * 10f);
		bot.SetTarget(this, 0f);
	}

	[ContextMenu("Kill Bot")]
	void KillBot()
	{
		if (PickerBots.Count > 0) {
			// Removes the most recently spawned bot.
			Destroy(PickerBots[PickerBots.Count - 1].gameObject);
			PickerBots.RemoveAt(PickerBots.Count - 1);
		}
	}

	public void SimUpdate(TimeSpan dt)
	{
		for (int i = 0; i < FleaBots.Count; i++) {
			FleaBot bot = FleaBots[i];

			// Destroyed bots compare equal to null in Unity and are dropped, with i stepped back.
			if(bot == null) {
				FleaBots.RemoveAt(i--);
			}
		}

		for (int i = 0; i < FleaEggs.Count; i++) {
			var egg = FleaEggs[i];

			if (egg == null) {
				FleaEggs.RemoveAt(i--);
			}
			else if (FleaBots.Count >= egg.Capacity) {
				// A full flock notifies the egg; otherwise the egg hatches when ready, or at once
				// during background simulation.
				egg.NotifyCapacity();
			}
			else if (Game.IsBackgroundSim || egg.ReadyToSpawn) {
				var bot = egg.FleaBotPrefab.Instantiate(transform);
				bot.transform.position = egg.transform.position + Vector3.up * 0.5f;
				World.EmitDirtAt(bot.transform.position, 3, 0.2f);
				egg.NotifySpawned(bot);
				FleaBots.Add(bot);
			}
		}

		// Everything below, including flea bot updates, runs only when PickerBotPrefab is set.
		if (PickerBotPrefab != null) {
			// Harvest bots appear only after the tutorial has introduced them; the two loops then add
			// or remove bots to match the tech count.
			var botCount = Game.Coordinator.HasPassed(Tutorialisation.Steps.TutorialHarvestBot) ? World.TechnologyState.HarvestBotCount : 0;

			for (int i = PickerBots.Count; i > botCount; i--) {
				KillBot();
			}

			for (int i = PickerBots.Count; i < botCount; i++) {
				SpawnBot();
			}

			UpdateBots(PickerBots, dt, true);
			UpdateBots(FleaBots, dt, false);

			// Reused buffers, rebuilt each tick and cleared at the end.
			List<PlantFriendly> flowered = _floweredPlants;
			List<PlantFriendly> fallback = _fallbackPlants;

			for (int i = 0; i < World.EPlantFriendlys.Count; i++) {

				PlantFriendly plant = World.EPlantFriendlys[i];
				if(plant == null)
					continue;

				if (plant.IsAttacking)
					continue;

				// fallback holds every plant that is not attacking; flowered holds only flowered plants
				// that have settled for 0.2 s.
				fallback.Add(plant);

				if (plant.IsFlowered && plant.TimeSinceState > 0.2f) {
					flowered.Add(plant);
				}
			}

			// Plants already targeted are removed, so no two bots are handed the same plant.
			PruneTargets(PickerBots, flowered);
			PruneTargets(FleaBots, flowered);

			if (flowered.Count == 0) {
				PruneTargets(PickerBots, fallback);
				PruneTargets(FleaBots, fallback);
			}

			// Picker bots get nothing while any flea bot exists; flea bots fall back to any
			// non-attacking plant when none is flowered.
			FindTargetsForBots(PickerBots, FleaBots.Count > 0 ? null : flowered);
			FindTargetsForBots(FleaBots, flowered.Count > 0 ? flowered : fallback);

			// In background simulation, each targeted bot is advanced an extra random 0 to 0.7 s
			// to stagger them.
			if (Game.IsBackgroundSim) {
				for (int i = 0; i < PickerBots.Count; i++) {
					var bot = PickerBots[i];

					if (bot.TargetPlant == null)
						continue;

					bot.SimUpdate(TimeSpan.FromSeconds(UnityEngine.Random.Range(0f, 0.7f)));
				}

				for (int i = 0; i < FleaBots.Count; i++) {
					var bot = FleaBots[i];

					if (bot.TargetPlant == null)
						continue;

					bot.SimUpdate(TimeSpan.FromSeconds(UnityEngine.Random.Range(0f, 0.7f)));
				}
			}

			flowered.Clear();
			fallback.Clear();
		}
	}

	public void Kill(FleaBot bot)
	{
		FleaBots.Remove(bot);
		Destroy(bot.gameObject);
	}

	void FindTargetsForBots<T>(List<T> bots, List<PlantFriendly> plants) where T : PickerBot
	{
		for (int i = 0; i < bots.Count; i++) {
			var bot = bots[i];

			// A bot keeps a plant that is still ready to pick, and waits out its travel time
			// (flea: TotalDuration plus its Random; picker: JumpDuration plus 0.04 s) before
			// retargeting.
			if(bot.TargetPlant is PlantFriendly &&
				((PlantFriendly) bot.TargetPlant).IsReadyForPick)
				continue;

			if (bot is FleaBot) {
				if(bot.TimeSinceTarget <= FleaBot.TotalDuration + bot.Random)
					continue;
			}
			else {
				if (bot.TimeSinceTarget <= PickerBot.JumpDuration + 0.04f)
					continue;
			}

			if (plants != null && plants.Count > 0) {
				// A random plant is taken and removed from the list; with none left, a GroBot
				// returns to the mother plant.
				int chosen = UnityEngine.Random.Range(0, plants.Count);
				bot.SetTarget(plants[chosen]);
				plants.RemoveAt(chosen);
			}
			else if (bot is GroBot && !(bot.TargetPlant is PlantMother)) {
				bot.SetTarget(this, PickerBot.SkipInitJump);
			}
		}
	}

	void PruneTargets<T>(List<T> bots, List<PlantFriendly> plants) where T : PickerBot
	{
		for(int i = 0; i < bots.Count; i++) {
			var bot = bots[i];

			if(bot.TargetPlant is PlantFriendly) {
				plants.Remove((PlantFriendly)bot.TargetPlant);
			}
		}
	}

	void UpdateBots<T>(List<T> bots, TimeSpan dt, bool pick) where T : PickerBot
	{
		for (int i = 0; i < bots.Count; i++) {
			bots[i].SimUpdate(dt);
		}

		for (int i = 0; i < bots.Count; i++) {

			var bot = bots[i];

			if (!(bot.TargetPlant is PlantFriendly))
				continue;

			float pickTime = (bot is GroBot) ? GroBot.TotalDuration : FleaBot.TotalDuration;
			// A base of 3 s with factor 2 gives Lerp(0.7, 3, 0.5) = 1.85 s; Lerp clamps, so
			// factors below 1 keep the full time.
			pickTime = Mathf.Lerp(0.7f, pickTime + bot.Random, 1f / World.TechnologyState.HarvestBotFactor);

			if (bot.TimeSinceTarget > pickTime) {

				// Picker bots pick the plant; flea bots discard it.
				if (pick) {
					((PlantFriendly) bot.TargetPlant).Pick();
				}
				else {
					((PlantFriendly) bot.TargetPlant).Discard();
				}
			}
		}
	}

// --- Debug ---

	public void OnDrawGizmosSelected()
	{
		for (int i = 0; i < chillPositions.Length; i++) {
			Gizmos.DrawWireSphere(StarPivot.TransformPoint(chillPositions[i]), 0.1f);
		}
	}

	public Vector3 GetChillOffset(PickerBot bot)
	{
		if (PickerBots.Count == 1) {
			// A lone bot gets a random offset within 0.3 in x and y around (0, 0, 0.5), scaled by
			// 20.
			return (Vector3.Scale(UnityEngine.Random.insideUnitSphere, new Vector3(0.3f, 0.3f, 0f)) + new Vector3(0f, 0f, 0.5f)) * 20f;
		}

		int i = PickerBots.IndexOf(bot);
		// Other bots use their list index modulo six, so index 7 uses entry 1; with three or fewer
		// bots the point sits halfway from (0, 0, 0.4) to that entry.
		return Vector3.Lerp(new Vector3(0f, 0f, 0.4f), chillPositions[i % chillPositions.Length], PickerBots.Count <= 3 ? 0.5f : 1f) * 20f;
	}

// --- Data ---

	public void PlaySpawn()
	{
		enableWarm = false;
		Animator.Play("Grow");
	}

	public void SetDancing(bool dancing)
	{
		Animator.SetBool("Dance", dancing);
	}

	public bool TapTrigger(Vector3 pos)
	{
		Animator.SetTrigger("Tap");
		Scene.Instance.AudioManager.SFX_TapMother.PlayOrNull();
		Game.IncreaseSeeder(0.1f);

		// Always reports the tap as handled.
		return true;
	}
}
