/*
 * Sways the object about its starting local rotation with one sine wave per axis, where Magnitude
 * gives degrees and Rate gives speed.
 */
using UnityEngine;


public class PivotWave : MonoBehaviour {
	public Vector3 Rate = new Vector3 (0.4f, 0f, 1f);
	public Vector3 Magnitude = new Vector3 (9f, 0f, 4f);

	private Quaternion initialRot;

	public void Awake () {
		initialRot = transform.localRotation;
	}

	public void Update () {
		// The instance ID modulo 20 shifts each object's phase by up to 19 seconds either way.
		var t = Time.time + GetInstanceID() % 20;
		transform.localRotation = initialRot
			* Quaternion.AngleAxis (Magnitude.z * Mathf.Sin (t * Rate.z), Vector3.forward)
			* Quaternion.AngleAxis (Magnitude.y * Mathf.Sin (t * Rate.y), Vector3.up)
			* Quaternion.AngleAxis (Magnitude.x * Mathf.Sin (t * Rate.x), Vector3.right);;
	}
}
