// Stand-in for the Google Play Games plugin's GooglePlayGames.BasicApi types the code names: the client
// configuration, DataSource, and the type names CommonStatusCodes, Gravity, PlayerStats.
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly,
	}

	public enum CommonStatusCodes
	{
		Success,
	}

	public enum Gravity
	{
		Top,
		Bottom,
	}

	public class PlayerStats
	{
	}

	// The stand-in serves saved games whatever the configuration says.
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames()
			{
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	// Nothing of this namespace is used; the code imports it, so it must exist.
	internal static class NamespaceHolder
	{
	}
}

namespace GooglePlayGames.Native.PInvoke
{
	public abstract class PlatformConfiguration : System.IDisposable
	{
		public void Dispose()
		{
		}
	}
}
