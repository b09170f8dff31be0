/*
 * Holds inspector references to one galaxy's conversations: its planets, gate regulators, space
 * gate unlock, shop opening and closing, core collection lines and subspace entry.
 */
using UnityEngine;

public class CONV_Galaxy : MonoBehaviour
{
    public CONV_Planet[] Planets;

    public Conversation FirstVisit;
    public CONV_Planet.Gate[] Regulators;
    public Conversation GateUnlock_Space;
    public Conversation ShopFirstOpen;
    public Conversation ShopFirstClose;
    public Conversation[] CollectCore;
    public Conversation.IndexTypes CollectCore_Index;
    public Conversation SubSubspaceFirstEnter;
}
