/*
 * A bot hops onto a target friendly plant or mother plant and then rides along with it. SetTarget
 * restores the old plant's melon animation speed, slows the new one, resets the timer, plays the
 * jump clip and picks a resting offset. Each SimUpdate advances the timer. Between SkipInitJump
 * and JumpDuration it eases the position toward the target with an arc added on top. After
 * JumpDuration it pins the bot to the target point.
 */
using System;
using UnityEngine;


public class PickerBot : MonoBehaviour
{
	public const float SkipInitJump = 0.17f; // wait until this amount has passed
	public const float JumpDuration = 0.7f;
	public const float TotalDuration = 5f;
	public const float MaximumCapacity = 6;

	[NonSerialized] public MonoBehaviour TargetPlant;
	Vector3 chillOffset;
	public float Random;
	public Animator Animator;
	[NonSerialized] public float TimeSinceTarget = 100f;

	//=========================================================================

	public virtual void Initialise(PlantMother mother)
	{
	}

	//=========================================================================

	public virtual void SimUpdate(TimeSpan dt)
	{
		// The timer advances even with no target, so a later SetTarget always resets it to zero.
		TimeSinceTarget += (float) dt.TotalSeconds;
		if(TargetPlant != null && isActiveAndEnabled) // this shouldn't get true if not active, but handle it anyway
		{
			Vector3 targetpos = Vector3.zero;
			if(TargetPlant is PlantFriendly)
			{
				PlantFriendly plant = (PlantFriendly) TargetPlant;
				Transform ftf = plant.MelonAnim != null ? plant.MelonAnim.FruitPivot.transform : plant.transform;
				targetpos = ftf.TransformPoint(chillOffset);
			}
			else if(TargetPlant is PlantMother)
			{
				PlantMother mom = (PlantMother) TargetPlant;
				targetpos = mom.StarPivot.TransformPoint(chillOffset);
			}

			float t = TimeSinceTarget;
			float skipt = SkipInitJump;
			float jumpdur = JumpDuration;
			if(t > jumpdur)
				transform.position = targetpos;
			else if(t > skipt) // wait for an initial jump before reaching the target
			{
				// Last step's arc height is taken off before the lerp and this step's is added
				// after it. This keeps the arc out of the eased path, so the height follows
				// GetJump exactly.
				float lt = TimeSinceTarget - (float) dt.TotalSeconds;
				transform.position -= this.GetJump(Mathf.InverseLerp(skipt, jumpdur, lt));

				transform.position = Vector3.Lerp(transform.position, targetpos,
					Easing.StatefulPowerInOut(t - skipt, (float) dt.TotalSeconds, jumpdur - skipt));

				transform.position += this.GetJump(Mathf.InverseLerp(skipt, jumpdur, t));
			}

			// On a mother plant the bot turns to follow the star pivot; otherwise it keeps
			// identity rotation.
			transform.localRotation = TargetPlant is PlantMother? Quaternion.LookRotation(Vector3.forward, ((PlantMother)TargetPlant).StarPivot.forward) : Quaternion.identity;
		}	
	}

	//=========================================================================

	public Vector3 GetJump(float timeN)
	{
		// Height is 3 × √sin(πt): 0 at the ends, 3 at t 0.5, and about 2.52 at t 0.25.
		timeN = Mathf.Clamp01(timeN);
		return new Vector3(0, 3f, 0) *  
			Mathf.Sqrt(Mathf.Clamp01(Mathf.Sin(timeN * Mathf.PI)));
	}

	//=========================================================================

	public virtual void SetTarget(MonoBehaviour plant, float time = 0)
	{
		// The old target's animation goes back to full speed before it is replaced, and the new
		// target's drops to 0.2.
		if(TargetPlant is PlantFriendly)
			SetAnimSpeed((PlantFriendly) TargetPlant, 1);
		TargetPlant = plant;
		if(TargetPlant is PlantFriendly)
			SetAnimSpeed((PlantFriendly) TargetPlant, 0.2f);
		TimeSinceTarget = 0;
		if(Animator != null && Animator.isActiveAndEnabled)
			Animator.Play("Jump", 0, time / JumpDuration);
		// A friendly plant gets a fixed offset of half a unit back, and a mother plant chooses one
		// for each bot.
		chillOffset = TargetPlant is PlantFriendly ? Vector3.back * 0.5f :
			TargetPlant is PlantMother ? ((PlantMother) TargetPlant).GetChillOffset(this) :
			Vector3.zero;
		this.Random = UnityEngine.Random.Range(-1f, 1f);
	}

	void SetAnimSpeed(PlantFriendly plant, float speed)
	{
		if(plant.MelonAnim != null)
			plant.MelonAnim.Animator.speed = speed;
	}

	//=========================================================================
}
