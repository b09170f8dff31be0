/*
 * Turns pointer gestures on the planet map into game actions: killing flea bots, tap interactions,
 * harvesting, growing, planting, terraforming and camera panning. A gesture always runs
 * BeginInteraction, then UpdateInteraction on each move, then EndInteraction or CancelInteraction,
 * and all of them share the Input struct. BeginInteraction picks a mode from what lies under the
 * press, a drag or a long hold can switch that mode, and a release that nothing has consumed is
 * resolved as a tap. A successful harvest also starts a timed chain that Update advances each
 * frame. A small camera nudge is held from the press until the gesture ends or is cancelled.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameActions : MonoBehaviour
{
	public enum InputModes
	{
		None = 0,
		Interact,
		Harvest,
		Terraform,
		Plant,
		PlantContext,
		CameraPan,
		Flea
	}

	/// <summary>
	/// State for one gesture, replaced whole by each call to the private BeginInteraction. IsActive
	/// means the gesture is already consumed or running (pan, flea kill, context menu, handled
	/// tap), which blocks the drag switch and the tap handling at release.
	/// </summary>
	public struct InputData
	{
		public InputModes Mode;
		public bool IsActive;

		public float BeginTime;

		public MapEntity Entity;

		/// <summary>
		/// Uses scaled game time, so the 0.25 s hold test in UpdateInteraction follows time scale.
		/// </summary>
		public float TimeSinceBegin
		{
			get
			{
				return Time.time - this.BeginTime;
			}
		}
	}

	/// <summary>
	/// Cells checked by Hittest relative to the projected cell, so a flowered plant standing in one
	/// of these neighbours can be hit even though the pointer's ground point is in another cell.
	/// </summary>
	public static readonly PointH[] HittestOffsets = new PointH[]
	{
		new PointH(-1, -1), new PointH(0, -1),
	};

	/// <summary>
	/// Negative until the first chain starts; Update ignores the chain while it is negative.
	/// </summary>
	private float chainTime = -1.0f;

	/// <summary>
	/// Plants the running chain may still pick; zero means no chain is running.
	/// </summary>
	private int chainCount;
	private PointH chainPos;
	private int chainDist;

    [HideInInspector]
	public UIWorld GameUI;
	public DLG_PlantContextMenu PlantContext;

	public Game Game
	{
		get
		{
			return this.GameUI.Game;
		}
	}

	public WorldManager WorldManager
	{
		get
		{
			return this.Game.WorldManager;
		}
	}

	/// <summary>
	/// Camera nudge held during a press; null when none is running, so BeginInteraction creates at
	/// most one.
	/// </summary>
	private CameraManager.Modification cameraModification;

	/// <summary>
	/// Game and WorldManager go through GameUI, so both are unusable before this runs.
	/// </summary>
	public void Awake()
	{
		this.GameUI = this.GetComponentInParent<UIWorld>();
	}

	public void Update()
	{
		// Chain harvest: the pick radius grows as HexHSize * elapsed / 0.1, so after 0.3 s it
		// covers three hex widths. Every ready plant inside the radius is picked until the count
		// runs out, and the chain is cancelled after one second.
		if (this.chainCount > 0 && this.chainTime >= 0)
		{
			var chainTime = Time.time - this.chainTime;
			var maxDist = (PointH.HexHSize * chainTime) / 0.1f;
			var world = this.WorldManager.World;

			for (var i = 0; i < world.Entities.Count; ++i)
			{
				var plant = world.Entities[i] as PlantFriendly;
				if (plant == null) continue;
				if (!plant.IsReadyForPick) continue;
				// Squared distances are compared, and chainPos is converted to world XZ so it can
				// be compared with plant positions.
				if ((this.chainPos.ToVector2() - plant.transform.position.XZ()).sqrMagnitude > maxDist * maxDist) continue;

				plant.Pick(true);

				this.chainCount--;
				if (this.chainCount <= 0) break;
			}

			if (chainTime > 1f)
			{
				this.CancelChain();
			}
		}
	}

	/// <summary>
	/// Resets the gesture to the given mode with IsActive false. Entering CameraPan also calls
	/// TimeQuality.Require(0.5f, 0f), as panning in UpdateInteraction does.
	/// </summary>
	private void BeginInteraction(InputModes mode, MapEntity entity = null)
	{
		this.Input = new InputData()
		{
			Mode = mode,
			IsActive = false,

			BeginTime = Time.time,

			Entity = entity,
		};

		if (mode == InputModes.CameraPan)
		{
			Scene.Instance.TimeQuality.Require(0.5f, 0f);
		}
	}

	/// <summary>
	/// Runs on press and is ignored during a conversation. The mode is reset to None first, so if
	/// no branch below matches, the release can still harvest, grow or plant, but nothing happens
	/// while the pointer moves.
	/// </summary>
	public void BeginInteraction(Performance performance)
	{
		if (Coordinator.HasActiveConversation)
		{
			performance.Cancel();
			return;
		}

		this.BeginInteraction(InputModes.None);

		// Stops any automatic camera centring so it does not fight a pan by the user.
		if (this.Game.AllowCameraPan)
			this.WorldManager.CancelCameraCentre();

		var cameraManager = Scene.Instance.CameraManager;
		var ray = cameraManager.MainCamera.ScreenPointToRay(performance.ClickPosition);
		var world = this.WorldManager.World;

		bool killed = false;

		// Check if we're hitting a flea.
		var mother = world.GetMotherPlant();
		if (mother != null)
		{
			// Only the first flea bot within 0.6 units of the ray is killed. The gesture then
			// becomes an active pan, so the release cannot also fire a tap action.
			for (var i = 0; i < mother.FleaBots.Count; ++i)
			{
				var flee = mother.FleaBots[i];
				if (flee == null) continue;
                if (ray.DistanceTo(flee.transform.position) < 0.6f)
				{
					world.EmitDirtAt(flee.transform.position, 5, 0.2f);
					mother.Kill(flee);
					killed = true;
					break;
				}
			}
		}

		if (killed)
		{
			this.BeginInteraction(InputModes.CameraPan);
			this.Input.IsActive = true;
		}
		else
		{
			// Hittest.
			var hitP = this.Hittest(ray);

			// Designate input mode.
			var originObject = world.GetCellEntity_Wrap(this.ProjectH(performance.ClickPosition), false);
			var originCell = world.GetCellType((char)world.GetCell_Wrap(this.ProjectH(performance.ClickPosition)));

			// The first match wins. A tap-interactable entity beats a plant, then comes a
			// plantable point (tested with the corrected hit cell), then a terraformable cell,
			// then panning.
			if (originObject is ITapInteractable)
			{
				this.BeginInteraction(InputModes.Interact, originObject);
			}
			else if (originObject is PlantFriendly)
			{
				this.BeginInteraction(InputModes.Harvest, originObject);
			}
			else if (world.CanCreatePlant(hitP, false))
			{
				this.BeginInteraction(InputModes.Plant);
			}
			else if (this.Game.AllowTerraform && originCell.Terraform.IsValid)
			{
				this.BeginInteraction(InputModes.Terraform);
			}
			else if (this.Game.AllowCameraPan)
			{
				this.BeginInteraction(InputModes.CameraPan);

				// Camera pan begins immediately.
				this.Input.IsActive = true;
			}
		}

		// Offsets the camera by 0.04 against the unit direction from the camera to the pressed
		// ground point. durOut is float.MaxValue, so the offset lasts until EndModification runs.
		if (this.cameraModification == null)
		{
			var cameraM = Scene.Instance.CameraManager;
			var delta = (ray.ProjectTo(Vector3.up) - cameraM.MainCamera.transform.position).normalized;

			this.cameraModification = Scene.Instance.CameraManager.BeginModification(
				delta: -0.04f * delta,
				rotation: Quaternion.identity,
				durIn: 0.04f, durOut: float.MaxValue);
		}
	}

	/// <summary>
	/// Runs on each pointer move. Once the drag reaches the IsDrag threshold, the gesture is marked
	/// active even when panning is not allowed. In Harvest mode without panning, a drag then
	/// harvests every plant the pointer passes over.
	/// </summary>
	public void UpdateInteraction(Performance performance)
	{
		// Check for input mode switch from drag.
		if (!Coordinator.HasActiveConversation && !this.Input.IsActive && this.IsDrag(performance))
		{
			bool highlightT = false;
			if (this.Input.Mode == InputModes.Plant)
			{
				highlightT = true;
			}
			else if (this.Input.Mode == InputModes.Interact ||
				this.Input.Mode == InputModes.Harvest ||
					this.Input.Mode == InputModes.Terraform)
			{
				highlightT = true;
			}

			if (highlightT && this.Game.AllowCameraPan)
				this.BeginInteraction(InputModes.CameraPan);

			// Uncancel:
			this.Input.IsActive = true;
		}

		// A press held on a plant, longer than a tap and without a drag, opens the plant's menu.
		if (this.Input.Mode == InputModes.Harvest && !this.Input.IsActive && this.Input.TimeSinceBegin > 0.25f && !Coordinator.HasActiveConversation)
		{
			// Passes the same entity on, and marks the gesture active so that releasing does not
			// also harvest it. Harvest mode is only set with a PlantFriendly entity, so the cast
			// holds.
			this.BeginInteraction(InputModes.PlantContext, this.Input.Entity);
			this.Input.IsActive = true;
			this.PlantContext.Initialise((PlantFriendly)this.Input.Entity);
			this.PlantContext.Show();
		}

		switch (this.Input.Mode)
		{
		case InputModes.Plant:
			break;

		case InputModes.Interact:
			break;

		case InputModes.Harvest:
			if (this.Input.IsActive)
			{
				this.HarvestAt(performance.CurrentPosition);
			}
			break;

		case InputModes.CameraPan:
			if (this.Game.AllowCameraPan)
			{
				if (this.Input.IsActive)
				{
					// Pan the view.
					var oldRay   = this.WorldManager.Camera.ScreenPointToRay(performance.OldPosition);
					var screenRay = this.WorldManager.Camera.ScreenPointToRay(performance.CurrentPosition);

					var centerScreen = WorldManager.Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
					var centerScreenPos = centerScreen.ProjectTo(Vector3.up);

					var newCenter = centerScreenPos - (screenRay.ProjectTo(Vector3.up) - oldRay.ProjectTo(Vector3.up));

					// Horizontal-only camera... Not ideal but keeps up/down feeling.

					if (this.WorldManager.World.Planet.WorldData.LockVertical)
					{
						newCenter.z = centerScreenPos.z;
					}

					// Wraps the centre into the world's size in both axes. When wrapping occurs,
					// the move handed to MoveCamera includes a jump of a whole world width or
					// height.
					newCenter = new Vector3(Mathf.Repeat(newCenter.x, this.WorldManager.World.Width * PointH.HexHSize), 0, Mathf.Repeat(newCenter.z, this.WorldManager.World.Height * PointH.HexVSize));

					this.WorldManager.MoveCamera(newCenter - centerScreenPos);

					{
						// Only moves whose squared length exceeds 0.003 (about 0.055 units) raise
						// time quality.
						var delta = (newCenter - centerScreenPos).sqrMagnitude;
						if (delta > 0.003f)
						{
							Scene.Instance.TimeQuality.Require(0.6f, 0f);
						}
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Only ends the camera nudge. No tap action runs, and Input is left as it is.
	/// </summary>
	public void CancelInteraction(Performance performance)
	{
		if (this.cameraModification != null)
		{
			Scene.Instance.CameraManager.EndModification(ref this.cameraModification);
		}
	}

	/// <summary>
	/// Tap resolution runs only when no earlier step has consumed the gesture. It tries, in order:
	/// tap interaction, terraform, harvest, grow, then create a plant. Harvest and grow are tried
	/// whatever the mode, including None.
	/// </summary>
	public void EndInteraction(Performance performance)
	{
		var world = this.WorldManager.World;
		bool handled = false;

		if (!this.Input.IsActive && !Coordinator.HasActiveConversation)
		{
			if (!handled && this.Input.Mode == InputModes.Interact)
			{
				var interact = (this.Input.Entity as ITapInteractable);
				if (interact != null)
				{
					var tapP = this.Project(performance.ClickPosition);
					if (interact.TapTrigger(tapP))
					{
						handled = true;
					}
				}
			}

			if (!handled && this.Input.Mode == InputModes.Terraform)
			{
				var point = this.ProjectH(performance.ClickPosition);
				var cell = world.GetCell_Wrap(point);
				if (cell.Revealed)
				{
					var t = world.GetCellType((char)cell);
					if (t.Terraform.IsValid)
					{
						if (world.BeginTerraform(point))
						{
							handled = true;
						}
					}
				}
			}

			if (!handled && this.HarvestAt(performance.ClickPosition))
			{
				handled = true;
			}

			if (!handled && this.GrowAt(performance.ClickPosition))
			{
				handled = true;
			}

			if (!handled)
			{
				var cameraManager = Scene.Instance.CameraManager;
				var pos = this.ProjectH(performance.ClickPosition);

				// Uses the raw projected cell, whereas the press tested a plantable point with the
				// Hittest-corrected cell.
				if (this.Game.CanCreatePlant(pos, true))
				{
					var plant = this.Game.CreatePlant(pos, World.PlantGrowhStates.Spawned);
					Scene.Instance.AudioManager.MelonPlant.PlayOrNull(pos.ToVector2().Y(0f));

					if (this.Game.AllowCameraPan)
						this.WorldManager.RevealCamera(pos, 0.6f);
				}
			}

			if (handled)
				this.Input.IsActive = true;
		}

		// A plain tap that did nothing explains why planting failed on a revealed hostile cell.
		if (!handled && !this.IsDrag(performance))
		{
			var point = this.ProjectH(performance.ClickPosition);
			if (world.GetCell_Wrap(point).Revealed && world.IsHostile(point))
			{
				this.Game.ShowInformation("Hostile", "Clear an enemy before planting here.");
			}
		}

		if (cameraModification != null)
		{
			Scene.Instance.CameraManager.EndModification(ref cameraModification);
		}
	}

	/// <summary>
	/// Hits through Hittest, so flowered neighbours count. It returns false for a non-plant or an
	/// unripe plant so that GrowAt can try next. A pick restarts the chain from that plant's cell.
	/// </summary>
	bool HarvestAt(Vector2 pos)
	{
		var posp = this.Hittest(pos);
		var entity = this.WorldManager.World.GetCellEntity_Wrap(posp, true);

		if (!(entity is PlantFriendly))
			return false;

		var plant = (PlantFriendly)entity;
		if (plant.IsReadyForPick)
		{
			plant.Pick(true);
			this.BeginChain(plant.GridPosition);
			return true;
		}

		return false;
	}

	/// <summary>
	/// A PlantGH only reports its progress; for example, a progress of 0.437 shows "43% complete!"
	/// and the tap is consumed. Other friendly plants receive the tap grow amount scaled by the
	/// technology TapFactor at the ground point.
	/// </summary>
	bool GrowAt(Vector2 pos)
	{
		bool isCritical = false;

		var posp = this.Hittest(pos);
		var entity = this.WorldManager.World.GetCellEntity_Wrap(posp, true);

		if (!(entity is PlantFriendly))
			return false;

		if (entity is PlantGH)
		{
			var plant = (PlantGH)entity;
			var timeLeft = plant.TimeTillComplete;
			this.Game.ShowMessage("Growing", string.Format("{0}% complete!\nThis plant will be ready in {1}", Mathf.FloorToInt(plant.GrowthProgress * 100), UIGame.StringifyTime(TimeSpan.FromSeconds(timeLeft), UIGame.TimeFormat.TinySecondsPlus)), null, null, "OK");
			return true;
		}

		var cameraManager = Scene.Instance.CameraManager;
		var sray = cameraManager.MainCamera.ScreenPointToRay(pos);
		var point = sray.ProjectTo(Vector3.up);

		var world = this.Game.WorldManager.World;
		world.Grow(isCritical ? 1f : world.ComputeTapGrowAmount() * world.Technology.State.TapFactor, point, isCritical ? 1.5f : -1.0f);

		Scene.Instance.AudioManager.MelonGrowTap.PlayOrNull();
		if (isCritical)
			this.Game.NotifyCriticalAt(posp, true);
		return true;
	}

	/// <summary>
	/// Shared threshold for drag-to-pan in UpdateInteraction and for the hostile hint in
	/// EndInteraction.
	/// </summary>
	bool IsDrag(Performance performance)
	{
		return performance.TotalDrag >= 16f;
	}

	Vector3 Project(Vector2 m)
	{
		var cameraManager = Scene.Instance.CameraManager;
		var mray = cameraManager.MainCamera.ScreenPointToRay(m);
		return mray.ProjectTo(Vector3.up);
	}

	/// <summary>
	/// Plain cell under the pointer, with no flowered-plant correction; compare Hittest.
	/// </summary>
	PointH ProjectH(Vector2 m)
	{
		var cameraManager = Scene.Instance.CameraManager;
		var mray = cameraManager.MainCamera.ScreenPointToRay(m);
		var hit = mray.ProjectTo(Vector3.up);
		var point = new PointH(hit.XZ());
		return point;
	}

	PointH Hittest(Vector2 m)
	{
		var cameraManager = Scene.Instance.CameraManager;
		var mray = cameraManager.MainCamera.ScreenPointToRay(m);
		return this.Hittest(mray);
	}

	/// <summary>
	/// Falls back to the projected cell. A flowered plant in an offset cell replaces it when the
	/// ray passes within 0.3 units (0.09 squared) of a point one unit above the plant, and the
	/// nearest such plant wins.
	/// </summary>
	PointH Hittest(Ray mray)
	{
		var hit = mray.ProjectTo(Vector3.up);
		var cell = new PointH(hit.XZ());

		var minCell = cell;
		float minDist = 0.30f * 0.30f;

		for (var i = 0; i < HittestOffsets.Length; ++i)
		{
			// Hittest all offsets and use whatever is closest to ray.
			var p = cell + HittestOffsets[i];
			var entity = this.WorldManager.World.GetCellEntity_Wrap(p, true);

			if ((entity is Plant) && ((Plant)entity).IsFlowered)
			{
				var dist = mray.DistanceSqrTo(entity.transform.position + Vector3.up);
				if (dist < minDist)
				{
					minCell = p;
					minDist = dist;
				}
			}
		}

		return minCell;
	}

    /// <summary>
    /// The count comes from the ChainHarvest technology, so a value of zero means Update never
    /// picks. Each new harvest restarts the chain and drops any count still remaining.
    /// </summary>
    private void BeginChain(PointH pos)
	{
		this.chainTime = Time.time;
		this.chainCount = this.WorldManager.World.Technology.State.ChainHarvest;
		this.chainPos = pos;
		this.chainDist = 0;
	}

	/// <summary>
	/// Zeroing the count is enough to stop Update; chainTime is left as it is.
	/// </summary>
	private void CancelChain()
	{
		this.chainCount = 0;
	}

	/// <summary>
	/// Shared by all handlers of the current gesture.
	/// </summary>
	public InputData Input;
}
