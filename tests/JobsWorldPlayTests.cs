using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class JobsWorldPlayTests
{
	/// <summary>Jobs 7-9: a planted seed costs a seedling, taps grow it, a tap on the ripe melon harvests it; without a
	/// whole seedling nothing is planted and the player is told why.</summary>
	[Fact]
	public void PlantedSeedGrowsAndIsHarvestedForMelons()
	{
		var game = Play.StartInWorld();
		Play.TapCell(3, 4);
		var plant = game.WorldManager.World.GetCellEntity_Wrap(new PointH(3, 4), false) as PlantFriendly;
		Assert.NotNull(plant);
		Assert.True(game.SeedlingCharges < 1f);

		float grown = plant.GrowthProgress;
		Play.TapCell(3, 4);
		Assert.True(plant.GrowthProgress > grown + 0.01f);
		int taps = 1;
		for (; taps < 80 && !plant.IsGrown; taps++)
			Play.TapCell(3, 4);
		Assert.Equal(taps, game.Stats.GetStat(GameStats.StatTypes.TapCount, GameStats.StatScopes.Total));
		// Tap growth counts the growth the taps gave, not the taps.
		Assert.Equal(game.Stats.GetStat(GameStats.StatTypes.AllGrowth, GameStats.StatScopes.Total), game.Stats.GetStat(GameStats.StatTypes.TapGrowth, GameStats.StatScopes.Total), 3);
		for (int i = 0; i < 100 && !plant.IsReadyForPick; i++)
			Play.Wait(0.1f);

		Play.TapCell(3, 4);
		Assert.Equal(1f, game.SpaceMelons.Amount);
		Assert.False(plant.IsGrown);

		// The tutorial now lets the player plant again, but the seeder has not refilled a whole seedling.
		Play.Wait(0.5f);
		Play.TapCell(5, 4);
		Assert.Null(game.WorldManager.World.GetCellEntity_Wrap(new PointH(5, 4), false));
		Assert.Equal("Seedlings", game.GameUI.World.InfoTracker.TXT_Title.text);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 12: a tap on the mother plant adds a tenth of a seedling.</summary>
	[Fact]
	public void TappingTheMotherPlantAddsASeedlingTenth()
	{
		var game = Play.StartInWorld();
		Play.TapCell(3, 4);
		float seeds = game.SeedlingCharges;

		Play.TapCell(4, 3);

		Assert.InRange(game.SeedlingCharges - seeds, 0.1f, 0.15f);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 20: a tap on the poop meter pays out only when it is full, then empties it.</summary>
	[Fact]
	public void PoopMeterPaysOutOnlyWhenFull()
	{
		var game = Play.StartInWorld();
		game.PoopMeter.Deliver(game.PoopMax / 2f, 0f, 0f);
		Play.Press("SLD_PoopMeter");
		Play.Wait(1.5f);
		Assert.Equal(game.PoopMax / 2f, game.PoopMeter.Amount);
		Assert.Equal(0f, game.SpaceMelons.Amount);

		// What twenty terraforms deliver (Game.NotifyTerraformBegin).
		game.PoopMeter.Deliver(game.PoopMax / 2f, 0f, 0f);
		Play.Press("SLD_PoopMeter");
		Play.Wait(1.5f);

		Assert.Equal(0f, game.PoopMeter.Amount);
		Assert.True(game.SpaceMelons.Amount >= 80f);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 11: a press held on a plant opens its menu; the menu refuses a vine the player can't pay for, and sells one for 10 melons.</summary>
	[Fact]
	public void HeldPlantOpensItsMenuWhichSellsAVineForTenMelons()
	{
		var game = Play.StartInWorld();
		Play.TapCell(3, 4);
		var plant = (PlantFriendly)game.WorldManager.World.GetCellEntity_Wrap(new PointH(3, 4), false);
		Vector2 at = Play.CellPoint(3, 4);
		PointerInput.Drag(at, at, 10);
		Play.Wait(0.5f);
		var menu = Play.Active<DLG_PlantContextMenu>();
		Assert.Same(plant, menu.Plant);
		// The hold is no growth tap.
		Assert.Equal(0, game.Stats.GetStat(GameStats.StatTypes.TapCount, GameStats.StatScopes.Total));

		Play.Press("EnableVines");
		Assert.False(plant.HasVines);
		Assert.Equal("Insufficient resources", game.DialogBoxes.DLG_GenericMessage.TXT_Title.text);
		Play.Press("BTN_Ok");
		Play.Wait(0.5f);

		game.DeliverResource(new ResourceSet(0, 10f));
		at = Play.CellPoint(3, 4);
		PointerInput.Drag(at, at, 10);
		Play.Wait(0.5f);
		Play.Press("EnableVines");
		Assert.True(plant.HasVines);
		Assert.Equal(0f, game.SpaceMelons.Amount);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 10: once the planet's technology has Auto Harvest, a plant with vines picks its own ripe melons.</summary>
	[Fact]
	public void VinesPickRipeMelonsOnAPlanetWithAutoHarvest()
	{
		var game = Play.StartInWorld();
		var world = game.WorldManager.World;
		Play.TapCell(3, 4);
		var plant = (PlantFriendly)world.GetCellEntity_Wrap(new PointH(3, 4), false);
		game.DeliverResource(new ResourceSet(0, 60f));
		// The tutorial shows the tab bar later on.
		game.Coordinator.UI.PANEL_Tabs.gameObject.SetActive(true);
		Play.Press("BTN_Upgrades");
		Play.Wait(0.5f);
		Play.Press("Auto Harvest(Clone)");
		Play.Wait(0.5f);
		Assert.True(world.HasHarvest);
		Play.Press("BTN_Upgrades");
		Play.Wait(0.5f);
		Vector2 at = Play.CellPoint(3, 4);
		PointerInput.Drag(at, at, 10);
		Play.Wait(0.5f);
		Play.Press("EnableVines");
		Assert.True(plant.HasVines);
		Assert.Equal(0f, game.SpaceMelons.Amount);

		// No touch from here on: the game's clock runs on until the melon ripens and is picked.
		for (int i = 0; i < 60 && game.SpaceMelons.Amount == 0f; i++)
		{
			game.UpdateTime -= System.TimeSpan.FromSeconds(5);
			Play.Wait(0.5f);
		}
		Assert.True(game.SpaceMelons.Amount > 0f);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 21: a grown plant reveals the fog around it.</summary>
	[Fact]
	public void GrownPlantRevealsTheFog()
	{
		var game = Play.StartInWorld();
		var world = game.WorldManager.World;
		Assert.False(world.GetCell_Wrap(new PointH(1, 4)).Revealed);

		Play.TapCell(3, 4);
		var plant = (Plant)world.GetCellEntity_Wrap(new PointH(3, 4), false);
		for (int i = 0; i < 80 && !plant.IsGrown; i++)
			Play.TapCell(3, 4);
		Play.Wait(0.5f);

		Assert.True(world.GetCell_Wrap(new PointH(1, 4)).Revealed);
		Assert.Empty(Engine.Exceptions);
	}
}
