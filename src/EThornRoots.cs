/*
 * Killing a thorn root spreads death through every connected EThornRoots or EThorns, unbinding
 * each one and calling Die on it, then sets every visited cell to type 'G'.
 */
using System.Collections.Generic;
using UnityEngine;

// the "root" enemy that kills a whole patch when killed

public class EThornRoots : Enemy
{
	public override int Damage10 => 0;
	public override int PlantsRequiredToKill => 1;

	public override void Die()
	{
		base.Die();

		// kill all suroundings
		var tokill = new List<PointH>();
		tokill.Add(GridPosition);
		// The list grows inside the loop, so the fill goes on until no new thorn neighbours turn
		// up.
		for(int i = 0; i < tokill.Count; i++)
		{
			PointH cur = tokill[i];
			for(int j = 0; j < PointH.Directions.Length; j++)
			{
				PointH cp = World.WrapPoint(cur + PointH.Directions[j]);
				Enemy enemy = World.GetCellEntity(cp, true) as Enemy;
				if(enemy is EThornRoots || enemy is EThorns)
				{
					World.UnbindEntity(enemy);
					enemy.Die();
					tokill.Add(cp);
				}
			}
		}

		for(int i = 0; i < tokill.Count; i++)
			World.SetCellType(tokill[i], 'G', EntityLoadState.Initialised);
	}
}
