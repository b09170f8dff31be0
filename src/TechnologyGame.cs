/*
 * Extends the tech tree with a laboratory of three factors and with active abilities, both applied
 * after the regular upgrades. Each laboratory level raises one factor in rotation, recomputes
 * State and reports the level to GPGames. Serialize appends the laboratory level, benefit level
 * and factors after the base tree data for serializer versions 8 and up.
 */
using System;
using UnityEngine;

public class TechnologyGame : Technology
{
	/// <summary>
	/// Item order matters: ApplyUpgrades and Serialize use indices 0, 1 and 2 as tap, idle and
	/// income.
	/// </summary>
	public class LaboratoryData
	{
		public struct LaboratoryItemData
		{
			public string Name;
			public string Command;
			public string Description;
			public float Factor;

			public LaboratoryItemData(string name, string cmd, string desc, float factor = 1f)
			{
				this.Name = name;
				this.Command = cmd;
				this.Description = desc;
				this.Factor = factor;
			}
		}

		public bool HasBeenWarned;
		public int Level;
		public int BenefitLevel;
		public LaboratoryItemData[] Items;

		public LaboratoryData()
		{
			this.Items = new LaboratoryItemData[]
			{
				new LaboratoryItemData("tap", "TapGrowFactor", "Attempt to increase tap growth by {{Value}}%", 1f),
				new LaboratoryItemData("idle", "IdleGrowFactor", "Attempt to increase idle growth by {{Value}}%", 1f),
				new LaboratoryItemData("income", "SeedlingFactor", "Attempt to increase seedling income {{Value}}%", 1f),
			};
		}
	}

	[NonSerialized]
	public LaboratoryData Laboratory = new LaboratoryData();

    public void Start()
    {
		if(GPGames.Instance != null)
        {
			GPGames.Instance.WhenLogIn(GPGames_PushState);
        }
    }

	/// <summary>
	/// Rotates through the three items; for example, level 4 picks item 1.
	/// </summary>
	public int Laboratory_GetUpgradeId(int level = -1)
	{
		if (level == -1)
			level = this.Laboratory.Level;
		return level % 3;
	}
	/// <summary>
	/// The same for every item: 0.15 plus 0.1 per benefit level, so benefit level 2 adds 0.35 to
	/// the factor.
	/// </summary>
	public float Laboratory_GetUpgradePercentage(int upgradeId)
	{
		return 0.15f + 0.1f * Laboratory.BenefitLevel;
	}
	public void Laboratory_LevelBenefit()
	{
		Laboratory.BenefitLevel = Mathf.Clamp(Laboratory.BenefitLevel + 1, 0, 255);
	}
	/// <summary>
	/// The item is chosen from Level before Level is incremented. Level stops at 255, but factors
	/// keep growing.
	/// </summary>
	public void Laboratory_LevelUpgrade(int upgradeId = -1, float amount = -1f)
	{
		if (upgradeId < 0)
			upgradeId = Laboratory_GetUpgradeId();
		if (amount < 0f)
			amount = Laboratory_GetUpgradePercentage(upgradeId);
		this.Laboratory.Level = Mathf.Clamp(this.Laboratory.Level + 1, 0, 255);
		this.Laboratory.Items[upgradeId].Factor += amount;
		this.NotifyUpgradesChanged();
		GPGames_PushState(true);
	}
	/// <summary>
	/// BenefitLevel is kept.
	/// </summary>
	public void Laboratory_ResetUpgrade()
	{
		this.Laboratory.Level = 0;
		for (int i = 0; i < this.Laboratory.Items.Length; i++)
			this.Laboratory.Items[i].Factor = 1f;
		this.NotifyUpgradesChanged();
	}

	private void GPGames_PushState(bool isLoggedIn = true)
	{
		if(GPGames.Instance != null && GPGames.Instance.IsLoggedIn)
        {
			GPGames.Instance.SetLeaderboard(GPGSIds.leaderboard_pushing_the_boundaries, Laboratory.Level+1);
        }
	}

	/// <summary>
	/// Applied in order: base upgrades, laboratory factors, the prestige income factor, then each
	/// active ability at its own power.
	/// </summary>
	protected override Upgrade.StateData ApplyUpgrades(System.Collections.Generic.List<Upgrade> upgrades, Upgrade.StateData state)
	{
		state = base.ApplyUpgrades(upgrades, state);

		state.TapFactor *= this.Laboratory.Items[0].Factor;
		state.IdleGrowFactor *= this.Laboratory.Items[1].Factor;
		state.MelonIncomeFactor *= this.Laboratory.Items[2].Factor;

		state.MelonIncomeFactor *= Game.Stats.PrestigeFactor;

		for (int i = 0; i < Game.Abilities.Items.Length; i++)
		{
			var item = Game.Abilities.Items[i];
			if(item.IsActive)
				state = item.Upgrade.Apply(state, item.Power);
		}

		return state;
	}

	public static void Serialize(Serializer serializer, TechnologyGame tree)
	{
		if (tree != null) tree.Require();
		Technology.Serialize(serializer, tree);

		// Older versions carry no laboratory data, so the laboratory is left untouched.
		if (serializer.Version >= 8)
		{
			var lab = (tree != null ? tree.Laboratory : null);
			var level = serializer.SerializeInline((byte)Mathf.Clamp(lab != null ? lab.Level : 0, 0, 255));
			if (lab != null) lab.Level = level;
			var benef = serializer.SerializeInline((byte)Mathf.Clamp(lab != null ? lab.BenefitLevel : 0, 0, 255));
			if (lab != null) lab.BenefitLevel = benef;
			for (int i = 0; i < 3; i++)
			{
				// A null tree still moves three values through the stream.
				float factor = (lab != null ? lab.Items[i].Factor : 0f);
				serializer.SerializeMQ(ref factor);
				if (lab != null) lab.Items[i].Factor = factor;
			}
		}
	}
}
