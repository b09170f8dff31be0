/*
 * Limits an instance conversation with a galaxy counter: Select returns the data only while
 * counter CounterId is below Count, then raises the counter to Count so later calls return null.
 */
using UnityEngine;
public class ConversationOnce : ConversationInstance
{
    public int CounterId;
    public int Count;

    public void Awake()
    {
    }

    #region Public methods
    public override ConversationData Select()
    {
        Game game = Scene.Instance.Game;
        if (game.Galaxy.GetCounter(CounterId) >= Count)
        {
            return null;
        }

        game.Galaxy.SetCounter(CounterId, Count);
        return base.Select();
    }

    #endregion

}
