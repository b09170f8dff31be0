/*
 * Drives the statistics tab. Each frame it writes total stats into the dynamic text set. It builds
 * one achievement tile per achievement level and one tile per bonus galaxy. Selecting a tile opens
 * a detail panel whose vertical scale is animated from the time since the last selection change.
 * Clearing the selection collapses the panel and hides it once the collapse finishes. Select,
 * UpdateAchievementPanel and LateUpdate share SelectedAchievement and selectTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UA = UnityEngine.Analytics;
using UNS = UnityEngine.SceneManagement.SceneManager;

public class UITStats : UITab {

    [NonSerialized]
    public UIWorld GameUI;

    public UIAchievement AchievementPrefab;
    public UIBonusGalaxy BonusGalaxyPrefab;

    [NonSerialized]
    public UIAchievement SelectedAchievement;

    public DynamicTextSet DynamicText;
    public DynamicTextSet AchievementText;

    public Image ICO_AchievementIcon;
    public Image ICO_AchievementLocked;

    public RectTransform AchievementPanel;
    public RectTransform SelectedMarker;

    public Button BTN_LeaderboardPrestige;

    public StatisticsData Statistics;
    private List<UIAchievement> achievements = new List<UIAchievement>();
    private List<UIBonusGalaxy> bonuses = new List<UIBonusGalaxy>();
    /// <summary>
    /// Starts far in the past, so TimeSinceSelect is large from the first frame and the panel
    /// animation begins already finished.
    /// </summary>
    private float selectTime = -100f;

    public Game Game { get { return GameUI.Game; } }
    /// <summary>
    /// Drives the panel animation; Select moves selectTime back to restart it.
    /// </summary>
    public float TimeSinceSelect { get { return Time.time - selectTime; } }

    public void Awake() {
        base.Awake();
        GameUI = GetComponentInParent<UIWorld>();
        // Both text sets are initialised here in Awake, before LateUpdate or
        // UpdateAchievementPanel push values into them.
        DynamicText.Initialise();
        AchievementText.Initialise();
    }

    public void Start() {
        // Expands each achievement into one pair per level. An achievement with LevelCount 3
        // yields pairs for levels 0, 1 and 2, so each level gets its own tile.
        UIListItems.RefreshList(achievements, Game.Achievements.Items.SelectMany(a => Enumerable.Range(0, a.LevelCount).Select(l => new AchievementPair() { Achievement = a, Level = l })).ToArray(), AchievementPrefab);
        UIListItems.RefreshList(bonuses, Game.Galaxies, BonusGalaxyPrefab);
    }

    public override void Activate() {
        base.Activate();
        // Refreshes the panel's text and icons in case progress changed while the tab was hidden.
        UpdateAchievementPanel();
        if (BTN_LeaderboardPrestige != null)
            BTN_LeaderboardPrestige.gameObject.SetActive(GPGames._IsLoggedIn);
    }

    public override void Deactivate() {
        // Clearing the selection here starts the collapse animation and resets the marker.
        Select(null);
        base.Deactivate();
    }

    public void OnDisable() {
        // Hides the panel at once when the object is disabled, rather than waiting for the
        // collapse animation.
        AchievementPanel.gameObject.SetActive(false);
    }

    public void LateUpdate() {
        if (Statistics.TXT_ActiveGameTime != null) {
            Statistics.TXT_ActiveGameTime.text = UIGame.StringifyTime(Game.Stats.ActiveGameTime);
        }
        if (Statistics.TXT_FastestRecreate != null) {
            // Zero ticks means no fastest prestige is recorded yet. The current run's elapsed time
            // is shown instead, at half alpha, to mark it as provisional.
            var time = Game.Stats.FastestPrestige.Ticks == 0 ? Game.Stats.TimeSincePrestige : Game.Stats.FastestPrestige;
            Statistics.TXT_FastestRecreate.text = UIGame.StringifyTime(time, UIGame.TimeFormat.TinySecondsPlus);
            Statistics.TXT_FastestRecreate.color = Statistics.TXT_FastestRecreate.color.SetA(Game.Stats.FastestPrestige.Ticks == 0 ? 0.5f : 1f);
        }

        DynamicText.SetDynamic("STaps", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.TapCount, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("SPlants", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.PlantCount, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("SPlanets", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.PlanetCount, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("STotalSeed", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Resource1, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("STotalPlanetC", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Resource2, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("STotalCoins", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Resource3, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("TotalGrowth", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.AllGrowth, GameStats.StatScopes.Total), false));
        DynamicText.SetDynamic("TotalKills", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Stage, GameStats.StatScopes.Total), false));
        // One is added so that a player who has never prestiged is shown loop 1.
        DynamicText.SetDynamic("LoopCount", UIGame.StringifyValue(Game.Stats.GetStat(GameStats.StatTypes.Prestieges, GameStats.StatScopes.Total) + 1, false));
        DynamicText.Push();

        if (AchievementPanel != null && AchievementPanel.gameObject.activeSelf) {
            var scale = AchievementPanel.localScale;
            // While something is selected, the panel grows with a bubble ease over 0.8 s. After
            // deselection it shrinks from 1 to 0 over 0.2 s. InverseLerp clamps the progress to
            // the range 0 to 1.
            scale.y = Mathf.LerpUnclamped(0, 1, SelectedAchievement != null ?
                Easing.BubbleEase(0, 1, 1, 3, Mathf.InverseLerp(0, 0.8f, TimeSinceSelect)) :
                Easing.PowerIn(1, 0, 4, Mathf.InverseLerp(0, 0.2f, TimeSinceSelect)));
            AchievementPanel.localScale = scale;
            // The 0.2 s threshold matches the collapse duration above, so the panel is only hidden
            // once it is fully flat.
            if (SelectedAchievement == null && TimeSinceSelect >= 0.2f)
                AchievementPanel.gameObject.SetActive(false);
        }
    }

    public void Select(UIAchievement achievement) {
        // Reselecting the current tile does nothing, so the animation is not restarted.
        if (SelectedAchievement == achievement) return;
        NotifySelected(SelectedAchievement, false);
        // Switching straight from one tile to another backdates the start by 0.2 s.
        // TimeSinceSelect then begins at 0.2, a quarter of the 0.8 s grow, so the already open
        // panel does not pop back to zero.
        selectTime = Time.time + (SelectedAchievement != null && achievement != null ? -0.2f : 0);
        SelectedAchievement = achievement;
        NotifySelected(SelectedAchievement, true);
        if (SelectedMarker != null) {
            SelectedMarker.gameObject.SetActive(SelectedAchievement != null);
            if (SelectedAchievement != null) {
                // The marker is moved to the tile's world position, so it follows whichever tile
                // was picked.
                SelectedMarker.transform.position = SelectedAchievement.transform.position;
            }
        }
        UpdateAchievementPanel();
    }

    private void UpdateAchievementPanel() {
        // With nothing selected the panel is left untouched, so its old text stays visible during
        // the collapse.
        if (SelectedAchievement != null) {
            AchievementPanel.gameObject.SetActive(true);
            // Each tile stands for one level, so data is fetched for that level rather than for
            // the achievement's current level.
            var achievementData = SelectedAchievement.Achievement.GetLevelData(SelectedAchievement.Level, true);
            if (ICO_AchievementIcon != null) {
                ICO_AchievementIcon.sprite = achievementData.Icon;
                // Incomplete achievements get a grey icon plus the lock overlay.
                ICO_AchievementIcon.color = SelectedAchievement.IsComplete ? Color.white : Color.gray;
            }

            if (ICO_AchievementLocked != null) {
                ICO_AchievementLocked.gameObject.SetActive(!SelectedAchievement.IsComplete);
            }

            var reward = SelectedAchievement != null ? achievementData.Upgrade : null;
            // Levels are stored from zero but shown from one: level 0 of an achievement is
            // displayed as its name followed by 1.
            AchievementText.SetDynamic("AchievementText", SelectedAchievement != null ? achievementData.Name + " " + (SelectedAchievement.Level + 1) : "--");
            AchievementText.SetDynamic("AchievementDescription", SelectedAchievement != null ? achievementData.Description : "--");
            AchievementText.SetDynamic("AchievementLevel", SelectedAchievement != null ? (SelectedAchievement.Level + 1).ToString() : "--");
            // Achievements whose level data has no Upgrade show "--" for the reward name and
            // description.
            AchievementText.SetDynamic("AchievementReward", reward != null ? reward.Name : "--");
            AchievementText.SetDynamic("AchievementRewardDesc", reward != null ? reward.Description : "--");
            AchievementText.Push();
        }
    }

    private void NotifySelected(UIAchievement achievement, bool enable) {
        if (achievement != null && achievement.SelectedGraphic != null)
            achievement.SelectedGraphic.enabled = enable;
    }

    public void ShowLeaderboardPrestige() {
        // Does nothing when no GPGames instance exists.
        if (GPGames.Instance != null)
            GPGames.Instance.ShowLeaderboardsUI(GPGSIds.leaderboard_fastest_looper);
    }

    [Serializable]
    public struct StatisticsData {
        public Text
            TXT_ActiveGameTime,
            TXT_FastestRecreate;
    }
}
