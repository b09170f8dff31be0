/*
 * Keeps a tree of purchasable items and the upgrades they have activated, and folds those upgrades
 * into a StateData. Each tree starts from its Inherit parent's State, or Identity, applies its own
 * active upgrades, then recomputes every registered child, so a change flows down the tree.
 * Purchases, resets and loading turn a change in an item's PurchaseCount into Add or Remove calls
 * for the levels in between. While any HoldChanges is open, recomputation is deferred and runs
 * once when the last hold is released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;


public class Technology : MonoBehaviour
{
	/// <summary>
	/// A null tree is ignored. Nested holds recompute only once, when the count returns to zero and
	/// the tree was marked dirty.
	/// </summary>
	public struct HoldChanges : IDisposable
	{
		public readonly Technology Technology;

		public HoldChanges(Technology tech)
		{
			this.Technology = tech;
			if (this.Technology != null) this.Technology.holds++;
		}
		public void Dispose()
		{
			if(this.Technology != null)
			{
				this.Technology.holds--;
				if (this.Technology.holds == 0 && this.Technology.dirty)
				{
					this.Technology.NotifyUpgradesChanged();
				}
			}
		}
	}
	private struct UpgradeItem
	{
		public Upgrade Upgrade;
		public int Count;
	}

	/// <summary>
	/// Shared by all trees, so each recomputation gets a new, larger UpdateId than any before.
	/// </summary>
	private static int _transactionId = 0;

	private static List<TechItem> _activeItems = new List<TechItem>();

	private int holds;
	private bool dirty;


	public int UpdateId { get; private set; } = 0;

	public Game Game;
	[HideInInspector]
	public TechItem[] Items;
	public Technology Inherit;
	/// <summary>
	/// Trees whose Inherit is this one; they register themselves in Require and are recomputed
	/// after this tree.
	/// </summary>
	private List<Technology> children = new List<Technology>();

	[SerializeField]
	public Upgrade.StateData State;
	public Upgrade[] DefaultUpgrades;

	private List<Upgrade> activeUpgrades = new List<Upgrade>();
	private bool ready;

    public void Awake()
    {
		this.Require();
    }
	/// <summary>
	/// ready is set first, so the Require calls made by Add return at once. The parent is readied
	/// before its State is copied. Default upgrades are added inside a hold so State is computed
	/// once.
	/// </summary>
	protected void Require()
	{
		if (this.ready) return;
		this.ready = true;
		Items = GetComponentsInChildren<TechItem>();
		ISerializdExt.CheckDuplicatesChar(Items);

		if (Inherit != null)
		{
			Inherit.children.Add(this);
			Inherit.Require();
			State = Inherit.State;
		}
		else
		{
			State = Upgrade.StateData.Identity;
		}

		using (new HoldChanges(this))
		{
			for (int i = 0; i < this.DefaultUpgrades.Length; i++)
			{
				Add(this.DefaultUpgrades[i], true);
			}
		}
	}

	/// <summary>
	/// Only new purchases call Activate; restored upgrades are just appended. The same upgrade may
	/// be listed once per added level, and each copy is applied.
	/// </summary>
	public void Add(Upgrade upgrade, bool isNewPurchase = false, IUpgradeIntercept intercept = null)
	{
		if (upgrade == null)
			return;
		this.Require();
		if (isNewPurchase)
		{
			Debug.Log("Activating: " + upgrade + " for the first time!");
			upgrade.Activate(this.Game, this, intercept);
		}
		this.activeUpgrades.Add(upgrade);
		NotifyUpgradesChanged();
	}
	/// <summary>
	/// List.Remove drops one occurrence, undoing one Add.
	/// </summary>
	public void Remove(Upgrade upgrade)
	{
		if (upgrade == null) return;
		this.activeUpgrades.Remove(upgrade);
		NotifyUpgradesChanged();
	}

	/// <summary>
	/// Set by Purchase and kept afterwards. NotifyPurchased uses this intercept for the same item
	/// when none is passed.
	/// </summary>
	private TechItem _intercept_item;
	private IUpgradeIntercept _intercept_intercept;
	/// <summary>
	/// Items not in this tree are passed to Inherit. A level with an IAP product starts a store
	/// purchase and returns true without changing any count. Otherwise the cost is consumed if the
	/// item is not complete; if that fails and a payment URL exists, the URL is opened and the item
	/// is counted as bought.
	/// </summary>
	public bool Purchase(TechItem item, IUpgradeIntercept intercept = null)
	{
		if (Array.IndexOf(Items, item) == -1)
			return Inherit.Purchase(item, intercept);

		this._intercept_item = item;
		this._intercept_intercept = intercept;
		// Any exception from the analytics event is ignored, and the purchase continues.
		try
		{
			var stats = this.Game.Stats;
			Analytics.CustomEvent("purchase", new Dictionary<string, object>()
			{
				{ "id", item.FileId },
				{ "count", item.PurchaseCount },
				{ "prestige", stats.PrestigeCount },
				{ "melons", Game.SpaceMelons.Amount },
				{ "cores", Game.PlanetCores.Amount },
				{ "activetime_h", (float)stats.ActiveGameTime.TotalHours },
				{ "prestime_h", (float)stats.TimeSincePrestige.TotalHours }
			});
		}
		catch
		{
		}
		var level = item.GetLevelData();
		if (level.IAP.IsValid)
		{
			var manager = Scene.Instance.PurchaseManager;
			manager.PurchaseProductID(level.IAP.ProductId);
			return true;
		}
		else if(!item.IsComplete && Game.Consume(level.Cost))
		{
			this.NotifyPurchased(item, intercept);
			return true;
		}
		else
		{
			string url = global::Game.GetPaymentURL(level.Cost);
			if(url != null)
			{
				global::Game.InvokeURL(url);
				this.NotifyPurchased(item, intercept);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The old count is read before the reset, so the upgrades of levels 0 through the old count
	/// minus 1 are removed.
	/// </summary>
	public void Reset(TechItem item)
	{
		var count = item.PurchaseCount;
		item.ResetPurchaseCount();
		using (new HoldChanges(this))
			this.NotifyPurchaseCountChanged(item, count, item.PurchaseCount, isNewPurchase: true);
	}
	/// <summary>
	/// Adds the upgrade of each new level with activation, recomputes State, then reports the buy
	/// to the coordinator.
	/// </summary>
	public void NotifyPurchased(TechItem item, IUpgradeIntercept intercept = null)
	{
		this.Require();
		if (this._intercept_item == item
		 && intercept == null)
		{
			intercept = this._intercept_intercept;
		}
		var oldCount = item.PurchaseCount;
		item.NotifyPurchased();
		using(new HoldChanges(this))
			this.NotifyPurchaseCountChanged(item, oldCount, item.PurchaseCount, isNewPurchase: true, intercept: intercept);
		this.NotifyUpgradesChanged();

		Game.Coordinator.NotifyShopBuy(item);
	}
	/// <summary>
	/// With a list, items are appended parent-first and null is returned. Without one, an array of
	/// parent items followed by this tree's items is returned.
	/// </summary>
	public TechItem[] GetItems(bool includeInherited, List<TechItem> itemList = null)
	{
		if (includeInherited && Inherit != null)
		{
			var items = Inherit.GetItems(true, itemList);
			if (itemList != null)
			{
				for (int i = 0; i < Items.Length; i++)
					itemList.Add(Items[i]);
				return null;
			}
			var inherited = new TechItem[items.Length + Items.Length];
			Array.Copy(items, 0, inherited, 0, items.Length);
			Array.Copy(Items, 0, inherited, items.Length, Items.Length);
			return inherited;
		}
		else
		{
			if (itemList != null)
			{
				for (int i = 0; i < Items.Length; i++)
					itemList.Add(Items[i]);
				return null;
			}
			return Items;
		}
	}
	/// <summary>
	/// Own items are searched first, then up the Inherit chain. The last tree searched logs the
	/// error.
	/// </summary>
	public TechItem GetItem(string name, bool includeInherited = false)
	{
		for(int i = 0; i < Items.Length; i++)
		{
			if (Items[i].name == name)
				return Items[i];
		}
		if (includeInherited && Inherit != null)
		{
			return Inherit.GetItem(name, includeInherited);
		}
		Debug.LogError("Failed to find tech " + name);
		return null;
	}

	[ContextMenu("Update state")]
	protected void NotifyUpgradesChanged()
	{
		if (holds > 0)
		{
			this.dirty = true;
			return;
		}

		Upgrade.StateData state = Upgrade.StateData.Identity;
		if (this.Inherit != null) {
			this.Inherit.Require();
			state = this.Inherit.State;
		}

		this.dirty = false;

		state = ApplyUpgrades(activeUpgrades, state);
		this.State = state;
		this.UpdateId = ++_transactionId;
		for (int i = 0; i < children.Count; i++)
			children[i].NotifyUpgradesChanged();
	}
	public void MarkUpgradesDirty()
	{
		this.NotifyUpgradesChanged();
	}
	/// <summary>
	/// Groups equal upgrades and applies them in order of first appearance, once per occurrence,
	/// with power 1. For example, [A, B, A] applies A, A, B. The shared ugItems list is cleared for
	/// reuse.
	/// </summary>
	protected virtual Upgrade.StateData ApplyUpgrades(List<Upgrade> upgrades, Upgrade.StateData state)
	{
		List<UpgradeItem> items = this.ugItems;
		for(int i = 0; i < upgrades.Count; i++)
		{
			var ug = upgrades[i];
			int ugi = 0;
			for (; ugi < items.Count; ugi++)
			{
				if (items[ugi].Upgrade == ug)
					break;
			}
			if(ugi >= items.Count)
			{
				items.Add(new UpgradeItem { Upgrade = ug, Count = 0 });
			}
			var item = items[ugi];
			item.Count++;
			items[ugi] = item;
		}

		for (int i = 0; i < items.Count; i++)
		{
			var item = items[i];
			for (int j = 0; j < item.Count; j++)
				state = item.Upgrade.Apply(state, 1f);
		}
		items.Clear();
		return state;
	}

	private List<UpgradeItem> ugItems = new List<UpgradeItem>();

	public bool HasAbility(int abilityId)
		=> (((long)this.State.AbilityMask & (1 << abilityId)) != 0L);

	/// <summary>
	/// Inside one hold, each item's count is read or written, and any change becomes Add or Remove
	/// calls without activation. A null tree still moves zero counts through the stream.
	/// </summary>
	public static void Serialize(Serializer serializer, Technology tree)
	{
		using (new SerializerDebug(serializer, "Tech" + tree))
		{
			if (tree != null) tree.Require();
			using (var notables = new SerializerNotable<TechItem>(serializer,
				tree != null ? tree.Items : null))
			{
				using (new HoldChanges(tree))
				{
					for (int i = 0; i < notables.Count; i++)
					{
						var item = notables.Get(i);

						var oldPCount = (item != null ? item.PurchaseCount : 0);
						TechItem.Serialize(serializer, item);
						var pcount = (item != null ? item.PurchaseCount : 0);
						if (tree != null)
							tree.NotifyPurchaseCountChanged(item, oldPCount, pcount,
								isNewPurchase: false);
					}
				}
			}
		}
	}

	/// <summary>
	/// 1 to 3 adds the upgrades of levels 1 and 2, and 3 to 1 removes them. Equal counts do
	/// nothing.
	/// </summary>
	private void NotifyPurchaseCountChanged(TechItem item, int oldpcount, int newpcount,
												   bool isNewPurchase = false, IUpgradeIntercept intercept = null)
	{
		for (int i = oldpcount; i < newpcount; i++)
			Add(item.GetLevelData(i).Upgrade, isNewPurchase: isNewPurchase, intercept: intercept);
		for (int i = newpcount; i < oldpcount; i++)
			Remove(item.GetLevelData(i).Upgrade);
	}
}
