/*
 * Instantiate extensions clone a component's GameObject while the source is briefly inactive. The
 * copy therefore starts inactive until it has been parented and, if asked, activated. SetLayer
 * sets the layer on one object or on its whole hierarchy.
 */
using UnityEngine;

public static class UnityExt
{
  public static T Instantiate<T>( this T component ) where T : Component
  {
    return Object.Instantiate( component );
  }

  /// <summary>
  /// As Object.Instantiate( original, parent ): the copy is as active as the source.
  /// </summary>
  public static T Instantiate<T>( this T component, Transform parent ) where T : Component
  {
    return Instantiate( component, parent, component.gameObject.activeSelf );
  }

  public static T Instantiate<T>( this T component, Transform parent, bool enable, bool inheritLayer = false ) where T : Component
  {
    bool enabled = component.gameObject.activeSelf;

    // Cloning an inactive source yields an inactive copy whose Awake has not run yet.
    if( enabled ) component.gameObject.SetActive( false );
    T instance = Object.Instantiate( component );
    if( enabled ) component.gameObject.SetActive( true );

    if( parent != null )
    {
      instance.transform.SetParent( parent, false );
      if( parent == component.transform.parent )
      {
        // When the parent is the same, the copy takes the source's sibling index, which places it
        // just before the source.
        instance.transform.SetSiblingIndex( component.transform.GetSiblingIndex() );
      }

      if( inheritLayer )
      {
        instance.SetLayer( parent.gameObject.layer, true );
      }
    }

    if( enable ) instance.gameObject.SetActive( true );

    return instance;
  }

  public static void SetLayer( this Component component, int layer, bool children = false )
  {
    if( children )
    {
      // Passing true includes inactive children.
      Transform[] transforms = component.GetComponentsInChildren< Transform >( true );
      foreach( Transform child in transforms )
      {
        child.gameObject.layer = layer;
      }
    }
    else
    {
      component.gameObject.layer = layer;
    }
  }
}
