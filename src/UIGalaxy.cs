/*
 * Galaxy overview page. On activation it selects the current galaxy, records the visit, silences
 * environment audio and briefly wakes the galaxy manager to place the camera. While the page is
 * active, Update animates the prestige button and fills in the dynamic text. Select turns a quick
 * repeated selection into a launch and switches the info tabs. Launch moves on to the planets
 * page, or to the greenhouse world.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIGalaxy : UIGamePage
{
	public GalaxyManager GalaxyManager;
	public UIPlanetInfo TAB_GalaxyInfo;
	public UIGreenhouseInfo TAB_Greenhouse;
	public Button BTN_Prestige;
	public Slider SLD_Complete;
	public Text TXT_PrestigeCount;

	public override Camera Camera
	{
		get
		{
			return this.GalaxyManager.Camera;
		}
	}

	/// <summary>
	/// Started in Activate and ended in Deactivate.
	/// </summary>
	private AudioManager.SilenceInstance silence;

    /// <summary>
    /// The galaxy manager stays hidden until NotifyContentActive shows the content.
    /// </summary>
    public new void Awake()
	{
		base.Awake();
		this.GalaxyManager.gameObject.SetActive(false);
	}

	public override void Activate()
	{
		base.Activate();

		if (this.Game.Galaxy != null)
		{
			this.focusItem = this.Game.Galaxy;
		}

		// Selecting with soft = true rules out the double-click launch. The selected galaxy may be
		// null.
		this.Select(this.Game.Galaxy, true);
		this.Game.Coordinator.NotifySubSubspaceVisit();
		this.GalaxyManager.NotifyVisit();

		if (this.SLD_Complete != null)
		{
			this.SLD_Complete.value = this.GalaxyManager.GetCompletePercentage();
		}

		// Silence environment.
		silence = Scene.Instance.AudioManager.BeginSilence(float.MaxValue, 1f, 1f);

		// The panel and the manager are forced active so SetBestCamera runs on an active manager.
		// The panel is activated first, since a child is not active in the hierarchy under an
		// inactive parent. Both states are then restored.
		var wasContainerActive = this.GalaxyManager.gameObject.activeSelf;
		var wasParentActive = Panel_Content.gameObject.activeSelf;

		this.Panel_Content.gameObject.SetActive(true);

		// Forcefully wake up the game manager to reposition the camera.
		this.GalaxyManager.gameObject.SetActive(true);
		this.GalaxyManager.SetBestCamera();
		this.GalaxyManager.gameObject.SetActive(wasContainerActive);

        Panel_Content.gameObject.SetActive(wasParentActive);

        Scene.Instance.CameraManager.UpdateCamera();
    }

	public override void Deactivate()
	{
		Scene.Instance.AudioManager.EndSilence(silence, -1f);

		// Moving to the planets page uses Deactivate_NoDisable instead of the base Deactivate.
		if (this.Manager.Active is UIPlanet)
		{
			this.Deactivate_NoDisable();
		}
		else
		{
			base.Deactivate();
		}
	}

	public void Update()
	{
		base.Update();

		if (this.IsActive)
		{
			if (this.BTN_Prestige != null) 
			{
				this.BTN_Prestige.gameObject.SetActive(this.GalaxyManager.GetCanPrestige());

                // Runs a 3 s cycle. strike falls from 1 at the start of the cycle to 0 at 0.5 s,
                // squared, so at 0.25 s it is 0.25. Cycles with part % 4 == 3 wobble up to 5
                // degrees. Every cycle pulses the scale except when part % 8 == 3, so cycle 3 only
                // wobbles, while cycle 7 both wobbles and pulses.
                var flash = this.TimeSinceActivation % 3f;
                var part = Mathf.FloorToInt(this.TimeSinceActivation / 3f);

                var strike = Mathf.Pow(Mathf.InverseLerp(0.5f, 0f, flash), 2f);
                if (this.Game.DialogBoxes.DLG_Prestige.IsActive)
                    strike = 0f;

                this.BTN_Prestige.transform.localRotation = Quaternion.AngleAxis(5f * ((part % 4 == 3) ? (Mathf.Sin(flash * 40f) * strike) : 0f), Vector3.forward);
                this.BTN_Prestige.transform.localScale = Vector3.one *                
                                                         ((part % 8 == 3) ? 1f : (1f + 0.1f * Mathf.Sin(flash * 20f) * strike));
            }

            var item = this.SelectedItem;
            var galaxy = item as Galaxy;

            // PERFORMANCE: Cache.
            var estimate = this.Game.EstimateIncomePerSecond(true);

            // The text helpers are created lazily on the first update where they are not yet
            // valid.
            if (!this.gameDT.IsValid)
                this.gameDT = new DT_GameResource(this.DynamicText);

            this.gameDT.SetValues(this.DynamicText, this.Game);

            if (galaxy != null)
            {
                if (!this.complDT.IsValid)
                    this.complDT = new DT_CompletePercent(this.DynamicText.GetDynamic("GalaxyComplete"));

                this.complDT.Set(galaxy.GetCompletePercentage(), true);

                // The loop count is shown one-based, and the maximum is at least 32; for example,
                // 40 prestiges show 41 of 41.
                this.DynamicText.SetDynamic("LoopCount", UIGame.StringifyCount(this.Game.Stats.PrestigeCount + 1));
                this.DynamicText.SetDynamic("LoopMax", UIGame.StringifyCount(Mathf.Max(this.Game.Stats.PrestigeCount + 1, 32)));

                this.DynamicText.SetDynamic("GalaxyName", galaxy != null ? galaxy.Name : string.Empty);
                this.DynamicText.SetDynamic("GalaxyDescription", galaxy != null ? galaxy.Description : string.Empty);

                // The per-second estimate is shown per minute.
                this.DynamicText.SetDynamic("GalaxyIncomeMin", galaxy != null ? UIGame.StringifyValue(galaxy.EstimateIncomePerSecond() * 60f, true) : string.Empty);
            }

            // All the values above are pushed at once.
            this.DynamicText.Push();

			this.TXT_PrestigeCount.gameObject.SetActive(this.Game.Stats.PrestigeCount > 0 && this.Game.Stats.PrestigeCount < 32);  // Never show this for first prestige.
		}
	}

	/// <summary>
	/// Ignored while the page is inactive. Reselecting the active galaxy within 0.5 s, without
	/// soft, launches it instead of selecting it.
	/// </summary>
	public override void Select(SolarEntity item, bool soft = false)
	{
		if (!this.IsActive)
			return;

		var galaxy = item as Galaxy;
		// Taken before SetActiveGalaxy, so it reflects the galaxy that was active before this
		// call.
		bool change = (this.Game.Galaxy != galaxy);

		if (galaxy != null)
		{
			if (!soft && this.Game.Galaxy == galaxy && this.TimeSinceSelect < 0.5f)
			{
				// Launch galaxy directly on double-click.
				this.Launch();
				return;
			}

			if (this.Game.Galaxy != galaxy)
			{
				this.Game.SetActiveGalaxy(galaxy);
            }
		}

		base.Select(item, soft);

		// A tab is only re-navigated when the galaxy changed or the tab is not showing. A
		// non-galaxy item sends the info tab back, and the centre also opens the prestige dialog.
		if (item == this.GalaxyManager.GreenhouseGalaxy)
		{
			if (change || !this.TAB_Greenhouse.IsActive)
				this.TAB_Greenhouse.NavigateToSelf();
		}
		else if (item is Galaxy)
		{
			if (change || !this.TAB_GalaxyInfo.IsActive)
                this.TAB_GalaxyInfo.NavigateToSelf();
		}
		else
		{
			this.TAB_GalaxyInfo.Manager.SendBack();
			if (item is GCentre)
			{
				this.Prestige();
			}
		}
	}

	/// <summary>
	/// The greenhouse galaxy goes straight to its world; any other selection is kept as the focus
	/// and the planets page opens.
	/// </summary>
	public void Launch()
	{
		if (!this.IsActive)
			return;

		if (this.SelectedItem == this.GalaxyManager.GreenhouseGalaxy)
		{
			this.LaunchToGreenhouse();
			return;
		}

		this.focusItem = this.SelectedItem;
		this.GameUI.NavigateToPlanets();
	}

	/// <summary>
	/// Switches to the greenhouse galaxy, selects planet 0 and opens the world page directly.
	/// </summary>
	public void LaunchToGreenhouse()
	{
		if (!this.IsActive)
			return;

		this.focusItem = this.SelectedItem;

		this.Game.SetActiveGalaxy(this.Game.GalaxyManager.GreenhouseGalaxy);
		this.Game.SetActivePlanet(0);

		this.GameUI.NavigateToWorld();
	}

	public void Prestige()
	{
		if (!this.IsActive)
			return;

		this.Game.DialogBoxes.DLG_Prestige.Show();
	}

	/// <summary>
	/// The galaxy manager's object follows the visibility of the page content.
	/// </summary>
	public override void NotifyContentActive(bool enable)
	{
		this.GalaxyManager.gameObject.SetActive(enable);
		base.NotifyContentActive(enable);
	}

    private DT_GameResource gameDT;
    private DT_CompletePercent complDT;
}
