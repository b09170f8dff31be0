using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// This class is added to a GameObject that is both the visual representation
// of a character AND the speech bubble.  It contains references to the
// relevant elements in the speech bubble, such as a character avatar, the
// bubble itself, a tap cue, and a text component for the dialog message to
// be displayed.
//
// Of course, if the character has multiple possible visuals, multiple
// components should be used.  The components don't have to be located on the
// same GameObject; the contained Gameobjects may be directly the children
// of the GameObject with the LegacyDCharacter
// component.

public class LegacyDCharacter : MonoBehaviour, IPointerDownHandler
{
	public LegacyDialogManager Manager;
	public CanvasGroup Group;
	public Image Avatar;
	public RectTransform SpeechBubble;
	public Text SpeechText;
	public Text TapCue;
	public RectTransformInfo AvatarInfo;

	public string Name { get { return name; } }

	// Prepare

	public void Initialise()
	{
		// Snapshots the avatar's authored layout. The manager restores it before each fly-in
		// animation.
		if (Avatar != null) {
			AvatarInfo = new RectTransformInfo(Avatar.rectTransform);
		}
	}

	/// <summary>
	/// Tapping the bubble forwards to the manager, which can then complete or dismiss the current
	/// line.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (Manager != null) {
			Manager.OnPointerDown(eventData);
		}
	}
}
