/*
 * Each frame, rescales the canvas reference resolution from screen DPI, always starting from the
 * value captured in Awake. Back requests the base does not handle toggle the menu page.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIManagerMC : GUIManager
{
	public UIPage MenuPage;
	public CanvasScaler Scaler;
	Vector2 scalerRes;
	public GUISubManager DialogManager;
	public bool EnableDPIScaling = true;

	public void Awake()
	{
		base.Awake();

		if (Scaler != null)
			scalerRes = Scaler.referenceResolution;
	}
	public void Update()
	{
		base.Update();
		if (Scaler != null) {
			float dpi = Screen.dpi;

			if(dpi > 0) {

				Vector2 resolution = scalerRes;
				
				if (EnableDPIScaling)
				{
					float rawCorrectionX = Screen.width / dpi;
					// Example: a width of 1600 at 400 dpi is 4 inches, or 1280 units; halfway from
					// 1080 gives 1180.
					resolution.x = Mathf.Lerp(resolution.x, Mathf.Max(resolution.x, rawCorrectionX * 320), 0.5f);
					if (Mathf.Abs(resolution.x - 1080) < 20) resolution.x = 1080;
				}

				Scaler.referenceResolution = resolution;

			}
		}
	}

	public override bool SendBack()
	{
		if (!base.SendBack())
		{
			MenuPage.ToggleSelf();
		}
		return true;
	}
}
