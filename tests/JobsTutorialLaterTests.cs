using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Jobs 4, 10, 21: what needs a first world played further into the tutorial (GroBots from step 72, camera pan after the rubble).</summary>
public class JobsTutorialLaterTests
{
	static World World => Game.Instance.WorldManager.World;

	static PointH CellUnder(Vector2 screen)
	{
		return World.WrapPoint(new PointH(Scene.Instance.CameraManager.MainCamera.ScreenPointToRay(screen).ProjectTo(Vector3.up).XZ()));
	}

	[Fact]
	public void GroBotPicksARipeMelon()
	{
		var game = JobsWorldEntitiesTests.ContinueFirstWorld();
		Assert.Single(World.GetMotherPlant().PickerBots);
		float melons = game.SpaceMelons.Amount;

		// The melons of the route are ripe; no tap is made from here on.
		for (int i = 0; i < 150 && game.SpaceMelons.Amount == melons; i++) Play.Wait(0.1f);

		Assert.True(game.SpaceMelons.Amount > melons);
		Assert.Contains(World.EPlantFriendlys, p => p.GetState() == Plant.States.Growing);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DragPansOnceTheTutorialAllows()
	{
		var game = JobsWorldEntitiesTests.ContinueFirstWorld();
		Transform camera = game.WorldManager.Camera.transform;
		Play.Wait(1f);
		Vector3 before = camera.position;
		PointerInput.Drag(new Vector2(800f, 1200f), new Vector2(300f, 1200f), 10);
		Play.Wait(0.5f);
		Assert.Equal(before, camera.position);

		// The rubble cleared and Flint heard out, the tutorial lets the camera pan.
		for (int i = 0; i < 5; i++) Play.TapCell(7, 5);
		for (int i = 0; i < 100 && game.Coordinator.TutorialId < 90; i++) Play.Talk();
		Play.Wait(2f);
		// The ground follows the finger: the cell under the finger's start lies under its end.
		Vector2 from = Play.CellPoint(5, 3), to = from + new Vector2(-300f, 0f);
		PointH under = CellUnder(from);
		PointerInput.Drag(from, to, 10);
		Play.Wait(0.5f);
		Assert.Equal(under, CellUnder(to));
		Assert.NotEqual(under, CellUnder(from));
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// The first world's route played on: the rubble cleared, the portal powered and launched, Blast off, the core
	/// and the merchant in space, back down to planet 1, whose visit ends the tutorial (step 300).
	/// </summary>
	static Game PastTheTutorial()
	{
		var game = JobsWorldEntitiesTests.ContinueFirstWorld();
		var ui = game.GameUI;
		// The flea-bot egg the first melons revealed: a melon beside it ends it, its fleas are tapped away (fleas stop the income).
		JobsWorldEntitiesTests.PlantGrow(2, 5);
		PlantMother mother = World.GetMotherPlant();
		for (int i = 0; i < 100 && (World.EntityCount<EFleaBotEgg>() > 0 || mother.IsHostile); i++)
		{
			if (mother.IsHostile)
			{
				PointH melon = World.WrapPoint(new PointH(mother.FleaBots[0].transform.position.XZ()));
				Play.TapCell(melon.PackedX, melon.PackedY);
			}
			Play.Wait(0.2f);
		}
		Assert.False(mother.IsHostile);
		for (int i = 0; i < 5; i++) Play.TapCell(7, 5);
		for (int i = 0; i < 100 && game.Coordinator.TutorialId < 90; i++) Play.Talk();
		JobsWorldEntitiesTests.PlantGrow(9, 5);
		for (int i = 0; i < 200 && game.Coordinator.TutorialId < Coordinator.BackgroundCollectId; i++)
		{
			if (Engine.AllObjects<DDialogTemplate>(false).Any(d => d.gameObject.activeInHierarchy))
				Play.Talk();
			else
				JobsTutorialTests.SpaceStep(game);
			Play.Wait(0.3f);
		}
		Assert.Equal(Coordinator.BackgroundCollectId, game.Coordinator.TutorialId);
		return game;
	}

	/// <summary>The app in the background while the given minutes pass, then back.</summary>
	static void Away(Game game, double minutes)
	{
		Engine.SendPause(true);
		Play.Wait(Play.Frame);
		game.UpdateTime -= TimeSpan.FromMinutes(minutes);
		Engine.SendPause(false);
		Play.Wait(0.5f);
	}

	[Fact]
	public void ReturnAfterTimeAwayOffersTheIncomeToClaimOrDouble()
	{
		var game = PastTheTutorial();
		Play.Wait(2f);

		// Without the GroBot battery nothing is collected in the background: a prompt offers the battery.
		Away(game, 10);
		Assert.True(game.DialogBoxes.DLG_GenericAction.IsActive);
		Assert.Equal("Income", game.DialogBoxes.DLG_GenericAction.TXT_Title.text);
		Assert.False(game.DialogBoxes.DLG_IdleIncome.IsActive);
		Play.Press("BTN_Action");
		Play.Wait(1f);
		Assert.True(game.GameUI.World.TAB_Tools.IsActive);

		// Melons from the store's ad, then the battery bought in the tools tab.
		Play.Press("BTN_Store");
		Play.Wait(0.5f);
		Play.Press("BTN_AdBonus");
		Play.Wait(2f);
		Play.Press("BTN_Tools");
		Play.Wait(0.5f);
		Play.Press("GroBotDuration");
		Play.Wait(0.5f);
		Assert.Equal(1, game.Actions.IdleCollectTech.PurchaseCount);
		Play.Press("BTN_Tools");
		Play.Wait(0.5f);

		float melons = game.SpaceMelons.Amount;
		Away(game, 30);
		var dialog = game.DialogBoxes.DLG_IdleIncome;
		Assert.True(dialog.IsActive);
		Assert.True(game.SpaceMelons.Amount >= melons + 10);

		melons = game.SpaceMelons.Amount;
		Play.Press("BTN_Double");
		Play.Wait(1f);
		Assert.False(dialog.IsActive);
		Assert.True(game.SpaceMelons.Amount >= melons + 10);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Jobs 30 and 47: a new loop keeps the income the last one earned as passive income; past the tutorial, the first
	/// visit of a planet in the new loop plays the planet's Visit conversation.
	/// </summary>
	[Fact]
	public void PrestigeKeepsTheLoopsIncomeAndTheNewLoopsFirstVisitPlaysItsLine()
	{
		var game = PastTheTutorial();
		float income = game.EstimateIncomePerSecond(false);
		Assert.True(income > 0f);

		game.DialogBoxes.DLG_Prestige.Show();
		Play.Wait(0.5f);
		Play.Press("BTN_Accept");
		Play.Wait(4f);

		Assert.Equal(1, game.Stats.PrestigeCount);
		Assert.InRange(game.EstimateIncomePerSecond(true) - game.EstimateIncomePerSecond(false), income * 0.99f, income * 1.01f);

		// What a plant growing complete beside the first portal does; then up to space, planet 1 revealed from its gate
		// icon, then launched to with two taps on it.
		game.WorldManager.World.EntityGet<EPortal>(0).Trigger();
		Play.TalkThrough();
		Play.Press("BTN_BlastOff");
		Play.Wait(1f);
		Play.TalkThrough();
		Play.Press("IMG_Gate(Clone)");
		// Planet 1 lies off screen to the right: drag the view over.
		PointerInput.Drag(new Vector2(900f, 900f), new Vector2(300f, 900f), 10);
		Play.Wait(0.5f);
		Play.TapSpace(game.GetGalaxy(0).Planets[1]);
		Play.TapSpace(game.GetGalaxy(0).Planets[1]);
		Play.Wait(3f);
		Assert.Equal(1, game.CurrentPlanetId);
		Func<bool> visitLine = () => Engine.AllObjects<UnityEngine.UI.Text>(false).Any(t => t.name == "Speech" && t.text.StartsWith("A new planet"));
		for (int i = 0; i < 50 && !visitLine(); i++) Play.Wait(0.1f);
		Assert.True(visitLine());
		Assert.Empty(Engine.Exceptions);
	}
}
