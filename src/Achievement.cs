/*
 * Tracks one multi-level achievement: each entry in Levels needs a game stat to reach a threshold,
 * and the component advances currentLevel one level at a time, granting that level's upgrade
 * globally. Per-level settings left blank fall back to Default when read through GetLevelData. The
 * Achievements component on a parent object drives IsLevelComplete and PromoteLevel. PushState
 * reports progress toward the last level to GPGames, on promotion and when a login is signalled.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Achievement : MonoBehaviour
{
    #region Properties

    public Game Game { get { return Achievements.Game; } }

    public int LevelCount { get { return Levels.Length; } }
    public int CompleteLevel { get { return currentLevel; } }

    #endregion

    #region Fields

    [HideInInspector]
    public Achievements Achievements;

    public LevelData Default;
    public LevelData[] Levels;

    public String AndroidId;

    /// <summary>
    /// Index of the next level to earn; it equals the number of completed levels and reaches
    /// LevelCount when all are done.
    /// </summary>
    int currentLevel = 0;

    byte markMask = 0;

    #endregion

    #region Behaviour

    public void Awake()
    {
        Achievements = GetComponentInParent<Achievements>();

        if (GPGames.Instance != null)
        {
            GPGames.Instance.WhenLogIn(GPG_OnLogin);
        }
    }

    /// <summary>
    /// With currentLevel at 2, levels 0 and 1 report complete and level 2 does not.
    /// </summary>
    public bool GetIsComplete(int level)
    {
        return level < CompleteLevel;
    }

    public bool IsLevelComplete(GameStats stats)
    {
        // Returning false past the last level is what ends the while loops in Achievements.
        if (currentLevel >= LevelCount) { return false; }

        LevelData data = GetLevelData(includeMeta: false);

        return stats.GetStat(data.Stat, data.Scope) >= data.Value;
    }

    public void PromoteLevel(bool isFirstTime = false, IUpgradeIntercept intercept = null)
    {
        // Data is read before the increment so the upgrade granted belongs to the level just
        // finished.
        LevelData data = GetLevelData(includeMeta: false);
        ++currentLevel;

        Game.TechnologyGlobal.Add(data.Upgrade, isFirstTime, intercept);

        if (GPGames._IsLoggedIn)
        {
            PushState();
        }
    }

    public void PushState()
    {
        if (GPGames.Instance != null && this.AndroidId != null && GPGames.Instance.IsLoggedIn)
        {
            GameStats stats = this.Game.Stats;
            LevelData data = GetLevelData(LevelCount - 1, includeMeta: false);
            // Progress is a percentage of the final level's threshold; a stat of 50 with a final
            // Value of 200 gives 25.
            double progress = 100.0 * stats.GetStat(data.Stat, data.Scope) / data.Value;

            if (progress > 1.0)
            {
                GPGames.Instance.SetAchievementProgress(this.AndroidId, progress);
            }
        }
    }

    void GPG_OnLogin(bool loggedIn)
    {
        if (loggedIn)
        {
            this.PushState();
        }
    }

    #endregion

    #region Methods

    public LevelData GetLevelData(bool includeMeta = true)
    {
        return GetLevelData(currentLevel, includeMeta: includeMeta);
    }

    public LevelData GetLevelData(int levelId, bool includeMeta = true)
    {
        if (levelId >= Levels.Length)
        {
            return new LevelData()
            {
                Name = Default.Name,
            };
        }

        // LevelData is a struct, so this is a copy and the fallbacks below leave Levels unchanged.
        LevelData data = Levels[levelId];

        if (data.Upgrade == null) { data.Upgrade = Default.Upgrade; }
        if (!data.OverwriteStat)
        {
            data.Stat = Default.Stat;
            data.Scope = Default.Scope;
        }

        if (includeMeta)
        {
            if (String.IsNullOrEmpty(data.Name)) { data.Name = Default.Name; }
            if (String.IsNullOrEmpty(data.Description)) { data.Description = Default.Description; }
            if (data.Icon == null) { data.Icon = Default.Icon; }

            data.Description = data.Description.Replace("{{Value}}", UIGame.StringifyValue(data.Value));
        }

        return data;
    }

    public void SetMarked(int level)
    {
        // Sets the level's bit, so level 2 turns a mask of 0 into 4; only levels 0 to 7 fit in the
        // byte.
        markMask = (Byte)((markMask & ~(1 << level)) | (1 << level));
    }

    public bool GetMarked(int level)
    {
        return (markMask & (1 << level)) != 0;
    }

    #endregion

    #region

    [Serializable]
    public struct LevelData
    {
        public String Name;
        public String Description;

        public Sprite Icon;
        public Upgrade Upgrade;
        public Transform GemPrefab;

        public Boolean OverwriteStat;
        public GameStats.StatTypes Stat;
        public GameStats.StatScopes Scope;
        public Double Value;
    }

    #endregion

}
