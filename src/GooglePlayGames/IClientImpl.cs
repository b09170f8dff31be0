namespace GooglePlayGames
{
    using System;
    using GooglePlayGames.BasicApi;
    using GooglePlayGames.BasicApi.Multiplayer;
    using GooglePlayGames.Native;
    using GooglePlayGames.Native.PInvoke;

    /// <summary>
    /// The client impl interface.  This abstracts out all the differences between IOS, Android,
    /// and an empty implementation for other platforms.  It is an implementation detail, not
    /// public API.
    /// </summary>
    internal interface IClientImpl
    {
        /// <summary>
        /// Gets the platform configuration, this is the platform-specific pieces of configure
        /// that should be propagated to other code.
        /// </summary>
        /// <returns>The platform configuration.</returns>
        /// <param name="clientConfig">Client config to initialize this from.</param>
        PlatformConfiguration CreatePlatformConfiguration(PlayGamesClientConfiguration clientConfig);

        /// <summary>
        /// Creates the token client for this platform.
        /// </summary>
        /// <param name="reset">If set to <c>true</c> reset.</param>
        TokenClient CreateTokenClient(bool reset);

        /// <summary>
        /// The result comes back through callback rather than a return value. A CommonStatusCodes
        /// status is paired with the PlayerStats, so check the status before reading the stats.
        /// apiClientPtr is a raw native pointer and must point to a live client for the call.
        /// </summary>
        void GetPlayerStats(IntPtr apiClientPtr, Action<CommonStatusCodes, GooglePlayGames.BasicApi.PlayerStats> callback);

        /// <summary>
        /// Sets the gravity for popups.
        /// </summary>
        /// <param name="apiClient">Raw apiClient Pointer.</param>
        /// <param name="gravity">The gravity.</param>
        void SetGravityForPopups(IntPtr apiClient, Gravity gravity);
    }
}
