/*
 * Bakes the meshes of enabled child renderers into this object's own mesh, converting their
 * vertices into its local space and grouping triangles into one submesh per distinct material. It
 * then disables those child renderers so nothing draws twice. Restore enables every child renderer
 * again and empties the combined mesh. Both methods run from the component's context menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ AddComponentMenu( "Mesh/Combine Children" ), RequireComponent( typeof( MeshFilter ) ), RequireComponent( typeof( MeshRenderer ) ) ]
public class CombineChildren: MonoBehaviour
{
  /// <summary>
  /// Collects the triangle indices of every child submesh that uses one material; each batch
  /// becomes one submesh of the result.
  /// </summary>
  private class Batch
  {
    public Material        Material;
    public List< int > Indices = new List< int >();
    public Batch( Material material )
    {
      Material = material;
    }
  }

  [ ContextMenu( "Combine Meshes" ) ]
  public void Combine()
  {
    MeshFilter   filter   = GetComponent< MeshFilter>();
    MeshRenderer renderer = GetComponent< MeshRenderer >();

    List< Vector3 > vertices  = new List< Vector3 >();
    List< Vector3 > normals   = new List< Vector3 >();
    List< Vector2 >     texcoords = new List< Vector2 >();

    List< Batch > batches = new List< Batch >();

    MeshFilter[] filters = GetComponentsInChildren< MeshFilter >();
    foreach( MeshFilter mf in filters )
    {
      // The object's own filter is found too; skipping it keeps the previous combined mesh out of
      // the new one.
      if( mf == filter )
      {
        continue;
      }

      MeshRenderer mr = mf.GetComponent< MeshRenderer >();
      // Children disabled by an earlier Combine are skipped here, so running Combine again without
      // Restore leaves them out.
      if( !mr.enabled )
      {
        continue;
      }

      Mesh mesh = mf.sharedMesh;

      for( int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++ )
      {
        Material material = mr.sharedMaterials[ subMesh ];

        Batch batch = batches.FirstOrDefault( b => b.Material == material );
        if( batch == null )
        {
          batches.Add( batch = new Batch( material ) );
        }

        int[] meshTriangles = mesh.GetIndices( subMesh );
        // Indices are offset by the vertex count before this mesh's vertices are appended, so this
        // must stay above that AddRange; e.g. after 24 earlier vertices, index 0 becomes 24.
        batch.Indices.AddRange( meshTriangles.Select( i => i + vertices.Count ) );
      }

      Matrix4x4 matrix = transform.worldToLocalMatrix * mf.transform.localToWorldMatrix;

      vertices.AddRange( mesh.vertices.Select( v => matrix.MultiplyPoint3x4( v ) ).ToArray() );
      if( mesh.normals.Length > 0 )
      {
        normals.AddRange( mesh.normals.Select( v => matrix.MultiplyVector( v ).normalized ).ToArray() );
      }
      else
      {
        // Placeholder normals keep the normals list the same length as the vertex list.
        normals.AddRange( mesh.vertices.Select( v => Vector3.up ).ToArray() );
      }

      // A mesh without UVs gets zeros, so the UVs stay in step with the vertices as well.
      texcoords.AddRange( mesh.uv.Length > 0 ? mesh.uv : new Vector2[ mesh.vertexCount ] );

      mr.enabled = false;
    }

    if( filter.sharedMesh == null )
    {
      filter.sharedMesh = new Mesh();
    }

    Mesh combinedMesh = filter.sharedMesh;
    // Clearing first keeps old triangles from pointing at vertices the new array may not have.
    combinedMesh.Clear();
    combinedMesh.vertices = vertices.ToArray();
    combinedMesh.normals = normals.ToArray();
    combinedMesh.uv = texcoords.ToArray();
    combinedMesh.subMeshCount = batches.Count;

    for( int i = 0; i < batches.Count; i++ )
    {
      combinedMesh.SetTriangles( batches[ i ].Indices.ToArray(), i );
    }

    // Material order matches batch order, so material i draws submesh i.
    renderer.sharedMaterials = batches.Select( b => b.Material ).ToArray();
  }

  [ ContextMenu( "Uncombine Meshes" ) ]
  public void Restore()
  {
    MeshFilter filter = GetComponent< MeshFilter >();

    MeshFilter[] filters = GetComponentsInChildren< MeshFilter >();
    foreach( MeshFilter mf in filters )
    {
      if( mf == filter )
      {
        continue;
      }

      MeshRenderer mr = mf.GetComponent< MeshRenderer >();
      mr.enabled = true;
    }

    if( filter.sharedMesh != null )
    {
      filter.sharedMesh.Clear();
    }
  }
}
