using UnityEngine.UI;

/// <summary>
/// Canvas graphic of the mesh beside it (PlanetMeshDyn); the owner calls SetVerticesDirty when the
/// mesh changes.
/// </summary>
public class UIMeshRenderer : MaskableGraphic
{
}
