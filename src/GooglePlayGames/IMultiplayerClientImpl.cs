/*
 * Delegate for reporting progress on an ID, with the outcome delivered through a bool callback.
 */
namespace GooglePlayGames {
  using System;
  using GooglePlayGames.BasicApi;
  using GooglePlayGames.BasicApi.Multiplayer;
  using GooglePlayGames.Native.PInvoke;

    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
