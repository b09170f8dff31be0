/*
 * Easing math for animation, in three groups. Curve functions map a 0..1 lerp between from and to.
 * Step functions move a current value toward a target on each call. Stateful helpers turn a curve
 * into the fraction of the remaining distance to cover this frame. The curves are pure and share
 * no state, so Stateful callers keep their own elapsed time. LerpFromPowerInOut inverts PowerInOut
 * to recover a lerp from a value.
 */
using UnityEngine;

public static class Easing
{
  public const float FirstBounceDuration = 1f / 2.75f;

  public static float PowerEase( float from, float to, float power, float amount, float choke = 0f )
  {
    // Distance plus choke is taken to the 1/power root, reduced by amount and raised back, so each
    // call steps a fixed amount in root space; e.g. from 10 to 0, power 2, amount 1: sqrt(10) is
    // 3.16, minus 1 is 2.16, squared gives 4.68.
    float dm = Mathf.Pow( Mathf.Abs(from - to) + choke, 1f / power );

    dm = Mathf.Max( dm - amount, 0f );
    float v = to + (from < to ? -1 : 1) * Mathf.Max( Mathf.Pow( dm, power ) - choke, 0f );
    // If the step did not move the value, it snaps to the target instead of stalling.
    if( v == from ) v = to;

    return v;
  }

  public static Vector2 PowerEase( Vector2 from, Vector2 to, float power, float amount )
  {
    Vector2 delta = to - from;

    float mag = delta.magnitude;
    // Coincident points return the target at once, which avoids dividing by a zero magnitude.
    if( mag <= float.Epsilon ) return to;

    float dm = PowerEase( mag, 0f, power, amount, 0f );
    return to - delta * dm / mag;
  }
  public static Vector3 PowerEase( Vector3 from, Vector3 to, float power, float amount )
  {
    Vector3 delta = to - from;

    float mag = delta.magnitude;
    if( mag <= float.Epsilon ) return to;

    float dm = PowerEase( mag, 0f, power, amount, 0f );
    return to - delta * dm / mag;
  }

  public static float Stateful( float time, float dt, float duration, System.Func<float,float,float,float,float> fn, float power = 2 )
  {
    if( dt == 0f ) return time >= duration ? 1 : 0;

    // fn(1, 0, ...) gives the share still left. prev holds it after this step and curr before it,
    // so (curr - prev) / curr is the fraction of the remaining distance to cover now. A zero dt
    // snaps to 0 or 1.
    float prev = fn( 1f, 0f, power, Mathf.Clamp01( ( time - 0 ) / duration ) );
    float curr = fn( 1f, 0f, power, Mathf.Clamp01( ( time - dt ) / duration ) );

    return curr > 0 ? ( ( curr - prev ) / curr ) : 1f;
  }

  public static float StatefulLinear( float time, float dt, float duration )
  {
    if( dt == 0f ) return time >= duration ? 1 : 0;

    // Here both hold progress rather than remainder; e.g. duration 1, time 0.5, dt 0.25 gives (0.5
    // - 0.25) / (1 - 0.25), one third of what is left.
    float prev = Mathf.Clamp01( time / duration );
    float curr = Mathf.Clamp01( ( time - dt ) / duration );

    return curr < 1 ? ( ( prev - curr ) / ( 1f - curr ) ) : 1f;
  }

  public static float StatefulPowerIn( float time, float dt, float duration, float power = 2 )
  {
    if( dt == 0f ) return time >= duration ? 1 : 0;

    float prev = PowerIn( 1f, 0f, power, Mathf.Clamp01( ( time - 0 ) / duration ) );
    // E.g. power 2, duration 1, time 0.5, dt 0.5: curr is 1 and prev is 0.75, giving 0.25, which
    // is exactly 0.5 squared.
    float curr = PowerIn( 1f, 0f, power, Mathf.Clamp01( ( time - dt ) / duration ) );

    return curr > 0 ? ( ( curr - prev ) / curr ) : 1f;
  }

  public static float StatefulPowerOut( float time, float dt, float duration, float power = 2 )
  {
    if( dt == 0f ) return time >= duration ? 1 : 0;

    float prev = PowerOut( 1f, 0f, power, Mathf.Clamp01( ( time - 0 ) / duration ) );
    float curr = PowerOut( 1f, 0f, power, Mathf.Clamp01( ( time - dt ) / duration ) );

    return curr > 0 ? ( ( curr - prev ) / curr ) : 1f;
  }

