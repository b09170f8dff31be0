/*
 * Builds line segments from the first edge loop of a MeshOutline, each carrying a distance that
 * changes linearly along it, and draws them as gizmos with the ring found at Distance. Generate
 * first shoots one line from each loop point along the bisector of its two edge normals. It then
 * repeatedly takes the neighbouring pair that meets first, cuts both at the meeting point and
 * continues them as one new line, until no pair meets. GetDistanceRing reads the point at a chosen
 * distance off each line to form an offset outline.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


// ReSharper disable once CheckNamespace
public class MeshDistanceLines: MonoBehaviour
{
  public MeshOutline       MeshOutline;
  public Line[]            Lines;
  public float             Distance = 1f;

  [ContextMenu( "Generate")]
  public void Generate()
  {
    Debug.Log( "Generating " + this );

    List< Line > lines = new List< Line >();

    {
      MeshOutline.EdgeLoop loop = MeshOutline.EdgeLoops[ 0 ];

      for( int i = 0; i < loop.Points.Length; i++ )
      {
        Vector3 p0 = loop.Points[ i ];
        Vector3 p1 = loop.Points[ ( i + 1 ) % loop.Points.Length ];
        Vector3 p2 = loop.Points[ ( i + 2 ) % loop.Points.Length ];

        // Each edge normal is the edge direction crossed with the outline axis; the normalized sum
        // of the two bisects the corner at p1.
        Vector3 dir0 = Vector3.Cross( (p0 - p1), MeshOutline.Axis ).normalized;
        Vector3 dir1 = Vector3.Cross( (p1 - p2), MeshOutline.Axis ).normalized;
        Vector3 dir = (dir0 + dir1).normalized;

        float dot = Vector3.Dot( dir0, dir1 );
        float cross = Vector3.Cross( dir0, dir1 ).y;

        // When cross.y > 0, 10 units along the bisector lie only 10 * cos(half the turn) from each
        // edge, since sqrt(0.5 + 0.5 * dot) is that cosine; otherwise the distance grows one to
        // one with length.
        lines.Add( new Line() { Start = p1, End = p1 + dir * 10f, DistanceStart = 0f, DistanceEnd = cross > 0 ? 10f * Mathf.Sqrt( 0.5f + 0.5f * dot ) : 10f} );
      }
    }

    // pending holds the lines still open, in ring order; neighbours in it are the pairs tested for
    // meeting.
    List< int > pending = new List< int >();
    for(int i = 0; i < lines.Count; i++)
    {
      pending.Add( i );
    }

    const int maxIterations = 200;
    
    for( int itt = 0; itt < maxIterations; itt++ )
    {
      bool changed = false;

      int intersecting = -1;
      float bestDist = float.MaxValue;
      // Pass 0 picks the neighbouring pair that meets at the smallest average distance; pass 1
      // revisits that same pair and splits it there.
      for( int itt2 = 0; itt2 < 2; itt2++ )
      {
        for( int idx = 0; idx < pending.Count; idx++ )
        {
          var idx0 = pending[ idx ];
          var idx1 = pending[ (idx + 1) % pending.Count];
          Line l0 = lines[ idx0 ];
          Line l1 = lines[ idx1 ];

          var diff0 = l0.End - l0.Start;
          var diff1 = l1.End - l1.Start;

          {
            IntersectLines( l0.Start.XZ(), diff0.XZ(), l1.Start.XZ(), diff1.XZ(), out float inter0, out float inter1 );

            // Hits at the shared start or at the very end of either segment are ignored.
            if( inter0 > float.Epsilon && inter0 < 0.99f && inter1 > float.Epsilon && inter1 < 0.99f )
            {
              float dist0 = Mathf.Lerp( l0.DistanceStart, l0.DistanceEnd, inter0 );
              float dist1 = Mathf.Lerp( l1.DistanceStart, l1.DistanceEnd, inter1 );

              float dist = (dist0 + dist1) / 2;

              if( itt2 == 0 )
              {
                if( dist < bestDist )
                {
                  bestDist = dist;
                  intersecting = idx;
                }
              }
              else if( intersecting == idx )
              {
                float dist0l = diff0.magnitude;
                float dist1l = diff1.magnitude;
                float d0 = ( l0.DistanceEnd - l0.DistanceStart ) / dist0l;    
                float d1 = ( l1.DistanceEnd - l1.DistanceStart ) / dist1l;    

                l0.End = Vector3.Lerp( l0.Start, l0.End, inter0 );
                l1.End = Vector3.Lerp( l1.Start, l1.End, inter1 );
                l0.DistanceEnd = dist0;
                l1.DistanceEnd = dist1;
                // Line is a struct, so the edited copies must be written back.
                lines[ idx0 ] = l0;
                lines[ idx1 ] = l1;
                
                // Each direction is weighted by the other line's distance per unit length, so the
                // new line leans toward the line whose distance grows more slowly.
                Vector3 newDir = ( diff0 * d1 + diff1 * d0 ).normalized;

                float l = Mathf.Asin(d0);
                float r = Mathf.Asin(d1);

                float l0dot = 1f - Vector3.Dot(newDir, diff0.normalized);
                float l1dot = 1f - Vector3.Dot(newDir, diff1.normalized);

                // The new line starts where the pair met, at their average distance, and is
                // inserted right after l0.
                lines.Insert( idx0 + 1, new Line() { Start = l0.End, End = l0.End + newDir * 10f, DistanceStart = dist, DistanceEnd = dist + Mathf.Sin(l - l0dot) * 10} );
                
                for( int idx2 = 0; idx2 < pending.Count; idx2++ )
                {
                  // The insert shifted every later line, so pending indices above idx0 move up by
                  // one.
                  if( pending[ idx2 ] > idx0 ) pending[ idx2 ]++;
                }

                // If the partner wrapped round to pending[0], removing it shifts the list left,
                // hence idx--.
                if( idx + 1 == pending.Count )
                {
                  pending.RemoveAt( 0 );
                  idx--;
                }
                else
                {
                  pending.RemoveAt( idx + 1 );
                }

                pending.RemoveAt( idx );
                // The pair's two entries become the single new line, which meets its own
                // neighbours in later iterations.
                pending.Insert( idx, idx0 + 1 );
                
                changed = true;
                idx--;
                break;
              }
            }
          }
        }
      }

      if( !changed )
      {
        break;
      }
    }

    Lines = lines.ToArray();
  }

  public void OnDrawGizmosSelected ()
  {
    if( Lines == null || Lines.Length == 0 ) return;

    Color color = Gizmos.color;
    Matrix4x4 matrix = Gizmos.matrix;

    Gizmos.matrix = transform.localToWorldMatrix;

    for( int idx = 0; idx < Lines.Length; idx++)
    {
      Line l = Lines[idx];

      const float steps = 10f;
      for( int i = 0; i < steps; i++ )
      {

        // Colour runs from blue at distance 0 to yellow at distance 5, sampled over ten
        // sub-segments.
        Gizmos.color = Color.Lerp(Color.blue, Color.yellow, Mathf.Lerp(l.DistanceStart, l.DistanceEnd, i / steps) / 5);
        Gizmos.DrawLine(Vector3.Lerp(l.Start, l.End, i / steps), Vector3.Lerp(l.Start, l.End, (i + 1) / steps));
      }
    }

    Gizmos.color = Color.green;
    Vector3[] ring = GetDistanceRing(Distance);
    for (int i = 0; i < ring.Length; i++)
    {
      Gizmos.DrawLine(ring[i], ring[(i + 1) % ring.Length]);
    }

    Gizmos.matrix = matrix;
    Gizmos.color = color;
  }

  public Vector3[] GetDistanceRing( float distance )
  {
    List< Vector3 > list = new List< Vector3 >();

    for( int i = 0; i < Lines.Length; i++ )
    {
      Line line = Lines[i];
      // Each line whose range holds distance adds one point, in line order; a line whose
      // DistanceEnd is not above DistanceStart never matches.
      if(distance >= line.DistanceStart && distance < line.DistanceEnd)
      {
        float segment = Mathf.InverseLerp(line.DistanceStart, line.DistanceEnd, distance);
        list.Add(Vector3.Lerp(line.Start, line.End, segment));
      }  
    }

    return list.ToArray();
  }

  [Serializable]
  public struct Line
  {
    public Vector3 Start;
    public Vector3 End;
    public float DistanceStart;
    public float DistanceEnd;
  }

  public static void IntersectLines(Vector2 l0p, Vector2 l0d, Vector2 l1p, Vector2 l1d, out float  l0lerp, out float l1lerp)
  {
    /* This is line-line intersection from here (intersection of two parametric lines)
     * http://geomalgorithms.com/a05-_intersect-1.html
     */

    Vector2 p = l0p - l1p;
    float denominator = l0d.x * l1d.y - l0d.y * l1d.x;

    // Parallel directions have no single meeting point, so both results are set to -1, which the
    // range check in Generate rejects.
    if( Mathf.Approximately( denominator, 0 ) )
    {
      l0lerp = l1lerp = -1f;
      return;
    }

    // Solves l0p + s * l0d = l1p + t * l1d by crossing both sides with the other direction; l0lerp
    // is s and l1lerp is t.
    l0lerp = (p.y * l1d.x - p.x * l1d.y) / denominator;
    l1lerp = (p.y * l0d.x - p.x * l0d.y) / denominator;
  }
}
