/*
 * Wraps the Google Play Games platform in a Unity component that activates one static
 * PlayGamesPlatform with saved games enabled and signs in silently on Start. Each Authenticate
 * result first goes to the callback passed to Login, then through LoginInCallback to the OnLogin
 * subscribers. The achievement and leaderboard calls return false without sending anything when
 * the local user is not authenticated. Otherwise they send the request, ignore its reply and
 * return true, so true means only that the request was sent. ClearGame opens and deletes the same
 * "cloud.sav" snapshot that CloudQuery_GPG uses.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GPGames : MonoBehaviour
{
    public GPGames()
    {
        // Set in the constructor, so each new component replaces the one that Instance returns.
        instance = this;
    }

    public static bool _IsLoggedIn
    {
        get
        {
            // False when no component has been constructed.
            return Instance != null && Instance.IsLoggedIn;
        }
    }

    public bool IsLoggedIn
    {
        get
        {
            return pgpinstance != null && pgpinstance.localUser != null && pgpinstance.localUser.authenticated;
        }
    }

    public string Username
    {
        get
        {
            return pgpinstance != null && pgpinstance.localUser != null ? pgpinstance.localUser.userName : string.Empty;
        }
    }

    public bool HasCloudSave { get { return hasCloudSave; } }

    public bool IsLoggingIn { get; private set; }

    /// <summary>
    /// Counts from the start of Login while a login is pending, and from its completion once the
    /// Authenticate callback has run.
    /// </summary>
    public float TimeSinceLoggingIn { get { return Time.time - loggingInTime; } }

    public static GPGames Instance
    {
        get
        {
            return instance;
        }
    }

    public void Start()
    {
        Init();
    }

    /// <summary>
    /// Lets the platform be activated before any component starts; the null check in RequireGPGames
    /// makes repeated calls do nothing.
    /// </summary>
    public static void BeginPreload()
    {
        RequireGPGames();
    }

    private static void RequireGPGames()
    {
        if (pgpinstance == null)
        {
            // Saved games must be enabled in this configuration for the SavedGame client that
            // ClearGame and CloudQuery_GPG use.
            var config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
            PlayGamesPlatform.InitializeInstance(config);
            pgpinstance = PlayGamesPlatform.Activate();
        }
    }

    public void Init()
    {
        RequireGPGames();

        Login(true);
    }

    public void Login(bool silent = false, Action<bool> callback = null)
    {
        // Stays true until Authenticate calls back.
        IsLoggingIn = true;
        loggingInTime = Time.time;

        Debug.Log("Login silent: "+silent);

        pgpinstance.Authenticate((result) =>
        {
            IsLoggingIn = false;
            loggingInTime = Time.time;

            // Swallowing exceptions from the caller's callback keeps LoginInCallback and the
            // OnLogin subscribers running.
            try
            {
                if (callback != null)
                {
                    callback(result);
                }
            }
            catch { }

            LoginInCallback(result);
        }, silent);
    }

    public void Logout()
    {
        pgpinstance.SignOut();
        // Subscribers are told false straight away, without waiting for a platform callback.
        NotifySignedIn(false);
    }

    public bool TriggerAchievement(string achievement)
    {
        // pgpinstance is dereferenced here, so Init or BeginPreload must have run first.
        if (!pgpinstance.localUser.authenticated)
            return false;

        pgpinstance.UnlockAchievement(achievement, (success) =>
        {

        });
        return true;
    }

    public bool SetAchievementProgress(string achievement, double progress)
    {
        if (!pgpinstance.localUser.authenticated)
            return false;

        // The progress value is passed to the platform unchanged.
        pgpinstance.ReportProgress(achievement, progress, (success) =>
        {

        });
        return true;
    }

    public void ShowAchievementsUI()
    {
        if (pgpinstance.localUser.authenticated)
            pgpinstance.ShowAchievementsUI();
    }

    static bool hasCloudSave;
    static GPGames instance;

    public void ShowLeaderboardsUI(string board)
    {
        if (pgpinstance.localUser.authenticated)
            pgpinstance.ShowLeaderboardUI(board);
    }

    public bool SetLeaderboard(string leaderboardId, long value)
    {
        if (!pgpinstance.localUser.authenticated)
            return false;

        pgpinstance.ReportScore(value, leaderboardId, (success) =>
        {

        });
        return true;
    }

    public Action<bool> OnLogin;

    float loggingInTime;
    static GooglePlayGames.PlayGamesPlatform pgpinstance = null;

    void LoginInCallback(bool signedIn)
    {
        Debug.Log("Logged in state: " + signedIn);

        // Re-reads IsLoggedIn instead of passing on the raw result, so a true result with an
        // unauthenticated local user is reported as false.
        NotifySignedIn(IsLoggedIn);
    }

    void NotifySignedIn(bool signedIn)
    {
        if (OnLogin != null)
            OnLogin(signedIn);

    }

    public void WhenLogIn(Action<bool> action)
    {
        // The immediate call means a subscriber added after login still learns the current state,
        // and it also stays subscribed for later changes.
        OnLogin += action;
        action(IsLoggedIn);
    }

    public void ClearGame(Action<bool> result)
    {
        ISavedGameClient savedGameClient = pgpinstance.SavedGame;
        // Reports true once a delete is issued for the opened snapshot, whether or not the delete
        // succeeds, and false whenever no metadata comes back, whatever the status.
        savedGameClient.OpenWithAutomaticConflictResolution("cloud.sav", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, game) =>
        {
            if (game != null)
            {
                savedGameClient.Delete(game);
                if (result != null) result(true);
            }
            else
            {
                if (result != null) result(false);
            }
        });
    }
}
