/// <summary>
/// Planet progress states, where Hidden is an alias for None at zero.
/// </summary>
public enum PlanetStates {
    None = 0,
    Hidden = None,
    Unlockable = 5,
    Unlocked = 10,
    Critical = 15,
    Visited = 20,
    Cleared = 30,
    Covered = 40,
}
