using UnityEngine.SceneManagement;

/// <summary>
/// The build list: scene 0 is the splash, scene 1 the game. The host and the tests call Register first.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		SceneManager.Builders[0] = SplashScene.Build;
		SceneManager.Builders[1] = MainScene.Build;
	}
}
