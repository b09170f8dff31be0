/// <summary>
/// The extension of level 2 with increased difficulty
/// </summary>
public class PGreenhouse : Planet
{
	public World HardWorld;

	/// <summary>
	/// Initialise planet and world
	/// </summary>
	public override void Initialise(Galaxy galaxy, int p)
	{
		base.Initialise(galaxy, p);

		// The harder world is set up, made this planet's world, registered with the manager, then
		// loaded up to its data stage.
		HardWorld.Initialise(this.Game.WorldManager, this);
		SetWorldInstance(HardWorld);
		this.Game.WorldManager.Worlds.Add(HardWorld);

		HardWorld.RequireLoad(World.LoadState.DataLoaded);
	}
}
