/*
 * Upgrade shop tab that tells the coordinator when the shop is entered and left. It plays the same
 * squash-and-fade as the planet panel. Scroll views stay disabled through each transition and are
 * re-enabled once the tab has shown for over 0.3s.
 */
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

public class UIPlanetUpgrades : UITTech
{
	public CanvasGroup Group;

	public ScrollRect[] ScrollRects;

	//=================================================================================================================//

	public UITab TAB_Upgrades;

	//=================================================================================================================//

	public UITLaboratory TAB_Laboratory;

	public override void Activate()
	{
		// NOTE: Try to work around regression of Unity bug (?)
		for (int i = 0; i < ScrollRects.Length; i++) ScrollRects[i].enabled = false;

		// The scale is full during base.Activate and is then flattened on Y for the grow-in.
		transform.localScale = new Vector3(1, 1, 1);
		base.Activate();
		transform.localScale = new Vector3(1, 0, 1);
		Game.Coordinator.NotifyShopEnter();
	}

	public override void Deactivate()
	{
		// NOTE: Try to work around regression of Unity bug (?)
		for (int i = 0; i < ScrollRects.Length; i++) ScrollRects[i].enabled = false;

		Game.Coordinator.NotifyShopExit();
		Deactivate_NoDisable();
		// Records the current count as dismissed, which hides the badge.
		ClearNotification();
	}

	new public void Start()
	{
		// Selects the first inherited entry, so the list needs at least one.
		Select(items[0]);
	}

	public void Update()
	{
		base.Update();

		float a = GetActivation(0.5f, 0.1f, 0.1f, 0f);
		bool finalShowing = IsActive && TimeSinceActivation >= 0.1f;

		if (Group != null) Group.alpha = finalShowing ? Easing.PowerOut(0, 1, 6, a) : Easing.PowerOut(0, 1, 3, a);
		float scA = finalShowing ? (a == 0 ? 0 : Easing.PowerOut(0.3f, 1, 16, a)) : Easing.PowerOut(0f, 1, 3, a);
		float scB = finalShowing ? Easing.PowerOut(0, 1, 30, a) : Easing.PowerOut(0, 1, 4, a);
		transform.localScale = new Vector3(1f / (scA * 0.7f + 0.3f), scA, 1f) * scB;

		if (finalShowing && TimeSinceActivation > 0.3f)
		{
			for (int i = 0; i < ScrollRects.Length; i++) ScrollRects[i].enabled = true;
		}

		if (!IsActive && a <= float.Epsilon)
		{
			gameObject.SetActive(false);
		}
	}
}
