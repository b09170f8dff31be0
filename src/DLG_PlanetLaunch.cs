/*
 * Confirms a portal launch by naming the current and target planets and showing the current
 * planet's completion. It then travels to the target planet, or opens the planets view with a
 * reveal animation when the portal has no target. LateUpdate shows the icon after 0.44 s with a
 * bounce, then rocks it back and forth.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_PlanetLaunch : DLG_MessageBox {
	#region Inspector
	public EPortal Portal;
	public Planet TargetPlanet;
	public DynamicTextSet DynamicText;
	public RectTransform RTMarker;
	#endregion

	public void Initialise(EPortal portal) {
		Initialise(null, null, ICO_Icon != null ? ICO_Icon.sprite : null);
		Portal = portal;
		DynamicText.Require();

		TargetPlanet = portal.GetTargetPlanet();

		Game game = Scene.Instance.Game;

		DynamicText.SetDynamic("PlanetName", TargetPlanet != null ? TargetPlanet.Name : "Universe");
		DynamicText.SetDynamic("FromPlanetName", game.Planet != null ? game.Planet.Name : "Universe");
		// Completion is shown as a whole percent, so 0.456 becomes 46%, and as -- when there is no
		// current planet.
		DynamicText.SetDynamic("FromPlanetPercent", game.Planet != null ? (game.Planet.ComputeCompletePercent()*100f).ToString("0")+"%" : "--");
		DynamicText.Push();
	}

	public void Launch() {
		UIGame gameUI = Portal.Game.GameUI;
		if (TargetPlanet != null) {
			gameUI.BeginTraversal(TargetPlanet);
		} else {
			gameUI.NavigateToPlanets(UIPlanet.IntroAnimations.RevealFargate, null); // Special case.
		}
		NavigateBack();
	}

	public void LateUpdate() {
		base.LateUpdate();

		// Icon.
		ICO_Icon.gameObject.SetActive( TimeSinceActivation > 0.44f );
		// rotFrac goes 1 to 0 to 1 over each 2 s, so the icon swings between -3 and 3 degrees
		// about the vertical axis.
		float rotFrac = TimeSinceActivation % 2f;
		rotFrac = Mathf.InverseLerp(0f, 1f, Mathf.Abs(rotFrac-1f));
		ICO_Icon.transform.localRotation = Quaternion.AngleAxis(Easing.PowerInOut(-3f, 3f, 2f, rotFrac), Vector3.up);
		ICO_Icon.transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 0.1f, 8f, Mathf.InverseLerp(0.44f, 1.7f, TimeSinceActivation));
	}
}
