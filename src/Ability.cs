using System;
using UnityEngine;


/// <summary>
/// A timed boost: while active its Upgrade is applied to the global technology state scaled by
/// Power. The cooldown runs from the invoke for Duration plus Recharge seconds. Buying the first
/// level of PowerTech unlocks it; later levels raise the power, levels of DurationTech the duration.
/// </summary>
public class Ability : MonoBehaviour
{
	public const float Never = 1e7f;

	public string Name;
	[Multiline]
	public string Description;
	public Sprite Icon;

	public TechItem PowerTech;
	public TechItem DurationTech;
	public Upgrade Upgrade;

	public float PowerBase = 2f;
	public float PowerStep = 0.5f;
	public float DurationBase = 60f;
	public float DurationStep = 30f;
	public float Recharge = 600f;

	private float timeSinceInvoke = Never;


	public bool Unlocked => (PowerTech == null || PowerTech.PurchaseCount > 0);
	public int PowerLevel => (PowerTech == null ? 0 : Mathf.Max(0, PowerTech.PurchaseCount - 1));
	public int DurationLevel => (DurationTech == null ? 0 : DurationTech.PurchaseCount);
	public float Power => PowerBase + PowerStep * PowerLevel;
	public float Duration => DurationBase + DurationStep * DurationLevel;
	public float Cooldown => Duration + Recharge;

	public bool IsActive => timeSinceInvoke < Duration;
	public bool IsCooldown => timeSinceInvoke < Cooldown;
	public bool IsReady => Unlocked && !IsCooldown;

	public float TimeSinceInvoke => timeSinceInvoke;
	public float TimeTillEnd => Duration - timeSinceInvoke;
	public float TimeSinceCooldownStart => timeSinceInvoke - Duration;
	public float TimeSinceCooldownEnd => timeSinceInvoke - Cooldown;


	public void Invoke(bool free)
	{
		if (!free && !IsReady)
			return;
		timeSinceInvoke = 0f;
		Game.Instance.TechnologyGlobal.MarkUpgradesDirty();
		Scene.Instance.NotifySaveAction();
	}

	public void ResetCooldown()
	{
		timeSinceInvoke = Mathf.Max(timeSinceInvoke, Cooldown);
		Game.Instance.TechnologyGlobal.MarkUpgradesDirty();
		Scene.Instance.NotifySaveAction();
	}

	public bool BeginUnlock()
		=> !Unlocked && Purchase(PowerTech);

	public bool BeginUpgradePower()
		=> Unlocked && Purchase(PowerTech);

	public bool BeginUpgradeDuration()
		=> Purchase(DurationTech);

	private bool Purchase(TechItem item)
	{
		var game = Game.Instance;
		if (!game.CanPurchase(item))
			return false;
		if (!item.GetComponentInParent<Technology>().Purchase(item))
			return false;
		game.TechnologyGlobal.MarkUpgradesDirty();
		return true;
	}

	/// <summary>
	/// Advances the timers; answers true when the ability started or stopped being active.
	/// </summary>
	public bool SimUpdate(float seconds)
	{
		bool wasActive = IsActive;
		timeSinceInvoke = Mathf.Min(timeSinceInvoke + seconds, Never);
		return wasActive != IsActive;
	}

	/// <summary>
	/// The time since the invoke is kept, not a date: the time away is replayed through SimUpdate
	/// after loading.
	/// </summary>
	public static void Serialize(Serializer serializer, Ability item)
	{
		float time = (item != null ? item.timeSinceInvoke : Never);
		serializer.Serialize(ref time);
		if (item != null && serializer.IsReading)
			item.timeSinceInvoke = time;
	}
}
