// Stand-in for the Google Play Games plugin's PlayGamesPlatform: an explicit sign-in succeeds for a local
// player and is remembered in a file under persistentDataPath until SignOut; a silent sign-in succeeds only
// when that file is there. Achievements and leaderboard scores are kept (for this run) and logged; the
// "show UI" calls log them. Answers come on the next frame, as the service answers later.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using StandIns;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public interface TokenClient
	{
	}

	public class PlayGamesPlatform
	{
		const string PlayerName = "Local Player";

		static PlayGamesPlatform instance;

		readonly LocalUser user;
		readonly SavedGameClient savedGames;
		readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
		readonly Dictionary<string, long> bestScores = new Dictionary<string, long>();
		// The sign-in file this run signed in with; signed in while it is the current folder's and still there.
		string signedInFile;

		/// <summary>
		/// The configuration is ignored here, while the plugin's platform keeps it to set up its
		/// client.
		/// </summary>
		PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			user = new LocalUser(this);
			savedGames = new SavedGameClient(this);
		}

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
				}
				return instance;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (instance != null)
			{
				Debug.LogWarning("[PlayGames] already initialised");
				return;
			}
			instance = new PlayGamesPlatform(configuration);
		}

		public static PlayGamesPlatform Activate()
		{
			Debug.Log("[PlayGames] activated");
			return Instance;
		}

		internal static string Folder => Path.Combine(Application.persistentDataPath, "PlayGames");

		static string SignInFile => Path.Combine(Folder, "signed-in.txt");

		internal bool IsAuthenticated => signedInFile != null && signedInFile == SignInFile && File.Exists(signedInFile);

		public ILocalUser localUser => user;

		public ISavedGameClient SavedGame => savedGames;

		public void Authenticate(Action<bool> callback, bool silent)
		{
			string file = SignInFile;
			// An explicit sign-in always succeeds here; the plugin's explicit sign-in opens a
			// sign-in flow that the player can cancel, which gives false.
			bool success = !silent || File.Exists(file);
			Debug.Log("[PlayGames] " + (silent ? "silent" : "explicit") + " sign-in: " + (success ? "signed in as " + PlayerName : "not signed in before"));
			NextFrame.Run(() =>
			{
				if (success)
				{
					Directory.CreateDirectory(Folder);
					File.WriteAllText(file, PlayerName);
					signedInFile = file;
				}
				callback(success);
			});
		}

		public void SignOut()
		{
			if (!File.Exists(SignInFile))
			{
				return;
			}
			Debug.Log("[PlayGames] signed out");
			File.Delete(SignInFile);
			signedInFile = null;
		}

		public void UnlockAchievement(string achievementID, Action<bool> callback)
		{
			ReportProgress(achievementID, 100.0, callback);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool success = IsAuthenticated;
			if (success)
			{
				double kept;
				achievements.TryGetValue(achievementID, out kept);
				achievements[achievementID] = Math.Max(kept, Math.Min(progress, 100.0));
				Debug.Log("[PlayGames] achievement " + achievementID + ": " + achievements[achievementID] + "%");
			}
			else
			{
				Debug.Log("[PlayGames] achievement " + achievementID + " not reported: not signed in");
			}
			NextFrame.Run(() => callback(success));
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool success = IsAuthenticated;
			if (success)
			{
				long best;
				if (!bestScores.TryGetValue(board, out best) || score > best)
				{
					bestScores[board] = score;
				}
				Debug.Log("[PlayGames] score " + score + " on " + board + " (best " + bestScores[board] + ")");
			}
			else
			{
				Debug.Log("[PlayGames] score on " + board + " not reported: not signed in");
			}
			NextFrame.Run(() => callback(success));
		}

		/// <summary>
		/// Only logs the progress kept this run here; the plugin opens the native achievements
		/// screen.
		/// </summary>
		public void ShowAchievementsUI()
		{
			Debug.Log("[PlayGames] achievements UI: " + string.Join(", ", achievements.Select(a => a.Key + " " + a.Value + "%")));
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			// Only logs the best score kept this run here; the plugin opens the native leaderboard
			// screen.
			long best;
			Debug.Log("[PlayGames] leaderboard UI " + leaderboardId + ": " + (bestScores.TryGetValue(leaderboardId, out best) ? "best " + best : "no score"));
		}

		sealed class LocalUser : ILocalUser
		{
			readonly PlayGamesPlatform platform;

			public LocalUser(PlayGamesPlatform platform)
			{
				this.platform = platform;
			}

			public bool authenticated => platform.IsAuthenticated;

			public string userName => platform.IsAuthenticated ? PlayerName : string.Empty;
		}
	}
}
