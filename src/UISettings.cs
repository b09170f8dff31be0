/*
 * Shows the settings page: Activate copies the stored settings into whichever sliders and toggles
 * are assigned, the change handlers write user edits back to Scene.Instance.Settings, and
 * LateUpdate animates the panel in and out. Deactivate_NoDisable keeps the object alive so
 * LateUpdate can play the exit animation and switch the object off 0.15 s after deactivation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class UISettings : UIPage
{
    public Slider SLD_MusicVolume, SLD_SoundVolume;
    public Toggle TGL_ScreenShake, TGL_BannerNotif, TGL_BannerAds, TGL_PowerSave;
    public Button BTN_Reset;
    public Image DimPanel;
    public RectTransform Panel;
    RectTransformInfo panelInfo;
    public Text TXT_Username;

    public UISettings()
    {
    }

    public override void Activate()
    {
        base.Activate();
        // Each control is optional; unassigned ones are skipped.
        if (SLD_MusicVolume != null)
        {
            SLD_MusicVolume.value = Scene.Instance.Settings.GetMusicVolume();
        }
        if (SLD_SoundVolume != null)
        {
            SLD_SoundVolume.value = Scene.Instance.Settings.GetSoundVolume();
        }
        if (TGL_ScreenShake != null)
        {
            TGL_ScreenShake.isOn = Scene.Instance.Settings.GetScreenShake();
        }

        if (TGL_BannerNotif != null)
        {
            TGL_BannerNotif.isOn = Scene.Instance.Settings.GetNotifications();
        }


        if (TGL_BannerAds != null)
        {
            TGL_BannerAds.isOn = Scene.Instance.Settings.GetBannerAds();
        }


        if (TGL_PowerSave != null)
        {
            TGL_PowerSave.isOn = Scene.Instance.Settings.GetPowerSave();
        }

        Scene.Instance.TimeQuality.Require(0.5f, 0);
    }

    public override void Deactivate()
    {
        Scene.Instance.TimeQuality.Require(0.5f, 0);
        Deactivate_NoDisable();
    }

    public void LateUpdate()
    {
        if (!IsActive && TimeSinceDeactivation > 0.15f)
        {
            gameObject.SetActive(false);
            return;
        }

        // The panel wrapper is made on first use, so it exists before the first Offset write
        // below.
        if (panelInfo == null)
        {
            panelInfo = new RectTransformInfo(Panel);
        }

        var actFast = GetActivation(0.15f, 0.15f, 0f, 0f);
        var actSlow = GetActivation(0.5f, 0.15f, 0f, 0f);
        // Opening scales the panel up uniformly; closing only squashes it vertically, leaving the
        // width alone.
        panelInfo.Transform.localScale = IsActive ? Vector3.one * Easing.PowerOut(0f, 1f, 3f, actFast) :
            new Vector3(1, Easing.PowerOut(0f, 1f, 2f, actFast), 1);
        // The panel slides up from 500 units below its rest position, with a steeper ease on
        // opening than on closing.
        panelInfo.Offset = new Vector2(0f,
            IsActive ? Easing.PowerOut(-500f, 0f, 8f, actSlow) :
            Easing.PowerOut(-500f, 0f, 2f, actSlow)
            );

        if (DimPanel != null)
        {
            DimPanel.color = DimPanel.color.SetA(Easing.PowerOut(0f, 0.7058824f, 2f, actFast));
        }
        // The reset button stays at zero scale for the first second and pops in between 1 s and
        // 1.7 s, keeping it out of reach right after opening.
        BTN_Reset.transform.localScale =
            Vector3.one * Easing.PowerOut(0f, 1f, 6f, Mathf.InverseLerp(1f, 1.7f, TimeSinceActivation));
        // Refreshed every frame, so login changes show while the page is open.
        TXT_Username.text = GPGames.Instance.IsLoggedIn ? GPGames.Instance.Username : "Not logged in!";
    }


    public void MusicVolume_Changed(float value)
    {
        // Volume changes go straight to the settings with no analytics event.
        Scene.Instance.Settings.SetMusicVolume(value, true);
    }

    public void SoundVolume_Changed(float value)
    {
        Scene.Instance.Settings.SetSoundVolume(value, true);
    }

    public void ScreenShake_Changed(bool value)
    {
        // Only a real change is logged: a call repeating the stored value records no event, though
        // the setter still runs.
        if (Scene.Instance.Settings.GetScreenShake() != value)
        {
            Analytics.CustomEvent(
            "setting",
                new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "type","sshake" },
                                    { "value",value }
                                });
        }

        Scene.Instance.Settings.SetScreenShake(value);
    }
    public void BannerAds_Changed(bool value)
    {
        if (Scene.Instance.Settings.GetBannerAds() != value)
        {
            Analytics.CustomEvent(
            "setting",
                new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "type","bannerads" },
                                    { "value",value }
                                });
        }

        Scene.Instance.Settings.SetBannerAds(value);
    }

    public void Notifications_Changed(bool value)
    {
        if (Scene.Instance.Settings.GetNotifications() != value)
        {
            Analytics.CustomEvent(
            "setting",
                new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "type","notificationa" },
                                    { "value",value }
                                });
        }

        Scene.Instance.Settings.SetNotifications(value);
    }

    public void PowerSave_Changed(bool value)
    {
        if (Scene.Instance.Settings.GetPowerSave() != value)
        {
            Analytics.CustomEvent(
            "setting",
                new System.Collections.Generic.Dictionary<string, object>
                                {
                                    { "type","powerSave" },
                                    { "value",value }
                                });
        }

        Scene.Instance.Settings.SetPowerSave(value);
    }
}
