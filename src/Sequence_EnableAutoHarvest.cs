using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows that a world now harvests its vines by itself: the cells of the plants with vines are
/// highlighted and the info panel says so; after Duration seconds the highlight is cleared.
/// </summary>
public class Sequence_EnableAutoHarvest : MonoBehaviour
{
	public float Duration = 3f;

	World world;
	float beginTime;

	public void Initialise(World _world)
	{
		world = _world;
		beginTime = Time.time;

		List<PointH> cells = new List<PointH>();
		for (int i = 0; i < world.Entities.Count; i++)
		{
			PlantFriendly plant = world.Entities[i] as PlantFriendly;
			if (plant != null && plant.HasVines)
				cells.Add(plant.GridPosition);
		}
		PointH[] ary = cells.ToArray();
		world.WorldManager.HexOutline.UpdateWithHexes(ary);
		world.WorldManager.HexHighlight.UpdateWithHexes(ary);

		world.Game.GameUI.World.InfoTracker.Show("Auto harvest", "Vines on this planet now harvest their melons by themselves!");
		Scene.Instance.AudioManager.SFX_Juice.PlayOrNull();
		gameObject.SetActive(true);
	}

	public void Update()
	{
		if (Time.time - beginTime < Duration)
			return;
		if (world != null)
			world.SetHighlight(' ');
		gameObject.SetActive(false);
	}
}
