/*
 * A conversation whose Select returns its one inline ConversationData unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConversationInstance : Conversation
{
    public ConversationData Conversation;

    public override ConversationData Select()
    {
        return Conversation;
    }
}
