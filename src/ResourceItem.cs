/*
 * Tracks a resource's real amount plus a displayed amount that catches up to it over time. Deliver
 * adds to Amount at once and can register a timed modifier. GetDisplayAmount then subtracts the
 * unfinished share of each live modifier, so the shown value climbs from the old total to the new
 * one over the modifier's duration. It also drops each modifier once its progress reaches 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceItem : MonoBehaviour
{
    [System.Serializable]
	public class Modifier
	{
		public float StartTime;
		public float Duration;
		public float Amount;
	}

	public Sprite Icon;
	public float Amount;
	private List<Modifier> modifiers = new List<Modifier>(); 

	public string Name
	{
		get
		{
			return name;
		}
	}
	
	public static implicit operator float(ResourceItem item)
	{
		return item.Amount;
	}

	public Modifier CreateDisplayModifier(float amount, float duration, float delay=0f)
	{
		var modifier = new Modifier();
		modifier.StartTime = Time.time + delay;
		modifier.Duration = duration;
		modifier.Amount = amount;
		
		modifiers.Add(modifier);
		return modifier;
	}

	public double GetDisplayAmount(bool floor=true)
	{
		var amount = (double)Amount;
		
		for (int i = 0; i < modifiers.Count; i++)
		{
			var modifier = modifiers[i];
			var progress = Mathf2.Unlerp(0f, modifier.Duration, Time.time - modifier.StartTime);
			if (progress >= 1f)
			{
				// The post-decrement keeps i on the element that shifted into the removed slot, so
				// that element is not skipped.
				modifiers.RemoveAt(i--);
				continue;
			}

			// Example: Amount 100 after a delivery of 30 with progress 0.5 gives 100 - 30 * 0.5 =
			// 85 shown.
			amount -= modifier.Amount * (1f - progress);
		}

		return floor ? Mathf.Floor((float)amount) : amount;
	}

	public bool CanAfford(float amount)
	{
		return Amount >= amount;
	}

	public bool TakeWhole(float amount)
	{
		if (Amount < amount)
		{
			return false;
		}

		Amount -= amount;
		return true;
	}

	/// <summary>
	/// Unlike TakeWhole, this clamps to what is held and returns the amount actually removed:
	/// holding 5 and taking 8 returns 5 and leaves 0.
	/// </summary>
	public double Take(float amount)
	{
		if (Amount < amount)
		{
			amount = Amount;
		}

		Amount -= amount;
		return amount;
	}

	public Modifier Deliver(float amount, float duration=-1f, float delay=-1f)
	{
		Amount += amount;
		// With the default duration and delay of -1 the sum is negative, so no modifier is made;
		// negative deliveries never get one either.
		if (amount >= 0 && duration + delay >= 0f)
		{
			return CreateDisplayModifier(amount, duration, delay);
		}

		return null;
	}
}
