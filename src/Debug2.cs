using UnityEngine;

public class Debug2: MonoBehaviour
{
  public static void Log( string msg )
  {
#if !MOD && !CHEATS_OFF
    Debug.Log( msg );
#endif
  }

  public static void LogWarning( string msg )
  {
#if !MOD && !CHEATS_OFF
    Debug.LogWarning( msg );
#endif
  }

  public static void LogError( string msg )
  {
#if !MOD && !CHEATS_OFF
    Debug.LogError( msg );
#endif
  }
}
