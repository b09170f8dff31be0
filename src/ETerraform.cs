/*
 * A terraform marker counts down to a completion time, shows the remaining seconds, and then
 * converts its cell through Perform. Tapping an idle marker starts it through BeginTerraforming,
 * and tapping a running one moves completeTime earlier. LateUpdate recomputes the duration each
 * frame and only ever lowers completeTime. It also animates the text, scale and glow. The first
 * time completion passes, it unbinds the marker, notifies the game, calls Perform with a
 * one-second plant delay and destroys the marker half a second later. GetData and SetData store
 * the remaining fraction of the duration in one char.
 */
using TMPro;
using UnityEngine;

public class ETerraform : MapEntity, ITapInteractable
{
	/// <summary>
	/// -1 means terraforming has not been triggered; IsTriggered and IsTerraforming both test this
	/// value.
	/// </summary>
	[System.NonSerialized] double completeTime = -1;
	[System.NonSerialized] double startTime = -1; // start time
	[System.NonSerialized] public float Duration = 50;
	/// <summary>
	/// The label shows TimeTillComplete times DFactor. With a base duration of 50 and a speed
	/// factor of 2, Duration is 25 but the label starts at "50s".
	/// </summary>
	[System.NonSerialized] public float DFactor = 1; // density factor (modifier) 
	[System.NonSerialized] bool isCritical;

	bool done;
	/// <summary>
	/// Stays -1 until KickDirt is called; LateUpdate does no dirt work before then.
	/// </summary>
	float kickDirtTime = -1;
	/// <summary>
	/// Starts far in the past, so the tap bob in LateUpdate is off until the first tap.
	/// </summary>
	float tapTime = -100;
	public int Id;
	public TextMeshPro Text;
	public SpriteRenderer GlowSprite;
	Vector3 textLPos;
	public Transform NonGlowContent;
	public ParticleSystem DirtParticles;

	//=========================================================================

	public bool IsCritical => isCritical;
	public bool IsTriggered => completeTime != -1;
	public bool IsTerraforming => completeTime >= 0;
	public bool IsComplete => IsTerraforming && dtime > completeTime;

	public float TimeSinceStart => (float) (dtime - startTime);
	public float TimeTillComplete => (float) (completeTime - dtime);
	public float TimeSinceComplete => (float) (dtime - completeTime);
	public float TimeSinceTap => UnityEngine.Time.time - tapTime;

	public void Awake()
	{
		base.Awake();
		// The resting text position is kept so that both bobs are applied as offsets from it.
		textLPos = Text.transform.localPosition;
	}

	//=========================================================================

	public bool TapTrigger(Vector3 pos)
	{
		// Each tap while running takes 0.2 × TapFactor seconds off; at TapFactor 1, five taps save
		// one second.
		if(IsTerraforming && !IsComplete)
		{
			tapTime = UnityEngine.Time.time;
			completeTime -= 0.2f * World.TechnologyState.TapFactor;
			if(World != null)
				World.EmitDirtAt(pos, 5, 0.1f);
			Scene.Instance.AudioManager.ToolSounds[Id].TerraformTap.PlayOrNull();
		}
		else if(!IsTriggered)
			BeginTerraforming();
		else
			return false;
		return true;
	}

	//=========================================================================

	public void BeginTerraforming(bool critical = false, bool isLoadRestore = false)
	{
		if(IsTerraforming)
		{ Debug.Log("Already terraform"); return; }

		Map.Cell cell = World.GetCell(GridPosition);
		CellType ct = World.GetCellType(cell);
		// isCritical must be set before ComputeDuration, which reads it. A critical marker gets a
		// duration of 1 and a factor of 1.
		isCritical = critical;
		startTime = dtime;
		this.Duration = ComputeDuration(ct, out this.DFactor);
		completeTime = dtime + this.Duration;

		Game.WorldManager.Decorations.ClearDecorations(World, GridPosition);

		// A restore from a save skips the critical notification but still tints the mesh and
		// reports the start.
		if(isCritical && !isLoadRestore) Game.NotifyCriticalAt(GridPosition);
		if(critical)
		{
			foreach(var mr in NonGlowContent.GetComponentsInChildren<MeshRenderer>())
				mr.material.color = new Color(1, 0.9f, 0.2f);
		}
		Game.NotifyTerraformBegin(World, GridPosition, this, isLoadRestore);
	}

