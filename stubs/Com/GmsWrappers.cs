// Stand-in for the Play Games plugin's Java wrapper types that src/Com/Google/Android/Gms/Common/Api/GPGSExtensions.cs
// names (src declares the rest): type names only, nothing calls them.
namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}

	public interface PendingResult<R>
	{
	}

	public class GoogleApiClient
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	// Its interface Stats_LoadPlayerStatsResult is declared in the Game assembly, which Stubs can't see.
	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
