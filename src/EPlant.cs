/*
 * An enemy plant that needs two grown attacking plants to die. On death its cell is terraformed,
 * and any friendly plant on that cell is grown by 100.
 */
using UnityEngine;

public class EPlant : Enemy, ITapInteractable
{
    public Animator Animator;
    public Transform FruitPivot;

    public override int Damage10 => 5;
    public override int PlantsRequiredToKill => 2;

    public void Awake()
    {
        base.Awake();
    }

    public void OnEnable()
    {
        // Restores the attacked look when re-enabled after at least one attacker was recorded.
        Animator.Play(AttackCount > 0 ? "Attacked" : "Flower");
    }

    public override void Die()
    {
        if (World != null)
        {
            var world = this.World;

            world.UnbindEntity(this);
            world.BeginTerraform(GridPosition);

            var friendly = world.GetCellEntity(GridPosition, true) as PlantFriendly; // Check if we have a friend plant
            if (friendly != null)
            {
                friendly.Grow(100);
            }

            Destroy(base.gameObject);
        }
    }

    public override void NotifyAttacked(PlantFriendly attacker)
    {
        // Play is skipped on an inactive animator, but the base class still records the attacker.
        if (Animator.isActiveAndEnabled)
        {
            Animator.Play("Attacked");
        }

        base.NotifyAttacked(attacker);
    }

    public bool TapTrigger(Vector3 pos)
    {
        Game.ShowInformation("Enemy", "Plant 2 plants nearby to take over.");
        return true;
    }
}
