/*
 * Moves an object seen by one camera to the same screen point in another camera, then rescales and
 * rotates it so it keeps its on-screen size and orientation there.
 */
using UnityEngine;

public static class CameraExt
{

  //https://answers.unity.com/questions/607135/convert-global-screenpoint-from-one-camera-to-anot.html
  public static void Transform( this Camera from, Transform item, Camera to )
  {
    Vector3 inWorld  = from.WorldToScreenPoint( item.position );
    Vector3 inWorld2 = from.WorldToScreenPoint( item.position + from.transform.right );
    item.position = to.ScreenToWorldPoint( inWorld );
    Vector3 inNew  = to.WorldToScreenPoint( item.position );
    Vector3 inNew2 = to.WorldToScreenPoint( item.position + to.transform.right );

    float oldSize = ( inWorld.XY() - inWorld2.XY() ).magnitude;
    float newSize = ( inNew.XY() - inNew2.XY() ).magnitude;
    // Size is the distance between the projections of the item and of a point one unit along each
    // camera's right axis; e.g. 100 pixels under from and 50 under to gives a ratio of 0.5, so the
    // scale doubles.
    item.localScale = item.localScale / ( newSize / oldSize );
    
    item.localRotation *= Quaternion.Inverse( from.transform.rotation ) * to.transform.rotation; 
  }
}
