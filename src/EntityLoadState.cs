/// <summary>
/// None is the default field value, distinct from Uninit.
/// </summary>
public enum EntityLoadState {
    None,
    Uninit,
    Initialised,
    Loaded,
}
