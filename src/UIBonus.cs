/*
 * Shows the icon of one bonus collectable, identified by planet and index. Initialise asks Game
 * for that bonus's Upgrade to get the icon, and Update shows it white when the collectable is
 * enabled and dark otherwise. Game is reached through StatsUI, so Awake must have found a UITStats
 * parent first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BonusPair {
	public Planet Planet;
	public int Index;
}

public class UIBonus : MonoBehaviour, IUIItem<UIBonus, BonusPair> {

	[HideInInspector]
	public UITStats StatsUI;
	public UIWorld GameUI { get { return StatsUI.GameUI; } }
	public Game Game { get { return GameUI.Game; } }

	public Image IMG_Icon;

	public Graphic SelectedGraphic;

	[System.NonSerialized]
	public Upgrade Upgrade;
	[System.NonSerialized]
	public Planet Planet;
	[System.NonSerialized]
	public int Index;

	BonusPair IUIItem<UIBonus, BonusPair>.Item { get {  return new BonusPair() { Planet = Planet, Index = Index }; } }

	public bool IsComplete { get { return Planet.IsCollectableEnabled(Index); } }

	public void Awake() {
		StatsUI = GetComponentInParent<UITStats>();
		if (StatsUI == null)
			gameObject.SetActive(false);
	}
	public void Initialise(Planet planet, int index) {
		Planet = planet;
		Index = index;
		// Depends on StatsUI from Awake, because Game goes through StatsUI.GameUI.
		Upgrade = Game.GetBonusUpgrade(Planet, Index);
		IMG_Icon.sprite = Upgrade.Icon;
	}
	public void Update() {
		IMG_Icon.color = IsComplete ? Color.white : Color.black * 0.8f;
	}

	public UIBonus Create() {
		var item = this.Instantiate(this.transform.parent, true, false);
		return item;
	}

	public void Initialise(BonusPair item) {
		Initialise(item.Planet, item.Index);
	}
}
