using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobsTutorialTests
{
	static Game G => Game.Instance;
	static World W => G.WorldManager.World;
	static Coordinator C => G.Coordinator;

	static Text SpeechText()
	{
		return Engine.AllObjects<Text>(false).FirstOrDefault(t => t.gameObject.activeInHierarchy && t.name == "Speech");
	}

	static Plant At(PointH p) => W.GetCellEntity_Wrap(p, true) as Plant;
	static EPlant Enemy => W.Entities.OfType<EPlant>().FirstOrDefault(e => W.GetCell(e.GridPosition).Revealed);

	static void Grow(PointH p, bool pick = false)
	{
		for (int i = 0; i < 200 && At(p) != null && !At(p).IsGrown; i++) { Play.TapCell(p.PackedX, p.PackedY); Play.Wait(0.05f); }
		for (int i = 0; i < 100 && pick && At(p) != null && !At(p).IsReadyForPick; i++) Play.Wait(0.1f);
		if (pick) Play.TapCell(p.PackedX, p.PackedY);
	}

	static void Melons(int n)
	{
		for (int i = 0; i < 5 && G.SpaceMelons.Amount < n; i++)
			foreach (var plant in W.EPlantFriendlys.ToArray()) Grow(plant.GridPosition, true);
	}

	/// <summary>Taps the mother plant for a seedling, then plants at p.</summary>
	static void Plant(PointH p)
	{
		for (int i = 0; i < 30 && G.SeedlingCharges < 1f; i++) Play.TapCell(4, 3);
		Play.TapCell(p.PackedX, p.PackedY);
	}

	static PointH Beside(MapEntity e, char type)
	{
		for (int x = 0; x < W.Width; x++)
			for (int y = 0; y < W.Height; y++)
			{
				var p = new PointH(x, y);
				if (PointH.Distance(p, e.GridPosition) == 1 && (char)W.GetCell(p) == type && W.GetCell(p).Revealed)
					return p;
			}
		return PointH.Invalid;
	}

	/// <summary>
	/// The tutorial's lessons past the first world, as a player plays them: the launch from the powered portal, blast
	/// off, the core, the merchant, planet 1. False when none is due.
	/// </summary>
	internal static bool SpaceStep(Game game)
	{
		int id = game.Coordinator.TutorialId;
		UIGame ui = game.GameUI;
		if (id == 100 && game.CurrentPlanetId == 0)
		{
			if (game.DialogBoxes.DLG_PlantLaunch.IsActive) Play.Press("BTN_Launch");
			else Play.TapCell(8, 5);
		}
		else if (id == 110 && ui.World.IsActive) Play.Press("BTN_BlastOff");
		else if (id == 150 && ui.Planet.IsActive) Play.TapSpace(game.Coordinator.Prefabs.Core0.IsTaken() ? (Component)game.Galaxy.Merchant : game.Coordinator.Prefabs.Core0);
		else if (id == 200 && ui.Planet.IsActive)
		{
			if (ui.Planet.TAB_PlanetUpgrades.IsActive) Play.Back();

			// Two taps on planet 1: select, then launch.
			Play.TapSpace(game.GetGalaxy(0).Planets[1]);
			Play.TapSpace(game.GetGalaxy(0).Planets[1]);
		}
		else return false;
		return true;
	}

	/// <summary>One move of a player who does what the speech (or the stage, when nobody speaks) asks.</summary>
	static void Step()
	{
		Text speech = SpeechText();
		string s = speech != null ? speech.text : "";
		int id = C.TutorialId;
		bool tabLesson = new[] { "Open the", "While we", "Hmm, the h", "Another s", "Nice, now", "Now we can" }.Any(s.StartsWith);
		if (!tabLesson && C.UI.TAB_Tools.IsActive) Play.Press("BTN_Tools");
		else if (s.StartsWith("Let's use")) Plant(new PointH(3, 2));
		else if (s.StartsWith("Nice! The") || s.StartsWith("Keep tap") || s.StartsWith("Your first")) Grow(new PointH(3, 2), true);
		else if (s.StartsWith("It costs") || s.StartsWith("Let's try ano")) Plant(new PointH(5, 4));
		else if (s.StartsWith("Open the") || s.StartsWith("While we")) { Melons(s.StartsWith("Open") ? 3 : 2); Play.Press("BTN_Tools"); }
		else if (s.StartsWith("Hmm, the h")) Play.Press("Hoe");
		else if (s.StartsWith("Another s")) Play.Press("Seeder");
		else if (s.StartsWith("Nice, now") || s.StartsWith("Now we can")) Play.Press("BTN_Tools");
		else if (s.StartsWith("Tap the dirt")) { Play.TapCell(6, 4); hoed = true; }
		else if (s.StartsWith("Let's try and") || s.StartsWith("Hmm, our")) Plant(Beside(Enemy, CellType.GrassPlantable));
		else if (s.StartsWith("I think I s")) for (int k = 0; k < 10; k++) Play.TapCell(7, 5);
		else if (s.Length > 0) Play.Talk();
		else if (id == 40) Grow(new PointH(5, 4));
		else if (id >= 60 && id <= 69 && Enemy != null) foreach (var plant in W.EPlantFriendlys.Where(p => PointH.Distance(p.GridPosition, Enemy.GridPosition) == 1).ToArray()) Grow(plant.GridPosition);
		else if (id == 90 && G.CurrentPlanetId == 0)
		{
			var portal = W.Entities.OfType<EPortal>().First();
			var grown = Beside(portal, CellType.Plant);
			if (grown != PointH.Invalid) Grow(grown); else Plant(Beside(portal, CellType.GrassPlantable));
		}
		else SpaceStep(G);
		Play.Wait(0.3f);
	}

	static bool hoed;

	/// <summary>
	/// Job 46: a new player taps through the intro cinematic, presses Begin and plays every lesson as the speech
	/// asks (plant, grow, harvest, hoe and seeder, the dirt hoed, the alien melon, GroBot, rubble, portal, blast-off,
	/// the core, the merchant) until the visit of planet 1 ends the tutorial and unlocks every action.
	/// </summary>
	[Fact]
	public void TutorialRunsFromTheCinematicToItsLastStage()
	{
		Play.StartInWorld();
		Assert.Equal(20, C.TutorialId);
		Assert.False(G.AllowCameraPan);

		hoed = false;
		for (int i = 0; i < 300 && C.TutorialId < Coordinator.BackgroundCollectId; i++)
			Step();

		Assert.True(hoed);
		Assert.Equal(Coordinator.BackgroundCollectId, C.TutorialId);
		Assert.Equal(1, G.CurrentPlanetId);
		Assert.True(G.AllowCameraPan && G.AllowSeeding && G.AllowTerraform && G.AllowBlastoff);
		Assert.True(W.TechnologyState.GetToolStock(0) > 0);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 47: the first tap on a speaking line completes its typing, the next dismisses it and the conversation moves on.</summary>
	[Fact]
	public void TapCompletesTheTypingThenAdvancesTheConversation()
	{
		Play.Start();
		for (int i = 0; i < 100 && (SpeechText() == null || SpeechText().text.Length < 6); i++)
			Play.Wait(Play.Frame);
		Assert.StartsWith("Mayday", SpeechText().text);
		Assert.NotEqual("Mayday! We're going down!", SpeechText().text);

		Play.Tap(new Vector2(540f, 300f));
		Assert.Equal("Mayday! We're going down!", SpeechText().text);

		Play.Wait(0.5f);
		Play.Tap(new Vector2(540f, 300f));
		Play.Wait(1f);
		Assert.StartsWith("Impact", SpeechText().text);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 49: the dev info page, opened from the settings, shows the build marker and one letter per galaxy and planet.</summary>
	[Fact]
	public void DevInfoPageShowsGalaxyAndPlanetStates()
	{
		Play.StartInWorld();
		Play.Back();
		Play.Press("BTN_Settings");
		Play.Wait(0.5f);
		Play.Press("BTN_DevInfo");
		Play.Wait(0.5f);
		UIDevInfo page = Play.Active<UIDevInfo>();

		Assert.True(page.IsActive);
		Assert.StartsWith("A ", page.TXT_SystemInfo.text);
		Assert.EndsWith("\nGVngggg", page.TXT_SystemInfo.text);
	}

	/// <summary>Job 51: the designer's map generator gives the same hex map for the same seed.</summary>
	[Fact]
	public void MapGeneratorIsRepeatableForASeed()
	{
		Play.Start();
		WorldGenerator generator = new GameObject("Generator").AddComponent<WorldGenerator>();
		generator.Seed = 7;
		generator.GenerateRandom();
		string first = generator.DataStr;
		generator.GenerateRandom();

		Assert.Equal(first, generator.DataStr);
		Assert.Equal(8, generator.DataStr.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);
		Assert.Contains("D", first);
		Assert.Contains(".", first);

		// A small map still keeps both land and water
		generator.Width = generator.Height = 2;
		generator.GenerateRandom();
		Assert.Contains("D", generator.DataStr);
		Assert.Contains(".", generator.DataStr);
	}
}
