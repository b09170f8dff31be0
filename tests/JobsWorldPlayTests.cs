using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class JobsWorldPlayTests
{
	readonly ITestOutputHelper o;
	public JobsWorldPlayTests(ITestOutputHelper o) { this.o = o; }

	void Dump(Game g)
	{
		var w = g.WorldManager.World;
		o.WriteLine($"t={Time.time} melons={g.SpaceMelons.Amount} seeds={g.SeedlingCharges} tut={g.Coordinator.TutorialId} conv={Coordinator.HasActiveConversation} poop={g.PoopMeter.Amount}");
		if (w == null) return;
		for (int y = w.Height - 1; y >= 0; y--)
		{
			var s = "";
			for (int x = 0; x < w.Width; x++) s += (char)w.GetCell_Wrap(new PointH(x, y));
			o.WriteLine(y + " " + s);
		}
		foreach (var e in w.Entities)
			o.WriteLine($"  {e.GetType().Name} {e.GridPosition} {(e is Plant p ? p.GrowthProgress + " " + p.GetState() : "")}");
	}

	void Intro()
	{
		Play.Wait(6);
		for (int i = 0; i < 5; i++) { Play.Tap(new Vector2(540, 400)); Play.Wait(1); }
	}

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
		for (int i = 0; i < 80 && !plant.IsGrown; i++)
			Play.TapCell(3, 4);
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

	string Speech() => string.Join("|", Engine.AllObjects<UnityEngine.UI.Text>(false).Where(t => t.gameObject.activeInHierarchy && t.name == "Speech").Select(t => t.text));

	void GrowAt(Game g, int x, int y)
	{
		var plant = (Plant)g.WorldManager.World.GetCellEntity_Wrap(new PointH(x, y), false);
		for (int i = 0; i < 90 && plant != null && !plant.IsGrown; i++) Play.TapCell(x, y);
		Play.Wait(0.5f);
	}

	void SeedWait(Game g)
	{
		for (int i = 0; i < 400 && g.SeedlingCharges < 1f; i++) Play.TapCell(4, 3);
	}

	[Fact]
	public void Explore()
	{
		var g = Play.StartInWorld();
		var w = g.WorldManager.World;
		Play.TapCell(3, 4);
		GrowAt(g, 3, 4);
		for (int i = 0; i < 100 && g.SpaceMelons.Amount < 1; i++) { Play.Wait(0.1f); Play.TapCell(3, 4); }
		o.WriteLine("A " + g.Coordinator.TutorialId + " " + Speech());
		SeedWait(g);
		Play.TapCell(6, 4);
		Play.Wait(1f);
		o.WriteLine("B " + g.Coordinator.TutorialId + " " + Speech());
		GrowAt(g, 6, 4);
		Play.Wait(2f);
		Dump(g);
		o.WriteLine("C " + g.Coordinator.TutorialId + " " + Speech() + " t=" + Time.time);
		var it = new HexAreaIterator(new PointH(8, 4), 1);
		var ns = "";
		while (it.Spread == 1) { var q = w.WrapPoint(it.Get()); ns += q + "=" + (char)w.GetCell_Wrap(q) + " "; it.Next(); }
		o.WriteLine("neighbours " + ns);
		for (int i = 0; i < 3; i++) { Play.Tap(new Vector2(540, 300)); Play.Wait(0.5f); }
		o.WriteLine("D " + g.Coordinator.TutorialId + " " + Speech());
		SeedWait(g);
		Play.TapCell(7, 4);
		Play.Wait(1f);
		o.WriteLine("E " + g.Coordinator.TutorialId + " " + Speech() + " tabs " + g.GameUI.World.TAB_Tools.Button.gameObject.activeInHierarchy);
		Play.Tap(new Vector2(108, 77)); Play.Wait(0.5f);
		o.WriteLine("F " + g.Coordinator.TutorialId + " " + Speech() + " toolsopen " + g.GameUI.World.TAB_Tools.IsActive);
		Play.Tap(new Vector2(540, 1077)); Play.Wait(0.5f);
		o.WriteLine("G " + g.Coordinator.TutorialId + " " + Speech() + " hoe " + w.TechnologyState.GetToolStock(0) + " melons " + g.SpaceMelons.Amount);
		Play.Tap(new Vector2(108, 77)); Play.Wait(0.5f);
		o.WriteLine("H " + g.Coordinator.TutorialId + " " + Speech() + " toolsopen " + g.GameUI.World.TAB_Tools.IsActive);
		Play.Wait(9f);
		o.WriteLine("I " + g.Coordinator.TutorialId + " " + Speech());
		GrowAt(g, 7, 4);
		Play.Wait(2f);
		o.WriteLine("J " + g.Coordinator.TutorialId + " " + Speech());
		Dump(g);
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

	/// <summary>Job 20: the poop meter pays out only when full, then empties.</summary>
	[Fact]
	public void PoopMeterPaysOutOnlyWhenFull()
	{
		var game = Play.StartInWorld();
		Assert.False(game.InvokePoop());

		// What twenty terraforms deliver (Game.NotifyTerraformBegin).
		game.PoopMeter.Deliver(game.PoopMax, 0f, 0f);
		Assert.True(game.InvokePoop());
		Play.Wait(1.5f);

		Assert.Equal(0f, game.PoopMeter.Amount);
		Assert.True(game.SpaceMelons.Amount >= 80f);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 11: the plant menu refuses a vine the player can't pay for, and sells one for 10 melons.</summary>
	[Fact]
	public void HarvestVineCostsTenMelons()
	{
		var game = Play.StartInWorld();
		Play.TapCell(3, 4);
		var plant = (PlantFriendly)game.WorldManager.World.GetCellEntity_Wrap(new PointH(3, 4), false);
		// Nothing in the scripts opens the menu; open it on the plant as its opener would.
		var menu = Engine.AllObjects<DLG_PlantContextMenu>(true).First();
		menu.Initialise(plant);
		menu.Show();
		Play.Wait(0.5f);

		menu.EnableHarvestVine();
		Assert.False(plant.HasVines);
		Assert.Equal("Insufficient resources", game.DialogBoxes.DLG_GenericMessage.TXT_Title.text);

		game.DeliverResource(new ResourceSet(0, 10f));
		menu.Initialise(plant);
		menu.EnableHarvestVine();
		Assert.True(plant.HasVines);
		Assert.Equal(0f, game.SpaceMelons.Amount);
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
