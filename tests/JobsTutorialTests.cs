using UnityEngine;
using Xunit;

public class JobsTutorialTests
{
	[Fact]
	public void IntroLeadsIntoTheFirstWorld()
	{
		var game = Play.StartInWorld();

		Assert.Equal(0, game.CurrentPlanetId);
		Assert.NotNull(Play.Active<UIWorld>());
		Assert.Null(Play.Active<UICinematic>());
		Assert.Empty(Engine.Exceptions);
	}
}
