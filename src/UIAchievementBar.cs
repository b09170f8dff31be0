/*
 * Animates one achievement banner along a five-second timeline driven by SimUpdate. Initialise
 * fills the texts from the level data and holds back the intercept's resource modifiers. SimUpdate
 * then waits until the begin busy token is active, stamps AchieveTime and plays the timeline,
 * releasing that token and the modifiers one second in. Every visual is computed from
 * TimeSinceAchieve, so moving AchieveTime, as a click does, jumps the whole animation. Both busy
 * tokens are disposed when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIAchievementBar : MonoBehaviour, IPointerClickHandler
{
	public const float Duration = 5.0f;

	public Color COL_LevelWait = Color.white;
	public Color COL_LevelUp = Color.yellow;

	public Text TXT_Name;
	public Text TXT_Reward;
	public Text TXT_RewardDesc;
	public Text TXT_Level;
	public Image IMG_Icon;
	public Graphic GFX_Background;

	public RectTransform RECT_Icon;
	public RectTransform RECT_Details;

	public Gradient GRAD_Background;

	public ParticleSystem PART_Burst;

	public Color COL_BGWait = Color.black;
	public Color COL_BGUp = Color.blue;

	public RoundedRectangle_Hollow[] BorderGlows;

	[HideInInspector]
	public Achievement Achievement;
	[HideInInspector]
	public float AchieveTime = 0;
	[HideInInspector]
	public int Level;

	private RectTransformInfo rtInfoIcon;
	private RectTransformInfo rtInfoBack;

	public float TimeSinceAchieve { get { return Time.time - AchieveTime; } }

	/// <summary>
	/// AchieveTime is -1 while the bar waits to start, so a waiting bar never counts as expired;
	/// once started, it expires after Duration seconds.
	/// </summary>
	public bool Expired { get { return AchieveTime >= 0 && TimeSinceAchieve > Duration; } }

	private RectTransformInfo rtInfo;

	private Scene.Busy busyBegin;
	private Scene.Busy busyHold;

	private ResourceItem.Modifier[] modifiers = null;

	public void Initialise(Achievement achievement, Achievements.UpgradeIntercept intercept)
	{
		busyBegin = new Scene.Busy(Scene.BusyId_AchievementBegin);
		busyHold = new Scene.Busy(Scene.BusyId_Achievement);


		Achievement = achievement;
		AchieveTime = -1;
		if (intercept != null)
		{
			modifiers = intercept.Modifiers.ToArray();
		}

		// Parks each modifier with a start time that never arrives, so none takes effect until
		// SimUpdate restamps them one second into the animation.
		for (int i = 0; modifiers != null && i < modifiers.Length; i++)
		{
			modifiers[i].StartTime = float.MaxValue;
			modifiers[i].Duration = 0.1f;
		}


		// Level is one below CompleteLevel; e.g. CompleteLevel 3 gives Level 2, so TXT_Level shows
		// 2 and then 3 after the level-up at 1.4 s.
		Level = achievement.CompleteLevel - 1;
		var level = Achievement.GetLevelData(Level, true);
		if (TXT_Name != null) TXT_Name.text = level.Name;
		if (TXT_Reward != null) TXT_Reward.text = level.Description;
		if (TXT_RewardDesc != null) TXT_RewardDesc.text = level.Upgrade.Description;
		if (TXT_Level != null) TXT_Level.text = Level.ToString();
		if (IMG_Icon != null) IMG_Icon.sprite = level.Icon;
	}

	public void OnDestroy()
	{
		busyBegin.Dispose();
		busyHold.Dispose();
	}

	public void SimUpdate()
	{
		// Nothing runs until busyBegin reports active; that frame becomes time zero of the
		// timeline.
		if (AchieveTime == -1 || !enabled)
		{
			if (busyBegin.IsActive)
			{
				AchieveTime = Time.time;

				Scene.Instance.TimeQuality.RequireFrame();
				gameObject.SetActive(true);

				Scene.Instance.AudioManager.Achievement.PlayOrNull();
				Scene.Instance.AudioManager.BeginSilence(3, 0.5f);
			}
			else return;
		}

		// One second in, the begin token is released and the held modifiers start now; nulling the
		// array makes this happen only once.
		if (TimeSinceAchieve > 1)
		{
			// Release beginning busyness.
			if (busyBegin.IsActive)
			{
				busyBegin.Dispose();
			}

			// Apply modifiers
			if (modifiers != null)
			{
				for (int i = 0; i < modifiers.Length; i++)
				{
					modifiers[i].StartTime = Time.time;
				}
				modifiers = null;
			}
		}

		if (rtInfo == null)
		{
			rtInfo = new RectTransformInfo((RectTransform)transform);
		}
		if (rtInfoIcon == null)
		{
			rtInfoIcon = new RectTransformInfo(RECT_Icon);
		}
		if (rtInfoBack == null)
		{
			rtInfoBack = new RectTransformInfo(RECT_Details);
		}

		// The icon bubbles from 0 to full size over the first 0.8 s.
		rtInfoIcon.Transform.localScale = Vector3.one * Easing.BubbleEase(0, 1, 1, 3, Mathf.InverseLerp(0f, 0.8f, TimeSinceAchieve));


		// Offsets are zeroed first, and rtInfoBack's stored offsets and anchors serve as the base
		// the details panel animates around.
		rtInfoBack.Transform.offsetMin = Vector2.zero;
		rtInfoBack.Transform.offsetMax = Vector2.zero;

		Vector2 offset = rtInfoBack.OffsetMin;
		Vector2 offset2 = rtInfoBack.OffsetMax;
		Vector2 anchor = rtInfoBack.AnchorMin;
		Vector2 anchor2 = rtInfoBack.AnchorMax;

		float popIn = Easing.PowerOut(0, 1, 2, Mathf.InverseLerp(0.3f, 0.5f, TimeSinceAchieve));
		// popIn eases over 0.3 to 0.5 s. popOut rises over 0.6 to 1 s, and because the second
		// InverseLerp runs backwards it falls from 4.5 to 4.8 s: it is 1 between 1 s and 4.5 s and
		// 0 from 4.8 s on.
		float popOut = Easing.PowerOut(0, 1, 2, 1 * Mathf.InverseLerp(0.6f, 1, TimeSinceAchieve) * Mathf.InverseLerp(Duration - 0.2f, Duration - 0.5f, TimeSinceAchieve));
		anchor2.x = Mathf.Lerp(0, 1, popOut);
		// At popIn 0, offset.x becomes 100 whatever its stored value; at popIn 1 it keeps the
		// stored value. The right edge starts 120 past that and stretches to its stored value as
		// popOut and the right anchor reach 1.
		offset.x += Mathf.Lerp(100 - offset.x, 0, popIn);
		offset2.x = Mathf.Lerp(offset.x + 120, offset2.x, popOut);

		rtInfoBack.Transform.offsetMin = offset;
		rtInfoBack.Transform.offsetMax = offset2;
		rtInfoBack.Transform.anchorMin = anchor;
		rtInfoBack.Transform.anchorMax = anchor2;

		rtInfoBack.Transform.gameObject.SetActive(TimeSinceAchieve > 0.3f);


		// The whole bar shrinks to zero over the last 0.3 s, from 4.7 to 5 s.
		transform.localScale = Vector3.one * Easing.PowerIn(1, 0, 3, Mathf.InverseLerp(Duration - 0.3f, Duration, TimeSinceAchieve));

		// suddenTime is zero at the level-up moment, 1.4 s in. After it, the label shows Level + 1
		// in COL_LevelUp; a level of zero shows no text.
		float suddenTime = TimeSinceAchieve - 1.4f;

		if (TXT_Level != null)
		{
			int lvl = Level + (suddenTime <= 0 ? 0 : 1);
			TXT_Level.text = lvl > 0 ? lvl.ToString() : string.Empty;
			TXT_Level.color = suddenTime <= 0 ? COL_LevelWait : COL_LevelUp;
			TXT_Level.transform.localScale = Vector3.one * Easing.PowerInOut(Easing.BubbleEase(1, 1.5f, 1, 7, Mathf.InverseLerp(0, 1, suddenTime)), 1, 3, Mathf.InverseLerp(0, 2, suddenTime));
		}

		if (GFX_Background != null)
		{
			// The gradient is sampled from 0 to 1 as the timeline runs from 0 to Duration.
			GFX_Background.color = GRAD_Background.Evaluate(TimeSinceAchieve / Duration);
		}

		TXT_Name.color = TXT_Name.color.SetA(popOut);
		TXT_Level.color = TXT_Level.color.SetA(popOut);
		TXT_Reward.color = TXT_Reward.color.SetA(popOut);
		TXT_RewardDesc.color = TXT_RewardDesc.color.SetA(popOut);

		if (PART_Burst != null)
		{
			// The burst fires 0.04 s before the level-up. Nulling the field keeps it, and the
			// bling, from firing again.
			if (!PART_Burst.isPlaying && suddenTime > -0.04f)
			{
				PART_Burst.Play();
				PART_Burst = null;

				Scene.Instance.AudioManager.AchievementBling.PlayOrNull();
			}
		}

		for (int i = 0; i < BorderGlows.Length; i++)
		{
			// The glows run from the level-up until the final shrink begins.
			BorderGlows[i].enabled = suddenTime > 0 && TimeSinceAchieve < Duration - 0.3f;
			var uv = BorderGlows[i].UVOffset;
			// Glow i scrolls at 0.2 × (1 − 2i) per second after the level-up: glow 0 forward at
			// 0.2, glow 1 backward at 0.2, glow 2 backward at 0.6.
			uv.x = suddenTime * (1 - i * 2) * 0.2f;
			BorderGlows[i].UVOffset = uv;
			BorderGlows[i].SetVerticesDirty();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A click backdates AchieveTime so that at least Duration − 0.3 s has elapsed, which skips
		// straight to the final shrink. Mathf.Min never moves it later, so a bar already further
		// along is left unchanged.
		AchieveTime = Mathf.Min(AchieveTime, Time.time - Duration + 0.3f);
	}
}
