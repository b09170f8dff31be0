/*
 * Describes a dialog speaker: display name, voice pitch, avatar sprites indexed by variant, screen
 * position and speech audio. It also matches names while ignoring an optional "CHR_" prefix.
 */
using UnityEngine;

public class DCharacter : MonoBehaviour
{
    public string Name;
    public float Pitch;
    public Sprite[] AvatarSprites;
    public Positions Position;
    public AudioSourceRandomizer SpeechAudio;

    #region Private methods
    /// <summary>
    /// Strips the 4-character "CHR_" prefix when present; any other name is returned unchanged.
    /// </summary>
    private string CleanupString(string name)
    {
        if (name.StartsWith("CHR_")) name = name.Substring(4);
        return name;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// True when the given name, prefix stripped, equals either the stripped Name field or the
    /// stripped GameObject name; e.g. "CHR_Bob" matches a character whose Name is "Bob".
    /// </summary>
    public bool IsNamed(string name)
    {
        name = CleanupString(name);
        return name == CleanupString(Name) || name == CleanupString(base.name);
    }
    #endregion

    public enum Positions
    {
        Left, Right, Centre
    }
}
