using UnityEngine.UI;

/// <summary>
/// A filled circle graphic (the planet item's background).
/// </summary>
public class Circle : MaskableGraphic
{
}
