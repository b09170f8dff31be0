/*
 * Keeps the player's gameplay statistics, where each counter or accumulator tracks a current-round
 * value, a best and a lifetime total, and callers report events through the Notify methods.
 * NotifyPrestiege closes a round: it resets the per-round values, records the fastest round and
 * pushes it to the leaderboard when logged in. GetStat reads any stat by type and scope through
 * the two Get overloads. The static Serialize moves the fields in a fixed order gated by save
 * version, using zeroed defaults when no stats object is given; that order and those gates are the
 * save layout.
 */
using System;
using UnityEngine;

[Serializable]
public class GameStats
{

    public PropertyCount Collectables;
    public PropertyCount TapCount;
    public PropertyCount PlantCount;
    public PropertyCount PlanetCount;

    public PropertyDouble TapGrowth;
    public PropertyDouble AllGrowth;
    /// <summary>
    /// One entry per game resource, sized from Game.Resources in Initialise; Serialize and GetStat
    /// index entries 0 to 2.
    /// </summary>
    public PropertyDouble[] Resources;

    /// <summary>
    /// Base for PrestigeFactor = 1.1^PrestigeCount; e.g. after 3 prestiges the factor is 1.331.
    /// </summary>
    public const float PrestigeFactorC = 1.1f;
    public short PrestigeCount;
    public short PrestigeEnd = 31; //set when data is deserialized; 31 was # of prestiges at time this was first deployed

    /// <summary>
    /// UTC start of the current round; TimeSincePrestige measures from it and NotifyPrestiege
    /// resets it.
    /// </summary>
    public DateTime PrestigeEpoch;
    public TimeSpan ActiveGameTime;
    /// <summary>
    /// Shortest completed round; TimeSpan.Zero means none recorded yet.
    /// </summary>
    public TimeSpan FastestPrestige;

    public PropertyCount Terraform_Dirt;
    public PropertyCount Terraform_Stone;
    public PropertyCount Terraform_Steel;

    public PropertyCount AcornsActivated;

    public PropertyCount Stage;

    /// <summary>
    /// A new object starts its first round now, with no active time.
    /// </summary>
    public GameStats() {
        this.PrestigeEpoch = DateTime.UtcNow;
        this.ActiveGameTime = TimeSpan.Zero;
    }

    public TimeSpan TimeSincePrestige {
        get { return DateTime.UtcNow - PrestigeEpoch; }
    }

    public Game Game;
    /// <summary>
    /// Recomputed from PrestigeCount on prestige and on load.
    /// </summary>
    public float PrestigeFactor;
    /// <summary>
    /// Binds the game and seeds each Resources entry with the game's current amount, which through
    /// Increase also lifts its Total and bests. GPG_OnLogin is registered so a call with true
    /// pushes the leaderboard.
    /// </summary>
    public void Initialise(Game game)
    {
        this.Game = game;
        this.PrestigeFactor = 1;

        Resources = new PropertyDouble[Game.Resources.Length];
        for (int a = 0; a < this.Game.Resources.Length; a++)
        {
            Resources[a].Increase(this.Game.Resources[a].Amount);
        }

        if (GPGames.Instance != null) {
            GPGames.Instance.WhenLogIn(GPG_OnLogin);
        }
    }
    /// <summary>
    /// Only non-idle time counts towards ActiveGameTime.
    /// </summary>
    public void NotifyTimePassed(TimeSpan time, bool idle) {
        if (!idle) {
            this.ActiveGameTime += time;
        }
    }

    /// <summary>
    /// All growth adds to AllGrowth; tap growth also counts one tap and adds to TapGrowth.
    /// </summary>
    public void NotifyGrowth(float amount, bool tap = false)
    {
        this.AllGrowth.Increase(amount);
        if (tap) {
            this.TapCount.Increase(1);
            this.TapGrowth.Increase(amount);
        }
    }
    public void NotifyPlantComplete()
    {
        this.PlantCount.Increase(1);
    }
    /// <summary>
    /// Takes the absolute number of completed planets rather than an increment; see RequireCurrent.
    /// </summary>
    public void NotifyPlanetComplete(int count) {
        this.PlanetCount.RequireCurrent(count);
    }
    public void NotifyResourceSpend(ResourceSet cost)
    {
    }
    public void NotifyResource(ResourceSet set)
    {
        this.Resources[set.ResourceId].Increase(set.Amount);
    }
    public void NotifyCollectable(Planet planet, int index) {
        this.Collectables.Increase(1);
    }
    /// <summary>
    /// id 0 is dirt, 1 stone, 2 steel; any other id only logs an error.
    /// </summary>
    public void NotifyTerraform(int id, char type) {
        switch (id) {
            case 0: Terraform_Dirt.Increase(1); break;
            case 1: Terraform_Stone.Increase(1); break;
            case 2: Terraform_Steel.Increase(1); break;
            default: Debug.LogError("Unknown terraformer: " + id); break;
        }
    }

