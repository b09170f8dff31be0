/*
 * Checks that starting the game leaves build index 1 loaded and index 0, the splash, unloaded,
 * with nothing thrown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void SplashLoadsMainSceneAndUnloadsItself()
	{
		Play.Start();

		Assert.True(SceneManager.GetSceneByBuildIndex(1).isLoaded);
		Assert.False(SceneManager.GetSceneByBuildIndex(0).isLoaded);
		Assert.True(SplashScript.IsLoaded);
		Assert.NotNull(Scene.Instance);
		Assert.Empty(Engine.Exceptions);
	}
}
