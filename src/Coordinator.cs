/*
 * Runs the scripted tutorial and the event dialogue as Unity coroutines. StartTutorial launches
 * GameCoordinator, which walks numbered tutorial steps in order. Each step is guarded by IsSkip,
 * so a saved tutorialId lets a reloaded game resume past steps it has already entered. The small
 * IDisposable helpers (Waiter, AwaitSeeding, DialogInstance, _ConversationInstance, DoPressAnim,
 * Skip_Bind*) sit in using blocks, so the hand pointer, speech and planting hooks of a step are
 * released when its block ends. After the script, BonusWatch, GalaxyWatch and PlanetWatch poll
 * game state every frame until routineId changes. The Notify* entry points start one-off
 * conversations and use bit flags so that first-time lines play once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class Coordinator : MonoBehaviour
{
    /// <summary>
    /// Runs before the first scene loads, so the shared yield objects exist before any coroutine
    /// here yields them. One instance per delay is reused instead of allocating a new yield object
    /// on every wait.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void StaticInitialise()
    {
        Wait = new WaitForEndOfFrame();
        Wait100ms = new WaitForSeconds(0.1f);
        Wait500ms = new WaitForSeconds(0.5f);
        Wait1s = new WaitForSeconds(1f);
    }

    /// <summary>
    /// Tutorial step ids, compared against tutorialId by IsSkip and HasPassed. A larger id is a
    /// later step, so saved progress above an id means that step is skipped on load.
    /// </summary>
    public const int IntroDoneId = 5;
    public const int IdleCollectId = 72;
    public const int TutorialFinishId = 200;
    public const int BackgroundCollectId = 300;
    /// <summary>
    /// Single-bit flags (powers of two) so several can be OR-ed into tutState by SetState.
    /// State_DocTriggered is also tested on galaxies through Galaxy.HasStateFlag.
    /// </summary>
    public const int State_DocTriggered = 1;
    public const int State_SeeStone = 2;
    public const int State_SeeSteel = 4;
    public const int State_EnemyZFlint = 8;
    public const int State_EnemyRFlint = 16;

    public const string IdleGatherTech = "GroBotDuration";

    /// <summary>
    /// Every wait loop in this class yields Wait, so each pass of a loop resumes at the end of the
    /// next frame. StaticInitialise fills these.
    /// </summary>
    public static WaitForEndOfFrame Wait;
    public static WaitForSeconds Wait100ms;
    public static WaitForSeconds Wait500ms;
    public static WaitForSeconds Wait1s;

    /// <summary>
    /// Handle of the running GameCoordinator; StartTutorial does nothing while it is non-null.
    /// </summary>
    [NonSerialized] private Coroutine routine;
    /// <summary>
    /// Incremented by StartTutorial. Each watch coroutine copies the value when it starts and loops
    /// only while the field still equals that copy, so a new run stops the watchers of the previous
    /// run.
    /// </summary>
    private int routineId = 0;
    /// <summary>
    /// Highest tutorial step entered. Only IsSkip raises it and nothing here lowers it. Serialize
    /// saves and restores it, and HasPassed reads it.
    /// </summary>
    [NonSerialized] private short tutorialId;
    /// <summary>
    /// Start id of the most recent IsSkip call that named one. IsSkip() with no arguments reuses
    /// it, so the wait loops inside a step test against that same step.
    /// </summary>
    [NonSerialized] private short lastTutId;

    /// <summary>
    /// Filled at the start of GameCoordinator and passed to BeginDialog to choose who speaks each
    /// line.
    /// </summary>
    private CharacterSet characters;

    /// <summary>
    /// Reads the top of the shared conversation stack. A null entry, a null template, or a template
    /// that does not allow parent change counts as active. A top conversation whose template allows
    /// reparenting reports false, and so does an empty stack.
    /// </summary>
    public static bool HasActiveConversation
    {
        get
        {
            if (_ConversationInstance.ActiveConvoStack.Count == 0) return false;
            _ConversationInstance conv = _ConversationInstance.ActiveConvoStack[_ConversationInstance.ActiveConvoStack.Count - 1];
            return conv == null || conv.Template == null || !conv.Template.AllowParentChange;
        }
    }

    /// <summary>
    /// Set only inside a Skip_BindWorld or Skip_BindPage scope. While set, IsSkip returns true when
    /// a different world is current or the page is inactive, which ends every wait loop of the
    /// bound step at once.
    /// </summary>
    public World SkipWorld { get; private set; }
    public UIPage SkipPage { get; private set; }

    public Game Game;
    public HandPointer HandPrefab;
    public DialogManager DialogManager;
    public DLG_MessageBox DLG_MessageBox;
	/// <summary>
	/// Scene references grouped in [Serializable] classes, so the inspector shows them as nested
	/// foldouts.
	/// </summary>
	public UIData UI;
    public WorldData Prefabs;
    public DialogData Dialog;

    /// <summary>
    /// UI pieces the tutorial points the hand at or shows and hides. The read-only properties at
    /// the end reach through GameUI.World and GameUI.Planet, so they follow whatever page objects
    /// GameUI holds at the time of the call.
    /// </summary>
    [Serializable]
    public class UIData
    {
        public UICinematic IntroCinematic;
        public UIGame GameUI;
        public UnityEngine.UI.Button BTN_HoeUpgrade;
        public UnityEngine.UI.Button BTN_SeederUpgrade;
        public RectTransform BTN_Blastoff;
        public RectTransform PANEL_SolarBottom;
        public UITab MERCHANT_Upgrades;
        public TechItem TECH_GroBot;

        /// <summary>
        /// Parents that DialogInstance moves reparentable speech templates under, chosen by which
        /// page is visible.
        /// </summary>
        [Header("Dialog Pivots")]
        public RectTransform DialogPivot;
        public RectTransform PlanetDialogPivot;
        public RectTransform GameDialogPivot;

        [Header("Other")]
        public RectTransform PANEL_Tabs;

        public UIWorld WorldUI { get { return GameUI.World; } }
        public UIPlanet PlanetUI { get { return GameUI.Planet; } }
        public UITTech TAB_Tools { get { return WorldUI.TAB_Tools; } }
        public UITTech TAB_Upgrades { get { return WorldUI.TAB_Upgrades; } }
        public UITAbilities TAB_Abilities { get { return WorldUI.TAB_Abilities; } }
        public UITab TAB_Statistics { get { return WorldUI.TAB_Statistics; } }
        public UITab TAB_Store { get { return WorldUI.TAB_Store; } }
    }

    /// <summary>
    /// Objects used by the world tutorial: the arm placed on the rubble beside the portal, the core
    /// tapped in space, and an upgrade added globally only for the first-world steps.
    /// </summary>
    [Serializable]
    public class WorldData
    {
        public Transform ArmPrefab;
        public SPlanetCore Core0;
        public Upgrade TutorialUpgrade;
    }

    /// <summary>
    /// Conversation assets. Loops is indexed by prestige count in GetLoopDlgData. DefaultLoop,
    /// DefaultLoopPostEnd, DefaultGalaxy and DefaultPlanet are the fallbacks of the lookup chain.
    /// Serialize writes CONV_Sets and CONV_InlineSets. Lines whose character is CHR_Internal are
    /// run as commands instead of being spoken.
    /// </summary>
    [Serializable]
    public class DialogData
    {
        [Header("Cinematic")]
        public Conversation CONV_Cinematic;

        [Header("Tutorial")]
        public Conversation CONV_BotIntro;

        [Header("Space")]
        public Conversation CONV_SpaceFirst;
        public Conversation CONV_CollectCore;
        public CONV_Planet.Gate CONV_RegulatorQuips;
        public Conversation CONV_ShopEnter;
        public Conversation CONV_ShopEnterDoc;
        public Conversation CONV_ShopBuy;
        public Conversation CONV_ShopExit;
        public Conversation CONV_GalaxyFirstVisit;
        public Conversation CONV_GalaxyVisit;
        public CONV_Planet DefaultPlanet;
        public CONV_Galaxy DefaultGalaxy;
        public CONV_Loop DefaultLoop;
        public CONV_Loop DefaultLoopPostEnd;
        public CONV_Loop[] Loops;
        public CONV_Loop LoopEnd;

        [Header("Events")]
        public Conversation CONV_Bonus;
        public Conversation CONV_StoneSeen;
        public Conversation CONV_SteelSeen;
        public Conversation CONV_EZombieSeenWithFlint;
        public Conversation CONV_ERobotSeenWithFlint;
        public Conversation CONV_TuckerRich;
        public Conversation Laboratory_Failed;
        public Conversation CONV_AcornFirst;
        public Conversation CONV_AcornActivate;

        [Header("Serialization")]
        public ConversationSet[] CONV_Sets;
        public ConversationSetInline[] CONV_InlineSets;

        [Header("Other")]
        public DCharacter CHR_Internal;
        public DDialogTemplate DLG_Inline;
        public DDialogTemplate DLG_LargeWorld;
        public DDialogTemplate DLG_LargeSpace;
    }

    /// <summary>
    /// Starts the script only while no run is recorded. routineId is bumped before the coroutine
    /// starts, so the watchers it spawns at the end capture the new id.
    /// </summary>
    public void StartTutorial()
    {
        if (routine != null)
            return;

        if (routine != null)
            StopCoroutine(routine);

        ++routineId;
        routine = StartCoroutine(GameCoordinator());
    }

    public int TutorialId { get { return tutorialId; } }

    // Note: Everything is designed to be sequential. 
    private bool IsSkip(
        short tutId = -1,
        short endTutId = -1)
    {
        // World is specified but not current.
        if (SkipWorld != null && Game.WorldManager.World != SkipWorld) return true;

        // Page is speicified but not active
        if (SkipPage != null && !SkipPage.IsActive) return true;

        // Must not precede any defined tut position
        if (tutId == -1) tutId = lastTutId; // If start not specified, use current
        else lastTutId = tutId; // If start is specified it is safe to use this
        // With no start id the last named step is used; with no end id the step ends where it
        // starts. Example: tutorialId 30 and IsSkip(41) raises tutorialId to 41 and returns 41 >
        // 41, false, so the step runs. With a saved tutorialId of 65, IsSkip(41) returns 65 > 41,
        // true, and the step is skipped.
        if (endTutId == -1) endTutId = tutId; // If end not specified, use start

        // Entering a step only ever raises tutorialId. A range such as IsSkip(40, 70) with
        // tutorialId 65 returns false, so the block runs and its inner sub-steps (41, 45 and so
        // on) decide one by one whether to skip.
        if (tutId > tutorialId)
            tutorialId = tutId;

        // Must not be beyond the end
        return tutorialId > endTutId;
    }

    /// <summary>
    /// Uses &gt;=, so a step counts as passed as soon as IsSkip has entered it, not when its block
    /// finishes.
    /// </summary>
    public bool HasPassed(int tutId) { return tutorialId >= tutId; }

    /// <summary>
    /// The whole scripted tutorial as one coroutine. Each block is guarded by IsSkip with a step
    /// id, and each inner wait loop re-checks IsSkip() so a bound world or page change ends the
    /// wait. At the end it turns every gameplay permission on and starts the three watchers that
    /// carry on after the tutorial.
    /// </summary>
    IEnumerator GameCoordinator()
    {
        // Setup Data
        PlanetManager SolarSystem = Game.PlanetManager;
        WorldManager WorldManager = Game.WorldManager;

        // Character variants are looked up once by name and variant index and reused by every
        // BeginDialog call below.
        characters.PaxtonA = DialogManager.GetCharacterVariant("CHR_Paxton", 0);
        characters.PaxtonB = DialogManager.GetCharacterVariant("CHR_Paxton", 1);
        characters.FlintA = DialogManager.GetCharacterVariant("CHR_Flint", 0);
        characters.FlintB = DialogManager.GetCharacterVariant("CHR_Flint", 1);
        characters.Bud = DialogManager.GetCharacterVariant("CHR_Bud", -1);
        characters.GroBot = DialogManager.GetCharacterVariant("CHR_GroBot", -1);
        characters.TuckerA = DialogManager.GetCharacterVariant("CHR_Tucker", 0);
        characters.TuckerB = DialogManager.GetCharacterVariant("CHR_Tucker", 1);

        // Step 1, the intro cinematic. Once progress is past 1, the whole block, including the
        // wait for a current planet, is skipped.
        if(!IsSkip(1))
        {
            // Cinematic Intro
            {
                UICinematic introUI = UI.IntroCinematic;
                Sequence_IntroCinematic intro = introUI.CinematicScene;
                introUI.NavigateToSelf();

                // Waits until the cinematic scene disables itself or reports a crash.
                while (intro.isActiveAndEnabled && !intro.HasCrashed)
                    yield return Wait;

                // Complete the cut scene BEFORE tutorial state flags
                using (_ConversationInstance conv = new _ConversationInstance(this, Dialog.CONV_Cinematic))
                    while (conv.IsWaiting())
                        yield return Wait;

                // Wait before enabling UI
                using (Waiter waiter = new Waiter(0.5f))
                    while (!IsSkip() &&
                        waiter.IsWaiting()) yield return Wait;

                // Notifies the cinematic only after its conversation has finished and the
                // half-second pause has passed.
                intro.NotifyDialogComplete();

                // Holds while CurrentPlanetId is still negative.
                while (Game.CurrentPlanetId < 0)
                    yield return Wait;
            }
        }

        // Collect 2 cores and garden, no enemies
        using (DestroyOnDispose<HandPointer> hand = RequireHand())
        {
            // Steps 0 to 99 cover the first world. IsSkip(0, 99) skips the whole block once any
            // step above 99 has been reached.
            if (!IsSkip(0, 99))
            {
                // RequireWorld and RequireLoad make sure the first planet of galaxy 0 has its
                // cells and entities before the steps search them.
                World world0 = Game.WorldManager.RequireWorld(Game.GetGalaxy(0).Planets[0]);
                world0.RequireLoad();

                // Added here and removed at the end of this block, so the upgrade exists only
                // during the first-world steps.
                if (Prefabs.TutorialUpgrade != null)
                    Game.TechnologyGlobal.Add(Prefabs.TutorialUpgrade, false);

                // Locks every player action. Later steps re-enable each one as its lesson begins,
                // and the block end turns them all on again.
                Game.AllowBlastoff = false;
                Game.AllowCameraPan = false;
                Game.AllowSeeding = false;
                Game.AllowTerraform = false;
                Game.AllowClearRubble = false;
                // The bot tech and the tab panel stay hidden until the enemy and bot introductions
                // show them.
                UI.TECH_GroBot.enabled = false;
                UI.PANEL_Tabs.gameObject.SetActive(false);

                using (Waiter waiter = new Waiter(0.5f))
                while (!IsSkip() &&
                    waiter.IsWaiting()) yield return Wait;

                if (!IsSkip(10))
                {
                }

                // Step 20, plant and harvest the first melon. When a friendly plant already
                // exists, the planting prompts are skipped and only the harvest prompt runs.
                if (!IsSkip(20))
                {
                    Plant plant0 = null;

                    plant0 = world0.EntityGet<PlantFriendly>(0);

                    if (plant0 == null)
                    {
                        // The seeding hook captures the next plant placed after this point and
                        // turns planting on while it waits.
                        using (AwaitSeeding seeding = new AwaitSeeding(this))
                        {
                            // The map must contain a fertile cell, since element 0 is read without
                            // a length check. That cell is highlighted and pointed at.
                            PointH[] fertePnts = world0.FindCells(CellType.Fertile);
                            PointH best = fertePnts[0];

                            world0.SetHighlight(best);

                            // A temporary GameObject at the cell gives the hand pointer something
                            // to press. The dummy and the animation both end with the using.
                            using (MakeDummy dummy = new MakeDummy(best.ToVector2().Y(0f)))
                            using (new DoPressAnim(hand.Item, dummy))
                            {
                                // The first loop ends when the line finishes or a seed is planted.
                                // The next loop keeps waiting for the planting even after the line
                                // has gone.
                                using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Let's use the fertile soil around the Seeder", -1f))
                                while (!IsSkip() &&
                                    dlg.IsWaiting() &&
                                    seeding.IsWaiting()) yield return Wait;

                                while (!IsSkip() &&
                                    seeding.IsWaiting()) yield return Wait;

                                world0.SetHighlight(' ');

                                Game.WorldManager.CentreCamera(best.ToVector2().Y(0f));
                                SetCameraHeight(12.5f);

                                // Camera centred on the new plant. The line stays until it ends or
                                // the melon is grown.
                                using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Nice! The Space Melon will grow by itself, or you can tap it to help it along!", -1f))
                                while (!IsSkip() &&
                                    dlg.IsWaiting() &&
                                    !seeding.Get().IsGrown) yield return Wait;
                            }

                            world0.SetHighlight(' ');

                            plant0 = seeding.Get();
                        }

                        // An extra prompt appears only if the previous line ended before the melon
                        // had grown.
                        if (plant0 != null &&
                            !plant0.IsGrown)
                        {
                            using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Keep tapping to grow faster!", -1f))
                            while (!IsSkip() &&
                                dlg.IsWaiting() &&
                                !plant0.IsGrown) yield return Wait;
                        }

                        SetCameraHeight(13.75f);

                        // Short pause that ends early if the grown melon is harvested.
                        if (plant0 != null)
                        using (Waiter waiter = new Waiter(0.7f))
                        while (!IsSkip() &&
                            plant0.IsGrown &&
                            waiter.IsWaiting()) yield return Wait;
                    }

                    // The harvest prompt lasts while the melon stays grown, so gathering it ends
                    // the loop.
                    if (plant0 != null)
                    using (new DoPressAnim(hand.Item, plant0))
                    using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Your first Space Melon! Tap to gather it!", 0.1f))
                    while (!IsSkip() &&
                        plant0 != null &&
                        plant0.IsGrown &&
                        dlg.IsWaiting()) yield return Wait;
                }
                else
                {
                    // The camera height the skipped path would otherwise have set.
                    SetCameraHeight(13.75f);
                }

                // Collect other cells
                SetCameraHeight(18.75f);

                // Steps 30 to 40: a second planting, then an enemy cell placed near it.
                if (!IsSkip(30, 40))
                {
                    world0.SetHighlight(CellType.Fertile);

                    using (AwaitSeeding seeding = new AwaitSeeding(this))
                    {
                        PlantMother mother = world0.GetMotherPlant();

                        if (!IsSkip(30))
                        {
                            Game.WorldManager.CentreCamera(mother.transform.position + new UnityEngine.Vector3(0.5f, 0f, -0.5f));

                            // Explains seeds. The loop runs only while the line is showing, so
                            // once IsWaiting(0.5f) turns false the line has shown for at least 0.5
                            // s and the mother plant starts dancing. TimeQuality.Require(0.5f) is
                            // called on every frame of the loop.
                            using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "It costs one seed to plant a melon, and our seeder will regenerate seeds over time."))
                            while (!IsSkip() &&
                                dlg.IsWaiting() &&
                                seeding.IsWaiting()) { if (!dlg.IsWaiting(0.5f)) mother.SetDancing(true); Scene.Instance.TimeQuality.Require(0.5f); yield return Wait; }

                            mother.SetDancing(false);
                        }

                        if (!IsSkip(40))
                        {
                            // Terraforming stays allowed from this point on.
                            Game.AllowTerraform = true;
                            Game.WorldManager.CentreCamera(mother.transform.position + new UnityEngine.Vector3(0.5f, 0f, -1.5f));

                            // The search below overwrites this start value with the lowest-scoring
                            // cell.
                            PointH best = PointH.Zero;

                            // The pause happens only when nothing has been planted yet.
                            if (seeding.IsWaiting())
                            {
                                using (Waiter waiter = new Waiter(0.7f))
                                while (!IsSkip() &&
                                    waiter.IsWaiting()) yield return Wait;
                            }

                            // Repeats until a planting has a usable enemy spot. Each pass waits
                            // for a plant, scores the cells around it and, when no cell scores
                            // under 100, resets the hook so the player has to plant again.
                            using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Let's try another patch!", -1f))
                            do
                            {
                                while (!IsSkip() && seeding.IsWaiting()) yield return Wait;

                                Plant p = seeding.Get();

                                PointH pPos = p.GridPosition;
                                int bestFails = 100;

                                {
                                    // Walks the hex area of radius 2 around the new plant for as
                                    // long as the iterator's Spread reads 2.
                                    HexAreaIterator it = new HexAreaIterator(pPos, 2);
                                    while (it.Spread == 2)
                                    {
                                        PointH pnt = it.Get();

                                        int fails = 0;

                                        Map.Cell cell = world0.GetCell_Wrap(pnt);

                                        // Scoring: a cell that is already EColour gets -10000, so
                                        // it always wins. Dirt, fertile and 'g' cells start at 0,
                                        // and other cell types are skipped. Each other friendly
                                        // plant within distance 2 adds 100. Example: a dirt cell
                                        // with one other plant two cells away scores 100 and is
                                        // rejected, because only scores below the starting 100 are
                                        // taken.
                                        if (cell == CellType.EColour) fails -= 10000;
                                        else
                                        if (cell != CellType.Dirt &&
                                            cell != CellType.Fertile &&
                                            cell != 'g')
                                        {
                                            it.Next();
                                            continue;
                                        }

                                        for (int i = 0; i < world0.Entities.Count; ++i)
                                        {
                                            PlantFriendly ply = world0.Entities[i] as PlantFriendly;

                                            if (ply == null || ply == p) continue;

                                            int dist = PointH.Distance(ply.GridPosition, pnt);

                                            if (dist < 3) fails += 100;
                                        }

                                        if (fails < bestFails)
                                        {
                                            bestFails = fails;
                                            best = pnt;
                                        }

                                        it.Next();
                                    }
                                }

                                // No cell scored under 100. Reset clears the captured plant and
                                // re-arms the hook, so the do-while condition is true again and
                                // the fertile highlight returns.
                                if (bestFails >= 100)
                                {
                                    seeding.Reset();

                                    world0.SetHighlight(CellType.Fertile);

                                    UnityEngine.Debug.LogWarning("Failed to find enemy position");
                                }
                            }
                            while (seeding.IsWaiting());

                            world0.SetHighlight(' ');

                            // best is the lowest-scoring cell of the accepted planting. It becomes
                            // an enemy cell loaded up to the Initialised state.
                            world0.RequireCellType_Wrap(best, CellType.EColour, EntityLoadState.Initialised);

                            Plant plant = seeding.Get();

                            // Wait for melon to grow
                            while (!IsSkip() &&
                                plant != null &&
                                plant.IsGrowing) yield return Wait;
                        }
                    }
                }

                // Both permissions are forced on whether or not the previous steps ran.
                Game.AllowTerraform = true;
                Game.AllowSeeding = true;

                // Intro 2 active foe
                if (!IsSkip(40, 70))
                {
                    // Find the enemy!
                    EPlant enemy = null;
                    // Picks the first enemy plant on a revealed cell. If none is revealed, the
                    // enemy-intro steps are skipped.
                    for (int i = 0; i < world0.Entities.Count; ++i)
                    {
                        EPlant e = world0.Entities[i] as EPlant;
                        if (e == null) continue;

                        if (world0.GetCell_Wrap(e.GridPosition).Revealed)
                        {
                            enemy = e;
                            break;
                        }
                    }
                    if (enemy != null)
                    {
                        // Find terraform target (original cell)
                        PointH bestTerraformTarget = PointH.Zero;
                        {
                            // Searches the cells around the enemy for dirt where ComputeDistanceTo
                            // a plant cell returns 1. The last match in iteration order is kept,
                            // and PointH.Zero means no match.
                            HexAreaIterator it = new HexAreaIterator(enemy.GridPosition, 1);
                            while (it.Spread == 1)
                            {
                                PointH pnt = it.Get();

                                if (world0.GetCell(pnt) == CellType.Dirt)
                                if (world0.ComputeDistanceTo(pnt, CellType.Plant, 1) == 1)
                                {
                                    bestTerraformTarget = pnt;
                                }
                                
                                it.Next();
                            }
                        }

                        Game.AllowSeeding = true;
                        // Tracks plantings for steps 41 to 69. RequireAttacking accepts only a
                        // plant exactly one cell from the enemy and re-arms the hook for any other
                        // plant.
                        using (AwaitSeeding seeder = new AwaitSeeding(this))
                        {
                            if (!IsSkip(41))
                            {
                                using (Waiter waiter = new Waiter(0.7f))
                                while (!IsSkip() &&
                                    waiter.IsWaiting()) yield return Wait;
                                
                                // "Bud" Short intro
                                using (DialogInstance dlg = BeginDialog(characters.Bud, Dialog.DLG_LargeWorld, "Biometric Utility Device active. Sensors indicate secondary life form."))
                                {
                                    // The tab panel is shown once the line has been up for 0.3 s,
                                    // or earlier if the line ends or the player has already
                                    // planted beside the enemy.
                                    while (!IsSkip() &&
                                        dlg.IsWaiting(0.3f) &&
                                        !seeder.RequireAttacking(enemy)) yield return Wait;

                                    UI.PANEL_Tabs.gameObject.SetActive(true);

                                    while (!IsSkip() &&
                                        dlg.IsWaiting() &&
                                        !seeder.RequireAttacking(enemy)) yield return Wait;
                                }

                                if (enemy != null)
                                {
                                    using (Waiter waiter = new Waiter(0.7f))
                                    while (!IsSkip() &&
                                        waiter.IsWaiting()) yield return Wait;

                                    if (enemy != null)
                                    {
                                        // Pans the camera to the enemy before the remark about a
                                        // second life form.
                                        Game.WorldManager.RevealCamera(enemy.transform.position, 1f);

                                        using (Waiter waiter = new Waiter(1.2f))
                                        while (!IsSkip() &&
                                            waiter.IsWaiting()) yield return Wait;

                                        using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Hey, sensors show another life form over there!"))
                                        while (!IsSkip() &&
                                            dlg.IsWaiting() &&
                                            !seeder.RequireAttacking(enemy)) yield return Wait;

                                        using (DialogInstance dlg = BeginDialog(characters.PaxtonB, Dialog.DLG_Inline, "We need to plant some Space Melons in that direction, but they won't grow on those dirt patches."))
                                        while (!IsSkip() &&
                                            dlg.IsWaiting() &&
                                            !seeder.RequireAttacking(enemy)) yield return Wait;
                                    }
                                }
                            }

                            // Tabs are forced on even when step 41 was skipped, because the next
                            // steps point at them.
                            UI.PANEL_Tabs.gameObject.SetActive(true);

                            // Tools to terraform
                            if (!IsSkip(45))
                            {
                                // Loops until tool 0 is in stock. It points at the tools tab, then
                                // at the hoe button, then back at the tab to close it. If the
                                // player closes the panel without buying, the outer loop starts
                                // the cycle again.
                                while (world0 != null && world0.TechnologyState.GetToolStock(0) == 0)
                                {
                                    using (new DoPressAnim(hand.Item, UI.TAB_Tools.Button))
                                    using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Open the tech panel, and let's see what we can come up with.", -1f))
                                    while (!IsSkip() &&
                                        !UI.TAB_Tools.IsActive &&
                                        world0 != null && world0.TechnologyState.GetToolStock(0) == 0) yield return Wait;

                                    using (new DoPressAnim(hand.Item, UI.BTN_HoeUpgrade))
                                    using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Hmm, the hoe will work here, we can use Space Melons to buy and upgrade our technologies."))
                                    while (!IsSkip() &&
                                        UI.TAB_Tools.IsActive &&
                                        world0 != null && world0.TechnologyState.GetToolStock(0) == 0) yield return Wait;

                                    if (UI.TAB_Tools.IsActive)
                                    using (new DoPressAnim(hand.Item, UI.TAB_Tools.Button))
                                    using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Nice, now let's get back to work!", -1f))
                                        while (!IsSkip() &&
                                            UI.TAB_Tools.IsActive) yield return Wait;
                                }
                            }

                            // Hoe 'hit' the other
                            if (!IsSkip(50) && 
                                enemy != null && 
                                bestTerraformTarget != PointH.Zero &&
                                world0 != null &&
                                world0.GetCell_Wrap(bestTerraformTarget) == CellType.Dirt)
                            {
                                // Step 50 runs only if the chosen target is still dirt. It waits
                                // until a terraform entity exists or the line ends, then pauses 2
                                // s.
                                using (MakeDummy dummy = new MakeDummy(bestTerraformTarget.ToVector2().Y(0f)))
                                using (new DoPressAnim(hand.Item, dummy))
                                using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Tap the dirt to start the hoe, it will take a few seconds, but you'll be able to upgrade it later!"))
                                while (!IsSkip() &&
                                    dlg.IsWaiting() &&
                                    world0 != null && world0.EntityCount<ETerraform>() == 0) yield return Wait;

                                using (Waiter waiter = new Waiter(2f))
                                while (!IsSkip() &&
                                    waiter.IsWaiting()) yield return Wait;
                            }
                            
                            // Step 55: when seeder stock is under 2, prompts a second seeder
                            // purchase. The first prompt gives up after 8 s, and the purchase
                            // prompts run only if the tools panel was opened.
                            if (!IsSkip(55) && world0 != null)
                            {
                                Upgrade.StateData worldUDat = world0.TechnologyState;

                                if (worldUDat.Seeder.Stock < 2)
                                {
                                    using (Waiter waiter = new Waiter(8f))
                                    {
                                        using (new DoPressAnim(hand.Item, UI.TAB_Tools.Button))
                                        using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "While we wait, lets buy another tool!", -1f))
                                        while (!IsSkip() &&
                                            dlg.IsWaiting() &&
                                            !UI.TAB_Tools.IsActive &&
                                            waiter.IsWaiting()) yield return Wait;
                                    }

                                    if (UI.TAB_Tools.IsActive)
                                    {
                                        using (new DoPressAnim(hand.Item, UI.BTN_SeederUpgrade))
                                        using (DialogInstance dlg = BeginDialog(characters.PaxtonB, Dialog.DLG_Inline, "Another seeder would be useful."))
                                        {
                                            // Re-reads TechnologyState every frame and leaves once
                                            // seeder stock reaches 2 or the panel closes.
                                            while (!IsSkip() &&
                                                UI.TAB_Tools.IsActive && world0 != null)
                                            {
                                                Upgrade.StateData uDat = world0.TechnologyState;
                                                if (uDat.Seeder.Stock<2) yield return Wait;
                                                else break;
                                            }
                                        }
                                        // The confirmation and close prompt appear only after a
                                        // purchase made while the panel is still open.
                                        if (UI.TAB_Tools.IsActive && world0 != null)
                                        {
                                            Upgrade.StateData uDat = world0.TechnologyState;
                                            if(uDat.Seeder.Stock >= 2)
                                            using (new DoPressAnim(hand.Item, UI.TAB_Tools.Button))
                                            using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Now we can store 2 seedlings!", -1f))
                                            while (!IsSkip() &&
                                                UI.TAB_Tools.IsActive) yield return Wait;
                                        }
                                    }
                                }
                            }

                            // Intro Attack
                            if (!IsSkip(60) &&
                                enemy != null &&
                                !seeder.RequireAttacking(enemy))
                            {
                                // Step 60 runs only while no captured plant is beside the enemy.
                                // After the line ends it keeps waiting without a prompt.
                                using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Let's try and grow our melons towards the Alien Melon"))
                                while (!IsSkip() &&
                                    dlg.IsWaiting() &&
                                    !seeder.RequireAttacking(enemy)) yield return Wait;

                                while (!IsSkip() && !seeder.RequireAttacking(enemy)) yield return Wait;
                            }

                            while (!IsSkip() && seeder.SeededPlant != null && seeder.SeededPlant.IsGrowing) yield return Wait;
                        }

                        // Shown again in case step 41 and the sub-steps were all skipped.
                        UI.PANEL_Tabs.gameObject.SetActive(true);

                        // What's this guys problem???
                        if (!IsSkip(65))
                        {
                            // Step 65 waits until EntityCount reports at least two friendly plants
                            // within range 1 of the enemy.
                            using(Waiter waiter = new Waiter(1f))
                            while (!IsSkip() &&
                                waiter.IsWaiting()) yield return Wait;

                            using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Hmm, our Space Melons are reacting with the Alien Melon, plant another!"))
                            while (!IsSkip() &&
                                enemy != null &&
                                world0 != null && world0.EntityCount<PlantFriendly>(enemy.GridPosition, 1) < 2) yield return Wait;
                        }

                        // Step 69 waits for the enemy to be gone, then shows the closing line for
                        // at most 4 s.
                        if (!IsSkip(69) && enemy != null)
                        {
                            while (!IsSkip() &&
                                enemy != null) yield return Wait;

                            using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_Inline, "Ha ha, that'll teach that Alien Melon to grow on our turf!"))
                            while (!IsSkip() &&
                                dlg.IsWaiting(4f)) yield return Wait;
                        }
                    }
                }

                // Everything the enemy steps could have hidden is turned on here, including the
                // world content panel.
                Game.AllowSeeding = true;
                UI.PANEL_Tabs.gameObject.SetActive(true);
                UI.WorldUI.Panel_Content.gameObject.SetActive(true);

                // Collection / Gem intro
                if (!IsSkip(IdleCollectId))
                {
                    // Step 72: the bot tech is enabled before its introduction conversation plays.
                    UI.TECH_GroBot.enabled = true;
                    using (_ConversationInstance conv = new _ConversationInstance(this, Dialog.CONV_BotIntro))
                    while (!IsSkip() &&
                        conv.IsWaiting()) yield return Wait;
                }

                // Intro pipe
                if (!IsSkip(80) && world0 != null)
                {
                    // Step 80, the portal intro. If the first portal is already unlocked, the
                    // block does nothing, and the permission flags after it still change.
                    EPortal portal = world0.EntityGet<EPortal>(0);

                    if (!portal.GetIsUnlocked())
                    {
                        // World location of portal
                        PointH portalPnt = world0.WrapPoint(portal.GridPosition);

                        // Focus on point
                        world0.WorldManager.RevealCamera(portalPnt, 0.9f);
                        world0.RevealRange(portalPnt, 1);

                        // The rubble is looked up one cell in the -1 x direction from the wrapped
                        // portal point. When it exists, the arm prefab is placed on it.
                        PointH armRubblePnt = portalPnt + new PointH(-1, 0);
                        ERubble rubbleObj = world0.GetCellEntity_Wrap(armRubblePnt) as ERubble;

                        Transform arm = null;
                        if (rubbleObj != null)
                        {
                            // Parented to the rubble, zeroed in local position and reset to
                            // identity rotation in world space.
                            arm = UnityExt.Instantiate<Transform>(Prefabs.ArmPrefab, rubbleObj.transform, true, false);
                            arm.transform.localPosition = Vector3.zero;
                            arm.transform.rotation = Quaternion.identity;
                        }

                        // Rubble clearing is enabled before the prompt that asks for it.
                        Game.AllowClearRubble = true;

                        // Prompt to collect rubble
                        if (rubbleObj != null)
                        {
                            using (Waiter waiter = new Waiter(1.3f))
                            while (!IsSkip() &&
                                waiter.IsWaiting()) yield return Wait;

                            using (DialogInstance dlg = BeginDialog(characters.PaxtonB, Dialog.DLG_Inline, "I think I see something behind that rubble, we can clear it by tapping it. "))
                            while (!IsSkip() &&
                                dlg.IsWaiting() &&
                                !portal.GetIsUnlocked() &&
                                rubbleObj != null && !rubbleObj.IsCleared) yield return Wait;
                        }

                        // Covers the case where the prompt ended before the rubble was cleared.
                        while (!IsSkip() &&
                            rubbleObj != null && !rubbleObj.IsCleared) yield return Wait;

                        PointH rubblePnt = armRubblePnt;

                        using (Waiter waiter = new Waiter(0.2f))
                        while (!IsSkip() &&
                            waiter.IsWaiting()) yield return Wait;

                        // Kill the arm
                        if(arm != null)
                        {
                            UnityEngine.Object.Destroy(arm.gameObject);
                        }

                        // Flint thanks
                        using (DialogInstance dlg = BeginDialog(characters.FlintA, Dialog.DLG_LargeWorld, "Phew! I never thought I'd be getting out of the darn rubble, thanks Boss!", 0.8f))
                        {
                            // Anchors the speech bubble at the cleared rubble cell in world space.
                            dlg.Instance.SetWorldPosition(rubblePnt.ToVector2().Y(0f));

                            // Every line of this exchange ends early once any plant connection on
                            // the planet is enabled, so powering the portal cuts the conversation
                            // short.
                            while (!IsSkip() &&
                                dlg.IsWaiting() && !world0.Planet.IsAnyPlantConnectionEnabled()) yield return Wait;
                        }

                        using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_LargeWorld, "I thought we were the only survivors, who are you!?"))
                        while (!IsSkip() &&
                            dlg.IsWaiting() && !world0.Planet.IsAnyPlantConnectionEnabled()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.FlintB, Dialog.DLG_LargeWorld, "Hmph, noone ever remembers old Flint the janitor. I handled all the odd jobs on board the ship."))
                        while (!IsSkip() &&
                            dlg.IsWaiting() && !world0.Planet.IsAnyPlantConnectionEnabled()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_LargeWorld, "Well glad to see you're alright!"))
                        while (!IsSkip() &&
                            dlg.IsWaiting() && !world0.Planet.IsAnyPlantConnectionEnabled()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.FlintB, Dialog.DLG_LargeWorld, "Thanks, but enough dilly dallying, that structure you just found is our ticket out of here."))
                        while (!IsSkip() &&
                            dlg.IsWaiting() && !world0.Planet.IsAnyPlantConnectionEnabled()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.FlintB, Dialog.DLG_LargeWorld, "Planting a Space Melon next to it should give it the juice it needs to power on!"))
                        while (!IsSkip() &&
                            dlg.IsWaiting() && !world0.Planet.IsAnyPlantConnectionEnabled()) yield return Wait;

                        Game.AllowCameraPan = true;

                        // Called after panning is turned back on, at the end of the portal intro.
                        WorldManager.RepairFocalPoint();
                    }

                }

                // The player has every world action from here on.
                Game.AllowCameraPan = true;
                Game.AllowSeeding = true;
                Game.AllowTerraform = true;
                Game.AllowClearRubble = true;

                // Plant beside the pipe
                if (!IsSkip(90))
                {
                    // Step 90 binds skipping to the first world, so leaving that world ends every
                    // wait in this block.
                    using (new Skip_BindWorld(this, world0))
                    {
                        EPortal portal = world0.EntityGet<EPortal>(0);

                        while (!IsSkip() &&
                            !portal.GetIsUnlocked()) yield return Wait;

                        // After the portal unlocks, plays the Open conversation of the first gate
                        // for galaxy 0, planet 0, with the portal as context.
                        CONV_Planet planetDlg = GetPlanetDlgData(0, 0);
                        using (_ConversationInstance conv = new _ConversationInstance(this, planetDlg.Gates[0].Open))
                        {
                            conv.Context = portal;

                            while (!IsSkip() && !IsSkip()&&
                                conv.IsWaiting()) yield return Wait;
                        }
                    }
                }

                // Pairs with the Add at the start of the block.
                if (Prefabs.TutorialUpgrade != null)
                    Game.TechnologyGlobal.Remove(Prefabs.TutorialUpgrade);
            }


            // Go to space
            if (!IsSkip(100, 199))
            {
                // Steps 100 to 199: travel to the second planet. Blastoff stays off until the
                // arrival dialogue reveals the button.
                Game.AllowBlastoff = false;

                World world0zombieMoon = Game.WorldManager.GetWorld(Game.GetGalaxy(0).Planets[0]);
                World world1earth = Game.WorldManager.RequireWorld(Game.GetGalaxy(0).Planets[1]);

                // While the first world's page is current, points at its portal, waits for the
                // launch dialog to open, then waits for it to close. If the player backs out, the
                // outer loop points again.
                while (world0zombieMoon != null &&
                    WorldManager.World == world0zombieMoon &&
                    UI.WorldUI.IsActive)
                {
                    DLG_PlanetLaunch plaunchUI = Game.DialogBoxes.DLG_PlantLaunch;
                    EPortal portal = world0zombieMoon.EntityGet<EPortal>(0);
                    using (new DoPressAnim(hand.Item, portal))
                    while (!IsSkip() &&
                        UI.WorldUI.IsActive && !plaunchUI.IsActive) yield return Wait;

                    while (!IsSkip() && plaunchUI.IsActive) yield return Wait;
                }
            
                // Focus on dialog for earth1
                if (!IsSkip(100))
                {
                    // Waits until the second planet's world page is showing. The binds below then
                    // end the step if the player leaves it.
                    while (!IsSkip() &&
                        (WorldManager.World != world1earth || !UI.WorldUI.IsActive)) yield return Wait;

                    using (new Skip_BindPage(this, UI.WorldUI))
                    using (new Skip_BindWorld(this, world1earth))
                    {
                        using (Waiter waiter = new Waiter(1f))
                        while (!IsSkip() &&
                            waiter.IsWaiting()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.PaxtonA, Dialog.DLG_LargeWorld, "We made it! That was awesome! Way better than travelling by ship!"))
                        while (!IsSkip() &&
                            dlg.IsWaiting()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.FlintB, Dialog.DLG_LargeWorld, "Let me make some adjustments. Next time we jump, we should be able to choose a destination..."))
                        while (!IsSkip() &&
                            dlg.IsWaiting()) yield return Wait;

                        using (Waiter waiter = new Waiter(0.5f))
                        while (!IsSkip() &&
                            waiter.IsWaiting()) yield return Wait;
                        
                        // Blastoff is permitted before the button is revealed and before the line
                        // that explains it.
                        Game.AllowBlastoff = true;

                        UI.WorldUI.RevealBlastOff();

                        using (Waiter waiter = new Waiter(1f))
                        while (!IsSkip() &&
                            waiter.IsWaiting()) yield return Wait;

                        using (DialogInstance dlg = BeginDialog(characters.FlintA, Dialog.DLG_LargeWorld, "...and done! Tap the 'Jump' button and we can hop right on into subspace anytime!"))
                        while (!IsSkip() &&
                            dlg.IsWaiting()) yield return Wait;
                    }                    
                }

                Game.AllowBlastoff = true;

                // Blastoff into subspace
                if (!IsSkip(110))
                {
                    // Darkening overlay with an effectively infinite duration. It stays while the
                    // hand points at the jump button and is removed once the planet page opens.
                    ColourStack.Instance instance = UI.WorldUI.Overlay_Blastoff.AddInstance(UnityEngine.Color.black * 0.6f, 0.5f, 0.5f, 0f);
                    instance.Duration = float.MaxValue;

                    using (new DoPressAnim(hand.Item, UI.WorldUI.BTN_BlastOff).SetRotation(150f))
                    while (!IsSkip() && !UI.PlanetUI.IsActive) yield return Wait;


                    UI.WorldUI.Overlay_Blastoff.DisableInstance(instance);

                    // Marks planet 1 as visited after the jump lands on the planet page.
                    Planet planet = Game.GetPlanet(1);
                    planet.Stats.SetPlanetState(PlanetStates.Visited);
                }
            }

            // Wait before enabling UI
            if (!IsSkip(150))
            using (new Skip_BindPage(this, UI.PlanetUI))
            {
                // Step 150 is bound to the planet page: a pause, then a wait for the busy token to
                // report active, which is released at the end of each using.
                using (Waiter waiter = new Waiter(0.5f))
                while (!IsSkip() &&
                    waiter.IsWaiting()) yield return Wait;

                using (Scene.Busy busy = new Scene.Busy(Scene.BusyId_Wait))
                while (!busy.IsActive)
                    yield return Wait;

                // Open core
                {
                    // Points at the core until it is taken.
                    SPlanetCore core = Prefabs.Core0;
                    using (new DoPressAnim(hand.Item, core))
                    while (!IsSkip() &&
                        core != null && !core.IsTaken())
                        yield return Wait;
                }

                using (Waiter waiter = new Waiter(0.5f))
                while (!IsSkip() &&
                    waiter.IsWaiting()) yield return Wait;

                using (Scene.Busy busy = new Scene.Busy(Scene.BusyId_Wait))
                while (!busy.IsActive)
                    yield return Wait;

                // Tap merchant
                using (new DoPressAnim(hand.Item, Game.Galaxy.Merchant))
                while (!IsSkip() &&
                    !UI.MERCHANT_Upgrades.IsActive) yield return Wait;
            }

            // Plant melon and finish intro
            if (!IsSkip(TutorialFinishId))
            {
                // Waits until the planet page has closed and planet 1 is current, then plays that
                // planet's Visit conversation.
                while (!IsSkip() &&
                    (UI.GameUI.Planet.IsActive ||
                    Game.CurrentPlanetId != 1)) yield return Wait;

                if(Game.CurrentPlanetId == 1)
                using (_ConversationInstance conv = new _ConversationInstance(this, GetPlanetDlgData().Visit))
                while (!IsSkip() &&
                    conv.IsWaiting()) yield return Wait;
            }
        }

        if (!IsSkip(BackgroundCollectId))
        {
        }

        // Final permissions, whether or not any tutorial step ran.
        Game.AllowBlastoff = true;
        Game.AllowCameraPan = true;
        Game.AllowSeeding = true;
        Game.AllowTerraform = true;


        // The watchers copy the current routineId, so they stop when StartTutorial runs again.
        StartCoroutine(BonusWatch());
        StartCoroutine(GalaxyWatch());
        StartCoroutine(PlanetWatch());
    }

    /// <summary>
    /// Each frame compares the far gate's regulator seen and unlock counts with the values of the
    /// previous frame. An increase picks the Regulators entry at count minus one, or the generic
    /// quip, and plays it with the current world's regulator as context. A new unlock takes
    /// precedence over a new sighting in the same frame. When the galaxy changes, the counts are
    /// re-baselined so earlier progress does not trigger a line.
    /// </summary>
    IEnumerator GalaxyWatch()
    {
        int galaxyId = -1;
        CONV_Galaxy dlgData = null;
        Galaxy galaxy = null;

        int fgFind = -1;
        int fgOpen = -1;

        int routineId = this.routineId;
        while (routineId == this.routineId)
        {
            // The flag is computed from the id comparison, so the assignment in the branch below
            // only restates it.
            bool galaxyChanged = !(galaxyId == Game.CurrentGalaxyId);

            if (galaxyChanged)
            {
                galaxyId = Game.CurrentGalaxyId;
                dlgData = GetGalaxyDlgData(galaxyId);
                galaxy = Game.GetGalaxy(galaxyId);

                fgFind = -1;
                fgOpen = -1;

                galaxyChanged = true;
            }
            else { galaxyChanged = false; }

            if (galaxy.Fargate != null)
            {
                SFarGate fargate = galaxy.Fargate;
                int fgNewFnd = fargate.GetRegulatorSeenCount();
                int fgNewOpen = fargate.GetRegulatorUnlockCount();

                // On the first frame in a galaxy the baselines equal the current counts, so
                // nothing fires.
                if (galaxyChanged)
                {
                    fgFind = fgNewFnd;
                    fgOpen = fgNewOpen;
                }

                Conversation conv = null;

                if(fgOpen < fgNewOpen && conv == null)
                {
                    // Example: the unlock count goes from 1 to 2 while Regulators has one entry.
                    // Index 1 is out of range, conv stays null, and the quip's Open is used.
                    if (fgNewOpen - 1 < dlgData.Regulators.Length)
                        conv = dlgData.Regulators[fgNewOpen - 1].Open;

                    if(conv == null) conv = Dialog.CONV_RegulatorQuips.Open;
                }

                if(fgFind < fgNewFnd && conv == null)
                {
                    if (fgNewFnd - 1 < dlgData.Regulators.Length)
                        conv = dlgData.Regulators[fgNewFnd - 1].Find;

                    if (conv == null) conv = Dialog.CONV_RegulatorQuips.Find;
                }

                // Baselines are updated before the conversation plays. Increases that happen
                // during it are picked up on the next pass, and several collapse into one line.
                fgFind = fgNewFnd;
                fgOpen = fgNewOpen;

                if (conv != null)
                {
                    World world = Game.WorldManager.World;
                    if (world != null)
                    {
                        EPortal portal = world.GetRegulator();
                        using (_ConversationInstance conv2 = new _ConversationInstance(this, conv))
                        {
                            conv2.Context = portal;

                            while (conv2.IsWaiting()) yield return Wait;
                        }
                    }
                }
            }

            // Also yields after a conversation, so each pass takes at least one frame.
            yield return Wait;
        }
    }

    /// <summary>
    /// Per current planet, tracks which portals have been found (revealed or unlocked) and powered
    /// (unlocked). It also counts grown friendly plants and enemies. A newly powered portal plays
    /// its gate's Open conversation; otherwise a newly found portal plays Find. After those come
    /// the first grow, the first enemy kill and the first enemy sighting. The pass on which the
    /// planet changes only re-baselines and plays nothing.
    /// </summary>
    IEnumerator PlanetWatch()
    {
        CONV_Planet dlgData = null;
        Planet planet = null;
        World world = null;

        EPortal[] gates = null;
        List<EPortal> portalsFound = new List<EPortal>();
        List<EPortal> portalsPower = new List<EPortal>();

        int gEnemyCount = 0;
        int gEnemyFindCount = 0;
        int gPlantCount = 0;

        {
            int routineId = this.routineId;
            while (routineId == this.routineId)
            {
                CONV_Planet newDlgData = GetPlanetDlgData();
                // A change is detected by the dialogue data object changing. Two planets that
                // resolve to the same data object, such as the default planet, count as the same
                // planet and keep their lists.
                bool planetChanged = newDlgData != dlgData;

                if (planetChanged)
                {
                    dlgData = newDlgData;
                    planet = Game.Planet;
                    if (planet != null)
                    {
                        world = Game.WorldManager.RequireWorld(planet);
                        world.RequireLoad();

                        gates = world.EntitiesGet<EPortal>();

                        portalsFound.Clear();
                        portalsPower.Clear();

                        gEnemyCount = 0;
                        gEnemyFindCount = 0;
                        gPlantCount = 0;
                    }
                }

                // Waits with no planet or no data. The first pass after a change therefore needs a
                // current Game.Planet.
                if (planet == null || dlgData == null) yield return Wait;
                else
                {
                    int portalsFound0 = portalsFound.Count;
                    int portalsPower0 = portalsPower.Count;

                    // Check portals
                    for (int i = 0; i < gates.Length; ++i)
                    {
                        EPortal portal = gates[i];

                        // Is portal permenantly unlocked?
                        if (portal.GetIsUnlocked())
                        {
                            // If so is it already counted?
                            if (!portalsFound.Contains(portal))
                                portalsFound.Add(portal);
                            if (!portalsPower.Contains(portal))
                                portalsPower.Add(portal);
                        }
                        // Is portal currently seen?
                        else if (world.GetCell_Wrap(portal.GridPosition).Revealed && !portalsFound.Contains(portal))
                            portalsFound.Add(portal);
                    }

                    // Update portals in planet change
                    if (planetChanged)
                    {
                        // After a planet change the baselines equal the current counts, so portals
                        // that were already unlocked or revealed do not trigger lines.
                        portalsFound0 = portalsFound.Count;
                        portalsPower0 = portalsPower.Count;
                    }

                    Conversation conv = null;
                    MapEntity context = null;
                    if (conv == null && portalsPower.Count > portalsPower0)
                    {
                        // The gate index is the count before the increase, so the first portal
                        // powered on a planet uses Gates[0]. The context is the portal added last.
                        conv = GetGateDlgData(dlgData, portalsPower0).Open;
                        context = ArrayExt.Last(portalsPower);
                    }
                    if (conv == null && portalsFound.Count > portalsFound0)
                    {
                        conv = GetGateDlgData(dlgData, portalsFound0).Find;
                        context = ArrayExt.Last(portalsFound);
                    }

                    // The plant and enemy scan runs only when at least one of the three
                    // conversations is set.
                    if (dlgData.FirstGrow != null || 
                        dlgData.FirstEnemyFind != null || 
                        dlgData.FirstEnemyKill != null)
                    {
                        int plantCount = 0;
                        int enemyCount = 0;
                        EPlant enemyFound = null;

                        for (int i = 0; i < world.Entities.Count; ++i)
                        {
                            MapEntity entity = world.Entities[i];
                            if (entity is PlantFriendly)
                            {
                                PlantFriendly plant = (PlantFriendly)entity;
                                if(plant.HasGrown) ++plantCount;
                            }
                            else if (entity is EPlant)
                            {
                                ++enemyCount;

                                if (world.GetCell_Wrap(entity.GridPosition).Revealed)
                                    enemyFound = (EPlant)entity;
                            }
                        }

                        if (conv == null && gPlantCount == 0 && plantCount > 0) conv = dlgData.FirstGrow;
                        
                        // Kill and find lines are considered only when the previous pass counted
                        // exactly the planet's initial enemy count. Example: InitialEnemyCount 3,
                        // previous pass 3, this pass 2 plays FirstEnemyKill; the next pass stores
                        // 2 and no longer matches. The first pass after a change stores 0, so the
                        // match begins one pass later.
                        if(gEnemyCount == planet.WorldData.InitialEnemyCount)
                        {
                            if (conv == null && enemyCount < gEnemyCount)
                                conv = dlgData.FirstEnemyKill;

                            if (conv == null && gEnemyFindCount == 0 && enemyFound != null)
                            {
                                context = enemyFound;
                                conv = dlgData.FirstEnemyFind;
                            }
                        }

                        gPlantCount = plantCount;
                        gEnemyCount = enemyCount;
                        // Becomes 1 while any revealed enemy is seen, which blocks FirstEnemyFind
                        // until no enemy is revealed again.
                        gEnemyFindCount = enemyFound != null ? 1 : 0;
                    }


                    // A line chosen on the pass of a planet change is dropped, and the pass yields
                    // a frame instead.
                    if (conv != null && !planetChanged)
                        using (_ConversationInstance instance = new _ConversationInstance(this, conv))
                        {
                            instance.Context = context;
                            while (instance.IsWaiting()) yield return Wait;
                        }
                    else
                        yield return Wait;
                }
            }
        }
    }

    /// <summary>
    /// Returns the planet's own gate at the index. Otherwise it uses the planet data from the
    /// default loop. When neither covers the index it returns default(CONV_Planet.Gate).
    /// </summary>
    CONV_Planet.Gate GetGateDlgData(CONV_Planet dlgData, int index)
    {
        if (dlgData != null && index < dlgData.Gates.Length) return dlgData.Gates[index];

        CONV_Planet defData = GetPlanetDlgData(true);
        if (defData != null && index < defData.Gates.Length) return defData.Gates[index % defData.Gates.Length];

        return default(CONV_Planet.Gate);
    }

    /// <summary>
    /// The prestige count picks the loop. The end loop is used when the count equals PrestigeEnd;
    /// otherwise the loop at that index, or null past the array. Example: Loops length 3,
    /// PrestigeCount 3 and PrestigeEnd 5 give null.
    /// </summary>
    CONV_Loop GetLoopDlgData()
    {
        if (Game.Stats.PrestigeCount == Game.Stats.PrestigeEnd) return Dialog.LoopEnd;
        if (Game.Stats.PrestigeCount >= Dialog.Loops.Length) return null;

        return Dialog.Loops[Game.Stats.PrestigeCount];
    }

    CONV_Loop GetDefaultLoop()
    {
        // The fallback loop once the prestige count has run past the Loops array.
        return Game.Stats.PrestigeCount >= Dialog.Loops.Length ? Dialog.DefaultLoopPostEnd : Dialog.DefaultLoop;
    }

    CONV_Galaxy GetGalaxyDlgData(Galaxy galaxy, bool defLoop = false) { return GetGalaxyDlgData(galaxy.UniverseBinding.GalaxyId, defLoop); }
    /// <summary>
    /// Looks the galaxy up in the current loop, then once in the default loop, then falls back to
    /// DefaultGalaxy. The recursion ends because the fallback call passes defLoop true.
    /// </summary>
    CONV_Galaxy GetGalaxyDlgData(int galaxyId, bool defLoop = false)
    {
        CONV_Loop loop = defLoop ? GetDefaultLoop() : GetLoopDlgData();

        CONV_Galaxy galaxyData = loop == null || galaxyId >= loop.Galaxies.Length ? null : loop.Galaxies[galaxyId];

        return galaxyData != null ? galaxyData : (defLoop ? Dialog.DefaultGalaxy : GetGalaxyDlgData(galaxyId, true));
    }

    CONV_Planet GetPlanetDlgData(Planet planet) { return GetPlanetDlgData(planet.GalaxyBinding.Galaxy.UniverseBinding.GalaxyId, planet.GalaxyBinding.PlanetId); }
    CONV_Planet GetPlanetDlgData(bool defLoop = false) { return GetPlanetDlgData(Game.CurrentGalaxyId, Game.CurrentPlanetId, defLoop); }
    /// <summary>
    /// Same chain for planets. A negative or out-of-range planetId gives null at both levels.
    /// Example: planetId -1 falls through to DefaultPlanet.
    /// </summary>
    CONV_Planet GetPlanetDlgData(int galaxyId, int planetId, bool defLoop = false)
    {
        CONV_Galaxy galaxyData = GetGalaxyDlgData(galaxyId, defLoop);

        CONV_Planet planetData = galaxyData == null || planetId < 0 || planetId >= galaxyData.Planets.Length ? null : galaxyData.Planets[planetId];
        return planetData != null ? planetData : (defLoop ? Dialog.DefaultPlanet : GetPlanetDlgData(galaxyId, planetId, true));
    }

    /// <summary>
    /// The baseline is the collectable total when the watcher starts. Each increase plays the
    /// planet's Bonus selection, or the global one, then re-baselines, so several pickups during
    /// one conversation produce a single line.
    /// </summary>
    IEnumerator BonusWatch()
    {
        int bonCount = Game.Stats.Collectables.Total;

        int routineId = this.routineId;
        while (routineId == this.routineId)
        {
            if (Game.Stats.Collectables.Total > bonCount)
            {
                CONV_Planet planetData = GetPlanetDlgData();

                ConversationData conv = planetData.Bonus != null ? planetData.Bonus.Select() : Dialog.CONV_Bonus.Select();

                using (_ConversationInstance instance = new _ConversationInstance(this, conv))
                while (instance.IsWaiting())
                    yield return Wait;

                bonCount = Game.Stats.Collectables.Total;
            }
            else yield return Wait;
        }
    }

    /// <summary>
    /// A page counts only when it is active and its manager is active and enabled.
    /// </summary>
    bool IsActive(UIPage page) { return page.IsActive && page.Manager.isActiveAndEnabled; }

    /// <summary>
    /// Returns the first cell in the radius-1 area that is not rubble, or PointH.Invalid when every
    /// visited cell is rubble.
    /// </summary>
    PointH GetRubbleCleared(World world, PointH pnt)
    {
        HexAreaIterator it = new HexAreaIterator(pnt, 1);
        while (it.Spread == 1)
        {
            if (world.GetCell_Wrap(it.Get()) != CellType.Rubble)
                return it.Get();

            it.Next();
        }

        return PointH.Invalid;
    }

    void SetCameraHeight(float height)
    {
        // Only the height changes; the camera centre is set separately with CentreCamera.
        Game.WorldManager.SetCameraY(height);
    }

    /// <summary>
    /// index counts friendly plants only. Example: index 1 skips the first PlantFriendly (1 == 0
    /// fails and index drops to 0) and returns the second. The result is null when there are fewer.
    /// </summary>
    public PlantFriendly GetPlant(World world, int index)
    {
        for (int i = 0; i < world.Entities.Count; ++i)
        {
            if (world.Entities[i] is PlantFriendly) if (index-- == 0) return (PlantFriendly)world.Entities[i];
        }

        return null;
    }

    /// <summary>
    /// Clones the hand prefab under the prefab's own parent. The wrapper destroys the clone's
    /// GameObject when disposed.
    /// </summary>
    DestroyOnDispose<HandPointer> RequireHand()
    {
        HandPointer hand = UnityExt.Instantiate<HandPointer>(HandPrefab, HandPrefab.transform.parent, true, false);
        return new DestroyOnDispose<HandPointer>(hand);
    }

    /// <summary>
    /// The returned DialogInstance cancels the speech when disposed, so leaving a using block
    /// removes the line even if it has not finished.
    /// </summary>
    DialogInstance BeginDialog(DCharacterVariant character, DDialogTemplate template, string text, float duration = 0.1f)
    {
        return new DialogInstance(this, DialogManager.BeginSpeech(character, template, text, duration, true));
    }

    /// <summary>
    /// Measures scaled game time (Time.time) from construction. Dispose does nothing; it only lets
    /// a Waiter sit in a using beside the other helpers.
    /// </summary>
    struct Waiter : IDisposable
    {
        public float StartTime;
        public float Duration;

        public Waiter(
            float duration)
        {
            this.StartTime = Time.time;
            this.Duration = duration;
        }

        public bool IsWaiting() { return Time.time < StartTime + Duration; }
        public void Reset() { StartTime = Time.time; }
        public void Dispose() { }
    }

    /// <summary>
    /// While registered in Game.PlantIntercept, it captures the next planted plant through Process.
    /// Construction stores AllowSeeding, turns seeding on and registers. Dispose restores the flag
    /// and unregisters only while nothing is captured, because Process already did both when it
    /// captured a plant. Reset after a capture re-arms the hook, and a later Dispose undoes it
    /// again.
    /// </summary>
    class AwaitSeeding : IDisposable, IPlantIntercept
    {
        public Coordinator Coordinator;
        public Plant SeededPlant;
        private bool wasSeedingEnabled;

        // Await
        public AwaitSeeding(
            Coordinator coordinator)
        {
            this.Coordinator = coordinator;
            wasSeedingEnabled = this.Coordinator.Game.AllowSeeding;
            Reset();
        }

        public bool IsWaiting()
        {
            return SeededPlant == null;
        }

        public Plant Get()
        {
            return SeededPlant;
        }

        /// <summary>
        /// True only when the captured plant is exactly one cell from the enemy. A plant anywhere
        /// else is dropped and the hook re-armed, so the caller keeps waiting.
        /// </summary>
        public bool RequireAttacking(EPlant enemy)
        {
            if (IsWaiting()) return false;

            if (PointH.Distance(SeededPlant.GridPosition, enemy.GridPosition) != 1)
            {
                Reset();
                return false;
            }

            return true;
        }

        public void Reset()
        {
            SeededPlant = null;
            Coordinator.Game.AllowSeeding = true;
            Coordinator.Game.PlantIntercept.Add(this);
        }

        public void Dispose()
        {
            if (SeededPlant != null) return;
            Coordinator.Game.AllowSeeding = wasSeedingEnabled;
            Coordinator.Game.PlantIntercept.Remove(this);
        }

        /// <summary>
        /// Accepts every cell, so this hook never refuses a planting.
        /// </summary>
        public bool Validate(PointH pnt)
        {
            return true;
        }

        public void Process(Plant plant)
        {
            // Unregisters and restores the seeding permission before storing the plant, so
            // IsWaiting turns false with the hook already released.
            Dispose();
            SeededPlant = plant;
        }
    }

    struct DestroyOnDispose<T> : IDisposable
        where T : Component
    {
        public T Item;

        public DestroyOnDispose(T item) { Item = item; }
        /// <summary>
        /// Destroys the whole GameObject, not only the component.
        /// </summary>
        public void Dispose() { UnityEngine.Object.Destroy(Item.gameObject); }
    }

    struct DisableOnDispose<T> : IDisposable
        where T : Behaviour
    {
        public T Item;

        public DisableOnDispose(T item) { Item = item; }
        /// <summary>
        /// Only disables the behaviour; the object remains.
        /// </summary>
        public void Dispose() { Item.enabled = false; }
    }

    struct DisableGOOnDispose<T> : IDisposable
        where T : Component
    {
        public T Item;
        public DisableGOOnDispose(T item) { Item = item; }
        public void Dispose() { Item.gameObject.SetActive(false); }
    }

    /// <summary>
    /// Starts the hand's press animation on construction. Dispose stops it and clears Hand, which
    /// Update uses to tell whether an animation is running. SetRotation returns a copy that shares
    /// the hand, so it can be chained inside a using.
    /// </summary>
    struct DoPressAnim : IDisposable
    {
        public HandPointer Hand;
        public DoPressAnim(HandPointer hand, Component item)
        {
            Hand = hand;
            Hand.DoPressAnim(item);
        }

        public DoPressAnim SetRotation(float rot)
        {
            Hand.SetRotation(rot);
            return this;
        }

        public void Dispose()
        {
            Hand.Stop();
            Hand = null;
        }
    }

    /// <summary>
    /// Saves the previous SkipWorld and restores it on dispose, so nested binds unwind in order.
    /// </summary>
    struct Skip_BindWorld : IDisposable
    {
        public readonly Coordinator Coordinator;
        public readonly World OldWorld;
        public Skip_BindWorld(Coordinator coordinator, World world)
        {
            Coordinator = coordinator;
            OldWorld = coordinator.SkipWorld;
            coordinator.SkipWorld = world;
        }

        public void Dispose() { Coordinator.SkipWorld = OldWorld; }
    }

    /// <summary>
    /// Same save-and-restore for SkipPage. Restoring the previous value lets an outer bind keep
    /// working after an inner one ends.
    /// </summary>
    struct Skip_BindPage : IDisposable
    {
        public readonly Coordinator Coordinator;
        public readonly UIPage OldPage;
        public Skip_BindPage(Coordinator coordinator, UIPage page)
        {
            Coordinator = coordinator;
            OldPage = coordinator.SkipPage;
            coordinator.SkipPage = page;
        }

        public void Dispose()
        {
            Coordinator.SkipPage = OldPage;
        }
    }

    /// <summary>
    /// The implicit conversion to Transform lets a dummy be passed where a Component is expected,
    /// as in DoPressAnim.
    /// </summary>
    struct MakeDummy : IDisposable
    {
        public readonly Transform Transform;
        public MakeDummy(Vector3 pos)
        {
            Transform = new GameObject("Dummy").transform;
            Transform.position = pos;
        }

        public static implicit operator Transform(MakeDummy item) { return item.Transform; }
        public void Dispose() { UnityEngine.Object.Destroy(Transform.gameObject); }
    }

    // Await Enemy
    class AwaitEnemy : IDisposable, IEntityIntercept
    {
        /// <summary>
        /// Registers with the world's EntityIntercept on construction. NotifyAdd keeps the most
        /// recent EPlant added, and Dispose unregisters only when no enemy was caught.
        /// </summary>
        public World World;
        public EPlant EnemeyPlant;

        public AwaitEnemy(
            World world)
        {
            World = world;

            World.EntityIntercept.Add(this);
        }


        public bool IsWaiting()
        {
            return EnemeyPlant == null;
        }

        public EPlant Get()
        {
            return EnemeyPlant;
        }

        public void Dispose()
        {
            if (EnemeyPlant != null) return;
            World.EntityIntercept.Remove(this);
        }

        public void NotifyAdd(MapEntity entity)
        {
            UnityEngine.Debug.Log(entity);

            if (entity is EPlant)
                EnemeyPlant = (EPlant)entity;
        }

        public void NotifyRemove(MapEntity entity)
        {
        }
    }

    /// <summary>
    /// Plays a ConversationData one entry at a time, advanced by the caller's IsWaiting calls
    /// rather than by its own coroutine. Each instance with data pushes itself on the shared stack,
    /// and only the top instance moves past a line, so a newer conversation pauses older ones until
    /// it is disposed. Entries spoken by CHR_Internal are run through Coordinator.Execute as
    /// commands.
    /// </summary>
    class _ConversationInstance : IDisposable
    {
        /// <summary>
        /// Static, so every coordinator and every caller share one ordering of conversations.
        /// </summary>
        public static List<_ConversationInstance> ActiveConvoStack = new List<_ConversationInstance>();

        public readonly Coordinator Coordinator;
        public readonly ConversationData Conversation;
        public int ConversationId;
        public object Context;
        public bool AllowSkip;

        private bool quit;
        private IEnumerator enumerator;
        Scene.Busy busy;

        public _ConversationInstance(Coordinator coordinator)
            : this(coordinator, (ConversationData)null)
        {
        }

        /// <summary>
        /// The asset's Select chooses the data to play. A null or false asset gives null data and
        /// an instance that never waits.
        /// </summary>
        public _ConversationInstance(Coordinator coordinator, Conversation conversation)
            : this(coordinator, conversation ? conversation.Select() : null)
        {
        }

        public _ConversationInstance(Coordinator coordinator, ConversationData conversation)
        {
            this.Coordinator = coordinator;
            Conversation = conversation;
            ConversationId = 0;
            Context = null;
            AllowSkip = true;
            quit = false;

            enumerator = null;

            // Only instances with data join the stack and get an enumerator.
            if (Conversation != null)
            {
                ActiveConvoStack.Add(this);
                enumerator = Update();
            }

            // The busy token is taken for every instance, including empty ones, and released in
            // Dispose.
            busy = new Scene.Busy(Scene.BusyId_Conversation);
        }

        public bool IsActive
        {
            get
            {
                return
                    ActiveConvoStack.Count > 0 &&
                    ActiveConvoStack[ActiveConvoStack.Count - 1] == this;
            }
        }

        public bool IsQuitting { get { return quit; } }
        public DDialogTemplate Template { get { return Conversation.Template; } }

        /// <summary>
        /// Each call advances the conversation one step. It returns false once Update has run to
        /// its end.
        /// </summary>
        public bool IsWaiting() { return enumerator != null && enumerator.MoveNext(); }

        public IEnumerator Update()
        {
            DDialogTemplate template = Conversation.Template;

            // Without its own template, a conversation uses the large world template while the
            // world page or the cinematic is active, and otherwise the large space template.
            if (template == null)
            {
                if (Coordinator.UI.WorldUI.IsActive || 
                    Coordinator.UI.IntroCinematic.IsActive)
                    template = Coordinator.Dialog.DLG_LargeWorld;

                if (template == null)
                    template = Coordinator.Dialog.DLG_LargeSpace;
            }

            bool firstDlg = true;
            while (ConversationId < Conversation.Instances.Length)
            {
                ConversationData.Instance inst = Conversation.Instances[ConversationId];

                if (inst.Character.Character == Coordinator.Dialog.CHR_Internal)
                {
                    // Command entries run until their executor finishes or the instance is
                    // quitting.
                    IEnumerator executor = Coordinator.Execute(inst.Text, this);

                    while (executor.MoveNext() && !quit)
                        yield return Wait;
                }
                else
                {
                    // Spoken entries wait until the busy token reports active or a quit is
                    // requested.
                    while (!quit && !busy.IsActive)
                        yield return Wait;

                    if (quit) break;

                    string dlgText = inst.Text;

                    // Substitutes the current prestige count as the value in the line's text.
                    dlgText = TechItem.SetValue(dlgText, new TechItem.ValueData() { Value = Coordinator.Game.Stats.PrestigeCount });

                    // Skippable conversations pass 0.6 for the first spoken line and 0.05 for
                    // later ones; non-skippable ones pass -1.
                    using (DialogInstance instance = Coordinator.BeginDialog(inst.Character, template, dlgText, AllowSkip ? (firstDlg ? 0.6f : 0.05f) : -1f))
                    {
                        // A line also ends when another conversation covers this one or a quit is
                        // requested. Disposing the DialogInstance then cancels the speech.
                        while (
                            instance.IsWaiting() &&
                            IsActive &&
                            !quit) yield return Wait;

                        firstDlg = false;
                    }
                }

                // After each entry, holds until this conversation is back on top of the stack.
                while (!IsActive && !quit)
                    yield return Wait;

                if (quit) break;

                ++ConversationId;
            }

            // Clearing the enumerator makes later IsWaiting calls return false, and tells Dispose
            // there is nothing left to unwind.
            enumerator = null;
        }

        /// <summary>
        /// Releases the busy token, then unwinds any conversation still running and leaves the
        /// stack.
        /// </summary>
        public void Dispose()
        {
            busy.Dispose();

            // If still doing enum check
            if (enumerator != null)
            {
                quit = true;
                // quit makes each wait loop inside Update exit, so nested DialogInstances are
                // disposed and their speeches cancelled. The cap of 100 steps bounds the unwind.
                for (int i = 0; i < 100 && enumerator.MoveNext(); ++i) { }
            }

            ActiveConvoStack.Remove(this);
        }
    }

    /// <summary>
    /// On creation, a template that allows parent change is moved under the pivot for the visible
    /// page: the planet pivot on the planet page, the game pivot on the world page when no tab is
    /// open, and the general pivot otherwise. It is reparented only when its parent differs.
    /// </summary>
    struct DialogInstance : IDisposable
    {
        public readonly Coordinator Coordinator;
        public DialogManager.SpeechInstance Instance;

        public DialogInstance(
            Coordinator coordinator,
            DialogManager.SpeechInstance instance)
        {
            Coordinator = coordinator;
            Instance = instance;
            DDialogTemplate template = coordinator.DialogManager.Templates[instance.TemplateId];

            if (template.AllowParentChange)
            {
                UIData ui = Coordinator.UI;

                RectTransform pivot = ui.PlanetUI.IsActive && ui.GameUI.IsActive ? (ui.PlanetDialogPivot) : ui.WorldUI.IsActive && ui.GameUI.IsActive && ui.WorldUI.Tabs.Active == null ? ui.GameDialogPivot : (ui.DialogPivot);

                if (pivot != null)
                {
                    RectTransform t = (RectTransform)template.transform;
                    if (t.parent != pivot)
                        t.SetParent(pivot, false);
                }
            }
        }

        public bool IsWaiting() { return Instance.IsActive; }
        /// <summary>
        /// True only while the speech is active and has been showing for less than duration
        /// seconds.
        /// </summary>
        public bool IsWaiting(float duration) { return Instance.IsActive && Instance.TimeSinceActive < duration; }

        public void Dispose()
        {
            // Cancels the speech whether or not it has finished.
            Coordinator.DialogManager.CancelSpeech(Instance);
        }
    }

    [Serializable] struct CharacterSet
    {
        public DCharacterVariant PaxtonA;
        public DCharacterVariant PaxtonB;
        public DCharacterVariant FlintA;
        public DCharacterVariant FlintB;
        public DCharacterVariant Bud;
        public DCharacterVariant GroBot;
        public DCharacterVariant TuckerA;
        public DCharacterVariant TuckerB;
    }

    /// <summary>
    /// Bit mask of State_* flags for the coordinator. Serialize saves it from save version 4 on.
    /// </summary>
    private int tutState;
    /// <summary>
    /// Time.time after which Update next checks for the currency quip. Zero means it has not been
    /// scheduled yet.
    /// </summary>
    private float checkTuckerRichTime;

    public bool HasStateFlag(int flag) { return (tutState & flag) != 0; }
    /// <summary>
    /// Returns true only when the flag was not set before, so callers use it to fire something
    /// once. Example: with tutState 2, SetState(2) returns false, and SetState(4) makes it 6 and
    /// returns true.
    /// </summary>
    public bool SetState(int flag)
    {
        var was = HasStateFlag(flag);

        tutState |= flag;

        return !was;
    }

    /// <summary>
    /// For each unlocked galaxy, plays its SubSubspaceFirstEnter conversation when that galaxy's
    /// SetState(4) returns true.
    /// </summary>
    public void NotifySubSubspaceVisit()
    {
        for (int i = 0; i < Game.Galaxies.Length; ++i)
        {
            Galaxy g = Game.Galaxies[i];
            if (!g.GetIsUnlocked()) continue;

            if (g.SetState(4))
            {
                CONV_Galaxy galCnv = GetGalaxyDlgData(g);

                BeginConversation(galCnv.SubSubspaceFirstEnter);
            }
        }
    }

    /// <summary>
    /// Priority: the gate-unlock line when the far gate is unlocked, the line exists and the
    /// galaxy's SetState(8) returns true. Otherwise, while State_DocTriggered is not set, the
    /// galaxy's first-visit line or the generic one, after which the flag is set. In every other
    /// case the generic visit line plays.
    /// </summary>
    public void NotifyGalaxyVisit(Galaxy galaxy)
    {
        if (galaxy == null)
        {
            Debug.LogError("No galaxy specified!");
            return;
        }

        CONV_Galaxy galaxyDlg = GetGalaxyDlgData(galaxy);

        if(galaxy.Fargate != null &&
            galaxy.Fargate.IsUnlocked &&
            galaxyDlg.GateUnlock_Space != null &&
            galaxy.SetState(8))
        {
            BeginConversation(galaxyDlg.GateUnlock_Space);
        }
        else if(!galaxy.HasStateFlag(Coordinator.State_DocTriggered))
        {
            if(galaxyDlg != null && galaxyDlg.FirstVisit != null) BeginConversation(galaxyDlg.FirstVisit);
            else BeginConversation(Dialog.CONV_GalaxyFirstVisit);
            galaxy.SetState(Coordinator.State_DocTriggered);
        }
        else
        {
            BeginConversation(Dialog.CONV_GalaxyVisit);
        }
    }

    public void NotifyPlanetVisit(Planet planet)
    {
        // Plays only after the tutorial finish step has been entered, and only for a planet whose
        // stats are not marked visited.
        if (HasPassed(TutorialFinishId) && !planet.Stats.Visited)
        {
            CONV_Planet data = GetPlanetDlgData(planet);
            BeginConversation(data.Visit, planet);
        }
    }

    public void NotifyShopEnter()
    {
        // Pushes the currency quip check to at least 300 s from now. Max keeps a later time that
        // is already scheduled.
        checkTuckerRichTime = Mathf.Max(
            checkTuckerRichTime, Time.time + 300f);

        if (Game.Galaxy == null)
        {
            Debug.LogError("No galaxy selected!");
            return;
        }

        CONV_Galaxy gdata = GetGalaxyDlgData(Game.CurrentGalaxyId);

        // Boss Intro
        if(gdata != null && 
            gdata.ShopFirstOpen != null &&
            Game.Galaxy.SetState(2))
        {
            BeginConversation(gdata.ShopFirstOpen);
        }
        else
        {
            // Futile Intro
            if (Game.HasState("Foreman") &&
                SetState(State_DocTriggered))
            {
                BeginConversation(Dialog.CONV_ShopEnterDoc);
            }
            else
            {
                // Generic line after a 0.8 s delay. The quitter ends it whenever the planet
                // upgrades tab is not active, and having a quitter also turns skipping off.
                BeginConversation(Dialog.CONV_ShopEnter, null,
                    () => { return !Game.GameUI.Planet.TAB_PlanetUpgrades.IsActive; }, 0.8f);
            }
        }
    }

    public void NotifyShopBuy(TechItem item)
    {
        if (Game.GameUI.Planet.IsActive) BeginConversation(Dialog.CONV_ShopBuy);
        // Buying stops any breadcrumb flashing.
        FlashButton(null);
    }

    public void NotifyShopExit()
    {
        // Without a galaxy it returns before the state mask is touched.
        if(Game.Galaxy == null)
        {
            Debug.LogError("No galaxy selected!");
            return;
        }

        CONV_Galaxy gdata = GetGalaxyDlgData(Game.CurrentGalaxyId);

        if (gdata != null && 
            gdata.ShopFirstClose != null &&
            !Game.Galaxy.HasStateFlag(4))
        {
            BeginConversation(gdata.ShopFirstClose);
        }
        else
        {
            BeginConversation(Dialog.CONV_ShopExit);
        }
        // Bit 4 (bit 2 marks the first open) is set after the check, so ShopFirstClose plays only on the first exit.
        Game.Galaxy.StateMask |= 4;
    }

    public void NotifyCollectCore(SPlanetCore core)
    {
        Galaxy galaxy = Game.Galaxy;
        CONV_Galaxy galaxyDlg = GetGalaxyDlgData(galaxy);

        int findCount = -1;

        if(galaxyDlg != null)
        {
            // CollectCore_Index picks the line. Index uses the core's position in the galaxy's
            // core array; Collection uses the collected count minus one. Example: Collection with
            // 3 cores collected gives CollectCore[2] if the array has at least 3 entries, and the
            // generic line otherwise.
            findCount = galaxyDlg.CollectCore_Index == Conversation.IndexTypes.Index ? ArrayExt.IndexOf(galaxy.PlanetCores, core) :
                galaxyDlg.CollectCore_Index == Conversation.IndexTypes.Collection ? galaxy.GetCoreCollectCount() - 1 : 
                -1;
        }

        if (findCount >= 0 && findCount < galaxyDlg.CollectCore.Length)
        {
            BeginConversation(galaxyDlg.CollectCore[findCount], core);
        }
        else
        {
            BeginConversation(Dialog.CONV_CollectCore, core);
        }

    }

    public void NotifyRevealed(World world, PointH pnt, Map.Cell newCell)
    {
        Planet planet = world != null ? world.Planet : Game.Planet;
        // The stone and steel lines each play once, and only after galaxy 1 (stone) or galaxy 2
        // (steel) has State_DocTriggered.
        if (newCell == CellType.Stone)
        {
            if (!HasStateFlag(Coordinator.State_SeeStone))
            {
                if (!Game.GetGalaxy(1).HasStateFlag(Coordinator.State_DocTriggered))
                    return;

                if (SetState(Coordinator.State_SeeStone))
                {
                    BeginConversation(Dialog.CONV_StoneSeen, pnt);
                }
            }
        }
        else if (newCell == CellType.Steel)
        {
            if (!HasStateFlag(Coordinator.State_SeeSteel))
            {
                if (!Game.GetGalaxy(2).HasStateFlag(Coordinator.State_DocTriggered))
                    return;

                if (SetState(Coordinator.State_SeeSteel))
                {
                    BeginConversation(Dialog.CONV_SteelSeen, pnt);
                }
            }
        }
        else if(newCell == CellType.EGray)
        {
            // The enemy-cell lines play once each, while planet 1 of galaxy 0 reports
            // IsUnlockable.
            if(Game.Galaxies[0].Planets[1].IsUnlockable && SetState(State_EnemyZFlint))
            {
                BeginConversation(Dialog.CONV_EZombieSeenWithFlint, pnt);
            }
        }
        else if (newCell == CellType.ETile && Game.Galaxies[0].Planets[1].IsUnlockable && SetState(Coordinator.State_EnemyRFlint))
        {
            BeginConversation(Dialog.CONV_ERobotSeenWithFlint, pnt);
        }
    }

    public void NotifyCollectableFound(ECollectable collectable)
    {
        Planet planet = collectable != null && collectable.World != null ? collectable.World.Planet : null;

        // Uses the collectable's own planet when it has a world, and the current planet otherwise.
        CONV_Planet planetData = planet != null ? GetPlanetDlgData(planet) : GetPlanetDlgData();
        BeginConversation(planetData.BonusFind, collectable);
    }

    public void NotifyAcornActivated(EAcorn acorn)
    {
        // The first-acorn line is only for a game with no prestige and no acorn activated yet.
        bool first = Game.Stats.PrestigeCount == 0 && Game.Stats.AcornsActivated.Total == 0;

        if(first)
        {
            BeginConversation(Dialog.CONV_AcornFirst, acorn);
        }
        else
        {
            BeginConversation(Dialog.CONV_AcornActivate, acorn);
        }
    }

    public bool NotifyRubbleCleared(PointH pnt, ERubble rubble)
    {
        // Valid dialog data
        CONV_Planet planetData = GetPlanetDlgData();
        // Returns false, starting nothing, when the planet data has no FirstRubble line, there is
        // no current planet, the cell is no longer rubble, or planet state 4 is enabled.
        if (planetData.FirstRubble == null) return false;

        Planet planet = Game.Planet;
        if (planet == null) return false;

        World world = rubble.World;
        if (world.GetCell(pnt) != CellType.Rubble) return false;

        if (planet.Stats.IsStateEnabled(4))
            return false;

        // Sets State_EnemyRFlint in the planet's ActiveMask before the conversation starts.
        planet.Stats.ActiveMask |= Coordinator.State_EnemyRFlint;
            
        // Do this before notifying death
        BeginConversation(planetData.FirstRubble, rubble);

        // True only if rubble.World is null once the conversation has been started.
        return rubble.World == null;
    }

    public void BeginLaboratoryInsufficientFunds(ResourceSet cost)
    {
        DCharacterVariant variant = DialogManager.GetCharacterVariant("Tucker", 0);
        // The cost appears in its string form. The speech goes straight to DialogManager and is
        // not placed on the conversation stack.
        string message = "If you get me " + cost + ", I can upgrade our lab for an even bigger bonus!";

        {
            DialogManager.BeginSpeech(variant, Dialog.DLG_LargeSpace, message, 0.4f);
        }
    }

    public void BeginLaboratoryFail(int level)
    {
        BeginConversation(Dialog.Laboratory_Failed);
    }

    /// <summary>
    /// Null is ignored. Otherwise the conversation runs as its own coroutine, so the caller
    /// continues at once.
    /// </summary>
    public void BeginConversation(Conversation conversation, object context = null, Func<bool> quitter = null, float delay = 0f)
    {
        if (conversation == null) return;
        StartCoroutine(_BeginConversation(conversation, context, quitter, delay));
    }

    /// <summary>
    /// With a quitter, skipping is off, and the quitter can end the optional delay or the
    /// conversation on any frame. Leaving the using disposes the instance, which unwinds it.
    /// </summary>
    private IEnumerator _BeginConversation(Conversation conversation, object context = null, Func<bool> quitter = null, float delay = 0f)
    {
        using (_ConversationInstance instance = new _ConversationInstance(this, conversation))
        {
            instance.Context = context;
            instance.AllowSkip = quitter == null;

            if(delay > 0f)
            using (Waiter waiter = new Waiter(delay))
            while ((quitter == null || !quitter()) &&
                waiter.IsWaiting()) yield return Wait;

            while ((quitter == null || !quitter()) && instance.IsWaiting()) yield return Wait;
        }
    }

    /// <summary>
    /// Disposes every stacked conversation from the top down. Dispose removes each from the stack,
    /// and walking backwards keeps the remaining indices valid.
    /// </summary>
    public void SkipConversation()
    {
        for(int i = _ConversationInstance.ActiveConvoStack.Count - 1; i >= 0; --i)
        {
            _ConversationInstance convo = _ConversationInstance.ActiveConvoStack[i];

            convo.Dispose();
        }
    }

    public void Prestige()
    {
        
    }

    /// <summary>
    /// One routine both reads and writes. With a null coordinator the same calls still run with
    /// fallback values (-1, null sets, 0). The order and the version gates must stay the same for
    /// save and load: tutorialId first, then the dialogue sets from version 3, the current loop's
    /// sets from version 12, and the state mask from version 4.
    /// </summary>
    public static void Serialize(Serializer serializer, Coordinator coordinator)
    {
        short tutorialId = coordinator != null ? coordinator.tutorialId : (short)-1;

        serializer.Serialize(ref tutorialId);

        if(coordinator != null) coordinator.tutorialId = tutorialId;

        // Version 3
        if (serializer.Version >= 3)
        {
            Serialize(serializer, coordinator != null ? coordinator.Dialog.CONV_Sets : null);
            Serialize(serializer, coordinator != null ? coordinator.Dialog.CONV_InlineSets : null);

            // Version 12
            if(serializer.Version >= 12)
            {
                // The loop comes from the current prestige count, so the loop sets must be in
                // place when the data is read.
                CONV_Loop loop = coordinator != null ? coordinator.GetLoopDlgData() : null;
                Serialize(serializer, loop != null ? loop.CONV_Sets : null);
                Serialize(serializer, loop != null ? loop.CONV_InlineSets : null);
            }
        }

        // Version 4
        if(serializer.Version >= 4)
        {
            int tutState = serializer.SerializeInline(coordinator != null ? coordinator.tutState : 0);

            if (coordinator != null) coordinator.tutState = tutState;
        }
    }

    /// <summary>
    /// The count is written as a single byte. On read, the stored count drives the loop, and null
    /// entries are passed when there is no array.
    /// </summary>
    private static void Serialize(Serializer serializer, ConversationSet[] sets)
    {
        int setsLength = sets != null ? sets.Length : 0;
        setsLength = serializer.SerializeInline((byte)setsLength);
        for (int i = 0; i < setsLength; ++i)
        {
            ConversationSet.Serialize(serializer, sets != null ? sets[i] : null);
        }
    }

    private static void Serialize(Serializer serializer, ConversationSetInline[] sets)
    {
        int setsLength = sets != null ? sets.Length : 0;
        setsLength = serializer.SerializeInline((byte)setsLength);
        for (int i = 0; i < setsLength; ++i)
        {
            ConversationSetInline.Serialize(serializer, sets != null ? sets[i] : null);
        }
    }

    /// <summary>
    /// Breadcrumb flashing. flashBreadcrumbs is a path of UI items, flashItem the deepest one
    /// pointed at so far, and flashTime when the next step is allowed. pointer and pressAnim keep
    /// one hand pointer and its animation across frames.
    /// </summary>
    public Material FlashMaterial;
    private MonoBehaviour[] flashBreadcrumbs;
    private int flashItem = 0;
    private float flashTime;

    private HandPointer pointer;
    private DoPressAnim pressAnim;

    /// <summary>
    /// Looks in the tools tab, then in the upgrades tab. On a hit it flashes the tab button, then
    /// the item.
    /// </summary>
    public void FlashTech(TechItem item)
    {
        // Could potentially run into flashing the button if the item is not found
        for(int i = 0; i < 2; ++i)
        {
            UITTech tech = (i == 0 ? UI.TAB_Tools : UI.TAB_Upgrades);

            UITechItem button = tech.GetItem(item);

            if (button == null) continue;

            FlashButton(tech.Button, button);
            return;
        }

        Debug.LogError("Unable to find tech " + item);
    }

    /// <summary>
    /// Starts a new path from now. FlashButton(null) passes a null array, which stops flashing, and
    /// Update then removes the hand.
    /// </summary>
    public void FlashButton(params MonoBehaviour[] items)
    {
        flashItem = -1;
        flashBreadcrumbs = items;
        flashTime = Time.time;
    }

    public void DelayFlash(float delay)
    {
        flashTime += delay;
    }

    /// <summary>
    /// Once flashTime has passed, finds the deepest active breadcrumb. Moving deeper points the
    /// hand at it and delays the next step 0.35 s, unless it is the first item. Example: path [tab,
    /// item] with only the tab active puts the hand on the tab; after the item becomes active and
    /// the delay passes, the hand moves to the item.
    /// </summary>
    public void Update()
    {
        if (flashBreadcrumbs != null)
        {
            int targetItem = -1;
            if (Time.time >= flashTime)
            {
                targetItem = flashBreadcrumbs.Length - 1; 
                while(targetItem >= 0)
                {
                    MonoBehaviour mo = flashBreadcrumbs[targetItem];
                    if (mo != null && mo.isActiveAndEnabled) break;
                    --targetItem;
                }
            }

            if(targetItem > flashItem)
            {
                flashItem = targetItem;
                flashTime = Time.time + (targetItem > 0 ? 0.35f : 0f);

                if (pointer == null) pointer = RequireHand().Item;

                // Stops the previous press before a new one starts on the same hand.
                if (pressAnim.Hand != null) pressAnim.Dispose();
                float rot = 0f;

                Component target = targetItem >= 0 && flashBreadcrumbs != null ? flashBreadcrumbs[targetItem] : null;

                if (target is UITechItem)
                {
                    RectTransform newTarget = ((UITechItem)target).RECT_Pointer;
                    target = newTarget;

                    // A tech item is pointed at through its pointer rect, and the hand is turned
                    // to the angle of that rect's up vector measured from world up, in degrees.
                    rot = Mathf.Rad2Deg * Mathf.Atan2(-newTarget.up.x, newTarget.up.y);
                }

                pressAnim = new DoPressAnim(pointer, target);
                pressAnim.SetRotation(rot);
            }

            // Stop pressing anim
            if (pressAnim.Hand != null && (Time.time - flashTime) > 3f)
            {
                pressAnim.Dispose();
            }

            GUIManagerMC man = (GUIManagerMC)Game.GameUI.Manager;
            GUISubManager subMan = man != null ? man.DialogManager : null;

            // Flashing ends 10 s after the last step, or as soon as the GUI dialog manager has an
            // active dialog.
            if (Time.time - flashTime > 10f ||
                (subMan != null && subMan.Active != null)) FlashButton(null);
        }
        else
        {
            // With no path the animation stops and the hand object is destroyed.
            if (pressAnim.Hand != null) pressAnim.Dispose();
            if (pointer != null) UnityEngine.Object.Destroy(pointer.gameObject);
        }


        // TUCKER FIND TECHNOLOGY
        if (tuckerRichQuip == null)
        {
            // The first Update schedules the first check 1500 s of game time later.
            if (checkTuckerRichTime == 0f) { checkTuckerRichTime = Time.time + 1500; }
            if(Time.time > checkTuckerRichTime)
            {
                // Check for strong currency and resource press
                bool canSpeak = false;

                // Speaks only with more than 10 planet cores, a currentBusyId at or below 0, and
                // any currency-priced tech whose current level is affordable.
                if(Game.PlanetCores > 10)
                { 
                    if(Scene.Busy.currentBusyId <= 0)
                    {
                        for(int i = 0; i < Game.TechnologyGlobal.Items.Length; ++i)
                        {
                            TechItem item = Game.TechnologyGlobal.Items[i];
                            TechItem.LevelData levelDat = item.GetLevelData();

                            if(levelDat.Cost.ResourceId == (int)ResourceType.Currency && Game.CanAfford(levelDat.Cost))
                            {
                                canSpeak = true;
                            }
                        }
                    }
                }

                if(canSpeak)
                {
                    // After the quip starts, the next check is 5280 s away; a failed check retries
                    // after 120 s.
                    tuckerRichQuip = new _ConversationInstance(this, Dialog.CONV_TuckerRich);
                    checkTuckerRichTime = Time.time + 5280f;
                }
                else
                {
                    checkTuckerRichTime = Time.time + 120f;
                }
            }
        }

        if(tuckerRichQuip != null)
        {
            // Update advances the quip one step per frame. While it runs the next check keeps
            // moving 5280 s out, and the quip is disposed once it finishes.
            if (!tuckerRichQuip.IsWaiting()) { tuckerRichQuip.Dispose(); tuckerRichQuip = null; }
            checkTuckerRichTime = Time.time + 5280f;
        }
    }

    /// <summary>
    /// The running currency quip, or null when none is playing.
    /// </summary>
    private _ConversationInstance tuckerRichQuip;
}
