/*
 * Shows one TechItem as a row in a UITTech list, refreshing all of its visuals every frame from
 * the item's purchase state. The refresh covers the reveal when a parent tech is first bought, the
 * charge pips, the dynamic text keys, an optional delayed flash, cost and state-driven visuals, a
 * notification badge, and a collapse for items hidden once maxed. lastSeenAvailable records
 * whether the player has seen the item as purchasable. Initialise, Update, NotifyShown and
 * Purchase change it, and GetIsNotable and the badge read it. Purchase checks the item and hands
 * the actual buy to the owning UITTech.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITechItem : UnityEngine.MonoBehaviour, IUIItem<UITechItem, TechItem>
{
	public UITTech TechUI;

	public DynamicTextSet DynamicText;

	public Image ICO_Icon;

	public UINotificationIcon ICO_Notification;

	public Graphic IMG_Flash;

	public Color AvailableColor = Color.blue;

	public Color UnavailableColor = Color.red;

	public Image IMG_Cost;

	public Text TXT_Cost;

	public Text TXT_Maxed;

	public RectTransform RECT_Pointer;

	public ChargesData Charges;

	public TransformStates[] TRANS_States;

	public SpriteStateData[] SpriteStates;

	public ToolAvailData ToolAvail;

	/// <summary>
	/// False means the item has not been seen as purchasable, which lets the badge show.
	/// </summary>
	[NonSerialized]
	private bool lastSeenAvailable;

	/// <summary>
	/// Below zero means no flash. Otherwise it holds the time the flash peaks, which may be in the
	/// future because of the delay.
	/// </summary>
	[NonSerialized]
	private float flashTime = -1f;

	public TechItem Item;

	public Game Game => Scene.Instance.Game;

	TechItem IUIItem<UITechItem, TechItem>.Item => Item;

	public void Awake()
	{
		// Update, Select and Purchase all go through this parent UITTech.
		TechUI = GetComponentInParent<UITTech>();
		DynamicText.Initialise();
		// The prefab is only a template for cloned pips, so the original is kept hidden.
		if (Charges.Prefab != null)
		{
			Charges.Prefab.gameObject.SetActive(false);
		}
	}

	public void Initialise(TechItem upgrade)
	{
		Item = upgrade;
		// Only items purchasable now with a real cost (an IAP, or a non-negative, non-free
		// resource) are marked unseen so they raise a badge.
		if (GetIsAvailable())
		{
			TechItem.LevelData levelData = Item.GetLevelData();
			bool hasCost = levelData.IAP.IsValid || (levelData.Cost.ResourceId >= 0 && !levelData.Cost.IsFree);
			if (hasCost)
			{
				lastSeenAvailable = false;
			}
		}
	}

	public void Flash(float delay)
	{
		flashTime = Time.time + delay;
	}

	public void Update()
	{
		if (Item == null)
		{
			return;
		}
		if (ToolAvail.Group_Available != null)
		{
			TechItem parent = Item.GetLevelData().Requirements.Parent;
			// No parent, or a parent bought more than once, counts as long revealed. A parent
			// never bought keeps the row locked. A parent bought exactly once replays the 0.3 s
			// reveal from its purchase time.
			float parentTime = (parent == null || parent.PurchaseCount > 1) ? float.MaxValue : (parent.PurchaseCount == 0 ? 0f : parent.TimeSincePurchase);
			float progress = Mathf.InverseLerp(0f, 0.3f, parentTime);
			ToolAvail.RT_Unavailable.gameObject.SetActive(progress < 0.95f);
			ToolAvail.RT_Available.gameObject.SetActive(progress > 0f);
			if (progress > 0f)
			{
				Vector2 offsetMax = ToolAvail.RT_Available.offsetMax;
				offsetMax.x = Mathf.Lerp(-300f, 0f, Easing.Bounce(0f, 1f, progress));
				ToolAvail.RT_Available.offsetMax = offsetMax;
				ToolAvail.Group_Available.alpha = Easing.PowerOut(0f, 1f, 2f, progress);
			}
		}
		int availableLevels = Item.ComputeAvailableLevels();
		if (Charges.Prefab != null)
		{
			int purchased = Item.BaseLevel + Item.PurchaseCount;
			// Capped at 10 pips; purchases beyond ten are shown as tiers by the sprite choice
			// below.
			int chargeCount = Mathf.Min(Item.BaseLevel + availableLevels, 10);
			// Rebuilt only when the count changes. Existing pips are kept, extras destroyed, and
			// missing ones cloned from the prefab at sibling index 0.
			if (Charges.ChargeImages == null || chargeCount != Charges.ChargeImages.Length)
			{
				Image[] images = new Image[chargeCount];
				if (Charges.ChargeImages != null)
				{
					for (int i = 0; i < Mathf.Min(chargeCount, Charges.ChargeImages.Length); i++)
					{
						images[i] = Charges.ChargeImages[i];
					}
					for (int i = chargeCount; i < Charges.ChargeImages.Length; i++)
					{
						Destroy(Charges.ChargeImages[i].gameObject);
					}
				}
				Charges.ChargeImages = images;
				for (int i = 0; i < Charges.ChargeImages.Length; i++)
				{
					if (Charges.ChargeImages[i] != null)
					{
						continue;
					}
					Transform charge = UnityExt.Instantiate<Transform>(Charges.Prefab, Charges.Prefab.transform.parent, true, false);
					charge.SetSiblingIndex(0);
					Charges.ChargeImages[i] = charge.GetComponentInChildren<Image>();
				}
			}
			for (int i = 0; i < Charges.ChargeImages.Length; i++)
			{
				// Each full ten purchases raises the tier, and the first purchased%10 pips sit one
				// tier higher; tiers of 3 or more alternate between 1 and 2. For 23 purchases,
				// pips 0-2 get 1+2=3, which wraps to 1 (On), and the rest get 2 (OnAlt).
				int state = i < purchased % 10 ? 1 : 0;
				state += purchased / 10;
				if (state >= 3)
				{
					state = (state - 1) % 2 + 1;
				}
				Charges.ChargeImages[i].sprite = state == 0 ? Charges.SPR_ChargeOff : (state == 1 ? Charges.SPR_ChargeOn : Charges.SPR_ChargeOnAlt);
			}
			if (TechUI.PART_Charge != null && purchased > 0)
			{
				// Fires on the single frame TimeSincePurchase moves above zero, placing the
				// particles on the pip of the latest purchase.
				float previousTime = Item.TimeSincePurchase - Time.deltaTime - 0.0001f;
				float currentTime = Item.TimeSincePurchase;
				if (previousTime <= 0f && currentTime > 0f)
				{
					ParticleSystem particles = TechUI.PART_Charge;
					particles.transform.position = Charges.ChargeImages[(purchased - 1) % 10].transform.position;
					particles.Play();
				}
			}
		}
		TechItem.LevelData levelData = Item.GetLevelData();
		TechItem.LevelData prevLevelData = Item.GetLevelData(Item.PurchaseCount - 1);
		bool isComplete = Item.IsComplete;
		// Once every available level is bought, the row is shown as complete with the last bought
		// level's data.
		if (Item.PurchaseCount >= availableLevels && Item.PurchaseCount > 0)
		{
			isComplete = true;
			levelData = Item.GetLevelData(Item.PurchaseCount - 1);
		}
		// Items that collapse when maxed never show the complete labels.
		if (Item.HideWhenMaxed)
		{
			isComplete = false;
		}
		if (ICO_Icon != null)
		{
			ICO_Icon.sprite = levelData.Icon;
		}
		// An IAP price comes first. Resource ids -2 to -5 have fixed labels, then free items;
		// everything else shows the formatted amount.
		string costStr = levelData.IAP.IsValid ? levelData.IAP.CostStr
			: levelData.Cost.ResourceId == -2 ? "Like"
			: levelData.Cost.ResourceId == -3 ? "Follow"
			: levelData.Cost.ResourceId == -4 ? "Rate"
			: levelData.Cost.ResourceId == -5 ? "More"
			: levelData.Cost.IsFree ? "Free"
			: UIGame.StringifyValue(levelData.Cost.Amount, false);
		ResourceSet cost = levelData.Cost;
		DynamicText.SetDynamic("Name", Item.name);
		DynamicText.SetDynamic("Title", levelData.Name);
		DynamicText.SetDynamic("TitlePrev", prevLevelData.Name);
		DynamicText.SetDynamic("Title&Complete", levelData.Name + (isComplete ? " (Complete)" : string.Empty));
		DynamicText.SetDynamic("Description", levelData.Description);
		DynamicText.SetDynamic("Cost", costStr);
		DynamicText.SetDynamic("LevelCue", Item.PurchaseCount == 0 ? string.Empty : "Level " + Item.PurchaseCount.ToString());
		DynamicText.SetDynamic("Level", (Item.BaseLevel + Item.PurchaseCount).ToString());
		DynamicText.SetDynamic("NLevel", (Item.BaseLevel + Item.PurchaseCount + 1).ToString());
		// More than 10000 levels is treated as unlimited.
		DynamicText.SetDynamic("MaxLevel", availableLevels > 10000 ? "infinite" : (Item.BaseLevel + availableLevels).ToString());
		DynamicText.SetDynamic("BuyCue", isComplete ? "Complete" : "Buy\n" + costStr);
		DynamicText.SetDynamic("BuyCost", isComplete ? string.Empty : costStr);
		DynamicText.SetDynamic("CostOrComplete", isComplete ? "Complete" : costStr);
		DynamicText.SetDynamic("CostOrMAX", isComplete ? "MAX" : costStr);
		DynamicText.SetDynamic("BuyResource", isComplete ? "Complete" : cost.ResourceName);
		// Only the idle-collect tech fills this: the duration divided by 60 and labelled hours, so
		// 150 reads "2.5 hrs".
		DynamicText.SetDynamic("Amount", Item == Game.Actions.IdleCollectTech ? (TechUI.Technology.State.IdleCollectDuration / 60f).ToString("0.#") + " hrs" : string.Empty);
		DynamicText.Push();
		if (IMG_Flash != null)
		{
			float flashElapsed = Time.time - flashTime;
			if (flashTime >= 0f && flashElapsed > 1f)
			{
				flashTime = -1f;
			}
			IMG_Flash.gameObject.SetActive(flashTime >= 0f);
			if (flashTime >= 0f)
			{
				// After the peak the alpha fades from 1 to 0 over a second, and flashTime is
				// cleared once that second ends. In the last second before the peak it pulses as
				// (0.2 + remaining % 0.5) / 0.7, so 0.3 s remaining gives about 0.71. Any earlier
				// it is 0.
				float alpha = flashElapsed > 0f ? 1f - Mathf.InverseLerp(0f, 1f, flashElapsed) : (flashElapsed > -1f ? (0.2f + -flashElapsed % 0.5f) / 0.7f : 0f);
				IMG_Flash.color = ColorExt.SetA(IMG_Flash.color, alpha);
			}
		}
		bool showMaxed = false;
		if (IMG_Cost != null)
		{
			// No icon when complete, free, or when no icon exists for the resource; the Maxed text
			// then replaces the cost text if the row has one.
			IMG_Cost.sprite = (isComplete || levelData.Cost.IsFree) ? null : Game.GetResourceIcon(levelData.Cost.ResourceId);
			IMG_Cost.gameObject.SetActive(IMG_Cost.sprite != null);
			showMaxed = IMG_Cost.sprite == null && TXT_Maxed != null;
		}
		if (TXT_Cost != null)
		{
			TXT_Cost.color = Game.CanPurchase(levelData) ? AvailableColor : UnavailableColor;
			TXT_Cost.gameObject.SetActive(!showMaxed);
		}
		if (TXT_Maxed != null)
		{
			TXT_Maxed.gameObject.SetActive(showMaxed);
		}
		bool selected = TechUI.SelectedItem == this;
		bool available = TechUI.IsUpgradeAvailable(Item);
		bool affordable = Game.CanPurchase(levelData);
		// The first non-Ignore mode, checked in the order Available, Selected, Affordable, decides
		// the object's state. ForceOn shows it when that condition holds, ForceOff when it does
		// not, and all Ignore hides it.
		for (int i = 0; i < TRANS_States.Length; i++)
		{
			TransformStates state = TRANS_States[i];
			state.Transform.gameObject.SetActive(
				state.Available != TransformStates.Modes.Ignore ? available == (state.Available == TransformStates.Modes.ForceOn)
				: state.Selected != TransformStates.Modes.Ignore ? selected == (state.Selected == TransformStates.Modes.ForceOn)
				: state.Affordable != TransformStates.Modes.Ignore ? affordable == (state.Affordable == TransformStates.Modes.ForceOn)
				: false);
		}
		for (int i = 0; i < SpriteStates.Length; i++)
		{
			SpriteStateData spriteState = SpriteStates[i];
			// The sprite is picked by priority: complete, then unavailable, then unaffordable,
			// then affordable.
			spriteState.Item.sprite = isComplete ? spriteState.Maxxed : (!available ? spriteState.Unavailable : (!affordable ? spriteState.Unaffordable : spriteState.Affordable));
		}
		// While the UITTech reports the item unavailable it is marked seen, so no badge is left
		// when it later becomes available.
		if (!available)
		{
			lastSeenAvailable = true;
		}
		if (ICO_Notification != null)
		{
			ICO_Notification.gameObject.SetActive(!levelData.IAP.IsValid && GetIsAvailable() && !lastSeenAvailable);
		}
		// Between 0.5 s and 1 s after the final purchase the row shrinks vertically. After that
		// its offsets ease toward 0 and -10, and the row is deactivated once the collapse reaches
		// 1.
		if (Item.IsComplete && Item.HideWhenMaxed)
		{
			float timeSincePurchase = Item.TimeSincePurchase;
			float scaleY = Easing.PowerIn(1f, 0f, 3f, Mathf.InverseLerp(0.5f, 1f, timeSincePurchase));
			float collapse = Easing.StatefulPowerInOut(timeSincePurchase - 1f, Time.deltaTime, 0.5f, 3f);
			LayoutElement layoutElement = GetComponent<LayoutElement>();
			RectTransform rectTransform = (RectTransform)transform;
			Vector2 offsetMin = rectTransform.offsetMin;
			Vector2 offsetMax = rectTransform.offsetMax;
			offsetMin.y = Mathf.Lerp(offsetMin.y, 0f, collapse);
			offsetMax.y = Mathf.Lerp(offsetMax.y, -10f, collapse);
			rectTransform.offsetMin = offsetMin;
			rectTransform.offsetMax = offsetMax;
			transform.localScale = new Vector3(1f, scaleY, 1f);
			if (collapse >= 1f)
			{
				gameObject.SetActive(false);
			}
		}
	}

	public void Select()
	{
		TechUI.Select(this);
	}

	public void Purchase()
	{
		// When the item cannot be bought, nothing is shown if requirements are unmet; otherwise
		// the player sees a connection message for IAP items or a shortage prompt (cores for
		// resource 1, melons for anything else).
		if (!Game.CanPurchase(Item))
		{
			TechItem.LevelData levelData = Item.GetLevelData();
			if (!Game.RequirementsMet(levelData.Requirements))
			{
				return;
			}
			if (levelData.IAP.IsValid)
			{
				Game.ShowMessage("Connection", "Trouble connecting to servers.", null, null, "OK");
			}
			else if (!Game.CanAfford(levelData.Cost))
			{
				if (levelData.Cost.ResourceId == 1)
				{
					Game.ShowMessage_InsufficientCores("You need more " + levelData.Cost.ResourceName + "! Get some now?");
				}
				else
				{
					Game.ShowMessage_InsufficientMelons("You need more " + levelData.Cost.ResourceName + "! Get some now?");
				}
			}
			return;
		}
		TechUI.Purchase(this);
		AudioSourceRandomizerExt.PlayOrNull(Scene.Instance.AudioManager.PurchaseItem);
		lastSeenAvailable = true;
	}

	public void ShowHelp()
	{
		TechItem.LevelData levelData = Item.GetLevelData();
		int availableLevels = Item.ComputeAvailableLevels();
		// Shows "complete" only when the purchase count equals the available levels exactly.
		string message = levelData.Description + (Item.PurchaseCount == availableLevels
			? "\n\nUpgrade complete!"
			: "\nLevel: " + Item.PurchaseCount + " / " + availableLevels + "\nCost: " + levelData.CostStr);
		Game.ShowMessage(levelData.Name, message, levelData.Icon, null, "Back");
	}

	/// <summary>
	/// Marks the item seen if it is purchasable now, which clears its badge.
	/// </summary>
	public void NotifyShown()
	{
		lastSeenAvailable = GetIsAvailable();
	}

	/// <summary>
	/// An item is worth notifying only when it is unseen, not an IAP, and its current level can be
	/// bought.
	/// </summary>
	public bool GetIsNotable()
	{
		if (lastSeenAvailable)
		{
			return false;
		}
		TechItem.LevelData levelData = Item.GetLevelData();
		if (levelData.IAP.IsValid)
		{
			return false;
		}
		return Game.CanPurchase(levelData);
	}

	public bool GetIsAvailable()
	{
		return Game.CanPurchase(Item);
	}

	public UITechItem Create()
	{
		// Clones this row as a sibling under the same parent.
		return UnityExt.Instantiate<UITechItem>(this, transform.parent, true, false);
	}

	[Serializable]
	public struct ChargesData
	{
		public Transform Prefab;

		public Sprite SPR_ChargeOff;

		public Sprite SPR_ChargeOn;

		public Sprite SPR_ChargeOnAlt;

		/// <summary>
		/// Filled at runtime by Update and not serialized.
		/// </summary>
		[NonSerialized]
		public Image[] ChargeImages;
	}

	[Serializable]
	public struct SpriteStateData
	{
		public Image Item;

		public Sprite Unavailable;

		public Sprite Unaffordable;

		public Sprite Affordable;

		public Sprite Maxxed;
	}

	[Serializable]
	public struct ToolAvailData
	{
		public RectTransform RT_Unavailable;

		public RectTransform RT_Available;

		public CanvasGroup Group_Available;
	}

	/// <summary>
	/// A transform whose visibility is driven by the first non-Ignore condition; see Update.
	/// </summary>
	[Serializable]
	public struct TransformStates
	{
		public Modes Available;

		public Modes Affordable;

		public Modes Selected;

		public Transform Transform;

		public enum Modes
		{
			Ignore = 0,
			ForceOn = 1,
			ForceOff = 2
		}
	}
}
