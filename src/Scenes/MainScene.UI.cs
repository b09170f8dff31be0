using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The canvas: the root page manager with UIGame and its pages (cinematic, world, greenhouse world,
/// planet view, galaxy view), their tabs, the menu pages, the dialog boxes, the zoomers and the
/// speech templates.
/// </summary>
public static partial class MainScene
{
	static Canvas canvas;
	static UIGame gameUI;
	static DialogManager speech;
	static DDialogTemplate dlgInline, dlgLargeWorld, dlgLargeSpace;
	static HandPointer hand;
	static DLG_CloudConflict dlgCloudConflict;
	static Button btnHoeUpgrade, btnSeederUpgrade;
	static RectTransform panelTabs;
	static UICinematic cinematic;

	static void BuildUI()
	{
		GameObject root = Go("Canvas");
		root.AddComponent<RectTransform>();
		canvas = root.AddComponent<Canvas>();
		canvas.worldCamera = cameras.UICamera;
		root.AddComponent<CanvasScaler>();

		GUIManagerMC ui = Ui<GUIManagerMC>("UI", root.transform);
		ui.Scaler = root.GetComponent<CanvasScaler>();

		gameUI = Ui<UIGame>("UIGame", ui.transform);
		game.GameUI = gameUI;
		ui.Entry = gameUI;

		Ui<Image>("InteractionStage", gameUI.transform).gameObject.AddComponent<InteractionStage>();
		GUISubManager pages = Ui<GUISubManager>("Pages", gameUI.transform);

		cinematic = Ui<UICinematic>("Cinematic", pages.transform, false);
		cinematic.CinematicScene = BuildIntroCinematic();

		DialogBoxManager dialogs = BuildDialogs(ui.transform);

		gameUI.World = BuildWorldPage("World", pages.transform, dialogs);
		gameUI.WorldGreenhouse = BuildWorldPage("WorldGreenhouse", pages.transform, dialogs);
		gameUI.Planet = BuildPlanetPage(pages.transform);
		gameUI.Galaxy = BuildGalaxyPage(pages.transform);
		pages.Entry = gameUI.World;
		pages.SubManagers = new GUISubManager[] { gameUI.World.Tabs, gameUI.WorldGreenhouse.Tabs, gameUI.Planet.TAB_PlanetInfo.Manager, gameUI.Galaxy.TAB_GalaxyInfo.Manager };

		InteractionStage stage = gameUI.GetComponentInChildren<InteractionStage>();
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
		achievements.BarPrefab = Ui<UIAchievementBar>("BarPrefab", achievements.transform, 0f, 0.85f, 1f, 1f, false);
		game.AchievementUI = achievements;

		hand = Ui<HandPointer>("Hand", gameUI.transform, 0.45f, 0.45f, 0.55f, 0.5f, false);
		Ui<Image>("HandImage", hand.transform).raycastTarget = false;

		ui.MenuPage = Ui<UIMenu>("Menu", ui.transform, false);
		Ui<UISettings>("Settings", ui.transform, false);
		Ui<UIDevInfo>("DevInfo", ui.transform, false);

		dialogs.transform.SetAsLastSibling();
		ui.DialogManager = dialogs;
		ui.SubManagers = new GUISubManager[] { dialogs, pages };

		BuildSpeech(ui.transform);
	}

	static Sequence_IntroCinematic BuildIntroCinematic()
	{
		Sequence_IntroCinematic intro = Go<Sequence_IntroCinematic>("IntroCinematic", null, false);
		intro.Camera = ViewCamera("CinematicCamera", intro.transform, new Vector3(0f, 3f, -10f), 10f);
		return intro;
	}

	static Button Btn(string name, Transform parent, float x0, float y0, float x1, float y1)
	{
		GameObject go = Ui(name, parent, x0, y0, x1, y1);
		Button button = go.AddComponent<Button>();
		button.targetGraphic = go.AddComponent<Image>();
		return button;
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
		UIWorld page = Ui<UIWorld>(name, parent, false);
		Transform t = page.transform;
		page.WorldManager = worldManager;
		page.Panel_Content = (RectTransform)Ui("Panel_Content", t).transform;
		Go<GameActions>("GameActions", t).PlantContext = dialogs.GetComponentInChildren<DLG_PlantContextMenu>(true);

		page.InfoTracker = Ui<UIInfoTracker>("InfoTracker", page.Panel_Content, 0f, 0.7f, 1f, 0.8f);
		page.AbilitiesBar = Ui<UIAbilities>("AbilitiesBar", page.Panel_Content, 0.8f, 0.3f, 1f, 0.7f);
		page.AbilitiesBar.AbilityPrefab = AbilityItem(page.AbilitiesBar.transform);
		page.BTN_BlastOff = Btn("BTN_BlastOff", page.Panel_Content, 0.8f, 0.85f, 1f, 0.95f);
		page.BTN_BlastOff.onClick.AddListener(page.BlastOff);
		page.PlanetPivot = (RectTransform)Ui("PlanetPivot", page.Panel_Content, 0f, 0.9f, 0.1f, 1f).transform;
		page.SLD_PoopMeter = Ui<Slider>("SLD_PoopMeter", page.Panel_Content, 0f, 0.8f, 0.3f, 0.85f);
		Text resources = Ui<Text>("TXT_Resources", page.Panel_Content, 0.1f, 0.95f, 0.8f, 1f);
		resources.text = "Melons {{R1}}  Cores {{R2}}";
		resources.raycastTarget = false;
		page.DynamicText.Items = new Text[] { resources };
		Image overlay = Ui<Image>("Overlay_Blastoff", t);
		overlay.raycastTarget = false;
		page.Overlay_Blastoff = overlay.gameObject.AddComponent<ColourStack>();

		// The tab buttons sit in a bar at the bottom; the tabs open above it.
		RectTransform bar = (RectTransform)Ui("PANEL_Tabs", page.Panel_Content, 0f, 0f, 1f, 0.08f).transform;
		GUITabManager tabs = Tabs("Tabs", t, 0f, 0.08f, 1f, 0.6f);
		page.Tabs = tabs;

		UITTech tools = Tab<UITTech>("TAB_Tools", tabs, bar, 0);
		tools.AutoRefreshListMask = 0;
		Button hoeButton = FixedTechItem(tools, hoe);
		Button seederButton = FixedTechItem(tools, seeder);
		FixedTechItem(tools, GlobalTech("Pick"));
		FixedTechItem(tools, GlobalTech("Blow Torch"));
		FixedTechItem(tools, groBot);
		FixedTechItem(tools, GlobalTech("GroBotDuration"));
		page.TAB_Tools = tools;

		UITTech upgradesTab = Tab<UITTech>("TAB_Upgrades", tabs, bar, 1);
		upgradesTab.AutoRefreshListMask = 2;
		upgradesTab.ItemPrefab = TechItemPrefab(upgradesTab);
		page.TAB_Upgrades = upgradesTab;

		UITAbilities abilities = Tab<UITAbilities>("TAB_Abilities", tabs, bar, 2);
		abilities.AbilityPrefab = AbilityItem(abilities.transform);
		page.TAB_Abilities = abilities;

		UITStats stats = Tab<UITStats>("TAB_Statistics", tabs, bar, 3);
		stats.AchievementPrefab = Ui<UIAchievement>("AchievementPrefab", stats.transform, 0f, 0.8f, 0.2f, 1f);
		stats.AchievementPrefab.StatsUI = stats;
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
		store.ItemPrefab = TechItemPrefab(store);
		store.DoubleAbility = doubleAbility;
		page.TAB_Store = store;

		tabs.Tabs = new UITab[] { tools, upgradesTab, abilities, stats, store };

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
		tab.Button = Btn("BTN_" + name.Substring(4), bar, index * 0.2f, 0f, index * 0.2f + 0.2f, 1f);
		tab.Button.onClick.AddListener(tab.ToggleSelf);
		return tab;
	}

	static Button FixedTechItem(UITTech tab, TechItem item)
	{
		int n = tab.GetComponentsInChildren<UITechItem>(true).Length;
		UITechItem ui = Ui<UITechItem>(item.name, tab.transform, 0f, 0.85f - n * 0.15f, 1f, 1f - n * 0.15f);
		ui.Item = item;
		ui.TechUI = tab;
		ui.Charges.Prefab = Ui<Image>("Charge", ui.transform, 0f, 0f, 0.1f, 0.2f).transform;
		ui.gameObject.AddComponent<Image>();
		Button button = ui.gameObject.AddComponent<Button>();
		button.onClick.AddListener(ui.Purchase);
		return button;
	}

	static UITechItem TechItemPrefab(UITTech tab)
	{
		UITechItem prefab = Ui<UITechItem>("ItemPrefab", tab.transform, 0f, 0.85f, 1f, 1f, false);
		prefab.TechUI = tab;
		prefab.Charges.Prefab = Ui<Image>("Charge", prefab.transform, 0f, 0f, 0.1f, 0.2f).transform;
		prefab.gameObject.AddComponent<Image>();
		prefab.gameObject.AddComponent<Button>();
		return prefab;
	}

	static UIAbilityItem AbilityItem(Transform parent)
	{
		UIAbilityItem prefab = Ui<UIAbilityItem>("AbilityPrefab", parent, 0f, 0.8f, 1f, 1f, false);
		prefab.gameObject.AddComponent<Image>();
		return prefab;
	}

	// The planet view and the galaxy view

	static UIPlanet BuildPlanetPage(Transform parent)
	{
		UIPlanet page = Ui<UIPlanet>("Planet", parent, false);
		Transform t = page.transform;
		page.PlanetManager = planetManager;
		page.Panel_Content = (RectTransform)Ui("Panel_Content", t).transform;
		Go<SolarActions>("SolarActions", t);
		page.ItemPrefab = Ui<UIPlanetItem>("ItemPrefab", page.Panel_Content, 0f, 0.9f, 0.2f, 1f, false);
		page.ItemPrefab.PlanetUI = page;

		GUITabManager tabs = Tabs("PlanetTabs", t, 0f, 0f, 1f, 0.5f);
		UIPlanetUpgrades shop = Ui<UIPlanetUpgrades>("TAB_PlanetUpgrades", tabs.transform, false);
		shop.AutoRefreshListMask = 4;
		// The panel's backing takes the taps on it, so they don't reach the planet view and close the shop.
		shop.gameObject.AddComponent<Image>();
		shop.ItemPrefab = TechItemPrefab(shop);
		RectTransform shopBar = (RectTransform)Ui("PANEL_ShopTabs", shop.transform, 0f, 0f, 1f, 0.1f).transform;
		GUITabManager shopTabs = Tabs("ShopTabs", shop.transform, 0f, 0.1f, 1f, 1f);
		shop.TAB_Upgrades = Tab<UITab>("TAB_Upgrades", shopTabs, shopBar, 0);
		shop.TAB_Laboratory = Tab<UITLaboratory>("TAB_Laboratory", shopTabs, shopBar, 1);
		shop.TAB_Laboratory.ParentPage = shop;
		shop.TAB_Laboratory.UpgradeButtons = new[] { Btn("BTN_Research0", shop.TAB_Laboratory.transform, 0f, 0f, 0.33f, 0.2f), Btn("BTN_Research1", shop.TAB_Laboratory.transform, 0.33f, 0f, 0.66f, 0.2f), Btn("BTN_Research2", shop.TAB_Laboratory.transform, 0.66f, 0f, 1f, 0.2f) };
		for (int i = 0; i < 3; i++)
		{
			int mode = i;
			shop.TAB_Laboratory.UpgradeButtons[i].onClick.AddListener(() => shop.TAB_Laboratory.Upgrade(mode));
		}
		Btn("BTN_LevelUp", shop.TAB_Laboratory.transform, 0f, 0.2f, 0.33f, 0.3f).onClick.AddListener(shop.TAB_Laboratory.LevelUp);
		shop.TAB_Laboratory.TXT_Buttons = new Text[3];
		shopTabs.Tabs = new UITab[] { shop.TAB_Upgrades, shop.TAB_Laboratory };
		page.TAB_PlanetUpgrades = shop;

		page.TAB_PlanetInfo = Ui<UIPlanetInfo>("TAB_PlanetInfo", tabs.transform, false);
		page.TAB_PlanetUnvisited = Ui<UIPlanetInfo>("TAB_PlanetUnvisited", tabs.transform, false);
		page.TAB_Universe = Ui<UIPlanetInfo>("TAB_Universe", tabs.transform, false);
		page.TAB_Universe.FallbackToActiveGalaxy = true;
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
		page.BTN_Prestige.onClick.AddListener(page.Prestige);

		GUITabManager tabs = Tabs("GalaxyTabs", t, 0f, 0f, 1f, 0.5f);
		page.TAB_GalaxyInfo = Ui<UIPlanetInfo>("TAB_GalaxyInfo", tabs.transform, false);
		page.TAB_Greenhouse = Ui<UIGreenhouseInfo>("TAB_Greenhouse", tabs.transform, false);
		tabs.Tabs = new UITab[] { page.TAB_GalaxyInfo, page.TAB_Greenhouse };
		return page;
	}

	// Dialog boxes and speech

	static DialogBoxManager BuildDialogs(Transform parent)
	{
		DialogBoxManager dialogs = Ui<DialogBoxManager>("Dialogs", parent);
		// No entry page: hiding a dialog (going back) closes it.
		dialogs.BackAction = GUIManager.BackActions.Entry;
		Transform t = dialogs.transform;
		Game.DialogBoxPrefabs boxes = new Game.DialogBoxPrefabs();
		boxes.DLG_GenericMessage = Dialog<DLG_MessageBox>("DLG_GenericMessage", t);
		boxes.DLG_GenericMessageImg = Dialog<DLG_MessageBox>("DLG_GenericMessageImg", t);
		boxes.DLG_GenericAction = Dialog<DLG_ActionBox>("DLG_GenericAction", t);
		boxes.DLG_IdleIncome = Dialog<DLG_IdleIncome>("DLG_IdleIncome", t);
		boxes.DLG_GenericConfirm = Dialog<DLG_Confirm>("DLG_GenericConfirm", t);
		boxes.DLG_GenericConfirmImg = Dialog<DLG_Confirm>("DLG_GenericConfirmImg", t);
		boxes.DLG_Prestige = Dialog<DLG_Prestige>("DLG_Prestige", t);
		boxes.DLG_PlantLaunch = Dialog<DLG_PlanetLaunch>("DLG_PlanetLaunch", t);
		Text route = Ui<Text>("TXT_Route", boxes.DLG_PlantLaunch.transform, 0f, 0.5f, 1f, 0.8f);
		route.text = "{{FromPlanetName}} ({{FromPlanetPercent}}) to {{PlanetName}}";
		boxes.DLG_PlantLaunch.DynamicText = new DynamicTextSet { Items = new[] { route } };
		game.DialogBoxes = boxes;
		dlgCloudConflict = Ui<DLG_CloudConflict>("DLG_CloudConflict", t, 0.1f, 0.3f, 0.9f, 0.7f, false);
		Text local = Ui<Text>("TXT_Local", dlgCloudConflict.transform, 0f, 0.5f, 0.5f, 1f);
		local.text = "Local: {{LDevice}}, melons {{LStd}}, cores {{LPrem}}, played {{LTime}}, {{LDate}}";
		Text cloud = Ui<Text>("TXT_Cloud", dlgCloudConflict.transform, 0.5f, 0.5f, 1f, 1f);
		cloud.text = "Cloud: {{CDevice}}, melons {{CStd}}, cores {{CPrem}}, played {{CTime}}, {{CDate}}";
		dlgCloudConflict.DynamicText = new DynamicTextSet { Items = new[] { local, cloud } };
		Ui<DLG_PlantContextMenu>("DLG_PlantContextMenu", t, 0.1f, 0.3f, 0.9f, 0.7f, false);
		return dialogs;
	}

	static T Dialog<T>(string name, Transform parent) where T : DLG_MessageBox
	{
		T box = Ui<T>(name, parent, 0.1f, 0.3f, 0.9f, 0.7f, false);
		box.gameObject.AddComponent<Image>();
		box.Animator = box.gameObject.AddComponent<Animator>();
		return box;
	}

	static void BuildSpeech(Transform parent)
	{
		speech = Ui<DialogManager>("Speech", parent);
		dlgInline = SpeechTemplate("DLG_Inline", 0f, 0.8f, 1f, 0.95f);
		dlgLargeWorld = SpeechTemplate("DLG_LargeWorld", 0f, 0f, 1f, 0.35f);
		dlgLargeSpace = SpeechTemplate("DLG_LargeSpace", 0f, 0f, 1f, 0.35f);
		speech.Templates = new[] { dlgInline, dlgLargeWorld, dlgLargeSpace };
	}

	static DDialogTemplate SpeechTemplate(string name, float x0, float y0, float x1, float y1)
	{
		DDialogTemplate template = Ui<DDialogTemplate>(name, speech.transform, x0, y0, x1, y1);
		template.gameObject.AddComponent<Image>();
		template.Avatar = Ui<Image>("Avatar", template.transform, 0f, 0f, 0.2f, 1f);
		template.NameText = Ui<Text>("Name", template.transform, 0.2f, 0.7f, 1f, 1f);
		template.SpeechText = Ui<Text>("Speech", template.transform, 0.2f, 0f, 1f, 0.7f);
		return template;
	}
}
