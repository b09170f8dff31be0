/*
 * Holds a gate that planets reveal and unlock, recording each source's id as a bit in a seen mask
 * and an unlock mask. The first unlock bit shows its visuals, plays the charge particles and the
 * Open animation, and tells the galaxy manager its galaxy is complete. Prestige clears both masks,
 * and Serialize carries them through save data.
 */
using UnityEngine;

public class SFarGate : SolarEntity, IUnlockable
{
	public Animator Animator;
	public ParticleSystem[] ChargeParticles;

	public Transform Visuals;

	private int seenMask = 0;
	private int unlockMask = 0;

	public override float ExtentsSize
	{
		get
		{
			// Returning -1 while no unlock bit is set makes SolarManager.AugmentExtents leave the
			// gate out of camera framing.
			return unlockMask == 0 ? -1f : base.ExtentsSize;
		}
	}

	public void OnEnable()
    {
        base.OnEnable();
        Invoke("WarmAnimator", 0f);
    }

    public void WarmAnimator()
	{
		UpdateState();

		if (IsUnlocked && Animator.isActiveAndEnabled)
		{
			Animator.Play("Open", 0, 0f);
			for (int i = 0; i < 10; i++)
			{
				Animator.Update(10f);
			}
		}
	}

	public void PlayUnlockSequence()
	{
		if (!isActiveAndEnabled)
		{
			return;
		}

		UpdateState();
		for (var i = 0; i < ChargeParticles.Length; i++)
		{
			ChargeParticles[i].Play();
		}

		Animator.Play("Open");
	}

	private void UpdateState()
	{
		Visuals.gameObject.SetActive(IsUnlocked);
	}

	public int GetRegulatorSeenCount()
	{
		return Mathf2.CountBits(seenMask);
	}

	public int GetRegulatorUnlockCount()
	{
		return Mathf2.CountBits(unlockMask);
	}

	private int GetSourceId (IUnlockable source)
	{
		var id = 0;
		if (source is Planet)
		{
			id = ((Planet)source).GalaxyBinding.PlanetId;
		}
		else Debug.LogError("FGUnlock: Unable to find id for source " + source);

		return id;
	}

	// IUnlockable
	public bool IsRevealed { get { return seenMask != 0; } }
	public void MarkRevealed(IUnlockable source)
	{
		// Planet id 3 sets bit 8 (1 << 3). C# masks an int shift count to five bits, so id 35
		// lands on the same bit as id 3.
		seenMask |= 1 << GetSourceId(source);
	}

	public bool IsUnlockable { get { return IsUnlocked; } }
	public void MarkUnlockable(IUnlockable source)
	{
		MarkUnlock(source);
	}

	public bool IsUnlocked { get { return unlockMask != 0; } }
	public void MarkUnlock(IUnlockable source)
	{
		unlockMask |= 1 << GetSourceId(source);

		var galaxy = Game.GetGalaxy(this);
		if (galaxy != null)
		{
			Game.GalaxyManager.NotifyGalaxyComplete(galaxy);
		}

		PlayUnlockSequence();
	}
	// ~IUnlockable

	public void Prestige()
	{
		seenMask = 0;
		unlockMask = 0;
	}

	/// <summary>
	/// Both masks pass through SerializeInline in a fixed order and the results are written back.
	/// With a null gate, zeros are passed and the results discarded, so the two-value layout stays
	/// the same.
	/// </summary>
	public static void Serialize(Serializer serializer, SFarGate gate)
	{
		var seen = serializer.SerializeInline(gate != null ? gate.seenMask : 0);
		var unlocked = serializer.SerializeInline(gate != null ? gate.unlockMask : 0);

		if (gate != null)
		{
			gate.seenMask = seen;
			gate.unlockMask = unlocked;
		}
	}
}
