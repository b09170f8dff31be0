/*
 * Picks one child conversation on each Select call according to Order, follows nested sets, and
 * uses Fallback when the chosen index is out of range or that child is inactive. selectCount
 * records the selections made and is stored through Serialize as a single byte.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConversationSet : Conversation
{
    public enum Orders
    {
        PrestigeOnce,
        Random,
        Ordered,
        FargateRegulator,
    }
    public Orders Order;
    public Conversation[] Conversations;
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
            case Orders.PrestigeOnce:
                // selectCount is first brought up to the prestige count, and the prestige count
                // becomes the index only while the two are equal. The increment below then pushes
                // selectCount past it, so any later call in the same prestige gets -1 and uses
                // Fallback. E.g. prestige 2 with count 0 picks index 2 and leaves count at 3; at
                // prestige 3 the counts match again.
                int prestigeCount = Scene.Instance.Game.Stats.PrestigeCount;
                if (selectCount < prestigeCount) selectCount = prestigeCount;
                index = prestigeCount == selectCount? prestigeCount : -1;
                break;
            case Orders.Random:
                index = Random.Range(0, Conversations.Length);
                break;
            case Orders.Ordered:
                index = selectCount;
                break;
            case Orders.FargateRegulator:
                index = Scene.Instance.Game.Galaxy.Fargate.GetRegulatorUnlockCount();
                break;
        }

        // A negative index means nothing was picked, so the counter advances only on a real pick;
        // Ordered therefore steps forward on every call.
        if (index >= 0) selectCount++;

        // With Loop set, large indices wrap around: with 5 children, index 7 becomes 2. Without
        // Loop, indices past the end fall through to Fallback.
        if (Loop && index >= Conversations.Length)
        {
            index %= Conversations.Length;
        }

        Conversation conv = (index >= 0 && index < Conversations.Length) ? Conversations[index] : null;
        // An inactive or disabled child counts as missing, so Fallback answers in its place.
        if (conv != null && !conv.isActiveAndEnabled) conv = null;
        if (conv == null)
        {
            conv = Fallback;
        }
        if (conv is ConversationSet)
        {
            return ((ConversationSet)conv).Select();
        }
        return conv != null ? conv.Select() : null;
    }

    /// <summary>
    /// Passes selectCount to the serializer as a byte and stores the returned value back. The byte
    /// cast keeps only the low 8 bits, so 300 becomes 44. A null set passes 0 and stores nothing.
    /// </summary>
    public static void Serialize(Serializer serializer, ConversationSet set)
    {
        int select = (set != null) ? set.selectCount : 0;
        select = serializer.SerializeInline((byte)select);
        if (set != null)
            set.selectCount = select;
    }
    #endregion
}
