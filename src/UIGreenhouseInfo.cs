using UnityEngine;
using UnityEngine.UI;

public class UIGreenhouseInfo : UITab {

	[HideInInspector]
	public UIGamePage ParentPage;

	public DynamicTextSet DynamicText;

	public CanvasGroup Group;

	public Game Game { get { return ParentPage.Game; } }

	public void Awake() {
		base.Awake();
		ParentPage = GetComponentInParent<UIGamePage>();
		DynamicText.Initialise();
	}

	public void Update() {
		bool active = true;
		var activated = GetActivation(0.5f, 0.1f, 0.1f, 0f);
		// After 0.1 s of being active, sharper easing curves take over.
		var transitioned = IsActive && TimeSinceActivation >= 0.1f;
		if (active) {
			if (Group != null)
				Group.alpha = transitioned ? Easing.PowerOut(0, 1, 6, activated) : Easing.PowerOut(0, 1, 3, activated);
			var x = transitioned ? activated == 0 ? 0 : Easing.PowerOut(0.3f, 1, 16f, activated) : Easing.PowerOut(0, 1, 3, activated);
			var y = transitioned ? Easing.PowerOut(0, 1, 30, activated) : Easing.PowerOut(0, 1, 4, activated);
			// Width is the inverse of the height factor. With x at 0.3, the panel is about 1.96
			// wide and 0.3 tall; at x = 1, both are 1, before the y scale is applied.
			transform.localScale = new Vector3((1/(x*0.7f+0.3f)) , x, 1) * y;
		}
		else {
			if (Group != null)
				Group.alpha = 1;
			transform.localScale = Vector3.one;
		}
		// Deactivating the object stops this Update until the tab is shown again.
		if (!IsActive && activated <= float.Epsilon) {
			gameObject.SetActive(false);
		}
	}
}
