/*
 * Toggles the gate's lights, puddle and pulse object groups; an int argument turns a group on when
 * nonzero.
 */
using UnityEngine;

public class FargateAnim : MonoBehaviour
{
    public GameObject[] Lights;
    public GameObject[] GatePuddle;
    public GameObject[] GatePulse;

    public void EnableLight(int lid)
    {
        Lights[lid].SetActive(true);
    }

    public void EnableGate(int enable)
    {
        for (int i = 0; i < GatePuddle.Length; i++)
        {
            GatePuddle[i].SetActive(enable != 0);
        }
    }

    public void EnablePulse(int enable)
    {
        for (int i = 0; i < GatePulse.Length; i++)
        {
            GatePulse[i].SetActive(enable != 0);
        }
    }

    /// <summary>
    /// Full open state: every light on, puddle on, pulse off.
    /// </summary>
    public void EnableAll()
    {
        for (int i = 0; i < Lights.Length; i++)
        {
            EnableLight(i);
        }

        EnableGate(1);
        EnablePulse(0);
    }
}
