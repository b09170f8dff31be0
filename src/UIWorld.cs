using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world page: the hex world of the active planet with its HUD and tabs.
/// </summary>
public class UIWorld : UIGamePage
{
	public WorldManager WorldManager;
	public GUITabManager Tabs;
	public UITTech TAB_Tools;
	public UITTech TAB_Upgrades;
	public UITAbilities TAB_Abilities;
	public UITab TAB_Statistics;
	public UITab TAB_Store;
	public UIInfoTracker InfoTracker;
	public UIAbilities AbilitiesBar;
	public Slider SLD_PoopMeter;
	public RectTransform PlanetPivot;
	public Button BTN_BlastOff;
	public ColourStack Overlay_Blastoff;

	private float blastOffRevealTime = float.MinValue;
	private float toolBobbleTime = float.MinValue;
	private DT_GameResource gameDT;

	public override Camera Camera
	{
		get
		{
			return this.WorldManager.Camera;
		}
	}

	public new void Update()
	{
		base.Update();

		if (this.IsActive)
		{
			if (!this.gameDT.IsValid)
				this.gameDT = new DT_GameResource(this.DynamicText);

			this.gameDT.SetValues(this.DynamicText, this.Game);
			this.DynamicText.Push();

			this.SLD_PoopMeter.value = Mathf.Clamp01(this.Game.PoopMeter.Amount / this.Game.PoopMax);

			// The button pops in with a bubble after RevealBlastOff; the tools tab wobbles for a
			// second after BobbleTool.
			this.BTN_BlastOff.gameObject.SetActive(this.Game.AllowBlastoff);
			this.BTN_BlastOff.transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.InverseLerp(0f, 0.8f, Time.time - this.blastOffRevealTime));

			var bobble = Mathf.InverseLerp(0f, 1f, Time.time - this.toolBobbleTime);
			this.TAB_Tools.Button.transform.localRotation = Quaternion.AngleAxis(15f * Mathf.Sin(bobble * 6f * Mathf.PI) * (1f - bobble), Vector3.forward);
		}
	}

	public void RevealBlastOff()
	{
		this.blastOffRevealTime = Time.time;
	}

	public void BobbleTool(int toolId)
	{
		this.toolBobbleTime = Time.time;
	}

	/// <summary>
	/// BTN_BlastOff: up to the planet view.
	/// </summary>
	public void BlastOff()
	{
		if (!this.IsActive || !this.Game.AllowBlastoff)
			return;

		this.GameUI.NavigateToPlanets();
	}

	public override void NotifyContentActive(bool enable)
	{
		// The world view is shown only while the page content is; entering a planet's world tells
		// the Coordinator of the visit, then marks it visited.
		this.WorldManager.gameObject.SetActive(enable);

		if (enable && this.Game.Planet != null)
		{
			this.Game.Coordinator.NotifyPlanetVisit(this.Game.Planet);
			this.Game.Planet.Stats.MarkVisited();
		}

		base.NotifyContentActive(enable);
	}
}
