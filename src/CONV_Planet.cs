/*
 * Holds inspector references to one planet's conversations for unlocking, visiting, bonuses, first
 * growth, enemies and rubble, with each gate's find and open lines paired in a serializable
 * struct.
 */
using UnityEngine;

public class CONV_Planet : MonoBehaviour
{
    public Conversation Unlock;
    public Conversation Visit;

    public CONV_Planet.Gate[] Gates;
    public Conversation BonusFind;
    public Conversation Bonus;
    public Conversation FirstGrow;
    public Conversation FirstEnemyFind;
    public Conversation FirstEnemyKill;
    public Conversation FirstRubble;

    // in struct so that it can be inspected for index
    [System.Serializable]
    public struct Gate
    {
        public Conversation Find;
        public Conversation Open;
    }
}
