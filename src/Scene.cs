/*
 * Root game component, reachable through the static Instance set in its constructor. It holds the
 * managers and the game, loads the save on Start, and on pause or resume saves the game and
 * schedules or clears local notifications. LateUpdate sets vSync every frame; in power-save mode
 * it tracks sustained low frame rates to turn vSync off, and otherwise it may sleep to lengthen
 * frames. The nested Busy struct keeps a shared, sorted list of busy ids whose highest value marks
 * the current holder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;
using UnityEngine.UI;
using System.Runtime.CompilerServices;

public class Scene : MonoBehaviour
{
	const string UnityPlayerQualityKey = "UnityGraphicsQuality";
	const int UncappedTargetFR = -1;

	#region Public fields

	private static Scene instance;
	public Canvas Canvas;
	public UnityEngine.UI.CanvasScaler CanvasScaler;
	public CameraManager CameraManager;
	public AdvertManager AdvertManager;
	public PurchaseManager PurchaseManager;
	public Persistence Persistence;
	public Game Game;
	public Settings Settings;
	public string AndroidAppId;
	public string IOSAppId;
	public string WindowsAppId;

	public AudioManager AudioManager;

	public int LowQualitySHeight = 1100;
	public int MedQualitySHeight = 1600;
	public TimeQualityRange TimeQuality = new TimeQualityRange();
	/// <summary>
	/// Running balance in seconds: positive while frames stay slow, negative while they stay fast.
	/// The power-save logic reads it to switch isSlow.
	/// </summary>
	float slowL;
	bool isSlow;

	bool wasPaused;

	#endregion Public fields

	#region Private helper structs

	/// <summary>
	/// Disposable token that adds its id to a shared list kept in ascending order. The highest id
	/// in the list is current, so a holder stays active until a higher id is added.
	/// </summary>
	public struct Busy : IDisposable
	{
		public int BusyId;
		public Busy(int id)
		{
			BusyId = id;
			// Finds the first entry not less than id and inserts before it, keeping the list
			// ascending; e.g. [2,10] with 5 gives [2,5,10]. Equal ids are allowed and go in front
			// of existing ones.
			int ii = 0;
			for (; ii < currentBusyIds.Count; ++ii)
			{
				if (currentBusyIds[ii] >= id)
					break;
			}
			currentBusyIds.Insert(ii, BusyId);
		}



		static List<int> currentBusyIds = new List<int>();

		/// <summary>
		/// Highest registered id, or 0 when none is registered.
		/// </summary>
		public static int currentBusyId
		{
			get
			{
				return currentBusyIds.Count > 0 ? currentBusyIds[currentBusyIds.Count - 1] : 0;
			}
		}
		public bool IsValid
		{
			get
			{
				return BusyId >= 0;
			}
		}
		public bool IsActive
		{
			get
			{
				return BusyId >= currentBusyId;
			}
		}
		/// <summary>
		/// Removes one matching id and sets this token to -1, so calling Dispose again on it does
		/// nothing. Because Busy is a struct, a copy still holds the id and can remove another
		/// matching entry.
		/// </summary>
		public void Dispose()
		{
			if (BusyId >= 0)
			{
				currentBusyIds.Remove(BusyId);
				BusyId = -1;
			}
		}
	}
	/// <summary>
	/// Priority ids for Busy, where larger wins; e.g. a Zoomer holder (40) makes a Conversation
	/// holder (10) inactive.
	/// </summary>
	public const int BusyId_Wait = 2;
	public const int BusyId_Acorn = 3;
	public const int BusyId_Achievement = 5;
	public const int BusyId_Conversation = 10;
	public const int BusyId_AchievementBegin = 20;
	public const int BusyId_Zoomer = 40;
	#endregion

	#region Constructor

	/// <summary>
	/// Sets the static instance when the object is constructed, before its Awake runs; a Scene
	/// constructed later replaces it.
	/// </summary>
	public Scene()
	{
		instance = this;
	}

	#endregion Constructor

	#region Public properties

	public static Scene Instance { get { return instance; } }
	public UIGame GameUI { get { return Game.GameUI; } }
	public UIWorld WorldUI { get { return Game.GameUI.World; } }
	public UIPlanet PlanetUI { get { return Game.GameUI.Planet; } }
	public UIGalaxy GalaxyUI { get { return Game.GameUI.Galaxy; } }

	#endregion Public properties

	#region Public methods

	public void NotifySaveAction()
	{
		Persistence.NotifySaveAction();
	}

	#endregion Public methods

	#region MonoBehaviour implementation

	/// <summary>
	/// Returns the iOS id on every platform.
	/// </summary>
	public string AppId { get { return IOSAppId; } }
	public void Awake()
	{
		Persistence.Initialise();
	}

	public void Start()
	{
		// State must be prepared before the save is loaded into it. For a loaded save, neither
		// start notice is sent from here.
		Game.PrepareGameState();
		Persistence.LoadGame(Game);
		if (!Game.IsLoaded())
		{
			// brand new save so need to fire this off before NotifyGameStart
			Game.NotifyGameFreshStart();
			Game.NotifyGameStart();
		}
	}

	public void LateUpdate()
	{
		if (SplashScript.Exists)
			if (!SplashScript.IsLoaded)
				return;  // IMPORTANT: ensure we don't do anything while loading is in progress as might step on Unity texture threads, etc

		// Outside power save, vSync stays at one sync per frame.
		if (!Settings.GetPowerSave())
		{
			if (QualitySettings.vSyncCount != 1)
				QualitySettings.vSyncCount = 1;
		}
		else
		{
			int vSync = 1;
			bool isTimeQuality = TimeQuality.Get();
			// Hysteresis: once slow, the threshold rises from 20 to 28 fps. slowL grows only below
			// the threshold, and only when time quality allows, and shrinks only above threshold
			// plus 5. Frame rates between the two leave it unchanged.
			int minFPS = isSlow ? 28 : 20;
			if (1.0f / Time.smoothDeltaTime < minFPS && isTimeQuality)
				slowL = Mathf.Max(slowL + Time.deltaTime, 0.0f);
			if (1.0f / Time.smoothDeltaTime > (minFPS + 5))
				slowL = Mathf.Min(slowL - Time.deltaTime, 0.0f);
			if (slowL > 8.0f)
				isSlow = true;
			else if (slowL < -2.0f)
				isSlow = false;

			// Slow frames turn vSync off and normal time quality uses 1. Otherwise the thread
			// sleeps 12 ms on this frame and vSync is still 1, which makes every frame longer.
			vSync = isSlow ? 0 : isTimeQuality ? 1 : 2;
			if (vSync == 2)
			{
				System.Threading.Thread.Sleep(12);
				vSync = 1;
			}

			if (QualitySettings.vSyncCount != vSync)
				QualitySettings.vSyncCount = vSync;
		}
	}

	public void OnEnable()
	{
		Shader.EnableKeyword("UNITY_PLAYING");
	}

	public void OnDisable()
	{
		Shader.DisableKeyword("UNITY_PLAYING");
	}

	public void OnApplicationFocus(bool focus)
	{
	}

	/// <summary>
	/// Pausing saves the game and schedules notifications; resuming clears them and applies the
	/// time that has passed.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		wasPaused = paused;
		if (paused)
			NotifyIdleBegin();
		else
			NotifyResume();
	}

	public void OnApplicationQuit()
	{
	}
	public void PersistCacheData()
	{
		// Asks every planet in every galaxy to store its cached data.
		for (int gi = 0; gi < Game.Galaxies.Length; ++gi)
		{
			Galaxy galaxy = Game.Galaxies[gi];
			for (int pi = 0; pi < galaxy.Planets.Length; ++pi)
			{
				Planet planet = galaxy.Planets[pi];
				planet.PersistCacheData();
			}
		}
	}
	void NotifyIdleBegin(bool isQuit = false)
	{
		// Caches are stored even before the first load, but saving and notifications wait until
		// the game has been loaded.
		PersistCacheData();

		if (!Game.IsLoaded())
            return; // force users to at least start the game at least once before presenting local notifications
        Persistence.AttemptSaveGame(isQuit);
        SetNotifications();
	}
    void NotifyResume()
	{
		ClearNotifications();

        if (Game.IsLoaded())
            Game.UpdateTimePassed(true, false);
    }

    /// <summary>
    /// When notifications are enabled, schedules three reminders about 2, 5 and 10 days ahead, each
    /// with a different random message. It also schedules terraform, ability and idle-collection
    /// alerts when those are pending.
    /// </summary>
    public void SetNotifications()
    {
        if (Settings.GetNotifications())
        {
            List<string> notifications = new List<string>
            {
                "Ready to colonise more planets?",
                "We need you captain.",
                "Come get some melons.",
                "The universe is waiting!"
            };

            System.DateTime now = System.DateTime.Now;
            // Each target is clamped into 10:00–21:30 on the date of the target minus one hour.
            // E.g. at 09:00 the target is 07:00 two days later, raised to 10:00. At 02:30 the
            // target is 00:30, but an hour earlier falls on the previous date, so the result is
            // 21:30 that day.
            System.DateTime next = RoundTime( now + TimeSpan.FromHours(46.0), now + TimeSpan.FromHours(45.0), 10.0f, 21.5f);
            System.DateTime second = RoundTime(now + TimeSpan.FromHours(118.0), now + TimeSpan.FromHours(117.0), 10.0f, 21.5f);
            System.DateTime last = RoundTime(now + TimeSpan.FromHours(238.0), now + TimeSpan.FromHours(237.0), 10.0f, 21.5f);

            // Delays are measured from a fresh local Now, and Consume removes each message it
            // returns, so the three reminders differ.
            Notifications.SendNotification(0, next - System.DateTime.Now, "Melon Clicker", Consume(notifications));
            Notifications.SendNotification(1, second - System.DateTime.Now, "Melon Clicker", Consume(notifications));
            Notifications.SendNotification(2, last - System.DateTime.Now, "Melon Clicker", Consume(notifications));

            DateTime terraformEnd = Game.GetTerraformEndUTC();
            // Terraform and ability alerts use UTC and are sent only when the end is more than 90
            // s away.
            if (terraformEnd > DateTime.UtcNow + TimeSpan.FromSeconds(90.0))
                Notifications.SendNotification(5, terraformEnd - DateTime.UtcNow, "Melon Clicker", "Your tools have finished terraforming!");

            DateTime endAbility = Game.Abilities.GetAbilityEndUTC();
            if (endAbility > DateTime.UtcNow + TimeSpan.FromSeconds(90.0))
                Notifications.SendNotification(6, endAbility - DateTime.UtcNow, "Melon Clicker", "Your abilities are ready!");

            // The idle-collection duration is in minutes and is used directly as the delay.
            TimeSpan endIdleCollection = TimeSpan.FromMinutes(Game.TechnologyGlobal.State.IdleCollectDuration);
            if (endIdleCollection > TimeSpan.Zero)
                Notifications.SendNotification(7, endIdleCollection, "Melon Clicker", "Your grobots are out of juice.");
        }
    }

    public void ClearNotifications()
    {
        Notifications.Clear();
    }

    /// <summary>
    /// Removes and returns a random entry; the list must not be empty.
    /// </summary>
    string Consume(List<string> messages)
    {
        int ii = Random.Range(0, messages.Count);
        string msg = messages[ii];
        messages.RemoveAt(ii);
        return msg;
    }

    /// <summary>
    /// Clamps time between hourMin and hourMax hours after midnight on day's date; day only
    /// supplies the date.
    /// </summary>
    public System.DateTime RoundTime(System.DateTime time, System.DateTime day, float hourMin, float hourMax)
    {
        System.DateTime min = new System.DateTime(day.Year, day.Month, day.Day, 0, 0, 0) + System.TimeSpan.FromHours(hourMin);
        System.DateTime max = new System.DateTime(day.Year, day.Month, day.Day, 0, 0, 0) + System.TimeSpan.FromHours(hourMax);

        if (time < min)
            time = min;
        if (time > max)
            time = max;

        return time;
    }

    /// <summary>
    /// Clears persisted data, then reloads the scene at build index 0.
    /// </summary>
    public void RestartGame()
    {
        Persistence.Clear();
        SceneManager.LoadScene(0);
    }

    #endregion MonoBehaviour implementation
}
