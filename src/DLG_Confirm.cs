/*
 * Yes/no message box: Confirm reports true, while Cancel or any other hide reports false through
 * the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DLG_Confirm : DLG_MessageBox {
	#region Inspector
	#endregion

	public Action<bool> OnResult;

	public void Show(Action<bool> onResult) {
		OnResult = onResult;
		base.Show();
	}

	/// <summary>
	/// Here the callback runs after the base hide, whereas Confirm reports before hiding.
	/// </summary>
	public override void Hide() {
		base.Hide();
		if (OnResult != null) {
			OnResult(false);
		}
	}

	public void Confirm() {
		if (OnResult != null) {
			OnResult(true);
		}
		base.Hide();
	}

	public void Cancel() {
		Hide();
	}
}
