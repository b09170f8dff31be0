/*
 * Defines the characters that encode map cells and a component describing one cell type: its
 * entity prefab, terraform rule, colour, height range and alternative meshes. The static checks
 * test a cell character against fixed sets. The Modulate methods turn one integer into a height,
 * rotation or mesh choice, so placements vary per cell without extra state.
 */
using System;
using UnityEngine;
using VectorInt = UnityEngine.Vector2Int;

#pragma warning disable 0108

[Serializable]
public class CellType : MonoBehaviour
{
    public const Char Water = '.';
    public const Char Dirt = 'D';
    public const Char Plant = 'P';
    public const Char GrassDistant = 'g';
    public const Char GrassPlantable = 'G';
    public const Char Stone = 'S';
    public const Char Steel = 'I';
    public const Char Rubble = 'R';
    public const Char RubbleU = 'r';
    public const Char Collectable = 'c';
    public const Char Enemy = 'E';
    public const Char EnemyZ = 'Z';
    public const Char EnemyR = 'B';
    /// <summary>Where the tutorial plants; only grass can be planted (World.CanCreatePlant)</summary>
    public const Char Fertile = GrassPlantable;
    public const Char EColour = 'e';
    public const Char EGray = 'z';
    public const Char ETile = 'C';

    private static readonly Char[] _availableTileTypes16 = new Char[]
    {
        CellType.GrassPlantable,
        CellType.GrassDistant,
        CellType.Dirt,
        CellType.Enemy,
        'w',
        CellType.Rubble,
        CellType.Stone,
        'C',
        'A',
        CellType.Collectable,
        'e',
        CellType.Steel,
        'Y',
    };

    /// <summary>
    /// Shares its first twelve entries with the list above; it drops 'Y' and adds 'z', EnemyZ and
    /// EnemyR.
    /// </summary>
    private static readonly Char[] _availableTileTypes = new Char[]
    {
        CellType.GrassPlantable,
        CellType.GrassDistant,
        CellType.Dirt,
        CellType.Enemy,
        'w',
        CellType.Rubble,
        CellType.Stone,
        'C',
        'A',
        CellType.Collectable,
        'e',
        CellType.Steel,
        'z',
        CellType.EnemyZ,
        CellType.EnemyR,
    };

    public MapEntity EntityPrefab;
    public Boolean RandomiseEntityRotation = true;

    public Int32 RevealRange = -1;

    [Serializable]
    public struct TerraformData
    {
        public Char Target;
        public Single Duration;

        public ETerraform TerraformTool;

        /// <summary>
        /// A target of NUL or space means the cell type has no terraform step.
        /// </summary>
        public Boolean IsValid { get { return this.Target != '\0' && this.Target != ' '; } }
    }

    public TerraformData Terraform;

    public Char Char = '#';
    public Color Color = Color.white;
    public Vector2 HeightRange = new Vector2(-0.1f, +0.1f);

    public MeshRenderer[] GridMeshes;

    public Single ModulateHeightI(Int32 rndI)
    {
        // Only rndI % 128 matters; rndI 320 gives 64/128 = 0.5, the midpoint of HeightRange, which
        // is 0 with the default range. A negative rndI gives a negative fraction, which Lerp
        // clamps to HeightRange.x.
        return Mathf.Lerp(this.HeightRange.x, this.HeightRange.y, (rndI % 128) / 128f);
    }

    public static Boolean IsGrass(Char cellType)
    {
        return cellType == CellType.GrassPlantable;
    }

    public static Boolean IsAvailableNut(Char cellType)
    {
        return cellType == CellType.GrassPlantable ||
               cellType == CellType.Dirt ||
               cellType == CellType.GrassDistant;
    }

    public static Boolean IsAvailable16(Char cellType)
    {
        for (Int32 i = 0; i < _availableTileTypes16.Length; i++)
        {
            if (_availableTileTypes16[i] != cellType)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    public static Boolean IsAvailable(Char cellType)
    {
        for (Int32 i = 0; i < _availableTileTypes.Length; i++)
        {
            if (_availableTileTypes[i] != cellType)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    public Quaternion ModulateRotationI(Int32 rndI)
    {
        // Yields one of six yaw angles, 0 to 300 degrees in 60-degree steps; rndI 10 gives 10/3 =
        // 3, 3 % 6 = 3, and 3*10*6 = 180 degrees.
        return Quaternion.AngleAxis(6 * (rndI / 3 % 6 * 10), Vector3.up) * Quaternion.identity;
    }

    public MeshRenderer ModulateSelectI(Int32 rndI)
    {
        // With one mesh there is nothing to choose, and with none the caller gets null.
        if (this.GridMeshes.Length <= 1)
        {
            if (this.GridMeshes.Length == 0)
            {
                return null;
            }

            return this.GridMeshes[0];
        }

        return this.GridMeshes[rndI % this.GridMeshes.Length];
    }

    public void ProcessMeshes()
    {
        for (Int32 i = 0; i < this.GridMeshes.Length; ++i)
        {
            MeshFilter filter = this.GridMeshes[i].GetComponent<MeshFilter>();
            // sharedMesh is the mesh asset itself, so every user of that mesh sees the grey vertex
            // colours.
            Mesh mesh = filter.sharedMesh;

            Color[] colors = new Color[mesh.vertexCount];

            for (Int32 j = 0; j < colors.Length; ++j)
            {
                colors[j] = Color.gray;
            }

            mesh.colors = colors;
        }
    }
}
