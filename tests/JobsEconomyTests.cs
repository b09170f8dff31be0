/*
 * Drives the game frame by frame to check its economy: seedling refill and plant growth over time,
 * daily cores, buying tools and abilities with melons, store ads, achievements, the statistics
 * page and saving an active ability. Most tests start from PlayToTabs, then press buttons by name
 * and wait simulated seconds with Play.Wait before asserting on game state and on UI text. Each
 * test ends by asserting that Engine.Exceptions is empty, so anything recorded there during the
 * frames fails the test even when the checked values are right.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 3, 4, 5, 31, 32, 33, 37, 38, 48. The game measures time by the wall clock against Game.UpdateTime
/// (DateTime.UtcNow - UpdateTime each frame and on resume), so time is made to pass by moving that stored time back.
/// </summary>
public class JobsEconomyTests
{
	/// <summary>
	/// Taps the screen point where the main camera shows the world point built from the cell.
	/// </summary>
	static void TapAt(PointH cell)
	{
		Play.Tap(Scene.Instance.CameraManager.MainCamera.WorldToScreenPoint(cell.ToVector2().Y(0f)));
	}

	/// <summary>Lets the given seconds pass on the game's clock, then runs one frame.</summary>
	static void Pass(Game game, double seconds)
	{
		game.UpdateTime -= TimeSpan.FromSeconds(seconds);
		// One frame is enough for the moved clock to be applied, so the caller can assert right
		// after Pass returns.
		Play.Wait(Play.Frame);
	}

	static Text ActiveText(string name)
	{
		// Inactive Texts with the same name, such as ones in hidden panels, are passed over. Gives
		// null when no active one exists.
		return Engine.AllObjects<Text>(false).FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);
	}

	/// <summary>The tutorial played to where the tab bar shows (stage 41): plant, let it grow, plant again, harvest; then the sensor line is tapped away.</summary>
	static Game PlayToTabs()
	{
		var game = Play.StartInWorld();
		var world = game.WorldManager.World;
		// The rounds are capped at 8, so a tutorial that never reaches stage 41 ends the loop and
		// fails the tab-bar assert instead of running on.
		for (int step = 0; step < 8 && game.Coordinator.TutorialId < 41; step++)
		{
			var plant = world.EPlantFriendlys.FirstOrDefault(p => p.IsReadyForPick);
			if (plant != null)
				TapAt(plant.GridPosition);
			Play.Wait(1f);
			// A new plant is placed only when at least one whole seedling charge is available.
			if (game.SeedlingCharges >= 1f)
			{
				// Picks the revealed fertile cell farthest from every existing plant. With no
				// plants yet, every cell scores 99 and the stable sort keeps FindCells order, so
				// the first revealed cell is taken.
				TapAt(world.FindCells(CellType.Fertile).Where(c => world.GetCell(c).Revealed)
					.OrderByDescending(c => world.EPlantFriendlys.Select(p => PointH.Distance(p.GridPosition, c)).DefaultIfEmpty(99).Min()).First());
			}
			Play.Wait(1f);
			// 25 s is enough both to grow a plant and to refill the seedlings, as the first test
			// below checks.
			Pass(game, 25);
			Play.Wait(2f);
		}
		Assert.True(game.Coordinator.UI.PANEL_Tabs.gameObject.activeInHierarchy);
		Play.Tap(new Vector2(540f, 300f));
		Play.Wait(1f);
		return game;
	}

	[Fact]
	public void LiveTickRefillsSeedlingsAndGrowsThePlant()
	{
		var game = Play.StartInWorld();
		var world = game.WorldManager.World;
		TapAt(world.FindCells(CellType.Fertile)[0]);
		Play.Wait(0.5f);
		// Single also asserts that the one tap made exactly one plant.
		var plant = world.EPlantFriendlys.Single();
		Assert.True(game.SeedlingCharges < 1f);
		Assert.False(plant.IsGrown);

		Pass(game, 25);

		// After 25 s the charges are back at the seeder's full stock, not beyond it.
		Assert.Equal(game.TechnologyGlobal.State.Seeder.Stock, game.SeedlingCharges);
		Assert.True(plant.IsGrown);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ResumeAfterTimeAwayCatchesUpGrowthAndSeedlings()
	{
		var game = Play.StartInWorld();
		var world = game.WorldManager.World;
		TapAt(world.FindCells(CellType.Fertile)[0]);
		Play.Wait(0.5f);
		var plant = world.EPlantFriendlys.Single();
		// The game is paused for a frame before the clock is moved, so the 10 minutes are applied
		// by the resume path rather than by a running frame.
		Engine.SendPause(true);
		Play.Wait(Play.Frame);

		game.UpdateTime -= TimeSpan.FromMinutes(10);
		Engine.SendPause(false);
		Play.Wait(Play.Frame);

		Assert.True(plant.IsGrown);
		Assert.Equal(game.TechnologyGlobal.State.Seeder.Stock, game.SeedlingCharges);
		// Resuming must bring UpdateTime up to now; left 10 minutes behind, the same time would be
		// counted again.
		Assert.True(game.TimeSinceUpdate < TimeSpan.FromSeconds(5));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void NewDayPaysDailyPlanetCores()
	{
		var game = PlayToTabs();
		Play.Press("BTN_Store");
		Play.Wait(0.5f);
		// As in UnlockFreeGrow, the store's ad bonus adds melons before the purchase.
		Play.Press("BTN_AdBonus");
		Play.Wait(2f);
		var daily = game.TechnologyGlobal.GetItem("Daily Cores");
		Assert.True(game.TechnologyGlobal.Purchase(daily));
		Assert.Equal(1, game.TechnologyGlobal.State.PlanetCoresPerDay);
		float cores = game.PlanetCores.Amount;

		// A whole day is moved back at once; the 3 s that follow run more frames before the amount
		// is read.
		Pass(game, TimeSpan.FromDays(1).TotalSeconds);
		Play.Wait(3f);

		Assert.Equal(cores + 1, game.PlanetCores.Amount);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BuyingTheHoeInTheToolsTabPaysAMelonAndAddsTheTool()
	{
		var game = PlayToTabs();
		Play.Press("BTN_Tools");
		Play.Wait(0.5f);
		float melons = game.SpaceMelons.Amount;
		// The tile shows the tool's name, price and level.
		Text tile = Engine.AllObjects<UITechItem>(false).First(t => t.name == "Hoe").GetComponentInChildren<Text>();
		// The tile reads name, price and level, each separated by two spaces. Buying once moves
		// the price from 1 to 2 and the level from 0 to 1, as the later assert shows.
		Assert.Equal("Hoe  1  Level 0", tile.text);

		Play.Press("Hoe");
		Play.Wait(0.5f);

		Assert.Equal(melons - 1, game.SpaceMelons.Amount);
		Assert.Equal(1, game.WorldManager.World.TechnologyState.GetToolStock(0));
		Assert.Equal("Hoe  2  Level 1", tile.text);

		// The upgrades tab's tiles grow into their slots: each ends a spacing above the next.
		Play.Press("BTN_Upgrades");
		Play.Wait(0.1f);
		var list = game.GameUI.World.TAB_Upgrades.ItemPrefab.transform.parent.GetComponent<UIVerticalLayoutEased>();
		var tiles = list.GetComponentsInChildren<UITechItem>().Select(t => (RectTransform)t.transform).ToArray();
		// Tile 0's bottom edge must sit one spacing above tile 1's top edge, to 2 decimal places.
		// For example, with tile 1's top at -120 and a spacing of 10, tile 0's offsetMin.y must be
		// -110.
		Assert.Equal(tiles[1].offsetMax.y + list.Spacing, tiles[0].offsetMin.y, 2);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TooFewMelonsPromptsAndLeadsToTheStore()
	{
		var game = PlayToTabs();
		var world = game.GameUI.World;
		Play.Press("BTN_Tools");
		Play.Wait(0.5f);
		float melons = game.SpaceMelons.Amount;

		// This item costs more than the player holds here, so the dialog opens and no melons are
		// taken.
		Play.Press("GroBotDuration");
		Play.Wait(0.5f);
		var box = Play.Active<DLG_ActionBox>();
		Assert.Equal("Need more Space Melons", box.TXT_Title.text);
		Assert.Equal(melons, game.SpaceMelons.Amount);

		// The dialog's action button must both open the store tab and close the dialog.
		Play.Press("BTN_Action");
		Play.Wait(1f);
		Assert.True(world.TAB_Store.IsActive);
		Assert.Null(Play.Active<DLG_ActionBox>());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StoreAdsGiveMelonsAndStartTheDoubleBoost()
	{
		var game = PlayToTabs();
		var store = (UITTechOffers)game.GameUI.World.TAB_Store;
		Play.Press("BTN_Store");
		Play.Wait(0.5f);
		float melons = game.SpaceMelons.Amount;

		Play.Press("BTN_AdBonus");
		Play.Wait(2f);
		Assert.Equal(melons + 100, game.SpaceMelons.Amount);

		// As in the ability test, 12 s covers the ad manager's wait before the next rewarded video
		// is ready.
		Play.Wait(12f);
		Play.Press("BTN_AdDouble");
		Play.Wait(1f);
		Assert.True(store.DoubleAbility.IsActive);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FirstHarvestPromotesAnAchievementThatPaysACore()
	{
		var game = Play.StartInWorld();
		var world = game.WorldManager.World;
		TapAt(world.FindCells(CellType.Fertile)[0]);
		Play.Wait(0.5f);
		var plant = world.EPlantFriendlys.Single();
		// Up to 4 rounds of 21 s each, stopping at the first melon. A ripe plant is tapped to
		// harvest it.
		for (int i = 0; i < 4 && game.SpaceMelons.Amount == 0; i++)
		{
			Pass(game, 21);
			Play.Wait(1f);
			// No core may arrive before the harvest, so the one counted at the end can only come
			// from the achievement.
			Assert.Equal(0, game.PlanetCores.Amount);
			if (plant.IsReadyForPick)
				TapAt(plant.GridPosition);
			Play.Wait(1f);
		}

		Assert.Equal(1, game.SpaceMelons.Amount);
		Assert.Equal("First Harvest 1", ActiveText("TXT_Name").text);
		Assert.Equal(1, game.PlanetCores.Amount);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StatsPageListsPlayTimeAchievementsAndGalaxies()
	{
		var game = PlayToTabs();
		var stats = game.GameUI.World.TAB_Statistics;

		Play.Press("BTN_Statistics");
		Play.Wait(0.5f);

		Assert.True(stats.IsActive);
		Assert.NotNull(ActiveText("TXT_ActiveGameTime"));
		double plants = game.Stats.GetStat(GameStats.StatTypes.PlantCount, GameStats.StatScopes.Total);
		Assert.True(plants > 0);
		Assert.Contains("Plants " + UIGame.StringifyValue(plants, false), ActiveText("TXT_Totals").text);
		// One UIAchievement per level of each achievement: two achievements with 3 and 2 levels
		// give 5 rows.
		Assert.Equal(game.Achievements.GetComponentsInChildren<Achievement>().Sum(a => a.Levels.Length), stats.GetComponentsInChildren<UIAchievement>().Length);
		Assert.Equal(game.Galaxies.Length, stats.GetComponentsInChildren<UIBonusGalaxy>().Length);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>The abilities tab opened and FreeGrow unlocked with its button, paid with melons from the store's ad.</summary>
	static Ability UnlockFreeGrow(Game game)
	{
		Play.Press("BTN_Store");
		Play.Wait(0.5f);
		Play.Press("BTN_AdBonus");
		Play.Wait(2f);
		Play.Press("BTN_Abilities");
		Play.Wait(0.5f);
		Play.Press("BTN_Unlock");
		Play.Wait(0.5f);
		return game.Actions.FreeGrow;
	}

	[Fact]
	public void InvokedAbilityRunsItsDurationThenCoolsDownUntilAnAdResetsIt()
	{
		var game = PlayToTabs();
		// The 100 is the ad bonus UnlockFreeGrow collects. For example, 5 melons become 105 after
		// the ad and 85 after the unlock costs 20.
		float melons = game.SpaceMelons.Amount + 100f;
		var ability = UnlockFreeGrow(game);
		Assert.True(ability.Unlocked);
		Assert.Equal(melons - 20, game.SpaceMelons.Amount);

		Play.Press("BTN_Invoke");
		Play.Wait(0.5f);
		Assert.True(ability.IsActive);
		Assert.True(game.HasFreeGrowth);

		// One second past the duration, so the ability has surely ended by the single frame Pass
		// runs.
		Pass(game, ability.Duration + 1);
		Assert.False(ability.IsActive);
		Assert.False(game.HasFreeGrowth);
		// After running, the ability is cooling down and cannot be invoked again until an ad
		// resets it.
		Assert.False(ability.IsReady);

		// The ad button shows once the next rewarded video has loaded (the manager waits 10 s between loads).
		Play.Wait(12f);
		Play.Press("BTN_WatchAd");
		Play.Wait(1f);
		Assert.True(ability.IsReady);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ActiveAbilitySurvivesSaveAndLoad()
	{
		var game = PlayToTabs();
		UnlockFreeGrow(game);
		Play.Press("BTN_Invoke");
		Play.Wait(0.5f);
		// Restart follows a paused frame, so the state checked afterwards is what the game held at
		// that pause.
		Engine.SendPause(true);
		Play.Wait(Play.Frame);

		game = Play.Restart();

		var ability = game.Actions.FreeGrow;
		Assert.True(ability.Unlocked);
		Assert.True(ability.IsActive);
		Assert.True(game.HasFreeGrowth);
		Assert.Empty(Engine.Exceptions);
	}
}
