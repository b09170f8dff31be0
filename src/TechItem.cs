/*
 * Describes one purchasable item as a default level record plus sparse per-level overrides, and
 * tracks how many levels have been bought. GetLevelData builds the full Levels array on first use:
 * each empty field of an override is filled from Default, {{...}} expressions in names and
 * descriptions are evaluated with the level index, and cost grows by CostFactor per level.
 * PullData packs a filled Levels array back into LevelOverrides. NotifyPurchased and
 * ResetPurchaseCount change the count, and Serialize stores it as a single byte.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;


public class TechItem : MonoBehaviour, ISerializedItemChar, ISerializedItemNotable
{
	/// <summary>
	/// Product is filled at runtime by PushProductData, so the price, title and description strings
	/// stay empty until the store has reported this product.
	/// </summary>
	[Serializable]
	public struct IAPData
	{
		public string ProductId;
		public string ProductIdApple;
		public string ProductIdGoogle;
		public string ProductIdMicrosoft;
		public ProductType ProductType;
		
		[NonSerialized]
		public Product Product;

		public bool IsValid => !string.IsNullOrEmpty(ProductId);
		public bool IsPurchasable => (Product != null);
		public string CostStr => (Product == null ? string.Empty : Product.metadata.localizedPriceString);
		public string TitleStr => (Product == null ? string.Empty : Product.metadata.localizedTitle);
		public string DescriptionStr => (Product == null ? string.Empty : Product.metadata.localizedDescription);
	}
	[Serializable]
	public struct LevelData
	{
		public string Name;
		public string Description;
		public Upgrade Upgrade;
		public Sprite Icon;
		public ResourceSet Cost;
		public RequirementData Requirements;
		public IAPData IAP;
		public string[] Codes;


		/// <summary>
		/// A level sold for real money shows the store's localized price; any other level shows the
		/// in-game cost text.
		/// </summary>
		public string CostStr => (IAP.IsValid ? IAP.CostStr : Cost.ToString());
	}
	/// <summary>
	/// GetLevelData searches overrides from the end, so when several share a LevelId, the last one
	/// wins.
	/// </summary>
	[Serializable]
	public struct LevelOverride
	{
		public int LevelId;
		public LevelData Data;
	}
	[Serializable]
	public struct PlanetStateData
	{
		public int PrestiegeId;
		public int GalaxyId;
		public int PlanetId;

		public PlanetStates State;
	}
	[Serializable]
	public struct RequirementData
	{
		public int CoordinatorId;
		public PlanetStateData[] PlanetStates;
		public string[] RequiredStates;
		public TechItem Parent;
	}
	public struct ValueData
	{
		public int Value;
	}


	public char FileId = '#';
	public int MaskId = 1;
	
	public LevelData Default;
	/// <summary>
	/// Has MaxLevels entries once GetLevelData has built it.
	/// </summary>
	[NonSerialized]
	public LevelData[] Levels;

	public int OrderId;
	public bool HideWhenMaxed;
	public bool HideOnIOS;

	/// <summary>
	/// Number of levels bought, which is also the index of the level GetLevelData() returns next.
	/// </summary>
	public int PurchaseCount;
	public int BaseLevel;
	/// <summary>
	/// Zero means no levels: GetLevelData returns Default, ComputeAvailableLevels returns
	/// int.MaxValue and IsComplete stays false.
	/// </summary>
	public int MaxLevels;
	public LevelOverride[] LevelOverrides;

	private static System.Text.StringBuilder builder = new System.Text.StringBuilder();
	/// <summary>
	/// Precedence table for SetValueOP. Level 0 is the outermost, so + and - bind tighter than *
	/// and /: {{2+3*4}} evaluates as (2+3)*4 = 20.
	/// </summary>
	private static char[][] _ops = new char[][]
	{
		new char[] { '*', '/' },
		new char[] { '+', '-' },
	};

	private float purchaseTime = -100f;

	/// <summary>
	/// Growth of the derived cost per level: with a Default cost of 10 and factor 4, level 2 costs
	/// 10 * 4^2 = 160, unless an override sets a positive amount.
	/// </summary>
	public float CostFactor = 4f;
	/// <summary>
	/// Once set, Levels is not rebuilt, so later edits to Default or LevelOverrides are not picked
	/// up.
	/// </summary>
	private bool preprocessed;


	char ISerializedItemChar.FileId => this.FileId;
	bool ISerializedItemNotable.IsNotable => (PurchaseCount > 0);

	public bool IsComplete => (MaxLevels > 0 && PurchaseCount >= MaxLevels);
	public float TimeSincePurchase => Time.time - purchaseTime;


	/// <summary>
	/// Reads Levels, so GetLevelData must already have built it. Only levels with at least one
	/// non-empty field become overrides; all-default levels are dropped.
	/// </summary>
	[ContextMenu("Pull data")]
	public void PullData()
	{
		this.MaxLevels = this.Levels.Length;
		var overrides = new List<LevelOverride>();
		for (int i = 0; i < this.Levels.Length; i++)
		{
			var lvl = this.Levels[i];
			if (!string.IsNullOrEmpty(lvl.Name)
			|| !string.IsNullOrEmpty(lvl.Description)
			|| lvl.Upgrade != null
			|| lvl.Cost.Amount > 0f
			|| lvl.IAP.IsValid
			|| (lvl.Icon != null)
			|| (lvl.Codes != null && lvl.Codes.Length > 0)
			|| lvl.Requirements.CoordinatorId != 0
			|| lvl.Requirements.Parent != null
			|| (lvl.Requirements.PlanetStates != null && lvl.Requirements.PlanetStates.Length > 0)
			|| (lvl.Requirements.RequiredStates != null && lvl.Requirements.RequiredStates.Length > 0))
			{
				var over = new LevelOverride { LevelId = i, Data = lvl };
				overrides.Add(over);
			}
		}
		this.LevelOverrides = overrides.ToArray();
	}
	/// <summary>
	/// Counts up from the next unbought level and stops at the first level whose requirements are
	/// unmet. For example, with PurchaseCount 2, MaxLevels 5 and level 3 unmet, the result is 3.
	/// The result is never below PurchaseCount.
	/// </summary>
	public int ComputeAvailableLevels()
	{
		if (MaxLevels == 0) return int.MaxValue;
		int level = PurchaseCount;
		for(; level < MaxLevels; level++)
		{
			var data = GetLevelData(level);
			if (!Game.Instance.RequirementsMet(data.Requirements))
				break;
		}
		return level;
	}

	/// <summary>
	/// The GetLevelData() call only ensures Levels is built, so the loop also reaches levels that
	/// copied Default.IAP and share its product id. Levels stays null when MaxLevels is 0.
	/// </summary>
	public void PushProductData(Product product)
	{
		if (Default.IAP.ProductId == product.definition.id)
		{
			Default.IAP.Product = product;
		}
		GetLevelData();
		if (this.Levels != null)
		{
			for (int i = 0; i < Levels.Length; i++)
			{
				if (Levels[i].IAP.ProductId == product.definition.id)
				{
					Levels[i].IAP.Product = product;
				}
			}
		}
	}

	public LevelData GetLevelData()
		=> GetLevelData(PurchaseCount);

	/// <summary>
	/// Ids at or past MaxLevels get a display-only record with Default's name, icon and
	/// description, and no cost, upgrade or IAP.
	/// </summary>
	public LevelData GetLevelData(int levelId)
	{
		if (MaxLevels == 0 || levelId < 0) return this.Default;

		if (!preprocessed)
		{
			preprocessed = true;
			this.Levels = new LevelData[this.MaxLevels];
			for (int i = 0; i < this.Levels.Length; i++)
			{
				int j = this.LevelOverrides.Length - 1;
				for(; j >= 0; j--)
				{
					if (LevelOverrides[j].LevelId == i)
						break;
				}
				var lvl = (j >= 0 ? this.LevelOverrides[j].Data : new TechItem.LevelData());

				// Templates are evaluated with Value set to the level index, so "{{Value+1}}"
				// gives 1 for level 0.
				if (string.IsNullOrEmpty(lvl.Name))
					lvl.Name = SetValue(this.Default.Name, new ValueData { Value = i });
				if (string.IsNullOrEmpty(lvl.Description))
					lvl.Description = SetValue(this.Default.Description, new ValueData { Value = i });
				if (lvl.Upgrade == null)
					lvl.Upgrade = this.Default.Upgrade;
				if (lvl.Cost.Amount <= 0f)
					lvl.Cost = this.Default.Cost * Mathf.Pow(CostFactor, i);

				if (!lvl.IAP.IsValid)
					lvl.IAP = this.Default.IAP;

				if (lvl.Icon == null)
					lvl.Icon = this.Default.Icon;
				if (lvl.Codes == null || lvl.Codes.Length == 0)
					lvl.Codes = this.Default.Codes;
				// The larger id wins, so an override can raise the default coordinator requirement
				// but not lower it.
				lvl.Requirements.CoordinatorId = Mathf.Max(lvl.Requirements.CoordinatorId, this.Default.Requirements.CoordinatorId);
				if (lvl.Requirements.Parent == null)
					lvl.Requirements.Parent = this.Default.Requirements.Parent;
				if (lvl.Requirements.PlanetStates == null || lvl.Requirements.PlanetStates.Length == 0)
					lvl.Requirements.PlanetStates = this.Default.Requirements.PlanetStates;
				if (lvl.Requirements.RequiredStates == null || lvl.Requirements.RequiredStates.Length == 0)
					lvl.Requirements.RequiredStates = this.Default.Requirements.RequiredStates;
				this.Levels[i] = lvl;
			}

			// Default's own templates are resolved with Value -1 only after every level has copied
			// the unresolved text. Resolving them earlier would give every level the same fixed
			// string.
			this.Default.Name = SetValue(this.Default.Name, new ValueData { Value = -1 });
			this.Default.Description = SetValue(this.Default.Description, new ValueData { Value = -1 });
		}

		if (levelId >= this.Levels.Length)
		{
			var lvl = new LevelData();
			lvl.Name = this.Default.Name;
			lvl.Icon = this.Default.Icon;
			lvl.Description = this.Default.Description;
			return lvl;
		}

		return this.Levels[levelId];
	}

	/// <summary>
	/// Only the first {{...}} is replaced, by its rounded value; text without "{{" is returned
	/// unchanged. For example, "Level {{Value+1}}" with Value 2 becomes "Level 3". All calls share
	/// one static StringBuilder.
	/// </summary>
	public static string SetValue(string str, ValueData value)
	{
		int start = str.IndexOf("{{");
		if (start == -1) return str;
		int end = str.IndexOf("}}");

		builder.Length = 0;
		builder.Append(str.Substring(0, start));
		start += 2;
		builder.Append(Mathf.Round(SetValueOP(str, ref start, end, 0, value)));
		end += 2;
		builder.Append(str.Substring(end, str.Length - end));
		return builder.ToString();
	}
	/// <summary>
	/// Below _ops.Length, parses operands joined by that level's operators and folds them left to
	/// right. At the deepest level it reads one operand: a number, pow(a,b), a parenthesized
	/// expression, Value, PrestId or PrestRem. start is advanced past whatever was consumed.
	/// </summary>
	private static float SetValueOP(string str, ref int start, int end, int opL, ValueData value)
	{
		if (opL >= _ops.Length)
		{
			if(char.IsNumber(str[start]))
			{
				int i = start;
				for (; i < end 
				&& (char.IsNumber(str[i]) || str[i] == '.'); i++) ;
				try
				{
					float val = float.Parse(str.Substring(start, i - start), System.Globalization.CultureInfo.InvariantCulture);
					start = i;
					return val;
				} 
				catch
				{
					// After this log, control falls through to the generic error below, which
					// returns 0.
					Debug.LogError("Unable to parse num at " + str + "[" + start + "," + i + "]");
				}
			}
			else if (string.CompareOrdinal(str, start, "pow(", 0, 4) == 0)
			{
				int i = start + 4;
				float first = SetValueOP(str, ref i, end, 0, value);
				// The character after each argument is consumed without being checked; a comma and
				// then ")" are expected there.
				char c = str[i++];
				float second = SetValueOP(str, ref i, end, 0, value);
				c = str[i++];
				start = i;
				return Mathf.Pow(first, second);
			}
			else if (str[start] == '(')
			{
				int i = start + 1;
				float val = SetValueOP(str, ref i, end, 0, value);
				char c = str[i++];
				start = i;
				return val;
			}
			else if (string.CompareOrdinal(str, start, "Value", 0, "Value".Length) == 0)
			{
				start = start + "Value".Length;
				return value.Value;
			}
			else if (string.CompareOrdinal(str, start, "PrestId", 0, "PrestId".Length) == 0)
			{
				start = start + "PrestId".Length;
				return Scene.Instance.Game.Stats.PrestigeCount;
			}
			else if (string.CompareOrdinal(str, start, "PrestRem", 0, "PrestRem".Length) == 0)
			{
				start = start + "PrestRem".Length;
				return 31 - Scene.Instance.Game.Stats.PrestigeCount;
			}
			Debug.LogError("Unable to parse " + str + "[" + start + "," + end + "]");
			return 0f;
		}

		float result = 0f;
		char op = '=';
		// '=' marks the first operand. For "6/2-1" at level 0, the operand "6" is read, then '/',
		// then the level-1 operand "2-1" = 1, giving 6.
		while(true)
		{
			int i = start;
			float val = SetValueOP(str, ref i, end, opL + 1, value);
			switch(op)
			{
				case '=': result = val; break;
				case '*': result *= val; break;
				case '/': result /= val; break;
				case '+': result += val; break;
				case '-': result -= val; break;
			}
			start = i;
			// Any character that is not an operator of this level, such as ')' or ',', ends the
			// chain and is left at start for the caller.
			if (start >= end || Array.IndexOf(_ops[opL], str[start]) == -1) break;
			op = str[start];
			start++;
		}

		return result;
	}

	/// <summary>
	/// Changes only this item. Technology.NotifyPurchased calls this and then adds the upgrades of
	/// the new levels.
	/// </summary>
	public void NotifyPurchased()
	{
		this.PurchaseCount++;
		this.purchaseTime = Time.time;
		Scene.Instance.NotifySaveAction();
		Game.Instance.NotifyPurchase(this);
	}
	public void ResetPurchaseCount()
	{
		this.PurchaseCount = 0;
		this.purchaseTime = Time.time;
		Scene.Instance.NotifySaveAction();
	}

	/// <summary>
	/// A null item writes 0. Counts are cast to a byte, so only 0..255 survive. Returns true only
	/// when the value coming back differs from the item's count and has been stored into it.
	/// </summary>
	public static bool Serialize(Serializer serializer, TechItem item)
	{
		var count = serializer.SerializeInline((byte)(item != null ? item.PurchaseCount : 0));
		if (item != null && item.PurchaseCount != count)
		{
			item.PurchaseCount = count;
			return true;
		}
		return false;
	}
}
