/*
 * Plays an optional sound when a pointer presses on this UI element and another when it is
 * released; either may be left unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AudioPointerDown : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public AudioSourceRandomizer DownAudio;
    public AudioSourceRandomizer UpAudio;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (DownAudio != null)
        {
            DownAudio.Play();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (UpAudio != null)
        {
            UpAudio.Play();
        }
    }
}
