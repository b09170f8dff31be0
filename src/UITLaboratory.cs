/*
 * Runs the laboratory tab, where the player spends resource 1 (the messages call it planet cores)
 * on a risky upgrade in one of three modes, or on raising a benefit level. Upgrade and LevelUp do
 * the spending and stamp levelUpTime or benefitUpTime. Update then replays the result as a timed
 * sequence off those stamps: the plant and sounds at 2.5 s, then the level, stats and outcome
 * text. The buttons are re-enabled only at 4.5 s. Activate pushes both stamps far into the past,
 * so opening the tab shows the settled state with no animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITLaboratory : UITab
{
	public UIPlanetUpgrades ParentPage;

	public Text TXT_Outcome;

	public Text TXT_Level;

	public Text TXT_Stats;

	public Text TXT_OverloadStats;

	public Text TXT_OverloadCost;

	public Button[] UpgradeButtons;

	public Text[] TXT_Buttons;

	public Sprite IMG_UpgradeActive;

	public Sprite IMG_UpgradeInactive;

	public Sprite IMG_UpgradeDisabled;

	public Animator Plant;

	private Color TXT_StatsCol;

	private Color TXT_OutcomeCol;

	public Button BTN_Leaderboard;

	public DynamicTextSet DynamicText;

	public Color BTN_Available = new Color32(34, 166, 222, 255);

	public Color BTN_Unaffordable = new Color32(146, 66, 66, 255);

	/// <summary>
	/// Starting at -100 makes TimeSinceLevelUp larger than every threshold in Update, so nothing
	/// animates before the first upgrade.
	/// </summary>
	private float levelUpTime = -100f;

	private float benefitUpTime = -100f;

	/// <summary>
	/// Per-mode tables indexed by the upgrade mode 0..2. GetUpgradeCost subtracts LevelCosts from
	/// the lab level and computes BaseCosts + IncCosts * level; Chances is the success probability
	/// passed to the roll in Upgrade.
	/// </summary>
	private static int[] LevelCosts = new int[] { 0, 1, 2 };

	private static int[] BaseCosts = new int[] { -6, 1, 1 };

	private static int[] IncCosts = new int[] { 8, 1, 0 };

	private static float[] Chances = new float[] { 1f, 0.8f, 0.6f };

	public Game Game => ParentPage.Game;

	public float TimeSinceLevelUp
	{
		get
		{
			return Time.time - levelUpTime;
		}
	}

	public float TimeSinceBenefit
	{
		get
		{
			return Time.time - benefitUpTime;
		}
	}

	public override void Activate()
	{
		levelUpTime = -100f;
		benefitUpTime = -100f;
		if (BTN_Leaderboard != null)
		{
			BTN_Leaderboard.gameObject.SetActive(GPGames._IsLoggedIn);
		}
		base.Activate();
	}

	public int GetLevel()
	{
		return Game.TechnologyGlobal.Laboratory.Level;
	}

	public int GetUpgradeItemId()
	{
		return Game.TechnologyGlobal.Laboratory_GetUpgradeId(-1);
	}

	public void Awake()
	{
		DynamicText.Initialise();
		base.Awake();
		if (TXT_Stats != null)
		{
			TXT_StatsCol = TXT_Stats.color;
		}
		if (TXT_Outcome != null)
		{
			TXT_OutcomeCol = TXT_Outcome.color;
		}
	}

	public void Update()
	{
		base.Update();
		float sinceLevelUp = TimeSinceLevelUp;
		TechnologyGame technology = Game.TechnologyGlobal;
		TechnologyGame.LaboratoryData laboratory = technology.Laboratory;
		int upgradeId = GetUpgradeItemId();
		float percentage = Game.TechnologyGlobal.Laboratory_GetUpgradePercentage(upgradeId);
		// Index of the item just before upgradeId, wrapping around; for example with 3 items and
		// upgradeId 0 it is (0+3-1)%3 = 2. Level 0 gives -1, which every step below treats as a
		// failed upgrade.
		int upgradedIndex = laboratory.Level == 0 ? -1 : (upgradeId + laboratory.Items.Length - 1) % laboratory.Items.Length;
		// True only on the single frame where the elapsed time crosses 2.5 s, so the animation and
		// sound fire once.
		if (sinceLevelUp - Time.deltaTime < 2.5f && sinceLevelUp >= 2.5f)
		{
			if (upgradedIndex >= 0)
			{
				Plant.Play("Flower");
				AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.GambleSuccess);
			}
			else
			{
				Plant.Play("Shrink");
				AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.GambleFail);
			}
		}
		if (TXT_Outcome != null)
		{
			// The outcome text changes 4.5 s after a success or 5.5 s after a failure. Its alpha
			// fades to 0 over the half second before that moment and back to 1 over the half
			// second after, so the text swap happens while it is invisible.
			float outcomeTime = sinceLevelUp - ((upgradedIndex == -1 ? 3 : 2) + 2.5f);
			float benefitTime = TimeSinceBenefit - 0.5f;
			if (outcomeTime >= 0f && benefitTime >= 0f)
			{
				TXT_Outcome.text = laboratory.Items[upgradeId].Description.Replace("{{Value}}", (percentage * 100f).ToString());
			}
			// For benefitTime in (0, 2] the scale eases from 1.3 to 1 plus a wobble that decays
			// through 0.0001^t; outside that window it stays at 1.
			TXT_Outcome.transform.localScale = Vector3.one * ((benefitTime <= 0f || benefitTime > 2f) ? 1f : Easing.PowerInOut(1.3f, 1f, 2f, Mathf.InverseLerp(0.5f, 1.6f, benefitTime)) + 0.2f * Mathf.Sin(benefitTime * 40f) * Mathf.Pow(0.0001f, benefitTime));
			TXT_Outcome.color = ColorExt.SetA(benefitTime < 0f ? TXT_OutcomeCol : Color.Lerp(Color.white, TXT_OutcomeCol, Mathf.InverseLerp(1f, 1.5f, benefitTime)), outcomeTime <= 0f ? Mathf.InverseLerp(0f, -0.5f, outcomeTime) : Mathf.InverseLerp(0f, 0.5f, outcomeTime));
			// Plays once, on the frame benefitTime crosses zero, which is 0.5 s after a benefit
			// purchase; the 0.001 margin keeps a frame landing exactly on zero from being missed.
			if (benefitTime - Time.deltaTime - 0.001f < 0f && benefitTime >= 0f)
			{
				AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.GambleSuccess);
			}
		}
		if (TXT_Level != null)
		{
			// At 3.5 s the level label flashes green on success or red on failure and fades back
			// over 0.5 s while wobbling. From then on it shows the next level number.
			float levelTime = sinceLevelUp - 3.5f;
			TXT_Level.color = levelTime < 0f ? TXT_StatsCol : Color.Lerp(upgradedIndex >= 0 ? Color.green : Color.red, TXT_StatsCol, Mathf.InverseLerp(0f, 0.5f, levelTime));
			TXT_Level.transform.localScale = Vector3.one * (levelTime < 0f ? 1f : 1f + (upgradedIndex == -1 ? -0.1f : 0.2f) * Mathf.Sin(levelTime * 40f) * Mathf.Pow(0.0001f, levelTime));
			if (levelTime >= 0f)
			{
				TXT_Level.text = "Level " + (GetLevel() + 1).ToString();
			}
		}
		if (TXT_Stats != null)
		{
			// From 3.8 s the stats are rebuilt, and a failure flashes them red. For the upgraded
			// item the shown factor starts lowered by the full percentage and climbs to the new
			// value over 0.5 s; a Factor of 1.25 settles at "+25%".
			float statsTime = sinceLevelUp - 3.8f;
			TXT_Stats.color = upgradedIndex >= 0 ? TXT_StatsCol : (statsTime < 0f ? TXT_StatsCol : Color.Lerp(Color.red, TXT_StatsCol, Mathf.InverseLerp(0f, 0.5f, statsTime)));
			if (statsTime >= 0f)
			{
				string stats = string.Empty;
				for (int i = 0; i < laboratory.Items.Length; i++)
				{
					TechnologyGame.LaboratoryData.LaboratoryItemData item = laboratory.Items[i];
					float factor = item.Factor - 1f;
					if (i == upgradedIndex)
					{
						factor -= percentage * Mathf.InverseLerp(0.5f, 0f, statsTime);
					}
					stats = stats + "+" + Mathf.Round(factor * 100f) + "% " + item.Name + "\n";
				}
				TXT_Stats.text = stats;
			}
		}
		// Upgrade disabled the buttons, and they stay disabled until the reveal sequence has
		// finished.
		if (sinceLevelUp > 4.5f)
		{
			UpdateButtons(true);
		}
		if (TimeSinceBenefit > 1f)
		{
			// Refreshed only once 1 s has passed since a benefit purchase. A percentage of 0.3
			// reads "30% to 40%".
			TXT_OverloadStats.text = Mathf.RoundToInt(percentage * 100f) + "% to " + Mathf.RoundToInt(percentage * 100f + 10f) + "%";
			TXT_OverloadCost.text = GetBenefitLevelCost().ToString();
		}
	}

	/// <summary>
	/// Sets the cost texts C0..C2 for all three modes (cost 0 reads "-"), then styles each button.
	/// Unaffordable buttons stay interactable so Upgrade can show the shortage message; only
	/// disabled modes (cost 0) or enable == false block clicks.
	/// </summary>
	private void UpdateButtons(bool enable)
	{
		for (int mode = 0; mode < 3; mode++)
		{
			int cost = GetUpgradeCost(mode, -1);
			string costStr = cost == 0 ? "-" : (cost == 1 ? "1 Core" : cost + " Cores");
			DynamicText.SetDynamic("C" + mode, costStr);
		}
		DynamicText.Push();
		for (int i = 0; i < UpgradeButtons.Length; i++)
		{
			int cost = GetUpgradeCost(i, -1);
			bool canAfford = Game.Resources[1].CanAfford(cost);
			Image image = (Image)UpgradeButtons[i].targetGraphic;
			image.sprite = cost <= 0 ? IMG_UpgradeDisabled : (canAfford ? IMG_UpgradeActive : IMG_UpgradeInactive);
			UpgradeButtons[i].interactable = cost > 0 && enable;
		}
	}

	/// <summary>
	/// Returns 0 while the mode is locked at this level. For example mode 2 at level 1 gives 1-2
	/// &lt; 0, so 0. Mode 0 at level 3 gives -6+8*3 = 18. Mode 0 at level 0 gives -6, which is
	/// raised to the floor of 1.
	/// </summary>
	private int GetUpgradeCost(int mode, int level = -1)
	{
		if (level == -1)
		{
			level = GetLevel();
		}
		level -= LevelCosts[mode];
		if (level < 0)
		{
			return 0;
		}
		return Mathf.Max(1, BaseCosts[mode] + IncCosts[mode] * level);
	}

	public void Upgrade(int mode)
	{
		int cost = GetUpgradeCost(mode, -1);
		ResourceSet resources = new ResourceSet(1, cost);
		if (!Game.CanAfford(resources))
		{
			Game.ShowMessage_InsufficientCores("You need more planet cores for this option!");
			return;
		}
		// The first risky mode shows a confirmation, for example 20% for mode 1. Accepting it sets
		// HasBeenWarned and re-enters Upgrade, which then passes this check.
		if (!Game.TechnologyGlobal.Laboratory.HasBeenWarned && Chances[mode] < 1f)
		{
			Game.ShowConfirm("Risk Level " + Mathf.RoundToInt(100f * (1f - Chances[mode])) + "%", "This upgrade is risky, if it fails your bonus will reset to 0!\n\nDo you want to try it anyway?", delegate(bool result)
			{
				if (result)
				{
					Game.TechnologyGlobal.Laboratory.HasBeenWarned = true;
					Upgrade(mode);
				}
			}, Game.Graphics.IMG_Important, null);
			return;
		}
		// Buttons are disabled before the roll; Update re-enables them 4.5 s later.
		UpdateButtons(false);
		if (!Game.Consume(resources))
		{
			return;
		}
		Scene.Instance.AudioManager.BeginSilence(4f, 0.2f, 1f);
		AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.GambleSuspence);
		levelUpTime = Time.time;
		Plant.Play("Grow");
		// A success when Random.value <= Chances[mode]. Mode 0 has a chance of 1, so it never
		// fails.
		if (Random.value <= Chances[mode])
		{
			Game.TechnologyGlobal.Laboratory_LevelUpgrade(-1, -1f);
		}
		else
		{
			// The coordinator receives the level read before Laboratory_ResetUpgrade runs.
			Game.Coordinator.BeginLaboratoryFail(Game.TechnologyGlobal.Laboratory.Level);
			Game.TechnologyGlobal.Laboratory_ResetUpgrade();
		}
	}

	private ResourceSet GetBenefitLevelCost()
	{
		TechnologyGame technology = Game.TechnologyGlobal;
		// The price grows by 10 per benefit level: 10 at level 0, 30 at level 2.
		return new ResourceSet(1, 10 + 10 * technology.Laboratory.BenefitLevel);
	}

	public void LevelUp()
	{
		ResourceSet cost = GetBenefitLevelCost();
		if (!Game.CanAfford(cost))
		{
			Game.Coordinator.BeginLaboratoryInsufficientFunds(cost);
			return;
		}
		Game.ShowConfirm("Increase Bonus", "Got a spare " + cost + "? I'll use it to upgrade the Lab and all future researches will be 10% more effective.", delegate(bool result)
		{
			if (result)
			{
				// The cost is read again here, when the player confirms, rather than reusing the
				// value shown in the dialog.
				benefitUpTime = Time.time;
				if (Game.Consume(GetBenefitLevelCost()))
				{
					Game.TechnologyGlobal.Laboratory_LevelBenefit();
				}
			}
		}, null, null);
	}

	public void ShowLeaderboard()
	{
		// Does nothing when no GPGames instance exists.
		if (GPGames.Instance != null)
		{
			GPGames.Instance.ShowLeaderboardsUI(GPGSIds.leaderboard_pushing_the_boundaries);
		}
	}
}
