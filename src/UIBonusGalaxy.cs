/*
 * Lists every bonus in one galaxy under its name. Initialise builds one BonusPair per bonus slot
 * of each planet, in planet order and then by index, and UIListItems.RefreshList matches the
 * bonuses list to those pairs using BonusPrefab.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBonusGalaxy : MonoBehaviour, IUIItem<UIBonusGalaxy, Galaxy> {

	[System.NonSerialized]
	public UITStats StatsUI;
	public UIWorld GameUI { get { return StatsUI.GameUI; } }
	public Game Game { get { return GameUI.Game; } }

	public UIBonus BonusPrefab;
	public Text TXT_GalaxyName;

	[System.NonSerialized]
	public Galaxy Galaxy;

	Galaxy IUIItem<UIBonusGalaxy, Galaxy>.Item { get { return Galaxy; } }

	List<UIBonus> bonuses = new List<UIBonus>();

	public void Initialise(Galaxy item) {
		Galaxy = item;
		TXT_GalaxyName.text = Galaxy.Name;

		var pairs = new List<BonusPair>();
		// Two planets with BonusCount 3 and 2 yield five pairs, indexed 0 to 2 and 0 to 1.
		for (int i = 0; i < Galaxy.Planets.Length; i++) {
			var planet = Galaxy.Planets[i];
			for (int j = 0; j < planet.WorldData.BonusCount; j++) {
				pairs.Add(new BonusPair() { Planet = planet, Index = j });
			}
		}
		UIListItems.RefreshList(bonuses, pairs.ToArray(), BonusPrefab, null);
	}

	public UIBonusGalaxy Create() {
		var item = this.Instantiate(this.transform.parent, true, false);
		return item;
	}
}
