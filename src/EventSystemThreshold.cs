/*
 * Sets the event system's drag threshold from a physical distance, scaled by screen density.
 */
using UnityEngine;

public class EventSystemThreshold : MonoBehaviour
{
    public UnityEngine.EventSystems.EventSystem EventSystem;
    public float DragThesholdInches = 0.1f;
    public void Awake()
    {
        EventSystem.pixelDragThreshold = Mathf.CeilToInt(DragThesholdInches * Screen.dpi);
    }
}
