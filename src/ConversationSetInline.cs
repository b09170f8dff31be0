/*
 * Like ConversationSet, but holds ConversationData entries directly. Select picks an index by
 * Order and counts every call, then Select(int) resolves that index with optional wrap-around, a
 * Fallback conversation and a default template. The counter is stored as one byte through
 * Serialize.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConversationSetInline : Conversation
{
    public enum Orders
    {
        Recreation,
        Random,
        Ordered,
    }

    public DDialogTemplate DefaultTemplate;
    public Orders Order = Orders.Ordered;
    public ConversationData[] Conversations;
    public Conversation Fallback;
    public bool Loop;

    #region Private fields
    private int selectCount;
    #endregion

    #region Public methods
    public override ConversationData Select()
    {
        int index = -1;
        switch (Order)
        {
            case Orders.Ordered:
                index = selectCount;
                break;
            case Orders.Random:
                index = Random.Range(0, Conversations.Length);
                break;
            case Orders.Recreation:
                // Uses the prestige count as the index, so each prestige level maps to its own
                // entry.
                index = Scene.Instance.Game.Stats.PrestigeCount;
                break;
        }

        // Advances on every call whatever the index, unlike ConversationSet, which counts only
        // real picks.
        selectCount++;
        return Select(index);
    }

    public ConversationData Select(int index)
    {
        // Loop wraps large indices (index 7 with 5 entries gives 2). Without it, out-of-range and
        // negative indices give null here and fall to Fallback.
        if (Loop && index >= Conversations.Length)
        {
            index %= Conversations.Length;
        }

        ConversationData pConv = (index >= 0 && index < Conversations.Length) ? Conversations[index] : null;
        if (pConv == null && Fallback != null)
        {
            pConv = Fallback.Select();
        }
        // Fills in a missing template. When the entry comes from Conversations, this writes into
        // that array element itself, so the template stays set on later calls.
        if (pConv != null && pConv.Template == null)
        {
            pConv.Template = DefaultTemplate;
        }

        return pConv;
    }

    /// <summary>
    /// Same one-byte round trip of the counter as ConversationSet.Serialize, low 8 bits only.
    /// </summary>
    public static void Serialize(Serializer serializer, ConversationSetInline set)
    {
        int select = (set != null) ? set.selectCount : 0;
        select = serializer.SerializeInline((byte)select);
        if (set != null)
            set.selectCount = select;
    }
    #endregion
}
