/*
 * Acts as the central controller that ties resources, time, planting, terraforming, dialogs and
 * saving to the galaxy, planet and world managers, and is reachable through the static Instance.
 * Each frame, Update advances game time through UpdateTimePassed and NotifyTimePassed, which add
 * seedling charges, daily cores and collected income, then step every world in coarse and fine
 * passes. Planting runs CanCreatePlant, then PayPlantCost, then the world's CreatePlant. Serialize
 * reads or writes the whole game in a version-dependent order. After reading, it restores the
 * active galaxy and planet and the screen that was open. The state shared across all of this is
 * CurrentGalaxyId and CurrentPlanetId, UpdateTime, the dynamicState bit mask and the Resources
 * array.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using UnityEngine;

using Debug = UnityEngine.Debug;
using Component = UnityEngine.Component;
using Random = UnityEngine.Random;
using Application = UnityEngine.Application;

using UnityEngine.Analytics;

/// <summary>
/// The constructor stores each constructed instance in the static Instance, so Instance refers to
/// the most recently constructed Game.
/// </summary>
public class Game : MonoBehaviour {
    [Serializable]
    public struct IncomePrefabs {
        public IncomeDisplay SeedIncomePrefab;
        public IncomeDisplay LostIncomePrefab;
        public IncomeDisplay CriticalIncomePrefab;
        public IncomeDisplay CoreIncomePrefab;
    }
    public IncomePrefabs Incomes;

    [Serializable]
    public struct DialogBoxPrefabs {
        public DLG_MessageBox DLG_GenericMessage;
        public DLG_MessageBox DLG_GenericMessageImg;
        public DLG_ActionBox DLG_GenericAction;
        public DLG_IdleIncome DLG_IdleIncome;
        public DLG_Confirm DLG_GenericConfirmImg;
        public DLG_Confirm DLG_GenericConfirm;
        public DialogBox DLG_Prestige;
        public DLG_PlanetLaunch DLG_PlantLaunch;
    }
    public DialogBoxPrefabs DialogBoxes;

    [Serializable]
    public struct ActionData {
        /// <summary>
        /// Offered in the idle-income dialog when unpurchased; buying it makes NotifyPurchase
        /// request notification permission.
        /// </summary>
        public TechItem IdleCollectTech;
        /// <summary>
        /// Added to TechnologyGlobal while the banner advert is visible and removed when it hides;
        /// Update does the toggling.
        /// </summary>
        public Upgrade BannerUpgrades;
        /// <summary>
        /// The ability that CanCreatePlant flashes as a hint when the player has no seedling
        /// charge.
        /// </summary>
        public Ability FreeGrow;
    }
    public ActionData Actions;

    /// <summary>
    /// -1 means no galaxy or planet is active; the Galaxy and Planet properties then return null.
    /// </summary>
    public int CurrentGalaxyId = -1;
    public int CurrentPlanetId = -1;

    public Coordinator Coordinator;
    public TechnologyGame TechnologyOffers;
    public TechnologyGame TechnologyGlobal;
    public Abilities Abilities;
    public Achievements Achievements;
    public UIAchievementsStack AchievementUI;

    public UIGame GameUI;

    [Serializable]
    public struct GraphicsData {
        public Sprite IMG_Grobot;

        public Sprite IMG_Dollar;
        public Sprite IMG_Facebook;
        public Sprite IMG_Twitter;
        public Sprite IMG_Review;
        public Sprite IMG_MoreGames;

        public Sprite IMG_MoreMelons;
        public Sprite IMG_MoreCores;
        public Sprite IMG_Important;
        public Sprite IMG_AdWatch;

        public Sprite[] IMG_Tools;
    }
    public GraphicsData Graphics;

    /// <summary>
    /// Picked from by GetBonusUpgrade with a modulo index, so any array length of at least one
    /// works.
    /// </summary>
    public Upgrade[] CollectableUpgrades;
    public Sequence_Collect Sequence_Collect;
    public Sequence_UnlockTool Sequence_UnlockTool;
    public Sequence_PlanetComplete Sequence_PlanetComplete;
    public Sequence_SpaceOdyssey Sequence_SpaceOdyssey;

    /// <summary>
    /// Index 0 is space melons, 1 is planet cores and 2 is coins; ResourceSet ids refer to these
    /// indices.
    /// </summary>
    public ResourceItem[] Resources;
    /// <summary>
    /// Gains one unit per terraform start; InvokePoop pays out and empties it once it reaches
    /// PoopMax.
    /// </summary>
    public ResourceItem PoopMeter;
    public readonly float PoopMax = 20f;
    /// <summary>
    /// Permanent melon income that Prestige accumulates and Update delivers every frame; it is
    /// saved from format version 10.
    /// </summary>
    private float passiveSeedlingsPerSecond = 0;

    [NonSerialized]
    public float SeedlingCharges = 5f;
    /// <summary>
    /// Time.time at the moment the charge count last crossed a whole number outside idle catch-up.
    /// </summary>
    public float SeedlingChargeTime;

    /// <summary>
    /// UTC time up to which game time has been processed; DateTime.MinValue marks a game that is
    /// not loaded yet.
    /// </summary>
    public DateTime UpdateTime = DateTime.MinValue;

    public string[] DynamicStateNames;
    /// <summary>
    /// Bit i is the flag named DynamicStateNames[i]; being a uint, it holds 32 flags.
    /// </summary>
    private uint dynamicState;

    /// <summary>
    /// Throttles leaderboard submission in Update to once every 10 seconds of game time.
    /// </summary>
    private float lastPushTime;
    private bool lastBannerState;

    public GameStats Stats = new GameStats();

    [HideInInspector]
    public bool AllowCameraPan = true;
    /// <summary>
    /// AllowSeeding is checked first by CanCreatePlant, so clearing it blocks all planting through
    /// this class.
    /// </summary>
    [HideInInspector]
    public bool AllowSeeding = true;
    [HideInInspector]
    public bool AllowTerraform = true;
    [HideInInspector]
    public bool AllowBlastoff = true;
    [HideInInspector]
    public bool AllowClearRubble = true;

    /// <summary>
    /// Each entry can veto a planting in CanCreatePlant through Validate, and each receives the new
    /// plant through Process in CreatePlant.
    /// </summary>
    public List<IPlantIntercept> PlantIntercept = new List<IPlantIntercept>();
    /// <summary>
    /// Terraformers that have started and may still be running; completed ones are removed lazily
    /// when GetTerraformUses or GetTerraformEndUTC scans the list.
    /// </summary>
    private List<ETerraform> terraformers = new List<ETerraform>();

    public Game() {
        Game.Instance = this;
    }
    /// <summary>
    /// True while no time has passed since the level loaded, as during load-time catch-up;
    /// terraform sounds are muted then.
    /// </summary>
    public bool IsBackgroundSim {
        get {
            return Time.timeSinceLevelLoad == 0;
        }
    }
    /// <summary>
    /// Global ability 1; while held, seedling charges are kept full and every non-greenhouse
    /// planting is critical.
    /// </summary>
    public bool HasFreeGrowth {
        get { return TechnologyGlobal.HasAbility(1); }
    }

    public Galaxy[] Galaxies { get {return GalaxyManager.Galaxies; } }
    public Galaxy Galaxy { get { return CurrentGalaxyId < 0 ? null : Galaxies[CurrentGalaxyId]; } }
    /// <summary>
    /// Dereferences Galaxy, so it needs an active galaxy; with CurrentGalaxyId at -1 this throws.
    /// </summary>
    public Planet[] Planets { get { return Galaxy.Planets; } }
    public Planet Planet { get { return CurrentPlanetId < 0 ? null : Planets[CurrentPlanetId]; } }

    public WorldManager WorldManager { get { return GameUI.World.WorldManager; } }
    public PlanetManager PlanetManager { get { return GameUI.Planet.PlanetManager; } }
    public GalaxyManager GalaxyManager { get { return GameUI.Galaxy.GalaxyManager; } }

    public ResourceItem SpaceMelons { get { return Resources[0]; } }
    public ResourceItem PlanetCores { get { return Resources[1]; } }
    public ResourceItem Coins { get { return Resources[2]; } }

    public TimeSpan TimeSinceUpdate { get { return DateTime.UtcNow - UpdateTime; } }

    /// <summary>
    /// Tests one bit of dynamicState; for example, stateId 3 tests mask 8.
    /// </summary>
    public bool HasState(int stateId) {
        return ((dynamicState & (1 << stateId)) != 0);
    }

    public bool HasState(string state) {
        // Looks the name up in DynamicStateNames, so a flag's id is its position in that array.
        int stateId = Array.IndexOf(DynamicStateNames, state);
        return HasState(stateId);
    }

    /// <summary>
    /// Sets or clears the named bit and returns true only when dynamicState actually changed;
    /// setting a bit that is already set returns false.
    /// </summary>
    public bool SetState(string state, bool value) {
        int stateId = Array.IndexOf(DynamicStateNames, state);
        uint oldState = dynamicState;
        uint mask = (uint)1 << stateId;
        if (value)
            dynamicState |= mask;
        else
            dynamicState &= ~mask;
        return oldState != this.dynamicState;
    }

    public static Game Instance { get; private set; }

    /// <summary>
    /// Stats and achievements are initialised before the three managers, and the managers are
    /// deactivated afterwards, so no view is shown until navigation enables one.
    /// </summary>
    public void Awake() {
        this.Stats.Initialise(this);
        this.Achievements.Initialise(this);

        this.WorldManager.Initialise();
        this.GalaxyManager.Initialise();
        this.PlanetManager.Initialise();

        this.WorldManager.gameObject.SetActive(false);
        this.GalaxyManager.gameObject.SetActive(false);
        this.PlanetManager.gameObject.SetActive(false);
    }
    
    public bool IsLoaded() {
        return UpdateTime != DateTime.MinValue;
    }
    /// <summary>
    /// Sets UpdateTime to now, which marks the game loaded without crediting any offline time.
    /// </summary>
    public void NotifyGameFreshStart() {
        UpdateTime = DateTime.UtcNow;

    }
    /// <summary>
    /// Reapplies effects that loading does not restore directly: gate connections for each enabled
    /// planet state and the upgrades of collected bonuses. Bonus visuals are null here, so no
    /// collect sequence plays.
    /// </summary>
    private void NotifyGameLoaded() {
        for (int gi = 0; gi < Galaxies.Length; ++gi) {
            Galaxy galaxy = Galaxies[gi];
            for (int pi = 0; pi < galaxy.Planets.Length; ++pi) {
                Planet planet = galaxy.Planets[pi];
                for (int bi = 0; bi < planet.WorldData.GateCount; ++bi) {
                    if (planet.Stats.IsStateEnabled(bi))
                        planet.SetPlanetConnectionEnable(bi);
                }
                for (int ci = 0; ci < planet.WorldData.BonusCount; ++ci) {
                    if (planet.IsCollectableEnabled(ci))
                        NotifyBonusCollect(planet, ci, null);
                }
            }
        }
        this.Achievements.NotifyGameLoaded();
    }

    /// <summary>
    /// Captures melons, cores and play times before the reset for the analytics event. It parks on
    /// galaxy 0 with no planet, resets the coordinator and every galaxy, then reopens galaxy 0
    /// planet 0, loads its world, navigates there without animation and requests a save.
    /// </summary>
    public void Prestige() {
        float melons = SpaceMelons.Amount;
        float cores = PlanetCores.Amount;
        double activeTime = Stats.ActiveGameTime.TotalHours;
        double prestigeTime = Stats.TimeSincePrestige.TotalHours;
        SetActiveGalaxy(0);
        SetActivePlanet(-1);

        Stats.NotifyPrestiege();
        Coordinator.Prestige();
        // Permanent passive income grows by the active income from before the reset.
        this.passiveSeedlingsPerSecond += EstimateIncomePerSecond(false);
        // HoldChanges wraps the galaxy resets so TechnologyGlobal sees them together; for example,
        // passive 2/s plus active 10/s leaves 12/s passive income after the reset.
        using (var h = new Technology.HoldChanges(TechnologyGlobal)) {
            for (int gi = 0; gi < Galaxies.Length; ++gi) {
                Galaxy galaxy = Galaxies[gi];
                galaxy.Prestige();
            }
        }

        Galaxies[0].NotifyUnlocked(true);
        SetActiveGalaxy(0);
        SetActivePlanet(0);
        World prestigeWorld = WorldManager.RequireWorld(this.Planet);
        prestigeWorld.RequireLoad();
        this.GameUI.NavigateToWorld();
        this.GameUI.SkipAnimation();
        Scene.Instance.NotifySaveAction();

        this.WorldManager.UpdateMaterials();
        this.TechnologyGlobal.MarkUpgradesDirty();

        // The event is wrapped in try/catch so an analytics failure cannot interrupt the prestige
        // that has already happened.
        try {
            Analytics.CustomEvent("prestige", new Dictionary<string, object> {
                {"prestige", this.Stats.PrestigeCount },
                {"melons", melons },
                {"cores", cores },
                {"activetime_h", (float)activeTime },
                {"prestime_h", (float)prestigeTime }
            });
        }
        catch (Exception) {
        }
    }

    /// <summary>
    /// Every check must pass: a purchased parent, a passed coordinator step and every required
    /// dynamic state. PlanetStates instead passes when any one of its entries is satisfied.
    /// </summary>
    public bool RequirementsMet(TechItem.RequirementData requirements) {
        if (requirements.Parent != null && requirements.Parent.PurchaseCount == 0)
            return false;
        if (!Coordinator.HasPassed(requirements.CoordinatorId))
            return false;

        if (requirements.RequiredStates != null) {
            for (int i = 0; i < requirements.RequiredStates.Length; i++) {
                if (!this.HasState(requirements.RequiredStates[i]))
                    return false;
            }
        }

        if (requirements.PlanetStates != null && requirements.PlanetStates.Length > 0) {
            bool ok = false;
            for (int i = 0; i < requirements.PlanetStates.Length; ++i) {
                TechItem.PlanetStateData requirement = requirements.PlanetStates[i];
                // With PrestigeCount 2, an entry for prestige 3 is skipped, an entry for prestige
                // 1 is satisfied outright, and an entry for prestige 2 checks the planet state,
                // but only when that galaxy is unlocked.
                if (Stats.PrestigeCount < requirement.PrestiegeId)
                    continue;
                if (Stats.PrestigeCount > requirement.PrestiegeId) {
                    ok = true;
                    break;
                }

                Galaxy fg = Galaxies[requirement.GalaxyId];
                if (!fg.GetIsUnlocked())
                    continue;
                int planetId = requirement.PlanetId;
                Planet planet = fg.Planets[planetId];
                if (planet.Stats.PlanetState >= requirement.State) {
                    ok = true;
                    break;
                }
            }
            if (!ok)
                return false;
        }
        return true;
    }
    
    /// <summary>
    /// Adds charges within 0 and the Seeder stock; with stock 5 and 4.5 charges, adding 2 gives 5.
    /// </summary>
    public void IncreaseSeeder(float amount) {
        int imax = TechnologyGlobal.State.Seeder.Stock;
        this.SeedlingCharges = Mathf.Clamp(this.SeedlingCharges + amount, 0, imax);
    }

    /// <summary>
    /// Non-negative ids use the resource's own icon, ids -1 to -5 map to fixed graphics, and any
    /// lower id gives null.
    /// </summary>
    public Sprite GetResourceIcon(int resourceId) {
        return resourceId > -1 ? Resources[resourceId].Icon :
            resourceId == -1 ? Graphics.IMG_Dollar :
            resourceId == -2 ? Graphics.IMG_Facebook :
            resourceId == -3 ? Graphics.IMG_Twitter :
            resourceId == -4 ? Graphics.IMG_Review :
            resourceId == -5 ? Graphics.IMG_MoreGames :
            null;
    }
    /// <summary>
    /// Plays the generic error sound and shows the text in the world screen's info tracker, not in
    /// a modal dialog.
    /// </summary>
    public void ShowInformation(string title, string msg) {
        AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.GenericError);
        GameUI.World.InfoTracker.Show(title, msg);
    }
    /// <summary>
    /// Without an explicit dialog, it uses the image variant when a sprite is given and the plain
    /// variant otherwise; the shown dialog is returned.
    /// </summary>
    public DialogBox ShowMessage(string title, string msg, Sprite sprite = null, DLG_MessageBox dlgBox = null, string okTxt = "OK") {
        if (dlgBox == null)
            dlgBox = sprite != null ? DialogBoxes.DLG_GenericMessageImg : DialogBoxes.DLG_GenericMessage;
        dlgBox.Initialise(title, msg, sprite, okTxt);
        dlgBox.Show();
        return dlgBox;
    }
    
    /// <summary>
    /// Offers the store tab as the action of the generic action dialog.
    /// </summary>
    public void ShowMessage_InsufficientMelons(string msg) {
        var dlgBox = DialogBoxes.DLG_GenericAction;
        dlgBox.Initialise("Need more Space Melons", msg, "Watch an ad for more?", GameUI.World.TAB_Store, Graphics.IMG_MoreMelons);
        dlgBox.Show();
    }
    public void ShowMessage_InsufficientCores(string msg) {
        // Uses the active galaxy's merchant, falling back to galaxy 0's; this needs an active
        // galaxy.
        SMerchant s = this.Galaxy.Merchant;
        if (s == null)
            s = this.Galaxies[0].Merchant;

        var dlgBox = DialogBoxes.DLG_GenericAction;
        dlgBox.Initialise("Need more Cores", msg, "Get more now?", s, Graphics.IMG_MoreCores);
        dlgBox.Show();
    }

    /// <summary>
    /// The answer arrives later through onResult, not as a return value.
    /// </summary>
    public void ShowConfirm(string title, string msg, Action<bool> onResult, Sprite sprite = null, DLG_Confirm dlgBox = null) {
        if (dlgBox == null)
            dlgBox = sprite != null ? DialogBoxes.DLG_GenericConfirmImg : DialogBoxes.DLG_GenericConfirm;
        dlgBox.Initialise(title, msg, sprite, "OK");
        dlgBox.Show(onResult);
    }

    public void PrepareGameState() {
        SetActiveGalaxy(0);
    }
    public void NotifyGameStart() {
        if (Coordinator.isActiveAndEnabled)
            Coordinator.StartTutorial();

        DateTime now = DateTime.UtcNow;
        // A saved UpdateTime more than 10 days ahead of the clock is pulled back to now plus 10
        // days. While UpdateTime is ahead, UpdateTimePassed only advances by frame time, so this
        // limits how long that lasts.
        if (UpdateTime.Ticks > now.Ticks + TimeSpan.TicksPerDay * 10)
            UpdateTime = new DateTime(now.Ticks + TimeSpan.TicksPerDay * 10);

        WorldManager.UpdateMaterials();
    }

    public Galaxy GetGalaxy(int galaxyId) {
        return Galaxies[galaxyId];
    }
    public int GetGalaxyId(Galaxy galaxy) {
        // Returns -1 for an unknown galaxy, which SetActiveGalaxy treats as no galaxy.
        return Array.IndexOf(Galaxies, galaxy);
    }
    public void SetActiveGalaxy(Galaxy galaxy) {
        SetActiveGalaxy(GetGalaxyId(galaxy));
    }
    /// <summary>
    /// Does nothing if the galaxy is already active. Otherwise it first clears the active planet so
    /// the world side switches while Planets still refers to the old galaxy, then updates the id
    /// and notifies the planet manager and UI. Any exception is shown as an error dialog after the
    /// id has already changed.
    /// </summary>
    public void SetActiveGalaxy(int galaxyId) {
        if (CurrentGalaxyId == galaxyId)
            return;

        SetActivePlanet(-1);
        try {
            int oldId = CurrentGalaxyId;
            CurrentGalaxyId = galaxyId;
            this.PlanetManager.NotifyUniverseActiveChanged(oldId, galaxyId);
            this.GameUI.Planet.NotifyUniverseActiveChanged(oldId, galaxyId);
        }
        catch (Exception ex) {
            ShowMessage("Error", ex.ToString());
        }
    }

    public Planet GetPlanet(int planetId) {
        return Planets[planetId];
    }
    /// <summary>
    /// Searches only the active galaxy's planets; null gives -1 silently, and a planet not found
    /// gives -1 with a logged error.
    /// </summary>
    public int GetPlanetId(Planet planet) {
        if (planet == null)
            return -1;
        for (int i = 0; i < Planets.Length; i++)
            if (Planets[i] == planet)
                return i;
        Debug.LogError("Unable to find planet: " + planet);
        return -1;
    }
    public void SetActivePlanet(Planet planet) {
        SetActivePlanet(GetPlanetId(planet));
    }
    /// <summary>
    /// Same pattern as SetActiveGalaxy: no-op for the current id, id updated before the world and
    /// planet managers are told the old and new ids, and exceptions shown as a dialog.
    /// </summary>
    public void SetActivePlanet(int planetId) {
        if (CurrentPlanetId == planetId)
            return;
        
        try {
            int oldId = CurrentPlanetId;
            CurrentPlanetId = planetId;
            this.WorldManager.NotifyActiveChanged(oldId, planetId);
            this.PlanetManager.NotifyPlanetActiveChanged(oldId, planetId);
        }
        catch (Exception ex) {
            ShowMessage("Error", ex.ToString());
        }
    }

    /// <summary>
    /// Finds the galaxy whose Fargate is this gate, logging an error and returning null when none
    /// matches.
    /// </summary>
    public Galaxy GetGalaxy(SFarGate gate) {
        for (int i = 0; i < Galaxies.Length; i++) {
            if (Galaxies[i].Fargate == gate)
                return Galaxies[i];
        }
        Debug.LogError("Unable to find galaxy for " + gate);
        return null;
    }

    /// <summary>
    /// Time processing, passive income and leaderboard pushes run only once loaded; the banner
    /// check runs on every frame regardless.
    /// </summary>
    public void Update() {
        if (IsLoaded()) {
            UpdateTimePassed();

            if (this.passiveSeedlingsPerSecond > 0)
                this.DeliverResource(new ResourceSet(0, this.passiveSeedlingsPerSecond * Time.deltaTime), -1, -1);

            // The score sent is estimated income per minute; for example, 3.5/s is submitted as
            // 210.
            if (Time.time > lastPushTime + 10) {    
                this.lastPushTime = Time.time;
                if (GPGames.Instance != null && GPGames.Instance.IsLoggedIn)
                    GPGames.Instance.SetLeaderboard(GPGSIds.leaderboard_high_rollers, (long)(EstimateIncomePerSecond(true) * 60));
            }
        }
        if (lastBannerState != Scene.Instance.AdvertManager.BannerVisible) {
            // The values differ at this point, so flipping the bool is the same as copying the
            // banner state.
            lastBannerState = !lastBannerState;
            if (lastBannerState)
                TechnologyGlobal.Add(Actions.BannerUpgrades);
            else
                TechnologyGlobal.Remove(Actions.BannerUpgrades);
        }
    }

    /// <summary>
    /// Updates the camera and then the visuals of enabled worlds, after all Update calls have
    /// changed state for this frame.
    /// </summary>
    public void LateUpdate() {
        CameraManager cm = Scene.Instance.CameraManager;
        cm.UpdateCamera();
        for (int i = 0; i < WorldManager.Worlds.Count; i++) {
            World world = WorldManager.Worlds[i];
            if (world.isActiveAndEnabled)
                world.VisUpdate();
        }
    }

    /// <summary>
    /// In idle mode the active planet is cleared for the catch-up and then restored to the id it
    /// had before.
    /// </summary>
    public void UpdateTimePassed(bool idle = false, bool forceIdle = false) {
        int cid = CurrentPlanetId;
        if (idle)
            SetActivePlanet(-1);

        DateTime now = DateTime.UtcNow;
        TimeSpan elapsed = now - UpdateTime;

        //day
        if (now.Ticks > UpdateTime.Ticks) {
            // Days are counted as a difference in local calendar day numbers, so 23:50 to 00:10
            // the next day counts as one day; cores per day times that count are delivered.
            int days = (int)(now.ToLocalTime().Ticks / TimeSpan.TicksPerDay - UpdateTime.ToLocalTime().Ticks / TimeSpan.TicksPerDay);
            if (days > 0) {
                int value = days * TechnologyGlobal.State.PlanetCoresPerDay;
                if (value > 0)
                    DeliverPlanetCores(value, Vector3.zero);
            }
            // UpdateTime moves only forward; if the clock is behind it, UpdateTime is kept and
            // elapsed becomes negative.
            UpdateTime = now;
        }
        // Live play scales real elapsed time by Time.timeScale, while idle catch-up uses real time
        // unchanged.
        if (!idle)
            elapsed = TimeSpan.FromSeconds(elapsed.TotalSeconds * Time.timeScale);

        // A zero or negative gap, such as after the clock moved back, is replaced by one frame's
        // deltaTime so simulation still advances.
        if (elapsed.Ticks <= 0)
            elapsed = TimeSpan.FromSeconds(Time.deltaTime);
        NotifyTimePassed(elapsed, idle, forceIdle);
        if (idle)
            SetActivePlanet(cid);
    }
    /// <summary>
    /// Applies a span of elapsed time. It recharges seedlings, updates stats, may reset some cells
    /// after long idle periods, steps the simulation in two passes, shows the idle dialog and
    /// pushes the active world's cache data. Last, it reports the count of cleared planets.
    /// </summary>
    void NotifyTimePassed(TimeSpan elapsed, bool idle = false, bool forceIdle = false) {
        float preSeed = SeedlingCharges;
        int seedMax = TechnologyGlobal.State.Seeder.Stock;

        if (HasFreeGrowth)
            this.SeedlingCharges = seedMax;
        else
            this.SeedlingCharges = Mathf.Clamp(this.SeedlingCharges + (float)elapsed.TotalSeconds / 10f / TechnologyGlobal.State.Seeder.DurationFactor, 0f, seedMax);
        // A sound plays only when the whole-charge count rises outside idle mode, with the full
        // sound when it reaches the stock.
        if (Mathf.Floor(this.SeedlingCharges) > Mathf.Floor(preSeed) && !idle) {
            if (Mathf.FloorToInt(this.SeedlingCharges) == Mathf.FloorToInt(seedMax))
                AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.SeederSounds.Full);
            else
                AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.SeederSounds.Gain);
            this.SeedlingChargeTime = Time.time;
        }
        Stats.NotifyTimePassed(elapsed, idle);

        // Only after more than two idle hours, and only once more than one planet is unlocked,
        // does this touch galaxy 0 planet 0.
        if (idle && elapsed > TimeSpan.FromHours(2)) {
            int visitedWorld = 0;
            for (int gi = 0; gi < Galaxies.Length; ++gi) {
                Galaxy galaxy = Galaxies[gi];
                for (int li = 0; li < galaxy.Planets.Length; ++li) {
                    if (galaxy.Planets[li].Stats.Unlocked)
                        visitedWorld++;
                }
            }

            if (visitedWorld > 1) {
                //reset astroids
                int pid = 0;

                World world = WorldManager.RequireWorld(Galaxies[0].Planets[pid]);
                world.RequireLoad();
                List<PointH> gpos = new List<PointH>();
                for (int y = 0; y < world.Height; y++) {
                    for (int x = 0; x < world.Width; x++) {
                        PointH pnt = new PointH(x, y);
                        if (((char)world.GetCell(pnt)) == 'G' || ((char)world.GetCell(pnt)) == 'g')
                            gpos.Add(pnt);
                    }
                }

                // Removing random entries until five remain leaves a random subset of at most five
                // cells to convert to 'w'.
                while (gpos.Count > 5)
                    gpos.RemoveAt(UnityEngine.Random.Range(0, gpos.Count));

                for (int pi = 0; pi < gpos.Count; pi++) {
                    PointH pos = gpos[pi];
                    world.SetCellType(pos, 'w', EntityLoadState.Initialised);
                }
            }
        }

        // Pass 0 takes up to 10 coarse steps, each leaving minSteps (10 s) for pass 1, and the
        // first nine are capped at 30 s. Pass 1 runs the rest in 0.5 s steps. For 300 s that means
        // nine 30 s steps, a tenth of 20 s, then twenty fine steps. For 4 s, pass 0 does nothing
        // and pass 1 takes eight steps.
        TimeSpan timeRemain = elapsed;
        TimeSpan stepSize = TimeSpan.FromSeconds(0.5f);
        TimeSpan minSteps = TimeSpan.FromSeconds(stepSize.TotalSeconds * 20);

        // Idle income cap, in minutes from global technology, that pass 0 steps draw down.
        TimeSpan maxCollectSpan = TimeSpan.FromMinutes(TechnologyGlobal.State.IdleCollectDuration);

        float totalCollected = 0;
        int loopCount = 0;
        
        for (int pass = 0; pass < 2; pass++) {// 0 normal, 1 excessive
            int passCount = 0;
            while (true) {
                TimeSpan stepEllapsed = timeRemain;
                if (pass == 0) {
                    if (passCount >= 10)
                        break;
                    stepEllapsed -= minSteps;
                    if (passCount < 9 && stepEllapsed > TimeSpan.FromSeconds(30f))
                        stepEllapsed = TimeSpan.FromSeconds(30f);
                }
                else if (stepEllapsed > stepSize) {
                    stepEllapsed = stepSize;
                }
                if (stepEllapsed <= TimeSpan.Zero)
                    break;

                //collect
                if (pass == 0) {
                    // Credits half the estimated income for the part of the step still under the
                    // cap; at 4/s with a 30 s step and 100 s of cap left, that is 60 melons,
                    // leaving 70 s of cap.
                    float collectSecondsRemain = Mathf.Min((float)stepEllapsed.TotalSeconds, (float)maxCollectSpan.TotalSeconds);
                    if (collectSecondsRemain > 0) {
                        float incomePerSecond = EstimateIncomePerSecond();
                        float value = incomePerSecond / 2f * collectSecondsRemain;
                        DeliverResource(new ResourceSet(0, value), -1, -1);
                        maxCollectSpan -= TimeSpan.FromSeconds(collectSecondsRemain);
                        totalCollected += value;
                    }

                    // Coarse steps only advance growth, while pass 1 runs each world's full
                    // SimUpdate.
                    for (int wi = 0; wi < WorldManager.Worlds.Count; ++wi) {
                        World wd = WorldManager.Worlds[wi];
                        wd.CoarseGrowth(stepEllapsed);
                    }
                }
                else {
                    for (int wi = 0; wi < WorldManager.Worlds.Count; ++wi) {
                        World wd = WorldManager.Worlds[wi];
                        wd.SimUpdate(stepEllapsed);
                    }
                }

                //sim
                Abilities.SimUpdate(stepEllapsed);

                // Abilities are stepped in both passes, and the remaining time shrinks by each
                // step until a pass runs out.
                timeRemain -= stepEllapsed;
                loopCount++;
                passCount++;
            }
        }

        //dialogbox
        if (idle) {
            // The dialog needs idle mode and either forceIdle or more than 70 seconds, plus the
            // coordinator's background-collect step. It offers the collection tech if that is
            // unowned, and otherwise reports income of at least 10.
            if (forceIdle || elapsed > TimeSpan.FromSeconds(70)) {
                if (Coordinator.HasPassed(Coordinator.BackgroundCollectId)) {
                    TechItem tiGrobot = TechnologyGlobal.GetItem(Coordinator.IdleGatherTech);
                    if (tiGrobot.PurchaseCount == 0) {
                        DialogBoxes.DLG_GenericAction.Initialise("Income", "Upgrade your GroBot battery to collect in the background!", "Unlock GroBot battery.", Actions.IdleCollectTech, Graphics.IMG_Grobot);
                        DialogBoxes.DLG_GenericAction.Show();
                    }
                    else if (totalCollected >= 10) {
                        // True when the income cap was used up during this catch-up.
                        bool allCollected = maxCollectSpan <= TimeSpan.Zero;
                        DialogBoxes.DLG_IdleIncome.Initialise(allCollected, new ResourceSet(0, totalCollected), new ResourceSet(1, 0));
                        DialogBoxes.DLG_IdleIncome.Show();
                    }
                }
            }
        }

        if (WorldManager.World != null)
            WorldManager.PushCacheData(WorldManager.World);

        // Recounts cleared planets across all galaxies and passes the total to stats after every
        // time span.
        int planetsComplete = 0;
        for (int gi = 0; gi < Galaxies.Length; ++gi) {
            Galaxy galaxy = Galaxies[gi];
            for (int pi = 0; pi < galaxy.Planets.Length; ++pi) {
                if (galaxy.Planets[pi].Stats.Cleared)
                    planetsComplete++;
            }
        }
        Stats.NotifyPlanetComplete(planetsComplete);
    }

    public void NotifyPurchase(TechItem techItem) {
        if (techItem == Actions.IdleCollectTech) {
            Debug.Log("Requesting permission for notifications");
            Notifications.RequestPermission();
        }
    }
    /// <summary>
    /// Maps the resource id to a payment type; ordinary resources give null, which CanPurchase uses
    /// to tell link-based costs from real ones.
    /// </summary>
    public static string GetPaymentURL(ResourceSet set) {
        return GetPaymentURL(ResourceSet.GetPaymentType(set.ResourceId));
    }
    public static string GetPaymentURL(ResourceSet.PaymentTypes ptype) {
        switch (ptype) {
            case ResourceSet.PaymentTypes.Facebook:
                return "https://www.facebook.com/examplegames/";
            case ResourceSet.PaymentTypes.Twitter:
                return "https://twitter.com/examplegames";
            case ResourceSet.PaymentTypes.Review:
                return "market://details?id=" + Scene.Instance.AppId;
            case ResourceSet.PaymentTypes.MoreGames:
                // The "M_" prefix tells InvokeURL to strip it and open the rest through an Android
                // intent.
                return "M_https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID";
            case ResourceSet.PaymentTypes.SharkJump:
                return "http://studio.example/";
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds an Android ACTION_VIEW intent for the parsed Uri and starts it from Unity's current
    /// activity; this works only on the Android player.
    /// </summary>
    static bool LaunchIntent(string marketURL) {
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"));
        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", marketURL);
        intentObject.Call<AndroidJavaObject>("setData", uriObject);

        // get the current activity
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        // launch the Intent
        activity.Call("startActivity", intentObject);
        return false;
    }
    /// <summary>
    /// Links with the "M_" prefix or the "market" scheme go through an Android intent, and all
    /// other links go through Application.OpenURL.
    /// </summary>
    public static void InvokeURL(string url) {
        if (url.StartsWith("M_")) {
            LaunchIntent(url.Substring(2));
        }
        else if (url.StartsWith("market")) {
            LaunchIntent(url);
        }
        else {
            Application.OpenURL(url);
        }
    }
    /// <summary>
    /// Out-of-range ids, including the negative ids used for links, give null.
    /// </summary>
    public ResourceItem GetResource(int resourceId) {
        return resourceId < 0 || resourceId >= Resources.Length ? null : Resources[resourceId];
    }
    /// <summary>
    /// Checks completion and requirements only; cost is ignored, unlike CanPurchase.
    /// </summary>
    public bool AvailableForPurchase(TechItem item) {
        return !item.IsComplete && RequirementsMet(item.GetLevelData().Requirements);
    }
    public bool CanPurchase(Ability item) {
        return !item.Unlocked && CanPurchase(item.PowerTech);
    }
    public bool CanPurchase(TechItem item) {
        return !item.IsComplete && CanPurchase(item.GetLevelData());
    }
    /// <summary>
    /// Requirements are checked first. In-app purchases and link-based costs then pass without any
    /// funds, and only ordinary costs are checked against the balance.
    /// </summary>
    public bool CanPurchase(TechItem.LevelData data) {
        if (!RequirementsMet(data.Requirements))
            return false;
        if (data.IAP.IsPurchasable)
            return true;
        if (GetPaymentURL(data.Cost) != null)
            return true;
        return CanAfford(data.Cost);
    }
    /// <summary>
    /// An id with no resource behind it cannot be afforded.
    /// </summary>
    public bool CanAfford(ResourceSet cost) {
        ResourceItem res = GetResource(cost.ResourceId);
        if (res == null)
            return false;
        return res.CanAfford(cost.Amount);
    }
    /// <summary>
    /// Stats record the spend only when TakeWhole succeeds, so failed purchases leave no trace.
    /// </summary>
    public bool Consume(ResourceSet cost) {
        ResourceItem res = GetResource(cost.ResourceId);
        if (res == null)
            return false;

        if (!res.TakeWhole(cost.Amount))
            return false;
        
        Stats.NotifyResourceSpend(cost);
        return true;
    }

    /// <summary>
    /// Duration and delay are passed on to ResourceItem.Deliver; the returned modifier is what the
    /// zoomer effects animate with.
    /// </summary>
    public ResourceItem.Modifier DeliverResource(ResourceSet set, float duration = -1, float delay = -1) {
        ResourceItem res = GetResource(set.ResourceId);
        if (res == null)
            Debug.LogError("Cannot deliver " + set);
        var ret = res.Deliver(set.Amount, duration, delay);
        Stats.NotifyResource(set);
        return ret;
    }

    /// <summary>
    /// Checks in order: the seeding flag, the world's own cell test, then cost, then the
    /// intercepts. In a greenhouse a core shortfall shows the core dialog when printError is set;
    /// elsewhere a missing seedling without free growth returns false, with hints once the tutorial
    /// is over.
    /// </summary>
    public bool CanCreatePlant(PointH gpos, bool printError = false) {
        if (!this.AllowSeeding)
            return false;

        World wd = WorldManager.World;
        if (!wd.CanCreatePlant(gpos, printError))
            return false;

        if (wd.GetIsGreenhouse()) {
            int cost = wd.ComputePlantCost(gpos);
            if (!CanAfford(new ResourceSet(1, cost)) && printError) {
                Debug.Log("Insufficient seedlings ready " + gpos);
                ShowMessage_InsufficientCores(string.Format("This plant requires {0} planet cores!", cost));
            }
        }
        else if (SeedlingCharges < 1 && !HasFreeGrowth) {
            if (printError) {
                Debug.Log("Insufficient seedlings ready " + gpos);
                ShowInformation("Seedlings", "You need a seedling for this plant!");
                if (Coordinator.HasPassed(Coordinator.TutorialFinishId)) {
                    if (Actions.FreeGrow.Unlocked) {
                        Coordinator.FlashButton(Coordinator.UI.TAB_Abilities.Button, GameUI.World.AbilitiesBar.GetItem(Actions.FreeGrow));
                        Coordinator.DelayFlash(0.7f);
                    }
                    else {
                        UIAbilityItem item = GameUI.World.TAB_Abilities.GetItem(Actions.FreeGrow);
                        Coordinator.FlashButton(Coordinator.UI.TAB_Abilities.Button, item.IMG_Icon);
                    }
                }
            }
            return false;
        }
        // Every intercept must accept the cell; the first rejection stops the check.
        for (int i = 0; i < PlantIntercept.Count; ++i) {
            if (!PlantIntercept[i].Validate(gpos))
                return false;
        }
        return true;
    }
    /// <summary>
    /// Greenhouses charge planet cores from ComputePlantCost; other worlds take one whole seedling
    /// charge and refuse below one.
    /// </summary>
    public bool PayPlantCost(PointH gpos) {
        World wd = WorldManager.World;
        if (wd.GetIsGreenhouse()) {
            int cost = wd.ComputePlantCost(gpos);
            if (!Consume(new ResourceSet(1, cost)))
                return false;
        }
        else {
            if (this.SeedlingCharges < 1)
                return false;
            this.SeedlingCharges--;
        }
        return true;
    }

    /// <summary>
    /// Outside greenhouses a planting is critical when free growth is active, or by random roll
    /// otherwise. A critical planting skips payment and is grown by 100 unless it is dead, and it
    /// triggers a camera shake, an income popup and a sound.
    /// </summary>
    public Plant CreatePlant(PointH gpos, World.PlantGrowhStates spawnState) {
        if (!CanCreatePlant(gpos, true))
            return null;

        World wd = WorldManager.World;
        
        //critical hit!
        bool critical = false;
        if (!wd.GetIsGreenhouse())
            critical = HasFreeGrowth || UnityEngine.Random.value < TechnologyGlobal.State.Seeder.CriticalChance;
        if (!critical && !PayPlantCost(gpos))
            return null;

        Plant plant = wd.CreatePlant(gpos, spawnState);
        if (critical && !plant.IsDead)
            plant.Grow(100f);


        for (int i = 0; i < PlantIntercept.Count; ++i) {
            PlantIntercept[i].Process(plant);
        }

        Scene.Instance.NotifySaveAction();
        if (critical) {
            NotifyCriticalAt(gpos);
            AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.SeederSounds.Critical);
        }
        return plant;
    }

    public void NotifyTerraformBegin(World world, PointH pnt, ETerraform terraformer, bool isLoadRestore = false) {
        terraformers.Add(terraformer);

        // Past 20 tracked entries, GetTerraformUses is called only for its side effect of removing
        // completed terraformers.
        if (terraformers.Count > 20)
            GetTerraformUses(-1);


        // Restoring from a save only re-tracks the terraformer; fresh starts also record stats,
        // add one delayed unit to the poop meter and play sounds outside background simulation.
        if (!isLoadRestore) {
            Stats.NotifyTerraform(terraformer.Id, world.GetCell(pnt).Type);

            var meter = PoopMeter.Deliver(1, 0, 0.5f);
            GameUI.PoopZoomer.AddInstances(terraformer.transform.position, meter);

            if (!IsBackgroundSim) {
                AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.ToolSounds[terraformer.Id].TerraformBegin);
                if (terraformer.IsCritical)
                    AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.ToolSounds[terraformer.Id].TerraformCritical);
            }

        }
    }
    public void NotifyTerraformEnd(World world, PointH pnt, ETerraform terraformer) {
        // The end sound plays only for terraformers that finished under 3 seconds ago and not in
        // background simulation, so completions found late stay silent.
        if (terraformer.TimeSinceComplete < 3 && !IsBackgroundSim) {
            AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.ToolSounds[terraformer.Id].TerraformEnd);
        }
    }
    /// <summary>
    /// Counts running terraformers, all of them for id -1 or one tool otherwise. Completed entries
    /// are removed during the scan, and i-- keeps the next entry from being skipped.
    /// </summary>
    public int GetTerraformUses(int id = -1) {
        int usage = 0;
        for (int i = 0; i < terraformers.Count; ++i) {
            ETerraform terraformer = terraformers[i];
            if (terraformer.IsComplete) {
                terraformers.RemoveAt(i--);
                continue;
            }
            if (id != -1 && terraformer.Id != id)
                continue;
            usage++;
        }
        return usage;
    }

    /// <summary>
    /// Returns the latest projected completion in UTC, or DateTime.MinValue when nothing is
    /// running; completed entries are pruned as in GetTerraformUses.
    /// </summary>
    public DateTime GetTerraformEndUTC() {
        DateTime completeTime = DateTime.MinValue;
        for (int i = 0; i < terraformers.Count; ++i) {
            ETerraform terraformer = terraformers[i];
            if (terraformer.IsComplete) {
                terraformers.RemoveAt(i--);
                continue;
            }
            DateTime time = DateTime.UtcNow + TimeSpan.FromSeconds(terraformer.TimeTillComplete);
            if (time > completeTime)
                completeTime = time;
        }
        return completeTime;
    }

    /// <summary>
    /// When the meter is full, it pays five minutes of income plus 80 melons from two points beside
    /// the meter slider and empties the meter; at 2/s that is 680 melons. Below PoopMax it returns
    /// false and changes nothing.
    /// </summary>
    public bool InvokePoop() {
        if(PoopMeter.Amount >= PoopMax) {
            CameraManager cm = Scene.Instance.CameraManager;
            Vector3 src = cm.UIToMain(GameUI.World.SLD_PoopMeter.transform.position, 20);
            Vector3 src0 = src + Vector3.right *  0.7f;
            Vector3 src1 = src + Vector3.right * -0.7f;
            DeliverMelons(EstimateIncomePerSecond() * 60f * 5 + 80, 0, src0, src1, 1, Vector3.down * 1 + Vector3.right * 1, new Vector3(0.5f, 0.5f));
            PoopMeter.Amount = 0;
            AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.UsePoop);

            return true;
        }
        return false;
    }

    /// <summary>
    /// The popup is placed one unit above the cell's ground position, under the active world's
    /// parent transform.
    /// </summary>
    public void NotifyCriticalAt(PointH gpos, bool display = true) {
        Scene.Instance.CameraManager.Shake(0.05f, 0.2f, Vector3.up);

        if (display) {
            var pnt = UnityExt.Instantiate<IncomeDisplay>(Incomes.CriticalIncomePrefab, WorldManager.World.transform.parent, true, false);
            pnt.transform.position = gpos.ToVector2().Y(0) + Vector3.up * 1f;
        }
    }


    /// <summary>
    /// Sums income from worlds the manager currently has, scaled by MelonIncomeFactor; planets
    /// without a world add nothing.
    /// </summary>
    public float EstimateIncomePerSecond(bool includePassive = true) {
        float total = 0;
        if (includePassive)
            total += this.passiveSeedlingsPerSecond;
        for (int gi = 0; gi < Galaxies.Length; ++gi) {
            Galaxy galaxy = Galaxies[gi];
            for (int pi = 0; pi < galaxy.Planets.Length; ++pi) {
                Planet planet = galaxy.Planets[pi];
                World world = WorldManager.GetWorld(planet);
                if (world == null)
                    continue;
                total += world.EstimateIncomePerSecond() * TechnologyGlobal.State.MelonIncomeFactor;
            }
        }
        return total;
    }

    public Upgrade GetBonusUpgrade(Planet planet, int index) {
        // For example, with 10 upgrades, bonus 0 on planet 2 picks (1+0+2)*1%10 = 3 in an even
        // galaxy and (1+0+2)*2%10 = 6 in an odd one.
        return CollectableUpgrades[(1 + index + planet.GalaxyBinding.PlanetId) * (planet.GalaxyBinding.Galaxy.UniverseBinding.GalaxyId % 2 == 0 ? 1 : 2) % CollectableUpgrades.Length];
    }
    /// <summary>
    /// Stats count the collect only when SetCollectableEnabled returns true, while the upgrade is
    /// added on every call. The collect sequence plays only with visuals, and only when the world
    /// view shows this planet.
    /// </summary>
    public void NotifyBonusCollect(Planet planet, int index, ECollectable visuals) {
        Upgrade upgrade = GetBonusUpgrade(planet, index);

        //stats
        if (planet.SetCollectableEnabled(index))
            Stats.NotifyCollectable(planet, index);

        TechnologyGlobal.Add(upgrade, visuals != null);

        if(visuals != null) {
            if (GameUI.World.IsActive && this.Planet == planet) {
                Sequence_Collect.Initialise(upgrade, visuals.transform.GetChild(0));
            }
        }
    }
    public void NotifyUnlockTool(ETerraform tool) {
        Sequence_UnlockTool.Initialise(tool);
    }
    public void NotifyPlanetComplete(Planet planet) {
        // Starts the completion sequence, then sends an analytics event wrapped in try/catch so a
        // failure there is ignored.
        this.Sequence_PlanetComplete.Initialise(planet, 1);
        try {
            Analytics.CustomEvent("pcomplete", new Dictionary<string, object> {
                {"gid", planet.GalaxyBinding.GalaxyId },
                {"pid", planet.GalaxyBinding.PlanetId },
                {"prestige", this.Stats.PrestigeCount },
                {"melons", this.SpaceMelons.Amount },
                {"cores", this.PlanetCores.Amount },
                {"activetime_h", (float)this.Stats.ActiveGameTime.TotalHours },
                {"prestime_h", (float)this.Stats.TimeSincePrestige.TotalHours }
            });
        }
        catch (Exception) {
        }
    }
    public void _DeliverPlanetCores(string amountStr) {
        // Parses with float.Parse, which throws on text it cannot read and follows the current
        // culture.
        DeliverPlanetCores(float.Parse(amountStr), Vector3.zero);
    }

    public void DeliverPlanetCores(float amount, Vector3 source, float delay = 0, bool enableAutoNav = true) {
        DeliverPlanetCores(amount, source, delay, enableAutoNav, Vector3.zero, new Vector3(1.5f, 1.5f));
    }
    /// <summary>
    /// One second is added to the delay before resolving the source. With no source, it prefers the
    /// active world view's planet pivot and otherwise uses the galaxy merchant, possibly navigating
    /// to the planets view and adding 2 more seconds. The fill duration is 0.3 + amount^0.4/5, so
    /// 32 cores take 1.1 s.
    /// </summary>
    public void DeliverPlanetCores(float amount, Vector3 source, float delay, bool enableAutoNav, Vector3 swing, Vector3 spread) {
        delay += 1;

        if (source == Vector3.zero) {
            UIWorld world = GameUI.World;
            if (!world.IsActive)
                world = GameUI.WorldGreenhouse;

            if (world.IsActive) {
                CameraManager cm = Scene.Instance.CameraManager;
                source = cm.UIToMain(world.PlanetPivot.transform.position, 10);
            }
            else if (Galaxy.Merchant != null) {
                source = Galaxy.Merchant.transform.position;
                if (!GameUI.Planet.IsActive && enableAutoNav) {
                    GameUI.World.Tabs.RevertActive();
                    GameUI.NavigateToPlanets(UIPlanet.IntroAnimations.Coinage);
                    delay += 2f;
                }
            }
        }

        ResourceSet cost = new ResourceSet(1, amount);
        ResourceItem.Modifier mod = DeliverResource(cost, amount > 1 ? 0.3f + Mathf.Pow(amount, 0.4f) / 5f : 0, delay);
        var zoomer = GameUI.CoreZoomerBunch;
        zoomer.AddInstances(source, source, 0, mod, swing, spread);
    }

    public void DeliverMelons(float amount, float delay, Vector3 source0, Vector3 source1, float duration, Vector3 swing, Vector3 spread) {
        delay += 1;

        ResourceSet cost = new ResourceSet(0, amount);
        // The fill duration grows with the logarithm of the amount; for 100 melons it is 0.3 +
        // 4.6/10, about 0.76 s.
        ResourceItem.Modifier mod = DeliverResource(cost, amount > 1 ? 0.3f + Mathf.Log(amount) / 10f : 0, delay);
        var zoomer = GameUI.MelonZoomerBunch;
        zoomer.AddInstances(source0, source1, duration, mod, swing, spread);
    }

    /// <summary>
    /// Passing a null game reads or writes placeholders, so only the meta fields are filled. The
    /// field order depends on serializer.Version and must match between writing and reading. When
    /// writing, the active world's cache is pushed first so its latest state is saved.
    /// </summary>
    public static DateTime Serialize(Serializer serializer, Game game, ref GameMeta meta) {
        if (game != null && serializer.IsWriting && game.WorldManager.World != null) {
            game.WorldManager.PushCacheData(game.WorldManager.World);
            game.WorldManager.PushCacheWorld(game.WorldManager.World);
        }
        DateTime updateTime = game == null ? DateTime.MinValue : game.UpdateTime;
        serializer.SerializeLQ(ref updateTime);
        if (game != null)
            game.UpdateTime = updateTime;


        // The open screen is stored in the sign of the ids: the galaxy id is made negative when
        // the planet view is closed, and the planet id when the world view is closed.
        sbyte gid = (sbyte)(game == null ? -1 : game.CurrentGalaxyId);
        if (game != null && !game.GameUI.Planet.IsActive)
            gid = (sbyte)RequireSign(gid, true);
        sbyte lid = (sbyte)(game == null ? -1 : game.CurrentPlanetId);
        if (game != null && !game.GameUI.World.IsActive)
            lid = (sbyte)RequireSign(lid, true);

        serializer.Serialize(ref gid);
        serializer.Serialize(ref lid);
        Serialize(serializer, game, game == null ? null : game.Resources[0], ref meta.Resource_Melons);
        Serialize(serializer, game, game == null ? null : game.Resources[1], ref meta.Resource_Cores);
        // Formats before version 15 store a coins value, which is read into a local and then
        // discarded.
        if (serializer.Version < 15) {
            float f_coins = 0;
            Serialize(serializer, game, game == null ? null : game.Resources[2], ref f_coins);
        }

        // Device name and channel id come from this device when writing. When reading older
        // formats without them, the device name stays null and the channel id falls back to the
        // current one.
        meta.DeviceName = serializer.IsWriting ? SystemInfo.deviceModel : null;
        if (serializer.Version >= 15) {
            serializer.Serialize(ref meta.DeviceName);
        }

        meta.ChannelId = serializer.IsWriting ? Persistence.ChannelId : null;
        if (serializer.Version >= 20) {
            serializer.Serialize(ref meta.ChannelId);
        }
        else {
            meta.ChannelId = Persistence.ChannelId;
        }
        meta.UpdateTime = updateTime;

        if (serializer.Version >= 10) {
            float passiveSeedlingsPerSec = serializer.SerializeInline(game == null ? 0 : game.passiveSeedlingsPerSecond);
            if (game != null)
                game.passiveSeedlingsPerSecond = passiveSeedlingsPerSec;
        }
        if (serializer.Version >= 8) {
            float poopMeter = serializer.SerializeInline(game == null ? 0 : game.PoopMeter.Amount);
            if (game != null)
                game.PoopMeter.Amount = poopMeter;
        }

        // The global technology format is Technology only at version 17 and TechnologyGame
        // otherwise; offers exist from version 13 and use the Technology format from version 18.
        if (serializer.Version == 17)
            Technology.Serialize(serializer, game == null ? null : game.TechnologyGlobal);
        else
            TechnologyGame.Serialize(serializer, game == null ? null : game.TechnologyGlobal);
        if (serializer.Version >= 18)
            Technology.Serialize(serializer, game == null ? null : game.TechnologyOffers);
        else if (serializer.Version >= 13)
            TechnologyGame.Serialize(serializer, game == null ? null : game.TechnologyOffers);

        global::Abilities.Serialize(serializer, game == null ? null : game.Abilities);

        // From version 14, stats and coordinator come before the galaxies; older formats place
        // them after the galaxies.
        if(serializer.Version >= 14) {
            GameStats.Serialize(serializer, game == null ? null : game.Stats, ref meta);
            Coordinator.Serialize(serializer, game == null ? null : game.Coordinator);
        }

        if (game != null)
            ISerializdExt.CheckDuplicatesChar(game.Galaxies);

        if (game != null)
            ISerializdExt.CheckDuplicatesChar(game.Planets);
            
        int len = game == null ? 0 : game.Galaxies.Length;
        // The galaxy count is an int up to version 10 and a byte afterwards, so newer formats hold
        // at most 255 galaxies.
        if (serializer.Version <= 10)
            serializer.Serialize(ref len);
        else
            len = serializer.SerializeInline((byte)len);

        for (int i = 0; i < len; ++i) {
            Galaxy galaxy = serializer.SerializeFindChar(game == null ? null : game.Galaxies, i);
            using (var profiler = new SerializerDebug(serializer, "Galaxy" + galaxy)) {
                Galaxy.Serialize(serializer, galaxy);
                using (var children = new SerializerNotable<Planet>(serializer, galaxy == null ? null : galaxy.Planets)) {
                    for (int j = 0; j < children.Count; ++j) {
                        Planet li = children.Get(j);
                        PlanetStates plState = PlanetStates.None;

                        using (var profiler2 = new SerializerDebug(serializer, "Planet" + li)) {
                            plState = Planet.Serialize(serializer, li);
                        }
                        // World data exists only for planets at least Visited; when reading,
                        // RequireWorld creates the world that receives it.
                        if (plState >= PlanetStates.Visited) {
                            World wd = game == null ? null : game.WorldManager.RequireWorld(li);

                            using (var profiler2 = new SerializerDebug(serializer, "World" + li)) {
                                World.Serialize(serializer, wd);
                            }
                        }
                    }
                }
            }
        }

        
        // Before version 12 the coordinator precedes the stats; versions 12 and 13 store stats
        // first.
        if (serializer.Version < 14) {
            if(serializer.Version >= 12)
                GameStats.Serialize(serializer, game == null ? null : game.Stats, ref meta);
            Coordinator.Serialize(serializer, game == null ? null : game.Coordinator);
            if(serializer.Version < 12)
                GameStats.Serialize(serializer, game == null ? null : game.Stats, ref meta);
        }

        if (serializer.Version >= 4) {
            uint dynState = serializer.SerializeInline(game == null ? 0 : game.dynamicState);
            if (game != null)
                game.dynamicState = dynState;
        }

        // After reading, galaxy 4 planet 0 is activated first when it has been visited, then the
        // saved selection is decoded and applied, and cached data is pulled before gates and
        // bonuses are reapplied.
        if(game != null && serializer.IsReading) {
            if (game.Galaxies[4].Planets[0].Stats.Visited) {
                game.SetActiveGalaxy(4);
                game.SetActivePlanet(0);
            }
            game.SetActiveGalaxy(gid != -1 ? RequireSign(gid, false) : -1);
            game.SetActivePlanet(lid != -1 ? RequireSign(lid, false) : -1);

            if (game.WorldManager.World != null)
                game.WorldManager.PullCacheData(game.WorldManager.World);
            game.NotifyGameLoaded();

            // A non-negative planet id means the world view was open, a non-negative galaxy id
            // means the planet view was open, and otherwise the galaxy view opens.
            if (lid >= 0) {
                if (game.Planet is PGreenhouse)
                    game.GameUI.WorldGreenhouse.AttemptNavigateToSelf();
                else
                    game.GameUI.World.AttemptNavigateToSelf();
            }
            else if (gid >= 0) {
                game.GameUI.Planet.BeginAnimation(UIPlanet.IntroAnimations.None);
                game.GameUI.Planet.AttemptNavigateToSelf();
            }
            else {
                game.GameUI.Galaxy.AttemptNavigateToSelf();
            }
        }
        return updateTime;
    }

    /// <summary>
    /// Maps a value to -2 - value when its sign does not match; 3 becomes -5 and back, while -1
    /// already counts as negative and stays -1.
    /// </summary>
    static int RequireSign(int value, bool negative) {
        if ((value < 0) != negative)
            value = -2 - value;
        return value;
    }

    /// <summary>
    /// On read, the loaded amount is assigned to the resource if there is one; the meta field
    /// always receives the amount.
    /// </summary>
    static void Serialize(Serializer serializer, Game game, ResourceItem resource, ref float metaField) {
        float amount = serializer.SerializeInline(resource == null ? 0 : resource.Amount);
        if (resource != null && serializer.IsReading)
            resource.Amount = amount;
        metaField = amount;
    }

    /// <summary>
    /// Forwards the activation to both the coordinator and the stats.
    /// </summary>
    public void NotifyAcornActivated(EAcorn acorn) {
        Coordinator.NotifyAcornActivated(acorn);
        Stats.NotifyAcornActivated(acorn);
    }
}
