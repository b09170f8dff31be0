/*
 * Runs the main menu page. On activation it pulls the camera back through a camera-manager
 * modification, fades the canvas group in, zooms a stack of layers and plays a sun and flare
 * burst, all driven each frame in Update from the time since activation or deactivation.
 * Deactivate leaves the object running so Update can play the reverse animation and then switch
 * itself off, and OnDisable hands the camera back. It also adds plant images as prestiges grow and
 * forwards button presses to dialogs, login, URL and minimise helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Analytics;

public class UIMenu : UIPage
{
    /// <summary>
    /// Held from the first Activate until OnDisable; Update writes its Offset unconditionally on
    /// every visible frame.
    /// </summary>
    private CameraManager.Modification camModification;

    public CanvasGroup Group;
    public Image DimPanel;
    public Layer[] Layers;
    public Image Sun, Flare;
    public Image PlantPrefab;
    private List<Image> plantInstances = new List<Image>();
    public RectTransform GooglePlay_Panel;
    public RectTransform[] GooglePlay_LoggedOut, GooglePlay_LoggedIn;
    public Image CloudSave_NotGP;
    public Image BTN_Cloud;
    public Sprite BTN_CloudEnabled, BTN_CloudDisabled;
    public Image BTN_CloudLoadSpinner;
    static Action<bool> rr;

    public UIMenu() { }

    public override void Activate()
    {
        base.Activate();
        var cm = Scene.Instance.CameraManager;
        // The null check keeps a repeated Activate from beginning a second modification while one
        // is still held.
        if (camModification == null)
        {
            camModification = cm.BeginModification();
        }
        Update();

        Scene.Instance.AudioManager.MenuWooshIn.PlayOrNull();
        PlantPrefab.gameObject.SetActive(false);

        Scene.Instance.TimeQuality.Require(2f, 0);

        // A fixed seed gives the same plant layout on every activation and every run.
        var r = new System.Random(16787);
        var targetCount = Scene.Instance.Game.Stats.PrestigeCount + 1;
        // Each new plant below takes exactly three draws (angle, scale, flip), so skipping three
        // per existing plant resumes the sequence where the next plant would start, matching a
        // single pass.
        for (int i = 0; i < plantInstances.Count * 3; i++)
        {
            r.NextDouble();
        }

        // Plants are only added: with PrestigeCount 2 the target is 3, so if two exist, one more
        // is made.
        for (int i = plantInstances.Count; i < targetCount; i++)
        {
            var pi = PlantPrefab.Instantiate(PlantPrefab.transform.parent);
            var a = Mathf.Lerp(-40f, 40f, (float)r.NextDouble());
            pi.transform.localRotation = Quaternion.AngleAxis(a, Vector3.forward);
            pi.transform.localPosition = pi.transform.localRotation * PlantPrefab.transform.localPosition;
            // Plants tilted further get smaller: angle 0 with a draw of 0.5 gives 10 / 40 = 0.25
            // and scale 0.875; angle 40 with a draw of 1 gives 60 / 40, which Lerp clamps to 1, so
            // scale 0.5.
            var s = Mathf.Lerp(1f, 0.5f, Mathf.Abs(a + 20f * (float)r.NextDouble()) / 40f);
            // Next(2) * 2 - 1 yields -1 or 1, mirroring about half the plants.
            pi.transform.localScale =
                 new Vector3(r.Next(2) * 2 - 1, 1, 1) * s;
            plantInstances.Add(pi);
        }


        CloudSave_NotGP.gameObject.SetActive(Application.platform != RuntimePlatform.Android);
    }

    public override void Deactivate()
    {
        Scene.Instance.AudioManager.MenuWooshOut.PlayOrNull();
        // Update switches the object off itself 1.5 s after deactivation, once the exit animation
        // has run.
        Deactivate_NoDisable();
    }

    public void OnEnable()
    {
        var cm = Scene.Instance.CameraManager;
        cm.NotifyClearRequired(true);
    }

    /// <summary>
    /// Ends the camera modification, withdraws the clear request made in OnEnable and drops any
    /// opaque-UI flag Update set.
    /// </summary>
    public void OnDisable()
    {
        var cm = Scene.Instance.CameraManager;
        if (camModification != null)
        {
            cm.EndModification(ref camModification);
        }
        cm.NotifyClearRequired(false);
        Scene.Instance.CameraManager.NotifyOpaqueUI(this, false);
    }

    public void Update()
    {
        Group.blocksRaycasts = IsActive;
        var cm = Scene.Instance.CameraManager;

        if (!IsActive && TimeSinceDeactivation > 1.5f)
        {
            gameObject.SetActive(false);
            return;
        }

        if (IsActive)
        {
            // Opening: layers zoom over 1.3 s, while within 0.2 s the camera moves 50 units back
            // along its view direction and the group fades in.
            SetLayerZoom(Mathf.InverseLerp(0f, 1.3f, TimeSinceActivation));
            camModification.Offset = cm.MainCamera.transform.forward *
                Easing.PowerIn(0f, -50f, 2f, Mathf.InverseLerp(0f, 0.2f, TimeSinceActivation));
            Group.alpha = Easing.PowerInOut(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.2f, TimeSinceActivation));
        }
        else
        {
            var a = GetActivation(1f, 0.4f, 0f, 0f);
            // Closing reverses the zoom over 0.4 s, eases the camera offset from -40 to 0 between
            // 0.1 s and 1.5 s, and fades out between 0.1 s and 0.4 s.
            SetLayerZoom(Mathf.InverseLerp(0.4f, 0f, TimeSinceDeactivation));
            camModification.Offset = cm.MainCamera.transform.forward *
                Easing.PowerOut(-40f, 0f, 6f, Mathf.InverseLerp(0.1f, 1.5f, TimeSinceDeactivation));
            Group.alpha = Easing.PowerInOut(1f, 0f, 2f, Mathf.InverseLerp(0.1f, 0.4f, TimeSinceDeactivation));
        }

        Scene.Instance.CameraManager.NotifyOpaqueUI(this, Group.alpha >= 0.98f);
        DimPanel.gameObject.SetActive(
             !IsActive
             || Group.alpha < 1f || TimeSinceActivation < 0.5f);
        // The window starts at -0.3 s, so at activation the blend toward black is already 0.3 /
        // 0.8 = 0.375 along before easing; a closing menu stays fully black.
        DimPanel.color = Color.Lerp(Flare.color, Color.black,
            IsActive ? Easing.PowerInOut(0f, 1f, 2f, Mathf.InverseLerp(-0.3f, 0.5f, TimeSinceActivation)) : 1);

        // When closing, the burst timeline never runs below the activation clock and starts at
        // least 0.4 s ahead of the deactivation clock, so it skips forward rather than replaying.
        var sta = IsActive ? TimeSinceActivation : Mathf.Max(TimeSinceActivation, TimeSinceDeactivation + 0.4f);
        var ss = Easing.PowerOut(4f, 1f, 3f,
            Mathf.InverseLerp(0f, 1.2f, sta));
        Sun.transform.localScale = Vector3.one
            * Easing.PowerInOut(2f, 1f, 3f, Mathf.InverseLerp(0.4f, 1.7f, sta))
            * ss;
        Sun.color = Sun.color.SetA(
            Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(1f, 2f, sta)));
        Sun.enabled = sta < 2f;

        Flare.transform.localScale = Vector3.one
            * Easing.PowerInOut(2f, 1f, 2f, Mathf.InverseLerp(0.2f, 2f, sta))
            * ss;
        Flare.color = Flare.color.SetA(
            Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(0.5f, 1.5f, sta)));
        Flare.enabled = sta < 2f;

        // Google Play Panel
        for (int i = 0; i < GooglePlay_LoggedOut.Length; i++)
        {
            GooglePlay_LoggedOut[i].gameObject.SetActive(!GPGames._IsLoggedIn);
        }
        for (int i = 0; i < GooglePlay_LoggedIn.Length; i++)
        {
            GooglePlay_LoggedIn[i].gameObject.SetActive(GPGames._IsLoggedIn);
        }

        if (BTN_Cloud != null)
        {
            BTN_Cloud.sprite = Scene.Instance.Persistence.CloudSave.AllowSave ?
                BTN_CloudEnabled : BTN_CloudDisabled;
        }

        if (BTN_CloudLoadSpinner != null)
        {
            BTN_CloudLoadSpinner.gameObject.SetActive(Scene.Instance.Persistence.IsLoadingOrLoggingIn);
            // Eases through half a turn each second: at Time.time % 1 = 0.5 the angle is (0.5 -
            // 0.5 cos(pi/2)) * -180 = -90 degrees.
            BTN_CloudLoadSpinner.transform.localRotation = Quaternion.AngleAxis(
                (0.5f - 0.5f * Mathf.Cos(Time.time%1f*Mathf.PI)) * -180f,
                Vector3.forward
                );
        }
    }

    /// <summary>
    /// A layer shows once zoom passes its Depth: ll is 0 up to Depth and 1 at full zoom, so Depth
    /// 0.5 with zoom 0.75 gives ll 0.5.
    /// </summary>
    private void SetLayerZoom(float zoomL)
    {
        for (int i = 0; i < Layers.Length; i++)
        {
            var ll = Mathf.InverseLerp(Layers[i].Depth, 1f, zoomL);
            var trans = Layers[i].Transform;
            trans.gameObject.SetActive(ll > 0);
            var vmin = trans.anchorMin;
            var vmax = trans.anchorMax;
            vmin.y = Easing.PowerOut(Mathf.Lerp(0f, 0.2f, zoomL) - Layers[i].Depth, 0f, 3f, zoomL) * 0.5f;
            vmax.y = vmin.y + 1f;
            trans.anchorMin = vmin;
            trans.anchorMax = vmax;
            // Dividing by an ease from 0.1 to 1 shrinks the layer toward normal size as ll grows;
            // at ll 1 its scale is 1.
            trans.localScale = Vector3.one / Easing.PowerOut(0.1f, 1f, 6f, ll);
        }
    }

    public void RestartGame()
    {
        var game = Scene.Instance.Game;
        game.DialogBoxes.DLG_GenericConfirm
            .Initialise("Restart game",
            "This will wipe all of your progress! " +
            "You will lose your current Space Melons and Planet Cores."
            + "\n\nAre you sure you want to restart?",
                game.Graphics.IMG_Important,
                "OK");
        Scene.Instance.Game.DialogBoxes.DLG_GenericConfirm.Show(result =>
            {
                if (result)
                {
                    Scene.Instance.RestartGame();
                }
            });
    }

    public void ShowGPGLogin()
    {
        if (GPGames.Instance != null)
            GPGames.Instance.Login();
    }

    public void GPGLogout()
    {
        if (GPGames.Instance != null)
            GPGames.Instance.Logout();
    }

    public void ShowAchievements()
    {
        if (GPGames.Instance != null)
            GPGames.Instance.ShowAchievementsUI();
    }

    public void ShowLeaderboards()
    {
        if (GPGames.Instance != null)
            GPGames.Instance.ShowLeaderboardsUI(GPGSIds.leaderboard_high_rollers);
    }

    public void ShowCloudSave()
    {
        Scene.Instance.Persistence.EnableCloudSave();
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void MinimiseOrQuit()
    {
        if (!TryMinimise())
        {
            Quit();
        }
    }

    public bool TryMinimise()
    {
        Debug2.Log("Attempting minimise");
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // The returned boolean is ignored; reaching here without an exception counts as
            // success, and any exception from the Java calls makes the method return false, so
            // MinimiseOrQuit quits instead.
            activity.Call<bool>("moveTaskToBack", true);
            return true;
        }
        catch
        {
        }

        return false;
    }

    public override bool SendBack()
    {
        // Back within 0.3 s of opening tries to minimise; later, or if that fails, normal back
        // handling runs.
        if (TimeSinceActivation < 0.3f && TryMinimise())
            return true;
        return base.SendBack();
    }

    [Serializable]
    public struct Layer
    {
        public RectTransform Transform;
        public float Depth;
    }

    public void OpenMore()
    {
        OpenTask(ResourceSet.PaymentTypes.MoreGames);
    }
    public void OpenReview()
    {
        OpenTask(ResourceSet.PaymentTypes.Review);
    }
    public void OpenFacebook()
    {
        OpenTask(ResourceSet.PaymentTypes.Facebook);
    }
    public void OpenTwitter()
    {
        OpenTask(ResourceSet.PaymentTypes.Twitter);
    }
    public void OpenSharkJump()
    {
        OpenTask(ResourceSet.PaymentTypes.SharkJump);
    }

    private void OpenTask(ResourceSet.PaymentTypes task)
    {
        var url = Game.GetPaymentURL(task);
        Game.InvokeURL(url);
        Analytics.CustomEvent("url",
           new Dictionary<string, object>
                                {
                                    { "type", task.ToString() },
                                    { "source", "menu"}
                                });
    }

}
