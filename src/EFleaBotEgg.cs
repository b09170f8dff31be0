/*
 * A flea egg that registers with the world's mother plant once revealed. NotifySpawned and
 * NotifyCapacity both reset its spawn timer. A single grown attacking plant kills it; on death it
 * unregisters, terraforms its cell and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class EFleaBotEgg : Enemy, INotifyRevealed, ITapInteractable
{
    /// <summary>
    /// -1 means not yet registered, and NotifyRevealed only acts while it holds this value.
    /// </summary>
    private float spawnTime = -1;

    public FleaBot FleaBotPrefab;
    public float SpawnInterval = 5.0f;
    public int Capacity = 3;

    public override int Damage10 => 0;
    public override int PlantsRequiredToKill => 1;

    public float TimeSinceSpawn => time - spawnTime;
    public bool ReadyToSpawn => TimeSinceSpawn > SpawnInterval;

    public override void Initialise(World world)
    {
        base.Initialise(world);
    }

    public void Start()
    {
        // Covers eggs whose cell was already revealed before they started.
        if (this.World.GetCell(this.GridPosition).Revealed)
        {
            NotifyRevealed();
        }
    }

    public bool TapTrigger(Vector3 pos)
    {
        Game.ShowInformation("Fleas!", "Grow a plant nearby to destroy!");
        return true;
    }

    public void NotifySpawned(FleaBot bot)
    {
        spawnTime = time;
    }

    public void NotifyCapacity()
    {
        spawnTime = time;
    }

    public void NotifyRevealed()
    {
        if (spawnTime == -1)
        {
            var motherPlant = World.GetMotherPlant();
            if (motherPlant != null && !motherPlant.FleaEggs.Contains(this))
            {
                // The extra 2 s delays the first spawn. With the default 5 s interval,
                // ReadyToSpawn first turns true 7 s after reveal.
                spawnTime = time + 2.0f;
                motherPlant.FleaEggs.Add(this);
            }
        }
    }

    public override void Die()
    {
        if (World != null)
        {
            var world = this.World;
            var motherPlant = World.GetMotherPlant();

            if (motherPlant != null)
                motherPlant.FleaEggs.Remove(this);

            world.UnbindEntity(this);
            world.BeginTerraform(GridPosition);

            Destroy(this.gameObject);
        }

        // The hint appears only while the mother plant still has flea bots.
        if (World != null && World.MotherPlant != null && World.MotherPlant.FleaBots.Count > 0)
        {
            Game.ShowInformation("Fleas!", "Tap the remaining fleas to kill them!");
        }
    }
}
