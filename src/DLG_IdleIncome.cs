/*
 * Shows the resources earned while away, counts the earned figure up on screen, and offers to
 * claim it, to upgrade the idle collect tech, or to double it with a rewarded ad. Initialise picks
 * the cue action and creates a display modifier for the income. LateUpdate drives the counter, the
 * glow alphas and the cue colour each frame. Deactivate ends the modifier and spawns a resource
 * animation from the claim button or the cue image, depending on whether doubling was chosen. The
 * camera is nudged while the box is active and released on deactivation.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_IdleIncome : DLG_MessageBox {
	#region Inspector
	private bool isCapped;
	private ResourceSet income;
	private ResourceSet incomePremium;

	public Button BTN_Claim;
    public Image IMG_ClaimFill;
	private Rect IMG_ClaimFillRect;
    public Image IMG_ClaimGlow;
    public Image IMG_DoubleGlow;
    public RectTransform RT_Cores;
    public DynamicTextSet DynamicText;

	public AudioSourceRandomizer Sound_Tick;
	public AudioSourceRandomizer Sound_Claim;
	public AudioSourceRandomizer Sound_Double;
	#endregion

	public enum Actions {
		None,
		Upgrade,
		AdWatch
	}
	public Actions Action;
	public Text TXT_Cue;
	public Image IMG_Cue;
	public Sprite SPR_CueUpgrade;
	public Sprite SPR_CueAdWatch;

	private CameraManager.Modification camModification;
	private ResourceItem.Modifier resModif;
	private bool isDoubled = false;

	/// <summary>
	/// -1 means a rewarded ad has not yet been seen ready; LateUpdate sets it to the time one first
	/// becomes ready, and the double glow fades in over 0.5 s from then.
	/// </summary>
	private float doubleTime = -1f;

	public Game Game {
		get {
			return Game.Instance;
		}
	}

	public float TimeSinceDouble {
		get {
			return Time.time - doubleTime;
		}
	}

	public bool IsClaim { // Make sure to only use from lateupdate onwards.
		get {
			return BTN_Claim != null;
		}
	}

	public void Awake() {
		base.Awake();
		if (IMG_ClaimFill != null) {
			// The fill image's starting anchor rect is cached so each frame sizes the fill from it
			// rather than from an already changed rect.
			IMG_ClaimFillRect = IMG_ClaimFill.rectTransform.GetAnchorRect();
		}
	}

	public override void Activate() {
		// The camera modification has no end time (float.MaxValue) and is ended in Deactivate over
		// 0.5 s.
		camModification = Scene.Instance.CameraManager.BeginModification(new Vector3(0f, 0f, 0.2f), Quaternion.AngleAxis(1.5f, Vector3.right), 0f, float.MaxValue);
		isDoubled = false;
		base.Activate();
	}


	public override void Deactivate() {
		Scene.Instance.CameraManager.EndModification(ref camModification, 0.5f);
		if (resModif != null) {
			Transform tr;
			// The resource animation starts at the cue image when doubling was chosen and at the
			// claim button otherwise.
			if (isDoubled) {
				tr = IMG_Cue.rectTransform;
			} else {
				tr = BTN_Claim.transform;
			}

			// End it first before it's destroyed.
			ResourceItem.Modifier mod = resModif;
			EndModifier(ref resModif);

			// Spawn a fake animation from that position.
			if (tr != null) {
				RectTransform rt = (RectTransform) tr.transform;
				CameraManager cm = Scene.Instance.CameraManager;
				ResourceZoomer rz = Game.GameUI.MelonZoomerBunch;
				Vector3 worldPos = cm.UIToMain(rt.position, 20f);
				// Resource instances are spawned 0.4 units to either side of the UI element's
				// position, after UIToMain maps it into the main scene.
				rz.AddInstances(worldPos+Vector3.left*0.4f, worldPos+Vector3.right*0.4f, 0f, mod, Vector3.left, Vector3.one*2f, 0.5f);
			}
		}
		base.Deactivate();
	}

	public void Initialise(bool _isCapped, ResourceSet _income, ResourceSet _premium) {
		isCapped = _isCapped;
		income = _income;
		incomePremium = _premium;
		
		DynamicText.Require();

		if (RT_Cores != null) {
			DynamicText.SetDynamic("Melons", UIGame.StringifyValue(incomePremium.Amount));
			RT_Cores.gameObject.SetActive(incomePremium.Amount > 0);
		}
		
		ResourceSet inc = income;
		TechItem itm = Game.Actions.IdleCollectTech;
		// costReq is true when the tech has never been bought, or when it is incomplete and its
		// next level's cost is affordable.
		bool costReq = itm.PurchaseCount==0 || (!itm.IsComplete && Game.CanAfford( itm.GetLevelData().Cost ));

		if (itm.PurchaseCount == 0) {
			Initialise("Welcome Back","Unlock scrap collectors to collect while you are away!");
			Action = Actions.Upgrade;
		} else {
			Initialise("Idle earnings","You got "+inc+" while away!");
			// Once the tech is owned, the upgrade cue appears only when isCapped and costReq are
			// both true; otherwise the ad-doubling cue appears.
			Action = isCapped && costReq ? Actions.Upgrade : Actions.AdWatch;
		}
		TXT_Cue.gameObject.SetActive(Action!=Actions.None);
		if (Action != Actions.None) {
			TXT_Cue.text = Action==Actions.Upgrade ? "Upgrade battery"+(itm.PurchaseCount==0 ? string.Empty : " to collect more")+"." 
					: Action==Actions.AdWatch ? "Watch an ad to double!" : string.Empty;
			IMG_Cue.sprite = Action==Actions.Upgrade ? SPR_CueUpgrade : SPR_CueAdWatch;
		}
		
		// Any modifier left from an earlier Initialise is ended before a new one is made, and a
		// new one is made only for positive income.
		EndModifier(ref resModif);
		if (inc.Amount > 0) {
			ResourceItem item = Game.GetResource(income.ResourceId);
			resModif = item.CreateDisplayModifier(inc.Amount, 0.5f, float.MaxValue);
		}
	}

	public void LateUpdate() {
		base.LateUpdate();

		ResourceSet inc = income;

		// zeroTimeFrac rises from 0 to 1 between 0.8 s and 2 s after activation and drives both
		// the fill bar and the counter.
		float zeroTimeFrac = Mathf.InverseLerp(0.8f, 2f, TimeSinceActivation);

		if (doubleTime == -1f && inc.Amount > 0) {
			bool ready = Scene.Instance.AdvertManager.RewardReady;
			if (ready) {
				doubleTime = Time.time;
			}
		}

		// Rect.
		if (IMG_ClaimFill != null) {
			IMG_ClaimFill.rectTransform.SetAnchorRect(IMG_ClaimFillRect.MinMaxNormalised(0f, 0f, 1f, zeroTimeFrac));
		}
		
		// Text increase.
		float valueInc = inc.Amount;
		// Low digits are trimmed off while the count runs. For 12345, ceilPow is 4; at
		// zeroTimeFrac 0.5, 4*0.5 = 2 gives ceil 2 and floorF 0, so floorFrac = max(12345 % 10, 2)
		// = 5 and 5 is subtracted, leaving 12340.
		int ceilPow = Mathf.FloorToInt(Mathf.Log10( valueInc ));
		int ceil = Mathf.CeilToInt( ceilPow * Mathf.InverseLerp(1f, 0f, zeroTimeFrac) );
		if (ceil > 0) {
			int floorI = ceil-1;
			float floorF = (ceilPow * Mathf.InverseLerp(1f, 0f, zeroTimeFrac)) % 1f;

			float ceilFrac = Mathf.Max(valueInc % Mathf.Pow(10, ceil), 2f*Mathf.Pow(10, ceil)/10f);
			float floorFrac = Mathf.Max(valueInc % Mathf.Pow(10, floorI), 2f*Mathf.Pow(10, floorI)/10f);
			
			valueInc -= Mathf.Lerp(floorFrac, ceilFrac, floorF);
		}
		// The eased factor takes the value up from 0 to 1 as zeroTimeFrac goes from 0 to 0.1.
		valueInc *= Easing.PowerIn(0f, 1f, 10f, Mathf.InverseLerp(0f, 0.1f, zeroTimeFrac));
		
		string valueIncStr = UIGame.StringifyValueLarge(valueInc);
		
		// Tick.
		if (DynamicText.GetDynamic("Earned").SetValue(valueIncStr)) {
			if (Sound_Tick != null && zeroTimeFrac > 0f && Sound_Tick.TimeSinceLastPlay > zeroTimeFrac * 0.1f) {
				Sound_Tick.PlayOrNull();
			}
		}		
		DynamicText.Push();

		// Alphas.
		float sin = Mathf.Sin(3.14f*TimeSinceActivation);
		float claimAlpha = 0.6f + 0.4f*sin;
		float doubleAlpha = (0.6f + 0.4f*sin) * Mathf.InverseLerp(0f, 0.5f, TimeSinceDouble);

		// After deactivation, appearFrac reaches 1 within 0.1 s and switches the glows to their
		// end targets: the chosen glow fades out between 0.1 s and 0.8 s and grows by fadeAnim,
		// while the other goes to 0.
		float deactiveAlphaFade = IsActive ? 0f : Mathf.InverseLerp(0.1f, 0.8f, TimeSinceDeactivation);
		float appearFrac = IsActive ? 0f : Mathf.InverseLerp(0f, 0.1f, TimeSinceDeactivation);

		claimAlpha = Mathf.Lerp(claimAlpha, isDoubled ? 0f : 1f - deactiveAlphaFade, appearFrac);
		doubleAlpha = Mathf.Lerp(doubleAlpha, isDoubled ? 1f - deactiveAlphaFade : 0f, appearFrac);

		float fadeAnim = Easing.PowerOut(1f, 3f, 2f, deactiveAlphaFade);
		SetAScale(IMG_ClaimGlow, claimAlpha, isDoubled ? 1f : fadeAnim);
		SetAScale(IMG_DoubleGlow, doubleAlpha, isDoubled ? fadeAnim : 1f);

		// Disable text if ad not found rewarded.
		bool tryDouble = Action == Actions.AdWatch ? Scene.Instance.AdvertManager.RewardReady : true;
		TXT_Cue.color = tryDouble ? Color.white : Color.gray;
	}

	private void SetAScale(Image img, float alpha, float scale) {
		if (img == null) {
			return;
		}
		img.color = img.color.SetA(alpha);
		img.transform.localScale = Vector3.one * scale;
	}

	public override void UpdateAnimation() {
		// Boxes with a claim button wait 0.4 s longer before sliding out and before being
		// disabled.
		float claimExtraDelay = IsClaim ? 0.4f : 0f;

		// Slide in-out.
		RectTransform rt = (RectTransform) transform;
		Vector2 pivot = rt.pivot;
		// The pivot y eases from 2.5 to 0.5 over 0.8 s on showing, and back up to 2.5 over 0.4 s
		// on hiding.
		pivot.y = 0.5f + (IsActive ? Easing.PowerOut(2f, 0f, 8f, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)) : Easing.PowerIn(0f, 2f, 3f, Mathf2.Unlerp(0f, 0.4f, TimeSinceDeactivation-claimExtraDelay)));
		rt.pivot = pivot;

		// Hide.
		if (!IsActive && TimeSinceDeactivation > claimExtraDelay + 0.4f) {
			gameObject.SetActive(false);
		}
	}

	// Buttons.
	public void ClaimIncome() {
		if (!IsActive) {
			return;
		}

		isDoubled = false;
		Hide();
		Sound_Claim.PlayOrNull();
	}

	public void DoubleIncome() {
		if (!IsActive) {
			return;
		}

		isDoubled = true;
		Hide();
		Sound_Double.PlayOrNull();
		// The income is delivered from the ad callback, after the box has already started hiding.
		Scene.Instance.AdvertManager.ShowRewardedAd(delegate(bool result) {
			Game.DeliverResource(income, 0.5f, -1f);
		});
	}

	public void OpenUpgrades() {
		if (!IsActive) {
			return;
		}

		// Either go to upgrades or watch rewarded ad.
		if (Action == Actions.Upgrade) {
			isDoubled = false;
			Hide();
			DLG_ActionBox.ShowAction(Game.Actions.IdleCollectTech);
		} else {
			DoubleIncome();
		}
	}

	// Util.
	private void EndModifier(ref ResourceItem.Modifier modif) {
		if (modif == null) {
			return;
		}
		// The modifier is given the current time as StartTime and the caller's field is cleared,
		// so a second call does nothing.
		modif.StartTime = Time.time;
		modif = null;
	}
}
