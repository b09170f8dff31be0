using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Jobs 4, 10, 21: what needs a first world played further into the tutorial (GroBots from step 72, camera pan after the rubble).</summary>
public class JobsTutorialLaterTests
{
	static World World => Game.Instance.WorldManager.World;

	static int RevealedCount()
	{
		int n = 0;
		for (int y = 0; y < World.Height; y++)
			for (int x = 0; x < World.Width; x++)
				if (World.GetCell(new PointH(x, y)).Revealed)
					n++;
		return n;
	}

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
	public void DragPansOnceTheTutorialAllowsAndAGrownMelonRevealsFog()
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
		for (int i = 0; i < 100 && game.Coordinator.TutorialId < 90; i++) JobsWorldEntitiesTests.Talk(1);
		Play.Wait(2f);
		// The ground follows the finger: the cell under the finger's start lies under its end.
		Vector2 from = Play.CellPoint(5, 3), to = from + new Vector2(-300f, 0f);
		PointH under = CellUnder(from);
		PointerInput.Drag(from, to, 10);
		Play.Wait(0.5f);
		Assert.Equal(under, CellUnder(to));
		Assert.NotEqual(under, CellUnder(from));

		int revealed = RevealedCount();
		JobsWorldEntitiesTests.PlantGrow(2, 3);
		Play.Wait(1f);
		Assert.True(RevealedCount() > revealed);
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
		for (int i = 0; i < 5; i++) Play.TapCell(7, 5);
		for (int i = 0; i < 100 && game.Coordinator.TutorialId < 90; i++) JobsWorldEntitiesTests.Talk(1);
		JobsWorldEntitiesTests.PlantGrow(9, 5);
		for (int i = 0; i < 200 && game.Coordinator.TutorialId < Coordinator.BackgroundCollectId; i++)
		{
			int id = game.Coordinator.TutorialId;
			if (Engine.AllObjects<DDialogTemplate>(false).Any(d => d.gameObject.activeInHierarchy))
				JobsWorldEntitiesTests.Talk(1);
			else if (id == 100 && game.CurrentPlanetId == 0)
			{
				if (game.DialogBoxes.DLG_PlantLaunch.IsActive) game.DialogBoxes.DLG_PlantLaunch.Launch();
				else Play.TapCell(8, 5);
			}
			else if (id == 110 && ui.World.IsActive) ui.World.BlastOff();
			else if (id == 150 && ui.Planet.IsActive)
				TapSpace(game.Coordinator.Prefabs.Core0.IsTaken() ? game.Galaxy.Merchant.transform : game.Coordinator.Prefabs.Core0.transform);
			else if (id == 200 && ui.Planet.IsActive)
			{
				if (ui.Planet.TAB_PlanetUpgrades.IsActive) ui.Planet.SendBack();
				TapSpace(game.GetGalaxy(0).Planets[1].transform);
				TapSpace(game.GetGalaxy(0).Planets[1].transform);
			}
			Play.Wait(0.3f);
		}
		Assert.Equal(Coordinator.BackgroundCollectId, game.Coordinator.TutorialId);
		return game;
	}

	static void TapSpace(Transform target)
	{
		Play.Tap(Game.Instance.GameUI.Planet.Camera.WorldToScreenPoint(target.position));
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
		game.DialogBoxes.DLG_GenericAction.ShowAction();
		Play.Wait(1f);
		var tools = game.GameUI.World.TAB_Tools;
		Assert.True(tools.IsActive);

		// Melons from the store's ad, then the battery bought in the tools tab.
		var store = (UITTechOffers)game.GameUI.World.TAB_Store;
		store.ToggleSelf();
		Play.Wait(0.5f);
		store.InvokeAdBonus();
		Play.Wait(2f);
		tools.ToggleSelf();
		Play.Wait(0.5f);
		tools.GetComponentsInChildren<UITechItem>().First(t => t.Item == game.Actions.IdleCollectTech).Purchase();
		Play.Wait(0.5f);
		Assert.Equal(1, game.Actions.IdleCollectTech.PurchaseCount);
		tools.ToggleSelf();
		Play.Wait(0.5f);

		float melons = game.SpaceMelons.Amount;
		Away(game, 30);
		var dialog = game.DialogBoxes.DLG_IdleIncome;
		Assert.True(dialog.IsActive);
		Assert.True(game.SpaceMelons.Amount >= melons + 10);

		melons = game.SpaceMelons.Amount;
		dialog.DoubleIncome();
		Play.Wait(1f);
		Assert.False(dialog.IsActive);
		Assert.True(game.SpaceMelons.Amount >= melons + 10);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>Job 30: a new loop keeps the income the last one earned as passive income.</summary>
	[Fact]
	public void PrestigeKeepsTheLoopsIncomeAsPassiveIncome()
	{
		var game = PastTheTutorial();
		float income = game.EstimateIncomePerSecond(false);
		Assert.True(income > 0f);

		((DLG_Prestige)game.DialogBoxes.DLG_Prestige).AcceptPrestige();
		Play.Wait(4f);

		Assert.Equal(1, game.Stats.PrestigeCount);
		Assert.InRange(game.EstimateIncomePerSecond(true) - game.EstimateIncomePerSecond(false), income * 0.99f, income * 1.01f);
		Assert.Empty(Engine.Exceptions);
	}
}
