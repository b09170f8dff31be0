using System;
using UnityEngine;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

public class SplashScript : MonoBehaviour
{
	const string UnityPlayerQualityKey = "UnityGraphicsQuality";
	/// <summary>
	/// Restored frame rate after the splash; differs from Scene's -1 value of the same name.
	/// </summary>
	const int UncappedTargetFR = 60;

	public int LowQualitySHeight = 1100;
	public int MedQualitySHeight = 1600;

	#region Public properties

	public float TimeSinceAwake { get { return Time.time - awakeTime;} }
	#endregion

	#region Fields
	float awakeTime;   // used to abort time consuming animations that can cause problems
	public static bool Exists;
	public RectTransform RT_LoadBar;
	int framesSinceAwake;
	AsyncOperation loadOp;
	#endregion fields


	#region MonoBehaviour implementation

	public void Awake()
	{
		// MAKE SURE THIS HAPPENS AFTER INIT
		int qualityLevel = (Screen.height < LowQualitySHeight) ? 0 : (Screen.height < MedQualitySHeight) ? 1 : 2;// low, medium, high
		if (QualitySettings.GetQualityLevel() != qualityLevel)
		{
			int oldL = QualitySettings.GetQualityLevel();
			QualitySettings.SetQualityLevel(qualityLevel);
			PlayerPrefs.SetInt(UnityPlayerQualityKey, qualityLevel);
			PlayerPrefs.Save();
			Debug.Log("Setting quality setting from " + oldL + " to " + qualityLevel);
		}

		Exists = true;
		// Capped at 20 during the splash only; UnloadSelf restores it.
		Application.targetFrameRate = 20; // Give us a nice splash screen/smooth load animation
	}

	public void Update()
	{
		++framesSinceAwake;

		// Need to give it a few frames to start up so that the user has some movement to see
		if (framesSinceAwake >= 2)
		{
			// Async load starts on frame 2, ad preload on frame 4, Play Games preload on frame 5.
			int frame = framesSinceAwake - 2;
			if (frame == 0)
			{
				BeginLoad();

				// Starting loadSceneAsync is mighty slow, so may as well start an ad load while we're waiting.
				// Also just give us a few frames to get this animation started.
			}
			frame -= 2;

			if (frame >= 0 && frame < 1)
			{
				AdvertManager.PreloadStep(frame);
			}
			frame -= 1;
			if (frame >= 0 && frame < 1)
			{
				GPGames.BeginPreload();
			}
			frame -= 1;
		}
		
		if (RT_LoadBar != null)
			RT_LoadBar.anchorMax = new Vector2(Mathf.Clamp01(framesSinceAwake / 15.0f), 0.0f);  // ~ 3/4 second

		// Also waits half a second past load start and for Scene to exist, so the splash is not
		// removed too early.
		if (loadOp != null && loadOp.isDone && TimeSinceAwake > 0.5f && Scene.Instance != null)
		{
			UnloadSelf();
		}
	}

	void BeginLoad()
	{
		// This happens when scenes are both loaded in the editor
		if (SceneManager.GetSceneByBuildIndex(1).isLoaded)
		{
			UnloadSelf();
			return;
		}

		// Cleared here so Scene.LateUpdate stays idle until UnloadSelf sets it again.
		IsLoaded = false;
		awakeTime = Time.time;
		loadOp = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
	}

	void UnloadSelf()
	{
		Application.targetFrameRate = UncappedTargetFR; // If we've lowered this we need to reset it.
		IsLoaded = true;
		enabled = false;
		UnityEngine.SceneManagement.Scene scene = gameObject.scene; // need to store beforehand as unload could conceivably destroy the object before being able to get it after
		SceneManager.UnloadSceneAsync(scene);
	}

	#endregion MonoBehaviour implementation

	#region static Field, Properties and Methods
	/// <summary>
	/// True by default so Scene runs normally when no splash scene is used.
	/// </summary>
	public static bool IsLoaded = true;
	#endregion static Field, Properties and Methods

}
