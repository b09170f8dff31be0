/*
 * Empty component, usable only as a marker on game objects.
 */
using UnityEngine;

public class PooledEntity : MonoBehaviour
{
}
