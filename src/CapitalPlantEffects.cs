/*
 * Plays the spray particle system on demand through Spray.
 */
using UnityEngine;

public class CapitalPlantEffects : MonoBehaviour
{
    public ParticleSystem SprayParticles;

    public void Spray()
    {
        SprayParticles.Play();
    }
}
