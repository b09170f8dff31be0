/*
 * Blends the cameras pushed onto a weighted summation stack into the single main camera each
 * frame, then layers timed offset and rotation modifications and shake on top. UpdateCamera drives
 * each frame: it applies the blend, decides which cameras render from the registered overlay and
 * opaque-UI sets, fits the main camera's viewport and field of view to the first active bounds,
 * and pitches the view to re-centre it. Overlay and opaque-UI registrations are sets. Clear
 * requests are a count that callers must balance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public CameraShake CameraShake;
    public Camera ClearCamera;
    public Camera MainCamera;
    public Camera UICamera;
    public Camera OverlayCamera;
    public UICameraBounds[] CameraBounds;
    /// <summary>
    /// Number of outstanding NotifyClearRequired(true) calls; the cameras change only when it
    /// crosses zero.
    /// </summary>
    private int clearRequiredCount;
    public Color RequiredClearColour = Color.black;
    /// <summary>
    /// 0 keeps the view aimed at the screen's vertical middle, 1 at the viewport's own centre;
    /// values between mix the two (see UpdateCamera).
    /// </summary>
    public float BoundsCorrectionFactor = 1;
    /// <summary>
    /// Easing speed toward the target centre; values above 100 snap to it in one frame.
    /// </summary>
    public float BoundsCorrectionRate = 10f;

    private List<Modification> modifications = new List<Modification>();
    private List<MonoBehaviour> overlays = new List<MonoBehaviour>();
    private List<MonoBehaviour> opaqueOverlays = new List<MonoBehaviour>();
    private List<MonoBehaviour> opaqueUIs = new List<MonoBehaviour>();

    public CameraSummationStack Summation = new CameraSummationStack();
    /// <summary>
    /// Smoothed vertical viewport centre, carried between frames by UpdateCamera.
    /// </summary>
    private float camCenterY = 0.5f;

    [Serializable]
    public struct CameraSummation
    {
        public Vector3 Position;
        public Vector3 Look;
        public Vector3 Up;
        public float FieldOfView;
        public Rect ViewportRect;
        public Color BackgroundColor;

        /// <summary>
        /// Adds camera to res scaled by amnt. The look point lies along the forward ray at height /
        /// |forward.y|, which for a downward camera is near height zero, so blending these points
        /// gives a steady aim. Example: height 10 looking 45° down gives 10 / 0.707 ≈ 14.1; the
        /// clamp to 0.3 caps a shallow camera at 33.3 units. Only Position picks up the camera's
        /// own shake.
        /// </summary>
        public static CameraSummation Aggregate(CameraSummation res, Camera camera, float amnt)
        {
            Vector3 pos = camera.transform.position;
            Vector3 dir = camera.transform.forward;
            Vector3 look = camera.transform.TransformPoint(Vector3.forward * pos.y / Mathf.Clamp(Mathf.Abs(dir.y), 0.3f, 1f));
            float fov = camera.fieldOfView;
            // The viewport is grown from an empty rect by amnt and then summed, rather than
            // weighted like the other fields.
            Rect viewport = RectEx.Lerp(new Rect(0f, 0f, 0f, 0f), camera.rect, amnt);

            var shake = camera.GetComponent<CameraShake>();
            if (shake != null)
            {
                pos += shake.GetShake(Time.time);
            }
            res.Position += pos * amnt;
            res.Look += look * amnt;
            res.Up += camera.transform.TransformDirection(Vector3.up) * amnt;
            res.FieldOfView += fov * amnt;
            res.ViewportRect = RectEx.Add(res.ViewportRect, viewport);
            res.BackgroundColor += camera.backgroundColor * amnt;
            return res;
        }

        /// <summary>
        /// BackgroundColor is summed but not applied here.
        /// </summary>
        public void Apply(Camera camera)
        {
            var tr = camera.transform;
            tr.position = Position;
            tr.LookAt(Look, Up);
            camera.fieldOfView = FieldOfView;
            camera.rect = ViewportRect;
        }
    }

    [Serializable]
    public class Modification
    {
        public float StartTime;
        public float DurationIn;
        public float DurationOut;
        public Vector3 Offset;
        public Quaternion Rotation;
    }

    /// <summary>
    /// A held modification: with no fade-in it is at full strength at once, and its endless
    /// fade-out keeps it until EndModification.
    /// </summary>
    public Modification BeginModification()
    {
        return BeginModification(Vector3.zero, Quaternion.identity, 0f, float.MaxValue);
    }

    public Modification BeginModification(Vector3 delta, Quaternion rotation, float durIn, float durOut)
    {
        Modification m = new Modification
        {
            Offset = delta,
            Rotation = rotation,
            DurationIn = durIn,
            DurationOut = durOut,
            StartTime = Time.time,
        };
        modifications.Add(m);
        return m;
    }

    /// <summary>
    /// Measures how far the fade-out has already got, swaps in the new duration and moves StartTime
    /// so the same fraction is reached now, so the fade continues instead of jumping. Example: a
    /// held modification sits at fraction 0, so with duration 0.5 it starts fading now and is gone
    /// 0.5 s later. The caller's reference is cleared so it can't be ended twice.
    /// </summary>
    public void EndModification(ref Modification modification, float duration = 0f)
    {
        float st = Mathf.Clamp01(((Time.time - modification.StartTime) - modification.DurationIn) / modification.DurationOut);
        modification.DurationOut = duration;
        modification.StartTime = Time.time - modification.DurationIn - st * modification.DurationOut;
        modification = null;
    }

    public bool HasOverlays
    {
        get { return overlays.Count > 0; }
    }
    /// <summary>
    /// The Contains check makes repeated calls harmless. Enabling switches the overlay camera on at
    /// once, but switching it off waits for UpdateCamera, which sets it from HasOverlays alone.
    /// </summary>
    public void NotifyOverlay(MonoBehaviour item, bool enabled)
    {
        if (overlays.Contains(item) != enabled)
        {
            if (enabled) { overlays.Add(item); }
            else { overlays.Remove(item); }
            if (enabled) { OverlayCamera.gameObject.SetActive(true); }
        }
    }

    public bool HasOpaqueOverlays
    {
        get { return opaqueOverlays.Count > 0; }
    }
    /// <summary>
    /// Opaque overlays also switch the overlay camera on, and while any is registered
    /// UpdateCameraEnableds disables both the main and UI cameras.
    /// </summary>
    public void NotifyOpaqueOverlay(MonoBehaviour item, bool enabled)
    {
        if (opaqueOverlays.Contains(item) != enabled)
        {
            if (enabled) { opaqueOverlays.Add(item); }
            else { opaqueOverlays.Remove(item); }
            if (enabled) { OverlayCamera.gameObject.SetActive(true); }
        }
    }

    public bool HasOpaqueUI
    {
        get { return opaqueUIs.Count > 0; }
    }
    /// <summary>
    /// Any registered opaque UI disables only the main camera.
    /// </summary>
    public void NotifyOpaqueUI(MonoBehaviour item, bool enabled)
    {
        if (opaqueUIs.Contains(item) != enabled)
        {
            if (enabled) { opaqueUIs.Add(item); }
            else { opaqueUIs.Remove(item); }
        }
    }

    /// <summary>
    /// Only the first active and enabled entry of CameraBounds counts; a rect with zero width or
    /// height also hides the main camera.
    /// </summary>
    public void UpdateCameraEnableds()
    {
        UICameraBounds camBounds = null;
        for (int i = 0; i < CameraBounds.Length; i++)
        {
            if (CameraBounds[i].isActiveAndEnabled)
            {
                camBounds = CameraBounds[i];
                break;
            }
        }
        bool cameraVisible = true;
        if (camBounds != null && camBounds.isActiveAndEnabled)
        {
            camBounds.UpdateBounds();
            var vp = camBounds.CurrentRect;
            cameraVisible = vp.width > 0f && vp.height > 0f;
        }
        MainCamera.enabled = opaqueUIs.Count == 0 && opaqueOverlays.Count == 0 && cameraVisible;
        UICamera.enabled = opaqueOverlays.Count == 0;
    }
    /// <summary>
    /// Fits the main camera to the first active bounds, or the full screen if there are none, and
    /// scales the field of view by current over full height so the scene keeps its on-screen size
    /// as the viewport shrinks. Example: a viewport half the full height halves the field of view.
    /// Because it multiplies, it must run once after Apply has reset the field of view.
    /// </summary>
    public void UpdateBounds()
    {
        UICameraBounds camBounds = null;
        for (int i = 0; i < CameraBounds.Length; i++)
        {
            if (CameraBounds[i].isActiveAndEnabled)
            {
                camBounds = CameraBounds[i];
                break;
            }
        }
        if (CameraBounds != null && MainCamera.isActiveAndEnabled)
        {
            Rect vp = new Rect(0f, 0f, 1f, 1f);
            Rect fullVp = new Rect(0f, 0f, 1f, 1f);
            if (camBounds != null)
            {
                fullVp = camBounds.FullRect;
                vp = camBounds.CurrentRect;
                fullVp = camBounds.FullRect;
            }
            // Keeps at least 8 pixels of height so the field of view is never scaled to zero.
            vp.height = Mathf.Max(vp.height, 8f / Screen.height);
            MainCamera.rect = vp;
            MainCamera.fieldOfView *= vp.height / fullVp.height;
        }
    }

    /// <summary>
    /// Calls must pair true with false. On the first request the main camera starts clearing to the
    /// clear camera's colour, which is parked in the main camera while the clear camera shows
    /// RequiredClearColour. The last release copies that colour back.
    /// </summary>
    public void NotifyClearRequired(bool enable)
    {
        bool wasClearRequired = clearRequiredCount > 0;
        clearRequiredCount += enable ? 1 : -1;
        bool clearRequired = clearRequiredCount > 0;
        if (clearRequired && !wasClearRequired)
        {
            MainCamera.clearFlags = CameraClearFlags.SolidColor;
            MainCamera.backgroundColor = ClearCamera.backgroundColor;
            ClearCamera.backgroundColor = RequiredClearColour;
        }
        if (!clearRequired && wasClearRequired)
        {
            ClearCamera.backgroundColor = MainCamera.backgroundColor;
            MainCamera.clearFlags = CameraClearFlags.Nothing;
        }
    }
    public void PushCamera(Camera camera, float delay = 0f, float duration = 0.5f)
    {
        // On a level's very first frame, when timeSinceLevelLoad is exactly zero, the stack gets a
        // delay of -10 whatever was asked.
        if(Time.timeSinceLevelLoad == 0f)
        {
            delay = -10f;
        }
        Summation.Add(camera, delay, duration);
    }
    public void PopCamera(Camera camera, float delay = 0f, float duration = -1)
    {
        Summation.Remove(camera, delay, duration);
    }
    /// <summary>
    /// The first entry of the summation stack; UpdateCamera copies its culling mask to the main
    /// camera.
    /// </summary>
    public Camera GetFirstCamera()
    {
        return Summation.Items[0].Value;
    }
    /// <summary>
    /// The blend is applied and modified first. Camera enabling and bounds then read that result,
    /// and the re-centring pitch is added last so nothing overwrites it. Nothing moves while the
    /// blended viewport has no width, which happens when no camera carries weight.
    /// </summary>
    public void UpdateCamera()
    {
        var wt = Summation.GetValue();
        // Keeps frames coming while the stack is still blending between cameras.
        if(Summation.GetIsInterpolating())
        {
            Scene.Instance.TimeQuality.RequireFrame();
        }
        if (wt.ViewportRect.width > 0f)
        {
            Camera camera = MainCamera;
            wt.Apply(camera);

            var offset = Vector3.zero;
            var rotation = Quaternion.identity;
            for (int i = 0; i < modifications.Count; i++)
            {
                var mod = modifications[i];
                var st = Time.time - mod.StartTime;
                // Expired modifications are dropped; i-- revisits the slot the next entry shifts
                // into.
                if (st > mod.DurationIn + mod.DurationOut)
                {
                    modifications.RemoveAt(i--);
                    continue;
                }
                float amount = 1f;
                // Each fade applies only when its duration is finite, so a held modification skips
                // the fade-out term; the product is then eased with a power of 2.
                if (mod.DurationIn < float.MaxValue) amount *= Mathf2.Unlerp(0f, mod.DurationIn, st);
                if (mod.DurationOut < float.MaxValue) amount *= Mathf2.Unlerp(mod.DurationOut, 0f, st - mod.DurationIn);
                amount = Easing.PowerInOut(0f, 1f, 2f, amount);
                offset += mod.Offset * amount;
                // Rotations are composed in list order, each scaled from identity by its own
                // amount.
                rotation *= Quaternion.Lerp(Quaternion.identity, mod.Rotation, amount);
            }
            camera.transform.position += offset;
            camera.transform.rotation = rotation * camera.transform.rotation;

            // This shake comes on top of any per-camera shake already blended in by Aggregate.
            camera.transform.position += CameraShake.GetShake(Time.time);
        }

        UpdateCameraEnableds();
        // The bounds scale the field of view that Apply set, so they wait for a blended camera.
        if (wt.ViewportRect.width > 0f)
            UpdateBounds();

        if (wt.ViewportRect.width > 0f && MainCamera.isActiveAndEnabled)
        {
            var camera = MainCamera;
            // camCenterY trails this target. The camera is then pitched by the angle that moves
            // the image from the viewport centre to camCenterY: asin(offset in viewport heights ×
            // field of view in radians), in degrees. Example: factor 0, a viewport centred at 0.25
            // with height 0.5 and a 60° field of view give offset 0.5 and asin(0.524) ≈ 31.6° once
            // settled.
            float targetCenterY = Mathf.Lerp(0.5f, camera.rect.center.y, BoundsCorrectionFactor);
            if(BoundsCorrectionRate > 100f)
            {
                camCenterY = targetCenterY;
            }
            else
            {
                camCenterY = Easing.PowerOut(camCenterY, targetCenterY, 1f, Mathf.Clamp01(Time.deltaTime * BoundsCorrectionRate));
            }
            float centreOffset = (camCenterY - camera.rect.center.y) / camera.rect.height;
            float pitch = Mathf.Asin(centreOffset * camera.fieldOfView * ((float)Math.PI / 180f)) * 57.29578f;
            camera.transform.rotation = camera.transform.rotation * Quaternion.AngleAxis(pitch, Vector3.right);

            // The main camera renders the layers of the first stacked camera.
            var sky = GetFirstCamera();
            if (sky != null)
            {
                camera.cullingMask = sky.cullingMask;
            }
        }

        OverlayCamera.gameObject.SetActive(HasOverlays);
    }

    public void Shake(float intensity, float duration)
    {
        Shake(intensity, duration, Vector3.zero);
    }
    public void Shake(float intensity, float duration, Vector3 swing)
    {
        if (CameraShake != null)
        {
            CameraShake.Shake(intensity, duration, swing);
        }
    }

    /// <summary>
    /// Projects a point seen by the UI camera to the screen, then takes the main camera's ray
    /// through that pixel at the given depth to get a world position.
    /// </summary>
    public Vector3 UIToMain(Vector3 uipos, float depth = 10f)
    {
        var pos = UICamera.WorldToScreenPoint(uipos);
        var dir = MainCamera.ScreenPointToRay(pos);
        return dir.AtDistance(depth);
    }

    /// <summary>
    /// Entries are combined with CameraSummation.Aggregate; the second argument eases a 0..1 value
    /// with a power-3 in-out curve.
    /// </summary>
    public class CameraSummationStack : SummationStack<Camera, CameraSummation>
    {
        public CameraSummationStack()
            : base(CameraSummation.Aggregate, l => Easing.PowerInOut(0, 1, 3, l))
        { }
    }
}
