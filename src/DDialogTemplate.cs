/*
 * UI template that a dialog is shown in. It holds the avatar image, speech bubble, name and speech
 * texts, tap cue and objects animated after the text, and passes pointer presses on to its
 * DialogManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DDialogTemplate : MonoBehaviour, IPointerDownHandler
{
    public string Name { get { return name; } }

    [HideInInspector]
    public DialogManager Manager;

    public CanvasGroup Group;

    public Image Avatar;
    public RectTransform SpeechBubble;
    public Text NameText;
    public Text SpeechText;

    public Text TapCue;
    public Transform[] AnimateAfterText;
    public bool AllowParentChange;

    public RectTransformInfo AvatarInfo;

    /// <summary>
    /// Records the avatar's RectTransform state and links the manager; it must run before
    /// OnPointerDown, which calls through Manager.
    /// </summary>
    public void Initialise(DialogManager manager)
    {
        AvatarInfo = new RectTransformInfo(Avatar.rectTransform);
        Manager = manager;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Manager.OnPointerDown(eventData);
    }
}
