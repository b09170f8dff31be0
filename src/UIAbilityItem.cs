/*
 * Drives one ability button in the UI from a single Ability. Each frame, Update reads the
 * ability's timers and upgrade levels, pushes name, cost and timer texts into DynamicText, and
 * animates the slider, fill, background, glow, ready marker, lock/unlock transforms, ad badge and
 * per-upgrade sprites. Holding the pointer down for over a second navigates to the abilities tab.
 * Unlocking, upgrading and invoking are forwarded to the Ability; a purchase either plays a sound
 * or shows a not-enough-melons message. Initialise must assign Item before the first Update,
 * because Update reads Item directly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System;

public class UIAbilityItem : MonoBehaviour, IUIItem<UIAbilityItem, Ability>, IPointerDownHandler, IPointerUpHandler {
	
	public Ability Item;

	[NonSerialized]
	private float pressTime = -1;

	/// <summary>
	/// Last power and duration levels seen, passed by ref to UIGame.ChangedValue so those texts are
	/// only rebuilt when a level moves.
	/// </summary>
	private int _pow = -10, _dur = -10;

	public UIAbilities Abilities;
	public Graphic IMG_Fill, IMG_Background, IMG_Glow;
	public DynamicTextSet DynamicText;
	public Slider CooldownSlider;
	
	public Image IMG_Icon;
	public Graphic GRA_Ready;

	public Color ReadyColor = Color.green;
	public Color UsingColor = Color.green;
	public Color CooldownColor = Color.blue;
	public Color FlashColor = Color.white;
	public Color UsingColorFill = Color.blue;
	public Color CooldownColorFill = Color.blue;

	Ability IUIItem<UIAbilityItem, Ability>.Item { get { return Item; } }

	public Game Game { get { return Game.Instance; } }

	public void Awake() {
		DynamicText.Initialise();
		// May stay null, in which case Update uses index 0 for the staggered animations.
		Abilities = GetComponentInParent<UIAbilities>();
	}

	public void Initialise(Ability item) {
		Item = item;
	}

	public void OnPointerDown(PointerEventData eventData) {
		pressTime = Time.time;
	}

	public void OnPointerUp(PointerEventData eventData) {
		pressTime = -1;
	}

	public void OnEnable(){
		pressTime = -1;
	}

	public void OnDisable(){
		pressTime = -1;
	}

	public void Update() {
		// The item's position in the list; glow and nudge timing are shifted by 0.15 s per index
		// so neighbouring buttons do not pulse together.
		int i = Abilities != null ? Abilities.GetIndex(this) : 0;

		// A press held more than one second counts as a long press.
		if (pressTime >= 0 && Time.time > pressTime + 1) {
			Game.GameUI.World.TAB_Abilities.AttemptNavigateToSelf();
		}

		if (IMG_Icon != null)
			IMG_Icon.sprite = Item.Icon;
		// Seconds since the cooldown ended; negative while cooling down. For example, Cooldown 30
		// and TimeSinceInvoke 30.4 give 0.4.
		var timeUsed = Item.TimeSinceInvoke - (Item.Cooldown);
		var durationTimer = TimeSpan.FromSeconds(Item.Duration - Item.TimeSinceInvoke);
		var cooldownTimer = TimeSpan.FromSeconds(Item.Cooldown - Item.TimeSinceInvoke);

		DynamicText.SetDynamic("Name", Item.Name);
		DynamicText.SetDynamic("Description", Item.Description);
		// While active, shows the remaining duration; otherwise shows the remaining cooldown.
		DynamicText.SetDynamic("Cooldown", Item.IsActive ? StringifyTime(durationTimer) : StringifyTime(cooldownTimer));
		DynamicText.SetDynamic("Cooldown&Name", Item.IsActive ? StringifyTime(durationTimer) : Item.Name + "\n" + StringifyTime(cooldownTimer));

		// Power texts depend only on the power level, so they refresh only when it changes.
		if (UIGame.ChangedValue(ref _pow, Item.PowerLevel)) {
			DynamicText.SetDynamic("UnlockCost", Item.Unlocked ? string.Empty : UIGame.StringifyValue(Item.PowerTech.GetLevelData().Cost.Amount, false));
			DynamicText.SetDynamic("Pow", UIGame.StringifyValue(Item.Power, false) + "x");
			DynamicText.SetDynamic("PowCost", Item.PowerTech.IsComplete ? "MAX" : UIGame.StringifyValue(Item.PowerTech.GetLevelData().Cost.Amount, false));
		}
		if (UIGame.ChangedValue(ref _dur, Item.DurationLevel)) {
			DynamicText.SetDynamic("Dur", UIGame.StringifyTime(TimeSpan.FromSeconds(Item.Duration), UIGame.TimeFormat.TinySecondsPlus));
			DynamicText.SetDynamic("DurCost", Item.DurationTech.IsComplete ? "MAX" : UIGame.StringifyValue(Item.DurationTech.GetLevelData().Cost.Amount, false));
		}
		DynamicText.Push();

		if (CooldownSlider != null) {
			// The slider is shown only for an unlocked ability that is running or cooling down.
			CooldownSlider.gameObject.SetActive(Item.Unlocked && (Item.IsActive || Item.IsCooldown));
		}
		if (CooldownSlider != null && CooldownSlider.gameObject.activeSelf) {
			if (Item.IsActive) {
				// Drains from 1 to 0 across Duration.
				CooldownSlider.value = 1 - Item.TimeSinceInvoke / Item.Duration;
			}
			else {
				// The last argument rises from 0 to 1 over the three seconds after Duration has
				// elapsed. The second is the fraction of Cooldown spent. Duration 10, Cooldown 60
				// and TimeSinceInvoke 11.5 give 0.5 and about 0.19.
				CooldownSlider.value = Easing.PowerInOut(
				0,
				Item.TimeSinceInvoke / Item.Cooldown,
				4,
				Mathf.InverseLerp(0f, 3, Item.TimeSinceInvoke - Item.Duration)
				);
			}
		}
		if (IMG_Fill != null) { 
			// Flashes from FlashColor to the fill colour over the 0.6 s after invoking; otherwise
			// it uses the cooldown fill.
			IMG_Fill.color = 
				(Item.IsActive || !Item.IsCooldown) 
				? Color.Lerp(FlashColor, UsingColorFill, Easing.PowerOut(0, 1, 4, Mathf.InverseLerp(0f, 0.6f, Item.TimeSinceInvoke)))
				: CooldownColorFill;
		}

		if (IMG_Background != null) {
			// While not active, timeUsed is negative during cooldown, so it clamps to
			// CooldownColor. After the cooldown ends, it brightens towards FlashColor over 0.3 s,
			// then blends to ReadyColor between 0.2 and 0.5 s.
			IMG_Background.color = 
				Item.IsActive 
					? Color.Lerp(FlashColor, UsingColor, Easing.PowerOut(0, 1, 4, Mathf.InverseLerp(0f, 0.6f, Item.TimeSinceInvoke)))
					: Color.Lerp(Color.Lerp(CooldownColor, FlashColor, Mathf.InverseLerp(0f, 0.3f, timeUsed)), ReadyColor, Mathf.InverseLerp(0.2f, 0.5f, timeUsed));
		}
		if (IMG_Glow != null) {
			var c = IMG_Glow.color;
			// Repeat yields 0 to 2, so the absolute value runs 1 to 0 to 1 every two seconds; the
			// easing maps that into the 0.4 to 1 range.
			var wobble = Easing.PowerInOut(0.4f, 1f, 4, Mathf.Abs(1 - Mathf.Repeat(Time.time - i * 0.15f, 2f)));
			// During cooldown, the glow fades out over 0.3 s after invoking. Otherwise it fades in
			// over the first second after the cooldown ends.
			c.a =
				Item.IsCooldown
					? Easing.PowerOut(1, 0, 2, Mathf.InverseLerp(0, 0.3f, Item.TimeSinceInvoke)) * wobble
					: Mathf.InverseLerp(0, 1, timeUsed) * wobble;
			IMG_Glow.color = c;
			// Disabling at zero alpha keeps fully transparent glows from drawing.
			IMG_Glow.enabled = c.a > 0;
		}
		if (GRA_Ready != null) {
			float timeReady = Item.TimeSinceCooldownEnd;
			var rc = GRA_Ready.color;
			float p = 1f;
			if (Item.IsReady) {
				// Alpha pulses between 0.4 and 1.0 on a period of about two seconds and fades in
				// over the first 0.5 s of readiness. When not ready, the stored alpha falls by 10
				// per second.
				rc.a = (0.7f + 0.3f * Mathf.Sin(timeReady * 3.14f)) * Mathf.InverseLerp(0f, 0.5f, timeReady);
				// Every six seconds of readiness, the marker's scale wobbles by up to 0.2 at 14
				// rad/s and decays to nothing within one second, shifted by the item index.
				var nudgeTime = (timeReady % 6f) - i * 0.15f;
				if (nudgeTime > 0) {
					p = 1 + 0.2f * Mathf.Sin(nudgeTime * 14f) * Mathf.InverseLerp(1, 0, nudgeTime);
				}
			}else
				rc.a = Mathf.Clamp01(rc.a - Time.deltaTime * 10);

			GRA_Ready.transform.localScale = Vector3.one * p;
			GRA_Ready.color = rc;
			// Kept active until the fade drops below 0.01, so the alpha carries between frames.
			GRA_Ready.gameObject.SetActive(rc.a > 0.01f);
		}

		if (Item != null) {
			// For 0.3 s after the first power purchase, the locked graphic stretches from 1 to 1.3
			// during the first half, then the unlocked one springs from 0.8 to 1. At 0.225 s, t is
			// 0.75, so the unlocked scale is halfway.
			if (Item.PowerLevel == 0 && Item.PowerTech.TimeSincePurchase < 0.3f && (TRANS_Locked != null) && (TRANS_Unlocked != null)) {
				float t = Mathf.InverseLerp(0f, 0.3f, Item.PowerTech.TimeSincePurchase);
				TRANS_Locked.gameObject.SetActive(t < 0.5f);
				TRANS_Unlocked.gameObject.SetActive(t >= 0.5f);
				TRANS_Locked.transform.localScale = new Vector3(Easing.BackIn(1f, 1.3f, 1, Mathf.InverseLerp(0f, 0.5f, t)), 1, 1);
				TRANS_Unlocked.transform.localScale = new Vector3(Easing.BackOut(0.8f, 1f, 1, Mathf.InverseLerp(0.5f, 1f, t)), 1, 1);
			}
			else {
				// Outside that animation, visibility follows Unlocked alone.
				if (TRANS_Locked != null)
					TRANS_Locked.gameObject.SetActive(!Item.Unlocked);
				if (TRANS_Unlocked != null) {
					TRANS_Unlocked.gameObject.SetActive(Item.Unlocked);
					if (Item.Unlocked)
						TRANS_Unlocked.transform.localScale = Vector3.one;
				}
			}
		}
		if (TRANS_AdAvailable != null) {
			var adMan = Scene.Instance.AdvertManager;
			// The ad badge appears only during a cooldown when a reward ad is ready, and pops in
			// over the first 0.5 s of the cooldown.
			TRANS_AdAvailable.gameObject.SetActive(Item.IsCooldown && adMan.RewardReady);
			if (TRANS_AdAvailable.gameObject.activeSelf) {
				float t = Item.TimeSinceCooldownStart;
				TRANS_AdAvailable.localScale = Vector3.one * (t > 0.5f ? 1f : Easing.BubbleEase(0f, 1f, 1f, 3, Mathf.InverseLerp(0f, 0.5f, t)));
			}
		}
		UpdateSpriteStates(PowerState, Item.PowerTech);
		UpdateSpriteStates(DurationState, Item.DurationTech);
	}

	private void UpdateSpriteStates(StateInfo stateInfo, TechItem tech) {
		var states = stateInfo.SpriteStates;
		// An upgrade counts as maxed when complete or when purchases have reached the levels
		// currently available.
		var maxxed = tech.IsComplete || tech.PurchaseCount >= tech.ComputeAvailableLevels();
		if (stateInfo.TXT_Cost != null)
			stateInfo.TXT_Cost.gameObject.SetActive(!maxxed);
		if (stateInfo.RT_Maxed != null)
			stateInfo.RT_Maxed.gameObject.SetActive(maxxed);
		var affordable = Game.CanPurchase(tech);
		for (int i = 0; i < states.Length; i++) {
			var cst = states[i];
			// Maxed takes priority over unaffordable, which takes priority over affordable.
			var stated = maxxed ? cst.Maxxed : !affordable ? cst.Unaffordable : cst.Affordable;
			cst.Item.sprite = stated;
			if (cst.Item2 != null)
				cst.Item2.sprite = stated;
		}
	}

	public string StringifyTime(TimeSpan time) {
		// Whole minutes appear only from one minute up, followed by the seconds component: 125 s
		// gives "2m 5s" and 45 s gives "45s".
		return (time.TotalMinutes >= 1 ? Mathf.FloorToInt((float)time.TotalMinutes).ToString("0") + "m " : string.Empty) + time.Seconds + "s";
	}

	public void WatchAd() {
		Abilities.WatchAd(this);
	}

	public void BeginUnlock() {
		// Unlocking is tied to PowerTech, so nothing happens once that tech is complete.
		if (Item.PowerTech.IsComplete)
			return;
		// A true result means the purchase went through.
		if (Item.BeginUnlock())
			Scene.Instance.AudioManager.PurchaseItem.PlayOrNull();
		else
			Game.ShowMessage_InsufficientMelons("You dont have enough melons to unlock this ability!");
	}

	public void BeginUpgradePower() {
		if (Item.PowerTech.IsComplete)
			return;
		if (Item.BeginUpgradePower())
			Scene.Instance.AudioManager.PurchaseItem.PlayOrNull();
		else 
			Game.ShowMessage_InsufficientMelons("You dont have enough melons for this upgrade!");
	}

	public void BeginUpgradeDuration() {
		if (Item.DurationTech.IsComplete)
			return;
		if (Item.BeginUpgradeDuration())
			Scene.Instance.AudioManager.PurchaseItem.PlayOrNull();
		else
			Game.ShowMessage_InsufficientMelons("You dont have enough melons for this upgrade!");
	}

	public void Invoke() {
		Item.Invoke(false);
	}

	public void ShowHelp() {
		// A locked ability shows the cost of its next power level. An unlocked one shows the power
		// multiplier, the duration in minutes, and each level over the levels available.
		string str = 
			Item.Description + (!Item.Unlocked ? 
		/*locked*/	("\nCost: " + Item.PowerTech.GetLevelData().Cost) : 
		/*unlocked*/	("\n"
				+ "Power " + Item.Power + "x     " + Item.PowerLevel + " / " + Item.PowerTech.ComputeAvailableLevels()
				+ "\n"
				+ "Duration " + Item.Duration / 60f + "min     " + Item.DurationLevel + " / " + Item.DurationTech.ComputeAvailableLevels()
			));
		Game.ShowMessage(Item.Name, str, Item.Icon, null, "Back");
	}

	public UIAbilityItem Create() {
		// Clones this item under the same parent, giving the list a new entry.
		var item = this.Instantiate(this.transform.parent, true, false);
		return item;
	}

	/// <summary>
	/// Sprites for each purchase state, applied to Item and, if set, Item2.
	/// </summary>
	[Serializable]
	public struct SpriteStateData {
		public Image Item, Item2;
		public Sprite Unavailable, Unaffordable, Affordable, Maxxed;
	}
	[Serializable]
	public struct StateInfo {
		public Image ICO_Cost;
		public Text TXT_Cost;
		public RectTransform RT_Maxed;
		public SpriteStateData[] SpriteStates;
	}
	public StateInfo PowerState, DurationState;

	public RectTransform TRANS_AdAvailable, TRANS_Locked, TRANS_Unlocked;
}
