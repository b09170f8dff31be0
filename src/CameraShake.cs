/*
 * Sums timed shakes into a positional offset whenever GetShake is called, dropping those that have
 * ended. Each shake mixes three sine waves, with signs flipped by its random bits and strength
 * fading from its intensity to zero, plus a one-off swing along a given vector. Shake adds a timed
 * instance. CreateShake adds an endless one that the caller adjusts and later removes with
 * RemoveShake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public List<ShakeInstance> Shakes = new List<ShakeInstance>();

    [Serializable]
    public class ShakeInstance
    {
        public float StartTime;
        public float Duration;
        public float EndTime { get { return StartTime + Duration; } }
        public float Intensity;
        public int Rnd;
        public Vector3 Swing;
    }

    public Vector3 GetShake(float time)
    {
        Vector3 t = Vector3.zero;
        for (int i = 0; i < Shakes.Count; i++)
        {
            var shake = Shakes[i];
            // Elapsed times are measured from Time.time, not from the time argument.
            if (Time.time > Shakes[i].EndTime)
            {
                Shakes.RemoveAt(i--);
                continue;
            }

            float st = Time.time - shake.StartTime;
            if (st > 0)
            {
                float x = Mathf.Clamp01(st / shake.Duration);
                Vector3 shakeVal = new Vector3(Mathf.Sin(st * 60f), Mathf.Sin(st * 65f), Mathf.Sin(st * 70f));
                // Rnd is in 0..15 and only its low three bits are read, giving eight sign
                // patterns.
                if ((shake.Rnd & 0x01) != 0) shakeVal.x *= -1;
                if ((shake.Rnd & 0x02) != 0) shakeVal.y *= -1;
                if ((shake.Rnd & 0x04) != 0) shakeVal.z *= -1;
                // The swing term x(1-x)²/0.4 is zero at both ends and peaks at x = 1/3, at about
                // 0.37 of Swing.
                t += (shake.Swing * x) * (1f - x) * (1f - x) / 0.4f + (shakeVal * Easing.PowerIn(shake.Intensity, 0f, 2f, x));
            }
        }

        return t;
    }

    /// <summary>
    /// With Duration at float.MaxValue the instance never expires and its progress stays at about
    /// zero; it lasts until RemoveShake.
    /// </summary>
    public ShakeInstance CreateShake()
    {
        var instance = new ShakeInstance
        {
            Intensity = 0f,
            Duration = float.MaxValue,
            StartTime = Time.time,
            Rnd = UnityEngine.Random.Range(0, 16),
        };
        Shakes.Add(instance);
        return instance;
    }

    public void RemoveShake(ref ShakeInstance shake)
    {
        Shakes.Remove(shake);
        shake = null;
    }

    public void Shake(float intensity, float duration)
    {
        Shake(intensity, duration, Vector3.zero);
    }
    public void Shake(float intensity, float duration, Vector3 swing)
    {
        var instance = new ShakeInstance
        {
            Intensity = intensity,
            Duration = duration,
            StartTime = Time.time,
            Rnd = UnityEngine.Random.Range(0, 16),
            Swing = swing
        };
        Shakes.Add(instance);
    }
}
