/*
 * Drives one planet's UI marker. Each LateUpdate it picks which child objects show for the
 * planet's state, animates a selection indicator and refreshes the name and completion text. It
 * also fits the rect over the planet's on-screen position, tints the glows and flags locked
 * connections. For a short time after reveal, a planet below Critical is shown as unvisited and
 * unselected. Awake must find the parent UIPlanet first, because LateUpdate reads its camera and
 * reveal timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlanetItem : MonoBehaviour, IUIItem<UIPlanetItem, Planet>
{
	public PlanetManager PlanetManager { get { return PlanetUI.PlanetManager; } }
	public Game Game { get { return PlanetManager.Game; } }
	public Planet Planet { get { return Item; } }
	Planet IUIItem<UIPlanetItem, Planet>.Item { get { return Item; } }

	/// <summary>
	/// Seconds after reveal during which a planet below Critical looks unvisited and unselected. It
	/// is also the start of the unlock colour ramp.
	/// </summary>
	public const float CriticalTime = 1.3f;
	public DynamicTextSet DynamicText;
	public Circle GRAPHIC_Background;
	public CanvasGroup Group;
	public ParticleSystem PART_PlanetReveal;
	public Color CompleteColor = Color.red;
	public Color GlobeUnvisitedColor = Color.blue;
	public Color GlobeLockedColor = Color.black;
	public Graphic[] GRAPHIC_Glows;
	public PlanetStateEnable[] StateEnables;
	public Gradient UnlockGradient;
	[HideInInspector]
	public UIPlanet PlanetUI;
	[HideInInspector]
	public Planet Item;
	public RectTransform TRANS_Selected;
	public UINotificationIcon ICO_Notification;

	float selectionActivation;
	DT_CompletePercent compDT;

	/// <summary>
	/// Visibility rule for one object. A selection mode other than Ignore overrides the state
	/// flags; the flags apply only when the mode for the current selection is Ignore.
	/// </summary>
	[System.Serializable]
	public struct PlanetStateEnable
	{
		public enum SelectModes
		{
			Ignore,
			ForceOn,
			ForceOff,
		}

		public GameObject Object;
		public bool Unvisited;
		public bool Unlockable;
		public bool Visited;
		public bool Cleared;
		public bool Covered;

		[Header("Selection")]
		public SelectModes Selected;
		public SelectModes Unselected;
	}

	// Use this for initialization
	public void Awake()
	{
		PlanetUI = GetComponentInParent<UIPlanet>();
		DynamicText.Initialise();
	}

	public void Initialise(Planet item)
	{
		Item = item;
		UpdateEnableds();
	}

	public void UpdateEnableds()
	{
		var planetState = Planet.Stats.PlanetState;
		// The planet counts as selected when it is the manager's globe. Without a parent UIPlanet
		// it is never selected.
		var selected = (PlanetUI != null && PlanetManager.Globe == Item);
		if (planetState < PlanetStates.Critical)
		{
			var timeSinceReveal = PlanetUI != null ? PlanetUI.GetTimeSinceReveal(Planet) : float.MaxValue;
			var checkTime = timeSinceReveal - CriticalTime;

			// Example: revealed 1.0 s ago gives a checkTime of -0.3, so the planet still looks
			// unvisited and unselected.
			if (checkTime < 0)
			{
				planetState = PlanetStates.None;
				selected = false;
			}
		}
		UpdateEnableds(planetState, selected);
	}
	public void UpdateEnableds(PlanetStates planetState, bool selected)
	{
		for (var i = 0; i < StateEnables.Length; i++)
		{
			var e = StateEnables[i];
			// Checks in order: no planet hides the object, then the mode for the current selection
			// decides, then the flag for the state. Unlockable and Unlocked share one flag, and
			// any other state hides the object.
			e.Object.SetActive(Planet == null ? false:
				selected && e.Selected != PlanetStateEnable.SelectModes.Ignore ? e.Selected == PlanetStateEnable.SelectModes.ForceOn:
				!selected && e.Unselected != PlanetStateEnable.SelectModes.Ignore ? e.Unselected == PlanetStateEnable.SelectModes.ForceOn:
				planetState == PlanetStates.None ? e.Unvisited:
				planetState == PlanetStates.Unlockable || planetState == PlanetStates.Unlocked ? e.Unlockable:
				planetState == PlanetStates.Visited ? e.Visited:
				planetState == PlanetStates.Cleared ? e.Cleared:
				planetState == PlanetStates.Covered ? e.Covered:
				false);
		}
	}

	void UpdateSelected()
	{
		// Update Planet Critical Time
		var planetState = Planet.Stats.PlanetState;
		var selected = (PlanetUI != null && PlanetManager.Globe == Item);
		if (planetState < PlanetStates.Critical)
		{
			var timeSinceReveal = PlanetUI != null ? PlanetUI.GetTimeSinceReveal(Planet) : float.MaxValue;
			var checkTime = timeSinceReveal - CriticalTime;

			if (checkTime < 0)
			{
				planetState = PlanetStates.None;
				selected = false;
			}
		}

		// Moves 10 units per second, so the indicator grows or shrinks fully in 0.1 s.
		selectionActivation = Mathf.MoveTowards(selectionActivation, selected ? 1 : 0, Time.deltaTime * 10);
		TRANS_Selected.gameObject.SetActive(selectionActivation > 0);
		if (selectionActivation > 0)
		{
			// X eases with power 4 and Y with power 2, so the width fills in before the height.
			// The two-argument Vector3 leaves z at 0.
			TRANS_Selected.localScale = new Vector3(Easing.PowerOut(0, 1, 4, selectionActivation), Easing.PowerOut(0, 1, 2, selectionActivation));
		}
	}

	public float GetPercentVis()
	{
		// Returns 1 with no selection, falling to 0 once activation reaches 0.5.
		return Easing.PowerIn(1, 0, 2, Mathf.InverseLerp(0, 0.5f, selectionActivation));
	}

	public void LateUpdate()
	{
		UpdateEnableds();
		UpdateSelected();

		var planetSize = Planet.WorldData.Size;
		DynamicText.SetDynamic("Name", Planet.Name);
		// Wraps the CompletePercent entry on the first frame, and again whenever the wrapper is
		// invalid.
		if (!compDT.IsValid) compDT = new DT_CompletePercent(DynamicText.GetDynamic("CompletePercent"));
		compDT.Set(Planet.Stats.CompletePercentage, true);
		DynamicText.Push();

		var rTrans = (RectTransform)transform;
		var cameraManager = Scene.Instance.CameraManager;
		var cameraMain = cameraManager.MainCamera;
		var cameraUI = cameraManager.UICamera;
		var cameraPlanet = PlanetUI.Camera;
		// Planet camera height over main camera height. The radius is divided by it and the rect
		// is scaled by it.
		var rtScale = Mathf.Clamp(cameraPlanet.transform.position.y / cameraMain.transform.position.y, 0.01f, 1000);
		var rayPos = cameraUI.ScreenPointToRay(cameraMain.WorldToScreenPoint(Item.transform.position));
		var rayRad = cameraUI.ScreenPointToRay(cameraMain.WorldToScreenPoint(Item.transform.position + new Vector3(Planet.WorldData.Size, 0, 0)));
		var pos = rayPos.ProjectTo(Vector3.forward, transform.parent.position);
		var edge = rayRad.ProjectTo(Vector3.forward, transform.parent.position);
		var radius = Mathf.Clamp((edge - pos).magnitude / 2, 0.1f, 1000) / rtScale;
		rTrans.offsetMin = Vector2.zero;
		rTrans.offsetMax = Vector2.zero;
		rTrans.position = pos;
		// Records the centre offset. Moving to pos minus the radius shifts both offsets down by
		// the radius, and offsetMax is then mirrored to centre plus radius. The box spans twice
		// the radius.
		var oldOffsetMin = rTrans.offsetMin;
		rTrans.position = pos - new Vector3(radius, radius, 0);
		rTrans.offsetMax = rTrans.offsetMax + (oldOffsetMin - rTrans.offsetMax) * 2;
		rTrans.localScale = Vector3.one * rtScale;

		// UPDATE GRAPHICS
		var timeSinceReveal = PlanetUI.GetTimeSinceReveal(Planet);
		// While the planet is unvisited, the reveal colour lasts until 3 s past CriticalTime for
		// the game's current planet, and 1 s past it otherwise.
		var criticalTime = timeSinceReveal < (Game.Planet == Item ? CriticalTime + 3.0f : CriticalTime + 1.0f) && !Planet.Stats.Visited;
		var criticalRingTime = timeSinceReveal < CriticalTime + 2.0f && !Planet.Stats.Visited;
		// Example: 2.3 s after reveal samples the gradient at 0.5. Outside that window, the first
		// matching state picks the colour.
		var color =
			criticalTime ? UnlockGradient.Evaluate(Mathf.Clamp01((timeSinceReveal - CriticalTime)/2)) :
			Game.Planet == Item ? PlanetUI.SelectedColor :
			!Planet.IsUnlocked ? GlobeLockedColor :
			!Planet.Stats.Visited ? GlobeUnvisitedColor :
			Planet.Stats.Covered ? CompleteColor : PlanetUI.UnselectedColor;
		Planet.SetGlowColor(color);

		for (var i = 0; i < GRAPHIC_Glows.Length; i++)
		{
			GRAPHIC_Glows[i].color = color;
		}
		
		if (Item.Visuals != null) Item.Visuals.PlanetItem = this;

		if (ICO_Notification != null)
		{
			var anyNotif = false;
			// The icon shows when any enabled connection leads to a planet not yet unlocked.
			for (var i = 0; i < Item.Connections.Length; i++)
			{
				if (!Item.IsPlanetConnectionEnabled(i)) continue;
				var conn = Item.Connections[i].Planet as Planet;
				if (conn != null && !conn.Stats.Unlocked) anyNotif = true;
			}
			ICO_Notification.gameObject.SetActive(anyNotif);
		}
	}

	public UIPlanetItem Create()
	{
		// Clones this item under the same parent.
		var element = UnityExt.Instantiate(this, transform.parent, true, false);

		return element;
	}
	
}
