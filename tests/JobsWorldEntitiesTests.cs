using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class JobsWorldEntitiesTests
{
	readonly ITestOutputHelper o;
	public JobsWorldEntitiesTests(ITestOutputHelper o) { this.o = o; }

	void Dump(string tag)
	{
		var game = Game.Instance;
		var c = game.Coordinator;
		o.WriteLine("== " + tag + " t=" + Time.time + " tut=" + c.TutorialId + " melons=" + game.Resources[0].Amount + " seeds=" + game.SeedlingCharges);
		foreach (var t in Engine.AllObjects<UnityEngine.UI.Text>(false).Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)))
			o.WriteLine("  " + t.name + ": " + t.text);
		var w = game.WorldManager.World;
		if (w != null)
		{
			o.WriteLine("  world " + w.Planet.Name);
			foreach (var e in w.Entities)
				o.WriteLine("  ent " + e.GetType().Name + " " + e.GridPosition + (e is Plant ? " g=" + ((Plant)e).GrowthProgress : ""));
			for (int y = w.Height - 1; y >= 0; y--)
			{
				string row = "  ";
				for (int x = 0; x < w.Width; x++) { var cell = w.GetCell(new PointH(x, y)); row += (char)cell + (cell.Revealed ? " " : "?"); }
				o.WriteLine(row);
			}
		}
		foreach (var x in Engine.Exceptions) o.WriteLine("EXC " + x);
		Engine.Exceptions.Clear();
	}

	static World World => Game.Instance.WorldManager.World;

	static Plant PlantAt(int x, int y)
	{
		return World.GetCellEntity_Wrap(new PointH(x, y), true) as Plant;
	}

	static void Talk(int taps)
	{
		for (int i = 0; i < taps; i++) { Play.Tap(new Vector2(540f, 300f)); Play.Wait(0.2f); }
	}

	/// <summary>Plants at x,y with a seedling from taps on the mother plant, and taps the plant until grown.</summary>
	static void PlantGrow(int x, int y)
	{
		for (int i = 0; i < 30 && Game.Instance.SeedlingCharges < 1f; i++) Play.TapCell(4, 3);
		Play.TapCell(x, y);
		Play.Wait(0.2f);
		for (int i = 0; i < 200 && PlantAt(x, y) != null && !PlantAt(x, y).IsGrown; i++) Play.TapCell(x, y);
	}

	static string saved;
	static System.Action<string> Dbg;

	/// <summary>
	/// A game saved after the first world's tutorial up to the rubble: three melons grown, the hoe
	/// bought, the alien melon beaten, the GroBot met. Played once, then continued from its save.
	/// </summary>
	static Game ContinueFirstWorld()
	{
		if (saved == null)
		{
			Play.StartInWorld();
			PlantGrow(3, 4);
			for (int i = 0; i < 100 && !((PlantFriendly)PlantAt(3, 4)).IsReadyForPick; i++) Play.Wait(0.1f);
			Play.TapCell(3, 4);
			PlantGrow(5, 4);
			Play.Wait(2f);
			// The tutorial's alien melon appears at 7,4; two grown melons beside it beat it, the
			// hoe bought from the tools tab in between.
			PlantGrow(6, 4);
			Play.Tap(new Vector2(108f, 77f));
			Play.Wait(0.5f);
			Play.Tap(new Vector2(540f, 1077f));
			Play.Wait(0.5f);
			Play.Tap(new Vector2(108f, 77f));
			PlantGrow(6, 3);
			for (int i = 0; i < 300 && World.EntityCount<EPlant>() > 1; i++) Play.Wait(0.1f);
			for (int i = 0; i < 100 && Game.Instance.Coordinator.TutorialId < 80; i++) Talk(1);
			Dbg?.Invoke("before save");
			Engine.SendPause(true);
			Play.Wait(0.1f);
			saved = Path.Combine(Path.GetTempPath(), "game-tests", "w2-first-world");
			if (Directory.Exists(saved))
				Directory.Delete(saved, true);
			Copy(Play.DataPath, saved);
		}
		Directory.Delete(Play.DataPath, true);
		Copy(saved, Play.DataPath);
		var game = Play.Restart();
		Play.Wait(1f);
		return game;
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (var f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (var d in Directory.GetDirectories(from))
			Copy(d, Path.Combine(to, Path.GetFileName(d)));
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
	public void Debug()
	{
		Dbg = Dump;
		var game = ContinueFirstWorld();
		Dump("restored");
	}

	[Fact]
	public void HoeTurnsDirtToGrass()
	{
		ContinueFirstWorld();

		Play.TapCell(7, 3);
		Assert.IsType<ETerraform>(World.GetCellEntity(new PointH(7, 3), true));
		for (int i = 0; i < 100 && CellAt(7, 3) == CellType.Dirt; i++) Play.TapCell(7, 3);

		Assert.Equal(CellType.GrassPlantable, CellAt(7, 3));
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
		Assert.Equal("Pick Required", Game.Instance.DialogBoxes.DLG_GenericMessageImg.TXT_Title.text);
		Assert.True(Game.Instance.DialogBoxes.DLG_GenericMessageImg.IsActive);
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
	public void GrownMelonKillsThornRootsAndTheirThorns()
	{
		ContinueFirstWorld();
		Assert.Equal(0, World.EntityCount<EPlant>(new PointH(7, 4), 0));

		PlantGrow(6, 2);
		for (int i = 0; i < 100 && World.EntityCount<EThornRoots>() > 0; i++) Play.Wait(0.1f);
		Play.Wait(1f);

		Assert.Equal(0, World.EntityCount<EThornRoots>());
		Assert.Equal(0, World.EntityCount<EThorns>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FleaEggHatchesFleasATapKillsAndAMelonEnds()
	{
		ContinueFirstWorld();
		PlantMother mother = World.GetMotherPlant();

		PlantGrow(3, 5);
		for (int i = 0; i < 400 && mother.FleaBots.Count == 0; i++) Play.Wait(0.1f);
		Assert.NotEmpty(mother.FleaBots);
		Play.Tap(Screen(mother.FleaBots[0].transform.position));
		Play.Wait(0.2f);
		Assert.Empty(mother.FleaBots);

		PlantGrow(2, 5);
		for (int i = 0; i < 100 && World.EntityCount<EFleaBotEgg>() > 0; i++) Play.Wait(0.1f);
		Assert.Equal(0, World.EntityCount<EFleaBotEgg>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MelonBesideBonusCollectsIt()
	{
		var game = ContinueFirstWorld();
		Play.TapCell(7, 3);
		for (int i = 0; i < 100 && CellAt(7, 3) == CellType.Dirt; i++) Play.TapCell(7, 3);

		PlantGrow(7, 3);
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

		PlantGrow(6, 2);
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
		for (int i = 0; i < 100 && game.Coordinator.TutorialId < 90; i++) Talk(1);

		PlantGrow(9, 5);
		Talk(10);
		Play.TapCell(8, 5);
		Play.Active<DLG_PlanetLaunch>().Launch();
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
		for (int y = 0; y < world.Height; y++)
			for (int x = 0; x < world.Width; x++)
				if (CellType.IsAvailable((char)world.GetCell(new PointH(x, y))) && world.GetCellEntity(new PointH(x, y), true) == null)
					world.SetCellType(new PointH(x, y), CellType.Plant, EntityLoadState.Initialised);

		Engine.SendPause(true);
		Engine.SendPause(false);
		Play.Wait(1f);

		Assert.True(world.Planet.Stats.Covered);
		Assert.True(game.Sequence_PlanetComplete.isActiveAndEnabled);
		Play.Wait(5f);
		Assert.False(game.Sequence_PlanetComplete.isActiveAndEnabled);
		Assert.Empty(Engine.Exceptions);
	}
}
