using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues achievement popups and shows them one at a time, driving each UIAchievementBar until it
/// expires.
/// </summary>
public class UIAchievementsStack : MonoBehaviour
{
	public UIAchievementBar BarPrefab;

	private readonly List<UIAchievementBar> bars = new List<UIAchievementBar>();

	/// <summary>
	/// The bar takes the intercept's modifiers at once, since the caller clears the intercept
	/// right after.
	/// </summary>
	public void NotifyAchivement(Achievement item, Achievements.UpgradeIntercept intercept)
	{
		var bar = UnityExt.Instantiate(this.BarPrefab, this.transform, false);

		bar.Initialise(item, intercept);
		this.bars.Add(bar);
	}

	public void Update()
	{
		if (this.bars.Count == 0)
			return;

		var bar = this.bars[0];

		// SimUpdate shows the bar once its busy slot is granted.
		bar.SimUpdate();

		if (bar.Expired)
		{
			this.bars.RemoveAt(0);
			Destroy(bar.gameObject);
		}
	}
}