    public void NotifyAcornActivated(EAcorn acorn) {
        this.AcornsActivated.Increase(1);
    }

    /// <summary>
    /// Ends a round. The fastest time has to be taken before PrestigeEpoch is reset, or
    /// TimeSincePrestige would read near zero. Stage is not among the values reset here.
    /// </summary>
    public void NotifyPrestiege() {
        this.PrestigeCount++;
        // E.g. PrestigeCount 2 gives 1.1^2 = 1.21.
        this.PrestigeFactor = Mathf.Pow(PrestigeFactorC, this.PrestigeCount);

        this.Collectables.ResetRound();
        this.TapCount.ResetRound();
        this.PlantCount.ResetRound();
        this.PlanetCount.ResetRound();
        this.TapGrowth.ResetRound();
        this.AllGrowth.ResetRound();
        this.Terraform_Dirt.ResetRound();
        this.Terraform_Stone.ResetRound();
        this.Terraform_Steel.ResetRound();
        this.AcornsActivated.ResetRound();
        for (int a = 0; a < Resources.Length; a++) {
            Resources[a].ResetRound();
        }
        // Zero marks no recorded round, so the first prestige always sets it.
        if (this.FastestPrestige == TimeSpan.Zero || this.TimeSincePrestige < this.FastestPrestige) {
            this.FastestPrestige = this.TimeSincePrestige;
        }
        this.PrestigeEpoch = DateTime.UtcNow;

        if (GPGames._IsLoggedIn) {
            PushState();
        }
    }

    /// <summary>
    /// Submits FastestPrestige in whole seconds, with the fraction dropped by the cast.
    /// </summary>
    public void PushState() {
        if (GPGames.Instance != null) {
            GPGames.Instance.SetLeaderboard(GPGSIds.leaderboard_fastest_looper, (long)FastestPrestige.TotalSeconds);
        }
    }

    private void GPG_OnLogin(bool loggedIn) {
        if (loggedIn) { PushState(); }
    }

    /// <summary>
    /// Prestieges and ActiveGameTime (in minutes) ignore scope, IncomePerMinute is a live estimate
    /// from the game, and Terraforms sums the three terraformer counters. Unlisted types throw.
    /// </summary>
    public double GetStat(StatTypes type, StatScopes scope)
    {
        switch (type) {
            case StatTypes.TapCount: return Get(TapCount, scope);
            case StatTypes.TapGrowth: return Get(TapGrowth, scope);
            case StatTypes.AllGrowth: return Get(AllGrowth, scope);
            case StatTypes.PlantCount: return Get(PlantCount, scope);
            case StatTypes.PlanetCount: return Get(PlanetCount, scope);
            // RequireGame throws when no game is bound, so this stat fails before Initialise.
            case StatTypes.IncomePerMinute: RequireGame(type, scope); return Game.EstimateIncomePerSecond(true) * 60f;
            case StatTypes.Stage: return Get(Stage, scope);
            case StatTypes.Prestieges: return PrestigeCount;
            case StatTypes.Resource1: return Get(Resources[0], scope);
            case StatTypes.Resource2: return Get(Resources[1], scope);
            case StatTypes.Resource3: return Get(Resources[2], scope);
            case StatTypes.ActiveGameTime: return ActiveGameTime.TotalMinutes;
            case StatTypes.Acorns: return Get(AcornsActivated, scope);
            case StatTypes.Terraforms: return Get(Terraform_Dirt, scope) + Get(Terraform_Stone, scope) + Get(Terraform_Steel, scope);
            default: throw new NotImplementedException();
        }
    }

    private void RequireGame(StatTypes type, StatScopes scope) {
        if (Game == null) { throw new NotImplementedException("Cannot calculate " + type + " without game"); }
    }

