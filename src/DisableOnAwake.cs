/*
 * Deactivates its own GameObject as soon as Awake runs.
 */
using UnityEngine;

public class DisableOnAwake: MonoBehaviour
{
  public void Awake()
  {
    this.gameObject.SetActive( false );
  }
}
