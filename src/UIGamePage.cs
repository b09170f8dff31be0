using UnityEngine;

/// <summary>
/// A page of the game screen (world, planet view, galaxy view, cinematic). Its content (the panel,
/// the 3D view and its camera) follows IsActive from the frame after activation, so Activate has
/// set everything NotifyContentActive reads.
/// </summary>
public class UIGamePage : UIPage
{
	public RectTransform Panel_Content;
	public DynamicTextSet DynamicText = new DynamicTextSet();

	protected SolarEntity selectedItem;
	protected SolarEntity focusItem;

	private float selectTime = float.MinValue;
	private bool contentActive;
	private Camera pushedCamera;

	public Game Game
	{
		get
		{
			return Scene.Instance.Game;
		}
	}

	public UIGame GameUI
	{
		get
		{
			return this.Game.GameUI;
		}
	}

	public SolarEntity SelectedItem
	{
		get
		{
			return this.selectedItem;
		}
	}

	public float TimeSinceSelect
	{
		get
		{
			return Time.time - this.selectTime;
		}
	}

	public virtual Camera Camera
	{
		get
		{
			return null;
		}
	}

	public new void Awake()
	{
		base.Awake();
		this.DynamicText.Initialise();
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
		if (this.contentActive)
		{
			this.NotifyContentActive(false);
		}
	}

	public void Update()
	{
		this.RefreshContent();

		// A page that its Deactivate left enabled on the way into the next page is switched off
		// here, with its content.
		if (!this.IsActive)
		{
			this.gameObject.SetActive(false);
		}
	}

	public void RefreshContent()
	{
		if (this.contentActive != this.IsActive)
		{
			this.NotifyContentActive(this.IsActive);
		}
	}

	/// <summary>
	/// Every select restarts TimeSinceSelect, which the pages read to spot a second tap.
	/// </summary>
	public virtual void Select(SolarEntity item, bool soft = false)
	{
		this.selectedItem = item;
		this.selectTime = Time.time;
	}

	/// <summary>
	/// Shows or hides the panel and hands the view to this page's camera; the camera pushed is the
	/// one popped, even if Camera changes in between.
	/// </summary>
	public virtual void NotifyContentActive(bool enable)
	{
		this.contentActive = enable;

		if (this.Panel_Content != null)
		{
			this.Panel_Content.gameObject.SetActive(enable);
		}

		var cameras = Scene.Instance.CameraManager;

		if (this.pushedCamera != null)
		{
			cameras.PopCamera(this.pushedCamera);
			this.pushedCamera = null;
		}

		if (enable && this.Camera != null)
		{
			this.pushedCamera = this.Camera;
			cameras.PushCamera(this.pushedCamera);
		}
	}
}
