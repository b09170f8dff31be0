/*
 * Fades a dim panel's tint toward alpha 0.7 while a dialog is active and back to 0 otherwise, and
 * answers a click by calling SendBack.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogBoxManager : GUISubManager, IPointerClickHandler {
	#region Inspector
	public ColourStack DimPanel;
	#endregion

	// Handles all dialogboxes stuff.

	private ColourStack.Instance dimInstance = null;
	public override void NotifyTransitionBegin(UIPage oldPage, UIPage newPage) {
		gameObject.SetActive(true);
		base.NotifyTransitionBegin(oldPage, newPage);
	}

	public void LateUpdate() { // Ok, keep track of dimming panel stuff.
		if (DimPanel != null && Active != null && dimInstance == null) {
			// The dim instance is created once, on the first frame a dialog is active, and kept
			// after that.
			dimInstance = DimPanel.AddInstance(Color.clear, 0f, float.MaxValue, 0f);
		}

		if (dimInstance != null) {
			// Alpha moves at 4 per second; on a frame where timeSinceLevelLoad is 0 the step is 1,
			// so it jumps straight to the target.
			dimInstance.Tint.a = Easing.ConstantRate(dimInstance.Tint.a, Active!=null ? 0.7f : 0.0f, Time.timeSinceLevelLoad==0.0f ? 1.0f : Time.deltaTime * 4f);
		}
	}

	// Allow click outside to close.
	public void OnPointerClick(PointerEventData eventData) {
		// Clicks within 0.3 s of a dialog opening are ignored, so a click landing just as it opens
		// does not dismiss it.
		if (Active != null && Active.TimeSinceActivation < 0.3f) {
			return;
		}
		SendBack();
	}
}