	float ComputeDuration(CellType cellType, out float factor)
	{
		factor = isCritical ? 1 : World.TechnologyState.TerraformSpeedFactor;
		// Example: Terraform.Duration 40, tool factor 0.5 and speed factor 2 give 40 × 0.5 / 2 =
		// 10 time units, with factor 2.
		return isCritical ? 1 : cellType.Terraform.Duration * World.TechnologyState.GetToolDurationFactor(Id) / factor;
	}

	public void LateUpdate()
	{
		Text.gameObject.SetActive(IsTerraforming);
		if(IsTerraforming)
		{
			Map.Cell cell = World.GetCell(GridPosition);
			CellType ct = World.GetCellType(cell);
			float newd = ComputeDuration(ct, out this.DFactor);
			// Taking the minimum lets a higher speed factor shorten the remaining time at once,
			// while a lower one never lengthens it. Time already removed by taps stays removed.
			completeTime = System.Math.Min(completeTime, dtime + newd); // hack to make speedups work

			Text.text = isCritical? "Critical" : (TimeTillComplete > 0? Mathf.Ceil(this.TimeTillComplete * DFactor).ToString("0") + "s" :
				"0s");

			if(TimeTillComplete > 0)
			{
				// timeN is 1 minus the fractional part of the shown seconds, e.g. 3.25 → 0.75. It
				// drops back to about 0 each time the shown number ticks down, so the decaying bob
				// restarts every second.
				float timeN = 1 - TimeTillComplete * DFactor % 1;
				Text.transform.localPosition = textLPos + Vector3.down * 0.2f * Mathf.Sin(30 * timeN) * Mathf.Pow(0.001f, timeN);
				if(TimeSinceTap < 1)
				{
					// The tap bob uses the same decaying sine and runs for one second after each
					// tap.
					Text.transform.localPosition += Vector3.down * 0.2f * Mathf.Sin(30 * TimeSinceTap) * Mathf.Pow(0.001f, TimeSinceTap);
				}
			}
			else
			{
				// downscale when cooked(?)
				Text.transform.localScale =
					Vector3.one * Easing.PowerIn(1, 0f, 3, Mathf.InverseLerp(0, 0.5f, TimeSinceComplete));
			}

			float scale = 1;
			// scale up a minimum of 0.5 seconds
			if(TimeSinceStart < 0.5f)
			{
				// Over the first 0.5 seconds of TimeSinceStart the content eases up from zero.
				scale *= Easing.BubbleEase(0, 1, 0.5f, 3, Mathf.InverseLerp(0, 0.5f, TimeSinceStart));
			}
			if(this.TimeSinceComplete > 0)
			{
				// After completion the content shrinks to zero within 0.2 seconds.
				scale *= Easing.PowerIn(1f, 0f, 3, Mathf.InverseLerp(0, 0.2f, TimeSinceComplete));
			}

			NonGlowContent.localScale = Vector3.one * scale;
			GlowSprite.gameObject.SetActive(TimeSinceComplete > 0);
			
			if(GlowSprite.gameObject.activeSelf)
			{
				// The glow is only active after completion. The fade-in range starts at -0.3, so
				// the fade-in factor is already 0.75 along when the glow appears. It then fades
				// out between 0.1 and 0.5 seconds.
				GlowSprite.color = GlowSprite.color.SetA(
					Easing.PowerIn(0, 1, 2, Mathf.InverseLerp(-0.3f, 0.1f, TimeSinceComplete)) * // in
					Easing.PowerOut(1, 0, 3, Mathf.InverseLerp(0.1f, 0.5f, TimeSinceComplete))); // out
			}

			// LateUpdate keeps running during the 0.5-second destroy delay; done makes the
			// completion step happen only once.
			if(TimeTillComplete < 0 && !done)
			{
				done = true;
				World world = World;
				World.UnbindEntity(this); // remove myself

				Game.NotifyTerraformEnd(world, GridPosition, this);

				// short keep alive so the animation can finish
				Perform(world, GridPosition, 1);
				Destroy(gameObject, 0.5f);
			}

			// let the decorations bump
			if(TimeTillComplete > 0.1f) // don't play on the last second to allow mowers to trigger
			{
				float lastTime = UnityEngine.Time.time - UnityEngine.Time.deltaTime;
				float now = UnityEngine.Time.time;
				// l and r are 0.15-second bins. They differ when a bin boundary is crossed this
				// frame, so without particles dirt is emitted about every 0.15 seconds for 0.5
				// seconds after KickDirt.
				int l = Mathf.FloorToInt(lastTime / 0.15f);
				int r = Mathf.FloorToInt(now / 0.15f);
				if(kickDirtTime >= 0)
				{
					if(DirtParticles != null)
					{
						var em = this.DirtParticles.emission;
						// With a particle system present, emission is simply on for the 0.5
						// seconds after the last kick.
						em.enabled = UnityEngine.Time.time < kickDirtTime + 0.5f;
					}
					else if(UnityEngine.Time.time < kickDirtTime + 0.5f && l != r)
					{
						World.EmitDirtAt(transform.position, 5, 0.1f);
					}
				}
			}
		}
	}

