/*
 * Spawns visual tokens for a collected resource on the UI camera's layer and, in LateUpdate, flies
 * each one toward the first active ResourcePivots entry, then pulses that pivot, plays a sound and
 * destroys the token once its end time passes. AddInstances splits one modifier into a log-scaled
 * number of tokens along a path, while AddInstance times each token and writes its end time back
 * into the modifier so later tokens for it are timed after it. A Scene.Busy handle is held from
 * the first token added until the list empties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI = UnityEngine.UI;

public class ResourceZoomer : MonoBehaviour {
    public Transform VisualsPrefab;
    public Color PulseColour = Color.white;
    public float PulseOut = 0.2f;
    public bool DoBounce;
    public Vector3 SwingIn;
    public Vector3 SwingOut;
    public ColourStack[] ResourcePivots;
    public ColourStack[] ResourceConveyors;
    public float PulseIn;
    public AudioSourceRandomizer CollectSound;
    List<Instance> instances = new List<Instance>();
    /// <summary>
    /// Created when the list goes from empty to one token, and disposed in LateUpdate when it is
    /// empty again.
    /// </summary>
    Scene.Busy busy;

    /// <summary>
    /// Returns the first entry whose GameObject is active in the hierarchy, or null if none is, so
    /// only one pivot or conveyor is used at a time.
    /// </summary>
    static ColourStack GetItem(ColourStack[] items) {
        for(int i = 0; i < items.Length; i++) {
            if(items[i].gameObject.activeInHierarchy) {
                return items[i];
            }
        }
        return null;
    }

    public void AddInstances(Vector3 position, ResourceItem.Modifier modifier) {
        AddInstances(position, position, 0f, modifier, Vector3.zero, new Vector3(1.5f, 1.5f, 0f), 0f);
    }

    public void AddInstances(Vector3 p0, Vector3 p1, float duration, ResourceItem.Modifier modifier, Vector3 swing, Vector3 spread, float spawnRadius = 0f) {
        // The count grows logarithmically past two: Amount 10 gives log(8)/log(1.5) ≈ 5.1,
        // truncated to 5, plus 2 = 7 tokens, and Amount 3 gives 2. An Amount of zero or less
        // spawns nothing.
        var count = Mathf.CeilToInt(modifier.Amount);
        if(count > 2) count = (int)(Mathf.Log(count - 2) / Mathf.Log(1.5f)) + 2;
        for(int i = 0; i < count; i++) {
            // With exponent 1, t is just i/count, so tokens sit evenly from p0 toward p1 without
            // reaching p1. d uses a square root, so later delays step wider: i/count = 0.75 gives
            // d = 0.5.
            float t = (1f - Mathf.Pow(1f - i / (float)(count - 0), 1f));
            float d = (1f - Mathf.Pow(1f - i / (float)(count - 0), 0.5f));
            var visuals = UnityExt.Instantiate(VisualsPrefab, transform, true, false);
            visuals.transform.position = Vector3.Lerp(p0, p1, t) + UnityEngine.Random.insideUnitSphere * spawnRadius;
            // The shared flag drops AddInstance's 0.1 s per-token stagger. By the time the next
            // two lines run, AddInstance has already moved modifier.StartTime to this token's end
            // time.
            var inst = AddInstance(visuals, modifier, true);
            inst.Swing = Vector3.Scale(UnityEngine.Random.insideUnitSphere, spread) + Vector3.back + swing;
            inst.StartTime = Mathf.Max(Time.time + duration * d, modifier.StartTime - 1f);
            // End times are spread over modifier.Duration by i/(count-1), measured from the
            // modifier's start time as it stands on this iteration.
            inst.EndTime = modifier.StartTime + (count > 1 ? modifier.Duration * i / Mathf.Max(1, count - 1) : 0f);
        }
    }

    [Serializable]
    public class Instance {
        public ResourceItem.Modifier Modifier;
        public float StartTime;
        public float EndTime;
        public float BounceDuration;
        public Vector3 BounceOffset;
        public Transform Visuals;
        public Vector3 Swing;
    }

    public Instance AddInstance(Vector3 pos) {
        var visuals = UnityExt.Instantiate(VisualsPrefab, transform, true, false);
        visuals.transform.position = pos;
        return AddInstance(visuals, null);
    }

    public Instance AddInstance(Transform visuals, ResourceItem.Modifier modifier, bool sharedModifier = false) {
        var camera = Scene.Instance.CameraManager.MainCamera;
        var uiCamera = Scene.Instance.CameraManager.UICamera;

        visuals.gameObject.SetActive(false);
        visuals.SetLayer(uiCamera.gameObject.layer);
        visuals.SetParent(transform);
        visuals.gameObject.SetActive(true);

        float d = sharedModifier ? 0 : 0.1f;
        // Each token already in flight adds d to both the bounce and the flight time. With
        // DoBounce and two existing unshared tokens: bounce = 0.5 + 0.2 = 0.7 and duration = 0.7 +
        // 0.8 + 0.2 = 1.7 s.
        float bounceDuration = DoBounce ? 0.5f + instances.Count * d : 0;
        float duration = bounceDuration + 0.8f + instances.Count * d, startTime;
        // A modifier start time under 1000000 is treated as an arrival target: the token starts
        // early enough to end at it, but never before now. A null modifier or a larger value
        // starts immediately.
        if(modifier == null) startTime = Time.time;
        else if(modifier.StartTime < 1000000) startTime = Mathf.Max(Time.time, modifier.StartTime - duration);
        else startTime = Time.time;

        var visualsInstance = new Instance {
            Modifier = modifier,
            StartTime = startTime,
            EndTime = startTime + duration,
            BounceDuration = bounceDuration,
            BounceOffset = DoBounce ? UnityEngine.Random.insideUnitSphere.XZ().Y(0) : Vector3.zero,
            Visuals = visuals,
            Swing = Vector3.zero
        };
        // Writing the end time back chains tokens, so the next one for this modifier is timed from
        // where this one finishes.
        if(modifier != null) modifier.StartTime = visualsInstance.EndTime;
        if(instances.Count == 0) busy = new Scene.Busy(Scene.BusyId_Zoomer);
        instances.Add(visualsInstance);
        // Tokens scheduled for later stay hidden, and LateUpdate activates and positions them when
        // their start time arrives.
        if(Time.time < visualsInstance.StartTime) visuals.gameObject.SetActive(false);
        else InitialisePosition(visuals);

        var conveyor = GetItem(ResourceConveyors);
        if(conveyor != null) {
            var time = visualsInstance.EndTime - 0.05f;
            var conveyorDuration = time - Time.time;
            var instance = conveyor.AddInstance(Color.white, 0.2f, 2f, conveyorDuration);
            instance.Duration += 1.5f;
        }

        return visualsInstance;
    }

    void InitialisePosition(Transform visuals) {
        var camera = Scene.Instance.CameraManager.MainCamera;
        var uiCamera = Scene.Instance.CameraManager.UICamera;
        CameraExt.Transform(camera, visuals, uiCamera);
    }

    public void LateUpdate() {
        float lastTime = Time.time - Time.deltaTime;
        float currentTime = Time.time;
        var returnTo = GetItem(ResourcePivots);
        for(int i = 0; i < instances.Count; i++) {
            var assetInstance = instances[i];
            if(Time.time < assetInstance.StartTime) continue;
            else if(!assetInstance.Visuals.gameObject.activeSelf) {
                assetInstance.Visuals.gameObject.SetActive(true);
                InitialisePosition(assetInstance.Visuals);
            }
            if(Time.time > assetInstance.EndTime) {
                if(assetInstance.Modifier != null) {
                    // Pulls the modifier start time back to now if it was later, so tokens added
                    // afterwards are not timed past this arrival.
                    assetInstance.Modifier.StartTime = Mathf.Min(assetInstance.Modifier.StartTime, Time.time);
                }
                GameObject.Destroy(assetInstance.Visuals.gameObject);
                instances.RemoveAt(i--);

                if(returnTo != null) returnTo.AddInstance(PulseColour, PulseIn, PulseOut, 0f);
                if(instances.Count == 0) busy.Dispose();
                if(CollectSound != null) CollectSound.PlayOrNull();
                else Scene.Instance.AudioManager.ResourceCollect.PlayOrNull();
            } else {
                // Flight toward the pivot starts only after the bounce phase. Swing and bounce are
                // offsets: each frame removes last frame's value and adds the current one, so they
                // never pile up while the base position is lerped.
                float t0 = assetInstance.StartTime + assetInstance.BounceDuration;
                float duration = assetInstance.EndTime - t0;
                var lastSwing = GetSwingAt((lastTime - t0) / duration, assetInstance);
                assetInstance.Visuals.position -= lastSwing;
                float d = Easing.StatefulPowerIn(Time.time - t0, Time.deltaTime, duration, 5);
                if(d > 0 && returnTo != null) {
                    var v = returnTo.transform.position;
                    assetInstance.Visuals.position = Vector3.Lerp(assetInstance.Visuals.position, v, d);
                }
                if(assetInstance.BounceDuration > 0f) {
                    var lastBounce = GetBounceAt((lastTime - assetInstance.StartTime) / assetInstance.BounceDuration);
                    assetInstance.Visuals.position -= lastBounce;
                    if(d <= 0) {
                        var lastBounceX = GetBounceXAt((lastTime - assetInstance.StartTime) / assetInstance.BounceDuration, assetInstance);
                        assetInstance.Visuals.position -= lastBounceX;
                        var currentBounceX = GetBounceXAt((currentTime - assetInstance.StartTime) / assetInstance.BounceDuration, assetInstance);
                        assetInstance.Visuals.position += currentBounceX;
                    }
                    var currentBounce = GetBounceAt((currentTime - assetInstance.StartTime) / assetInstance.BounceDuration);
                    assetInstance.Visuals.position += currentBounce;
                }
                var currentSwing = GetSwingAt((currentTime - t0) / duration, assetInstance);
                assetInstance.Visuals.position += currentSwing;
            }
        }
    }
    /// <summary>
    /// Every term is zero at timeN 0 and 1. The SwingIn term peaks near 0.74 at one third, the
    /// per-token Swing term reaches exactly 1 at one half, and SwingOut peaks near 0.74 at two
    /// thirds.
    /// </summary>
    public Vector3 GetSwingAt(float timeN, Instance instance) {
        timeN = Mathf.Clamp01(timeN);
        return SwingIn * (timeN * (1 - timeN) * (1 - timeN) / 0.2f)
            + instance.Swing * (timeN * (1 - timeN) / 0.25f)
            + SwingOut * (timeN * timeN * (1 - timeN) / 0.2f)
            + Vector3.zero;
    }
    Vector3 GetBounceXAt(float timeN, Instance instance) {
        return instance.BounceOffset * Easing.PowerOut(0, 1, 2, timeN);
    }
    /// <summary>
    /// timeN is mapped from 0–1 onto -4/11 through 1 before Easing.Bounce, and Mathf.Lerp clamps
    /// timeN outside 0–1.
    /// </summary>
    Vector3 GetBounceAt(float timeN) {
        return Vector3.up * Easing.Bounce(1f, 0f, Mathf.Lerp(-4 / 11f, 1, timeN));
    }
}
