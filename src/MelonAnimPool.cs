using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lends melon animations to plants while they are active and keeps the returned ones, inactive
/// under this object, for the next plant.
/// </summary>
public class MelonAnimPool : MonoBehaviour
{
	public MelonAnim MelonAnimPrefab;

	private readonly List<MelonAnim> pool = new List<MelonAnim>();

	/// <summary>
	/// A plant that already holds an animation keeps it; without a prefab plants get none.
	/// </summary>
	public void TakeMelonAnim(ref MelonAnim anim, Plant plant)
	{
		if (anim != null || this.MelonAnimPrefab == null)
			return;

		if (this.pool.Count > 0)
		{
			anim = this.pool[this.pool.Count - 1];
			this.pool.RemoveAt(this.pool.Count - 1);
			anim.transform.SetParent(plant.transform, false);
			anim.SetLayer(plant.gameObject.layer, true);
		}
		else
		{
			anim = UnityExt.Instantiate(this.MelonAnimPrefab, plant.transform, false, true);
		}

		anim.Initialise();
		anim.gameObject.SetActive(true);
	}

	public void ReturnMelonAnim(ref MelonAnim anim)
	{
		if (anim == null)
			return;

		anim.gameObject.SetActive(false);
		anim.transform.SetParent(this.transform, false);
		this.pool.Add(anim);
		anim = null;
	}
}
