/*
 * Moves a tutorial hand sprite to point at UI elements or world objects. DoPressAnim, DoDragAnim
 * and Stop are chainable: they set Targets and Action and restart the timer. Update then works out
 * a screen position from the targets each frame and converts it back to world space through the
 * parent canvas camera. When the hand is already visible, a new action first spends up to 0.3 s
 * fading and sliding away before the new animation starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandPointer : MonoBehaviour {
    public enum Actions
    {
        Press,
        Drag,
        Stop
    }

    /// <summary>
    /// Set in Awake; SetAction reads its alpha, so Awake must run before any action call.
    /// </summary>
    UnityEngine.UI.Image handSprite;

    public Transform Hand { get { return transform; } }
    public Actions Action = Actions.Stop;
    public Component[] Targets;
    public float StartTime;
    Quaternion desiredRotation = Quaternion.identity;
    
    Vector3 fromPosition;

    public void Awake()
    {
        handSprite = Hand.GetComponentInChildren<UnityEngine.UI.Image>();
        if (handSprite != null)
            handSprite.color = handSprite.color.SetA(0);
    }

    public HandPointer SetRotation(float rot)
    {
        desiredRotation = Quaternion.AngleAxis(rot, Vector3.forward);
        return this;
    }
    public HandPointer DoPressAnim(params Component[] items)
    {
        Targets = items;
        return SetAction(Actions.Press);
    }
    public HandPointer DoDragAnim(params Component[] items)
    {
        Targets = items;
        return SetAction(Actions.Drag);
    }
    public HandPointer Stop()
    {
        Targets = null;
        return SetAction(Actions.Stop);
    }
    HandPointer SetAction(Actions action)
    {
        SetRotation(0);
        // A visible hand delays the start by up to 0.3 s, and Update uses the negative time for a
        // fade-out.
        StartTime = Time.time + handSprite.color.a * 0.3f;
        // Vector3.zero means no start point, so a hand that was stopped and invisible skips the
        // glide from its old spot.
        fromPosition = (Action == Actions.Stop && handSprite.color.a <= 0f) ? Vector3.zero : Hand.position;
        Action = action;
        return this;
    }

    private static Vector3[] _corners = new Vector3[4];

    /// <summary>
    /// Returns a screen-space point, or zero when the target or camera is missing. Update treats
    /// zero as a signal to keep the current position.
    /// </summary>
    Vector3 GetTargetPosition(Component cmp)
    {
        if (cmp == null)
            return Vector3.zero;

        if (cmp.transform is RectTransform) {
            var trans = (RectTransform)cmp.transform;
            var can = cmp.GetComponentInParent<Canvas>();
            trans.GetWorldCorners(_corners);

            var pos = Vector3.zero;
            // The average of the four world corners gives the rect's centre.
            for (int i = 0; i < _corners.Length; i++) {
                pos += _corners[i];
            }
            return can.worldCamera.WorldToScreenPoint(pos / 4f);
        }

        Vector3 worldPos = cmp.transform.position;
        if (cmp is MapEntity)
            worldPos += Vector3.up * 0.2f;
        else
            worldPos += cmp.transform.forward * -0.1f;

        Camera cam = Camera.main;
        if (cam == null)
            return Vector3.zero;

        return cam.WorldToScreenPoint(worldPos);
    }
    Vector3 GetPosition(int index, float lerp)
    {
        // Index+1 is read only when lerp > 0, so callers must keep it in range when blending.
        var one = GetTargetPosition(Targets[index]);
        if (lerp > 0)
       
            one = Vector3.Lerp(one, GetTargetPosition(Targets[index + 1]), lerp);
        return one;
    }

	public void Update()
    {
        float timeSince = Time.time - StartTime;
        float t = Mathf.Max(timeSince, 0);
        float alpha = Mathf.Clamp01(t * 2);
        Vector2 worldPos = Vector2.zero;
        Vector2 posOff = Vector3.zero;
        float zoom = 0;

        switch (Action)
        {
            case Actions.Press:
                // Each press cycle lasts 2 s, or 2.5 s when there are several targets. For
                // example, t = 6 with two targets gives cycle 2, offsetTime 1 and target 0.
                float fingerTotalTime = 2 + (Targets.Length > 1 ? 0.5f : 0f);
                int currIndex = Mathf.FloorToInt(t / fingerTotalTime);
                float offsetTime = t - currIndex * fingerTotalTime;

                worldPos = GetPosition(currIndex % Targets.Length, 0);
                // The clamped value x rises from 0 to 1 within ±1/3 s of mid-cycle, and zoom =
                // 1-|cos(2πx)| gives two taps.
                zoom = Mathf.Lerp(1, 0, Mathf.Abs(Mathf.Cos(Mathf.Clamp01((offsetTime - fingerTotalTime / 2) * 1.5f + 0.5f) * 3.14f * 4 / 2)));
                posOff.y = Mathf.Lerp(10, 0, zoom);
                if (Targets.Length > 1)
                    alpha *= Mathf.Clamp01((fingerTotalTime / 2 - Mathf.Abs(offsetTime - fingerTotalTime / 2)) / 0.2f);
                break;
            case Actions.Drag:
                // The cycle is one second per segment plus 0.8 s. With three targets it lasts 2.8
                // s: the hand holds on the first target for 0.5 s, moves along two segments, then
                // rests on the last.
                float tt = Targets.Length - 1 + 0.8f;
                float tOff = t % tt;
                float tracksIndex = (tOff - 0.5f) / 1;
                int currTrackIndex = Mathf.Clamp(Mathf.FloorToInt(tracksIndex), 0, Targets.Length - 2);
                float lerp = Mathf.Clamp01(tracksIndex - currTrackIndex);


                worldPos = GetPosition(currTrackIndex, Easing.PowerInOut(0,1, 3, lerp));
                zoom = Easing.PowerOut(0, 1, 2, Mathf.Clamp01((tt / 2 - Mathf.Abs(tOff - tt / 2)) / 0.4f));
                posOff.y = Mathf.Lerp(10, 0, zoom);
                // The eased value is remapped to -0.3..0.7; the scale is 1/(1+zoom*0.5).
                zoom = Mathf.Lerp(-0.3f, 0.7f, zoom);
                alpha *= Mathf.Clamp01((tt / 2 - Mathf.Abs(tOff - tt / 2)) / 0.2f);
                break;
            case Actions.Stop:
                alpha = 0;
                break;
        }

        // World targets need the main camera, so the hand hides when that camera is absent or
        // inactive.
        if (Targets != null && Targets.Length > 0 && Targets[0] is MapEntity)
        {
            Camera cam = Camera.main;
            if (cam == null || !cam.isActiveAndEnabled)
                alpha = 0;
        }

        var can = Hand.GetComponentInParent<Canvas>();
        var worldCam = can.worldCamera;

        // Casts the screen point through the canvas camera and places the hand 10 units along that
        // ray.
        Vector3 desiredPos = worldPos == Vector2.zero ? Hand.position : worldCam.ScreenPointToRay(worldPos).ProjectTo(Vector3.forward, 10);
        Transform visualRoot = Hand.transform.GetChild(0);

        if (t >= 0)
        {
            Vector3 off = (Hand.position - desiredPos).normalized *0.5f;
            // Starts the hand 0.5 units back toward where it was and eases that offset away over
            // the first 0.5 s.
            desiredPos += off * Easing.PowerOut(1, 0, 2, Mathf2.Unlerp(0, 0.5f, timeSince));
            visualRoot.localRotation = desiredRotation;
            visualRoot.localPosition = posOff.Z(visualRoot.localPosition.z);
            visualRoot.localScale = Vector3.one / (1 + zoom * 0.5f);
        }
        else
        {
            // t2 goes from 0 to 1 as timeSince goes from -0.3 to 0, so alpha fades from 1 to 0
            // during the delay.
            float t2 = 1 + timeSince / 0.3f;
            alpha = Mathf.Lerp(1, 0, t2);
            if (fromPosition != Vector3.zero)
            {
                float lerp3 = Easing.PowerIn(0, 1, 2, t2);

                Vector3 off = (desiredPos - fromPosition).normalized * 0.5f;
                desiredPos = fromPosition + off * lerp3;
            }
            float lerp2 = Easing.StatefulPowerInOut(t2, Time.deltaTime/0.3f, 1f, 2f);


            visualRoot.localScale = Vector3.Lerp(visualRoot.localScale, Vector3.one, lerp2);
            visualRoot.localPosition = Vector3.Lerp(visualRoot.localPosition, Vector3.one, lerp2);
        }
        if (handSprite != null)
        {
            var col = handSprite.color;
            col.a = alpha;
            handSprite.color = col;
            // Disabling at zero alpha stops the sprite drawing at all.
            handSprite.enabled = col.a > 0;
        }
        Hand.position = desiredPos;
	}
}
