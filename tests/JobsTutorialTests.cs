using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobsTutorialTests
{
	static Game G => Game.Instance;
	static World W => G.WorldManager.World;
	static Coordinator C => G.Coordinator;
	static readonly Vector2 ToolsTab = new Vector2(108f, 77f);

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

	static void TapSpace(Transform target)
	{
		Play.Tap(G.GameUI.Planet.Camera.WorldToScreenPoint(target.position));
	}

	/// <summary>One move of a player who does what the speech (or the stage, when nobody speaks) asks.</summary>
	static void Step()
	{
		Text speech = SpeechText();
		string s = speech != null ? speech.text : "";
		int id = C.TutorialId;
		bool tabLesson = new[] { "Open the", "While we", "Hmm, the h", "Another s", "Nice, now", "Now we can" }.Any(s.StartsWith);
		if (!tabLesson && C.UI.TAB_Tools.IsActive) Play.Tap(ToolsTab);
		else if (s.StartsWith("Let's use")) Plant(new PointH(3, 2));
		else if (s.StartsWith("Nice! The") || s.StartsWith("Keep tap") || s.StartsWith("Your first")) Grow(new PointH(3, 2), true);
		else if (s.StartsWith("It costs") || s.StartsWith("Let's try ano")) Plant(new PointH(5, 4));
		else if (s.StartsWith("Open the") || s.StartsWith("While we")) { Melons(s.StartsWith("Open") ? 3 : 2); Play.Tap(ToolsTab); }
		else if (s.StartsWith("Hmm, the h")) Play.Tap(new Vector2(540f, 1100f));
		else if (s.StartsWith("Another s")) Play.Tap(new Vector2(540f, 950f));
		else if (s.StartsWith("Nice, now") || s.StartsWith("Now we can")) Play.Tap(ToolsTab);
		else if (s.StartsWith("Let's try and") || s.StartsWith("Hmm, our")) Plant(Beside(Enemy, CellType.GrassPlantable));
		else if (s.StartsWith("I think I s")) for (int k = 0; k < 10; k++) Play.TapCell(7, 5);
		else if (s.Length > 0) Play.Tap(new Vector2(540f, speech.transform.parent.name == "DLG_Inline" ? 1700f : 300f));
		else if (id == 40) Grow(new PointH(5, 4));
		else if (id >= 60 && id <= 69 && Enemy != null) foreach (var plant in W.EPlantFriendlys.Where(p => PointH.Distance(p.GridPosition, Enemy.GridPosition) == 1).ToArray()) Grow(plant.GridPosition);
		else if (id == 90 && G.CurrentPlanetId == 0)
		{
			var portal = W.Entities.OfType<EPortal>().First();
			var grown = Beside(portal, CellType.Plant);
			if (grown != PointH.Invalid) Grow(grown); else Plant(Beside(portal, CellType.GrassPlantable));
		}
		else if (id == 100 && G.CurrentPlanetId == 0)
		{
			if (G.DialogBoxes.DLG_PlantLaunch.IsActive) G.DialogBoxes.DLG_PlantLaunch.Launch();
			else Play.TapCell(8, 5);
		}
		else if (id == 110 && G.GameUI.World.IsActive) G.GameUI.World.BlastOff();
		else if (id == 150 && G.GameUI.Planet.IsActive) TapSpace(C.Prefabs.Core0.IsTaken() ? G.Galaxy.Merchant.transform : C.Prefabs.Core0.transform);
		else if (id == 200 && G.GameUI.Planet.IsActive)
		{
			if (G.GameUI.Planet.TAB_PlanetUpgrades.IsActive) G.GameUI.Planet.SendBack();
			// Two taps on planet 1: select, then launch.
			TapSpace(G.GetGalaxy(0).Planets[1].transform);
			TapSpace(G.GetGalaxy(0).Planets[1].transform);
		}
		Play.Wait(0.3f);
	}

	/// <summary>
	/// Job 46: a new player taps through the intro cinematic, presses Begin and plays every lesson as the speech
	/// asks (plant, grow, harvest, hoe and seeder, the alien melon, GroBot, rubble, portal, blast-off, the core,
	/// the merchant) until the visit of planet 1 ends the tutorial and unlocks every action.
	/// </summary>
	[Fact]
	public void TutorialRunsFromTheCinematicToItsLastStage()
	{
		Play.StartInWorld();
		Assert.Equal(20, C.TutorialId);
		Assert.False(G.AllowCameraPan);

		for (int i = 0; i < 300 && C.TutorialId < Coordinator.BackgroundCollectId; i++)
			Step();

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

	/// <summary>Job 49: the dev info page, opened by navigation, shows the build marker and one letter per galaxy and planet.</summary>
	[Fact]
	public void DevInfoPageShowsGalaxyAndPlanetStates()
	{
		Play.Start();
		UIDevInfo page = Engine.AllObjects<UIDevInfo>(true).First();
		Play.Active<UIGame>().NavigateTo(page);
		Play.Wait(0.5f);

		Assert.True(page.IsActive);
		Assert.StartsWith("A ", page.TXT_SystemInfo.text);
		Assert.EndsWith("\nGUngggg", page.TXT_SystemInfo.text);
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
	}
}
