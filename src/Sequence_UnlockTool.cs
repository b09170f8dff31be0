using UnityEngine;

/// <summary>
/// Reveals a newly unlocked terraform tool: the overlay names it, its tool button bobbles and its
/// critical sound plays; the sequence switches itself off with the overlay.
/// </summary>
public class Sequence_UnlockTool : MonoBehaviour
{
	public Overlay_Reveal RevealOverlay;

	ETerraform tool;

	public void Initialise(ETerraform _tool)
	{
		tool = _tool;
		var game = Scene.Instance.Game;

		RevealOverlay.Initialise(0.5f, 3f);
		RevealOverlay.TXT_Stats.text = game.TechnologyGlobal.State.GetToolName(tool.Id) + " unlocked!";
		game.GameUI.World.BobbleTool(tool.Id);
		gameObject.SetActive(true);
	}

	public void Update()
	{
		float t0 = RevealOverlay.TimeSinceBegin - Time.deltaTime - 0.001f, t1 = RevealOverlay.TimeSinceBegin;
		if (t0 <= 0 && t1 > 0)
			Scene.Instance.AudioManager.ToolSounds[tool.Id].TerraformCritical.PlayOrNull();

		if (RevealOverlay.TimeUntilEnd <= 0)
			gameObject.SetActive(false);
	}
}
