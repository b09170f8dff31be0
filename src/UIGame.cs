using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// How the page shown was entered: zoomed out of a world into the planet view, zoomed from the
/// planet view into a world, or neither.
/// </summary>
public enum ZoomMode
{
	None,
	ZoomOut,
	ZoomIn,
}

/// <summary>
/// The game screen: moves between the world, the planet view and the galaxy view, and holds the
/// resource zoomers and the text formatting the UI shares.
/// </summary>
public class UIGame : UIPage
{
	public enum TimeFormat
	{
		Default,
		TinySecondsPlus,
	}

	/// <summary>
	/// Seconds the traversal ship takes from the reveal of the target (UIPlanet.UpdateTraversalShip).
	/// </summary>
	public const float TraversalTime = 1.6f;

	public UIWorld World;
	public UIWorld WorldGreenhouse;
	public UIPlanet Planet;
	public UIGalaxy Galaxy;

	public ResourceZoomer CoreZoomer;
	public ResourceZoomer CoreZoomerBunch;
	public ResourceZoomer MelonZoomerBunch;
	public ResourceZoomer PoopZoomer;

	public ZoomMode ZoomMode
	{
		get; private set;
	}

	private Game Game
	{
		get
		{
			return Scene.Instance.Game;
		}
	}

	/// <summary>
	/// Into the world of the active planet; the greenhouse has its own world page.
	/// </summary>
	public void NavigateToWorld()
	{
		var page = this.Game.Planet is PGreenhouse ? this.WorldGreenhouse : this.World;

		this.ZoomMode = this.Planet.IsActive ? ZoomMode.ZoomIn : ZoomMode.None;

		page.AttemptNavigateToSelf();
	}

	/// <summary>
	/// Up to the planet view of the active galaxy; anim and focus are handed to
	/// UIPlanet.BeginAnimation.
	/// </summary>
	public void NavigateToPlanets(UIPlanet.IntroAnimations anim = UIPlanet.IntroAnimations.Auto, SolarEntity[] focus = null)
	{
		this.ZoomMode = this.World.IsActive || this.WorldGreenhouse.IsActive ? ZoomMode.ZoomOut : ZoomMode.None;

		this.Planet.BeginAnimation(anim, focus);
		this.Planet.AttemptNavigateToSelf();
	}

	public void NavigateToGalaxy()
	{
		this.ZoomMode = ZoomMode.None;

		this.Galaxy.AttemptNavigateToSelf();
	}

	/// <summary>
	/// Leaves the world through a portal: the planet view shows the ship flying from the current
	/// planet to target, then the game lands in target's world.
	/// </summary>
	public void BeginTraversal(Planet target)
	{
		var origin = this.Game.Planet;

		this.NavigateToPlanets(UIPlanet.IntroAnimations.SubspaceTraversal, new SolarEntity[] { origin, target });
		this.StartCoroutine(this.Traverse(target));
	}

	private IEnumerator Traverse(Planet target)
	{
		// Leaving the planet view before the ship lands cancels the landing.
		while (this.Planet.IsActive && Mathf.Min(this.Planet.TimeSinceActivation, this.Planet.GetTimeSinceReveal(target)) < TraversalTime)
		{
			yield return null;
		}

		if (!this.Planet.IsActive)
		{
			yield break;
		}

		this.Game.SetActivePlanet(target);
		this.NavigateToWorld();
	}

	/// <summary>
	/// Ends the zoom and shows the pages' content at once instead of on their next Update.
	/// </summary>
	public void SkipAnimation()
	{
		this.ZoomMode = ZoomMode.None;

		this.World.RefreshContent();
		this.WorldGreenhouse.RefreshContent();
		this.Planet.RefreshContent();
		this.Galaxy.RefreshContent();
	}

	public static string StringifyValue(double value, bool fraction = false)
	{
		return TextExt.StringifyValue(value, fraction);
	}

	/// <summary>
	/// Whole numbers in full up to a million (e.g. "12,345"), shortened above that.
	/// </summary>
	public static string StringifyValueLarge(double value)
	{
		return value >= 1000000 ? TextExt.StringifyValue(value) : Math.Floor(value).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
	}

	public static string StringifyCount(float count)
	{
		return TextExt.StringifyCount(count);
	}

	/// <summary>
	/// Default: days, hours and minutes ("1d 2h 05m "). TinySecondsPlus: the units that are set,
	/// down to seconds ("45s", "02m 05s").
	/// </summary>
	public static string StringifyTime(TimeSpan time, TimeFormat format = TimeFormat.Default)
	{
		return format == TimeFormat.TinySecondsPlus ? TextExt.StringifyTime(time, true, false, false) : TextExt.StringifyTime(time);
	}

	public static bool ChangedValue(ref int dest, int amnt)
	{
		return TextExt.ChangedValue(ref dest, amnt);
	}

	public static bool ChangedValue(ref float dest, float amnt, bool fraction = false)
	{
		return TextExt.ChangedValue(ref dest, amnt, fraction);
	}
}
