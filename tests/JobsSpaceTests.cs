using UnityEngine;
using Xunit;

/// <summary>Jobs 23-30: the planet view, the galaxy view and what is done there.</summary>
public class JobsSpaceTests
{
	/// <summary>Begins the game, jumps at once to the planet view and taps the speech there through.</summary>
	static Game InSpace(bool openFirstPortal = false)
	{
		var game = Play.Start();
		Play.Active<UICinematic>().BeginGame();
		Play.Wait(1f);
		if (openFirstPortal)
			OpenPortal(game.GetGalaxy(0).Planets[0]);
		TapUI(game.GameUI.World.BTN_BlastOff);
		TapThroughSpeech();
		return game;
	}

	static void TapThroughSpeech()
	{
		for (int i = 0; i < 20 && Coordinator.HasActiveConversation; i++)
		{
			Play.Tap(new Vector2(540f, 300f));
			Play.Wait(0.5f);
		}
	}

	/// <summary>What a plant growing complete beside a planet's (first) portal does.</summary>
	static void OpenPortal(Planet planet)
	{
		World world = Game.Instance.WorldManager.RequireWorld(planet);
		world.RequireLoad();
		world.EntityGet<EPortal>(0).Trigger();
	}

	static Vector2 Point(Component entity)
	{
		return Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(entity.transform.position);
	}

	/// <summary>A touch on the middle of a UI object, as on a scene button.</summary>
	static void TapUI(Component ui)
	{
		var corners = new Vector3[4];
		((RectTransform)ui.transform).GetWorldCorners(corners);
		Camera camera = Scene.Instance.Canvas.worldCamera;
		Play.Tap((camera.WorldToScreenPoint(corners[0]) + camera.WorldToScreenPoint(corners[2])) / 2f);
		Play.Wait(0.5f);
	}

	static void TapTwice(Component entity)
	{
		Play.Tap(Point(entity));
		Play.Wait(0.1f);
		Play.Tap(Point(entity));
		Play.Wait(2f);
	}

	/// <summary>Planet 1 unlocked from the gate icon, its core tapped: one planet core.</summary>
	static Game InSpaceWithOneCore()
	{
		var game = InSpace(true);
		var info = game.GameUI.Planet.TAB_PlanetInfo;
		info.ForceRevealPlanet(info.Gate.instances[0]);
		Play.Wait(0.5f);
		Play.Tap(Point(game.GetGalaxy(0).PlanetCores[0]));
		Play.Wait(1f);
		TapThroughSpeech();
		return game;
	}

