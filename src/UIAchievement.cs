/*
 * Shows one level of an Achievement in the stats screen. Awake finds the parent UITStats and hides
 * the item if there is none. Initialise sets the level's icon; Update darkens the icon until the
 * level is complete and keeps a gem under GemPivot while the level is complete but not yet marked.
 * Select marks the level and toggles it as the selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bundles an achievement with one of its levels so it can pass through the generic IUIItem list.
/// </summary>
public class AchievementPair {
	public Achievement Achievement;
	public int Level;
}

public class UIAchievement : MonoBehaviour, IUIItem<UIAchievement, AchievementPair> {

	[System.NonSerialized]
	public UITStats StatsUI;
	public UIWorld GameUI { get { return StatsUI.GameUI; } }
	public Game Game { get { return GameUI.Game; } }

	public DynamicTextSet DynamicText;
	public Image IMG_Icon;

	public Graphic SelectedGraphic;
	public Transform GemPivot;

	[System.NonSerialized]
	public Achievement Achievement;
	[System.NonSerialized]
	public int Level;

	/// <summary>
	/// A new pair is built on every read.
	/// </summary>
	AchievementPair IUIItem<UIAchievement, AchievementPair>.Item { get { return new AchievementPair() { Achievement = Achievement, Level = Level }; } }

	public bool IsComplete { get { return Achievement.GetIsComplete(Level); } }

	private Transform gem;

	public void Awake() {
		StatsUI = GetComponentInParent<UITStats>();
		if (StatsUI == null)
			gameObject.SetActive(false);
	}
	public void Initialise(Achievement item, int level) {
		Achievement = item;
		Level = level;
		gameObject.SetActive(true);
		var lvl = Achievement.GetLevelData(Level, true);
		IMG_Icon.sprite = lvl.Icon;
	}
	public void Update() {
		var complete = IsComplete;
		var lvl = Achievement.GetLevelData(Level, true);
		IMG_Icon.color = complete ? Color.white : Color.black * 0.8f;
		if (GemPivot != null) {
			var willShow = complete && !Achievement.GetMarked(Level);
			// Acts only when the wanted and the existing gem differ; with no GemPrefab, nothing is
			// created or destroyed.
			if(willShow != (gem != null) && lvl.GemPrefab != null) {
				if (willShow) {
					gem = lvl.GemPrefab.Instantiate(
						GemPivot,
						true,
						true
					);
				}
				else {
					Destroy(gem.gameObject);
				}
			}
		}
	}
	public void Select() {
		// Marking the level makes the next Update remove its gem.
		if (!Achievement.GetMarked(Level))
			Achievement.SetMarked(Level);
		if(StatsUI != null) {
			// Selecting the already-selected item clears the selection.
			if (StatsUI.SelectedAchievement != this)
				StatsUI.Select(this);
			else
				StatsUI.Select(null);
		}
	}

	public UIAchievement Create() {
		var item = this.Instantiate(this.transform.parent, true, false);
		return item;
	}

	public void Initialise(AchievementPair item) {
		Initialise(item.Achievement, item.Level);
	}
}
