/*
 * Pairs a resource id with an amount, where negative ids stand for payment types rather than game
 * resources.
 */
using System;
using UnityEngine;

[Serializable]
public struct ResourceSet
{
	public static readonly ResourceSet Zero = new ResourceSet(0, 0f);

	public int ResourceId;
	public float Amount;

	public string ResourceName { get { return GetResourceName(ResourceId); } }
	/// <summary>
	/// Holds exactly for values equal to Zero.
	/// </summary>
	public bool IsFree { get { return ResourceId == 0 && Amount == 0f; } }

	public ResourceSet(int resourceId, float amount)
	{
		ResourceId = resourceId;
		Amount = amount;
	}

	public override string ToString()
	{
		var amnt = string.Empty;
		// A zero or negative amount produces an empty string.
		if(Amount > 0f)
			amnt += (amnt.Length > 0 ? ", " : string.Empty) + UIGame.StringifyValue(Amount, false) + " " + ResourceName;
		return amnt;
	}

	public bool GetCost(ref string costType, ref double costAmnt)
	{
		if(Amount > 0f)
		{
			costType = ResourceName;
			costAmnt = Amount;
			return true;
		}

		return false;
	}

	public static ResourceSet operator*(ResourceSet set, float amnt)
	{
		return new ResourceSet(set.ResourceId, set.Amount * amnt);
	}

	public enum PaymentTypes
	{
		None = 0,
		IAP = 1,
		Facebook = 2,
		Twitter = 3,
		Review = 4,
		MoreGames = 5,
		SharkJump = 6,
	}

	public static PaymentTypes GetPaymentType(int resourceId)
	{
		if(resourceId >= 0)
			return PaymentTypes.None;

		// The id is negated into the enum, so -1 gives IAP, which GetResourceName shows as "$".
		return (PaymentTypes)(-resourceId);
	}

	public static string GetResourceName(int resourceId)
	{
		if(resourceId < 0)
		{
			var payment = GetPaymentType(resourceId);
			return payment == PaymentTypes.IAP ? "$" : (int)payment != 0 ? payment.ToString() : "<Unknown>";
		}

		var res = Game.Instance != null ? Game.Instance.Resources : null;

		// Non-negative ids index Game.Instance.Resources; with no game the name is "<Unknown>",
		// and ids past the array give "<out of range>".
		return res == null ? "<Unknown>" : resourceId >= res.Length ? "<out of range>" : res[resourceId].Name;
	}
}
