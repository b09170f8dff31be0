/*
 * Rubble on a grid cell loses health with each tap, wobbles briefly, and once its health is gone
 * sinks, fades its shadows and removes itself. TapTrigger stores the tap time and a small random
 * tilt, and Update animates that tilt over the next 0.6 seconds. Once Health is zero or below,
 * Update sinks the visuals over 0.3 seconds counted from the last tap and then calls Kill. Kill
 * either hands the cell to the coordinator, or starts the cell's terraform, or sets the cell to
 * type 'D'.
 */
using UnityEngine;

/// <summary> entity that represents being occupied by rubble </summary>
public class ERubble : MapEntity, ITapInteractable
{
	public float Health = 5;
	float lastTapTime = 0;
	Quaternion tapRotation = Quaternion.identity;
	public Transform Visuals;
	public ScarInstance[] Shadows;
	public SpriteRenderer ShadowSprite;
	/// <summary>
	/// Both the tap wobble and the collapse animation are timed from this value.
	/// </summary>
	public float TimeSinceLastTap => UnityEngine.Time.time - lastTapTime;
	public bool IsCleared => Health <= 0;

	new public void Awake()
	{
		base.Awake();
	}

	//=========================================================================

	public bool TapTrigger(Vector3 pos)
	{
		// Rubble that is already cleared does not take the tap.
		if(Health <= 0)
			return false;

		// Health above 100 marks rubble that cannot be cleared: the tap is taken, but health stays
		// as it is.
		if(Health > 100) // above the hp threshold
		{
			Game.ShowInformation("Collapsed", "This rubble cannot be cleared");
			return true;
		}

		lastTapTime = UnityEngine.Time.time;
		World.EmitDirtAt(transform.position, 5, 1);
		// With TapFactor 2, Health 5 falls 5 → 3 → 1 → -1, so the third tap clears it.
		if(Game.AllowClearRubble)
			Health -= 1 * World.TechnologyState.TapFactor;
		// The integer Range returns -5 to 4 degrees; the upper bound is excluded.
		tapRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-5, 5), Vector3.up);
		Scene.Instance.AudioManager.RubbleTap.PlayOrNull(pos);
		return true;
	}

	//=========================================================================

	new public void Update()
	{
		if(tapRotation != Quaternion.identity)
		{
			// Last frame's eased offset is undone and this frame's is applied, so each frame only
			// the change in the tilt lands on localRotation.
			float lastRatio = Easing.BubbleEase(0, 1, 1, 5, Mathf.InverseLerp(0, 0.6f, TimeSinceLastTap - UnityEngine.Time.deltaTime));
			float ratio = Easing.BubbleEase(0, 1, 1, 5, Mathf.InverseLerp(0, 0.6f, TimeSinceLastTap));
			transform.localRotation *= Quaternion.Inverse(Quaternion.LerpUnclamped(Quaternion.identity, tapRotation, lastRatio)) * 
				Quaternion.LerpUnclamped(Quaternion.identity, tapRotation, ratio);
			if(TimeSinceLastTap >= 0.6f)
				tapRotation = Quaternion.identity;
		}

		if(Health <= 0)
		{
			Visuals.localPosition = Vector3.up * Easing.PowerIn(0, -1, 2, Mathf.InverseLerp(0, 0.3f, TimeSinceLastTap));

			// shrink shadows
			float scN = Easing.StatefulPowerIn(TimeSinceLastTap, UnityEngine.Time.deltaTime, 0.3f, 2);
			// Each shadow eases toward half scale and zero alpha by the same stateful step.
			for(int i = 0; i < Shadows.Length; i++)
			{
				var shadow = Shadows[i];
				shadow.transform.localScale = Vector3.Lerp(shadow.transform.localScale, Vector3.one * 0.5f, scN);
				shadow.Color = shadow.Color.SetA(Mathf.Lerp(shadow.Color.a, 0, scN));
			}
			if(ShadowSprite != null)
			{
				ShadowSprite.transform.localScale = Vector3.Lerp(ShadowSprite.transform.localScale, Vector3.zero, scN);
				var col = ShadowSprite.color;
				col.a = Mathf.Lerp(col.a, 0, scN);
				ShadowSprite.color = col;
			}

			// If NotifyRubbleCleared returns true, Kill returns early, and later frames call it
			// again while Health stays at zero or below.
			if(TimeSinceLastTap >= 0.3f)
				Kill();
		}
	}

	public void Kill()
	{
		if(Game.Coordinator.NotifyRubbleCleared(GridPosition, this))
			return;

		World world = this.World;
		// remove self
		if(World.GetCellEntity(GridPosition, true) == this)
			World.UnbindEntity(this);

		var cell = world.GetCell_Wrap(GridPosition);
		CellType oldType = world.GetCellType(cell.Type);
		// The cell type's terraform setting decides whether the cell starts terraforming or
		// becomes 'D' right away.
		if(oldType.Terraform.IsValid)
			world.BeginTerraform(GridPosition);
		else
			world.SetCellType(GridPosition, 'D', EntityLoadState.Initialised);

		Destroy(gameObject);
	}
}
