/*
 * Runs the galaxy map page, where planets, the merchant and gates are picked and opened.
 * BeginAnimation stores an intro mode and optional targets before Activate runs. Activate fills
 * the planet list and positions the camera. NotifyContentActive then makes the opening selection
 * for that mode. Select drives the game's active planet, camera moves, sounds and which tab is
 * shown. Update writes bonus percentages into dynamic text each frame, and LateUpdate moves a ship
 * overlay between two planets during a subspace traversal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPlanet : UIGamePage {

    public enum IntroAnimations {
        Auto = 0,
        None,
        Coinage,
        TuckerShop,
        SubspaceTraversal,
        RevealFargate,
    }

    public UIPlanetItem ItemPrefab;
    public PlanetManager PlanetManager;

    public UIPlanetUpgrades TAB_PlanetUpgrades;

    public UIPlanetInfo TAB_PlanetInfo;

    public UIPlanetInfo TAB_PlanetUnvisited;

    public UIPlanetInfo TAB_Universe;

    public RectTransform TRANS_TraversalShip;
    /// <summary>
    /// Two entries for a traversal: origin at index 0 and destination at index 1. Set by
    /// BeginAnimation and cleared in OnDisable.
    /// </summary>
    private SolarEntity[] targetPlanets;
    /// <summary>
    /// The page that was active when this one opened, kept only if it is a UIWorld. If Deactivate
    /// does not lead back to a world, it hides this page.
    /// </summary>
    private UIWorld gameUI;

    public override Camera Camera => PlanetManager.Camera;

    public Button BTN_Universe;

    public Slider SLD_GalaxyComplete;

    public Color SelectedColor = Color.white;
    public Color UnselectedColor = Color.gray;


    /// <summary>
    /// Kept in step with Game.Planets by UIListItems.RefreshList on activation and on universe
    /// changes.
    /// </summary>
    private readonly List<UIPlanetItem> items = new List<UIPlanetItem>();

    public UIPlanet() : base() {

    }

    public void Awake() {
        base.Awake();
        // The planet scene starts hidden; NotifyContentActive switches it on and off with the page
        // content.
        PlanetManager.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the seconds since an unlocked planet changed state. For any non-planet or planet in
    /// another state it returns float.MaxValue, which drives every traversal lerp to 1.
    /// </summary>
    public float GetTimeSinceReveal(SolarEntity entity) {
        Planet planet = entity as Planet;

        if (planet != null && planet.Stats.PlanetState == PlanetStates.Unlocked) {
            float time = planet.Stats.TimeSinceStateChange;

            // When coming from game, get time since word load
            if (GameUI != null && GameUI.ZoomMode != ZoomMode.None && time < TimeSinceActivation + 1) {
                time = Mathf.Min(time, TimeSinceActivation - 1);
            }

            return time;
        }

        return float.MaxValue;
    }


    /// <summary>
    /// Every mode except SubspaceTraversal counts as a visit.
    /// </summary>
    public bool Intro_IsVisit() {
        return Intro_IsVisit(IntroAnimation);
    }


    public bool Intro_IsVisit(IntroAnimations anim) {
        return anim != IntroAnimations.SubspaceTraversal;
    }

    public bool Intro_IsMerchant() {
        return IntroAnimation == IntroAnimations.Coinage;
    }

    /// <summary>
    /// Call before activation: Activate and NotifyContentActive read the mode, and a traversal
    /// expects targets as {origin, destination}.
    /// </summary>
    public void BeginAnimation(IntroAnimations mode, SolarEntity[] targets = null) {
        this.IntroAnimation = mode;
        this.targetPlanets = targets;
    }

    /// <summary>
    /// Declared new, so it hides the inherited member of that name; code in this class reads and
    /// writes this field.
    /// </summary>
    public new IntroAnimations IntroAnimation;

    public override void Activate() {
        gameUI = Manager.LastActive as UIWorld;

        base.Activate();

        // Startup properties
        if (IntroAnimation == IntroAnimations.Auto && IntroAnimation == 0) {
            IntroAnimation = IntroAnimations.None;
        }

        // By default we're showing planet info, in the case it's from the world selector then override that
        if (Intro_IsVisit(IntroAnimation)) {
            // The info tab's manager is sent back while its object is inactive, then reactivated.
            GUITabManager panelInfo = TAB_PlanetInfo?.Manager;

            if (panelInfo != null) {
                TAB_PlanetInfo.Manager.gameObject.SetActive(false);
                TAB_PlanetInfo.Manager.SendBack();
                TAB_PlanetInfo.Manager.gameObject.SetActive(true);
            }
        }

        // Only a two-entry target array whose second entry is a Planet qualifies. That destination
        // is unlocked here, and its reveal time then drives the ship animation.
        if (IntroAnimation == IntroAnimations.SubspaceTraversal && targetPlanets != null && targetPlanets.Length == 2 && targetPlanets[1] is Planet planet) {
            planet.MarkUnlocked();
        }

        if (Intro_IsVisit(IntroAnimation)) {
            // Any exception is logged so the rest of activation still runs.
            try {
                Game.Coordinator.NotifyGalaxyVisit(Game.Galaxy);

            } catch (Exception e) {
                UnityEngine.Debug.LogError("Failed to notify galaxy visit: " + e);
            }
        }

        UIListItems.RefreshList(items, Game.Planets, ItemPrefab);

        if (Game.Planet != null) {
            focusItem = Game.Planet;
        }

        TRANS_TraversalShip.gameObject.SetActive(IntroAnimation == IntroAnimations.SubspaceTraversal);

        if (BTN_Universe != null) {
            // The universe button is shown only when the galaxy at index 1 is unlocked.
            BTN_Universe.gameObject.SetActive(Game.Galaxies[1].GetIsUnlocked());
        }

        if (SLD_GalaxyComplete != null) {
            SLD_GalaxyComplete.value = Game.Galaxy.GetCompletePercentage();
        }

        // Update camera when transitioning from game
        {
            // SetBestCamera runs with the planet scene and content forced active. The earlier
            // active states are restored afterwards, so NotifyContentActive still decides
            // visibility.
            bool managerActive = PlanetManager.gameObject.activeSelf;
            bool panelActive = Panel_Content.gameObject.activeSelf;

            Panel_Content.gameObject.SetActive(true);
            PlanetManager.gameObject.SetActive(true);
            PlanetManager.SetBestCamera();

            PlanetManager.gameObject.SetActive(managerActive);
            Panel_Content.gameObject.SetActive(panelActive);

            Scene.Instance.CameraManager.UpdateCamera();
        }
    }

    public override void Deactivate() {
        // Leaving with the merchant selected reselects the game planet, so the merchant camera is
        // popped first.
        if (selectedItem is SMerchant) {
            Select(Game.Planet);
        }

        // When heading into a world the page deactivates without being disabled. Otherwise the
        // remembered world UI is hidden before the normal deactivation.
        if (Manager.Active is UIWorld) {
            Deactivate_NoDisable();
        } else {
            if (gameUI != null) {
                gameUI.gameObject.SetActive(false);
            }

            base.Deactivate();
        }

        gameUI = null;
    }

    /// <summary>
    /// Clears the traversal targets, so a later activation without BeginAnimation does not reuse
    /// them.
    /// </summary>
    public new void OnDisable() {
        base.OnDisable();

        targetPlanets = null;
    }

    private static readonly List<Planet> _targetPlanetsLst = new List<Planet>();

    private UIPlanetItem GetPlanetItem(Planet planet) {
        for (int i = 0; i < items.Count; i++) {
            if (items[i].Planet == planet) {
                return items[i];
            }
        }

        return null;
    }

    public void Update() {
        base.Update();

        if (IsActive) {
            SolarEntity item = SelectedItem;
            Planet planet = item as Planet;

            World world = (planet != null ? Game.WorldManager.GetWorld(planet) : null);

            this.DynamicText.SetDynamic("GalaxyName", Game.Galaxy.Name);


            // Each dynamic text handle is created lazily and rebuilt whenever it reports it is no
            // longer valid.
            if (!gameDT.IsValid) gameDT = new DT_GameResource(DynamicText);
            if (!bonTapDT.IsValid) bonTapDT = new DT_Float(DynamicText.GetDynamic("TapBonus"));
            if (!bonIdleDT.IsValid) bonIdleDT = new DT_Float(DynamicText.GetDynamic("IdleBonus"));
            if (!bonIncDT.IsValid) bonIncDT = new DT_Float(DynamicText.GetDynamic("IncomeBonus"));

            gameDT.SetValues(DynamicText, Game);
            // Multipliers are shown as percent bonuses: a factor of 1.25 displays 25.
            bonTapDT.Set((Game.TechnologyGlobal.State.TapFactor - 1) * 100, false);
            bonIdleDT.Set((Game.TechnologyGlobal.State.IdleGrowFactor - 1) * 100, false);
            // The income bonus folds in the double-yield chance. Example: 1.2 × (1 + 0.1) − 1 =
            // 0.32, shown as 32.
            bonIncDT.Set((Game.TechnologyGlobal.State.MelonIncomeFactor * (1 + Game.TechnologyGlobal.State.FruitDoubleYieldChance) - 1) * 100, false);

            DynamicText.Push();
        }
    }
    private DT_GameResource gameDT;
    private DT_Float bonTapDT;
    private DT_Float bonIdleDT;
    private DT_Float bonIncDT;

    public void LateUpdate() {

        if (TRANS_TraversalShip.gameObject.activeSelf) {
            UpdateTraversalShip();
        }

    }

    /// <summary>
    /// Scale, heading and position are all derived from the destination planet's reveal age.
    /// </summary>
    private void UpdateTraversalShip() {
        if (targetPlanets == null) {
            return;
        }

        CameraManager cameras = Scene.Instance.CameraManager;
        Camera uiCamera = cameras.UICamera;
        Camera worldCamera = cameras.MainCamera;

        SolarEntity a = targetPlanets[0];
        SolarEntity b = targetPlanets[1];

        if (a == null || b == null)
            return;

        // Each planet's world position goes to the screen through the main camera and back through
        // the UI camera. This lines the overlay up with the planets on screen.
        Vector3 aUI =
            uiCamera.ScreenPointToRay(
                worldCamera.WorldToScreenPoint(
                    a.transform.position
                )
            ).ProjectTo(Vector3.forward, 0);
        Vector3 bUI =
            uiCamera.ScreenPointToRay(
                worldCamera.WorldToScreenPoint(
                    b.transform.position
                )
            ).ProjectTo(Vector3.forward, 0);

        float revealAge = GetTimeSinceReveal(b);

        float
            birthAge = 0.8f,
            travelStartAge = 1f,
            travelEndAge = 1f + 0.6f,
            flightAge = travelEndAge;

        float bubbleSize = 2;
        // InverseLerp clamps to 0..1. Example at revealAge 1.3: birth 1, depart (1.3 − 1) / 0.6 =
        // 0.5, travel 1.3 / 1.6 ≈ 0.81. The ship grows over the first 0.8 s, flies over 1.6 s and
        // shrinks during its last 0.6 s.
        float birthLerp = Mathf.InverseLerp(0, birthAge, revealAge);
        float departLerp = Mathf.InverseLerp(travelStartAge, travelEndAge, revealAge);
        float travelLerp = Mathf.InverseLerp(0, flightAge, revealAge);

        TRANS_TraversalShip.localScale =
            Vector3.one *
            Easing.BubbleEase(0, 1, bubbleSize / 2, bubbleSize, birthLerp) *
            Easing.PowerIn(1, 0, 3, departLerp);

        // Forward stays on the Z axis and the up axis points from origin to destination, so the
        // ship turns only within the screen plane.
        TRANS_TraversalShip.rotation = Quaternion.LookRotation(Vector3.forward, bUI - aUI);
        TRANS_TraversalShip.transform.position = Vector3.Lerp(aUI, bUI, travelLerp);

    }

    public void NotifyUniverseActiveChanged(int oldId, int universeId) {
        DeselectAll();

        if (GameUI != null) {
            UIListItems.RefreshList(items, Game.Planets, ItemPrefab);
        }
    }

    public void DeselectAll() {
        Select(null, true);
    }

    public override void Select(SolarEntity item, bool soft = false) {
        if (!IsActive) {
            // Dont select if not active
            return;
        }

        // A second non-soft tap on the same item within 0.5 s acts as a confirm. A planet
        // launches, a gate opens the universe, and the merchant does nothing more.
        if (!soft && SelectedItem == item && TimeSinceSelect < 0.5f) {
            // Second time tap on the active item
            if (SelectedItem is Planet) {
                Launch();
            } else if (SelectedItem is SFarGate || SelectedItem is SEntryGate) {
                ToUniverse();
            }
            return;
        }

        // Compared before base.Select changes selectedItem. Exit effects below apply to the old
        // selection, and enter effects after base.Select apply to the new one.
        bool changedSelection = selectedItem != item;

        {
            // Update the game planet when not a merchant is selected
            Planet targetPlanet = item as Planet;

            // Any other selection that is not a planet, including null, clears the active planet.
            if (Game.Planet != targetPlanet && !(item is SMerchant))
                Game.SetActivePlanet(targetPlanet);
        }


        if (changedSelection) {
            if (selectedItem is SMerchant) {
                // Leave merchant payload
                Scene.Instance.AudioManager.TuckerExit.PlayOrNull();

                Scene.Instance.CameraManager.PopCamera(((SMerchant) selectedItem).FocusCamera, duration: 0.75f);

            } else if (selectedItem is Planet) {
                if (!soft)
                    Scene.Instance.AudioManager.PlanetDeselect.PlayOrNull();

            } else if (selectedItem is SFarGate || selectedItem is SEntryGate) {
                if (!soft)
                    Scene.Instance.AudioManager.FarGateDeselect.PlayOrNull();
            }
        }

        base.Select(item, soft);

        if (changedSelection) {
            // Apply camera and selection sfx
            if (selectedItem is SMerchant) {
                // Just after opening from a zoomed game view, the merchant camera move is
                // stretched. Example: 0.4 s after activation gives max(2.5 − 0.4, 0.5) = 2.1 s;
                // otherwise it takes 0.5 s.
                Scene.Instance.CameraManager.PushCamera(((SMerchant) selectedItem).FocusCamera, delay: 0f, duration: TimeSinceActivation < 1 && GameUI.ZoomMode != ZoomMode.None ? Mathf.Max(2.5f - TimeSinceActivation, 0.5f) : 0.5f);

                if (!soft)
                    Scene.Instance.AudioManager.TuckerEnter.PlayOrNull();

            } else if (selectedItem is Planet) {
                if (!soft)
                    Scene.Instance.AudioManager.PlanetSelect.PlayOrNull();

            } else if (selectedItem is SFarGate || selectedItem is SEntryGate) {
                if (!soft)
                    Scene.Instance.AudioManager.FarGateSelect.PlayOrNull();

            }
        }

        if (item is Planet) {
            // Game.Planet already equals the selected planet here. Its Visited flag picks the info
            // tab or the unvisited tab.
            UIPlanetInfo panel = Game.Planet.Stats.Visited ? TAB_PlanetInfo : TAB_PlanetUnvisited;
            if (changedSelection || !panel.IsActive) {
                panel.NavigateToSelf();
            }
        } else if (item is SMerchant) {
            if (!TAB_PlanetUpgrades.IsActive) {
                TAB_PlanetUpgrades.NavigateToSelf();
            }
        } else if (item is SFarGate || item is SEntryGate) {
            if (!TAB_Universe.IsActive) {
                TAB_Universe.NavigateToSelf();
            }

        } else {
            // Any other selection, including null, sends the upgrades tab's manager back.
            TAB_PlanetUpgrades.Manager.SendBack();
        }
    }
    public void Launch() {
        if (!IsActive) {
            return;
        }

        // Remembers the launched item, which SendBack later reselects when no planet is active.
        focusItem = SelectedItem;

        GameUI.NavigateToWorld();
    }
    public void ToUniverse() {
        if (!IsActive) {
            return;
        }

        GameUI.NavigateToGalaxy();
    }

    /// <summary>
    /// Only logs an error; nothing is harvested.
    /// </summary>
    public void Harvest() {
        UnityEngine.Debug.LogError("Harvesting no longer supported");
    }

    public override bool SendBack() {
        // With the merchant selected, back only deselects it and reports the back press as
        // handled.
        if (selectedItem is SMerchant) {
            Select(null, false);
            return true;
        }
        // Back leaves for the world of a planet: the one the view was opened from when none is selected.
        if (Game.Planet == null)
            Select(focusItem, true);

        return base.SendBack();
    }

    public override void NotifyContentActive(bool enable) {
        // The planet scene's visibility follows the page content.
        PlanetManager.gameObject.SetActive(enable);

        base.NotifyContentActive(enable);

        if (enable) {
            // Picks the opening selection for the intro mode. Auto never reaches here, because
            // Activate turns it into None.
            switch (IntroAnimation) {
                case IntroAnimations.None:
                    // Select world
                    Select(Game.Planet, true);
                    break;

                case IntroAnimations.SubspaceTraversal:
                    // Select nothing
                    DeselectAll();
                    break;

                case IntroAnimations.RevealFargate:
                    // Select fargate
                    Select(Game.Galaxy.Fargate, true);
                    break;

                case IntroAnimations.Coinage:
                    // Select nothing
                    DeselectAll();
                    break;

                case IntroAnimations.TuckerShop:
                    // Ensure active galaxy has merchant
                    if (Game.Galaxy.Merchant == null) {
                        for (int i = 0; i < Game.Galaxies.Length; i++) {
                            if (Game.Galaxies[i].Merchant != null) {
                                Game.SetActiveGalaxy(i);
                                break;
                            }
                        }
                    }
                    Select(Game.Galaxy.Merchant, true);
                    break;

                default:
                    DeselectAll();
                    break;
            }
        }
    }
}
