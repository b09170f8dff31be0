/*
 * Plain serializable data for one conversation: the dialog template to show it in and an ordered
 * list of lines, each pairing a character variant with its text.
 */
using UnityEngine;

// version without MonoBehaviour for tracking active conversations in serialized data
[System.Serializable]
public class ConversationData
{
    public DDialogTemplate Template;

    public Instance[] Instances;

    /// <summary>
    /// Appends every line's text followed by a newline, so lines "A" and "B" give "A\nB\n".
    /// </summary>
    public override string ToString()
    {
        string result = string.Empty;
        for (int ii = 0; ii < Instances.Length; ii++)
        {
            result += Instances[ii].Text + "\n";
        }
        return result;
    }

    [System.Serializable]
    public class Instance
    {
        public DCharacterVariant Character;

        [Multiline]
        public string Text;
    }
}
