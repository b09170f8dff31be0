/*
 * Galaxy whose Update shows progress on its first planet as filled tiles out of AvailableTiles,
 * using AvailableTiles times GetCompletePercentage rounded; Prestige does nothing here.
 */
using TMPro;
using UnityEngine;

public class GGreenhouse : Galaxy
{
    public override void Initialise(int galaxyId) {
        base.Initialise(galaxyId);
    }

    public void Update() {
        if (TXT_Complete != null) {
            var pl = Planets[0];
            TXT_Complete.text = Mathf.RoundToInt(pl.WorldData.AvailableTiles * GetCompletePercentage()) + " / " + pl.WorldData.AvailableTiles;
        }
    }

    public override void Prestige()
    {
    }
}
