/*
 * Base class for entities bound to a world grid cell. Initialise snaps the transform's XZ position
 * to a wrapped grid point and stores the world. Game, dtime and time all read through World, so
 * they need World set first. Subclasses override GetData and SetData to save one char of state,
 * and can hook activation and destroy.
 */
using UnityEngine;

/// <summary> An entity placed on the world grid </summary>
public class MapEntity : MonoBehaviour
{
	[HideInInspector] public World World;
	[HideInInspector] public PointH GridPosition = PointH.Invalid; // "static" position to save/load
	/// <summary>
	/// -1 means no reveal. SetRevealRange reveals only when a world is set and the new range is
	/// zero or more.
	/// </summary>
	[SerializeField] int revealRange = -1; // range around the unit's position to keep uncovered in fog

	//=========================================================================

	public Game Game => World.Game;
	public int RevealRange => revealRange;
	protected double dtime => World.dtime;
	protected float time => World.time;

	//=========================================================================
	// overridable events

	public virtual void Initialise(World world)
	{
		GridPosition = world.WrapPoint(new PointH(transform.position.XZ()));
		this.World = world;
	}

	public virtual void Uninitialise() // before being destroyed
	{
	}

	public void Awake()
	{
	}

	public void SetRevealRange(int range)
	{
		if(revealRange == range) return;
		revealRange = range;
		if(World != null && revealRange >= 0)
			World.RevealRange(this.GridPosition, revealRange);
	}

	//=========================================================================

	public virtual char GetData()
	{
		return '\0';
	}

	public virtual void SetData(char edata)
	{
	}

	//=========================================================================

	public virtual void NotifyActivation(bool active)
	{
	}

	public virtual void Destroy()
	{
		Destroy(gameObject);
	}

	//=========================================================================
}
