/*
 * Holds the settings DecorManager reads to decide where one kind of decoration may appear, how
 * many copies it gets, and how they are placed, turned and scaled.
 */
using UnityEngine;

public class Decoration : MonoBehaviour
{
    public string[] Keywords;

    public char[] CellTypes;

    public SpawnModes SpawnMode = SpawnModes.Any;
    public bool AlignToEdge = true;

    public int CountMin = 1;
    public int CountMax = 1;

    public float RotationVarianceMin = -20f;
    public float RotationVarianceMax = 20f;

    public float InsetVarianceMin = 0f;
    /// <summary>
    /// In Any mode this is also the half-width of the scatter square.
    /// </summary>
    public float InsetVarianceMax = 0.5f;

    public Transform[] Visuals;

    public float ScaleMin = 1f;
    public float ScaleMax = 1f;

    /// <summary>
    /// Weight in the per-cell pick made by DecorManager.GenerateCellDecor.
    /// </summary>
    public float SpawnChance = 0.5f;

    public enum SpawnModes
    {
        Corner,
        Edge,
        Any
    }
}
