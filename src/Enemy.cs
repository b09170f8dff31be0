/*
 * Base enemy that records attacking plants and dies once enough of them have grown. Update stamps
 * the death time when the number of grown attackers reaches PlantsRequiredToKill. From one second
 * later it calls Die every frame, and subclasses override Die.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MapEntity
{
    /// <summary>
    /// -1 while alive; it is set once, and IsDead reads it.
    /// </summary>
    private float attackTime = -1;

    private List<PlantFriendly> attackers = new List<PlantFriendly>();

    public virtual int Damage10 => 10;
    public virtual int PlantsRequiredToKill => 1;
    public bool IsAttacker => Damage10 > 0;
    public bool IsVulnerable => PlantsRequiredToKill > 0;
    public bool IsDead => attackTime >= 0;

    public float TimeSinceAttack => Time.time - attackTime;

    public int AttackCount => attackers.Count;

    public override void Initialise(World world)
    {
        base.Initialise(world);
    }

    public int GetDamage()
    {
        int damage = 0;
        for (int a = 0; a < attackers.Count; ++a)
        {
            if (attackers[a].HasGrown)
            {
                ++damage;
            }
        }

        return damage;
    }

    public void Update()
    {
        // With PlantsRequiredToKill 2 and three attackers, two of them grown, damage is 2, so the
        // enemy is marked now and dies a second later.
        if (PlantsRequiredToKill > 0 && GetDamage() >= PlantsRequiredToKill
                                     && attackTime == -1)
        {
            attackTime = Time.time;
        }

        if (IsDead && TimeSinceAttack > 1)
        {
            Die();
        }
    }

    public virtual void Die()
    {
        Destroy(base.gameObject);
    }

    public virtual void NotifyAttacked(PlantFriendly attacker)
    {
        if (IsDead)
        {
            Debug.LogWarning("Plant already dead!");
            return;
        }

        // Attackers are not checked for duplicates.
        attackers.Add(attacker);
    }
}
