/*
 * Top-level holder of per-galaxy conversation references, with arrays of sets and inline sets
 * grouped under a serialization header.
 */
using UnityEngine;

public class CONV_Loop : MonoBehaviour
{
    public CONV_Galaxy[] Galaxies;

    [Header("Serialization")]
    public ConversationSet[] CONV_Sets;
    public ConversationSetInline[] CONV_InlineSets;
}