    /// <summary>
    /// PropertyCount has no BestRound, so that scope throws here.
    /// </summary>
    public int Get(PropertyCount prop, StatScopes scope)
    {
        switch (scope)
        {
            case StatScopes.Current: return prop.Count;
            case StatScopes.BestAllTime: return prop.Best;
            case StatScopes.Total: return prop.Total;
            default: throw new NotImplementedException();
        }
    }

    public double Get(PropertyDouble prop, StatScopes scope)
    {
        switch (scope)
        {
            case StatScopes.Current: return prop.Current;
            // Still returns the value, but logs an error on every call.
            case StatScopes.BestRound: Debug.LogError("BestRound is deprecated"); return prop.BestRound;
            case StatScopes.BestAllTime: return prop.BestAllTime;
            case StatScopes.Total: return prop.Total;
            default: throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Integer stat: Count for the round, Best as the highest Count reached, Total over all rounds.
    /// </summary>
    [Serializable]
    public struct PropertyCount {
        public int Count;
        public int Best;
        public int Total;

        public void Increase(int amount)
        {
            this.Count += amount;
            this.Best = Mathf.Max(this.Best, this.Count);
            this.Total += amount;
        }
        /// <summary>
        /// Sets Count to an absolute value and moves Total by the difference; e.g. Count 3, Total
        /// 10, then RequireCurrent(5) gives Count 5 and Total 12, while a lower value reduces
        /// Total.
        /// </summary>
        public void RequireCurrent(int amount) {
            this.Total += amount - Count;
            this.Count = amount;
            this.Best = Mathf.Max(this.Best, this.Count);
        }

        /// <summary>
        /// Only Count clears; Best and Total carry across rounds.
        /// </summary>
        public void ResetRound() {
            this.Count = 0;
        }
    }

    [Serializable]
    public struct PropertyDouble
    {
        public float Current;
        public float BestRound;
        public float BestAllTime;
        public float Total;

        /// <summary>
        /// Current can fall, but negative amounts skip Total, and both bests follow the highest
        /// Current; e.g. Increase(5) then Increase(-2) leaves Current 3, Total 5 and bests 5.
        /// </summary>
        public void Increase(float amount)
        {
            this.Current += amount;
            if (amount > 0) { this.Total += amount; }
            this.BestRound = Mathf.Max(this.BestRound, this.Current);
            this.BestAllTime = Mathf.Max(this.BestAllTime, this.Current);
        }

        /// <summary>
        /// BestAllTime and Total carry across rounds.
        /// </summary>
        public void ResetRound()
        {
            this.Current = 0;
            this.BestRound = 0;
        }
    }
    public enum StatScopes
    {
        Current,
        BestRound,
        BestAllTime,
        Total
    }
    public enum StatTypes
    {
        TapCount,
        TapGrowth,
        AllGrowth,
        PlantCount,
        PlanetCount,
        IncomePerMinute,
        Stage,
        Prestieges,
        Resource1,
        Resource2,
        Resource3,
        ActiveGameTime,
        Acorns,
        Terraforms
    }
    /// <summary>
    /// Zeroed values serialized in place of real fields when Serialize gets a null stats object, so
    /// the layout does not change.
    /// </summary>
    static PropertyCount NullCount = new PropertyCount();
    static PropertyDouble NullProp = new PropertyDouble();
    static TimeSpan NullTime = new TimeSpan(0);
    static DateTime NullDate = new DateTime(0);
    /// <summary>
    /// Every field is passed by ref or assigned back from SerializeInline, so after each call it
    /// holds what the serializer produced. Reordering fields or adding one without a version check
    /// shifts every field after it. With null stats, meta.PlayTime is still filled.
    /// </summary>
    public static void Serialize(Serializer serializer, GameStats stats, ref GameMeta meta)
    {
        if (stats != null) { Serialize(serializer, ref stats.TapCount); } else { Serialize(serializer, ref NullCount); }
        if (stats != null) { Serialize(serializer, ref stats.PlantCount); } else { Serialize(serializer, ref NullCount); }
        // PlanetCount uses the compact form from version 9.
        if (stats != null) { SerializeLQ(serializer, ref stats.PlanetCount); } else { SerializeLQ(serializer, ref NullCount); }
        if (stats != null) { Serialize(serializer, ref stats.TapGrowth); } else { Serialize(serializer, ref NullProp); }
        if (stats != null) { Serialize(serializer, ref stats.AllGrowth); } else { Serialize(serializer, ref NullProp); }
        // Exactly three resource entries are in the format, whatever Game.Resources holds.
        for (int a = 0; a < 3; a++) {
            if (stats != null) { Serialize(serializer, ref stats.Resources[a]); } else { Serialize(serializer, ref NullProp); }
        }
        // Stage is only in saves before version 9; later loads leave it untouched.
        if (serializer.Version < 9) {
            if (stats != null) { Serialize(serializer, ref stats.Stage); } else { Serialize(serializer, ref NullCount); }
        }

        // From version 19 both prestige values are shorts. Earlier saves hold the count as an int,
        // and PrestigeEnd is derived as at least 31: count 12 gives 31, count 40 gives 40.
        if (serializer.Version >= 19) {
            if (stats != null) { serializer.Serialize(ref stats.PrestigeCount); } else { serializer.SerializeInline((short)0); }
            if (stats != null) { serializer.Serialize(ref stats.PrestigeEnd); } else { serializer.SerializeInline((short)0); }
        } else {
            if (stats != null) { stats.PrestigeCount = (short)serializer.SerializeInline((int)stats.PrestigeCount); } else { serializer.SerializeInline(0); }
            if (stats != null) { stats.PrestigeEnd = (short)Mathf.Max(stats.PrestigeCount, 31); }
        }

        // PrestigeFactor is not stored, so it is rebuilt from the count.
        if (stats != null) { stats.PrestigeFactor = Mathf.Pow(PrestigeFactorC, stats.PrestigeCount); }

        if (serializer.Version >= 2) {
            if (stats != null) { SerializeLQ(serializer, ref stats.Collectables); } else { SerializeLQ(serializer, ref NullCount); }
        }
        if (serializer.Version >= 6) {
            // Copied to a local so meta.PlayTime receives the value even when stats is null.
            TimeSpan playTime = stats != null ? stats.ActiveGameTime : new TimeSpan(0);
            serializer.SerializeLQ(ref playTime);
            if (stats != null) { stats.ActiveGameTime = playTime; }
            meta.PlayTime = playTime;
        }
        if (serializer.Version >= 7) {
            if (stats != null) { serializer.SerializeLQ(ref stats.FastestPrestige); } else { serializer.SerializeLQ(ref NullTime); }
            if (stats != null) { serializer.SerializeLQ(ref stats.PrestigeEpoch); } else { serializer.SerializeLQ(ref NullDate); }
        }
        if (serializer.Version >= 9) {
            if (stats != null) { SerializeLQ(serializer, ref stats.Terraform_Dirt); } else { SerializeLQ(serializer, ref NullCount); }
            if (stats != null) { SerializeLQ(serializer, ref stats.Terraform_Stone); } else { SerializeLQ(serializer, ref NullCount); }
            if (stats != null) { SerializeLQ(serializer, ref stats.Terraform_Steel); } else { SerializeLQ(serializer, ref NullCount); }
        }
        if (serializer.Version >= 17) {
            if (stats != null) { SerializeLQ(serializer, ref stats.AcornsActivated); } else { SerializeLQ(serializer, ref NullCount); }
        }
    }
    /// <summary>
    /// Before version 9 this moves three ints. From 9, Count and Best are bytes clamped to 0..255
    /// (Count 300 is written as 255) and Total is a 16-bit unsigned value.
    /// </summary>
    static void SerializeLQ(Serializer serializer, ref PropertyCount count) {
        if (serializer.Version < 9) {
            serializer.Serialize(ref count.Count);
            serializer.Serialize(ref count.Best);
            serializer.Serialize(ref count.Total);
        } else {
            count.Count = serializer.SerializeInline((byte)Mathf.Clamp(count.Count, 0, 255));

            count.Best = serializer.SerializeInline((byte)Mathf.Clamp(count.Best, 0, 255));
            count.Total = serializer.SerializeInline((ushort)count.Total);
        }
    }
    static void Serialize(Serializer serializer, ref PropertyCount count)
    {
        serializer.Serialize(ref count.Count);
        serializer.Serialize(ref count.Best);
        serializer.Serialize(ref count.Total);
    }
    static void Serialize(Serializer serializer, ref PropertyDouble prop)
    {
        serializer.Serialize(ref prop.Current);
        if (serializer.Version < 9) { serializer.Serialize(ref prop.BestRound); } //not used anymore as of save version 9
        serializer.Serialize(ref prop.BestAllTime);
        serializer.Serialize(ref prop.Total);
    }
}
