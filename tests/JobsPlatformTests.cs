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
		for (int i = 0; i < 3; i++)
		{
			Play.Tap(new Vector2(540f, 300f));
			Play.Wait(0.5f);
		}
		return game;
	}

	static void BackKey()
	{
		Input.SimulateKeyDown(KeyCode.Escape);
		Play.Wait(0.5f);
	}

	static UIMenu OpenMenu()
	{
		BackKey();
		return Play.Active<UIMenu>();
	}

	[Fact]
	public void NewGameReachesWorldAndSecondStartContinuesOnThePlanetView()
	{
		Game game = StartPastIntro();
		Assert.True(game.GameUI.World.IsActive);
		Assert.True(game.IsLoaded());

		game.GameUI.NavigateToPlanets();
		Play.Wait(1f);
		Engine.SendPause(true);

		game = Play.Restart();
		Assert.True(game.IsLoaded());
		Assert.True(game.GameUI.Planet.IsActive);
		Assert.False(game.GameUI.World.IsActive);
		Assert.Equal(0, game.CurrentGalaxyId);
	}

	[Fact]
	public void PauseSavesWritesThumbnailsAndSchedulesReminders()
	{
		Game game = StartPastIntro();
		game.GameUI.NavigateToPlanets();
		Play.Wait(1f);
		Assert.False(PlayerPrefs.HasKey(Persistence.GameSaveKey));

		Engine.SendPause(true);

		Assert.True(PlayerPrefs.HasKey(Persistence.GameSaveKey));
		Assert.True(File.Exists(Path.Combine(Play.DataPath, "THUMB_G0P0.jpg")));
		Assert.Contains(0, Notifications.Pending.Keys);
	}

	[Fact]
	public void BannerAdGrantsItsBonusWhileShownAndRewardedAdRewards()
	{
		Game game = StartPastIntro();
		float income = game.TechnologyGlobal.State.MelonIncomeFactor;

		Scene.Instance.Settings.SetBannerAds(true);
		Play.Wait(1f);
		Assert.True(Scene.Instance.AdvertManager.BannerVisible);
		Assert.Equal(income * 1.1f, game.TechnologyGlobal.State.MelonIncomeFactor, 3);

		Scene.Instance.Settings.SetBannerAds(false);
		Play.Wait(1f);
		Assert.False(Scene.Instance.AdvertManager.BannerVisible);
		Assert.Equal(income, game.TechnologyGlobal.State.MelonIncomeFactor, 3);

		bool? rewarded = null;
		Scene.Instance.AdvertManager.ShowRewardedAd(r => rewarded = r);
		Play.Wait(0.5f);
		Assert.True(rewarded);
	}

	[Fact]
	public void UnpaidPurchaseGrantsNothingAndOnlyAPaidOneGrants()
	{
		Game game = StartPastIntro();
		// The offers technology holds the store's IAP and link items; no tab lists it, so they are bought
		// through it as a wired button would.
		TechItem pack = game.TechnologyOffers.GetItem("Melon Pack");
		float melons = game.SpaceMelons.Amount;

		Assert.True(game.CanPurchase(pack));
		game.TechnologyOffers.Purchase(pack);
		Play.Wait(0.5f);
		Assert.Equal(melons, game.SpaceMelons.Amount);
		Assert.Equal(0, pack.PurchaseCount);
		Assert.False(Scene.Instance.PurchaseManager.RestorePurchases());

		UnityPurchasing.SetPaidForTest("melon_pack");
		game.TechnologyOffers.Purchase(pack);
		Play.Wait(0.5f);
		Assert.Equal(1, pack.PurchaseCount);
		Assert.Equal(melons + 1000f, game.SpaceMelons.Amount);
	}

	[Fact]
	public void MenuLinksOpenAndALinkItemIsGranted()
	{
		Game game = StartPastIntro();
		TechItem like = game.TechnologyOffers.GetItem("Like");
		float cores = game.PlanetCores.Amount;

		Assert.True(game.CanPurchase(like));
		game.TechnologyOffers.Purchase(like);
		Play.Wait(0.5f);
		Assert.Equal(1, like.PurchaseCount);
		Assert.Equal(cores + 1f, game.PlanetCores.Amount);

		UIMenu menu = OpenMenu();
		menu.OpenFacebook();
		menu.OpenReview();
		Assert.Equal("market://details?id=com.example.game", Game.GetPaymentURL(ResourceSet.PaymentTypes.Review));
	}

	[Fact]
	public void PlayGamesSignInShowsTheUserAndSignOutEndsIt()
	{
		StartPastIntro();
		UIMenu menu = OpenMenu();
		Assert.False(GPGames.Instance.IsLoggedIn);

		menu.ShowGPGLogin();
		Play.Wait(0.5f);
		Assert.True(GPGames.Instance.IsLoggedIn);
		menu.ShowAchievements();
		menu.ShowLeaderboards();
		menu.NavigateTo(Play.Active<GUIManagerMC>().GetComponentInChildren<UISettings>(true));
		Play.Wait(0.5f);
		Assert.Equal(GPGames.Instance.Username, Play.Active<UISettings>().TXT_Username.text);

		menu.GPGLogout();
		Play.Wait(0.5f);
		Assert.False(GPGames.Instance.IsLoggedIn);
		Assert.Equal("Not logged in!", Play.Active<UISettings>().TXT_Username.text);
	}

	[Fact]
	public void CloudSaveOfAnotherChannelAsksAndCloudChoiceAdoptsIt()
	{
		StartPastIntro();
		UIMenu menu = OpenMenu();
		menu.ShowGPGLogin();
		Play.Wait(0.5f);
		menu.ShowCloudSave();
		Play.Wait(2f);
		string cloudChannel = Persistence.ChannelId;

		Scene.Instance.RestartGame();
		Play.Wait(3f);
		Assert.NotEqual(cloudChannel, Persistence.ChannelId);
		DLG_CloudConflict conflict = Play.Active<DLG_CloudConflict>();
		Assert.NotNull(conflict);
		Assert.Contains("Cloud: StandIn Device", conflict.DynamicText.Items[1].text);

		conflict.ConfirmCloud();
		Play.Wait(1f);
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
		Scene.Instance.Persistence.PerformSave();

		game = Play.Restart();
		Assert.True(game.IsLoaded());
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

		byte[] save = Convert.FromBase64String(PlayerPrefs.GetString(Persistence.GameSaveKey));
		PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(save, 0, save.Length / 2));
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
		Engine.SendPause(true);
		Engine.SendPause(false);
		string channel = Persistence.ChannelId;

		OpenMenu().RestartGame();
		Play.Wait(0.5f);
		Play.Active<DLG_Confirm>().Confirm();
		Play.Wait(3f);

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
		UIMenu menu = OpenMenu();
		menu.NavigateTo(Play.Active<GUIManagerMC>().GetComponentInChildren<UISettings>(true));
		Play.Wait(0.5f);
		UISettings settings = Play.Active<UISettings>();
		settings.MusicVolume_Changed(0.25f);
		settings.SoundVolume_Changed(0.5f);
		settings.ScreenShake_Changed(false);
		settings.Notifications_Changed(false);
		settings.PowerSave_Changed(false);
		Play.Wait(0.5f);
		Assert.Equal(1, QualitySettings.vSyncCount);

		Play.Restart();
		Settings s = Scene.Instance.Settings;
		Assert.Equal(0.25f, s.GetMusicVolume(), 3);
		Assert.Equal(0.5f, s.GetSoundVolume(), 3);
		Assert.False(s.GetScreenShake());
		Assert.False(s.GetNotifications());
		Assert.False(s.GetPowerSave());
		Assert.False(s.GetBannerAds());
	}

	[Fact]
	public void RemindersAreScheduledOnPauseOnlyWhenNotificationsAreOn()
	{
		StartPastIntro();
		Engine.SendPause(true);
		Assert.Equal(new[] { 0, 1, 2 }, Notifications.Pending.Keys.OrderBy(k => k).Take(3));
		Assert.All(Notifications.Pending.Values, n => Assert.False(string.IsNullOrEmpty(n.Title)));
		Assert.InRange(Notifications.Pending[0].Delay.TotalHours, 24.0, 72.0);

		Engine.SendPause(false);
		Assert.Empty(Notifications.Pending);

		Scene.Instance.Settings.SetNotifications(false);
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

		BackKey();
		Assert.False(menu.IsActive);
		Assert.True(game.GameUI.World.IsActive);

		menu = OpenMenu();
		menu.Quit();
		Assert.True(Application.QuitRequested);
	}

	[Fact]
	public void SettingChangesAndMenuLinksAreReported()
	{
		StartPastIntro();
		var output = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(output);
		try
		{
			UIMenu menu = OpenMenu();
			menu.OpenTwitter();
			menu.NavigateTo(Play.Active<GUIManagerMC>().GetComponentInChildren<UISettings>(true));
			Play.Wait(0.5f);
			Play.Active<UISettings>().ScreenShake_Changed(false);
			Play.Active<UISettings>().ScreenShake_Changed(false);
		}
		finally
		{
			Console.SetOut(stdout);
		}
		string log = output.ToString();
		Assert.Contains("[Analytics] url {type=Twitter, source=menu}", log);
		Assert.Single(log.Split('\n'), l => l.StartsWith("[Analytics] setting {type=sshake, value=False}"));
	}
}
