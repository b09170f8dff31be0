/*
 * Lazily builds a lookup table from cell characters to CellType components and answers GetCellType
 * from it, falling back to DefaultCell for unmapped characters. Require must run before
 * GetCellType.
 */
using System;
using UnityEngine;
#pragma warning disable 0108
#pragma warning disable 0649

public class CellTypeCollection : MonoBehaviour
{
    public CellType[] CellTypes;
    public CellType DefaultCell;

    public MelonAnimPool MelonAnimPool;

    [NonSerialized]
    public CellType[] CellTypeMap;
    
    public Int32 Length { get { return this.CellTypes.Length; } }

    public void Require()
    {
        if (this.CellTypeMap != null)
        {
            return;
        }

        // Slots cover characters 32 (space) to 122 ('z'); 'D' (68) lands in slot 36, and a later
        // duplicate Char overwrites an earlier one.
        this.CellTypeMap = new CellType[91];

        for (Int32 i = 0; i < this.CellTypes.Length; ++i)
        {
            CellType cellType = this.CellTypes[i];
            this.CellTypeMap[cellType.Char - 32] = cellType;
        }
    }

    public void OnValidate()
    {
        for (Int32 i = 0; i < this.CellTypes.Length; ++i)
        {
            this.CellTypes[i].ProcessMeshes();
        }
    }

    public CellType GetCellType(Char c)
    {
        CellType cellType = this.CellTypeMap[c - 32];

        if (cellType != null)
        {
            return cellType;
        }

        return this.DefaultCell;
    }

    public CellType this[Int32 index] { get { return this.CellTypes[index]; } }
}
