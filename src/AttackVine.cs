/*
 * Holds an attack pivot transform and an animator for other code.
 */
using UnityEngine;

public class AttackVine : MonoBehaviour
{
    public Transform AttackPivot;
    public Animator Animator;
}
