/*
 * RectTransformInfo snapshots a RectTransform's anchors, offsets and anchored position when it is
 * built. Its properties then read and shift the live transform relative to that snapshot, and
 * Apply blends a transform back toward it. RectTransformExt adds helpers to make such snapshots,
 * move and re-anchor rects, and walk direct children by type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class RectTransformInfo
{
  public RectTransform Transform;
  public CanvasGroup Group;
  public Vector2 OffsetMin;
  public Vector2 OffsetMax;
  public Vector2 AnchorMin;
  public Vector2 AnchorMax;
  public Vector2 AnchoredPosition;

  public RectTransformInfo( RectTransform rt )
  {
    Transform = rt;
    Group = rt.GetComponent< CanvasGroup >();
    OffsetMin        = rt.offsetMin;
    OffsetMax        = rt.offsetMax;
    AnchorMin        = rt.anchorMin;
    AnchorMax        = rt.anchorMax;
    AnchoredPosition = rt.anchoredPosition;
  }

  public Vector2 Offset
  {
    // E.g. a snapshot at (10, 0) and a current position of (15, 0) read as (5, 0); setting (0, 0)
    // puts the rect back at the snapshot.
    get => Transform.anchoredPosition - AnchoredPosition;
    set => Transform.anchoredPosition = value + AnchoredPosition;
  }

  public float Depth
  {
    get => Transform.localPosition.z;
    set => Transform.localPosition = Transform.localPosition.XY().Z( value );
  }

  public float Alpha
  {
    // Without a CanvasGroup, alpha reads as 0 and writes are ignored.
    get => Group != null ? Group.alpha : 0;
    set { if(Group != null) Group.alpha = value; }
  }

  public Quaternion Rotation
  {
    get => Transform.localRotation;
    set => Transform.localRotation = value;
  }

  public void Apply( RectTransform rt = null, float amount = 1f )
  {
    if( rt == null ) rt = Transform;

    // An amount of 1 copies the snapshot and 0.5 moves halfway; passing another rt copies this
    // layout onto it.
    rt.anchorMin = Vector2.Lerp( rt.anchorMin, AnchorMin, amount );
    rt.anchorMax = Vector2.Lerp( rt.anchorMax, AnchorMax, amount );
    rt.offsetMin = Vector2.Lerp( rt.offsetMin, OffsetMin, amount );
    rt.offsetMax = Vector2.Lerp( rt.offsetMax, OffsetMax, amount );
  }
}

public static class RectTransformExt
{
  public static RectTransformInfo GetInfo( this RectTransform rect )
  {
    return new RectTransformInfo( rect );
  }

  public static void Offset( this RectTransform rect, Vector2 offset )
  {
    // Shifting both offsets by the same vector moves the rect without changing its size.
    rect.offsetMin += offset;
    rect.offsetMax += offset;
  }

  public static Rect GetAnchorRect( this RectTransform rect )
  {
    var min = rect.anchorMin;
    var max = rect.anchorMax;

    return Rect.MinMaxRect( min.x, min.y, max.x, max.y );
  }

  public static void SetAnchorRect( this RectTransform rect, Rect anchor )
  {
    rect.anchorMin = anchor.min;
    rect.anchorMax = anchor.max;
  }

  public static IEnumerable< T> Children< T >( this Transform transform ) where T : Transform
  {
    for( int i = 0; i < transform.childCount; i++ )
    {
      var child = transform.GetChild( i );
      // Only direct children count, and only those whose Transform is a T, such as RectTransform.
      if( child is T )
      {
        yield return (T)child;
      }
    }
  }
}
