/*
 * Drives the whole game as a simulated player through `Play` (taps, named button presses, waits,
 * restarts) and checks start-up, saving, store purchases, Play Games sign-in and cloud saves,
 * settings, reminders and the back-key menu. Small helpers build on each other: `StartPastIntro`
 * gets into the world, `OpenMenu` and `OpenSettings` reach the menu pages from there, and
 * `InTheStore` opens the store tab. State lives on between steps in `Game.Instance`,
 * `Scene.Instance`, `PlayerPrefs` and the data folder, which `Play.Restart` reads back. `Logged`
 * captures console output so service calls can be checked by their log lines.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Jobs 2, 6, 34-36, 39-45, 50: starting and continuing, saves, services, settings, menu.</summary>
public class JobsPlatformTests
{
	/// <summary>Past the intro conversation: taps its lines (the large speech box at the bottom) away.</summary>
	static Game StartPastIntro()
	{
		Game game = Play.StartInWorld();
		// Each tap is followed by half a second of waiting, and three such taps are what the intro
		// takes here.
		for (int i = 0; i < 3; i++)
		{
			Play.Tap(new Vector2(540f, 300f));
			Play.Wait(0.5f);
		}
		return game;
	}

	static UIMenu OpenMenu()
	{
		// The back key opens the menu from the world; a second Back closes it again, as the
		// back-key test checks.
		Play.Back();
		return Play.Active<UIMenu>();
	}

	/// <summary>What the game prints to standard output while <paramref name="play"/> runs.</summary>
	internal static string Logged(Action play)
	{
		// Every line the game writes goes into this writer; callers split the result on '\n' to
		// count or find single lines.
		var output = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(output);
		try
		{
			play();
		}
		finally
		{
			// Restoring in `finally` puts the real console back even when `play` throws, so later
			// tests do not write into this writer.
			Console.SetOut(stdout);
		}
		return output.ToString();
	}

	static void OpenSettings()
	{
		// The settings button sits in the menu, so the menu must be open first.
		OpenMenu();
		Play.Press("BTN_Settings");
		Play.Wait(0.5f);
	}

	[Fact]
	public void NewGameReachesWorldAndSecondStartContinuesOnThePlanetView()
	{
		Game game = Play.StartInWorld();
		Assert.True(game.GameUI.World.IsActive);
		Assert.True(game.IsLoaded());
		// A grown melon at 3,4 reveals the flea-bot egg at 2,6.
		JobsWorldEntitiesTests.PlantGrow(3, 4);

		Play.BlastOff(game);
		Play.Wait(0.5f);
		// Pausing writes the save, so the restart below has the blast-off state to continue from.
		Engine.SendPause(true);

		// The restart shows the planet view of galaxy 0 rather than the world, because the game
		// was saved after blasting off.
		game = Play.Restart();
		Assert.True(game.IsLoaded());
		Assert.True(game.GameUI.Planet.IsActive);
		Assert.False(game.GameUI.World.IsActive);
		Assert.Equal(0, game.CurrentGalaxyId);

		// Back in the world, the egg revealed before the save answers a tap.
		Play.Press("BTN_Launch");
		Play.Wait(1f);
		// Any conversation is cleared before the cell is tapped.
		Play.TalkThrough();
		Play.TapCell(2, 6);
		Play.Wait(0.5f);
		Assert.Equal("Fleas!", game.GameUI.World.InfoTracker.TXT_Title.text);
	}

	[Fact]
	public void PauseSavesAndWritesThumbnails()
	{
		Game game = StartPastIntro();
		// The planet view renders the thumbnails.
		Play.BlastOff(game);
		Play.Wait(0.5f);
		// Blasting off alone writes no save; only the pause below does.
		Assert.False(PlayerPrefs.HasKey(Persistence.GameSaveKey));

		Engine.SendPause(true);

		Assert.True(PlayerPrefs.HasKey(Persistence.GameSaveKey));
		// The pause also writes the thumbnail file for galaxy 0, planet 0 into the data folder.
		Assert.True(File.Exists(Path.Combine(Play.DataPath, "THUMB_G0P0.jpg")));
	}

	[Fact]
	public void BannerAdGrantsItsBonusWhileShown()
	{
		Game game = StartPastIntro();
		float income = game.TechnologyGlobal.State.MelonIncomeFactor;
		OpenSettings();

		// The current culture is switched only around the toggle and restored in `finally`, so
		// other tests keep their culture.
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		// A phone whose language writes decimals with a comma reads the bonus "*=1.1" the same.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			Play.Press("TGL_BannerAds = true");
			Play.Wait(1f);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
		Assert.True(Scene.Instance.AdvertManager.BannerVisible);
		// Compared to 3 decimal places: a factor of 1.0 becomes 1.1 while the banner is shown.
		Assert.Equal(income * 1.1f, game.TechnologyGlobal.State.MelonIncomeFactor, 3);

		Play.Press("TGL_BannerAds = false");
		Play.Wait(1f);
		Assert.False(Scene.Instance.AdvertManager.BannerVisible);
		// Hiding the banner returns the factor to its earlier value, so the bonus is removed
		// rather than applied a second time.
		Assert.Equal(income, game.TechnologyGlobal.State.MelonIncomeFactor, 3);
	}

	/// <summary>The store tab's offers, as a player reaches them once the tutorial shows the tab bar.</summary>
	static Game InTheStore()
	{
		Game game = StartPastIntro();
		// Shows the tab bar directly instead of playing the tutorial up to that point.
		game.Coordinator.UI.PANEL_Tabs.gameObject.SetActive(true);
		Play.Press("BTN_Store");
		Play.Wait(0.5f);
		return game;
	}

	[Fact]
	public void UnpaidPurchaseGrantsNothingAndOnlyAPaidOneGrants()
	{
		Game game = InTheStore();
		TechItem pack = game.TechnologyOffers.GetItem("Melon Pack");
		float melons = game.SpaceMelons.Amount;

		Play.Press("Melon Pack");
		Play.Wait(0.5f);
		Assert.Equal(melons, game.SpaceMelons.Amount);
		Assert.Equal(0, pack.PurchaseCount);
		// With nothing paid, restoring purchases reports false.
		Assert.False(Scene.Instance.PurchaseManager.RestorePurchases());

		// Marks the product id as paid; the next press then grants the pack once, adding 1000
		// melons.
		UnityPurchasing.SetPaidForTest("melon_pack");
		Play.Press("Melon Pack");
		Play.Wait(0.5f);
		Assert.Equal(1, pack.PurchaseCount);
		Assert.Equal(melons + 1000f, game.SpaceMelons.Amount);
	}

	[Fact]
	public void ALinkItemOpensItsPageAndIsGrantedOnce()
	{
		Game game = InTheStore();
		TechItem like = game.TechnologyOffers.GetItem("Like");
		float cores = game.PlanetCores.Amount;

		Play.Press("Like");
		Play.Wait(2f);
		Assert.Equal(1, like.PurchaseCount);
		Assert.Equal(cores + 1f, game.PlanetCores.Amount);

		// A second press neither raises the count nor grants another core.
		Play.Press("Like");
		Play.Wait(2f);
		Assert.Equal(1, like.PurchaseCount);
		Assert.Equal(cores + 1f, game.PlanetCores.Amount);
	}

	[Fact]
	public void PlayGamesSignInShowsTheUserReportsAchievementsAndSignOutEndsIt()
	{
		Game game = StartPastIntro();
		// A grown plant gives the Gardener achievement progress to report.
		Play.TapCell(3, 4);
		// At most 80 more taps, until the total plant count is non-zero, so a plant that never
		// grows ends in a failed assertion rather than an endless loop.
		for (int i = 0; i < 80 && game.Stats.GetStat(GameStats.StatTypes.PlantCount, GameStats.StatScopes.Total) == 0; i++)
			Play.TapCell(3, 4);
		OpenMenu();
		Assert.False(GPGames.Instance.IsLoggedIn);

		string log = Logged(() =>
		{
			Play.Press("BTN_SignIn");
			// Income is reported at most every 10 s; the menu's board shows it.
			Play.Wait(11f);
			Play.Press("BTN_Leaderboards");
		});
		Assert.True(GPGames.Instance.IsLoggedIn);
		Assert.Contains("[PlayGames] achievement achievement_gardener: ", log);
		Assert.Contains("[PlayGames] leaderboard UI " + GPGSIds.leaderboard_high_rollers + ": best ", log);
		Play.Press("BTN_Settings");
		Play.Wait(0.5f);
		Assert.Equal(GPGames.Instance.Username, Play.Active<UISettings>().TXT_Username.text);

		// Back leaves the settings page, returning to the menu where the sign-out button is.
		Play.Back();
		Play.Press("BTN_SignOut");
		Play.Wait(0.5f);
		Assert.False(GPGames.Instance.IsLoggedIn);
		Play.Press("BTN_Settings");
		Play.Wait(0.5f);
		Assert.Equal("Not logged in!", Play.Active<UISettings>().TXT_Username.text);
	}

	[Fact]
	public void CloudSaveOfAnotherChannelAsksAndCloudChoiceAdoptsIt()
	{
		StartPastIntro();
		OpenMenu();
		Play.Press("BTN_SignIn");
		Play.Wait(0.5f);
		string log = Logged(() =>
		{
			Play.Press("BTN_Cloud");
			Play.Wait(2f);
		});
		// No cloud save yet: the local one is uploaded once the cloud has answered, and only once.
		Assert.Single(log.Split('\n'), line => line.StartsWith("[PlayGames] commit saved game"));
		// The channel id of the device that uploaded is kept to compare with the second device.
		string cloudChannel = Persistence.ChannelId;

		// A second device on the same account: a fresh data folder that shares only the Play Games folder.
		string account = Path.Combine(Play.DataPath, "PlayGames");
		// `account` is computed before `Play.Start` switches to a fresh data folder, so the copy
		// goes from the old folder into the new one.
		Play.Start();
		Play.CopyFolder(account, Path.Combine(Play.DataPath, "PlayGames"));
		Play.Restart();
		Play.Wait(1f);
		Assert.NotEqual(cloudChannel, Persistence.ChannelId);
		DLG_CloudConflict conflict = Play.Active<DLG_CloudConflict>();
		Assert.NotNull(conflict);
		// The dialog's second text item describes the cloud save's device.
		Assert.Contains("Cloud: StandIn Device", conflict.DynamicText.Items[1].text);

		Play.Press("BTN_LoadCloud");
		Play.Wait(1f);
		// Choosing the cloud save adopts its channel id, closes the dialog and returns to the
		// world.
		Assert.Equal(cloudChannel, Persistence.ChannelId);
		Assert.False(conflict.IsActive);
		Assert.True(Game.Instance.GameUI.World.IsActive);
	}

	[Fact]
	public void SavedGameReadsBackResourcesTechStatsPlanetsAndWorlds()
	{
		Game game = StartPastIntro();
		game.SpaceMelons.Amount = 500f;
		TechItem hoe = game.TechnologyGlobal.GetItem("Hoe");
		Assert.True(game.TechnologyGlobal.Purchase(hoe));
		double taps = game.Stats.GetStat(GameStats.StatTypes.TapCount, GameStats.StatScopes.Total);
		int entities = game.WorldManager.World.Entities.Count;
		// Saves directly, without a pause.
		Scene.Instance.Persistence.PerformSave();

		game = Play.Restart();
		Assert.True(game.IsLoaded());
		// The hoe cost one melon: 500 − 1 = 499 is what the save held.
		Assert.Equal(499f, game.SpaceMelons.Amount);
		Assert.Equal(1, game.TechnologyGlobal.GetItem("Hoe").PurchaseCount);
		Assert.Equal(taps, game.Stats.GetStat(GameStats.StatTypes.TapCount, GameStats.StatScopes.Total));
		Assert.True(game.GetGalaxy(0).Planets[0].Stats.Visited);
		Assert.Equal(entities, game.WorldManager.RequireWorld(game.GetGalaxy(0).Planets[0]).Entities.Count);
	}

	[Fact]
	public void TruncatedSaveFallsBackToTheBackup()
	{
		Game game = StartPastIntro();
		game.SpaceMelons.Amount = 300f;
		Scene.Instance.Persistence.PerformSave();
		game = Play.Restart();
		game.SpaceMelons.Amount = 700f;
		Scene.Instance.Persistence.PerformSave();

		// The save is base64 text; only the first half of its bytes is written back, still as
		// valid base64, so the save is cut rather than garbled.
		byte[] save = Convert.FromBase64String(PlayerPrefs.GetString(Persistence.GameSaveKey));
		PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(save, 0, save.Length / 2));
		PlayerPrefs.Save();

		game = Play.Restart();
		Assert.True(game.IsLoaded());
		// The 300-melon save made before the last restart is what loads; the cut 700-melon save is
		// skipped.
		Assert.Equal(300f, game.SpaceMelons.Amount);

		// A save text that is no longer base64 falls back the same way.
		PlayerPrefs.SetString(Persistence.GameSaveKey, "damaged!");
		PlayerPrefs.Save();
		game = Play.Restart();
		Assert.True(game.IsLoaded());
		Assert.Equal(300f, game.SpaceMelons.Amount);
	}

	[Fact]
	public void RestartWipesTheGameAfterConfirming()
	{
		Game game = StartPastIntro();
		game.SpaceMelons.Amount = 250f;
		// A pause and resume make a save, so the reset has a save key and a channel to remove.
		Engine.SendPause(true);
		Engine.SendPause(false);
		string channel = Persistence.ChannelId;

		OpenSettings();
		Play.Wait(2f);
		Play.Press("BTN_Reset");
		Play.Wait(0.5f);
		Play.Press("BTN_Ok");
		Play.Wait(3f);

		// The reset builds a new `Game`, with zero melons, no save key, a new channel id and the
		// intro cinematic.
		Assert.NotSame(game, Game.Instance);
		Assert.Equal(0f, Game.Instance.SpaceMelons.Amount);
		Assert.False(PlayerPrefs.HasKey(Persistence.GameSaveKey));
		Assert.NotEqual(channel, Persistence.ChannelId);
		Assert.NotNull(Play.Active<UICinematic>());
	}

	[Fact]
	public void SettingsAreKeptAndReadBackOnTheNextStart()
	{
		StartPastIntro();
		OpenSettings();
		// Each pressed string sets the named slider or toggle to the value after '='.
		Play.Press("SLD_MusicVolume = 0.25");
		Play.Press("SLD_SoundVolume = 0.5");
		Play.Press("TGL_ScreenShake = false");
		Play.Press("TGL_BannerNotif = false");
		Play.Press("TGL_PowerSave = false");
		Play.Wait(0.5f);
		Assert.Equal(1, QualitySettings.vSyncCount);

		Play.Restart();
		Settings s = Scene.Instance.Settings;
		Assert.Equal(0.25f, s.GetMusicVolume(), 3);
		Assert.Equal(0.5f, s.GetSoundVolume(), 3);
		Assert.False(s.GetScreenShake());
		Assert.False(s.GetNotifications());
		Assert.False(s.GetPowerSave());
		// Banner ads are not touched here, and they read back as off.
		Assert.False(s.GetBannerAds());
	}

	[Fact]
	public void RemindersAreScheduledOnPauseOnlyWhenNotificationsAreOn()
	{
		StartPastIntro();
		Engine.SendPause(true);
		// The pause schedules reminders under keys 0, 1 and 2, the first due between 24 and 72
		// hours later.
		Assert.Equal(new[] { 0, 1, 2 }, Notifications.Pending.Keys.OrderBy(k => k).Take(3));
		Assert.All(Notifications.Pending.Values, n => Assert.False(string.IsNullOrEmpty(n.Title)));
		Assert.InRange(Notifications.Pending[0].Delay.TotalHours, 24.0, 72.0);

		Engine.SendPause(false);
		// Resuming clears every pending reminder.
		Assert.Empty(Notifications.Pending);

		OpenSettings();
		Play.Press("TGL_BannerNotif = false");
		// With notifications turned off, a pause schedules nothing.
		Engine.SendPause(true);
		Assert.Empty(Notifications.Pending);
	}

	[Fact]
	public void BackKeyTogglesTheMenuAndQuitEndsTheApp()
	{
		Game game = StartPastIntro();
		UIMenu menu = OpenMenu();
		Assert.NotNull(menu);
		Assert.True(menu.IsActive);

		Play.Back();
		Assert.False(menu.IsActive);
		Assert.True(game.GameUI.World.IsActive);

		OpenMenu();
		Play.Press("BTN_Quit");
		// Quitting only sets `QuitRequested`, which the test reads.
		Assert.True(Application.QuitRequested);
	}

	[Fact]
	public void MenuLinksOpenTheirPagesAndSettingChangesAreReported()
	{
		StartPastIntro();
		string log = Logged(() =>
		{
			OpenMenu();
			Play.Press("BTN_Twitter");
			Play.Press("BTN_SharkJump");
			Play.Press("BTN_Settings");
			Play.Wait(0.5f);
			Play.Press("TGL_ScreenShake = false");
			// The toggle is set to the same value twice; the assertion below expects only one
			// report of the change.
			Play.Press("TGL_ScreenShake = false");
		});
		Assert.Contains("[Analytics] url {type=Twitter, source=menu}", log);
		Assert.Contains("[OpenURL] http://studio.example/", log);
		Assert.Single(log.Split('\n'), l => l.StartsWith("[Analytics] setting {type=sshake, value=False}"));
		// None of the presses above may have raised an exception inside the engine.
		Assert.Empty(Engine.Exceptions);
	}
}
