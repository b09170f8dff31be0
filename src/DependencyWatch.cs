/// <summary>
/// Hears which observable values are read, for bindings that track their dependencies
/// </summary>
public static class DependencyWatch
{
	/// <summary>
	/// Called when a property is read. No binding in the game watches reads, so nothing is kept.
	/// </summary>
	public static void NotifyDependency(object source, string name)
	{
	}
}
