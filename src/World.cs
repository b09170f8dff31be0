/*
 * Holds one playable planet map and runs its game logic. It builds the cell grid from the planet's
 * map asset and alters it by prestige count and keywords. It loads and unloads cell entities,
 * tracks plants and other entities in lists, and spreads idle, tap and focal growth over plants.
 * It handles terraforming, plant placement and its cost, enemy hostility and damage, wrap-around
 * positioning of chunks and entities around the camera, particles, and serialisation. Loading goes
 * through RequireLoad. It raises loadCountRef while the map is built, and NotifyCellChanged skips
 * thumbnail, melt, fog and manager updates while that count is above zero.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using Random = UnityEngine.Random;

public class World : Map
{
	/// <summary>
	/// Values are compared with &lt; and &gt;=, so the declaration order None, DataLoaded,
	/// AllLoaded is what RequireLoad depends on.
	/// </summary>
	public enum LoadState
	{
		None,
		DataLoaded,
		AllLoaded,
	}

	/// <summary>
	/// In the shown code only FullyGrow changes what CreatePlant does; the other values behave the
	/// same.
	/// </summary>
	public enum PlantGrowhStates
	{
		Spawned,
		Restored,
		FullyGrow,
	}

	// Serialised
	[HideInInspector]
	public WorldManager WorldManager;
	public PlantFriendly PlantPrefab;
	public string[] Keywords;
	public AudioClip Sound_Ambient;

	[Header("Generated")]
	public WorldStats Stats;

	// Self-instantiated
	[NonSerialized] public List<MapEntity> Entities = new List<MapEntity>();
	/// <summary>
	/// Kept in step with Entities by RegisterCell; it may hold null slots, which EnumeratePlants
	/// and SimUpdate skip.
	/// </summary>
	[NonSerialized] public List<PlantFriendly> EPlantFriendlys = new List<PlantFriendly>();
	[NonSerialized] public PlantMother MotherPlant;

	// State
	[NonSerialized] public double dtime;

	public Color WorldColour = Color.white;
	[NonSerialized] public Planet Planet;
	public Technology Technology;
	public Upgrade[] BaseUpgrades;

	public List<IEntityIntercept> EntityIntercept = new List<IEntityIntercept>();

	/// <summary>
	/// Counter rather than a flag, so nested load scopes (RequireLoad, Serialize, RequireUnload)
	/// each add and remove one. IsLoading is true while it is above zero.
	/// </summary>
	private int loadCountRef;
	private LoadState loadState;
	/// <summary>
	/// Growth time collected by IdleGrow while the world is not fully loaded.
	/// </summary>
	private float bufferedIdleGrowth;

	/// <summary>
	/// Scratch list for PushAttackState, emptied after every use.
	/// </summary>
	private List<Enemy> _enemies = new List<Enemy>();
	[HideInInspector]
	public float NextToolFlashTime;

	public Game Game => WorldManager.Game;
	public bool HasHarvest => Technology.HasAbility(6);

	public float time => (float)dtime;

	public Upgrade.StateData TechnologyState
	{
		// Falls back to the game-wide technology state when this world has no Technology of its
		// own.
		get { return Technology != null ? Technology.State : Game.TechnologyGlobal.State; }
	}

	public bool IsVisible
	{
		// Hidden while loading, so particles and fog updates are skipped during a load.
		get { return isActiveAndEnabled && !IsLoading; }
	}

	public bool IsLoading
	{
		get { return loadCountRef > 0; }
	}

	public bool IsLoaded
	{
		get { return loadState == LoadState.AllLoaded; }
	}

	public int BasePlantCost
	{
		// Example: PlanetId 2 in GalaxyId 1 gives 2 + 1 * 5 = 7.
		get { return Planet.GalaxyBinding.PlanetId + Planet.GalaxyBinding.Galaxy.UniverseBinding.GalaxyId * 5; }
	}

	public float DistancePlantCost
	{
		get
		{
			int galaxyId = Planet.GalaxyBinding.Galaxy.UniverseBinding.GalaxyId;
			int planetId = Planet.GalaxyBinding.PlanetId;
			// Integer triangular term on the galaxy plus a tenth per planet. Example: galaxy 2,
			// planet 3 gives 1 + 3 + 0.3 = 4.3.
			return 1 + (galaxyId * (galaxyId + 1) / 2) + planetId * 0.1f;
		}
	}

	public bool GetIsGreenhouse()
	{
		return Planet is PGreenhouse;
	}

	/// <summary>
	/// Must run before any loading, because ReadSourceData, the plant cost properties and Serialize
	/// all read Planet and the merged Keywords.
	/// </summary>
	public void Initialise(WorldManager manager, Planet planet)
	{
		WorldManager = manager;
		this.name = planet.name;
		Planet = planet;

		if (Planet.Keywords != null && Planet.Keywords.Length > 0)
		{
			// Appends the planet's keywords after the world's own into a new array. When the
			// planet has none, Keywords is left untouched.
			string[] kw = new string[Keywords.Length + Planet.Keywords.Length];
			for (int i = 0; i < Keywords.Length; i++)
				kw[i] = Keywords[i];
			for (int i = 0; i < Planet.Keywords.Length; i++)
				kw[Keywords.Length + i] = Planet.Keywords[i];
			Keywords = kw;
		}

		if (Technology != null)
		{
			// The world and planet base upgrades are added inside one HoldChanges scope, which the
			// using block closes after the last Add.
			using (var _ = new Technology.HoldChanges(Technology))
			{
				for (int i = 0; i < BaseUpgrades.Length; i++)
					Technology.Add(BaseUpgrades[i]);
				for (int i = 0; i < planet.BaseUpgrades.Length; i++)
					Technology.Add(planet.BaseUpgrades[i]);
			}
		}
	}

	protected override void RequireData()
	{
		RequireLoad(LoadState.DataLoaded);
	}

	protected virtual TextAsset GetMap()
	{
		return Planet.Map;
	}

	protected override Cell[,] ReadSourceData(TextAsset source)
	{
		var cells = base.ReadSourceData(source);

		// The prestige count drives both depletion and the enemy spawn divisors below.
		int loop = Game.Stats.PrestigeCount;
		bool first = Planet.GalaxyBinding.PlanetId == 0 && Planet.GalaxyBinding.Galaxy.UniverseBinding.GalaxyId == 0;
		int width = cells.GetLength(0), height = cells.GetLength(1);

		// Integer maths that rises slowly from 1 towards 20. Loop 0 gives 20/20 = 1, loop 1 gives
		// 40/21 = 1, loop 5 gives 120/25 = 4, loop 20 gives 420/40 = 10.
		int deplete = 20 * (loop + 1) / (loop + 20);
		// A negative divisor switches that spawn rule off. "Radiation" lowers spawnS to 3, which
		// makes the r % 3 < deplete test pass for most rolls.
		int spawnE = 20, spawnS = Array.IndexOf(Keywords, "Radiation") >= 0 ? 3 : 27;
		bool bPlaced = false, bLeave = false;
		if (Array.IndexOf(Keywords, "EForce1") >= 0)
		{
			spawnE = -1;
			spawnS = -1;
		}

		if (Array.IndexOf(Keywords, "EPlaced") >= 0)
			bPlaced = true;
		if (Array.IndexOf(Keywords, "ELeave") >= 0)
			bLeave = true;

		// Fix start areas
		if (loop <= 0)
			spawnE = -1;
		// Loop 0 turns both spawn rules off, and loop 1 turns off only spawnS, so the first runs
		// keep the map's authored enemy cells.
		if (loop <= 1)
			spawnS = -1;

		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				PointH pnt = new PointH(x, y);
				Cell cell = cells[x, y];
				// A fixed per-cell random number, so the same map, loop and keywords always give
				// the same result.
				int r = pnt.GetCellRandomI();

				// Regen area
				if (loop > 0)
				{
					// Depletion
					if (cell.Type == 'g' && r % 21 < deplete)
						cell.Type = 'D';
					if (cell.Type == 'g' && r % 17 < deplete)
						cell.Type = 'w';
					// The tests run in sequence on the same cell, so one cell can go from 'g' to
					// 'D' to 'S' to 'I' in a single pass.
					if (cell.Type == 'D' && r % 19 < deplete)
						cell.Type = 'S';
					if (cell.Type == 'S' && r % 37 < deplete)
						cell.Type = 'I';
				}

				// Enemy requirements
				if (bLeave)
				{
					// Left intentionally blank
				}
				else if (bPlaced)
				{
					// In placed mode the authored cells are kept unless a roll fails. A 'B' that
					// fails, or any 'B' with spawnS off, drops to 'Z', and that 'Z' can then drop
					// to 'E' in the same pass.
					if (cell.Type == 'B')
					{
						if (spawnS <= 0 || r % spawnS > deplete)
							cell.Type = 'Z';
					}

					if (cell.Type == 'Z')
					{
						if (spawnE <= 0 || r % spawnE > deplete)
							cell.Type = 'E';
					}
				}
				else
				{
					// By default 'E' cells are promoted. The first planet of the first galaxy
					// always promotes while the rule is enabled. The second test only applies to
					// cells still 'E', so a cell promoted to 'B' is not checked for 'Z'.
					if (spawnS > 0 && cell.Type == 'E')
					{
						if (r % spawnS < deplete || first)
							cell.Type = 'B';
					}

					if (spawnE > 0 && cell.Type == 'E')
					{
						if (r % spawnE < deplete || first)
							cell.Type = 'Z';
					}
				}

				// Cell is a copy, so the edited value must be written back into the array.
				cells[x, y] = cell;
			}
		}

		return cells;
	}

	public void RequireLoad()
	{
		RequireLoad(LoadState.AllLoaded);
	}

	public void RequireLoad(LoadState reqState)
	{
		// Each stage runs only once, and only when the requested state is past the current one.
		// Asking for AllLoaded from None therefore runs the data stage first.
		if (loadState < LoadState.DataLoaded && reqState >= LoadState.DataLoaded)
		{
			// Raising the count makes NotifyCellChanged treat the cells set by SetMapData as
			// loading and skip their side effects.
			loadCountRef++;
			SetMapData(ReadSourceData(Planet.Map));
			loadCountRef--;
			loadState = LoadState.DataLoaded;
		}

		if (loadState < LoadState.AllLoaded && reqState >= LoadState.AllLoaded)
		{
			loadCountRef++;
			// Order matters: entities are created from cell data, then initialised, then grouped
			// into chunks.
			Initiaise();
			LoadEntities();
			InitialiseEntities();
			LoadChunks();

			loadCountRef--;
			loadState = LoadState.AllLoaded;

			// Called after the count drops and the state is AllLoaded, because UpdateFOW returns
			// early unless both IsVisible and AllLoaded hold.
			UpdateFOW();
		}
	}

	public override void InitialiseEntity(MapEntity entity, bool full)
	{
		// Binds the entity to this world before the base map initialises it.
		entity.Initialise(this);
		base.InitialiseEntity(entity, full);
	}

	protected override void LoadCellData(PointH pos, EntityLoadState entity)
	{
		base.LoadCellData(pos, entity);

		// The base call works on the raw position; the cell and the placed entity use the wrapped
		// one.
		pos = WrapPoint(pos);
		Cell cell = GetCell(pos);
		if (entity != EntityLoadState.None)
		{
			// A cell type with a prefab always gets that prefab. Otherwise a cell with non-zero
			// Data gets its terraform tool entity.
			CellType type = GetCellType((char)cell);
			MapEntity ent = null;

			if (type.EntityPrefab != null)
			{
				ent = type.EntityPrefab.Instantiate(transform);
				if (type.RandomiseEntityRotation)
					ent.transform.localRotation = Quaternion.AngleAxis(Random.Range(0, 6) * 60f, Vector3.up);
			}
			else if (cell.Data != 0)
				ent = type.Terraform.TerraformTool.Instantiate(transform);

			if (ent != null)
			{
				// The height comes from the cell's fixed random value, so a reload places the
				// entity at the same height.
				ent.transform.position = pos.ToVector2().Y(type.ModulateHeightI(pos.GetCellRandomI()));
				SetCellEntity(pos, ent, entity == EntityLoadState.Initialised);
			}
		}
	}

	/// <summary>
	/// Removes every cell entity, clears the grid and resets the state to None, so the next
	/// RequireLoad reads the map asset again.
	/// </summary>
	public void RequireUnload()
	{
		loadCountRef++;

		if (Data != null)
		{
			for (int y = 0; y < Height; y++)
			{
				for (int x = 0; x < Width; x++)
				{
					Cell cell = GetCell(new PointH(x, y));
					if (cell.Entity != null)
					{
						UnbindEntity(cell.Entity);
						cell.Entity.Destroy();
					}
				}
			}
		}

		Data = null;
		loadCountRef--;
		loadState = LoadState.None;
	}

	public void NotifyActivation(bool active)
	{
		for (int i = 0; i < Entities.Count; i++)
		{
			MapEntity entity = Entities[i];
			entity.NotifyActivation(active);
		}
	}

	public void OnEnable()
	{
		UpdateFOW();
	}

	public void ForceComplete()
	{
		// Marks the planet unlocked, plants every available cell fully grown, and unlocks the
		// target planet of each portal.
		Planet.MarkUnlocked();

		// Convert all map tiles to plants
		for (int y = 0; y < Height; y++)
		{
			for (int x = 0; x < Width; x++)
			{
				PointH pnt = new PointH(x, y);
				Cell cell = GetCell(pnt);
				if (!CellType.IsAvailable((char)cell))
					continue;
				// Cells are forced to 'G' first because CanCreatePlant, called inside CreatePlant,
				// rejects any other type.
				if ((char)cell != 'G')
					SetCellType(pnt, 'G', EntityLoadState.None);
				CreatePlant(pnt, PlantGrowhStates.FullyGrow);
			}
		}

		// Activate all portals
		for (int i = 0; i < Entities.Count; i++)
		{
			EPortal portal = Entities[i] as EPortal;
			if (portal == null)
				continue;

			Planet plnt = portal.GetTargetPlanet();
			if (plnt != null)
				plnt.MarkUnlocked(true);
		}
	}

	public void EnableAutoHarvest()
	{
		WorldManager.Sequence_EnableAutoHarvest.Initialise(this);
	}

	/// <summary>
	/// Counts Plant entities that have grown, unlike ComputeCompletePercentage, which counts 'P'
	/// cells.
	/// </summary>
	public int GetCompletePlantCount()
	{
		// Count plants
		int plants = 0;
		for (int i = 0; i < Entities.Count; i++)
		{
			if (Entities[i] is Plant && ((Plant)Entities[i]).HasGrown)
				plants++;
		}

		return plants;
	}

	public float ComputeCompletePercentage()
	{
		int plants;
		return ComputeCompletePercentage(out plants);
	}

	/// <summary>
	/// Returns a fraction and not a percent, and 0 when no 'P' cells exist. Max(1, ...) guards
	/// against zero available tiles. Outside greenhouses each 'G' cell counts half: 30 'P', 20 'G'
	/// and 100 tiles give (30 + 10) / 100 = 0.4.
	/// </summary>
	public float ComputeCompletePercentage(out int plants)
	{
		// Count plants
		plants = CountCells('P');

		// Early exit
		if (plants == 0)
			return 0f;

		// Return value
		if (GetIsGreenhouse())
		{
			return plants / (float)Mathf.Max(1, Planet.WorldData.AvailableTiles);
		}
		// Legacy formula
		return (plants + CountCells('G') * 0.5f) / Mathf.Max(1, Planet.WorldData.AvailableTiles);
	}

	public float ComputeIdleGrowAmount()
	{
		// A fixed base of 0.05, which IdleGrow scales by the technology's IdleGrowFactor.
		return 5f / 100f;
	}

	public float ComputeTapGrowAmount()
	{
		// Get curve value
		float complete = ComputeCompletePercentage();
		// The manager's curve maps the completion fraction to the amount one tap grows plants.
		return WorldManager.TapGrowAmount.Evaluate(complete);
	}

	/// <summary>
	/// Scans the whole grid on every call, so cost grows with Width * Height.
	/// </summary>
	public int CountCells(char cell)
	{
		int count = 0;
		int width = Width, height = Height;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				if (Data[x, y].Type == cell)
					count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Orders plants by squared distance to a point and never reports two plants as equal.
	/// </summary>
	struct DistanceTo : IComparer<PlantFriendly>
	{
		public readonly Vector3 Position;
		public DistanceTo(Vector3 pos) { Position = pos; }

		public int Compare(PlantFriendly x, PlantFriendly y)
		{
			return (x.transform.position - Position).sqrMagnitude < (y.transform.position - Position).sqrMagnitude ? -1 : 1;
		}
	}

	/// <summary>
	/// Static scratch list shared by every world. EnumeratePlants fills it and returns it, and the
	/// caller must clear it when done, as IdleGrow and Grow do.
	/// </summary>
	private static List<PlantFriendly> _plants = new List<PlantFriendly>();

	/// <summary>
	/// By default skips null and already grown plants. With filterManualGrow it also skips plants
	/// whose AutoPickDuration is zero.
	/// </summary>
	private List<PlantFriendly> EnumeratePlants(bool filterGrown = true, bool filterManualGrow = false)
	{
		List<PlantFriendly> list = _plants;

		// Assemble plants
		for (int i = 0; i < EPlantFriendlys.Count; i++)
		{
			PlantFriendly plant = EPlantFriendlys[i];
			if (plant == null)
				continue;

			if (filterGrown && plant.IsGrown)
				continue;

			if (filterManualGrow && plant.AutoPickDuration == 0f)
				continue;

			list.Add(plant);
		}

		return list;
	}

	private void SortToCamera(List<PlantFriendly> plants)
	{
		// Sort to camera
		plants.Sort(new DistanceTo(WorldManager.GetCameraFocal()));
	}

	/// <summary>
	/// An unloaded world returns the stored Stats value. A hostile mother plant, or a player who
	/// has not passed the harvest-bot tutorial step, gives zero.
	/// </summary>
	public float EstimateIncomePerSecond()
	{
		if (!IsLoaded)
			return Stats.IncomePerSecond;

		if (MotherPlant != null && MotherPlant.IsHostile)
			return 0f;

		if (!Game.Coordinator.HasPassed(Tutorialisation.Steps.TutorialHarvestBot))
			return 0f;

		int plantCount = CountCells('P');
		// Wait time between 0.7 and 5 seconds: HarvestBotFactor 1 gives 5 and factor 2 gives 2.85.
		float plantChargeWait = Mathf.Lerp(0.7f, 5f, 1f / TechnologyState.HarvestBotFactor) * 1f;
		// Plants per cycle time, scaled by bots out of six. Example: 60 'P' cells, IdleGrowFactor
		// 1, HarvestBotFactor 1 and 6 bots give 60 / (20 + 5 + 2) ≈ 2.2 per second.
		return (plantCount / (
				(
					20f / TechnologyState.IdleGrowFactor + plantChargeWait + 2f) / 1f))
		       * (TechnologyState.HarvestBotCount / 6f);
	}

	public void CoarseGrowth(TimeSpan dt)
	{
		// Offline catch-up: plants with an auto pick are skipped, and every plant visited warms
		// its animator.
		IdleGrow((float)dt.TotalSeconds, false, true);
		dtime += (float)dt.TotalSeconds;
	}

	private void IdleIncome(float dt)
	{
		float income = EstimateIncomePerSecond();
		Game.SpaceMelons.Deliver(dt * income);
	}

	/// <summary>
	/// Before the world is fully loaded the time is only added to bufferedIdleGrowth and no plant
	/// is touched.
	/// </summary>
	private void IdleGrow(float dt, bool includeAuto = true, bool isIdle = false)
	{
		if (loadState != LoadState.AllLoaded)
		{
			bufferedIdleGrowth += dt;
			return;
		}

		float amt = ComputeIdleGrowAmount();
		amt *= TechnologyState.IdleGrowFactor;
		List<PlantFriendly> plants = EnumeratePlants();

		// Sort to camera
		if (isActiveAndEnabled)
			SortToCamera(plants);

		// Some simple maths to decay the growth
		if (plants.Count > 2) amt *= 1f + Mathf.Log(plants.Count / 2f) * 1.3f;

		// Distribute growth
		for (int i = 0; i < plants.Count; i++)
		{
			PlantFriendly plant = plants[i];
			if (!includeAuto && plant.AutoPickDuration > 0f)
				continue;
			// Share falls with rank after the camera sort: the divisors for i = 0 to 5 are 1, 2,
			// 3, 4, 6 and 8. The nearest plants get the most.
			plant.IdleGrow(dt, amt / ((i < 3 ? i : (i * 2 - 3)) + 1));

			// A long step or an idle catch-up warms the animator, so plants do not show a visible
			// jump.
			if (dt > 10f || isIdle)
				plant.WarmAnimator();
		}

		// Release assembly
		_plants.Clear();
	}

	public void SimUpdate(TimeSpan dt)
	{
		// Time advances even while unloaded, and then only income and buffered growth are applied.
		dtime += (float)dt.TotalSeconds;

		if (!IsLoaded)
		{
			IdleIncome((float)dt.TotalSeconds);
			IdleGrow((float)dt.TotalSeconds, true, false);
			return;
		}

		IdleGrow((float)dt.TotalSeconds, true, false);

		// Iterate plants
		for (int i = 0; i < EPlantFriendlys.Count; i++)
		{
			PlantFriendly plant = EPlantFriendlys[i];
			if (plant != null)
				plant.SimUpdate(dt);
		}

		// Simulate mother plant
		if (MotherPlant != null)
			MotherPlant.SimUpdate(dt);
	}

	/// <summary>
	/// Moves each chunk and entity by whole map sizes to the copy nearest the camera focal point,
	/// which is taken a little above screen centre. This makes the map appear to wrap without end.
	/// </summary>
	public void Arrange(Camera camera, MapEntity entOvr = null)
	{
		// Arrange entities
		Vector2 focal = camera.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f))
			.ProjectTo(Vector3.up).XZ();
		float roundedWidth = Width * PointH.HexHSize;
		float roundedHeight = Height * PointH.HexVSize;
		if (entOvr != null)
			Arrange(focal, roundedWidth, roundedHeight, entOvr);

		// Arrange chunks
		for (int i = 0; i < Chunks.Count; i++)
		{
			GridChunk chunk = Chunks[i];

			// Find base position
			Vector2 chunkCenter = chunk.Centre.ToVector2() + new Vector2(-0.25f, 0f);

			// Find challenger position
			Vector2 challenger = new Vector2(
				Mathf.Round((focal.x - chunkCenter.x) / (roundedWidth + 0.01f)) * roundedWidth,
				Mathf.Round((focal.y - chunkCenter.y) / (roundedHeight + 0.01f)) * roundedHeight);

			// Assign to actual
			chunk.transform.position = (chunk.Min.ToVector2() + challenger).Y(0f);
		}

		for (int i = 0; i < Entities.Count; i++)
			Arrange(focal, roundedWidth, roundedHeight, Entities[i]);
	}

	public void Arrange(Vector3 focal, float roundedWidth, float roundedHeight, MapEntity entity)
	{
		Vector2 challenger = entity.GridPosition.ToVector2();
		challenger.x += Mathf.Round((focal.x - challenger.x) / (roundedWidth + 0.01f)) * roundedWidth;
		challenger.y += Mathf.Round((focal.y - challenger.y) / (roundedHeight + 0.01f)) * roundedHeight;
		// Only x and z are wrapped; the entity keeps its current height.
		entity.transform.position = challenger.Y(entity.transform.position.y);
	}

	public void VisUpdate()
	{
		// Unloaded
		if (Data == null)
		{
			// An unloaded world deactivates itself instead of arranging.
			gameObject.SetActive(false);
			return;
		}

		Arrange(WorldManager.Camera);

		// Update shadows
		if (ShadowMap != null)
			ShadowMap.UpdateRender();
	}

	/// <summary>
	/// Hex distance from gpos to the nearest point around any mother plant, taking the shortest way
	/// across the wrap. Returns int.MaxValue when no mother plant exists.
	/// </summary>
	protected int ComputePlantDistance(PointH gpos)
	{
		// Calculate distance from plants
		int minDist = int.MaxValue;
		for (int i = 0; i < Entities.Count; i++)
		{
			PlantMother mother = Entities[i] as PlantMother;
			if (mother == null)
				continue;

			// Calculate distances
			for (int j = 0; j < PlantMother.Points.Length; j++)
			{
				PointH chal = mother.GridPosition + PlantMother.Points[j];
				PointH diff = chal - gpos;
				if (Mathf.Abs(diff.PackedX) > Width / 2)
					diff.PackedX -= (diff.PackedX < 0 ? -1 : 1) * Width;
				if (Mathf.Abs(diff.PackedY) > Height / 2)
					diff.PackedY -= (diff.PackedY < 0 ? -1 : 1) * Height;
				int dist = PointH.Length(diff);

				// Compare distance
				// ReSharper disable once InvertIf
				if (dist < minDist)
					minDist = dist;
			}
		}

		return minDist;
	}

	public virtual int ComputePlantCost(PointH gpos)
	{
		// The first ring is free. A distance of 4 gives dist 3, which costs 3 + 9 = 12 in a
		// greenhouse or round(7 + 4.3 * 3) = 20 with the example base and distance values above.
		int dist = Mathf.Max(ComputePlantDistance(gpos) - 1, 0);

		if (GetIsGreenhouse())
			return 3 + dist * dist;

		// Compte plant cost
		return Mathf.RoundToInt(BasePlantCost + DistancePlantCost * dist);
	}

	/// <summary>
	/// Returns false and logs when the cell has an entity or is not terraformable. Zero-duration
	/// terraforms run at once; timed ones need an allowed terraform and a free tool use.
	/// </summary>
	public bool BeginTerraform(PointH pnt)
	{
		pnt = WrapPoint(pnt);
		Cell cell = GetCell(pnt);
		if (cell.Entity != null)
		{
			Debug.LogWarning("Cannot terraform cell with entity");
			return false;
		}

		CellType tile = GetCellType((char)cell);
		if (!tile.Terraform.IsValid)
		{
			Debug.LogWarning("Cell is not terraformable");
			return false;
		}

		if (tile.Terraform.Duration > 0f)
		{
			if (!Game.AllowTerraform)
			{
				Debug.LogWarning("Terraform not allowed");
				return false;
			}

			// Check tool status
			ETerraform tool = tile.Terraform.TerraformTool;
			string toolName = TechnologyState.GetToolName(tool.Id);
			int castCount = TechnologyState.GetToolStock(tool.Id);
			bool castDenied = false;

			// Zero stock means the tool was never bought; otherwise every bought use may already
			// be taken by active terraforms.
			if (castCount == 0)
			{
				Debug.LogWarning("Upgrade not purchased");
				castDenied = true;
			}
			else
			{
				int castUsed = Game.GetTerraformUses(tool.Id);
				if (castUsed >= castCount)
				{
					Debug.LogWarning("Not enough terraforms");
					castDenied = true;
				}
			}

			if (castDenied)
			{
				// Show tool-specific error
				TechItem item = Technology.GetItem(toolName, true);
				if (item == null)
					Game.ShowInformation("Tool required", "Tool not available yet!");
				else if (!Game.AvailableForPurchase(item))
				{
					if (castCount == 0)
						Game.ShowInformation("Tool required", "Cant break through this yet!");
					else
						Game.ShowInformation("Tool maxed", "All of your " + toolName + "s are in use!");
				}
				else
				{
					if (castCount == 0)
						Game.ShowMessage(toolName + " Required", "You need to purchase a " + toolName + " for that.",
							Game.Graphics.IMG_Tools[tool.Id]);
					else
						Game.ShowInformation("Tool required", "Buy another " + toolName + "!");

					// Show flash
					if (castCount == 0 || Time.time > NextToolFlashTime || Game.CanPurchase(item))
					{
						Game.Coordinator.FlashTech(item);
						NextToolFlashTime = Time.time + 300f;
					}
				}

				Game.GameUI.World.BobbleTool(tool.Id);
				return false;
			}

			// Create critical
			float criticalChance = TechnologyState.GetToolCritical(tool.Id);
			// Random.value lies in [0, 1], so a critical chance of 0 almost never fires and a
			// chance of 1 almost always does.
			bool critical = Random.value < criticalChance;

			ETerraform ter = tool.Instantiate(transform, true);
			ter.transform.position = pnt.ToVector2().Y(tile.ModulateHeightI(pnt.GetCellRandomI()));
			// The tool entity occupies the cell, so a second BeginTerraform there fails the entity
			// check above.
			SetCellEntity(pnt, ter, true);
			// Arranged straight away so the new tool appears at the wrapped copy nearest the
			// camera.
			Arrange(WorldManager.Camera, ter);
			ter.BeginTerraforming(critical);
		}
		else
			ETerraform.Perform(this, pnt);
		return true;
	}

	/// <summary>
	/// True when at least two adjacent cells hold a live attacking enemy.
	/// </summary>
	public bool IsHostile(PointH gpos)
	{
		// Compute hostility
		int hostility = 0;
		for (int i = 0; i < PointH.Directions.Length; i++)
		{
			PointH chk = gpos + PointH.Directions[i];
			Enemy enemy = GetCell_Wrap(chk).Entity as Enemy;
			if (enemy != null && enemy.IsAttacker && !enemy.IsDead)
				hostility++;
		}

		// Return result
		return hostility >= 2;
	}

	/// <summary>
	/// Turns every 'g' cell within range that is not hostile into 'G' and returns how many changed.
	/// </summary>
	public int CultivateRange(PointH gpos, int range)
	{
		int count = 0;
		HexAreaIterator it = new HexAreaIterator(gpos, range);
		while (it.IsValid)
		{
			PointH chk = WrapPoint(it.Get());
			Cell chkCll = GetCell(chk);
			if ((char)chkCll == 'g' && !IsHostile(chk))
			{
				// Replace with grass
				SetCellType(chk, 'G', EntityLoadState.Initialised);
				count++;
			}

			// Progress
			it.Next();
		}

		return count;
	}

	/// <summary>
	/// A plant needs a 'G' cell with no PlantFriendly on it. A plant-cost entity on the cell must
	/// also be ready.
	/// </summary>
	public bool CanCreatePlant(PointH gpos, bool printError = false)
	{
		// Validation
		Cell cell = GetCell_Wrap(gpos);

		if ((char)cell != 'G')
		{
			if (printError)
				Debug.Log("Attempted non-grass");
			return false;
		}

		// Skip some cells
		if (cell.Entity is EPlantCost)
		{
			EPlantCost cost = (EPlantCost)cell.Entity;
			if (!cost.IsReady)
			{
				if (printError)
					Debug.Log("Plantcost not ready");
				return false;
			}
		}

		// Already planted?
		PlantFriendly plantDest = GetCellEntity_Wrap(gpos, true) as PlantFriendly;
		if (plantDest != null)
		{
			if (printError)
				Debug.Log("Attempted entity");
			return false;
		}

		return true;
	}

	public Plant CreatePlant(PointH gpos, PlantGrowhStates spawnState = PlantGrowhStates.Spawned)
	{
		gpos = WrapPoint(gpos);
		if (!CanCreatePlant(gpos, true))
			return null;

		// Make sure type is base, and mark state uninitialised to create ent
		RequireCellType_Wrap(gpos, 'P', EntityLoadState.Uninit);
		PlantFriendly plantDest = GetCellEntity(gpos) as PlantFriendly;
		if (plantDest == null)
			return null;

		// Initialse plant
		plantDest.NotifySpawned();
		InitialiseEntity(plantDest, false);

		// Concise plant
		if (spawnState == PlantGrowhStates.FullyGrow)
			plantDest.Grow(100f);
		else if (GetDamage10(gpos) >= 10)
			plantDest.Die();

		if (!plantDest.IsDead)
			Game.Stats.NotifyPlantComplete();

		plantDest.gameObject.SetActive(true);

		if (ComputeCompletePercentage() >= 100f)
			Game.NotifyPlanetComplete(Planet);

		return plantDest;
	}

	/// <summary>
	/// Sums Damage10 over the adjacent cells; non-enemy cells add nothing.
	/// </summary>
	public int GetDamage10(PointH gpos)
	{
		int damage = 0;
		for (int i = 0; i < PointH.Directions.Length; i++)
		{
			Enemy enemy = GetCellEntity_Wrap(gpos + PointH.Directions[i], true) as Enemy;
			if (enemy == null)
				continue;

			// Increment damage
			damage += enemy.Damage10;
		}

		return damage;
	}

	/// <summary>
	/// Dead plants start no attacks. Vulnerable neighbours are gathered first and then attacked in
	/// order.
	/// </summary>
	public void PushAttackState(PlantFriendly plant)
	{
		if (!plant.IsDead)
		{
			PointH pos = plant.GridPosition;
			for (int i = 0; i < PointH.Directions.Length; i++)
			{
				PointH dir = PointH.Directions[i];
				Enemy enemy = GetCellEntity_Wrap(pos + dir, true) as Enemy;
				if (enemy == null)
					continue;

				if (enemy.IsVulnerable)
					_enemies.Add(enemy);
			}

			for (int i = 0; i < _enemies.Count; i++)
				plant.BeginAttacking(_enemies[i]);

			_enemies.Clear();
		}
	}

	private float GetFocalModifier(Vector3 focal, Plant plant, float range = 2f)
	{
		if (!plant.IsGrowing)
			return 0f;
		// Falls off with squared distance over range. At a distance equal to range, s = 1 and the
		// modifier is 0.5. Plants not growing get 0 and are skipped.
		float s = (focal - plant.transform.position).sqrMagnitude / range / range;
		return 1f / (s + 1f);
	}

	/// <summary>
	/// A zero focal point means no focus: every plant grows with modifier 1.
	/// </summary>
	public void Grow(float amount, Vector3 focal, float range = -1f)
	{
		// Distribute growth
		List<PlantFriendly> plants = EnumeratePlants(false);

		// Sort closer only
		if (focal != Vector3.zero)
		{
			plants.Sort(new DistanceTo(focal));

			// Keeps only the nearest plants. By default that is ChainGrow + 1; a range of 1 gives
			// floor(2 * 2 * 2) = 8 and a range of 0 gives 2.
			int chainCount = TechnologyState.ChainGrow + 1;
			if (range >= 0f)
				chainCount = Mathf.FloorToInt(2f * (range + 1) * (range + 1));

			if (plants.Count > chainCount)
				plants.RemoveRange(chainCount, plants.Count - chainCount);
		}

		float growAmt = 0f;
		for (int i = 0; i < plants.Count; i++)
		{
			PlantFriendly plant = plants[i];
			// Plants not yet grown get full growth; grown plants are scaled by their distance to
			// the focal point.
			float mod = plant.HasGrown ? GetFocalModifier(focal, plant, range == -1f ? 2f : range) : 1f;
			if (mod <= 0f)
				continue;

			// Only growth up to completion is counted for stats. A plant at 0.9 progress given 0.5
			// adds 0.1.
			growAmt += Mathf.Min(amount * mod, 1f - plant.GrowthProgress);
			plant.Grow(amount * mod);

			Vector3 pos = Vector3.Lerp(plant.transform.position,
				Vector3.MoveTowards(plant.transform.position, focal, 0.5f), 0.7f);

			// Push particulation
			EmitDirtAt(pos,
				Mathf.Clamp(Mathf.CeilToInt(5f + 50f * amount * mod), 0, 50), 1f);
		}

		Game.Stats.NotifyGrowth(growAmt, true);
		_plants.Clear();
	}

	/// <summary>
	/// Checks ring by ring from distance 1 outward and returns the first ring holding the type, or
	/// int.MaxValue past maxDist. The centre cell is never checked.
	/// </summary>
	public int ComputeDistanceTo(PointH pos, char type, int maxDist = 5)
	{
		// Spiral outwards
		for (int dist = 1; dist <= maxDist; dist++)
		{
			HexAreaIterator it = new HexAreaIterator(pos, dist);
			while (it.Spread == dist)
			{
				if ((char)GetCell_Wrap(it.Get()) == type)
					return dist;

				// Iterate
				it.Next();
			}
		}

		// Cannot be found
		return int.MaxValue;
	}

	/// <summary>
	/// Plantable when not hostile and a neighbouring cell is 'P', 'M' or 'm'.
	/// </summary>
	public bool ComputeIsPlantableRange(PointH cpos)
	{
		// Check hostility
		if (IsHostile(cpos))
			return false;

		// Check distance
		HexAreaIterator it = new HexAreaIterator(cpos, 1);
		while (it.Spread == 1)
		{
			Cell chk = GetCell_Wrap(it.Get());
			if ((char)chk == 'P' || (char)chk == 'M' || (char)chk == 'm')
				return true;

			it.Next();
		}

		return false;
	}

	/// <summary>
	/// When a friendly plant completes, each adjacent interactable entity is triggered.
	/// </summary>
	public void NotifyPlantState(Plant plant)
	{
		if (plant is PlantFriendly)
		{
			PointH pos = plant.GridPosition;
			Plant.States state = ((PlantFriendly)plant).GetState();

			if (state == Plant.States.Complete)
			{
				// Check surroundings
				for (int i = 0; i < PointH.Directions.Length; i++)
				{
					PointH dir = PointH.Directions[i];
					MapEntity entity = GetCellEntity_Wrap(pos + dir, true);

					// Inform interactables that a plant is complete
					IInteractable interact = entity as IInteractable;
					if (interact != null)
						interact.Trigger();
				}
			}
		}
	}

	/// <summary>
	/// Collects every cell of the given type with no friendly plant on it and sends the same set to
	/// both the outline and the highlight.
	/// </summary>
	public PointH[] SetHighlight(char cellType)
	{
		List<PointH> positions = new List<PointH>();
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				PointH chk = new PointH(x, y);
				PlantFriendly plant = GetCellEntity_Wrap(chk, true) as PlantFriendly;
				if ((char)Data[chk.PackedX, chk.PackedY] == cellType && plant == null)
					positions.Add(chk);
			}
		}

		PointH[] ary = positions.ToArray();
		WorldManager.HexOutline.UpdateWithHexes(ary);
		WorldManager.HexHighlight.UpdateWithHexes(ary);
		return ary;
	}

	/// <summary>
	/// Replaces any earlier highlight with this single cell.
	/// </summary>
	public void SetHighlight(PointH pnt)
	{
		PointH[] ary = { pnt };
		WorldManager.HexOutline.UpdateWithHexes(ary);
		WorldManager.HexHighlight.UpdateWithHexes(ary);
	}

	private void UpdateFOW()
	{
		if (!IsVisible)
			return;
		if (loadState != LoadState.AllLoaded)
			return;

		// Update fog of war
		if (GridDataTex.Map != null)
			GridDataTex.UpdateData();
	}

	public void EmitDirtAt(Vector3 position, int count, float radius = 1f)
	{
		if (!IsVisible)
			return;

		ParticleSystem part = WorldManager.DirtParticles;
		part.transform.position = position;

		float original = 0f;
		if (radius != 1f)
		{
			ParticleSystem.ShapeModule shape = part.shape;
			original = shape.radius;
			shape.radius = radius;
		}

		// The shape radius is swapped only for the emit and then restored, because the particle
		// system is shared.
		part.Emit(count);

		if (radius != 1f)
		{
			ParticleSystem.ShapeModule shape = part.shape;
			shape.radius = original;
		}
	}

	public void EmitPulseAt(Vector3 position, int count = 1)
	{
		if (!IsVisible)
			return;

		WorldManager.PulseParticles.transform.position = position;
		WorldManager.PulseParticles.Emit(count);
	}

	public void EmitStreakAt(Vector3 position, int count = 15)
	{
		if (!IsVisible)
			return;

		WorldManager.StreakParticles.transform.position = position;
		WorldManager.StreakParticles.Emit(count);
	}

	public void EmitJuiceAt(Vector3 position, int count = 15)
	{
		if (!IsVisible)
			return;

		WorldManager.JuiceParticles.transform.position = position;
		WorldManager.JuiceParticles.Emit(count);
	}

	// ***** CACHING

	public override void RegisterCell(Cell cell, bool enable)
	{
		base.RegisterCell(cell, enable);

		if (cell.Entity != null)
		{
			if (cell.Entity is PlantFriendly)
			{
				if (enable)
					EPlantFriendlys.Add((PlantFriendly)cell.Entity);
				else
					EPlantFriendlys.Remove((PlantFriendly)cell.Entity);
			}

			if (enable)
				Entities.Add(cell.Entity);
			else
				Entities.Remove(cell.Entity);
		}
	}

	// ***** RESPONDERS

	public override void NotifyCellChanged(PointH pos, Cell oldCell, Cell newCell)
	{
		base.NotifyCellChanged(pos, oldCell, newCell);

		// Handle entity removal
		if (oldCell.Entity != newCell.Entity)
		{
			// Notify removal
			if (oldCell.Entity != null)
			{
				MapEntity entOld = oldCell.Entity;

				for (int i = 0; i < EntityIntercept.Count; i++)
					EntityIntercept[i].NotifyRemove(entOld);

				entOld.Uninitialise();
			}

			if (newCell.Entity != null)
			{
				MapEntity entNew = newCell.Entity;

				// Apply rangefinding
				if (entNew.RevealRange >= 0)
					RevealRange(entNew.GridPosition, entNew.RevealRange);

				// Notify add
				for (int i = 0; i < EntityIntercept.Count; i++)
					EntityIntercept[i].NotifyAdd(entNew);
			}
		}

		// Ignore if loading
		if (!IsLoading)
		{
			// Update thumbnail
			if (Planet != null)
				Planet.Thumbnail.NotifyThumbnailDirty();

			// Dissolve if changed
			if (Time.timeSinceLevelLoad > 0f)
			{
				int rnd = pos.GetCellRandomI();
				CellType typeOld = GetCellType((char)oldCell);
				CellType typeNew = GetCellType((char)newCell);
				// Melts only when the visual variant picked for this cell changes and the old cell
				// had a type set.
				if (typeOld.ModulateSelectI(rnd) != typeNew.ModulateSelectI(rnd) && oldCell.Type != default(char))
				{
					// Melt volatile
					WorldManager.ChunkMelt.Melt(this, pos, oldCell);
				}
			}

			// Update fog of war
			if (oldCell.Revealed != newCell.Revealed)
			{
				UpdateFOW();
				if (newCell.Entity is INotifyRevealed)
					((INotifyRevealed)newCell.Entity).NotifyRevealed();

				// Notify observing events
				Game.Coordinator.NotifyRevealed(this, pos, newCell);
			}

			WorldManager.NotifyCellChanged(this, pos, oldCell, newCell);
		}
	}

	public PlantMother GetMotherPlant()
	{
		return MotherPlant;
	}

	/// <summary>
	/// Counts entities of type T listed before item in Entities whose wrapped offset from it,
	/// packed as x * 10000 + y, is negative. These are the ones at a smaller x, or at the same x
	/// and a smaller y.
	/// </summary>
	public int ComputeIndex<T>(T item) where T : MapEntity
	{
		int count = 0;
		PointH pos = WrapPoint(item.GridPosition);
		for (int i = 0; i < Entities.Count; i++)
		{
			T entity = Entities[i] as T;
			if (entity == null)
				continue;

			if (entity == item)
				break;

			PointH diffP = WrapPoint(entity.GridPosition) - pos;
			if ((diffP.PackedX * 10000 + diffP.PackedY) < 0)
				count++;
		}

		return count;
	}

	/// <summary>
	/// Counts type matches whose grid distance from pnt is at most range.
	/// </summary>
	public int EntityCount<Entity>(PointH pnt, int range) where Entity : MapEntity
	{
		int count = 0;
		for (int i = 0; i < Entities.Count; i++)
		{
			if (!(Entities[i] is Entity))
				continue;
			if (PointH.Distance(Entities[i].GridPosition, pnt) > range)
				continue;
			count++;
		}

		return count;
	}

	public int EntityCount<Entity>() where Entity : MapEntity
	{
		return ArrayExt.CountWhere<Entity>(Entities);
	}

	public bool EntityAny<Entity>() where Entity : MapEntity
	{
		for (int i = 0; i < Entities.Count; i++)
		{
			if (Entities[i] is Entity)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the first revealed entity of the type after skipping skip matches, or null.
	/// </summary>
	public Entity EntityGetRevealed<Entity>(int skip = 0) where Entity : MapEntity
	{
		for (int i = 0; i < Entities.Count; i++)
		{
			if (!(Entities[i] is Entity))
				continue;

			if (!GetCell_Wrap(Entities[i].GridPosition).Revealed)
				continue;

			if (skip <= 0)
				return (Entity)Entities[i];

			skip--;
		}

		return null;
	}

	/// <summary>
	/// Same as EntityGetRevealed but ignores whether the cell is revealed.
	/// </summary>
	public Entity EntityGet<Entity>(int skip = 0) where Entity : MapEntity
	{
		for (int i = 0; i < Entities.Count; i++)
		{
			if (Entities[i] is Entity)
			{
				if (skip <= 0)
					return (Entity)Entities[i];

				skip--;
			}
		}

		return null;
	}

	public Entity[] EntitiesGet<Entity>() where Entity : MapEntity
	{
		List<Entity> ents = new List<Entity>();
		for (int i = 0; i < Entities.Count; i++)
			if (Entities[i] is Entity) ents.Add((Entity)Entities[i]);

		return ents.ToArray();
	}


	/// <summary>
	/// Handles both reading and writing; a null world still reads or writes the fields with default
	/// stats and no technology.
	/// </summary>
	public static void Serialize(Serializer serializer, World world)
	{
		// Increment load count
		if (world != null && serializer.IsReading)
			world.loadCountRef++;

		Map.Serialize(serializer, world, world != null ? world.GetMap() : null);

		// Update map
		if (serializer.IsReading && world != null && world.Planet != null)
		{
			// Check corruption
			Planet planet = world.Planet;
			if (planet.GalaxyBinding.IsBinding(3, 6))
			{
				PointH chk = new PointH(6, 5);
				if ((char)world.GetCell(chk) == 'Q')
					world.SetCellType(chk, 'w', EntityLoadState.None);
			}
		}

		// Reload entities based on updates
		if (serializer.IsReading && world != null && world.loadState == LoadState.AllLoaded)
		{
			world.LoadEntities();
			world.InitialiseEntities();
			world.LoadChunks();
		}

		// Serialise stats
		var stats = world != null ? world.Stats : default(WorldStats);
		serializer.SerializeLQ(ref stats.CameraFocus);
		serializer.Serialize(ref stats.IncomePerSecond);
		if (world != null)
			world.Stats = stats;

		// Serialise technology
		global::Technology.Serialize(serializer, world != null ? world.Technology : null);

		if (world != null && serializer.IsReading)
		{
			// Release load count
			world.loadCountRef--;
			// Reveal FOW
			world.UpdateFOW();
		}
	}

	[Serializable]
	public struct WorldStats
	{
		public Vector2 CameraFocus;
		public float IncomePerSecond;
	}

	/// <summary>
	/// Returns the first portal that reports itself as a regulator, or null.
	/// </summary>
	public EPortal GetRegulator()
	{
		for (int i = 0; i < Entities.Count; i++)
		{
			EPortal portal = Entities[i] as EPortal;
			if (portal != null && portal.GetIsRegulator())
				return portal;
		}

		return null;
	}

}
