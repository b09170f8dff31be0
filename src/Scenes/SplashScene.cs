using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build index 0: the splash with its load bar. It loads the main scene and unloads itself.
/// </summary>
public static class SplashScene
{
	public static void Build()
	{
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<Canvas>();

		GameObject bar = new GameObject("RT_LoadBar");
		RectTransform barRect = bar.AddComponent<RectTransform>();
		bar.transform.SetParent(canvas.transform, false);
		bar.AddComponent<Image>();

		GameObject splash = new GameObject("Splash");
		splash.transform.SetParent(canvas.transform, false);
		splash.AddComponent<SplashScript>().RT_LoadBar = barRect;
	}
}
