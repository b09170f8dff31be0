using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hollow rounded-rectangle border (the achievement bar's glows); UVOffset scrolls its texture.
/// </summary>
public class RoundedRectangle_Hollow : MaskableGraphic
{
	public Vector2 UVOffset;
}
