/*
 * Shows one button per ability and hides each button whose ability is still locked. With a prefab,
 * buttons are built from Game.Abilities for abilities that have a PowerTech. Without a prefab, the
 * UIAbilityItem children already in the hierarchy are used, including inactive ones. Start must
 * find the parent UIWorld first, because Game is read through it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAbilities : UIBehaviour {

    [HideInInspector]
    public UIWorld GameUI;
    public UIAbilityItem AbilityPrefab;

    private List<UIAbilityItem> items = new List<UIAbilityItem>();

    public Game Game { get { return GameUI.Game; } }

    public void Start() {
        base.Start();
        // Must come before RequireItems, which reads Game through GameUI.
        GameUI = GetComponentInParent<UIWorld>();
        RequireItems();
        Update();
    }

    private void RequireItems() {
        if (AbilityPrefab != null) {
            UIListItems.RefreshList(items, Game.Abilities.Items, AbilityPrefab,
                s => s.PowerTech != null);
        } else {
            // This local array shadows the field, which is why the loop adds to this.items.
            var items = GetComponentsInChildren<UIAbilityItem>(true);
            for (int i = 0; i < items.Length; i++)
                this.items.Add(items[i]);
        }
    }

    public void WatchAd(UIAbilityItem ability) {
        var ads = Scene.Instance.AdvertManager;
        // The cooldown is reset only when the ad callback reports true.
        ads.ShowRewardedAd((result) => {
            if (result)
                ability.Item.ResetCooldown();
        });
    }

    public void Update() {
        for (int i = 0; i < items.Count; i++) {
            var item = items[i];
            var ability = item.Item;
            // Runs every frame, so a button appears as soon as its ability is unlocked, without
            // rebuilding the list.
            item.gameObject.SetActive(ability.Unlocked);
        }
    }

    public int GetIndex(UIAbilityItem item) {
        return items.IndexOf(item);
    }

    public UIAbilityItem GetItem(Ability ability) {
        // Rebuilds first so that the search covers the current set of abilities; returns null when
        // no button matches.
        RequireItems();
        for (int i = 0; i < items.Count; i++) {
            var item = items[i];
            if (item.Item == ability)
                return items[i];
        }
        return null;
    }



}
