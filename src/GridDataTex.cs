/*
 * Packs per-cell map state into a point-sampled, repeating texture published to shaders as
 * _GridTex, along with _GridTexT and _GridSize. UpdateData rewrites every texel. Red marks
 * revealed (255 or 0), green holds the cell height, blue the time since the cell was revealed in
 * twentieths of a second, and alpha marks cells whose revealed state differs from a neighbour's.
 */
using UnityEngine;

public class GridDataTex : MonoBehaviour
{
    Texture2D texture;
    [HideInInspector] public Map Map;

    /// <summary>
    /// -100 means never initialised; Initialise sets -30.
    /// </summary>
    float lastUpdateTime = -100;
    public float TimeSinceUpdate { get { return Time.timeSinceLevelLoad - lastUpdateTime; } }

    public void Initialise(Map map) {
        Map = map;
        lastUpdateTime = -30;
    }

    [ContextMenu("Update data")]
    public void UpdateData() {
        if (texture == null) {
            texture = new Texture2D(Map.Width, Map.Height, TextureFormat.ARGB32, false, true);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Repeat;
        }

        float curTime = Time.timeSinceLevelLoad;
        // Before Initialise has run, this update is stamped as time -30.
        if (lastUpdateTime == -100) {
            curTime = -30;
        }

        var data = texture.GetPixels32();
        int c = 0;
        for (int y = 0; y < Map.Height; y++) {
            for (int x = 0; x < Map.Width; x++) {
                var pos = new PointH(x, y);
                var cell = Map.GetCell_Wrap(pos);
                var ctype = Map.GetCellType(cell);
                float height = ctype.ModulateHeightI(pos.GetCellRandomI());

                var oldData = data[x + y * texture.width];
                // Recovers the reveal time from the stored age; e.g. last update 10 and blue 40
                // give 8, so at time 11 blue becomes 60. Cells not revealed before restart at 0.
                float time = lastUpdateTime - (oldData.b / 20f);
                if (oldData.r == 0) {
                    time = curTime;
                }

                // Green maps height h to h*32+127, e.g. 0.5 gives 143; blue caps at 255, about
                // 12.75 seconds.
                data[x + y * texture.width] = new Color32(
                    (byte)(cell.Revealed ? 255 : 0), 
                    (byte)(height * 32f + 127), 
                    (byte)Mathf.Clamp(Mathf.RoundToInt((curTime - time) * 20f), 0, 255), 
                    0);
                if (cell.Revealed) { c++; }
            }
        }

        // This pass compares the red values just written. Repeat wrapping and WrapPoint both treat
        // the map edges as joined.
        for (int y = 0; y < Map.Height; y++) {
            for (int x = 0; x < Map.Width; x++) {
                var pos = new PointH(x, y);
                bool hasNeighboringChange = false;
                var center = data[ToIndex(pos, texture.width)];
                for (int i = 0; i < PointH.Directions.Length; i++) {
                    PointH dir = PointH.Directions[i];
                    PointH other = Map.WrapPoint(pos + dir);
                    var otherDta = data[ToIndex(other, texture.width)];
                    if (otherDta.r != center.r) { hasNeighboringChange = true; }
                }
                // Border cells get 255 when revealed and 127 when not; all others get 0.
                center.a = (byte)(hasNeighboringChange ? (center.r > 127 ? 255 : 127) : 0);
                data[ToIndex(pos, texture.width)] = center;
            }
        }


        texture.SetPixels32(data);
        texture.Apply();

        lastUpdateTime = curTime;
        Shader.SetGlobalFloat("_GridTexT", lastUpdateTime);
        Shader.SetGlobalTexture("_GridTex", texture);
        Shader.SetGlobalVector("_GridSize", new Vector4(Map.Width, Map.Height));
    }

    private int ToIndex(PointH pnt, int width) {
        return pnt.PackedX + pnt.PackedY * width;
    }
}
