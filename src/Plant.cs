/*
 * A plant advances GrowthProgress from 0 to 1 and moves through the States values, with each
 * change timestamped and reported to the World. Its visuals live in a pooled MelonAnim, taken in
 * OnEnable and given back when deactivated or destroyed. WarmAnimator jumps the animator to the
 * pose for spawning, growing or flowering. Update passes attack state and progress to the animator
 * each frame. IdleGrow and Grow cap progress at 1 and act only while Growing. Entering Complete
 * resets Yield and may double it.
 */
using System;
using UnityEngine;

//=============================================================================

public class Plant : MapEntity
{
	public enum States
	{
		Growing = 0, Complete = 1, Attacking = 2,
		Flowered = 3, Dying = 4,
	}

	//=========================================================================

	public MelonAnim MelonAnim;
	public float GrowthProgress;
	public int Yield = 1;
	protected States state;
	public Mesh[] YieldMeshes;

	/// <summary>
	/// Both start at -10, so the elapsed-time values are large unless these fields are set.
	/// </summary>
	protected float spawnTime = -10;
	protected float lastGrowTime = -10;
	protected float stateTime; // time
	
	//=========================================================================

	public int ANIM_SpawnHash => MelonAnim.ANIM_SpawnHash;
	public int ANIM_DieHash => MelonAnim.ANIM_DieHash;
	public int ANIM_GrowHash => MelonAnim.ANIM_GrowHash;
	public int ANIM_FlowerHash => MelonAnim.ANIM_FlowerHash;

	//-------------------------------------------------------------------------

	public float TimeSinceState =>time - stateTime;
	public float TimeSinceSpawn =>time - spawnTime;
    public float TimeSinceGrow => time-lastGrowTime;
    /// <summary>
    /// Returns -1 while the plant is not fully grown.
    /// </summary>
    public float TimeSinceGrown => IsGrown? TimeSinceGrow : -1;
	public bool IsGrowing => state == States.Growing;
	public bool IsGrown => GrowthProgress >= 1f;
	public bool IsFlowered => state == States.Flowered;
	public bool IsDead => state == States.Dying;
	public bool IsAttacking => state == States.Attacking;
	
	// has a pickable fruit?
	public virtual bool IsReadyForPick => GrowthProgress >= 1f && TimeSinceGrow > PickerBot.JumpDuration;
	// has reached maturity and is (probably) generating stars
	public virtual bool HasGrown => this.IsGrown;

	//=========================================================================

	new public void Awake()
	{
		base.Awake();
	}

	public void OnEnable()
	{
		// The pooled animation is taken before WarmAnimator, which needs it to set the pose.
		World.CellTypes.MelonAnimPool.TakeMelonAnim(ref MelonAnim, this);
		WarmAnimator();
	}

	public void OnDisable()
	{
	}

	//-----------------------

	public States GetState()
	{
		return this.state;
	}

	public virtual void SetState(States state_, bool force = false)
	{
		// Setting the current state again does nothing unless force is set, so stateTime and the
		// World notification stay as they are.
		if(state == state_ && !force)
			return; // ignore

		// Going back to Growing from Complete or Flowered means the fruit was picked.
		if(state_ == States.Growing && (state == States.Complete || state == States.Flowered))
		{
			if(this.MelonAnim != null)
				this.MelonAnim.NotifyPicked();
		}

		this.state = state_;
		this.stateTime = time;
		if(this.World != null)
			this.World.NotifyPlantState(this);
		switch(this.state)
		{
			case States.Complete:
				GrowthProgress = 1;
				Yield = 1;
				// Yield is reset to 1 first, so with a chance of 0.25 a quarter of completions
				// yield 2.
				if(UnityEngine.Random.value <= World.TechnologyState.FruitDoubleYieldChance)
					Yield *= 2;
				break;
			case States.Flowered: 
				GrowthProgress = 1;
				break;
		}
		UpdateStateVisuals();
	}

	protected virtual void UpdateStateVisuals()
	{
		if(MelonAnim != null)
		{
			bool pickable = state == States.Complete || state == States.Flowered;
			MelonAnim.SetFlowered(pickable, Yield);
		}
	}

	//-----------------------

	public virtual void IdleGrow(float dt, float factor)
	{
		// Example: dt 0.5 and factor 0.1 add 0.05 of progress. lastGrowTime changes only while
		// growth is still happening.
		float amt = dt * factor;
		if(IsGrowing && GrowthProgress < 1f)
		{
			GrowthProgress = Mathf.Min(GrowthProgress + amt, 1f);
			lastGrowTime = time;
		}
	}

	public virtual void Grow(float amount = 100)
	{
		if(IsGrowing && GrowthProgress < 1f)
		{
			// The default amount of 100 fills progress to 1 in one call.
			GrowthProgress = Mathf.Min(GrowthProgress + amount, 1f);
			// While the world is loading, progress is restored without touching the grow time or
			// playing the tap animation.
			if(World != null && !World.IsLoading)
			{
				lastGrowTime = time;
				if(MelonAnim != null)
					MelonAnim.NotifyTapped();
			}
		}
	}

	//=========================================================================

	public void Update()
	{
		UpdateAnimators();

		if(MelonAnim != null)
			MelonAnim.SetStatic(this.TimeSinceSpawn > 1 && (state == States.Flowered || (state == States.Growing && GrowthProgress < 0.1f)));
	}

	public void SimUpdate(TimeSpan dt)
	{
	}

	//=========================================================================

	public virtual void WarmAnimator()
	{
		UpdateStateVisuals();
		if(isActiveAndEnabled && MelonAnim != null)
		{
			// Within 0.1 seconds of spawning the spawn or die clip plays from its start. A grown
			// or attacking plant sits at the end of the flower clip. Otherwise the grow clip is
			// posed at the current progress.
			if(TimeSinceSpawn < 0.1f)
				this.MelonAnim.Play(IsDead? ANIM_DieHash : ANIM_SpawnHash, 0);
			else if(GrowthProgress >= 1f || IsAttacking)
				this.MelonAnim.Play(ANIM_FlowerHash, 1);
			else
				this.MelonAnim.Play(ANIM_GrowHash, Mathf.Clamp01(GrowthProgress));
		}
	}

	//=========================================================================

	protected virtual void UpdateAnimators(float dt = 0)
	{
		if(this.MelonAnim != null)
			MelonAnim.UpdateAnimators(this.IsAttacking, this.GrowthProgress);
	}

	//=========================================================================

	public override char GetData()
	{
		return '\0';
	}

	public override void SetData(char edata)
	{
	}

	public override void NotifyActivation(bool active)
	{
		// A deactivated plant hands its animation back to the pool; OnEnable takes one again.
		if(!active)
			this.World.CellTypes.MelonAnimPool.ReturnMelonAnim(ref MelonAnim);
		base.NotifyActivation(active);
	}

	public override void Destroy()
	{
		// The animation goes back to the pool before the game object is destroyed.
		this.World.CellTypes.MelonAnimPool.ReturnMelonAnim(ref MelonAnim);
		base.Destroy();
	}

	//=========================================================================
}
