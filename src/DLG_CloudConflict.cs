/*
 * Lets the player choose between a local save and a cloud save by showing each one's device,
 * resources, play time and date side by side, with a marker on any save that is corrupt or
 * incompatible. The callback given to InitialiseAndShow gets Local or Cloud from the confirm
 * buttons, or Cancel whenever the box is hidden another way.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class DLG_CloudConflict : DialogBox {
	#region Inspector
	public DynamicTextSet DynamicText;
	public Graphic IMG_CCorrupt;
	public Graphic IMG_LCorrupt;
	#endregion

	public enum Results {
		Cancel,
		Local,
		Cloud
	}

	public Action<Results> OnResult;

	public void InitialiseAndShow(GameMeta local, GameMeta cloud, Action<Results> onResult) {
		DynamicText.Require();
		
		// Text keys are prefixed with C for the cloud save and L for the local one, for example
		// CDevice and LDevice, and Push runs only after both sets are written.
		SetData(cloud, "C");
		SetData(local, "L");
		
		DynamicText.Push();

		if (IMG_CCorrupt != null) {
			IMG_CCorrupt.gameObject.SetActive(cloud.IsCorrupt || cloud.Incompatible);
		}
		if (IMG_LCorrupt != null) {
			IMG_LCorrupt.gameObject.SetActive(local.IsCorrupt || local.Incompatible);
		}

		Show(onResult);
	}

	private void SetData(GameMeta meta, string prefix) {
		DynamicText.SetDynamic(prefix+"Device", meta.DeviceName);
		DynamicText.SetDynamic(prefix+"Std", UIGame.StringifyValue( meta.Resource_Melons ));
		DynamicText.SetDynamic(prefix+"Prem", UIGame.StringifyValue( meta.Resource_Cores ));
		DynamicText.SetDynamic(prefix+"Time", UIGame.StringifyTime( meta.PlayTime ));
		DynamicText.SetDynamic(prefix+"Date", meta.UpdateTime.ToShortDateString());
	}

	public void Show(Action<Results> onResult) {
		OnResult = onResult;
		base.Show();
	}

	/// <summary>
	/// Any hide through this override reports Cancel; the confirm methods call base.Hide directly
	/// so they report only their own result.
	/// </summary>
	public override void Hide() {
		if (OnResult != null) {
			OnResult(Results.Cancel);
		}
		base.Hide();
	}

	public void ConfirmLocal() {
		if (OnResult != null) {
			OnResult(Results.Local);
		}
		base.Hide();
	}

	public void ConfirmCloud() {
		if (OnResult != null) {
			OnResult(Results.Cloud);
		}
		base.Hide();
	}
}
