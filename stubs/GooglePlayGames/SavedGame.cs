// Stand-in for the Google Play Games plugin's saved games (GooglePlayGames.BasicApi.SavedGame): each saved
// game is a file under persistentDataPath/PlayGames/SavedGames, with its description and played time in a
// ".info" file beside it. Needs the player signed in; answers come on the next frame.
using System;
using System.IO;
using StandIns;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// The plugin's status has further failure values, such as a timeout, that never come back
	/// here.
	/// </summary>
	public enum SavedGameRequestStatus
	{
		Success,
		AuthenticationError,
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
	}

	/// <summary>
	/// Empty here; the plugin's interface exposes the file name, description and total played time.
	/// </summary>
	public interface ISavedGameMetadata
	{
	}

	public struct SavedGameMetadataUpdate
	{
		internal string description;
		internal TimeSpan playedTime;

		public struct Builder
		{
			string description;
			TimeSpan playedTime;

			public Builder WithUpdatedDescription(string description)
			{
				this.description = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				playedTime = newPlayedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { description = description, playedTime = playedTime };
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void Delete(ISavedGameMetadata metadata);
	}

	sealed class SavedGameMetadata : ISavedGameMetadata
	{
		public readonly string Name;
		public readonly string DataFile;

		public SavedGameMetadata(string folder, string name)
		{
			Name = name;
			DataFile = Path.Combine(folder, name);
		}

		public string InfoFile => DataFile + ".info";
	}

	sealed class SavedGameClient : ISavedGameClient
	{
		readonly PlayGamesPlatform platform;

		public SavedGameClient(PlayGamesPlatform platform)
		{
			this.platform = platform;
		}

		static string Folder => Path.Combine(PlayGamesPlatform.Folder, "SavedGames");

		/// <summary>
		/// The data source and conflict strategy are ignored here: with one local file per name
		/// there is no cache or conflict to choose between.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!platform.IsAuthenticated)
			{
				Debug.Log("[PlayGames] open saved game " + filename + ": not signed in");
				NextFrame.Run(() => callback(SavedGameRequestStatus.AuthenticationError, null));
				return;
			}
			var metadata = new SavedGameMetadata(Folder, filename);
			Debug.Log("[PlayGames] open saved game " + filename + (File.Exists(metadata.DataFile) ? "" : " (new)"));
			NextFrame.Run(() => callback(SavedGameRequestStatus.Success, metadata));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			var saved = (SavedGameMetadata)metadata;
			byte[] data = File.Exists(saved.DataFile) ? File.ReadAllBytes(saved.DataFile) : new byte[0];
			Debug.Log("[PlayGames] read saved game " + saved.Name + ": " + data.Length + " bytes");
			NextFrame.Run(() => completedCallback(SavedGameRequestStatus.Success, data));
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			var saved = (SavedGameMetadata)metadata;
			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(saved.DataFile, updatedBinaryData);
			File.WriteAllLines(saved.InfoFile, new[] { updateForMetadata.description ?? "", updateForMetadata.playedTime.ToString() });
			Debug.Log("[PlayGames] commit saved game " + saved.Name + ": " + updatedBinaryData.Length + " bytes, played " + updateForMetadata.playedTime);
			NextFrame.Run(() => callback(SavedGameRequestStatus.Success, metadata));
		}

		public void Delete(ISavedGameMetadata metadata)
		{
			var saved = (SavedGameMetadata)metadata;
			File.Delete(saved.DataFile);
			File.Delete(saved.InfoFile);
			Debug.Log("[PlayGames] delete saved game " + saved.Name);
		}
	}
}
