/*
 * Animates a notification badge each frame: it pops in over 0.8 s after being enabled, breathes
 * with a 2 s sine pulse, and wobbles briefly once every 12 s.
 */
using UnityEngine;

public class UINotificationIcon : MonoBehaviour
{
    float activationTime;
    public float BreatheIntensity = 0.1f;
    public float BubbleIntensity = 0.5f;
    public float BubbleRotationIntensity;
    Quaternion initialRotation;

    public float TimeSinceActivation
    {
        get
        {
            return Time.time - activationTime;
        }
    }

    public void OnEnable()
    {
        activationTime = Time.time;
        initialRotation = transform.localRotation;
    }

    public void LateUpdate()
    {
        var trans = transform;
        // The instance ID shifts the 12 s cycle by up to 149 / 16, about 9.3 s, so badges wobble
        // out of step; the 0.001^cycle factor damps each wobble within about a second.
        var cycle = (Time.time+Mathf.Abs(GetInstanceID()%150)/16f) % 12f;
        var breathe = Mathf.Sin(Time.time * Mathf.PI);
        var bubble = Mathf.Sin(cycle * 6f*4f)*Mathf.Pow(0.001f, cycle);
        trans.localScale = Vector3.one*
             Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)) *
            (1f + BreatheIntensity * breathe) *
            (1f + BubbleIntensity * bubble);
        if (BubbleRotationIntensity > 0f)
        {
            var brIntensity = Mathf.Sin(cycle * 6f*4f)*Mathf.Pow(0.001f, cycle);
            trans.localRotation = initialRotation *
                Quaternion.AngleAxis(BubbleRotationIntensity * brIntensity,Vector3.forward);
        }
    }
}
