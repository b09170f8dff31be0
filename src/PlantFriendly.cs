/*
 * Runs a harvestable plant on the world grid through Growing, Complete, Flowered and Dying states,
 * plus an Attacking state that holds it while enemies it has seized are still alive. SimUpdate
 * advances growth, Update tends the attack vines and the dying countdown, and a pick by a player
 * or bot delivers yield and resets the plant to Growing. Growing for the first time, and enabling
 * harvest vines, widen the revealed and cultivated area around GridPosition. GetData packs the
 * grown and vine flags into the entity's save char, and SetData restores them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class PlantFriendly : Plant
{
	public const float EstimatedPickDuration = 20f;

	public int Vine_RevealRange;

	public int Spawn_CultivateRange = 1;
	public int Complete_RevealRange = 2;
	public int Complete_CultivateRange = 1;
	public int Vine_CultivateRange = 1;

	public AttackVine AttackVinePrefab;
	public Animator HexVinePrefab;

	public List<AttackInstance> Attacking = new List<AttackInstance>();

	private Animator hexVine;

	/// <summary>
	/// True unless NotifySpawned cleared it, so only freshly spawned plants get the completion
	/// reveal and cultivate in NotifyComplete.
	/// </summary>
	[NonSerialized]
	private bool hasGrown = true;
	[NonSerialized]
	private bool hasVines = false;
	/// <summary>
	/// When set, UpdateAnimators keeps the harvest-vine visual hidden even though hasVines is true.
	/// </summary>
	[NonSerialized]
	private bool holdVineVisuals = false;

	//--SaveData--
	private char _GrownMask = ' ';
	private char _VinesMask = '@';

	public virtual float AutoPickDuration
	{
		get
		{
			// Zero disables auto-picking in SimUpdate; with vines and World.HasHarvest, a flowered
			// plant picks itself 8 s after flowering.
			return hasVines && World.HasHarvest ? 8f : 0f;
		}
	}

	public override bool HasGrown
	{
		get
		{
			return hasGrown;
		}
	}

	public bool HasVines
	{
		get
		{
			return this.hasVines;
		}
	}

	public override bool IsReadyForPick
	{
		get
		{
			// A plant that holds enemies cannot be picked until Update has cleared every attack.
			return base.IsReadyForPick && Attacking.Count == 0;
		}
	}

	//----Initialisation----

	public override void Initialise(World world)
	{
		base.Initialise(world);

		// A spawnTime of zero marks a plant that has not been through NotifySpawned, so it is
		// treated as freshly spawned.
		if (spawnTime == 0) {
			NotifySpawned();
		}

		PostInitialise();
	}

	public virtual void PostInitialise()
	{
		World.PushAttackState(this);

		// While loading, a random index per cell decides whether the plant starts fully grown.
		if (World.IsLoading && ShouldBeGrown(GridPosition.GetCellRandomI())) {
			Grow(100f);
		}
	}

	//----Picking----

	public virtual void Pick(bool isUser = false)
	{
		if (World == null)
			return;

		if (Game == null)
			return;

		var game = Game;
		var scene = Scene.Instance;

		SetState(States.Growing);
		GrowthProgress = 0f;

		// Yield is scaled by the technology factor and delivered as the second ResourceSet
		// component; the popup and sounds appear only for a visible plant outside loading and
		// background simulation.
		float yield = Yield;
		yield *= World.TechnologyState.MelonIncomeFactor;

		game.DeliverResource(new ResourceSet(0, yield));

		if (isActiveAndEnabled && !World.IsLoading && !game.IsBackgroundSim) {
			if (game.Incomes.SeedIncomePrefab != null) {
				var income = game.Incomes.SeedIncomePrefab.Instantiate(World.transform.parent);
				income.transform.position = transform.position + Vector3.up;
				income.AddAmount(yield);
			}

			if (scene != null) {
				var am = Scene.Instance.AudioManager;

				if (isUser) {
					am.MelonPickTap.PlayOrNull(transform.position);
				} else {
					am.MelonPickBot.PlayOrNull(transform.position);
				}
			}
		}

		if (isUser) {
			if (scene != null) {
				Scene.Instance.NotifySaveAction();
			}
		}
	}

	public void Discard()
	{
		// Resets a grown plant like Pick does but delivers nothing and shows a LOST! popup
		// instead.
		if (!IsGrown)
			return;

		SetState(States.Growing);
		GrowthProgress = 0f;

		if (isActiveAndEnabled) {
			var income = Game.Incomes.LostIncomePrefab.Instantiate(World.transform.parent);
			income.transform.position = transform.position + Vector3.up;
			income.SetText("LOST!");
		}
	}

	//----Events----

	public override void SetState(States state_, bool force = false)
	{
		// While enemies are held, a request for Complete becomes Attacking so the plant stays
		// unpickable; NotifyComplete still runs for both states.
		if (Attacking.Count > 0 && state_ == States.Complete) {
			state_ = States.Attacking;
		}

		base.SetState(state_, force);

		switch (state) {
		case States.Attacking:
			for (int i = 0; i < Attacking.Count; i++) {
				var attack = Attacking[i];
				var vine = attack.Vine;
				var enemy = attack.Enemy;

				// BeginAttacking creates vines hidden; each one is shown here once and plays its
				// Prepare clip, so Id 0 plays Prepare1.
				if (enemy == null || vine.gameObject.activeSelf)
					continue;

				vine.gameObject.SetActive(true);

				if (vine.Animator.isActiveAndEnabled) {
					vine.Animator.Play("Prepare" + (attack.Id + 1));
				}
			}

			NotifyComplete();
			break;
		case States.Complete:
			NotifyComplete();
			break;
		case States.Flowered:
			break;
		case States.Dying:
			break;
		}
	}

	public virtual void NotifySpawned()
	{
		hasGrown = false;

		if (World != null) {
			spawnTime = time;
			World.CultivateRange(GridPosition, Spawn_CultivateRange);
		} else
			spawnTime = 0f;
	}

	void NotifyComplete()
	{
		// hasGrown makes the reveal and cultivate a one-time reward per spawn.
		if (hasGrown)
			return;

		if (Complete_RevealRange >= 0) {
			SetRevealRange(Complete_RevealRange);
		}

		if (World != null && Complete_CultivateRange >= 0) {
			World.CultivateRange(GridPosition, Complete_CultivateRange);
		}

		hasGrown = true;
	}

	//----Data----

	public void SimUpdate(TimeSpan dt)
	{
		base.SimUpdate(dt);

		switch (state) {

		case States.Attacking:
			if (Attacking.Count == 0) {
				if (MelonAnim != null)
					MelonAnim.NotifyPicked();
				SetState(States.Growing);
				GrowthProgress = 0f;
			}
			break;
		case States.Growing:
			// A visible plant waits for its grow animation to finish; otherwise it completes 0.5 s
			// into Growing once progress reaches 1.
			if (isActiveAndEnabled && MelonAnim != null) {
				if (GrowthProgress >= 1f && MelonAnim.IsNotPlaying(ANIM_GrowHash)) {
					SetState(States.Complete);
				}
			} else {
				if (TimeSinceState > 0.5f && GrowthProgress >= 1f) {
					SetState(States.Complete);
				}
			}
			break;
		case States.Complete:
			if (TimeSinceState > 1f) {
				SetState(States.Flowered);
			}
			break;
		case States.Flowered:
			if (AutoPickDuration > 0 && TimeSinceState > AutoPickDuration) {
				Pick();
			}
			break;
		}
	}

	public void Update()
	{
		for (int i = 0; i < Attacking.Count; i++) {
			AttackInstance attack = Attacking[i];
			var enemy = attack.Enemy;

			// A destroyed enemy ends the attack: the ground is cultivated again, the vine is
			// destroyed, and i steps back so the next entry is not skipped.
			if (enemy == null) {
				NotifyAttackComplete();
				
				Destroy(attack.Vine.gameObject);
				Attacking.RemoveAt(i--);
				continue;
			}

			// The vine strikes half a second after the enemy dies; only the first attacker (Id 0)
			// takes the enemy onto its attack pivot.
			if (enemy.IsDead && enemy.TimeSinceAttack > 0.5f) {
				if (attack.Vine.Animator.isActiveAndEnabled) {
					attack.Vine.Animator.SetTrigger("Attack");
				}

				var attackPivot = attack.Vine.AttackPivot;

				if (attack.Id == 0 && enemy.transform.parent != attackPivot) {
					enemy.transform.SetParent(attackPivot);
				}
			}
		}

		switch (state) {
		case States.Dying:
			if (TimeSinceState > 1f) {
				Destroy(gameObject);
			}
			break;
		}

		base.Update();
	}

	void NotifyAttackComplete()
	{
		World.CultivateRange(GridPosition, Spawn_CultivateRange);
	}

	public override void WarmAnimator()
	{
		base.WarmAnimator();
		UpdateAnimators();

		// Animators are stepped two seconds ahead so they show settled poses.
		if (hexVine && hexVine.isActiveAndEnabled) {
			hexVine.Update(2f);
		}

		for (int i = 0; i < Attacking.Count; i++) {
			var vine = Attacking[i].Vine;

			if (vine.Animator.isActiveAndEnabled) {
				vine.Animator.Update(2f);
			}
		}
	}

	protected override void UpdateAnimators(float dt = 0f)
	{
		base.UpdateAnimators(dt);

		if (hexVine != null && !hexVine.gameObject.activeSelf &&
			HasVines && !holdVineVisuals) {
			hexVine.gameObject.SetActive(true);
		}
	}

	public bool EnableHarvestVines(bool holdVisuals = false)
	{
		if (HexVinePrefab == null)
			return false;

		if (hexVine == null) {
			hexVine = HexVinePrefab.Instantiate(transform);
		}

		// The first call takes holdVisuals as given; later calls can only release a hold, never
		// set one.
		if (hasVines) {
			if (!holdVisuals)
				holdVineVisuals = false;
		} else {
			holdVineVisuals = holdVisuals;
		}

		// Only the first enabling returns true and widens reveal and cultivation.
		if (hasVines)
			return false;

		hasVines = true;
		World.RevealRange(GridPosition, Vine_RevealRange);
		World.CultivateRange(GridPosition, Vine_CultivateRange);

		return true;
	}

	public void BeginAttacking(Enemy enemy)
	{
		// The vine faces the enemy across the horizontal plane at its own height, then gets the
		// prefab's local rotation on top.
		var vine = AttackVinePrefab.Instantiate(transform);
		vine.transform.LookAt(enemy.transform.position.XZ().Y(vine.transform.position.y));
		vine.transform.rotation *= AttackVinePrefab.transform.localRotation;
		vine.gameObject.SetActive(false);

		Attacking.Add(new AttackInstance {
			Enemy = enemy,
			Vine = vine,
			Id = enemy.AttackCount
		});

		enemy.NotifyAttacked(this);
		// Re-applying the current state runs SetState's switch, so a Complete plant turns
		// Attacking and an Attacking one shows the new vine.
		SetState(state); //Refresh state
	}

	public AttackInstance GetAttack(Enemy target)
	{
		for (int i = 0; i < Attacking.Count; i++) {
			if (Attacking[i].Enemy == target) {
				return Attacking[i];
			}
		}

		// When the target is not found, the default instance has a null Enemy and Vine.
		return default(AttackInstance);
	}

	public override char GetData()
	{
		char edata = base.GetData();

		// A grown plant always stores a flag: cell data of 0 is not handed to the entity on load,
		// and SetData is what reveals its range again.
		if (hasGrown)
			edata |= _GrownMask;
		
		if (hasVines)
			edata |= _VinesMask;

		return edata;
	}

	public override void SetData(char edata)
	{
		if ((edata & _GrownMask) != 0) {
			edata &= (char) ~_GrownMask;
			hasGrown = true;
			SetRevealRange(Complete_RevealRange);
		}
		
		// hasVines is set first, so EnableHarvestVines only creates the vine visual here and
		// returns before revealing or cultivating.
		if ((edata & _VinesMask) != 0) {
			edata &= (char) ~_VinesMask;
			hasVines = true;
			EnableHarvestVines();
		}

		base.SetData(edata);

		// Loaded plants get random progress below 0.9, or a random point inside the auto-pick
		// wait, so they do not all finish together.
		if (IsGrowing) {
			GrowthProgress = UnityEngine.Random.value * 0.9f;
		} else if (IsFlowered) {
			stateTime = time - UnityEngine.Random.value * AutoPickDuration;
		}
	}

	public void Die()
	{
		SetState(States.Dying);

		World.UnbindEntity(this);
		World.RequireCellType_Wrap(GridPosition, 'G', EntityLoadState.Initialised);

		var cost = World.RequireCellEntity_Wrap(GridPosition, true) as EPlantCost;

		if(cost != null) {
			cost.Delay(1.5f);
		}
	}

	public static bool ShouldBeGrown(int rndI, float chance = 0.7f)
	{
		// With chance 0.7 the threshold is 23.1, so remainders 0 to 23 pass: 24 of 33 values.
		return (rndI % 33) < (chance * 33f);
	}

	public struct AttackInstance
	{
		public Enemy Enemy;
		public AttackVine Vine;
		public int Id;
	}
}
