/*
 * Replaces the friendly plant's growth with a clock: completeTime marks when progress reaches 1
 * over a 22-hour GrowDuration, and progress is recomputed from it rather than advanced by the
 * simulation. A pick yields one unit as the ResourceSet's first argument and restarts the clock.
 * The save char holds only progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlantGH : PlantFriendly
{
	public Slider SLD_Grow;
	float completeTime;

	public float GrowDuration
	{
		get
		{
			return 22f * (60f * 60f);
		}
	}

	public float TimeTillComplete
	{
		get
		{
			return completeTime - time;
		}
	}

	public override void NotifySpawned()
	{
		base.NotifySpawned();

		// A fresh spawn starts fully grown, completed as of now.
		if (spawnTime != 0) {
			GrowthProgress = 1f;
			completeTime = time;
		}
	}

	/// <summary>
	/// Left empty, so there is no attack-state registration and no random growth on load.
	/// </summary>
	public override void PostInitialise()
	{
	}

	public override void Pick(bool isUser = false)
	{
		SetState(States.Growing);
		GrowthProgress = 0f;
		UpdateCompleteTime();

		var yield = 1;

		Game.DeliverResource(new ResourceSet(1, yield));

		if (isActiveAndEnabled) {

			var income = Game.Incomes.CoreIncomePrefab.Instantiate(World.transform.parent);
			income.transform.position = transform.position + Vector3.up;
			income.AddAmount(yield);

			var am = Scene.Instance.AudioManager;

			if (!World.IsLoading && !Game.IsBackgroundSim) {
				if (isUser) {
					am.MelonPickTap.PlayOrNull(transform.position);
				}
				else {
					am.MelonPickBot.PlayOrNull(transform.position);
				}
			}
		}

		Scene.Instance.NotifySaveAction();
	}

	public override void IdleGrow(float dt, float factor)
	{
		UpdateGrowthProgress();
	}

	public void Update()
	{
		base.Update();

		if(SLD_Grow != null) {
			SLD_Grow.transform.rotation = Quaternion.identity;
			SLD_Grow.value = Easing.PowerEase(SLD_Grow.value, GrowthProgress, 3f, Time.deltaTime * 2f, 0f);
			SLD_Grow.fillRect.gameObject.SetActive(SLD_Grow.value > 0.01f);

			float v = SLD_Grow.value;
			// finishTime is negative while growing; the slider scales up from a seed, eases while
			// growing, and bubbles for one second after completion.
			float finishTime = time - completeTime;
			SLD_Grow.transform.localScale =
				Vector3.one
				* 0.005f * (
					GrowthProgress < 0.01f ? Easing.PowerOut(0.6f, 1f, 2f, v) : //Seed
					finishTime < 0 ? Easing.PowerIn(0.6f, 0.7f, 10f, Mathf.InverseLerp(0.7f, 1f, v)) ://Grow
								Easing.BubbleEase(0.7f, 1f, 1f, 5f, Mathf.InverseLerp(0f, 1f, finishTime))); //Finish
		}
	}

	void UpdateGrowthProgress()
	{
		// With 11 of the 22 hours left, progress is 1 - 39600/79200 = 0.5.
		GrowthProgress = Mathf.Clamp01(1f - (completeTime - time) / GrowDuration);
	}

	void UpdateCompleteTime()
	{
		// A grown plant is dated EstimatedPickDuration seconds past completion.
		if (GrowthProgress >= 1f)
			this.completeTime = time - EstimatedPickDuration;
		else
			this.completeTime = time + GrowDuration * (1f - GrowthProgress);
	}

	public override char GetData()
	{
		UpdateGrowthProgress();

		// Progress maps onto 1..127, so 0 stores 1 and 1 stores 127; SetData adds ±0.5 jitter
		// except at 127, which restores exactly 1.
		return (char) Mathf.Clamp(Mathf.RoundToInt(GrowthProgress * 126f + 1f), 1, 127);
	}

	public override void SetData(char edata)
	{
		GrowthProgress = edata == 127 ? 1 : ((edata - 1 + UnityEngine.Random.value - 0.5f) / 126f);

		UpdateCompleteTime();
	}
}