	//=========================================================================

	public static void Perform(World world, PointH cpos, float delay = 0, char target = '\0')
	{
		cpos = world.WrapPoint(cpos);
		CellType cellType = world.GetCellType(world.GetCell(cpos));
		// A target of '\0' means the cell type's own terraform target is used.
		if(target == '\0')
			target = cellType.Terraform.Target;

		// convert done planting areas to something random: wild greens
		if(target == 'G' && !world.ComputeIsPlantableRange(cpos))
			target = 'g';

		world.SetCellType(cpos, target, EntityLoadState.Initialised);

		// apply start delay to plants
		if(delay != 0)
		{
			// The entity is looked up again after SetCellType, so the delay applies to whatever
			// entity the new cell type created.
			EPlantCost plantCost = world.GetCellEntity(cpos, true) as EPlantCost;
			if(plantCost != null)
				plantCost.Delay(delay);
		}

		if(target == 'P')
		{
			PlantFriendly plantEnt = world.GetCellEntity(cpos, true) as PlantFriendly;
			// call plant
			plantEnt.NotifySpawned();
		}
	}

	public void PlayTickSound()
	{
		if(Game.IsBackgroundSim || this.IsComplete) return;
		var cam = Scene.Instance.CameraManager.MainCamera;
		if(cam == null || !cam.isActiveAndEnabled) return;

		var viewpos = cam.WorldToViewportPoint(this.transform.position);
		// The tick plays only when the marker's viewport position is inside 0..1 on both axes.
		if(viewpos.x < 0 || viewpos.y < 0 || viewpos.x > 1 || viewpos.y > 1) return;
		Scene.Instance.AudioManager.ToolSounds[this.Id].TerraformTick.PlayOrNull();
	}

	public void KickDirt()
	{
		this.kickDirtTime = UnityEngine.Time.time;
	}

	//=========================================================================

	public void PlayParticles()
	{
		DirtParticles.Play();
	}

	//=========================================================================

	public override char GetData()
	{
		// Example: 12.5 time units left of 50 gives 255 × 0.25 = 63.75, which rounds to 64. The
		// clamp to at least 1 keeps an overdue marker from storing '\0', which MapEntity.GetData
		// returns.
		return (char) Mathf.Clamp(Mathf.RoundToInt(255 * TimeTillComplete / Duration), 1, 255);
	}

	public override void SetData(char edata)
	{
		// The restore call recomputes Duration for the current speed factors before the saved
		// fraction is applied.
		this.BeginTerraforming(false , true);
		// Setting startTime one unit back puts TimeSinceStart past 0.5, so a restored marker skips
		// the scale-up.
		startTime = dtime - 1;
		// Example: stored 64 with Duration 50 gives 50 × 64 / 255 ≈ 12.55 time units left.
		completeTime = dtime + Duration * edata / 255f;
	}
}
