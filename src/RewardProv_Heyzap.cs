/// <summary>
/// Provider with no overrides, so it keeps the base defaults: never initialised, never ready, and
/// Show reporting false.
/// </summary>
public class RewardProv_Heyzap : RewardProvider_OnResult
{
    public RewardProv_Heyzap()
    {
    }
}
