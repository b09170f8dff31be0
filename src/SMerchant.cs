/*
 * Flickers sign glows by seeding from the instance id and a ten-second bucket of time. Each glow
 * draws a period of 40 to 839 ticks at 20 ticks per second, and the glow is hidden on ticks
 * divisible by it.
 */
using UnityEngine;

public class SMerchant : SolarEntity
{
	public SpriteRenderer[] SignGlows;
	public Camera FocusCamera;

    public void Update()
    {
        var generator = new System.Random(GetInstanceID() + (int)(Time.time / 10f));
        for (int i = 0; i < SignGlows.Length; i++)
        {
            var glow = SignGlows[i];
            var level = (int)(Time.time * 20f);
            var jitter = level % (generator.Next() % 800 + 40);
            glow.enabled = jitter != 0;
        }
    }
}
