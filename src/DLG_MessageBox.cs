using UnityEngine;
using UnityEngine.UI;

public class DLG_MessageBox : DialogBox {
	#region Inspector
	public Text TXT_Title;
	public Text TXT_Text;
	public Image ICO_Icon;
	public Text TXT_OkButton;
	public RectTransform IMG_Cover;
	public Animator Animator;
	#endregion
	
	public void Initialise(string title, string text, Sprite icon=null, string okBtnTxt="OK") {
		// A null title or text leaves the existing label unchanged, which DLG_PlanetLaunch uses to
		// keep the prefab text; it passes the prefab's own icon back in.
		if (TXT_Title != null && title != null) {
			TXT_Title.text = title;
		}
		if (TXT_Text != null && text != null) {
			TXT_Text.text = text;
		}
		if (ICO_Icon != null) {
			ICO_Icon.enabled = icon != null;
			ICO_Icon.sprite = icon;
		}
		if (TXT_OkButton != null) {
			TXT_OkButton.text = okBtnTxt;
		}
	}

	public override void Activate() {
		base.Activate();
		// At level load the In animation starts at its end state and no sound plays, so boxes
		// restored at start appear instantly.
		Animator.Play("In", 0, Time.timeSinceLevelLoad > 0f ? 0:1);
		if (Time.timeSinceLevelLoad > 0f) {
			Scene.Instance.AudioManager.DLGShow.PlayOrNull();
		}
	}

	public override void Deactivate() {
		Animator.Play("Out");
		if (Time.timeSinceLevelLoad > 0f) {
			Scene.Instance.AudioManager.DLGHide.PlayOrNull();
		}
		base.Deactivate();
	}

	public override void UpdateAnimation() {
		// Hide.
		if (!IsActive && TimeSinceDeactivation > 0.2f) {
			gameObject.SetActive(false);
		}
	}
}
