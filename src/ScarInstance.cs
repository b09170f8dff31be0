/*
 * A rectangular scar patch that, while enabled, registers with the ShadowMap of the nearest parent
 * Map. Each frame it compares a hash of its transform matrix with the last one and marks that
 * ShadowMap dirty whenever the transform changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScarInstance : MonoBehaviour
{
    public Color Color = Color.white;
    public Rect Size = new Rect(-0.5f, -0.5f, 1, 1);
    public Texture2D Texture;
    public bool PreserveHeight;

    Map map;
    int lastHash;

    public override int GetHashCode() {
        return transform.localToWorldMatrix.GetHashCode();
    }

    public void OnEnable()
    {
        map = GetComponentInParent<Map>();
        if(map != null) map.ShadowMap.Register(this, true);
        // A missing map is reported only once the level has been running, not for objects enabled
        // at level start.
        if(map == null && Time.timeSinceLevelLoad > 0) Debug.LogError("Unable to register " + this + " to a map");
    }

    public void OnDisable()
    {
        if(map != null) map.ShadowMap.Register(this, false);
        map = null;
    }

    public void Update() {
        if(map != null) {
            var hash = GetHashCode();
            if(hash != lastHash) {
                lastHash = hash;
                map.ShadowMap.NotifyDirty();
            }
        }
    }

    public bool Intersects(Rect area) {
        var rect = Size;
        rect.position += transform.position.XZ();
        // The comparisons are strict, so rectangles that only share an edge do not intersect.
        return area.xMax > rect.xMin && area.xMin < rect.xMax && area.yMax > rect.yMin && area.yMin < rect.yMax;
    }

    public void OnDrawGizmosSelected()
    {
        var rMat = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Size.center.Y(0), Size.size.Y(0.1f));
        Gizmos.matrix = rMat;
    }
}
