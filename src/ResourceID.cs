/// <summary>
/// An index into Game.Resources
/// </summary>
public struct ResourceID
{
	private readonly int value;

	private ResourceID(int value)
	{
		this.value = value;
	}

	/// <summary>
	/// A plain int needs a written cast to become an id.
	/// </summary>
	public static explicit operator ResourceID(int v)
	{
		return new ResourceID(v);
	}

	/// <summary>
	/// Implicit, so it can be used directly as an index.
	/// </summary>
	public static implicit operator int(ResourceID v)
	{
		return v.value;
	}
}
