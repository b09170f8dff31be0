/*
 * Base class for dialog sources: subclasses override Select to return the ConversationData to
 * show, and the base returns null. It also builds a text-asset path from the object's place in the
 * hierarchy.
 */
using UnityEngine;

public class Conversation : MonoBehaviour
{
    public enum IndexTypes
    {
        Chronological,
        Index,
        Collection,
    }

    #region Public methods
    public virtual ConversationData Select()
    {
        return null;
    }

    [ContextMenu("Show name")]
    public void ShowName()
    {
        Debug.Log(GetAssetName());
    }

    /// <summary>
    /// Walks up the parents until it reaches one with a Coordinator or passes the root, prefixing
    /// each parent name unless the name built so far already starts with it; e.g. parent "P1" over
    /// child "Visit" gives "P1Visit", while a child already named "P1Visit" stays as it is.
    /// </summary>
    public string GetPathName()
    {
        string name = gameObject.name;
        Transform parentXform = transform.parent;
        while (parentXform != null && parentXform.GetComponent<Coordinator>() == null)
        {
            if (!name.StartsWith(parentXform.name))
            {
                name = string.Format("{0}{1}", parentXform.name, name);
            }
            parentXform = parentXform.parent;
        }

        return name;
    }

    protected string GetAssetName()
    {
        return "Assets/UI/Dialog/ENGText/" + GetPathName() + ".txt";
    }

    /// <summary>
    /// Subclasses that can reload their text override this, and the base only logs an error.
    /// </summary>
    public virtual void ReadFromFile()
    {
        Debug.LogError("Attempted to update " + this + " from file");
    }
    #endregion
}
