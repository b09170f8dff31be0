/*
 * Binds four dynamic text slots to the game's two resource amounts and its income estimate. Each
 * slot keeps its own cache of the last value it showed, and SetValues rewrites a slot only when
 * UIGame.ChangedValue reports that the value differs from that cache. SetValues is meant to be
 * called repeatedly.
 */
using UnityEngine;

using TMPro;


public struct DT_GameResource {

	public DT_GameResource(DynamicTextSet set) : this(set.GetDynamic("R1"), set.GetDynamic("R2"), set.GetDynamic("R1Income"), set.GetDynamic("R1IMin")) { }
	public DT_GameResource(DynamicText r0, DynamicText r1, DynamicText r0I, DynamicText r0IM) {
		R0 = r0;
		R1 = r1;
		R0I = r0I;
		R0IM = r0IM;

		// The caches are seeded with -1, which is the value the first SetValues call compares the
		// displayed amounts against.
		_res0A = -1f;
		_res1A = -1f;
		_res1I = -1f;
		_res1IM = -1f;
	}

	public readonly DynamicText R0;
	public readonly DynamicText R1;

	public readonly DynamicText R0I;
	public readonly DynamicText R0IM;

	private float _res0A;
	private float _res1A;
	private float _res1I;
	private float _res1IM;

	public bool IsValid => R0.Set != null;

	public void SetValues(DynamicTextSet text, Game game) {
		if(R0.IsValid) {
			float val0 = (float)game.Resources[(ResourceID)0].GetDisplayAmount(true);
			if(UIGame.ChangedValue(ref _res0A, val0))
				R0.SetValue(UIGame.StringifyValue(val0));
		}

		if(R1.IsValid) {
			float val1 = (float)game.Resources[(ResourceID)1].GetDisplayAmount(true);
			if(UIGame.ChangedValue(ref _res1A, val1))
				R1.SetValue(UIGame.StringifyValue(val1));
		}

		// Income is estimated once and shared by both slots; the per-minute figure is the
		// per-second one times 60, so 2.5 per second shows as 150 per minute.
		if(R0I.IsValid || R0IM.IsValid) {
			float incomePerSecond = game.EstimateIncomePerSecond(true);
			float incomePerMinute = incomePerSecond * 60f;
			if(UIGame.ChangedValue(ref _res1I, incomePerSecond, true))
				R0I.SetValue(UIGame.StringifyValue(incomePerSecond, true));
			if(UIGame.ChangedValue(ref _res1IM, incomePerMinute, true))
				R0IM.SetValue(UIGame.StringifyValue(incomePerMinute, true));
		}
	}
}
