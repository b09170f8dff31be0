/*
 * Plays the reveal for a collected upgrade. Initialise fills the overlay text, detaches the
 * visuals into the world and activates this object. Update then triggers sounds on the overlay's
 * clock, moves the visuals from their main-camera screen spot into the overlay pivot, animates
 * them in, shrinks them out and destroys them when the overlay ends.
 */
using UnityEngine;
using TMPro;

public class Sequence_Collect : MonoBehaviour
{
    public Overlay_Reveal RevealOverlay;

    Upgrade upgrade;
    Transform visuals;

    const float Sound1 = 0f, Sound2 = 0.75f, Sound3 = 0.9f;

    public void Initialise(Upgrade _upgrade, Transform _visuals) {
        upgrade = _upgrade;
        visuals = _visuals;

        RevealOverlay.Initialise(1, 4);
        RevealOverlay.TXT_Stats.text = _upgrade.Description;

        visuals.SetParent(Scene.Instance.Game.WorldManager.World.transform, true);
        gameObject.SetActive(true);

        Scene.Instance.TimeQuality.Require(5, 0);
    }

    float GetSLerpIn(float time) {
        return Easing.PowerInOut(0, 1, 4, RevealOverlay.GetActivationIn(time));
    }
    float GetSLerpOut(float time) {
        return Easing.PowerIn(0, 1, 2, 1 - RevealOverlay.GetActivationOut(time));
    }

    public void Update() {
        // After the first second, a click cuts the remaining time to half a second, unless half a
        // second or less is left.
        if(RevealOverlay.TimeUntilEnd > 0.5f && RevealOverlay.TimeSinceBegin > 1 && Input.GetMouseButtonDown(0)) {
            RevealOverlay.ForceSetEnd(0.5f);
        }

        // A sound fires when its mark lies between the previous frame's time and this one. The
        // extra 0.001 lowers t0, so if TimeSinceBegin equals deltaTime, t0 is -0.001 and the mark
        // at 0 still fires.
        float t0 = RevealOverlay.TimeSinceBegin - Time.deltaTime - 0.001f, t1 = RevealOverlay.TimeSinceBegin;
        if(t0 <= Sound1 && t1 > Sound1) {
            Scene.Instance.AudioManager.BeginSilence(2.5f, 0.5f, 1f);
            Scene.Instance.AudioManager.GrapeStart.PlayOrNull();
        }
        
        if(t0 <= Sound2 && t1 > Sound2) {
            Scene.Instance.AudioManager.GrapeSting.PlayOrNull();
        }

        if(t0 <= Sound3 && t1 > Sound3) {
            Scene.Instance.AudioManager.PlanetComplete.PlayOrNull();
        }

        if(visuals != null) {
            bool parentHasBeenSet = visuals.parent == RevealOverlay.Pivot;
            if(!parentHasBeenSet && RevealOverlay.TimeSinceBegin > 0) {
                // Camera adjustments
                var cm = Scene.Instance.CameraManager;
                // Projecting the position, and a point one camera-up unit above it, into the
                // overlay camera measures one world unit on screen. That sets the scale, so the
                // visuals keep their apparent size and place when reparented.
                var screenPos0 = cm.MainCamera.WorldToScreenPoint(visuals.transform.position);
                var overlayPosition0 = cm.OverlayCamera.ScreenToWorldPoint(screenPos0);
                var screenPos1 = cm.MainCamera.WorldToScreenPoint(visuals.transform.position + cm.MainCamera.transform.up);
                var overlayPosition1 = cm.OverlayCamera.ScreenToWorldPoint(screenPos1);

                visuals.SetParent(RevealOverlay.Pivot, true);
                visuals.SetLayer(RevealOverlay.Pivot.gameObject.layer);
                visuals.transform.position = overlayPosition0;
                visuals.transform.localScale = Vector3.one * (overlayPosition1 - overlayPosition0).magnitude / visuals.parent.localScale.x;
                visuals.transform.rotation = cm.OverlayCamera.transform.rotation * Quaternion.Inverse(
                    cm.MainCamera.transform.rotation) * visuals.transform.rotation;
                parentHasBeenSet = true;
            }
            if(parentHasBeenSet) {
                float t = RevealOverlay.TimeSinceBegin - RevealOverlay.InDuration;
                float modT = Mathf.Max(0, RevealOverlay.TimeSinceBegin - 0.8f - 0.1f) * 5;
                var lerp = Easing.StatefulPowerIn(RevealOverlay.TimeSinceBegin, Time.deltaTime, RevealOverlay.InDuration, 3);
                // Swing is an offset: last frame's value is removed before the eased lerp toward
                // the pivot centre, and this frame's is added afterwards.
                visuals.transform.localPosition -= GetSwing(RevealOverlay.TimeSinceBegin - Time.deltaTime, RevealOverlay.InDuration);
                visuals.transform.localPosition = Vector3.Lerp(visuals.transform.localPosition, Vector3.zero, lerp);
                visuals.transform.localPosition += GetSwing(RevealOverlay.TimeSinceBegin, RevealOverlay.InDuration);
                
                // After InDuration, a 20% scale wobble at sin(50t) decays by 0.001^t, shrinking to
                // a thousandth one second in.
                visuals.transform.localScale = Vector3.Lerp(visuals.transform.localScale, Vector3.one, lerp) *
                    (t >= 0 ? 1 + 0.2f * Mathf.Sin(t * 50) * Mathf.Pow(0.001f, t) : 1);

                // modT grows five units per second from 0.9 s. The angle rises quadratically up to
                // modT 1, then linearly, both giving 0.5 there. The double sine keeps the tilt
                // within ±30 degrees.
                float ang = modT < 1 ? modT * modT / 2 : modT - 0.5f;
                ang = Mathf.Sin(Mathf.Sin(ang) * 3.14f / 2);
                ang *= -30;
                visuals.transform.localRotation = Quaternion.Lerp(visuals.transform.localRotation, Quaternion.identity, lerp) *
                    Quaternion.AngleAxis(ang, Vector3.forward + Vector3.down * 0.5f);

                // Shrinks to zero as the remaining time falls from 1.5 s to 0.5 s; InverseLerp
                // clamps outside that range.
                var lerpExit = Easing.PowerIn(0, 1, 3, Mathf.InverseLerp(1.5f, 0.5f, RevealOverlay.TimeUntilEnd));
                visuals.transform.localScale = Vector3.Lerp(visuals.transform.localScale, Vector3.zero, lerpExit);
            }
            if(RevealOverlay.TimeUntilEnd <= 0) {
                Destroy(visuals.gameObject);
                visuals = null;
                gameObject.SetActive(false);
            }
        }
    }

    Vector3 GetSwing(float time, float duration) {
        var timeN = Mathf.Clamp01(time / duration);
        // An upward arc peaking at 0.5 at half time, plus one full sideways sine cycle of
        // amplitude 0.2.
        return Vector3.up * timeN * (1 - timeN) * 2 + Vector3.right * Mathf.Sin(timeN * 3.14f * 2) * 0.2f;
    }
}
