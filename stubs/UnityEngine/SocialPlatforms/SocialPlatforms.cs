// Stand-in for UnityEngine.SocialPlatforms: the user interfaces the Play Games stand-in's localUser answers with.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
	}
}
