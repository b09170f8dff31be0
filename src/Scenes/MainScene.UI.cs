/*
 * Builds the whole canvas at run time: the root GUI manager with its scaler, the game UI and its
 * four pages, the menu and settings pages, the dialog boxes, the resource zoomers and the speech
 * templates. Each button is wired directly to a method on the view it belongs to. BuildUI fixes
 * the order of construction: the dialogs are built before the world pages, because each page looks
 * up the plant context menu among them. BuildDialogs also fills game.DialogBoxes. Small helpers
 * such as Btn, Label, Tab, Setting and Dialog each add one piece and its listener, and the static
 * fields set here are read afterwards by BuildCoordinator.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The canvas: the root page manager with UIGame and its pages (cinematic, world, greenhouse world,
/// planet view, galaxy view), their tabs, the menu pages, the dialog boxes, the zoomers and the
/// speech templates.
/// </summary>
public static partial class MainScene
{
	/// <summary>
	/// These fields are set here and read later by BuildCoordinator and BuildConversations.
	/// </summary>
	static Canvas canvas;
	static UIGame gameUI;
	static DialogManager speech;
	static DDialogTemplate dlgInline, dlgLargeWorld, dlgLargeSpace;
	static HandPointer hand;
	static DLG_CloudConflict dlgCloudConflict;
	/// <summary>
	/// These hold the World page's copies only; the greenhouse page's matching buttons are not
	/// stored.
	/// </summary>
	static Button btnHoeUpgrade, btnSeederUpgrade;
	static RectTransform panelTabs;
	static UICinematic cinematic;

	static void BuildUI()
	{
		GameObject root = Go("Canvas");
		root.AddComponent<RectTransform>();
		canvas = root.AddComponent<Canvas>();
		canvas.worldCamera = cameras.UICamera;
		// The scaler is added to the root and then handed to the GUI manager below.
		root.AddComponent<CanvasScaler>();

		GUIManagerMC ui = Ui<GUIManagerMC>("UI", root.transform);
		ui.Scaler = root.GetComponent<CanvasScaler>();

		gameUI = Ui<UIGame>("UIGame", ui.transform);
		game.GameUI = gameUI;
		ui.Entry = gameUI;

		// The Image and the InteractionStage share one object, which is found again below through
		// GetComponentInChildren.
		Ui<Image>("InteractionStage", gameUI.transform).gameObject.AddComponent<InteractionStage>();
		GUISubManager pages = Ui<GUISubManager>("Pages", gameUI.transform);

		cinematic = Ui<UICinematic>("Cinematic", pages.transform, false);
		cinematic.CinematicScene = BuildIntroCinematic();
		// The Begin button calls BeginGame on the cinematic page.
		cinematic.BTN_Begin = Btn("BTN_Begin", cinematic.transform, 0.3f, 0.4f, 0.7f, 0.5f, cinematic.BeginGame);

		// This must come before the world pages, because BuildWorldPage looks up
		// DLG_PlantContextMenu among the dialogs' children.
		DialogBoxManager dialogs = BuildDialogs(ui.transform);

		// Both world pages come from the same method, so each gets its own tabs, tech tiles and
		// GameActions.
		gameUI.World = BuildWorldPage("World", pages.transform, dialogs);
		gameUI.WorldGreenhouse = BuildWorldPage("WorldGreenhouse", pages.transform, dialogs);
		gameUI.Planet = BuildPlanetPage(pages.transform);
		gameUI.Galaxy = BuildGalaxyPage(pages.transform);
		pages.Entry = gameUI.World;
		// The planet view takes the back key itself: with the merchant's shop open it closes the shop (UIPlanet.SendBack).
		pages.SubManagers = new GUISubManager[] { gameUI.World.Tabs, gameUI.WorldGreenhouse.Tabs, gameUI.Galaxy.TAB_GalaxyInfo.Manager };

		InteractionStage stage = gameUI.GetComponentInChildren<InteractionStage>();
		// There is one interaction per page, in the order World, WorldGreenhouse, Planet, Galaxy.
		// The true argument lets the search include inactive objects.
		stage.Interactions = new Interaction[]
		{
			new Interaction { Behaviour = gameUI.World.GetComponentInChildren<GameActions>(true) },
			new Interaction { Behaviour = gameUI.WorldGreenhouse.GetComponentInChildren<GameActions>(true) },
			new Interaction { Behaviour = gameUI.Planet.GetComponentInChildren<SolarActions>(true) },
			new Interaction { Behaviour = gameUI.Galaxy.GetComponentInChildren<SolarActions>(true) },
		};

		Transform zoomers = Ui("Zoomers", gameUI.transform).transform;
		gameUI.CoreZoomer = Zoomer("CoreZoomer", zoomers);
		gameUI.CoreZoomerBunch = Zoomer("CoreZoomerBunch", zoomers);
		gameUI.MelonZoomerBunch = Zoomer("MelonZoomerBunch", zoomers);
		gameUI.PoopZoomer = Zoomer("PoopZoomer", zoomers);

		UIAchievementsStack achievements = Ui<UIAchievementsStack>("AchievementUI", gameUI.transform);
		// The bar prefab is a single object that carries both the bar component and an Image.
		achievements.BarPrefab = Ui<UIAchievementBar>("BarPrefab", achievements.transform, 0f, 0.85f, 1f, 1f, false);
		achievements.BarPrefab.gameObject.AddComponent<Image>();
		game.AchievementUI = achievements;

		hand = Ui<HandPointer>("Hand", gameUI.transform, 0.45f, 0.45f, 0.55f, 0.5f, false);
		// The hand image ignores raycasts, so taps pass through to whatever the hand points at.
		Ui<Image>("HandImage", hand.transform).raycastTarget = false;

		UIMenu menu = Ui<UIMenu>("Menu", ui.transform, false);
		ui.MenuPage = menu;
		UISettings settings = Ui<UISettings>("Settings", ui.transform, false);
		UIDevInfo devInfo = Ui<UIDevInfo>("DevInfo", ui.transform, false);
		// BuildMenu needs the settings page for its Settings button, and BuildSettings needs the
		// menu and the dev info page for its reset and dev-info buttons, so all three pages exist
		// before either call.
		BuildMenu(menu, settings);
		BuildSettings(settings, menu, devInfo);

		// The dialogs were created before the menu, settings and dev info pages. Moving them to
		// the last sibling makes Unity draw them over those pages.
		dialogs.transform.SetAsLastSibling();
		ui.DialogManager = dialogs;
		ui.SubManagers = new GUISubManager[] { dialogs, pages };

		// BuildSpeech sets speech and the three templates, which BuildCoordinator reads later.
		BuildSpeech(ui.transform);
	}

	static Sequence_IntroCinematic BuildIntroCinematic()
	{
		Sequence_IntroCinematic intro = Go<Sequence_IntroCinematic>("IntroCinematic", null, false);
		intro.Camera = ViewCamera("CinematicCamera", intro.transform, new Vector3(0f, 3f, -10f), 10f);
		return intro;
	}

	static Button Btn(string name, Transform parent, float x0, float y0, float x1, float y1, UnityAction onClick = null)
	{
		GameObject go = Ui(name, parent, x0, y0, x1, y1);
		Button button = go.AddComponent<Button>();
		// The Image added here is the button's target graphic, which callers cast back to Image
		// (BTN_Cloud, IMG_Cue and AdButton).
		button.targetGraphic = go.AddComponent<Image>();
		// With no onClick the button has no listener; BTN_BlastOff, BTN_Prestige and the
		// laboratory buttons get theirs afterwards.
		if (onClick != null)
			button.onClick.AddListener(onClick);
		return button;
	}

	/// <summary>A setting's row: a Toggle or Slider over the panel's width.</summary>
	static T Setting<T>(string name, Transform parent, int row) where T : Selectable
	{
		// Each row sits 0.1 lower than the one before. Row 0 spans 0.85–0.9 and row 1 spans
		// 0.75–0.8. Row 5, the last one used, spans 0.35–0.4, which leaves TXT_Username at
		// 0.25–0.3 just below it.
		return Ui<T>(name, parent, 0.1f, 0.85f - row * 0.1f, 0.9f, 0.9f - row * 0.1f);
	}

	/// <summary>
	/// The listener's type picks the overload: a float handler produces a Slider and a bool handler
	/// produces a Toggle. So the parameter type of each handler in BuildSettings decides which
	/// control its row becomes.
	/// </summary>
	static Slider Setting(string name, Transform parent, int row, UnityAction<float> changed)
	{
		Slider slider = Setting<Slider>(name, parent, row);
		slider.onValueChanged.AddListener(changed);
		return slider;
	}

	static Toggle Setting(string name, Transform parent, int row, UnityAction<bool> changed)
	{
		Toggle toggle = Setting<Toggle>(name, parent, row);
		toggle.onValueChanged.AddListener(changed);
		return toggle;
	}

	// The menu and the settings

	static void BuildMenu(UIMenu menu, UISettings settings)
	{
		Transform t = menu.transform;
		// The CanvasGroup is created here and handed to the menu.
		menu.Group = menu.gameObject.AddComponent<CanvasGroup>();
		// The signed-out button and the three signed-in buttons all use the same 0.8–0.85 strip.
		menu.GooglePlay_LoggedOut = new[] { (RectTransform)Btn("BTN_SignIn", t, 0.1f, 0.8f, 0.9f, 0.85f, menu.ShowGPGLogin).transform };
		menu.GooglePlay_LoggedIn = new[]
		{
			(RectTransform)Btn("BTN_SignOut", t, 0.1f, 0.8f, 0.35f, 0.85f, menu.GPGLogout).transform,
			(RectTransform)Btn("BTN_Achievements", t, 0.4f, 0.8f, 0.65f, 0.85f, menu.ShowAchievements).transform,
			(RectTransform)Btn("BTN_Leaderboards", t, 0.7f, 0.8f, 0.9f, 0.85f, menu.ShowLeaderboards).transform,
		};
		// Only the button's Image is kept, reached through the target graphic that Btn set.
		menu.BTN_Cloud = (Image)Btn("BTN_Cloud", t, 0.1f, 0.7f, 0.9f, 0.75f, menu.ShowCloudSave).targetGraphic;
		// Five link buttons divide the 0.55–0.6 strip into fifths.
		Btn("BTN_Facebook", t, 0f, 0.55f, 0.2f, 0.6f, menu.OpenFacebook);
		Btn("BTN_Twitter", t, 0.2f, 0.55f, 0.4f, 0.6f, menu.OpenTwitter);
		Btn("BTN_Review", t, 0.4f, 0.55f, 0.6f, 0.6f, menu.OpenReview);
		Btn("BTN_More", t, 0.6f, 0.55f, 0.8f, 0.6f, menu.OpenMore);
		Btn("BTN_SharkJump", t, 0.8f, 0.55f, 1f, 0.6f, menu.OpenSharkJump);
		// The Settings page opens through its own NavigateToSelf, in the same way that BTN_DevInfo
		// opens the dev info page.
		Btn("BTN_Settings", t, 0.1f, 0.4f, 0.9f, 0.45f, settings.NavigateToSelf);
		Btn("BTN_Minimise", t, 0.1f, 0.2f, 0.45f, 0.25f, menu.MinimiseOrQuit);
		Btn("BTN_Quit", t, 0.55f, 0.2f, 0.9f, 0.25f, menu.Quit);
	}

	static void BuildSettings(UISettings settings, UIMenu menu, UIDevInfo devInfo)
	{
		// All setting rows are placed inside this panel rather than directly on the settings page.
		settings.Panel = (RectTransform)Ui("Panel", settings.transform).transform;
		Transform t = settings.Panel;
		settings.SLD_MusicVolume = Setting("SLD_MusicVolume", t, 0, settings.MusicVolume_Changed);
		settings.SLD_SoundVolume = Setting("SLD_SoundVolume", t, 1, settings.SoundVolume_Changed);
		settings.TGL_ScreenShake = Setting("TGL_ScreenShake", t, 2, settings.ScreenShake_Changed);
		settings.TGL_BannerNotif = Setting("TGL_BannerNotif", t, 3, settings.Notifications_Changed);
		settings.TGL_BannerAds = Setting("TGL_BannerAds", t, 4, settings.BannerAds_Changed);
		settings.TGL_PowerSave = Setting("TGL_PowerSave", t, 5, settings.PowerSave_Changed);
		settings.TXT_Username = Ui<Text>("TXT_Username", t, 0.1f, 0.25f, 0.9f, 0.3f);
		// Reset is wired to the menu's RestartGame, which is why BuildSettings takes the menu as a
		// parameter.
		settings.BTN_Reset = Btn("BTN_Reset", t, 0.1f, 0.1f, 0.45f, 0.15f, menu.RestartGame);
		Btn("BTN_DevInfo", t, 0.55f, 0.1f, 0.9f, 0.15f, devInfo.NavigateToSelf);
	}

	static ResourceZoomer Zoomer(string name, Transform parent)
	{
		ResourceZoomer zoomer = Ui<ResourceZoomer>(name, parent);
		zoomer.VisualsPrefab = Ui("Visuals", zoomer.transform, false).transform;
		return zoomer;
	}

	// The world page, its HUD and tabs

	static UIWorld BuildWorldPage(string name, Transform parent, DialogBoxManager dialogs)
	{
		// name is both the page object's name and the value tested at the end to decide whether
		// this page's buttons go into the static fields.
		UIWorld page = Ui<UIWorld>(name, parent, false);
		Transform t = page.transform;
		page.WorldManager = worldManager;
		page.Panel_Content = (RectTransform)Ui("Panel_Content", t).transform;
		// Each page gets its own GameActions, and both point to the one shared
		// DLG_PlantContextMenu, which must already exist.
		Go<GameActions>("GameActions", t).PlantContext = dialogs.GetComponentInChildren<DLG_PlantContextMenu>(true);

		page.InfoTracker = Ui<UIInfoTracker>("InfoTracker", page.Panel_Content, 0f, 0.7f, 1f, 0.8f);
		page.AbilitiesBar = Ui<UIAbilities>("AbilitiesBar", page.Panel_Content, 0.8f, 0.3f, 1f, 0.7f);
		page.AbilitiesBar.AbilityPrefab = AbilityItem(page.AbilitiesBar.transform);
		page.BTN_BlastOff = Btn("BTN_BlastOff", page.Panel_Content, 0.8f, 0.85f, 1f, 0.95f);
		page.BTN_BlastOff.onClick.AddListener(page.BlastOff);
		page.PlanetPivot = (RectTransform)Ui("PlanetPivot", page.Panel_Content, 0f, 0.9f, 0.1f, 1f).transform;
		page.SLD_PoopMeter = Ui<Slider>("SLD_PoopMeter", page.Panel_Content, 0f, 0.8f, 0.3f, 0.85f);
		page.SLD_PoopMeter.gameObject.AddComponent<Image>();
		// The meter object also carries a Button, and its lambda reads the static game field only
		// at click time.
		page.SLD_PoopMeter.gameObject.AddComponent<Button>().onClick.AddListener(() => game.InvokePoop());
		Text resources = Ui<Text>("TXT_Resources", page.Panel_Content, 0.1f, 0.95f, 0.8f, 1f);
		resources.text = "Melons {{R1}}  Cores {{R2}}";
		resources.raycastTarget = false;
		// TXT_Resources is registered as the page's only dynamic text.
		page.DynamicText.Items = new Text[] { resources };
		Image overlay = Ui<Image>("Overlay_Blastoff", t);
		overlay.raycastTarget = false;
		// The overlay image ignores raycasts, so it never blocks taps on the page beneath it.
		page.Overlay_Blastoff = overlay.gameObject.AddComponent<ColourStack>();

		// The tab buttons sit in a bar at the bottom; the tabs open above it.
		RectTransform bar = (RectTransform)Ui("PANEL_Tabs", page.Panel_Content, 0f, 0f, 1f, 0.08f).transform;
		// The tab pages fill 0.08–0.6, directly above the bar, which takes 0–0.08.
		GUITabManager tabs = Tabs("Tabs", t, 0f, 0.08f, 1f, 0.6f);
		page.Tabs = tabs;

		// This tab uses fixed tiles: each FixedTechItem call places one more tile below the
		// previous one, in call order.
		UITTech tools = Tab<UITTech>("TAB_Tools", tabs, bar, 0);
		tools.AutoRefreshListMask = 0;
		// Only the hoe and seeder buttons are kept; they become the coordinator's upgrade buttons
		// when this is the World page.
		Button hoeButton = FixedTechItem(tools, hoe);
		Button seederButton = FixedTechItem(tools, seeder);
		// GlobalTech finds these by child name under the global technology object.
		FixedTechItem(tools, GlobalTech("Pick"));
		FixedTechItem(tools, GlobalTech("Blow Torch"));
		FixedTechItem(tools, groBot);
		FixedTechItem(tools, GlobalTech("GroBotDuration"));
		page.TAB_Tools = tools;

		UITTech upgradesTab = Tab<UITTechWorld>("TAB_Upgrades", tabs, bar, 1);
		upgradesTab.AutoRefreshListMask = 2;
		// The upgrades tab generates its tiles from a prefab inside a full-size list instead of
		// using fixed tiles.
		upgradesTab.ItemPrefab = TechItemPrefab(upgradesTab, List(upgradesTab.transform, 0f, 0f, 1f, 1f), false);
		page.TAB_Upgrades = upgradesTab;

		UITAbilities abilities = Tab<UITAbilities>("TAB_Abilities", tabs, bar, 2);
		abilities.AbilityPrefab = AbilityItem(abilities.transform);
		page.TAB_Abilities = abilities;

		UITStats stats = Tab<UITStats>("TAB_Statistics", tabs, bar, 3);
		// The achievement, bonus-galaxy and bonus prefabs each point back at the stats tab, and
		// the bonus prefab is nested inside the bonus-galaxy prefab.
		stats.AchievementPrefab = Ui<UIAchievement>("AchievementPrefab", stats.transform, 0f, 0.8f, 0.2f, 1f);
		stats.AchievementPrefab.StatsUI = stats;
		stats.AchievementPrefab.gameObject.AddComponent<Image>();
		stats.AchievementPrefab.gameObject.AddComponent<Button>().onClick.AddListener(stats.AchievementPrefab.Select);
		stats.BTN_LeaderboardPrestige = Btn("BTN_LeaderboardPrestige", stats.transform, 0.6f, 0.5f, 1f, 0.6f, stats.ShowLeaderboardPrestige);
		stats.BonusGalaxyPrefab = Ui<UIBonusGalaxy>("BonusGalaxyPrefab", stats.transform, 0f, 0f, 1f, 0.2f);
		stats.BonusGalaxyPrefab.StatsUI = stats;
		stats.BonusGalaxyPrefab.BonusPrefab = Ui<UIBonus>("BonusPrefab", stats.BonusGalaxyPrefab.transform, 0f, 0f, 0.2f, 1f);
		stats.BonusGalaxyPrefab.BonusPrefab.StatsUI = stats;
		Text totals = Ui<Text>("TXT_Totals", stats.transform, 0f, 0.6f, 1f, 0.8f);
		totals.text = "Taps {{STaps}}  Plants {{SPlants}}  Planets {{SPlanets}}  Melons {{STotalSeed}}  Cores {{STotalPlanetC}}  Coins {{STotalCoins}}  Growth {{TotalGrowth}}  Kills {{TotalKills}}  Loop {{LoopCount}}";
		totals.raycastTarget = false;
		stats.DynamicText = new DynamicTextSet { Items = new[] { totals } };
		page.TAB_Statistics = stats;

		UITTechOffers store = Tab<UITTechOffers>("TAB_Store", tabs, bar, 4);
		store.AutoRefreshListMask = 16;
		// The offers placed by hand; the store's technology (global) hands them on to the offers technology.
		foreach (TechItem offer in game.TechnologyOffers.GetComponentsInChildren<TechItem>())
			FixedTechItem(store, offer);
		// The two ad buttons split one row into halves, starting at x 0 and 0.5.
		store.Buttons = new[] { AdButton("BTN_AdBonus", store, 0f, store.InvokeAdBonus, "+{{InstantBonus}} melons  {{AdCue}}"), AdButton("BTN_AdDouble", store, 0.5f, store.InvokeAdDouble, "Double income {{DTime}}") };
		store.RT_DailyCore = (RectTransform)Ui("RT_DailyCore", store.transform, 0f, 0.25f, 1f, 0.3f).transform;
		Text dailyCores = Label("TXT_DailyCores", store.RT_DailyCore, 0f, 0f, 1f, 1f, "Daily cores {{DailyCores}}, next in {{DailyCoreTimer}}");
		// The store's dynamic text covers the two ad labels made by AdButton plus the daily-core
		// label.
		store.DynamicText = new DynamicTextSet { Items = new[] { store.Buttons[0].Texts[0], store.Buttons[1].Texts[0], dailyCores } };
		// The store's generated list uses only the 0–0.3 range rather than the full tab.
		store.ItemPrefab = TechItemPrefab(store, List(store.transform, 0f, 0f, 1f, 0.3f), false);
		store.DoubleAbility = doubleAbility;
		page.TAB_Store = store;

		// This order matches the index each tab's button received, 0 to 4.
		tabs.Tabs = new UITab[] { tools, upgradesTab, abilities, stats, store };

		// Only the World page's hoe button, seeder button and tab bar go into the static fields;
		// for WorldGreenhouse they are discarded.
		if (name == "World")
		{
			btnHoeUpgrade = hoeButton;
			btnSeederUpgrade = seederButton;
			panelTabs = bar;
		}
		return page;
	}

	static TechItem GlobalTech(string name)
	{
		// Transform.Find looks for a direct child with exactly this name. If none exists, it
		// returns null and the GetComponent call throws a NullReferenceException.
		return game.TechnologyGlobal.transform.Find(name).GetComponent<TechItem>();
	}

	/// <summary>A tab manager with no entry page: going back closes the open tab.</summary>
	static GUITabManager Tabs(string name, Transform parent, float x0, float y0, float x1, float y1)
	{
		GUITabManager tabs = Ui<GUITabManager>(name, parent, x0, y0, x1, y1);
		tabs.BackAction = GUIManager.BackActions.Entry;
		return tabs;
	}

	/// <summary>A tab page inside its manager, with its button in the bar.</summary>
	static T Tab<T>(string name, GUITabManager tabs, RectTransform bar, int index) where T : UITab
	{
		T tab = Ui<T>(name, tabs.transform, false);
		// Each tab button takes a fifth of the bar, so index 2 spans 0.4–0.6. name.Substring(4)
		// drops the TAB_ prefix, turning TAB_Tools into BTN_Tools; a name shorter than four
		// characters would throw.
		tab.Button = Btn("BTN_" + name.Substring(4), bar, index * 0.2f, 0f, index * 0.2f + 0.2f, 1f);
		tab.Button.onClick.AddListener(tab.ToggleSelf);
		return tab;
	}

	static Button FixedTechItem(UITTech tab, TechItem item)
	{
		// n counts the tiles already in the tab, inactive ones included, so each new tile goes
		// 0.15 lower. The first spans 0.85–1, and the sixth (n = 5) spans 0.1–0.25.
		int n = tab.GetComponentsInChildren<UITechItem>(true).Length;
		// The tile object takes the tech item's own name.
		UITechItem ui = Ui<UITechItem>(item.name, tab.transform, 0f, 0.85f - n * 0.15f, 1f, 1f - n * 0.15f);
		ui.Item = item;
		ui.TechUI = tab;
		ui.Charges.Prefab = Ui<Image>("Charge", ui.transform, 0f, 0f, 0.1f, 0.2f).transform;
		ui.gameObject.AddComponent<Image>();
		Button button = ui.gameObject.AddComponent<Button>();
		// Fixed tiles always call Purchase on a tap.
		button.onClick.AddListener(ui.Purchase);
		TechItemText(ui);
		return button;
	}

	/// <summary>The list a tab generates: its tiles stacked top down.</summary>
	static Transform List(Transform parent, float x0, float y0, float x1, float y1)
	{
		return Ui<UIVerticalLayoutEased>("List", parent, x0, y0, x1, y1).transform;
	}

	/// <summary>The list's tile: a tap buys its item, or selects it for the tab's buy button.</summary>
	static UITechItem TechItemPrefab(UITTech tab, Transform list, bool select)
	{
		UITechItem prefab = Ui<UITechItem>("Prefab", list, 0f, 0.5f, 1f, 0.5f, false);
		prefab.TechUI = tab;
		prefab.Charges.Prefab = Ui<Image>("Charge", prefab.transform, 0f, 0f, 0.1f, 0.2f).transform;
		prefab.gameObject.AddComponent<Image>();
		// The select flag picks the listener. Only the planet shop passes true, so its tiles call
		// Select, while the world upgrade and store tiles call Purchase.
		prefab.gameObject.AddComponent<Button>().onClick.AddListener(select ? prefab.Select : prefab.Purchase);
		TechItemText(prefab);
		return prefab;
	}

	/// <summary>A tile's text (its level's name, price and level) and its help button.</summary>
	static void TechItemText(UITechItem ui)
	{
		ui.DynamicText = new DynamicTextSet { Items = new[] { Label("TXT_Item", ui.transform, 0.1f, 0f, 0.9f, 1f, "{{Title}}  {{CostOrMAX}}  Level {{Level}}") } };
		Btn("BTN_Help", ui.transform, 0.9f, 0f, 1f, 1f, ui.ShowHelp);
	}

	/// <summary>A text a view fills in (its {{placeholders}}); taps pass through it.</summary>
	static Text Label(string name, Transform parent, float x0, float y0, float x1, float y1, string text)
	{
		Text label = Ui<Text>(name, parent, x0, y0, x1, y1);
		label.text = text;
		label.raycastTarget = false;
		return label;
	}

	static UITTechOffers.ItemButton AdButton(string name, UITTechOffers store, float x, UnityAction onClick, string text)
	{
		// x is the left edge and each button is 0.5 wide, so buttons at x = 0 and x = 0.5 fill the
		// row.
		Button button = Btn(name, store.transform, x, 0.3f, x + 0.5f, 0.4f, onClick);
		// Substring(4) drops the BTN_ prefix, so BTN_AdBonus gets the label TXT_AdBonus. That
		// label is the only entry in Texts, which is why the store reads Texts[0].
		return new UITTechOffers.ItemButton { Background = (Image)button.targetGraphic, Texts = new[] { Label("TXT_" + name.Substring(4), button.transform, 0f, 0f, 1f, 1f, text) } };
	}

	static UIAbilityItem AbilityItem(Transform parent)
	{
		// Both the abilities bar and the abilities tab call this method, so each gets its own
		// prefab.
		UIAbilityItem prefab = Ui<UIAbilityItem>("Prefab", parent, 0f, 0.8f, 1f, 1f, false);
		prefab.gameObject.AddComponent<Image>();
		Transform t = prefab.transform;
		// The locked and unlocked groups cover the same 0–0.75 area, next to the ad button and the
		// help button.
		prefab.TRANS_Locked = (RectTransform)Ui("TRANS_Locked", t, 0f, 0f, 0.75f, 1f).transform;
		Btn("BTN_Unlock", prefab.TRANS_Locked, 0f, 0f, 1f, 1f, prefab.BeginUnlock);
		prefab.TRANS_Unlocked = (RectTransform)Ui("TRANS_Unlocked", t, 0f, 0f, 0.75f, 1f).transform;
		Btn("BTN_Invoke", prefab.TRANS_Unlocked, 0f, 0f, 0.33f, 1f, prefab.Invoke);
		Btn("BTN_UpgradePower", prefab.TRANS_Unlocked, 0.33f, 0f, 0.66f, 1f, prefab.BeginUpgradePower);
		Btn("BTN_UpgradeDuration", prefab.TRANS_Unlocked, 0.66f, 0f, 1f, 1f, prefab.BeginUpgradeDuration);
		prefab.TRANS_AdAvailable = (RectTransform)Btn("BTN_WatchAd", t, 0.75f, 0f, 0.9f, 1f, prefab.WatchAd).transform;
		Btn("BTN_Help", t, 0.9f, 0f, 1f, 1f, prefab.ShowHelp);
		return prefab;
	}

	// The planet view and the galaxy view

	static UIPlanet BuildPlanetPage(Transform parent)
	{
		UIPlanet page = Ui<UIPlanet>("Planet", parent, false);
		Transform t = page.transform;
		page.PlanetManager = planetManager;
		page.Panel_Content = (RectTransform)Ui("Panel_Content", t).transform;
		// SolarActions is added but not stored; BuildUI finds it again for the interaction stage.
		Go<SolarActions>("SolarActions", t);
		page.ItemPrefab = Ui<UIPlanetItem>("ItemPrefab", page.Panel_Content, 0f, 0.9f, 0.2f, 1f, false);
		page.ItemPrefab.PlanetUI = page;
		page.BTN_Universe = Btn("BTN_Universe", page.Panel_Content, 0.8f, 0.85f, 1f, 0.95f, page.ToUniverse);

		GUITabManager tabs = Tabs("PlanetTabs", t, 0f, 0f, 1f, 0.5f);
		// The merchant's shop is one tab of the planet view, and it holds its own nested tab
		// manager.
		UIPlanetUpgrades shop = Ui<UIPlanetUpgrades>("TAB_PlanetUpgrades", tabs.transform, false);
		shop.AutoRefreshListMask = 4;
		// The panel's backing takes the taps on it, so they don't reach the planet view and close the shop.
		shop.gameObject.AddComponent<Image>();
		RectTransform shopBar = (RectTransform)Ui("PANEL_ShopTabs", shop.transform, 0f, 0f, 1f, 0.1f).transform;
		GUITabManager shopTabs = Tabs("ShopTabs", shop.transform, 0f, 0.1f, 1f, 1f);
		shop.TAB_Upgrades = Tab<UITab>("TAB_Upgrades", shopTabs, shopBar, 0);
		// Unlike the other tab managers built with Tabs, this inner one is given an entry page.
		shopTabs.Entry = shop.TAB_Upgrades;
		// The merchant's wares: a tap selects one (the shop starts on the first), the buy button buys it.
		shop.AllowUnselect = false;
		shop.ItemPrefab = TechItemPrefab(shop, List(shop.TAB_Upgrades.transform, 0f, 0.2f, 1f, 1f), true);
		Btn("BTN_Buy", shop.TAB_Upgrades.transform, 0.3f, 0f, 0.7f, 0.2f, shop.BuySelected);
		Text selected = Label("TXT_Selected", shop.TAB_Upgrades.transform, 0f, 0f, 0.3f, 0.2f, "{{ItemName}}: {{ItemDescription}}  Cost {{ItemCost}}  GroBots {{GrobotStock}}, battery {{GrobotBattery}}");
		shop.DynamicText = new DynamicTextSet { Items = new[] { selected } };
		shop.TAB_Laboratory = Tab<UITLaboratory>("TAB_Laboratory", shopTabs, shopBar, 1);
		shop.TAB_Laboratory.ParentPage = shop;
		// Three research buttons split the bottom row into thirds.
		shop.TAB_Laboratory.UpgradeButtons = new[] { Btn("BTN_Research0", shop.TAB_Laboratory.transform, 0f, 0f, 0.33f, 0.2f), Btn("BTN_Research1", shop.TAB_Laboratory.transform, 0.33f, 0f, 0.66f, 0.2f), Btn("BTN_Research2", shop.TAB_Laboratory.transform, 0.66f, 0f, 1f, 0.2f) };
		for (int i = 0; i < 3; i++)
		{
			// mode copies i because the lambda captures the variable itself. Capturing i directly
			// would make all three buttons see its final value, 3, and call Upgrade(3).
			int mode = i;
			shop.TAB_Laboratory.UpgradeButtons[i].onClick.AddListener(() => shop.TAB_Laboratory.Upgrade(mode));
		}
		Btn("BTN_LevelUp", shop.TAB_Laboratory.transform, 0f, 0.2f, 0.33f, 0.3f).onClick.AddListener(shop.TAB_Laboratory.LevelUp);
		shop.TAB_Laboratory.BTN_Leaderboard = Btn("BTN_Leaderboard", shop.TAB_Laboratory.transform, 0.66f, 0.2f, 1f, 0.3f, shop.TAB_Laboratory.ShowLeaderboard);
		// Three slots, each null at this point.
		shop.TAB_Laboratory.TXT_Buttons = new Text[3];
		shopTabs.Tabs = new UITab[] { shop.TAB_Upgrades, shop.TAB_Laboratory };
		page.TAB_PlanetUpgrades = shop;

		// The info and unvisited tabs both launch. The universe tab passes null, so PlanetInfo
		// gives it no launch button.
		page.TAB_PlanetInfo = PlanetInfo("TAB_PlanetInfo", tabs.transform, page.Launch);
		page.TAB_PlanetUnvisited = PlanetInfo("TAB_PlanetUnvisited", tabs.transform, page.Launch);
		page.TAB_Universe = PlanetInfo("TAB_Universe", tabs.transform, null);
		page.TAB_Universe.FallbackToActiveGalaxy = true;
		// The shop is listed first among the planet view's tabs.
		tabs.Tabs = new UITab[] { shop, page.TAB_PlanetInfo, page.TAB_PlanetUnvisited, page.TAB_Universe };
		return page;
	}

	static UIGalaxy BuildGalaxyPage(Transform parent)
	{
		UIGalaxy page = Ui<UIGalaxy>("Galaxy", parent, false);
		Transform t = page.transform;
		page.GalaxyManager = galaxyManager;
		page.Panel_Content = (RectTransform)Ui("Panel_Content", t).transform;
		Go<SolarActions>("SolarActions", t);

		page.BTN_Prestige = Btn("BTN_Prestige", page.Panel_Content, 0.75f, 0.65f, 0.95f, 0.75f);
		// The prestige button was made without a listener, and gets it here.
		page.BTN_Prestige.onClick.AddListener(page.Prestige);

		GUITabManager tabs = Tabs("GalaxyTabs", t, 0f, 0f, 1f, 0.5f);
		page.TAB_GalaxyInfo = PlanetInfo("TAB_GalaxyInfo", tabs.transform, page.Launch);
		// The greenhouse tab is not built by PlanetInfo, and its launch button calls
		// LaunchToGreenhouse instead of Launch.
		page.TAB_Greenhouse = Ui<UIGreenhouseInfo>("TAB_Greenhouse", tabs.transform, false);
		Btn("BTN_Launch", page.TAB_Greenhouse.transform, 0.6f, 0f, 1f, 0.2f, page.LaunchToGreenhouse);
		tabs.Tabs = new UITab[] { page.TAB_GalaxyInfo, page.TAB_Greenhouse };
		return page;
	}

	/// <summary>The info tab with its bonus (grape) and gate icons; a tap on a gate icon reveals the planet behind it.</summary>
	static UIPlanetInfo PlanetInfo(string name, Transform parent, UnityAction launch)
	{
		UIPlanetInfo info = Ui<UIPlanetInfo>(name, parent, false);
		// Grape and Gate are both GrapeData, each holding a single image.
		info.Grape = new UIPlanetInfo.GrapeData { IMG_Prefab = Ui<Image>("IMG_Grape", info.transform, 0f, 0.8f, 0.1f, 0.9f) };
		Image gate = Ui<Image>("IMG_Gate", info.transform, 0f, 0.6f, 0.2f, 0.75f);
		// RevealGate is an extension method on Image, so gate.RevealGate creates a delegate bound
		// to this gate image.
		gate.gameObject.AddComponent<Button>().onClick.AddListener(gate.RevealGate);
		info.Gate = new UIPlanetInfo.GrapeData { IMG_Prefab = gate };
		if (launch != null)
			Btn("BTN_Launch", info.transform, 0.6f, 0f, 1f, 0.2f, launch);
		return info;
	}

	/// <summary>A gate icon's click, bound to the icon so that each copy passes itself.</summary>
	static void RevealGate(this Image icon)
	{
		// GetComponentInParent searches the icon's own object first and then its ancestors, so the
		// icon must sit under a UIPlanetInfo.
		icon.GetComponentInParent<UIPlanetInfo>().ForceRevealPlanet(icon);
	}

	// Dialog boxes and speech

	static DialogBoxManager BuildDialogs(Transform parent)
	{
		DialogBoxManager dialogs = Ui<DialogBoxManager>("Dialogs", parent);
		// No entry page: hiding a dialog (going back) closes it.
		dialogs.BackAction = GUIManager.BackActions.Entry;
		Transform t = dialogs.transform;
		// The boxes collected here go into game.DialogBoxes, from which BuildCoordinator later
		// takes the generic message.
		Game.DialogBoxPrefabs boxes = new Game.DialogBoxPrefabs();
		boxes.DLG_GenericMessage = Dialog<DLG_MessageBox>("DLG_GenericMessage", t);
		boxes.DLG_GenericMessageImg = Dialog<DLG_MessageBox>("DLG_GenericMessageImg", t);
		DLG_ActionBox action = Dialog<DLG_ActionBox>("DLG_GenericAction", t);
		// TXT_Cue is a text inside the action button, and the button itself is not stored.
		action.TXT_Cue = Ui<Text>("TXT_Cue", Btn("BTN_Action", action.transform, 0.05f, 0f, 0.45f, 0.2f, action.ShowAction).transform);
		boxes.DLG_GenericAction = action;
		DLG_IdleIncome idle = Dialog<DLG_IdleIncome>("DLG_IdleIncome", t);
		idle.BTN_Claim = Btn("BTN_Claim", idle.transform, 0.05f, 0.2f, 0.45f, 0.4f, idle.ClaimIncome);
		Btn("BTN_Double", idle.transform, 0.55f, 0.2f, 0.95f, 0.4f, idle.DoubleIncome);
		idle.IMG_Cue = (Image)Btn("IMG_Cue", idle.transform, 0.05f, 0f, 0.45f, 0.2f, idle.OpenUpgrades).targetGraphic;
		boxes.DLG_IdleIncome = idle;
		boxes.DLG_GenericConfirm = Confirm("DLG_GenericConfirm", t);
		boxes.DLG_GenericConfirmImg = Confirm("DLG_GenericConfirmImg", t);
		DLG_Prestige prestige = Dialog<DLG_Prestige>("DLG_Prestige", t);
		Btn("BTN_Accept", prestige.transform, 0.05f, 0f, 0.45f, 0.2f, prestige.AcceptPrestige);
		boxes.DLG_Prestige = prestige;
		// The field is named DLG_PlantLaunch but holds the DLG_PlanetLaunch box.
		boxes.DLG_PlantLaunch = Dialog<DLG_PlanetLaunch>("DLG_PlanetLaunch", t);
		Btn("BTN_Launch", boxes.DLG_PlantLaunch.transform, 0.05f, 0f, 0.45f, 0.2f, boxes.DLG_PlantLaunch.Launch);
		Text route = Ui<Text>("TXT_Route", boxes.DLG_PlantLaunch.transform, 0f, 0.5f, 1f, 0.8f);
		route.text = "{{FromPlanetName}} ({{FromPlanetPercent}}) to {{PlanetName}}";
		boxes.DLG_PlantLaunch.DynamicText = new DynamicTextSet { Items = new[] { route } };
		game.DialogBoxes = boxes;
		// The cloud conflict box and the plant context menu are built with Ui rather than Dialog.
		// They get no Animator and no OK button, and neither is added to game.DialogBoxes.
		dlgCloudConflict = Ui<DLG_CloudConflict>("DLG_CloudConflict", t, 0.1f, 0.3f, 0.9f, 0.7f, false);
		Text local = Ui<Text>("TXT_Local", dlgCloudConflict.transform, 0f, 0.5f, 0.5f, 1f);
		local.text = "Local: {{LDevice}}, melons {{LStd}}, cores {{LPrem}}, played {{LTime}}, {{LDate}}";
		Text cloud = Ui<Text>("TXT_Cloud", dlgCloudConflict.transform, 0.5f, 0.5f, 1f, 1f);
		cloud.text = "Cloud: {{CDevice}}, melons {{CStd}}, cores {{CPrem}}, played {{CTime}}, {{CDate}}";
		dlgCloudConflict.DynamicText = new DynamicTextSet { Items = new[] { local, cloud } };
		Btn("BTN_KeepLocal", dlgCloudConflict.transform, 0.05f, 0f, 0.45f, 0.2f, dlgCloudConflict.ConfirmLocal);
		Btn("BTN_LoadCloud", dlgCloudConflict.transform, 0.55f, 0f, 0.95f, 0.2f, dlgCloudConflict.ConfirmCloud);
		DLG_PlantContextMenu plantMenu = Ui<DLG_PlantContextMenu>("DLG_PlantContextMenu", t, 0.1f, 0.3f, 0.9f, 0.7f, false);
		plantMenu.gameObject.AddComponent<Image>();
		plantMenu.EnableVines = Btn("EnableVines", plantMenu.transform, 0.3f, 0.4f, 0.7f, 0.6f, plantMenu.EnableHarvestVine);
		return dialogs;
	}

	/// <summary>A message box; its OK button closes it.</summary>
	static T Dialog<T>(string name, Transform parent, bool ok = true) where T : DLG_MessageBox
	{
		// Every box gets the same placement, plus an Image and an Animator on its own object.
		T box = Ui<T>(name, parent, 0.1f, 0.3f, 0.9f, 0.7f, false);
		box.gameObject.AddComponent<Image>();
		box.Animator = box.gameObject.AddComponent<Animator>();
		// Only Confirm passes false, because it adds its own OK button with a different listener.
		if (ok)
			Ok(box, box.Hide);
		return box;
	}

	static void Ok(DLG_MessageBox box, UnityAction onClick)
	{
		// The OK label is a child of the OK button and is stored on the box.
		box.TXT_OkButton = Ui<Text>("TXT_Ok", Btn("BTN_Ok", box.transform, 0.55f, 0f, 0.95f, 0.2f, onClick).transform);
	}

	/// <summary>A confirm box: OK confirms, Cancel declines.</summary>
	static DLG_Confirm Confirm(string name, Transform parent)
	{
		DLG_Confirm box = Dialog<DLG_Confirm>(name, parent, false);
		Ok(box, box.Confirm);
		Btn("BTN_Cancel", box.transform, 0.05f, 0f, 0.45f, 0.2f, box.Cancel);
		return box;
	}

	static void BuildSpeech(Transform parent)
	{
		// speech must be assigned first, because SpeechTemplate parents each template under it.
		speech = Ui<DialogManager>("Speech", parent);
		dlgInline = SpeechTemplate("DLG_Inline", 0f, 0.8f, 1f, 0.95f);
		dlgLargeWorld = SpeechTemplate("DLG_LargeWorld", 0f, 0f, 1f, 0.35f);
		// Clear of the merchant's shop below it and of the merchant and the cores.
		dlgLargeSpace = SpeechTemplate("DLG_LargeSpace", 0f, 0.66f, 1f, 0.8f);
		speech.Templates = new[] { dlgInline, dlgLargeWorld, dlgLargeSpace };
	}

	static DDialogTemplate SpeechTemplate(string name, float x0, float y0, float x1, float y1)
	{
		DDialogTemplate template = Ui<DDialogTemplate>(name, speech.transform, x0, y0, x1, y1);
		template.gameObject.AddComponent<Image>();
		// The avatar takes the left fifth, and the name sits above the speech text in the
		// remaining width.
		template.Avatar = Ui<Image>("Avatar", template.transform, 0f, 0f, 0.2f, 1f);
		template.NameText = Ui<Text>("Name", template.transform, 0.2f, 0.7f, 1f, 1f);
		template.SpeechText = Ui<Text>("Speech", template.transform, 0.2f, 0f, 1f, 0.7f);
		return template;
	}
}
