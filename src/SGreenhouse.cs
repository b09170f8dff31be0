/*
 * Gives a solar entity whose framing extent is always 1.
 */
using UnityEngine;

public class SGreenhouse : SolarEntity
{
    public override float ExtentsSize
    {
        get
        {
            return 1f;
        }
    }
}
