/*
 * At random intervals between MinDelay and MaxDelay, pushes a colour from a random point of the
 * gradient onto the ColourStack with the fade times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Lightning : MonoBehaviour
{
    public ColourStack Stack;
    public Gradient Colour;
    public float FadeIn = 0.05f;
    public float FadeOut = 0.2f;
    public float MinDelay = 5f, MaxDelay = 5f;
    private float nextInvokeTime;

    public float TimeUntilInvoke => (this.nextInvokeTime - Time.time);

    /// <summary>
    /// The first flash comes a full delay after enabling; with both defaults at 5, flashes come
    /// every 5 s.
    /// </summary>
    public void OnEnable()
    {
        QueueInvoke();
    }

    public void Update()
    {
        if (TimeUntilInvoke <= 0)
        {
            Stack.AddInstance(Colour.Evaluate(UnityEngine.Random.value), FadeIn, FadeOut);
            QueueInvoke();
        }
    }

    private void QueueInvoke()
    {
        nextInvokeTime = Time.time + UnityEngine.Random.Range(MinDelay, MaxDelay);
    }
}
