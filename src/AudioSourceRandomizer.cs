/*
 * Plays one of several child audio sources in turn, with an optional cooldown and a pitch that is
 * either randomised or stepped up on quick repeats. An extension class adds play calls that accept
 * a null target.
 */
using System.Collections;
using UnityEngine;

public class AudioSourceRandomizer : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from this object and its children.
    /// </summary>
    [HideInInspector]
    public AudioSource[] Sources;

    /// <summary>
    /// A play fewer than this many seconds after the last one is dropped; the default -1 never
    /// blocks.
    /// </summary>
    public float Cooldown = -1;

    private float lastPlayTime;

    public float TimeSinceLastPlay => Time.time - lastPlayTime;

    /// <summary>
    /// When PitchUpAmount is nonzero, a play within PitchUpMaxDelay seconds of the last one raises
    /// the pitch by PitchUpAmount.
    /// </summary>
    public float PitchUpMaxDelay;
    public float PitchUpAmount;

    public float PitchFrom = 1;
    public float PitchTo = 1;

    public void Awake()
    {
        Sources = GetComponentsInChildren<AudioSource>();
    }

    private int lastPlayId = 0;

    public void Play()
    {
        Play(Vector3.zero, 0);
    }

    public void Play(Vector3 pos, float pitchShift = 0)
    {
        if (TimeSinceLastPlay <= Cooldown)
        {
            return;
        }

        if (Sources.Length == 0)
        {
            return;
        }

        AudioSource source = null;
        int prev = lastPlayId;
        // Round robin with a pre-incremented counter: with three sources the first play uses index
        // 1, then 2, then 0.
        source = Sources[++lastPlayId % Sources.Length];

        // Builds on the previous source's pitch, so an amount of 0.1 starting from 1.0 gives 1.1,
        // 1.2 and so on, capped at 1.6.
        if (PitchUpAmount != 0 && TimeSinceLastPlay < PitchUpMaxDelay)
        {
            var lastSource = Sources[prev % Sources.Length];
            source.pitch = Mathf.Clamp(lastSource.pitch + PitchUpAmount, 0.0F, 1.6f);
        }
        else
        {
            if (PitchFrom != PitchTo)
            {
                source.pitch = Random.Range(PitchFrom, PitchTo) + pitchShift;
            }
            else
            {
                // With a fixed pitch, the pitch is reset only when pitch-up is in use, so a raised
                // pitch drops back; otherwise pitchShift is ignored and the source keeps its
                // pitch.
                if (PitchUpAmount != 0)
                {
                    source.pitch = PitchFrom + pitchShift;
                }
            }
        }

        source.Play();
        lastPlayTime = Time.time;
    }

    public void PlayDelayed(float delay)
    {
        if (delay > 0)
        {
            StartCoroutine(_PlayDelayed(delay));
        }
        else
        {
            Play();
        }
    }

    private IEnumerator _PlayDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        Play();
    }
}

public static class AudioSourceRandomizerExt
{
    /// <summary>
    /// The != check uses Unity's object equality, so a destroyed component is skipped too.
    /// </summary>
    public static void PlayOrNull(this AudioSourceRandomizer item)
    {
        if (item != null)
        {
            item.Play();
        }
    }

    public static void PlayOrNull(this AudioSourceRandomizer item, Vector3 pos, float pitchShift = 0)
    {
        if (item != null)
        {
            item.Play(pos, pitchShift);
        }
    }
}
