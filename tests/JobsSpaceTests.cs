using UnityEngine;
using Xunit;

/// <summary>Jobs 23-30: the planet view, the galaxy view and what is done there.</summary>
public class JobsSpaceTests
{
	/// <summary>Past the intro, blasts off at once to the planet view (the tutorial allows it only later) and taps the speech there through.</summary>
	static Game InSpace(bool openFirstPortal = false)
	{
		var game = Play.StartInWorld();
		if (openFirstPortal)
			OpenPortal(game.GetGalaxy(0).Planets[0]);
		Play.BlastOff(game);
		Play.TalkThrough();
		return game;
	}

	/// <summary>What a plant growing complete beside a planet's (first) portal does.</summary>
	static void OpenPortal(Planet planet)
	{
		World world = Game.Instance.WorldManager.RequireWorld(planet);
		world.RequireLoad();
		world.EntityGet<EPortal>(0).Trigger();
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
		Play.TapSpace(entity);
		Play.Wait(0.1f);
		Play.TapSpace(entity);
		Play.Wait(2f);
	}

	/// <summary>Planet 1 unlocked from the gate icon, its core tapped: one planet core.</summary>
	static Game InSpaceWithOneCore()
	{
		var game = InSpace(true);
		Play.Press("IMG_Gate(Clone)");
		Play.Wait(0.5f);
		Play.TapSpace(game.GetGalaxy(0).PlanetCores[0]);
		Play.Wait(1f);
		Play.TalkThrough();
		return game;
	}

	/// <summary>The merchant tapped, his greeting tapped through: his shop.</summary>
	static UIPlanetUpgrades OpenShop(Game game)
	{
		Play.TapSpace(game.GetGalaxy(0).Merchant);
		Play.Wait(1f);
		Play.TalkThrough();
		return game.GameUI.Planet.TAB_PlanetUpgrades;
	}

	/// <summary>The shop's laboratory tab, opened with a tap on its tab button.</summary>
	static UITLaboratory OpenLab(Game game)
	{
		var lab = OpenShop(game).TAB_Laboratory;
		TapUI(lab.Button);
		return lab;
	}

	[Fact]
	public void BlastOffToPlanetViewThenGalaxyViewAndBack()
	{
		var game = Play.StartInWorld();
		var ui = game.GameUI;
		var galaxy0 = game.GetGalaxy(0);
		// The galaxy view opens once the far gate is.
		OpenPortal(galaxy0.Planets[1]);

		Play.BlastOff(game);
		Assert.True(ui.Planet.IsActive);
		Assert.Equal(ZoomMode.ZoomOut, ui.ZoomMode);
		Assert.Same(galaxy0.Planets[0], ui.Planet.SelectedItem);
		Play.TalkThrough();

		Play.Press("BTN_Universe");
		Play.Wait(1f);
		Assert.True(ui.Galaxy.IsActive);
		Assert.Same(galaxy0, ui.Galaxy.SelectedItem);

		Play.Press("BTN_Launch");
		Play.Wait(1f);
		Assert.True(ui.Planet.IsActive);

		Play.TapSpace(galaxy0.Planets[0]);
		Play.Wait(0.5f);
		Play.Press("BTN_Launch");
		Play.Wait(1f);
		Assert.True(ui.World.IsActive);
		Assert.Equal(0, game.CurrentPlanetId);

		// Back from the merchant's shop, then back again: the world of the planet the view was opened from.
		Play.Press("BTN_BlastOff");
		Play.Wait(2f);
		Play.TalkThrough();
		Assert.True(OpenShop(game).IsActive);
		Play.Back();
		Play.Back();
		Assert.True(ui.World.IsActive);
		Assert.Same(galaxy0.Planets[0], game.Planet);
		Assert.Same(game.Planet, game.WorldManager.World.Planet);

		// Leaving the shop for the galaxy view keeps the planet it was opened from.
		Play.Press("BTN_BlastOff");
		Play.Wait(2f);
		Play.TalkThrough();
		OpenShop(game);
		Play.Press("BTN_Universe");
		Assert.Same(galaxy0.Planets[0], game.Planet);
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

		Play.TapSpace(core);
		Play.Wait(1f);

		Assert.False(core.IsTaken());
		Assert.Equal(0f, game.PlanetCores.Amount);
	}

