/*
 * Shows a floating income label that pops in, sums any further amounts added to it, wobbles on
 * each augment, and fades out after its last change before destroying its own object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IncomeSource {
	public IncomeDisplay DisplayInstance;
}

public class IncomeDisplay : MonoBehaviour {
	public TextMeshPro TextMesh;

	public float TimeSinceCreated { get { return Time.time - createTime; } }
	private float createTime = -1f;

	public float TimeSinceAugment { get { return Time.time - augmentTime; } }
	private float augmentTime = -1f;

	/// <summary>
	/// Returns the time since the later of creation and the last augment; augmentTime stays -1
	/// until an amount arrives after the creation frame.
	/// </summary>
	public float TimeSinceAction {
		get {
			float tsa = TimeSinceCreated;
			if (augmentTime >= 0) {
				tsa = Mathf.Min (tsa, TimeSinceAugment);
			}
			return tsa;
		}
	}


	public string Text { get { return TextMesh.text; } set { TextMesh.text = value; } }
	public double Amount { get; private set; }

	public void Awake () {
		createTime = Time.time;
	}


	public void AddAmount (double amount) {
		Amount += amount;
		// An amount added in the same frame as creation counts as part of the creation, not as an
		// augment.
		if (createTime != Time.time) {
			augmentTime = Time.time;
		}
		Text = "+" + UIGame.StringifyValue (Amount, true);
	}

	public void SetText (string text) {
		Text = text;
	}

	public void LateUpdate () {
		float tsc = Mathf2.Unlerp (0, 0.6f, TimeSinceCreated);

		var tsa = TimeSinceAugment;

		float tsa2 = Mathf2.Unlerp (0, 0.6f, TimeSinceAction);

		var tf = TextMesh.transform;
		tf.localPosition = Vector3.up * Easing.PowerOut (0f, 2f, 5, tsc);
		// The wobble decays as 0.001^tsa; before any augment tsa is large, so the sine term is
		// effectively zero.
		tf.localScale = Vector3.one * Easing.PowerOut (0.0f, 1f, 5, tsc) * (1 + 0.3f * Mathf.Sin (tsa * 60)* Mathf.Pow (0.001f, tsa));
		TextMesh.color = TextMesh.color.SetA (Easing.PowerIn (1, 0, 4, tsa2));

		if (tsa2 >= 1) {
			Destroy (gameObject);
			return;
		}
	}
}
