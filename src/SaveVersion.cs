/// <summary>
/// Save format versions named by the change they introduced; compared as ints with Serializer.Version.
/// Latest is what Persistence writes (Persistence.SerialVersion).
/// </summary>
public enum SaveVersion
{
	U1P9ASGalaxyFlags = 5,
	U2P4FastTravel = 11,
	Latest = 20,
}