	[Fact]
	public void PoweringTheRegulatorOpensTheFarGateAndTheNextGalaxy()
	{
		var game = Play.StartInWorld();
		var ui = game.GameUI;
		var galaxy0 = game.GetGalaxy(0);

		OpenPortal(galaxy0.Planets[1]);
		Assert.True(galaxy0.Fargate.IsUnlocked);
		Assert.True(game.GetGalaxy(1).GetIsUnlocked());

		Play.BlastOff(game);
		Play.TalkThrough();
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
		var planet1 = game.GetGalaxy(0).Planets[1];
		Assert.Equal(PlanetStates.Unlockable, planet1.Stats.PlanetState);

		Play.Press("IMG_Gate(Clone)");

		Assert.Equal(PlanetStates.Unlocked, planet1.Stats.PlanetState);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TheGateIconOfAnUnpoweredPortalUnlocksNothing()
	{
		var game = InSpace();
		Play.Wait(0.5f);

		Play.Press("IMG_Gate(Clone)");

		Assert.False(game.GetGalaxy(0).Planets[1].IsUnlocked);
	}

	[Fact]
	public void TheMerchantOpensHisShopAndSellsForCores()
	{
		var game = InSpaceWithOneCore();
		var shop = OpenShop(game);
		Assert.True(shop.IsActive);

		Play.Press("Melon Income(Clone)");
		Play.Press("BTN_Buy");
		Play.Wait(0.5f);
		Assert.Equal(1, game.TechnologyGlobal.GetItem("Melon Income").PurchaseCount);
		Assert.Equal(0f, game.PlanetCores.Amount);

		Play.Back();
		Play.Wait(1f);
		Assert.False(shop.IsActive);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void LaboratoryResearchSpendsCoresOnALevel()
	{
		var game = InSpaceWithOneCore();
		var lab = OpenLab(game);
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
		var lab = OpenLab(game);
		TapUI(lab.UpgradeButtons[0]);

		Assert.Equal(0, game.TechnologyGlobal.Laboratory.Level);
		Assert.True(game.DialogBoxes.DLG_GenericAction.IsActive);
	}

	/// <summary>All four far gates opened, then the galaxy view's prestige button tapped and the prestige dialog accepted.</summary>
	static Game Prestiged()
	{
		var game = Play.StartInWorld();
		OpenPortal(game.GetGalaxy(0).Planets[1]);
		for (int g = 1; g < 4; g++)
			OpenPortal(game.GetGalaxy(g).Planets[0]);
		Play.BlastOff(game);
		Play.TalkThrough();
		Play.Press("BTN_Universe");
		Play.Wait(1f);
		Play.TalkThrough();
		TapUI(game.GameUI.Galaxy.BTN_Prestige);
		Assert.True(game.DialogBoxes.DLG_Prestige.IsActive);
		Play.Press("BTN_Accept");
		Play.Wait(4f);
		return game;
	}

	[Fact]
	public void PrestigeResetsTheGalaxiesAndTheNewLoopContinuesAfterARestart()
	{
		var game = Prestiged();

		Assert.Equal(1, game.Stats.PrestigeCount);
		Assert.False(game.GetGalaxy(0).Fargate.IsUnlocked);
		Assert.False(game.GetGalaxy(1).GetIsUnlocked());
		Assert.True(game.GameUI.World.IsActive);
		Assert.Equal(0, game.CurrentPlanetId);
		Assert.False(game.Sequence_SpaceOdyssey.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);

		Engine.SendPause(true);
		Play.Wait(0.1f);
		game = Play.Restart();
		Assert.Equal(1, game.Stats.PrestigeCount);
		Assert.False(game.GetGalaxy(0).Fargate.IsUnlocked);
	}

	[Fact]
	public void TheGreenhouseOpensAfterPrestigeAndItsPlantsCostCores()
	{
		var game = Prestiged();
		var ui = game.GameUI;
		var greenhouse = game.GalaxyManager.GreenhouseGalaxy;

		// The new loop's regulator powered again: the galaxy view is open again.
		OpenPortal(game.GetGalaxy(0).Planets[1]);
		Play.BlastOff(game);
		Play.TalkThrough();
		Play.Press("BTN_Universe");
		Play.Wait(1f);
		Play.TalkThrough();
		// The greenhouse lies off screen to the right: drag the view over, then double-tap it.
		UnityEngine.EventSystems.PointerInput.Drag(new Vector2(900f, 1200f), new Vector2(200f, 1200f), 10);
		Play.Wait(0.5f);
		Play.TapSpace(greenhouse);
		Play.Wait(0.1f);
		Assert.True(ui.Galaxy.TAB_Greenhouse.IsActive);
		Play.TapSpace(greenhouse);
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
