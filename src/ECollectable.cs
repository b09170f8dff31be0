/*
 * A bonus pickup on the map. When triggered, it sets its cell type, briefly delays any plant cost
 * marker on that cell, reports the bonus with its index to the game and destroys itself.
 */
using UnityEngine;

public class ECollectable : MapEntity, IInteractable, ITapInteractable, INotifyRevealed
{
    private float moveTime;
    private Vector3 moveTarget;
    private Vector3 initialPos;
    private int index;

    public override void Initialise(World world)
    {
        base.Initialise(world);

        // index comes from SetData, which stores the entity's data character as its numeric code.
        if (world.Planet.IsCollectableEnabled(index))
        {
            this.World.SetCellType(GridPosition, 'A');
        }
    }

    public void Trigger()
    {
        if (this.Game == null)
        {
            Debug.LogError(string.Concat("Attempted to trigger ", this, " when unbound"));
        }

        // World is kept in a local because the entity is unbound before the remaining calls.
        var world = World;

        this.World.UnbindEntity(this);
        world.SetCellType(GridPosition, 'G');

        EPlantCost plantCost = world.GetCellEntity_Wrap(GridPosition, true) as EPlantCost;
        if (plantCost != null)
        {
            // Pushes that marker's spawn time 2 s forward, which holds it at zero scale until
            // then.
            plantCost.Delay(2.0f);
        }

        world.Game.NotifyBonusCollect(world.Planet, index, this);
        Destroy(gameObject);
    }

    public bool TapTrigger(Vector3 pos)
    {
        Game.ShowInformation("Bonus", "Grow a plant nearby to gain this bonus.");
        return true;
    }

    public void NotifyRevealed()
    {
        if (this.World.IsLoaded)
        {
            Game.Coordinator.NotifyCollectableFound(this);
        }
    }

    public void Update()
    {
        float t = Time.time - moveTime;
    }

    public override void SetData(char edata)
    {
        index = edata;
    }
}
