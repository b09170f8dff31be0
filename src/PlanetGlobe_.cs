/*
 * An inspector-only component on a Planet object that holds connection lines, a size and a world
 * colour, and has no behaviour.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Planet))]
public class PlanetGlobe_ : MonoBehaviour
{
    [HideInInspector]
    public Planet Planet;
    public PlanetConnection[] Connections;

    public float Size = 1;
    public Color WorldColour = Color.green;

    [Serializable]
    public struct PlanetConnection
    {
        public LineRenderer Line;
    }
}
