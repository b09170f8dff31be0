using UnityEngine;

/// <summary>
/// The intro: the ship crashes after CrashTime seconds, which lets the tutorial play the cinematic
/// conversation; once that is done the begin button is offered (HasDialog).
/// </summary>
public class Sequence_IntroCinematic : MonoBehaviour
{
	public Camera Camera;
	public float CrashTime = 4f;

	private float beginTime;
	private bool crashed;
	private bool dialogComplete;

	public bool HasCrashed => crashed;
	public bool HasDialog => dialogComplete;
	public float TimeSinceBegin => Time.time - beginTime;

	public void OnEnable()
	{
		beginTime = Time.time;
		crashed = false;
	}

	public void NotifyDialogComplete()
	{
		dialogComplete = true;
	}

	public void Update()
	{
		var audio = Scene.Instance.AudioManager;
		float t0 = TimeSinceBegin - Time.deltaTime - 0.001f, t1 = TimeSinceBegin;
		if (t0 <= 0 && t1 > 0)
			audio.CinematicWoosh.PlayOrNull();
		if (t0 <= CrashTime - 1f && t1 > CrashTime - 1f)
			audio.CinematicWooshNear.PlayOrNull();

		if (!crashed && t1 >= CrashTime)
		{
			crashed = true;
			audio.CinematicCrash.PlayOrNull();
		}
	}
}
