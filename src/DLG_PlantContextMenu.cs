/*
 * Context menu for a friendly plant that offers harvest vines for purchase. While the menu is
 * active it holds a camera modification built from the negated camera forward vector, which is
 * ended over 0.4 s on deactivation. The menu scales and fades in over 0.4 s, and out over 0.1 s,
 * before disabling itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_PlantContextMenu : DialogBox {
	#region Inspector
	public PlantFriendly Plant;
	public CanvasGroup Group;

	private CameraManager.Modification camModification;
	public Button EnableVines;
	#endregion

	public void Initialise(PlantFriendly plant) {
		Plant = plant;

		// Disable button if vines.
		if (EnableVines != null) {
			// The vine button is made non-interactive once the plant already has vines.
			EnableVines.interactable = !Plant.HasVines;
		}
	}

	public override void Activate() {
		base.Activate();
		CameraManager cm = Scene.Instance.CameraManager;
		camModification = cm.BeginModification(-cm.MainCamera.transform.forward, Quaternion.identity, 0.4f, float.MaxValue);
	}

	public override void Deactivate() {
		CameraManager cm = Scene.Instance.CameraManager;
		cm.EndModification(ref camModification, 0.4f);
		base.Deactivate();
	}

	// Just scale animation. Don't need anything else.
	public override void UpdateAnimation() {
		// Scale is the reciprocal of the eased value: showing goes from 1/0.5 = 2 down to 1, and
		// hiding goes from 1 up to 1/0.7, about 1.43.
		transform.localScale = Vector3.one * 1/(IsActive ? Easing.PowerOut(0.5f, 1f, 2f, Mathf2.Unlerp(0f, 0.4f, TimeSinceActivation))
															: Easing.PowerIn(1f, 0.7f, 3f, Mathf2.Unlerp(0f, 0.1f, TimeSinceDeactivation)));
		Group.alpha = IsActive ? Easing.PowerOut(0f, 1f, 2f, Mathf2.Unlerp(0f, 0.4f, TimeSinceActivation))
								: Easing.PowerIn(1f, 0f, 2f, Mathf2.Unlerp(0f, 0.1f, TimeSinceDeactivation));

		// Hide.
		if (!IsActive && TimeSinceDeactivation > 0.1f) {
			gameObject.SetActive(false);
		}
	}

	// Purchase action.
	public void EnableHarvestVine() {
		if (Plant.HasVines) {
			return;
		}

		// Purchase.
		if (!Plant.Game.Resources[0].TakeWhole(10f)) {
			Plant.Game.ShowMessage("Insufficient resources", "You need more resources!", null, null, "OK");
		} else {
			Plant.EnableHarvestVines(false);
		}

		if (IsActive) {
			Hide();
		}
	}
}
