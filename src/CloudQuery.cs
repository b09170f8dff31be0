/*
 * Stores one save blob behind an abstract backend that callers drive by calling Begin first and
 * then Load, Save or Clear, with every result delivered through a callback. One backend keeps the
 * bytes as a Base64 string in PlayerPrefs under a fixed key and inherits the default Begin. The
 * Google Play Games backend's Begin opens the "cloud.sav" snapshot and keeps its metadata in the
 * public field game, which Load, Save and Clear all pass back to the saved-game client.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using GooglePlayGames.BasicApi;


public abstract class CloudQuery
{
    /// <summary>
    /// Performs prerequisites etc, async
    /// </summary>
    public virtual void Begin(Action<bool> callback)
    {
        // With no prerequisites to set up, the default reports success at once, on the calling
        // thread.
        callback(true);
    }

    public abstract void Load(Action<byte[]> callback);

    public abstract void Save(byte[] data, GameMeta meta, Action<bool> callback);

    public abstract void Clear();
}

public class CloudQuery_PP : CloudQuery
{
    public const string EditorCloudKey = "SAV_Cloud";
    public CloudQuery_PP()
    {

    }


    public override void Load(Action<byte[]> callback)
    {
        var b64 = PlayerPrefs.GetString(EditorCloudKey, string.Empty);
        // A missing or empty key gives null rather than an empty array, the same "no save" signal
        // the Play Games Load gives when nothing is open.
        callback(string.IsNullOrEmpty(b64) ? null : Convert.FromBase64String(b64));
    }

    public override void Save(byte[] data, GameMeta meta, Action<bool> callback)
    {
        PlayerPrefs.SetString(EditorCloudKey, Convert.ToBase64String(data));
        // Flushes to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();

        callback(true);
    }

    public override void Clear()
    {
        PlayerPrefs.DeleteKey(EditorCloudKey);
        PlayerPrefs.Save();
    }
}

public class CloudQuery_GPG : CloudQuery
{
    ISavedGameClient savedGameClient;

    public CloudQuery_GPG()
    {
        
    }

    public override void Begin(Action<bool> callback)
    {
        savedGameClient = PlayGamesPlatform.Instance.SavedGame;

        // When cached and server copies conflict, the one with the longest playtime is kept;
        // ReadCacheOrNetwork may answer from the local cache.
        savedGameClient.OpenWithAutomaticConflictResolution("cloud.sav", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, game) =>
        {
            Debug2.Log("Load-open: " + status);
            // Stored whatever the status, so Load checks only for null, not for a successful open.
            this.game = game;
            callback(status == SavedGameRequestStatus.Success);
        });
    }

    public override void Load(Action<byte[]> callback)
    {
        // Load before Begin has produced metadata reports null.
        if (game == null)
        {
            callback(null);
            return;
        }

        var playGamesPlatform = PlayGamesPlatform.Instance;
        playGamesPlatform.SavedGame.ReadBinaryData(game, (status, data) =>
        {
            // The status is not checked; the data is forwarded as received.
            callback(data);
        });
    }

    public override void Save(byte[] data, GameMeta meta, Action<bool> callback)
    {
        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedPlayedTime(meta.PlayTime)
                .WithUpdatedDescription(meta.ToString());
        SavedGameMetadataUpdate updatedMetadata = builder.Build();

        savedGameClient.CommitUpdate(game, updatedMetadata, data, (status, game) =>
        {
            Debug.Log("Save-commit: " + status);

            // Unlike the other callbacks here, this one may be null.
            if (callback != null)
                callback(status == SavedGameRequestStatus.Success);
        });
    }

    public override void Clear()
    {
        savedGameClient.Delete(game);
    }
    public ISavedGameMetadata game;
}
