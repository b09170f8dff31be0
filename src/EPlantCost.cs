/*
 * Shows the plant cost of its cell, popping the icon and text in over 0.2 s after spawn.
 */
using UnityEngine;
using TMPro;

public class EPlantCost : MapEntity
{
    public TextMeshPro Text;
    public SpriteRenderer Icon;

    private Vector3 initialScale;
    private float spawnTime;
    private int _shownCost;

    /// <summary>
    /// After Delay this is negative until the delay passes, so IsReady is false and the scale stays
    /// at 0.
    /// </summary>
    public float TimeSinceSpawn => Time.time - spawnTime;
    public bool IsReady => TimeSinceSpawn >= 0.0f;

    public void Awake()
    {
        base.Awake();

        spawnTime = Time.time;
        initialScale = Icon.transform.localScale;
    }

    public void OnEnable()
    {
        Update();
    }

    public void Delay(float delay)
    {
        spawnTime += delay;
    }

    public void Update()
    {
        // With no world bound, the marker hides itself.
        if (this.World == null)
        {
            base.gameObject.SetActive(false);
            return;
        }

        if (Text != null)
        {
            int cost = this.World.ComputePlantCost(GridPosition);
            // The cost is recomputed every frame, but the text is rewritten only when the cost
            // changes.
            if (cost != _shownCost)
            {
                Text.text = (_shownCost = cost).ToString();
            }

            // At 0.1 s after spawn, InverseLerp gives 0.5 before easing.
            Text.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(0.0f, 0.2f, TimeSinceSpawn));
        }

        Icon.transform.localScale = initialScale * Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(0.0f, 0.2f, TimeSinceSpawn));
    }
}