	[Fact]
	public void BlastOffToPlanetViewThenGalaxyViewAndBack()
	{
		var game = Play.Start();
		var ui = game.GameUI;
		Play.Active<UICinematic>().BeginGame();
		Play.Wait(1f);

		TapUI(ui.World.BTN_BlastOff);
		Assert.True(ui.Planet.IsActive);
		Assert.Equal(ZoomMode.ZoomOut, ui.ZoomMode);
		Assert.Same(game.GetGalaxy(0).Planets[0], ui.Planet.SelectedItem);

		ui.Planet.ToUniverse();
		Play.Wait(1f);
		Assert.True(ui.Galaxy.IsActive);
		Assert.Same(game.GetGalaxy(0), ui.Galaxy.SelectedItem);

		ui.Galaxy.Launch();
		Play.Wait(1f);
		Assert.True(ui.Planet.IsActive);

		ui.Planet.Select(game.GetGalaxy(0).Planets[0]);
		ui.Planet.Launch();
		Play.Wait(1f);
		Assert.True(ui.World.IsActive);
		Assert.Equal(0, game.CurrentPlanetId);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TappingAnUnlockedCoreInSpaceGivesOnePlanetCore()
	{
		var game = InSpaceWithOneCore();

		Assert.True(game.GetGalaxy(0).PlanetCores[0].IsTaken());
		Assert.Equal(1f, game.PlanetCores.Amount);
		// Once the core has flown to the HUD it shows there.
		Play.Wait(2f);
		Assert.Equal(1.0, game.PlanetCores.GetDisplayAmount());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ALockedCoreCannotBeTaken()
	{
		var game = InSpace();
		var core = game.GetGalaxy(0).PlanetCores[0];

		Play.Tap(Point(core));
		Play.Wait(1f);

		Assert.False(core.IsTaken());
		Assert.Equal(0f, game.PlanetCores.Amount);
	}

	[Fact]
	public void PoweringTheRegulatorOpensTheFarGateAndTheNextGalaxy()
	{
		var game = Play.Start();
		var ui = game.GameUI;
		var galaxy0 = game.GetGalaxy(0);
		Play.Active<UICinematic>().BeginGame();
		Play.Wait(1f);

		OpenPortal(galaxy0.Planets[1]);
		Assert.True(galaxy0.Fargate.IsUnlocked);
		Assert.True(game.GetGalaxy(1).GetIsUnlocked());

		TapUI(game.GameUI.World.BTN_BlastOff);
		TapThroughSpeech();
		TapTwice(galaxy0.Fargate);
		Assert.True(ui.Galaxy.IsActive);
		Assert.True(game.GetGalaxy(1).gameObject.activeInHierarchy);
		Assert.False(game.GetGalaxy(2).gameObject.activeInHierarchy);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TheGateIconUnlocksTheConnectedPlanet()
	{
		var game = InSpace(true);
		var info = game.GameUI.Planet.TAB_PlanetInfo;
		var planet1 = game.GetGalaxy(0).Planets[1];
		Assert.Equal(PlanetStates.Unlockable, planet1.Stats.PlanetState);

		info.ForceRevealPlanet(info.Gate.instances[0]);

		Assert.Equal(PlanetStates.Unlocked, planet1.Stats.PlanetState);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TheGateIconOfAnUnpoweredPortalUnlocksNothing()
	{
		var game = InSpace();
		var info = game.GameUI.Planet.TAB_PlanetInfo;
		Play.Wait(0.5f);

		info.ForceRevealPlanet(info.Gate.instances[0]);

		Assert.False(game.GetGalaxy(0).Planets[1].IsUnlocked);
	}

	[Fact]
	public void TheMerchantOpensHisShopAndSellsForCores()
	{
		var game = InSpaceWithOneCore();
		var planetUI = game.GameUI.Planet;

		Play.Tap(Point(game.GetGalaxy(0).Merchant));
		Play.Wait(1f);
		Assert.True(planetUI.TAB_PlanetUpgrades.IsActive);
		TapThroughSpeech();

		UITechItem income = null;
		foreach (var item in planetUI.TAB_PlanetUpgrades.GetComponentsInChildren<UITechItem>(false))
			if (item.Item.name == "Melon Income")
				income = item;
		income.Purchase();
		Play.Wait(0.5f);
		Assert.Equal(1, income.Item.PurchaseCount);
		Assert.Equal(0f, game.PlanetCores.Amount);

		planetUI.SendBack();
		Play.Wait(1f);
		Assert.False(planetUI.TAB_PlanetUpgrades.IsActive);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void LaboratoryResearchSpendsCoresOnALevel()
	{
		var game = InSpaceWithOneCore();
		var lab = game.GameUI.Planet.TAB_PlanetUpgrades.TAB_Laboratory;
		Play.Tap(Point(game.GetGalaxy(0).Merchant));
		Play.Wait(1f);
		TapThroughSpeech();
		TapUI(lab.Button);
		Assert.True(lab.IsActive);

		TapUI(lab.UpgradeButtons[0]);
		Play.Wait(0.5f);

		Assert.Equal(1, game.TechnologyGlobal.Laboratory.Level);
		Assert.Equal(0f, game.PlanetCores.Amount);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void LaboratoryResearchWithoutCoresDoesNothing()
	{
		var game = InSpace();
		var lab = game.GameUI.Planet.TAB_PlanetUpgrades.TAB_Laboratory;
		Play.Tap(Point(game.GetGalaxy(0).Merchant));
		Play.Wait(1f);
		TapThroughSpeech();
		TapUI(lab.Button);
		TapUI(lab.UpgradeButtons[0]);

		Assert.Equal(0, game.TechnologyGlobal.Laboratory.Level);
		Assert.True(game.DialogBoxes.DLG_GenericAction.IsActive);
	}

	/// <summary>All four far gates opened, then the prestige button tapped and the prestige dialog accepted.</summary>
	static Game Prestiged()
	{
		var game = InSpace();
		OpenPortal(game.GetGalaxy(0).Planets[1]);
		for (int g = 1; g < 4; g++)
			OpenPortal(game.GetGalaxy(g).Planets[0]);
		Play.Wait(0.5f);
		TapThroughSpeech();
		game.GameUI.Planet.ToUniverse();
		Play.Wait(1f);
		TapThroughSpeech();
		TapUI(game.GameUI.Galaxy.BTN_Prestige);
		Assert.True(game.DialogBoxes.DLG_Prestige.IsActive);
		((DLG_Prestige)game.DialogBoxes.DLG_Prestige).AcceptPrestige();
		Play.Wait(4f);
		return game;
	}

	[Fact]
	public void PrestigeResetsTheGalaxiesAndKeepsThePassiveIncome()
	{
		var game = Prestiged();

		Assert.Equal(1, game.Stats.PrestigeCount);
		Assert.False(game.GetGalaxy(0).Fargate.IsUnlocked);
		Assert.False(game.GetGalaxy(1).GetIsUnlocked());
		Assert.True(game.GameUI.World.IsActive);
		Assert.Equal(0, game.CurrentPlanetId);
		Assert.False(game.Sequence_SpaceOdyssey.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);

		// Leaving and coming back continues the new loop with its passive income.
		float passive = game.EstimateIncomePerSecond(true) - game.EstimateIncomePerSecond(false);
		Engine.SendPause(true);
		Play.Wait(0.1f);
		game = Play.Restart();
		Assert.Equal(1, game.Stats.PrestigeCount);
		Assert.Equal(passive, game.EstimateIncomePerSecond(true) - game.EstimateIncomePerSecond(false));
		Assert.False(game.GetGalaxy(0).Fargate.IsUnlocked);
	}

	[Fact]
	public void TheGreenhouseOpensAfterPrestigeAndItsPlantsCostCores()
	{
		var game = Prestiged();
		var ui = game.GameUI;
		var greenhouse = game.GalaxyManager.GreenhouseGalaxy;

		ui.NavigateToPlanets();
		Play.Wait(1f);
		TapThroughSpeech();
		ui.Planet.ToUniverse();
		Play.Wait(1f);
		TapThroughSpeech();
		// The greenhouse lies off screen to the right: drag the view over, then double-tap it.
		UnityEngine.EventSystems.PointerInput.Drag(new Vector2(900f, 1200f), new Vector2(200f, 1200f), 10);
		Play.Wait(0.5f);
		Play.Tap(Point(greenhouse));
		Play.Wait(0.1f);
		Assert.True(ui.Galaxy.TAB_Greenhouse.IsActive);
		Play.Tap(Point(greenhouse));
		Play.Wait(1f);

		Assert.True(ui.WorldGreenhouse.IsActive);
		Assert.IsType<PGreenhouse>(game.Planet);
		Assert.Empty(Engine.Exceptions);

		// A plant beside the mother costs 3 cores; with none, the tap plants nothing.
		var world = game.WorldManager.World;
		Assert.Equal(3, world.ComputePlantCost(new PointH(4, 3)));
		Play.TapCell(4, 3);
		Play.Wait(0.5f);
		Assert.Equal(0, world.CountCells('P'));
		Assert.Equal(0f, game.PlanetCores.Amount);
	}
}
