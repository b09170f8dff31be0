/// <summary>
/// Single-method hook that receives a ResourceSet to act on.
/// </summary>
public interface IUpgradeIntercept {
    void Intercept(ResourceSet set);
}
