/*
 * Presents the intro cinematic as a game page. While it is enabled, the cinematic camera is pushed
 * and the world manager hidden; disabling undoes both.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICinematic : UIGamePage
{
	public Sequence_IntroCinematic CinematicScene;

	public Button BTN_Begin;

	public override Camera Camera
	{
		get
		{
			return CinematicScene.Camera;
		}
	}

	public void OnEnable()
	{
		Scene.Instance.CameraManager.PushCamera(CinematicScene.Camera);
		CinematicScene.gameObject.SetActive(true);
		Game.WorldManager.gameObject.SetActive(false);

		base.OnEnable();
	}

	public void OnDisable()
	{
		Scene.Instance.CameraManager.PopCamera(CinematicScene.Camera);
		CinematicScene.gameObject.SetActive(false);
		Game.WorldManager.gameObject.SetActive(true);

		base.OnDisable();
	}

	public void Update()
	{
		// The begin button is visible only while the cinematic reports a dialog.
		BTN_Begin.gameObject.SetActive(CinematicScene.HasDialog);
		base.Update();
	}

	[ContextMenu("Begin game")]
	public void BeginGame()
	{
		// Each step sits in its own try block, so a failure in one still lets the later steps run.
		try { Scene.Instance.Game.GameUI.PoopZoomer.CollectSound.PlayOrNull(); }
		catch { }
		try { Scene.Instance.Game.SetActiveGalaxy(0); }
		catch { }
		try { Scene.Instance.Game.SetActivePlanet(0); }
		catch { }
		try { GameUI.World.AttemptNavigateToSelf(); }
		catch { }
	}

	public override bool SendBack()
	{
		return true;
	}
}
