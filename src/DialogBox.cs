/*
 * Shows and hides a page by navigating to it or sending it back, raising the scene's time-quality
 * requirement while active. Each LateUpdate scales the box in after activation and out after
 * deactivation.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : UIPage
{
	public virtual void Show()
	{
		NavigateToSelf();
	}
	public virtual void Hide()
	{
		SendBack();
	}

	public override void Activate()
	{
		// While some dialog is active, time is NOT single-threaded, therefore
		// the higher time quality.
		Scene.Instance.TimeQuality.Require(0.5f, 0);

		base.Activate();
	}

	public override void Deactivate()
	{
		Deactivate_NoDisable();

		Scene.Instance.TimeQuality.Require(0.4f, 0);
	}
	
	public void LateUpdate()
	{
		UpdateAnimation();
	}

	public virtual void UpdateAnimation()
	{
		// animate scale
		transform.localScale = Vector3.one * (
			IsActive ?
				Easing.BubbleEase(0, 1, 1, 3, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)) :
				Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0f, 0.25f, TimeSinceDeactivation))
		);

		// The shrink curve's input reaches 1 at 0.25 s, so disabling only after 0.4 s leaves the
		// shrink time to finish.
		if (!IsActive && TimeSinceDeactivation > 0.4f) {
			gameObject.SetActive(false);
		}
	}
}
