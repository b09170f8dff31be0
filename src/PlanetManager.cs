/*
 * Manages the planets in the solar-system view. On enable it requests a thumbnail for each
 * unlocked planet. When the active universe changes, it moves the merchant notification to the
 * merchant. It also limits camera extents to important entities. It holds the visuals prefab and
 * link materials that each Planet reads for its visuals and connection lines.
 */
using UnityEngine;

public class PlanetManager : SolarManager
{
    public Technology Technology;
    public PlanetVisuals PlanetVisualsPrefab;
    public ParticleSystem PART_PlanetReveal;
    public Material PlanetLink_Active, PlanetLink_Inactive;
    public Transform MerchantNotification;
    
    private Transform[] planetNotifications;

    /// <summary> Expected to be non-null </summary>
    public Planet Globe => Game.Planet;

    public UIPlanet PlanetUI => Game.GameUI.Planet;

    public void Initialise()
    {
    }

    public void OnEnable()
    {
        // -1 means no galaxy is active, so there are no planets to thumbnail.
        if (Game.CurrentGalaxyId == -1)
            return;

        for (var i = 0; i < Game.Planets.Length; i++)
        {
            var planet = Game.Planets[i];
            if (planet != null && planet.IsUnlocked)
                planet.RequireThumbnail();
        }
    }

    public override void NotifyUniverseActiveChanged(int oldId, int newId)
    {
        base.NotifyUniverseActiveChanged(oldId, newId);

        if (MerchantNotification != null && Game.Galaxy != null && Game.Galaxy.Merchant != null)
        {
            MerchantNotification.transform.position = Game.Galaxy.Merchant.transform.position;
        }
    }

    /// <summary>
    /// With threshold 0, every entity widens the extents. With 1, gates and cores are skipped, the
    /// merchant is skipped outside its intro, and visited planets other than the current one are
    /// skipped. With 2 or more, the loop adds nothing.
    /// </summary>
    public override void AugmentExtents(float[] planeC, Vector3[] planeDirs, int importanceThreshold)
    {
        SolarEntity lastImportant = null;
        var planetUI = PlanetUI;
        float latestImportance = float.MinValue;

        for (var n = 0; n < Entities.Count; n++)
        {
            SolarEntity entity = Entities[n];

            if (importanceThreshold > 0)
            {
                if (entity is SEntryGate)
                    continue;
                if (entity is SPlanetCore)
                    continue;
                if (entity is SMerchant)
                {
                    if (planetUI.Intro_IsMerchant())
                    {
                        lastImportant = entity;
                        latestImportance = float.MaxValue;
                    }
                    else
                        continue;
                }
                
                if (entity is Planet planet && planet.IsUnlocked)
                {
                    // Prevent magic jumping for new boys
                    int importance =
                        (Game.Planet == entity ? 1000 : planetUI.GetTimeSinceReveal(planet) < 1000 ? 100 : 0) 
                        + planet.GalaxyBinding.PlanetId;
                    
                    if (importance > latestImportance)
                    {
                        lastImportant = entity;
                        latestImportance = importance;
                    }
                    
                    if(planet.Stats.Visited && Game.Planet != planet)
                        continue;
                }
            }

            if (importanceThreshold < 2)
                AugmentExtents(entity, planeC, planeDirs);
        }

        // If planeC[0] is still below -1000 after the loop, the single most important entity sets
        // the extents.
        if (planeC[0] < -1000 && lastImportant != null)
            AugmentExtents(lastImportant, planeC, planeDirs);
    }
}
