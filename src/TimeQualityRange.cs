/*
 * Tracks a time window: Require restarts the window after it has expired, or otherwise widens it.
 * Example: Require(2) at t=1, then Require(1, 2) at t=2, gives the window 1 to 5.
 */
using UnityEngine;

public class TimeQualityRange {
	float startTime;
	float endTime = -1;
	public void Require( float duration, float delay=0 ) {
		float t = Time.time;
		if ( t > endTime ) {
			startTime = float.MaxValue;
			endTime = float.MinValue;
		}
		endTime = Mathf.Max( endTime, t + delay + duration );
		startTime = Mathf.Min( startTime, t + delay );
	}
	public bool Get() {
		float t = Time.time;
		return t >= startTime && t <= endTime;
	}
	public void RequireFrame() {
		Require( 0.1f, 0.0f );
	}
}
