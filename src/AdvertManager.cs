/*
 * Coordinates ads for the game: a list of rewarded-ad providers, one top banner, and a queue that
 * hands ad results back to game code in the update loop. Update runs queued callbacks and counts
 * down the preload delay. It then either manages the banner or advances NotifyLoadPoint, a
 * four-step cycle per provider: initialise, request, wait and idle. Banner height lives in a
 * static field, so NotifyBannerHeight and the banner callbacks both feed BannerVisible. Reward
 * results from providers arrive through NotifyAdComplete and run during a later Update, not inside
 * the ad event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;

public class AdvertManager : MonoBehaviour
{
    /// <summary>
    /// When assigned, SetBannerEnabled forwards to it instead of setting BannerEnabled itself.
    /// </summary>
    public static Action<bool> SetBannerVisibility;
    /// <summary>
    /// Static and shared by all instances; zero means no banner is showing, and a loaded banner
    /// sets it to the banner ad height.
    /// </summary>
    static float bannerHeight = 0;

    public static Func<bool> LoadInterstitual;
    public static Action<Action<bool>> InvokeInterstitual;

    public bool EnableReward = true;

    public string AndroidBannerId = "";
    public string iOSBannerId = "ca-app-pub-0000000000000000/0000000000";

    public static RewardProv_Admob Admob = new RewardProv_Admob();

    /// <summary>
    /// ShowRewardedAd tries providers in this order and NotifyLoadPoint cycles through them; with
    /// the single entry, every provider index computes to 0.
    /// </summary>
    private static RewardProvider[] providers = new RewardProvider[]
    {
        Admob,
    };

    /// <summary>
    /// True when any provider has an ad loaded.
    /// </summary>
    public bool RewardReady
    {
        get
        {
            for (int i = 0; i < providers.Length; i++)
            {
                if (providers[i].IsReady)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool BannerEnabled { get; private set; }
    public bool BannerVisible => bannerHeight > 0;
    public float BannerHeight => bannerHeight;

    /// <summary>
    /// Seconds left before passive preloading may initialise a provider; set by LoadAdIn and
    /// counted down in Update.
    /// </summary>
    private float delayTimer;

    private BannerView bannerView;
    private Coroutine bannerLoadCoroutine;

    /// <summary>
    /// Initialises provider id if needed and returns true, or returns false once id is past the
    /// end, so a caller can step id up from 0 until it gets false.
    /// </summary>
    public static bool PreloadStep(int id)
    {
        if (id < providers.Length)
        {
            if (!providers[id].IsInitialised)
            {
                providers[id].Initialise();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Position in the load cycle: -1 before the first call, then divided by 4 to pick the provider
    /// and taken modulo 4 to pick the step.
    /// </summary>
    private int loadId = -1;
    private float lastLoadTime = -1;

    /// <summary>
    /// Advances one step only when the current step succeeds, so a failing step is retried on the
    /// next call. Trace with one provider: loadId -1 just advances to 0; 0 initialises; 1 requests
    /// an ad if none is ready; 2 waits until 10 seconds have passed since step 1; 3 has no case and
    /// advances; 4 maps back to provider 0, step 0.
    /// </summary>
    public bool NotifyLoadPoint(bool passive = false)
    {
        bool succeed = true;

        if (loadId >= 0)
        {
            int providerId = (loadId / 4) % providers.Length;
            var provider = providers[providerId];

            switch (loadId % 4)
            {
                case 0: //Init
                    if (!provider.IsInitialised)
                    {
                        // Passive calls from Update hold back initialisation while a LoadAdIn
                        // delay is running; direct calls ignore the delay.
                        if (delayTimer > 0 && passive)
                        {
                            succeed = false;
                        }
                        else
                        {
                            provider.Initialise();
                        }
                    }
                    break;
                case 1: //Load
                    if (!RewardReady)
                    {
                        providers[providerId].Request();
                    }
                    break;
                case 2: //Rate Limit
                    if (Time.time - lastLoadTime < 10)
                    {
                        succeed = false;
                    }
                    break;
            }
        }

        if (succeed)
        {
            loadId++;
            // Every advance stamps the time, so the step-2 rate limit counts from the moment step
            // 1 was passed.
            lastLoadTime = Time.time;
        }

        return succeed;
    }

    public void LoadAdIn(float delay = 0.0f)
    {
        delayTimer = delay;
    }

    /// <summary>
    /// Callbacks waiting to run in Update; locked because NotifyAdComplete adds to it from ad event
    /// handlers.
    /// </summary>
    private List<Action> updateActions = new List<Action>();

    public void Update()
    {
        // Runs at most ten queued callbacks a frame. Each is taken out under the lock but invoked
        // outside it, so a callback can queue more without blocking.
        for (int i = 0; i < 10; i++) //Max 10 per frame
        {
            Action action;
            lock (updateActions)
            {
                if (updateActions.Count == 0)
                {
                    break;
                }

                action = updateActions[0];
                updateActions.RemoveAt(0);
            }
            action();
        }

        if (delayTimer > 0)
        {
            delayTimer -= Time.deltaTime;
        }

        // Initialising Admob for the banner uses the whole frame; when the banner is off,
        // initialisation is left to the load cycle below.
        if (!Admob.IsInitialised && BannerEnabled)
        {
            Admob.Initialise();
            return;
        }
        else if (Admob.IsInitialised)
        {
            // A frame that created or destroyed the banner skips the load cycle.
            if (UpdateBannerAdsState())
            {
                return;
            }
        }

        NotifyLoadPoint(true);
    }

    /// <summary>
    /// With rewards disabled, reports success at once without an ad. Otherwise the first ready
    /// provider shows its ad and delivers the result itself; if none is ready, false is reported
    /// immediately.
    /// </summary>
    public void ShowRewardedAd(System.Action<bool> onResult)
    {
        if (!EnableReward)
        {
            onResult(true);
        }
        else
        {
            for (int i = 0; i < providers.Length; i++)
            {
                if (!providers[i].IsReady)
                {
                    continue;
                }

                providers[i].Show(onResult);
                return;
            }

            if (onResult != null)
            {
                onResult(false);
            }
        }
    }

    public void ShowTestSuite()
    {
    }

    public void SetBannerEnabled(bool enable)
    {
        if (SetBannerVisibility != null)
        {
            SetBannerVisibility(enable);
        }
        else
        {
            BannerEnabled = enable;
        }
    }

    private bool UpdateBannerAdsState()
    {
        // Only the Android id is read, so an empty AndroidBannerId means no banner is ever
        // created.
        string bannerId = AndroidBannerId;

        // Returns true when this call created or destroyed the banner view.
        if (BannerEnabled)
        {
            if (bannerView == null && !string.IsNullOrEmpty(bannerId))
            {
                if (bannerView == null)
                {
                    bannerView = new BannerView(bannerId, AdSize.Banner, AdPosition.Top);

                    bannerView.OnAdLoaded += BannerView_OnAdLoaded;
                    bannerView.OnAdFailedToLoad += BannerView_OnAdFailedToLoad;

                    bannerView.LoadAd(new AdRequest.Builder().Build());
                }
                else
                {
                    bannerView.Show();
                }

                return true;
            }
        }
        else
        {
            // The height is not cleared here; the next call, finding no view, sets it to zero.
            if (bannerView != null)
            {
                bannerView.Hide();
                bannerView.Destroy();
                bannerView = null;

                return true;
            }
            else
            {
                bannerHeight = 0;
            }
        }

        return false;
    }

    private void BannerView_OnAdLoaded(object sender, EventArgs e)
    {
        NotifyBannerLoadResult(true);

        if (bannerView != null)
        {
            bannerView.Show();
        }
    }

    private void BannerView_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        Debug.Log("Banners failed with: " + e.Message);
        NotifyBannerLoadResult(false);

        if (bannerView != null)
        {
            bannerView.Hide();
        }
    }

    /// <summary>
    /// On success, records the banner height and cancels any pending retry. On failure, sets the
    /// height to 0 and starts one retry, stopping any earlier retry first so only one is pending.
    /// </summary>
    private void NotifyBannerLoadResult(bool result)
    {
        NotifyBannerHeight(result ? AdSize.Banner.Height : 0);

        if (bannerLoadCoroutine != null)
        {
            StopCoroutine(bannerLoadCoroutine);
        }

        bannerLoadCoroutine = !result ? StartCoroutine(LoadBannerAd()) : null;
    }

    /// <summary>
    /// Waits 15 seconds of game time, then reloads the same view; if the banner was destroyed
    /// meanwhile, it stops early and does nothing.
    /// </summary>
    private IEnumerator LoadBannerAd()
    {
        float time = Time.time;
        while (bannerView != null && Time.time < time + 15f)
        {
            yield return null;
        }

        if (bannerView != null)
        {
            bannerView.LoadAd(new AdRequest.Builder().Build());
        }
    }

    public static void NotifyBannerHeight(float height)
    {
        bannerHeight = height;
    }

    /// <summary>
    /// Queues the callback instead of calling it, so the result reaches game code during Update; a
    /// null callback is dropped.
    /// </summary>
    public void NotifyAdComplete(Action<bool> onResult, bool rewarded)
    {
        if (onResult == null)
        {
            return;
        }

        lock (updateActions)
        {
            updateActions.Add(() =>
            {
                onResult(rewarded);
            });
        }
    }
}
