/*
 * Solar entity type that reports a fixed ExtentsSize of 4.
 */
using UnityEngine;

public class GCentre : SolarEntity
{
    public override float ExtentsSize { get { return 4; } }
}
