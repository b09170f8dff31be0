/*
 * Gives the abilities tab one list entry per ability that has a power tech, lets callers find the
 * entry for a given ability, and reports how many abilities can currently be purchased as the
 * tab's notification count. The entry list is rebuilt through UIListItems.RefreshList on Awake and
 * again before every lookup.
 */
using System.Collections.Generic;

/// <summary>
/// Being the abilities tab.
/// </summary>
public class UITAbilities : UITab
{
    #region Variables
    public UIAbilityItem AbilityPrefab;
    private List<UIAbilityItem> items = new List<UIAbilityItem>();
    #endregion

    #region Properties
    public Game Game
    {
        get { return global::Game.Instance; }
    }

    public UIWorld WorldUI
    {
        get { return global::Game.Instance.GameUI.World; }
    }
    #endregion

    #region Init
    public void Awake()
    {
        base.Awake();
        RequireItems();
    }

    /// <summary>
    /// Requires the items to exist.
    /// </summary>
    public void RequireItems()
    {
        // The filter keeps only abilities whose PowerTech is set, so abilities without one never
        // get an entry.
        UIListItems.RefreshList(items, Game.Abilities.Items, AbilityPrefab, (Ability s) => { return s.PowerTech != null; });
    }
    #endregion

    #region Updates
    public override int GetNotificationCount()
    {
        int count = 0;
        // Counts every ability that Game.CanPurchase accepts, including abilities the list filter
        // leaves out.
        for (int i = 0; i < Game.Abilities.Items.Length; i++)
        {
            var ability = Game.Abilities.Items[i];
            if (Game.CanPurchase(ability))
            {
                count++;
            }
        }
        return count;
    }

    public override void BGUpdate()
    {
        base.BGUpdate();
    }

    public UIAbilityItem GetItem(Ability ability)
    {
        // Refreshes the list first, so lookups run against a rebuilt list even before Awake.
        // Returns null when no entry matches.
        RequireItems();

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item.Item == ability)
            {
                return items[i];
            }
        }
        return null;
    }
    #endregion
}
