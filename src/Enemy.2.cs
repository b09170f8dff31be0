using UnityEngine;

public class Enemy : Plant, ITapInteractable
{
	public virtual int Damage10 => 10; // minimum damage per second
	public virtual int PlantsRequiredToKill => -1; // negatice means must be attacked by any damage

	public bool TapTrigger(Vector3 pos)
	{
		return false;
	}

	//=======================

	new public void NotifyActivation(bool active)
	{
		base.NotifyActivation(active);
		if(active)
			World.ActiveEnemyCount++;
		else
			World.ActiveEnemyCount--;
	}

	public virtual void Die()
	{
		Destroy(gameObject);
	}
}
