/*
 * Rewarded video provider built on the AdMob video ad singleton. Initialise starts the SDK and
 * subscribes to the reward and close events, and Request loads an ad. Show stores the caller's
 * callback; whichever event fires first completes it through NotifySuccess, which clears it so the
 * later event does nothing.
 */
using GoogleMobileAds.Api;

public class RewardProv_Admob : RewardProvider_OnResult
{
    public string AppId = "ca-app-pub-0000000000000000~0000000000";
    public string AdUnitId = "ca-app-pub-0000000000000000/0000000000";

    /// <summary>
    /// Null until Initialise; IsInitialised and every call check it.
    /// </summary>
    private RewardBasedVideoAd rewardBasedVideo;

    public RewardProv_Admob()
    {
    }

    public override bool IsInitialised => rewardBasedVideo != null;

    public override bool IsReady => rewardBasedVideo != null && rewardBasedVideo.IsLoaded();

    public override void Initialise()
    {
        if (rewardBasedVideo != null)
        {
            return;
        }

        MobileAds.Initialize(AppId);
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
    }

    public override void Request()
    {
        if (rewardBasedVideo == null)
        {
            return;
        }

        rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), AdUnitId);
    }

    /// <summary>
    /// Before Initialise this returns without calling onResult. When no ad is loaded, the callback
    /// still gets false, queued through AdvertManager.
    /// </summary>
    public override void Show(System.Action<bool> onResult)
    {
        if (rewardBasedVideo == null)
        {
            return;
        }

        if (!IsReady)
        {
            this.onResult = onResult;
            NotifySuccess(false);
            return;
        }

        // Stored so the close event has a callback to complete.
        this.onResult = onResult;
        rewardBasedVideo.Show();
    }

    /// <summary>
    /// If this fires before the close event, the result is true and the close finds no callback
    /// left.
    /// </summary>
    void HandleRewardBasedVideoRewarded(object sender, Reward e)
    {
        NotifySuccess(true);
    }

    void HandleRewardBasedVideoClosed(object sender, System.EventArgs e)
    {
        NotifySuccess(false);
    }
}
