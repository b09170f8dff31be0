using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class JobsWorldEntitiesTests
{
	static World World => Game.Instance.WorldManager.World;

	static Plant PlantAt(int x, int y)
	{
		return World.GetCellEntity_Wrap(new PointH(x, y), true) as Plant;
	}

	/// <summary>Plants at x,y with a seedling from taps on the mother plant, and taps the plant until grown.</summary>
	internal static void PlantGrow(int x, int y)
	{
		for (int i = 0; i < 30 && Game.Instance.SeedlingCharges < 1f; i++) Play.TapCell(4, 3);
		Play.TapCell(x, y);
		Play.Wait(0.2f);
		// Taps the melon where it is drawn: the world wraps, and after a reload the camera may show another copy of the cell.
		for (int i = 0; i < 200 && PlantAt(x, y) != null && !PlantAt(x, y).IsGrown; i++) Play.Tap(Screen(PlantAt(x, y).transform.position));
	}

	static string saved;

	/// <summary>
	/// A game saved after the first world's tutorial up to the rubble: three melons grown, the hoe
	/// bought and used, the alien melon beaten, the GroBot met. Played once, then continued from its save.
	/// </summary>
	internal static Game ContinueFirstWorld()
	{
		if (saved == null)
		{
			Play.StartInWorld();
			PlantGrow(3, 4);
			for (int i = 0; i < 100 && !((PlantFriendly)PlantAt(3, 4)).IsReadyForPick; i++) Play.Wait(0.1f);
			Play.TapCell(3, 4);
			PlantGrow(5, 4);
			Play.Wait(2f);
			// The tutorial's alien melon appears at 7,4, the dirt at 6,4 between it and the melon at 5,4.
			// The hoe bought from the tools tab turns that dirt to grass; two grown melons beside the
			// alien melon beat it.
			Play.Press("BTN_Tools");
			Play.Wait(0.5f);
			Play.Press("Hoe");
			Play.Wait(0.5f);
			Play.Press("BTN_Tools");
			Play.Wait(1f);
			Play.TapCell(6, 4);
			for (int i = 0; i < 100 && CellAt(6, 4) == CellType.Dirt; i++) Play.Wait(0.2f);
			PlantGrow(6, 4);
			PlantGrow(6, 5);
			for (int i = 0; i < 300 && World.EntityCount<EPlant>() > 1; i++) Play.Wait(0.1f);
			for (int i = 0; i < 300 && Game.Instance.Coordinator.TutorialId < 80; i++) Play.Talk();
			Assert.Equal(80, Game.Instance.Coordinator.TutorialId);
			Engine.SendPause(true);
			Play.Wait(0.1f);
			saved = Path.Combine(Path.GetTempPath(), "game-tests", "w2-first-world");
			if (Directory.Exists(saved))
				Directory.Delete(saved, true);
			Play.CopyFolder(Play.DataPath, saved);
		}
		Directory.Delete(Play.DataPath, true);
		Play.CopyFolder(saved, Play.DataPath);
		var game = Play.Restart();
		Play.Wait(1f);
		Play.TalkThrough();
		return game;
	}

	static Vector2 Screen(Vector3 world)
	{
		return Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(world);
	}

	static char CellAt(int x, int y)
	{
		return (char)World.GetCell(new PointH(x, y));
	}

	[Fact]
	public void HoeTurnsDirtToGrass()
	{
		ContinueFirstWorld();
		for (int i = 0; i < 5; i++) Play.TapCell(7, 5);
		for (int i = 0; i < 100 && Game.Instance.Coordinator.TutorialId < 90; i++) Play.Talk();

		Play.TapCell(7, 5);
		Assert.IsType<ETerraform>(World.GetCellEntity(new PointH(7, 5), true));
		for (int i = 0; i < 100 && CellAt(7, 5) == CellType.Dirt; i++) Play.TapCell(7, 5);

		Assert.Equal(CellType.GrassPlantable, CellAt(7, 5));
		Assert.Equal(0, World.EntityCount<ETerraform>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StoneWithoutPickAsksForIt()
	{
		ContinueFirstWorld();

		Play.TapCell(3, 1);
		Play.Wait(0.5f);

		Assert.Equal(CellType.Stone, CellAt(3, 1));
		Assert.Contains(Engine.AllObjects<DLG_MessageBox>(false), d => d.IsActive && d.TXT_Title.text == "Pick Required");
	}

	[Fact]
	public void TappedRubbleClears()
	{
		ContinueFirstWorld();

		for (int i = 0; i < 5; i++) Play.TapCell(7, 5);
		Play.Wait(1f);

		Assert.Equal(0, World.EntityCount<ERubble>());
		Assert.Equal(CellType.Dirt, CellAt(7, 5));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BeatenAlienMelonLeavesAMelonThatStaysAfterReload()
	{
		ContinueFirstWorld();

		Assert.Equal(1, World.EntityCount<EPlant>());
		Assert.Equal(CellType.Plant, CellAt(7, 4));
		Assert.IsType<PlantFriendly>(PlantAt(7, 4));
	}

	[Fact]
	public void FleaEggHatchesFleasATapOnTheirMelonKillsAndAMelonEnds()
	{
		ContinueFirstWorld();
		PlantMother mother = World.GetMotherPlant();

		PlantGrow(3, 5);
		// Fleas hatch on the world clock, which follows the wall clock, and jump onto melons.
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (mother.FleaBots.Count == 0 && clock.Elapsed.TotalSeconds < 15) Play.Wait(0.1f);
		Assert.NotEmpty(mother.FleaBots);
		Assert.True(mother.IsHostile);
		Play.Wait(2f);
		for (int i = 0; i < 10 && mother.FleaBots.Count > 0; i++)
		{
			int fleas = mother.FleaBots.Count;
			PointH melon = World.WrapPoint(new PointH(mother.FleaBots[0].transform.position.XZ()));
			var plant = Assert.IsType<PlantFriendly>(World.GetCellEntity(melon, true));
			bool ready = plant.IsReadyForPick;
			Play.TapCell(melon.PackedX, melon.PackedY);
			Play.Wait(0.2f);
			Assert.True(mother.FleaBots.Count < fleas);
			// The tap that kills a flea does not also pick its melon.
			Assert.Equal(ready, plant.IsReadyForPick);
		}
		Assert.False(mother.IsHostile);

		PlantGrow(2, 5);
		for (int i = 0; i < 100 && World.EntityCount<EFleaBotEgg>() > 0; i++) Play.Wait(0.1f);
		Assert.Equal(0, World.EntityCount<EFleaBotEgg>());
		Assert.NotEqual('f', CellAt(2, 6));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MelonBesideBonusCollectsIt()
	{
		var game = ContinueFirstWorld();

		PlantGrow(8, 4);
		Play.Wait(0.5f);

		Assert.Equal(0, World.EntityCount<ECollectable>());
		Assert.Equal(1, game.Stats.Collectables.Total);
		Assert.True(game.Sequence_Collect.isActiveAndEnabled);
		Play.Wait(6f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MelonBesideAcornTriggersIt()
	{
		var game = ContinueFirstWorld();

		PlantGrow(6, 3);
		Play.Wait(3f);

		Assert.Equal(0, World.EntityCount<EAcorn>());
		Assert.Equal(1, game.Stats.AcornsActivated.Total);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PoweredPortalLaunchesToTheNextPlanet()
	{
		var game = ContinueFirstWorld();
		for (int i = 0; i < 5; i++) Play.TapCell(7, 5);
		for (int i = 0; i < 100 && game.Coordinator.TutorialId < 90; i++) Play.Talk();

		PlantGrow(9, 5);
		Play.Talk(10);
		// The dialog's own (animated) icon.
		game.DialogBoxes.DLG_PlantLaunch.ICO_Icon.sprite = new Sprite();
		Play.TapCell(8, 5);
		var launch = Play.Active<DLG_PlanetLaunch>();
		Assert.True(launch.ICO_Icon.enabled);
		Assert.StartsWith("Planet 0 (", launch.DynamicText.Items[0].text);
		Assert.EndsWith(") to Planet 1", launch.DynamicText.Items[0].text);
		Play.Press("BTN_Launch");
		Play.Wait(3f);

		Assert.Equal(1, game.CurrentPlanetId);
		Assert.Same(game.GetGalaxy(0).Planets[1], World.Planet);
		Assert.True(game.GameUI.World.IsActive);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CoveredPlanetPlaysPlanetComplete()
	{
		var game = ContinueFirstWorld();
		World world = World;
		PointH last = default(PointH);
		for (int y = 0; y < world.Height; y++)
			for (int x = 0; x < world.Width; x++)
				if (CellType.IsAvailable((char)world.GetCell(new PointH(x, y))))
				{
					last = new PointH(x, y);
					world.SetCellType(last, CellType.Plant, EntityLoadState.Initialised);
				}
		world.SetCellType(last, CellType.GrassPlantable, EntityLoadState.Initialised);
		Play.Wait(0.5f);
		Assert.False(world.Planet.Stats.Covered);

		// The player's last plant fills the planet: completion is signalled once.
		string log = JobsPlatformTests.Logged(() =>
		{
			Assert.NotNull(world.CreatePlant(last));
			Play.Wait(0.5f);
		});

		Assert.True(world.Planet.Stats.Covered);
		Assert.True(game.Sequence_PlanetComplete.isActiveAndEnabled);
		Assert.Single(log.Split('\n'), l => l.StartsWith("[Analytics] pcomplete"));
		Play.Wait(5f);
		Assert.False(game.Sequence_PlanetComplete.isActiveAndEnabled);
		Assert.Empty(Engine.Exceptions);
	}
}
