/*
 * Runs a tabbed UI panel on top of the page switching in GUISubManager. Each frame Update reads
 * Active, LastActive and their activation times, then drives the panel's vertical offset, the tab
 * slide, the title and marker bounce, the mask, a shared dim tint and opaque-UI reporting.
 * NotifyTransition runs once per page change: it swaps button sprites and sibling order, moves the
 * marker, resets the title and plays a sound. Update then animates from that new state using the
 * page timers.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUITabManager : GUISubManager
{
    /// <summary>
    /// Dim layer shared with other users; one instance is added lazily and its tint follows the
    /// panel's activation.
    /// </summary>
    public ColourStack DimStack;
    ColourStack.Instance dimInstance;
    public bool OffsetY;
    public bool OffBtnSibling;
    public Text TXT_Title;
    public RectTransform SelectedMarker;
    public RectMask2D TabMask;
    public bool IsOccludeUI;
    public Sprite IMG_Active, IMG_Inactive;
    public UITab[] Tabs;
    public AudioSourceRandomizer TabOpen, TabClose, TabSwitch;
    public Vector2 OffsetSlide = Vector2.zero;

    /// <summary>
    /// While IsOccludeUI is set, Update reports opacity to the camera manager every frame. Without
    /// this, a hidden panel could stay marked as opaque UI.
    /// </summary>
    public void OnDisable()
    {
        // Make sure we don't give up our IsOccludeUI when hidden, just in case!
        if (IsOccludeUI)
            Scene.Instance.CameraManager.NotifyOpaqueUI(this, false);
    }


    const float slideT = 0.2f;
    /// <summary>
    /// True only once the panel's activation reaches about 1. With a single page this happens 0.1 s
    /// delay plus 0.1 s fade after it opens.
    /// </summary>
    public bool IsOpaque()
    {
        float act = GetActivation(0.1f, 0.1f, 0.1f, 0f);
        return act >= 0.99f;
    }
    public void Update()
    {
        base.Update();
        for (int i = 0; i < Tabs.Length; i++)
            Tabs[i].BGUpdate();

        // float.MaxValue when no page is known, so every time-based animation below reads as
        // finished.
        float timeSince = Active != null ? Active.TimeSinceActivation : LastActive != null ? LastActive.TimeSinceDeactivation : float.MaxValue;

        if (OffsetY)
        {
            float height = 0;
            if (Active != null)
            {
                var rt = Active.rectTransform;
                height = rt.rect.height;
            }

            RectTransform rectTransform = (RectTransform)transform;
            // Current bottom offset measured from the target height, which is the active page's
            // height or 0 when nothing is active.
            float oldHeight = rectTransform.offsetMin.y - height;

            // Logic for case where a page is popped, as well as a generic otherwise case
            if (Active != null && LastActive == null)
            {
                // Bounce with shrinking hops. The hop index is floor((timeSince/0.2)^1.5). For
                // example, timeSince 0.3 gives ratio 1.5, 1.5^1.5≈1.84, hop 1, t≈0.85 and
                // p2≈0.994. From hop 4 onward (about 0.5 s) p2 stays at 1.
                float timeRatio = timeSince / slideT;
                int poppedUpNum = Mathf.FloorToInt(Mathf.Pow(timeRatio, 1.5f));

                float t0 = Mathf.Pow(poppedUpNum, 1f / 1.5f);
                float t1 = Mathf.Pow(poppedUpNum + 1, 1f / 1.5f);
                float t = Mathf.InverseLerp(t0, t1, timeRatio);

                float p2 = poppedUpNum > 3 ? 1f :
                                poppedUpNum == 0 ? Easing.PowerIn(0, 1, 2, t) :
                                                1 - 0.07f * Mathf.Pow(Mathf.Sin(t * Mathf.PI), 2) * Mathf.Pow(Mathf.Max(0, 1 - poppedUpNum / 3f), 2);

                Vector2 min = rectTransform.offsetMin, max = rectTransform.offsetMax;
                min.y = Mathf.Lerp(0, height, p2);
                max.y = Mathf.Lerp(0, height, p2);
                rectTransform.offsetMin = min;
                rectTransform.offsetMax = max;
                // Keeps frames coming while the bounce is still moving.
                if (p2 < 1) Scene.Instance.TimeQuality.RequireFrame();
            }
            else
            {
                float p1 = Active != null ? Easing.Bounce(0, 1, Mathf.InverseLerp(0, 0.4f, timeSince)) : Easing.StatefulPowerInOut(timeSince, Time.deltaTime, 0.2f, 2f);
                // diff equals -p1*oldHeight, so each frame closes a fraction p1 of the remaining
                // gap to the target height. Because it builds on the current offsets, it also
                // picks up from a half-finished animation.
                float diff = Mathf.Lerp(oldHeight, 0, p1) - oldHeight;

                rectTransform.offsetMin += new Vector2(0, diff);
                rectTransform.offsetMax += new Vector2(0, diff);
                if (timeSince < 0.4f) Scene.Instance.TimeQuality.RequireFrame();
            }
        }

        // Case 1&2: A page has been opened or closed or pops up
        float vertMod = 0f;
        if (OffsetSlide != Vector2.zero)
        {
            if (LastActive != null && Active != null && Active != LastActive)
            {
                // -1 when the previous tab sits before the new one among its siblings, so tabs
                // slide in a direction that matches their order.
                vertMod = LastActive.transform.GetSiblingIndex() < Active.transform.GetSiblingIndex() ? -1 : 1;

                // Over 0.15 s p runs from 0 to vertMod. The old tab moves from 0 to vertMod, and
                // the new one from -vertMod to 0.
                float p = Easing.PowerInOut(0, vertMod, 3, Mathf.Clamp01(timeSince / 0.15f));
                UpdateTabSlide(LastActive, p);
                UpdateTabSlide(Active, p - vertMod);
            }
            else if (Active != null)
                UpdateTabSlide(Active, 0);
        }
        if (TXT_Title != null)
        {
            TXT_Title.color = TXT_Title.color.SetA(Active != null && Active != LastActive ? Easing.PowerOut(0.3f, 1, 2, Mathf.InverseLerp(0, 0.1f, timeSince)) : 1f);

            var pivot = TXT_Title.rectTransform.pivot;
            pivot.y = 0.5f + vertMod * Easing.PowerOut(0.1f, 0f, 3, Mathf.InverseLerp(0, 0.2f, timeSince));
            TXT_Title.rectTransform.pivot = pivot;
        }
        if (SelectedMarker != null)
        {
            var pivot = SelectedMarker.pivot;
            pivot.y = 0.5f + vertMod * Easing.PowerOut(0.2f, 0f, 3, Mathf.InverseLerp(0, 0.2f, timeSince));
            SelectedMarker.pivot = pivot;
        }
        if (TabMask != null)
            TabMask.enabled = timeSince >= 0 && timeSince < 0.15f;

        float opn = GetActivation(0.1f, 0.1f, 0.1f, 0f);
        if (dimInstance == null && opn > 0 && DimStack != null)
            dimInstance = DimStack.AddInstance(Color.black, 0, float.MaxValue, 0);

        if (dimInstance != null)
            dimInstance.Tint = Color.black * opn;

        if (IsOccludeUI)
            Scene.Instance.CameraManager.NotifyOpaqueUI(this, opn > 0.99f);
    }
    void UpdateTabSlide(UIPage tab, float activation)
    {
        // Activation 0 anchors the page at 0..1 and fills the parent. With OffsetSlide.x = 1,
        // activation 1 anchors it at 1..2, one parent width to the right.
        var rt = tab.rectTransform;
        var min = rt.anchorMin;
        var max = rt.anchorMax;
        if (OffsetSlide.x != 0)
        {
            min.x = activation * OffsetSlide.x;
            max.x = activation * OffsetSlide.x + 1;
        }
        if (OffsetSlide.y != 0)
        {
            min.y = activation * OffsetSlide.y;
            max.y = activation * OffsetSlide.y + 1;
        }
        rt.anchorMin = min;
        rt.anchorMax = max;
    }
    /// <summary>
    /// Returns 1 during a switch between two pages. Otherwise it sums the fade-in and fade-out. For
    /// example, Active alone at TimeSinceActivation 0.15 with inDelay 0.1 and inDur 0.1 gives
    /// InverseLerp(0,0.1,0.05) = 0.5.
    /// </summary>
    float GetActivation(float inDur, float outDur, float inDelay, float outDelay)
    {
        if (LastActive != null && Active != null)
            return 1f;
        float atten = (LastActive == null) ? 0f : Mathf.InverseLerp(outDur, 0, LastActive.TimeSinceDeactivation - outDelay);
        float attenIn = (Active == null) ? 0f : Mathf.InverseLerp(0, inDur, Active.TimeSinceActivation - inDelay);
        return Mathf.Clamp01(attenIn + atten);
    }

    public override void NotifyTransition(UIPage oldPage, UIPage newPage)
    {
        Scene.Instance.TimeQuality.Require(0.5f, 0);
        base.NotifyTransition(oldPage, newPage);
        // Pages that are not UITab have no button, so the button steps below skip them.
        Button oldButton = oldPage is UITab ? ((UITab)oldPage).Button : null;
        Button newButton = newPage is UITab ? ((UITab)newPage).Button : null;
        if (OffBtnSibling)
        {
            if (oldButton != null) oldButton.transform.SetSiblingIndex(0);
            // Moves the new button later in sibling order so it draws above the others.
            if (newButton != null) newButton.transform.SetSiblingIndex(5);
        }
        if (IMG_Inactive != null)
        {
            if (oldButton != null && oldButton.targetGraphic is Image) ((Image)oldButton.targetGraphic).sprite = IMG_Inactive;
            if (newButton != null && newButton.targetGraphic is Image) ((Image)newButton.targetGraphic).sprite = IMG_Active;
        }
        if (SelectedMarker != null && newPage is UITab) SelectedMarker.position = ((UITab)newPage).Button.transform.position;
        if (TXT_Title != null && newPage is UITab)
        {
            TXT_Title.text = ((UITab)newPage).Name;
            // Hidden here; Update fades it back in over 0.1 s.
            TXT_Title.color = TXT_Title.color.SetA(0);
        }
        if (TabMask != null)
            TabMask.enabled = true;
        if (newPage != null || oldPage != null)
            (oldPage == null ? TabOpen : newPage == null ? TabClose : TabSwitch).PlayOrNull();
    }
}
