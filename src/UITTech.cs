/*
 * Runs a tab of purchasable tech items. Fixed UITechItem children found in the hierarchy are
 * combined with a list generated from the tab's Technology. The generated list is filtered by a
 * bitmask and by requirements, sorted by OrderId and then by hierarchy position, and rebuilt from
 * ItemPrefab. Require collects the fixed items once and must run before the lists are read.
 * Selection feeds the description texts each frame, and purchases go through the Technology with
 * this tab offered as an IUpgradeIntercept.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITTech : UITab {

    [HideInInspector]
    public UIGamePage PageUI;
    public UITechItem ItemPrefab;
    public DynamicTextSet DynamicText;
    /// <summary>
    /// Bitmask compared against each item's MaskId. A value of 0 turns off the generated list
    /// completely.
    /// </summary>
    public int AutoRefreshListMask = 255;
    public bool AllowUnselect = true;
    public ParticleSystem PART_Charge;
    public GameObject BTN_Restore;

    protected List<UITechItem> fixedItems = new List<UITechItem>();
    protected List<UITechItem> items = new List<UITechItem>();
    private UITechItem selectedItem;
    /// <summary>
    /// Set once Require has collected the fixed items.
    /// </summary>
    private bool requird = false;

    public Game Game { get { return Scene.Instance.Game; } }
    public virtual Technology Technology { get { return Game.TechnologyGlobal; } }

    public UITechItem SelectedItem { get { return selectedItem; } }

    public void Awake() {
        base.Awake();
        if (BTN_Restore)
            BTN_Restore.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);
        DynamicText.Initialise();

        if (PageUI == null)
            PageUI = GetComponentInParent<UIGamePage>();
    }

    public void Initialise(UIGamePage page) {
        PageUI = page;
        UpdateList();
    }

    private void Require() {
        if (requird) return;
        // The flag is set before UpdateList runs, because UpdateList calls Require again; the
        // early return stops that call from recursing.
        requird = true;

        var components = GetComponentsInChildren<UITechItem>(true);
        for (int i = 0; i < components.Length; i++) {
            // Only children that already have an Item and are active themselves count as fixed
            // items.
            if (components[i].Item != null && components[i].gameObject.activeSelf)
                fixedItems.Add(components[i]);
        }

        for (int i = 0; i < fixedItems.Count; i++)
            fixedItems[i].NotifyShown();

        UpdateList();
    }

    public override void Activate() {
        base.Activate();
        UpdateList();
    }

    public override void Deactivate() {
        for (int i = 0; i < fixedItems.Count; i++)
            fixedItems[i].NotifyShown();

        for (int i = 0; i < items.Count; i++)
            items[i].NotifyShown();
        base.Deactivate();
    }

    /// <summary>
    /// A shared scratch buffer, cleared after each use so that results never leak between calls.
    /// </summary>
    static List<TechItem> _items = new List<TechItem>();
    private void UpdateList() {
        Require();
        var technology = Technology;
        if (technology != null && AutoRefreshListMask != 0) {
            technology.GetItems(true, _items);
            FilterItems(_items);
            // The buffer is copied to an array before it is cleared, so the refresh works on its
            // own copy.
            UIListItems.RefreshList(items, _items.ToArray(), ItemPrefab);
            _items.Clear();
        }
    }

    protected virtual void FilterItems(List<TechItem> items) {
        for (int i = 0; i < items.Count; i++) {
            var item = items[i];
            if ((AutoRefreshListMask & item.MaskId) == 0 ||
                !IsUpgradeAvailable(item)) {
                // Decrementing i after removal keeps the index on the item that moved into this
                // slot.
                items.RemoveAt(i--);
                continue;
            }
        }
        items.Sort(comparer);
    }

    protected static TIComparer comparer = new TIComparer();
    public class TIComparer : Comparer<TechItem> {

        public override int Compare(TechItem x, TechItem y) {
            // Items with different OrderId sort by that value alone; hierarchy position only
            // breaks ties.
            if (x.OrderId != y.OrderId) return x.OrderId - y.OrderId;
            float xx = 0, yy = 0;
            for (var trans = x.transform; trans != null; trans = trans.parent) {
                // Builds a sort key from sibling indices, walking from the item up to the root and
                // dividing by 100 at each step. Item index 3 under parent 1 under root 0 gives 3,
                // then 1.03, then 0.0103. The result is hierarchy order as long as each index
                // stays below 100.
                xx = xx / 100 + trans.GetSiblingIndex();
            }
            for (var trans = y.transform; trans != null; trans = trans.parent) {
                yy = yy / 100 + trans.GetSiblingIndex();
            }
            return xx.CompareTo(yy);
        }
    }

    public void Update() {
        // With no selection, a default LevelData is used, so the text fields get its default
        // values.
        var techItemLevelData = selectedItem != null ? selectedItem.Item.GetLevelData() : new TechItem.LevelData();
        DynamicText.SetDynamic("ItemName", techItemLevelData.Name);
        DynamicText.SetDynamic("ItemDescription", techItemLevelData.Description);
        DynamicText.SetDynamic("ItemCost", techItemLevelData.CostStr);
        // Concatenating string.Empty turns Upgrade into a string, giving an empty text when
        // Upgrade is null.
        DynamicText.SetDynamic("ItemUpgrade", techItemLevelData.Upgrade + string.Empty);

        DynamicText.SetDynamic("GrobotStock", Technology.State.HarvestBotCount.ToString());
        // IdleCollectDuration is read as minutes.
        DynamicText.SetDynamic("GrobotBattery", UIGame.StringifyTime(TimeSpan.FromMinutes(Technology.State.IdleCollectDuration)));

        DynamicText.Push();

        base.Update();
    }

    private void UpdateItemStates(List<UITechItem> items) {
        for (int i = 0; i < items.Count; i++) {
            var item = items[i];
            // Only items without state transforms are shown or hidden here, based on availability.
            if (item.TRANS_States.Length == 0)
                item.gameObject.SetActive(IsUpgradeAvailable(item.Item));
        }
    }

    public UITechItem GetItem(TechItem item) {
        Require();
        // Fixed items are searched first; the generated list is refreshed only if no fixed item
        // matches.
        for (int i = 0; i < fixedItems.Count; i++)
            if (fixedItems[i].Item == item)
                return fixedItems[i];

        UpdateList();
        for (int i = 0; i < items.Count; i++)
            if (items[i].Item == item)
                return items[i];

        // Logs an error and returns null when neither list contains the item.
        Debug.LogError("Failed to find item " + item);
        return null;
    }

    public bool IsUpgradeAvailable(TechItem item) {
        // Hidden when maxed and marked HideWhenMaxed, or when the item component is disabled.
        // Otherwise the level 0 requirements decide.
        if ((item.HideWhenMaxed && item.IsComplete) || !item.enabled) return false;
        var data = item.GetLevelData(0);
        return Game.RequirementsMet(data.Requirements);
    }

    public void Select(UITechItem item) {
        // With AllowUnselect, choosing the selected item again clears the selection; without it,
        // the item just stays selected.
        if (AllowUnselect && selectedItem == item) {
            selectedItem = null;
        } else {
            selectedItem = item;
        }
    }

    public void BuySelected() {
        if (selectedItem != null)
            selectedItem.Purchase();
    }

    public override int GetNotificationCount() {
        // Require runs first so that fixed items are counted even if the tab has never been
        // opened.
        Require();
        int notificationCount = 0;
        for (int i = 0; i < fixedItems.Count; i++) {
            if (fixedItems[i].GetIsNotable()) ++notificationCount;
        }
        for (int i = 0; i < items.Count; i++) {
            if (items[i].GetIsNotable()) ++notificationCount;
        }
        return notificationCount;
    }

    public virtual void Purchase(UITechItem item) {
        // The "as" cast gives null unless a subclass implements IUpgradeIntercept, as
        // UITTechOffers does.
        Technology.Purchase(item.Item, this as IUpgradeIntercept);
    }

    public void RestorePurchases() {
        Scene.Instance.PurchaseManager.RestorePurchases();
    }
}
