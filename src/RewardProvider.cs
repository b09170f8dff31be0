/// <summary>
/// Base for rewarded-ad providers. By default a provider is never initialised or ready, does
/// nothing on Initialise and Request, and answers Show with false at once. RewardProvider_OnResult
/// adds a stored callback that is completed once through AdvertManager's queue.
/// </summary>
public abstract class RewardProvider
{
    protected RewardProvider()
    {
    }

    public virtual bool IsInitialised => false;
    public virtual bool IsReady => false;

    public virtual void Initialise()
    {
    }

    public virtual void Request()
    {
    }

    /// <summary>
    /// Answers at once, unlike RewardProvider_OnResult, whose results arrive in a later
    /// AdvertManager Update.
    /// </summary>
    public virtual void Show(System.Action<bool> onResult) => onResult(false);
}

public abstract class RewardProvider_OnResult : RewardProvider
{
    protected System.Action<bool> onResult;

    protected RewardProvider_OnResult()
    {
    }

    /// <summary>
    /// Clears the callback before queuing it, so each stored callback completes at most once; with
    /// none stored, the call does nothing.
    /// </summary>
    protected void NotifySuccess(bool result)
    {
        if (onResult != null)
        {
            var action = onResult;
            onResult = null;

            Scene.Instance.AdvertManager.NotifyAdComplete(action, result);
        }
    }
}

/// <summary>
/// No overrides, so the base defaults apply.
/// </summary>
public class RewardProv_UnityAds : RewardProvider
{
    public RewardProv_UnityAds()
    {
    }
}
