using System;
using UnityEngine;


/// <summary>
/// The player's abilities: the Ability components below this object, in hierarchy order, unless
/// the scene sets the list.
/// </summary>
public class Abilities : MonoBehaviour
{
	private Ability[] items;

	public Ability[] Items
	{
		get
		{
			if (items == null)
				items = GetComponentsInChildren<Ability>(true);
			return items;
		}
		set { items = value; }
	}

	public void SimUpdate(TimeSpan elapsed)
	{
		bool changed = false;
		for (int i = 0; i < Items.Length; i++)
			changed |= Items[i].SimUpdate((float)elapsed.TotalSeconds);
		if (changed)
			Game.Instance.TechnologyGlobal.MarkUpgradesDirty();
	}

	/// <summary>
	/// Returns MinValue when no ability is cooling down; otherwise the time the last one is ready.
	/// </summary>
	public DateTime GetAbilityEndUTC()
	{
		DateTime endTime = DateTime.MinValue;
		for (int i = 0; i < Items.Length; i++)
		{
			var item = Items[i];
			if (!item.IsCooldown)
				continue;
			DateTime time = DateTime.UtcNow + TimeSpan.FromSeconds(-item.TimeSinceCooldownEnd);
			if (time > endTime)
				endTime = time;
		}
		return endTime;
	}

	public static void Serialize(Serializer serializer, Abilities abilities)
	{
		var items = (abilities != null ? abilities.Items : null);
		int count = serializer.SerializeInline((byte)(items != null ? items.Length : 0));
		for (int i = 0; i < count; i++)
			Ability.Serialize(serializer, items != null && i < items.Length ? items[i] : null);

		if (abilities != null && serializer.IsReading)
			Game.Instance.TechnologyGlobal.MarkUpgradesDirty();
	}
}
