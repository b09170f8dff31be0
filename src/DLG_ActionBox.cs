/*
 * Shows a message box tied to a target (a TechItem, UIPage or SMerchant) and, when its action
 * runs, hides itself and moves the game UI to that target. The static ShowAction holds the
 * navigation, so other dialogs can call it without an instance. Each target type takes its own
 * branch, and any other type is only logged as an error.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DLG_ActionBox : DLG_MessageBox {
	#region Inspector
	public Text TXT_Cue;
	#endregion

	// Dialog box that shows an action to reveal a target.
	public MonoBehaviour Target; // Tech/Page

	public void Initialise(string title, string text, string cue, MonoBehaviour target, Sprite icon=null) {
		Target = target;
		Initialise(title, text, icon);

		// The cue label is hidden when cue is null or empty, so a box without a cue shows no empty
		// line.
		if (TXT_Cue != null) {
			TXT_Cue.text = cue;
			TXT_Cue.gameObject.SetActive(!string.IsNullOrEmpty(cue));
		}
	}

	public void ShowAction() {
		// The box is hidden first, and then the stored Target is navigated to.
		Hide();
		ShowAction(Target);
	}

	public static void ShowAction(MonoBehaviour Target) {
		Game game = Game.Instance;
		UIGame gameUI = game.GameUI;
		UIWorld world = gameUI.World;
		
		// Technology.
		if (Target is TechItem) {
			TechItem tech = (TechItem) Target;

			// Select galaxy, planet.
			if (game.CurrentGalaxyId == -1) {
				game.SetActiveGalaxy(0);
			}
			if (game.CurrentPlanetId == -1) {
				game.SetActivePlanet(0);
			}

			// Select tab.
			if (!world.IsActive) { // Because it is expensive.
				gameUI.NavigateToWorld();
			}

			// Find technology in tabs.
			UITTech tab = null;
			UITechItem item = null;
			// The upgrades tab is searched first and then the tools tab; tab keeps the one where
			// the item was found so it can be navigated to afterwards.
			for (int i=0; i<2; i++) {
				tab = (i==0) ? world.TAB_Upgrades : world.TAB_Tools;
				item = tab.GetItem(tech);
				if (item != null) {
					break;
				}
			}

			// After navigation.
			if (item != null) {
				tab.NavigateToSelf();
				item.Flash(1.3f);
			} else {
				Debug.LogError("Unable to find item "+tech);
			}
		// UIPage
		} else if (Target is UIPage) {
			List<UIPage> pages = new List<UIPage>();
			pages.Add((UIPage) Target);

			// Find hierarchy.
			for (Transform parentTr = pages[0].transform.parent; parentTr != null; parentTr=parentTr.parent) {
				UIPage parent = parentTr.GetComponent<UIPage>();
				if (parent != null) {
					pages.Add(parent);
				}
			}

			// Navigate hierarchy from top down.
			for (int i=pages.Count-1; i>=0; i--) {
				UIPage page = pages[i];
				
				// Special cases.
				if (page is UIWorld) {
					if (game.CurrentGalaxyId == -1) {
						game.SetActiveGalaxy(0);
					}
					if (game.CurrentPlanetId == -1) {
						game.SetActivePlanet(0);
					}
				}
				
				page.AttemptNavigateToSelf();
			}
		// Merchant.
		} else if (Target is SMerchant) {
			if (game.GameUI.Planet.IsActive) { // Already showing planet. Just need to select merchant.
				SMerchant merchant = game.Galaxy.Merchant;
				game.GameUI.Planet.Select(merchant, true);
				game.GameUI.Planet.TAB_PlanetUpgrades.TAB_Upgrades.NavigateToSelf();
			} else {
				// Otherwise the planet view is opened with the shop intro animation, and this
				// merchant is passed in a one-element array.
				game.GameUI.NavigateToPlanets(UIPlanet.IntroAnimations.TuckerShop, new SMerchant[] { Target as SMerchant });
			}
		} else {
			Debug.LogError("Unable to perform action "+Target);
		}
	}
}