  public static float StatefulPowerInOut( float time, float dt, float duration, float power = 2 )
  {
    if( dt == 0f ) return time >= duration ? 1 : 0;

    float prev = PowerInOut( 1f, 0f, power, Mathf.Clamp01( ( time - 0 ) / duration ) );
    float curr = PowerInOut( 1f, 0f, power, Mathf.Clamp01( ( time - dt ) / duration ) );

    return curr > 0 ? ( ( curr - prev ) / curr ) : 1f;
  }

  //https://gamedev.stackexchange.com/questions/704/resources-for-techniques-to-make-movements-in-games-look-natural-and-fun/1134#1134
  // lerp = 0..1 (0=begin, 1=end)
  public static float SlerpOut( float from, float to, float lerp )
  {
    lerp = 1f - lerp;
    return from + ( to - from ) * ( 1f - lerp * lerp );
  }

  public static float SlerpIn( float from, float to, float lerp )
  {
    return from + ( to - from ) * ( lerp * lerp );
  }


  public static float PowerIn( float from, float to, float power, float lerp )
  {
    return from + ( to - from ) * Mathf.Pow( lerp, power );
  }

  public static float PowerOut( float from, float to, float power, float lerp )
  {
    return from + ( to - from ) * ( 1f - Mathf.Pow( 1f - lerp, power ) );
  }

  public static float ConstantRate( float from, float to, float amount )
  {
    if( Mathf.Abs( from - to ) < amount ) return to;
    return from + System.Math.Sign( to - from ) * amount;
  }

  public static float BackOut( float from, float to, float amplitude, float lerp )
  {
    float f = 1 - (lerp);
    // At lerp 0, f is 1 and the sine is zero, giving from; at lerp 1 it gives to; in between, the
    // sine term carries the value past to.
    return to + ( from - to ) * ( f*f*f - ( f * amplitude * Mathf.Sin( f * Mathf.PI ) ) );
  }

  public static float BackIn( float from, float to, float amplitude, float lerp )
  {
    float f = ( lerp );
    return from + ( to - from ) * ( f*f*f - ( f * amplitude * Mathf.Sin( f * Mathf.PI ) ) );
  }

  public static float BubbleEase( float from, float to, float amplitude, float pulses, float lerp)
  {
    float p = ( lerp ) * ( pulses ) * 2f * Mathf.PI;
    // The cosine swings pulses times over the curve while (amplitude / 2) ^ (10 * lerp) scales the
    // swing; at lerp 0 the result is from.
    return to + ( from - to ) * Mathf.Pow( ( amplitude ) / 2.0f, 10.0f * ( lerp ) ) * Mathf.Cos( p );
  }

  public static float PowerInOut( float from, float to, float power, float lerp )
  {
    // E.g. power 2, lerp 0.25: 0.5 squared over 2 is 0.125; the second half mirrors the first
    // about 0.5.
    return Mathf.Lerp( from, to, ( lerp < 0.5f ) ? Mathf.Pow( lerp * 2, power ) / 2 : 1 - Mathf.Pow( ( 1 - lerp ) * 2, power ) / 2 );
  }

  // https://easings.net/#easeOutBounce
  public static float Bounce( float from, float to, float t)
  {
    const float n1 = 7.5625f;
    float d = to - from;

    if( t < FirstBounceDuration )
    {
      // 7.5625 times (1 / 2.75) squared is 1, so this first arc reaches to at its boundary; later
      // branches recentre t on the middle of their segment.
      return d * ( n1 * t * t ) + from;
    }
    else if( t < 2f / 2.75f )
    {
      return d * (n1 * (t -= 1.5f / 2.75f) * t + 0.75f) + from;
    }
    else if( t < 2.5f / 2.75f )
    {
      return d * (n1 * (t -= 2.25f / 2.75f) * t + 0.9375f) + from;
    }
    else
    {
      return d * (n1 * (t -= 2.625f / 2.75f) * t + 0.984375f) + from;
    }
  }
  
  
  //http://answers.unity.com/answers/1266461/view.html
  private static float LerpFromPowerIn( float value, float power )
  {
    return Mathf.Pow( value, 1 / power );
  }

  private static float LerpFromPowerOut( float value, float power )
  {
    return 1 - Mathf.Pow( 1 - value, 1 / power );
  }
  public static float LerpFromPowerInOut(float value, float power) 
  {
    // Inverts PowerInOut half by half; e.g. value 0.125 at power 2 gives sqrt(0.25) * 0.5 = 0.25,
    // the lerp from the PowerInOut example.
    if( value < 0.5f )
    {
      return LerpFromPowerIn( value / 0.5f, power ) * 0.5f;
    }
    else
    {
      return LerpFromPowerOut( ( value - 0.5f ) / 0.5f, power ) * 0.5f + 0.5f;
    }
  }
}
