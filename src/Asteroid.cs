/*
 * A scenery body whose Update spins it continuously, at 5 degrees per second about up and -10
 * about right.
 */
using System;
using UnityEngine;

#pragma warning disable 0108
#pragma warning disable 0649

public class Asteroid : SolarEntity
{
    public override Single ExtentsSize
    {
        get { return -1; }
    }

    public void Update()
    {
        this.transform.localRotation = Quaternion.AngleAxis(Time.deltaTime * +5, Vector3.up) * this.transform.localRotation
            * Quaternion.AngleAxis(Time.deltaTime * -10, Vector3.right);
    }
}
