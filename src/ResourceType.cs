/// <summary>
/// Resource ids, as indices into Game.Resources
/// </summary>
public enum ResourceType
{
	Melons = 0,
	Cores = 1,
	Currency = 2,
}
