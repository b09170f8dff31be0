/*
 * Builds the game's world side and content in code: the world manager with its cameras, effects
 * and a world template, the entity templates and cell-type tables, five galaxies (the last a
 * greenhouse with its own world), technologies, upgrades, abilities, achievements and resources.
 * The builders share the static fields below plus worldManager, planetManager, galaxyManager and
 * game, so the order of calls matters. BuildWorldManager runs first, because cell types index the
 * tool templates and the greenhouse reuses the template's chunk prefab. BuildSolarManagers must
 * run before BuildContent, which parents galaxies and planets under those managers.
 */
using UnityEngine;

/// <summary>
/// The world side and the game's content: cell types and entity prefabs, galaxies and planets with
/// their maps, technology, upgrades, abilities, achievements and resources.
/// </summary>
public static partial class MainScene
{
	/// <summary>
	/// Handed to the world manager as its template; the greenhouse world borrows its chunk prefab.
	/// </summary>
	static World worldPrefab;
	/// <summary>
	/// The main cell-type table, whose melon animation pool every later table shares.
	/// </summary>
	static CellTypeCollection cellTypes;
	static Transform prefabs;
	/// <summary>
	/// Indexed by the tool number in CellType.Terraform: 0 Hoe, 1 Pick, 2 Torch.
	/// </summary>
	static ETerraform[] tools;
	static PlantFriendly plantPrefab;
	static EPortal portalPrefab;
	static PlantMother motherPrefab;
	static ERubble rubblePrefab;
	static ECollectable collectablePrefab;
	static EAcorn acornPrefab;
	static EPlant enemyPrefab;
	static EThorns thornsPrefab;
	static EThornRoots rootsPrefab;
	static EFleaBotEgg eggPrefab;
	static EPlantCost plantCostPrefab;
	static MelonAnim melonPrefab;
	static SPlanetCore coordinatorCore0;
	static Transform upgrades;
	static TechItem hoe, seeder, groBot;
	static Ability doubleAbility;

	// World manager, cell types and entity prefabs

	static void BuildWorldManager()
	{
		worldManager = Go<WorldManager>("WorldManager");
		Transform t = worldManager.transform;
		worldManager.Game = game;
		worldManager.Camera = ViewCamera("WorldCamera", t, new Vector3(0f, 17.5f, -10f), 60f);
		worldManager.ThumbnailCamera = ViewCamera("ThumbnailCamera", t, new Vector3(0f, 28f, 0f), 90f);
		worldManager.Effects = Go<Effects>("Effects", t);
		worldManager.Decorations = Go<DecorManager>("Decor", t);
		worldManager.ChunkMelt = Go<GridChunkMelt>("ChunkMelt", t);
		worldManager.HexOutline = Go<HexOutline>("HexOutline", t);
		worldManager.HexHighlight = Go<HexHighlight>("HexHighlight", t);
		worldManager.MelonColours = new Color[] { Color.green };

		// Every entity template and shared prefab is parented here, so BuildEntityPrefabs must
		// come after this line.
		prefabs = Go("Prefabs", t, false).transform;
		BuildEntityPrefabs();
		// Must follow BuildEntityPrefabs, since the table points at plantPrefab and the tools; on
		// a first build cellTypes is still null during this call, so this table makes the pool.
		cellTypes = NewCellTypes("CellTypes", t, plantPrefab, null);

		// The template holds the table just built and a chunk prefab made under prefabs.
		worldPrefab = Go<World>("WorldTemplate", t, false);
		worldPrefab.CellTypes = cellTypes;
		worldPrefab.ChunkPrefab = Go<GridChunk>("Chunk", prefabs);
		worldPrefab.GridDataTex = worldPrefab.gameObject.AddComponent<GridDataTex>();
		worldPrefab.ShadowMap = Go<ScarMap>("Shadows", worldPrefab.transform);
		worldManager.WorldPrefab = worldPrefab;
	}

	/// <summary>The cells' entities are inactive templates: the world activates each copy once it has set it up.</summary>
	static void BuildEntityPrefabs()
	{
		melonPrefab = Go<MelonAnim>("MelonAnim", prefabs);
		melonPrefab.Animator = melonPrefab.gameObject.AddComponent<Animator>();

		PlantFriendly plant = Go<PlantFriendly>("Plant", prefabs, false);
		plant.AttackVinePrefab = Go<AttackVine>("AttackVine", prefabs);
		plantPrefab = plant;

		// Each tool's Id equals its slot, so Cell's tool argument picks it: Stone's 1 is the Pick.
		tools = new ETerraform[3];
		string[] toolNames = { "Hoe", "Pick", "Torch" };
		for (int i = 0; i < tools.Length; i++)
		{
			tools[i] = Go<ETerraform>(toolNames[i], prefabs, false);
			tools[i].Id = i;
		}

		portalPrefab = Go<EPortal>("Portal", prefabs, false);
		portalPrefab.Animator = portalPrefab.gameObject.AddComponent<Animator>();
		portalPrefab.FargateAnimatorHelper = portalPrefab.gameObject.AddComponent<FargateAnim>();

		PlantMother mother = Go<PlantMother>("Mother", prefabs, false);
		mother.Animator = mother.gameObject.AddComponent<Animator>();
		mother.PickerBotPrefab = Go<GroBot>("GroBot", prefabs);
		motherPrefab = mother;

		rubblePrefab = Go<ERubble>("Rubble", prefabs, false);

		collectablePrefab = Go<ECollectable>("Collectable", prefabs, false);
		Go("Visuals", collectablePrefab.transform);

		acornPrefab = Go<EAcorn>("Acorn", prefabs, false);
		enemyPrefab = Go<EPlant>("AlienMelon", prefabs, false);
		thornsPrefab = Go<EThorns>("Thorns", prefabs, false);
		rootsPrefab = Go<EThornRoots>("ThornRoots", prefabs, false);
		eggPrefab = Go<EFleaBotEgg>("FleaBotEgg", prefabs, false);
		eggPrefab.FleaBotPrefab = Go<FleaBot>("FleaBot", prefabs);
		plantCostPrefab = Go<EPlantCost>("PlantCost", prefabs, false);
	}


	static CellTypeCollection NewCellTypes(string name, Transform parent, MapEntity plant, MapEntity grass)
	{
		CellTypeCollection types = Go<CellTypeCollection>(name, parent);
		Transform t = types.transform;
		// Later tables reuse the first table's pool instead of making a second one, and the pool's
		// prefab is set again on each call.
		types.MelonAnimPool = cellTypes != null ? cellTypes.MelonAnimPool : types.gameObject.AddComponent<MelonAnimPool>();
		types.MelonAnimPool.MelonAnimPrefab = melonPrefab;
		// Water is both the first entry and the DefaultCell.
		CellType water = Cell(t, CellType.Water, "Water", -1, null);
		types.DefaultCell = water;
		// Entries with a target can be terraformed: Dirt becomes GrassPlantable over 3 with the
		// Hoe, Stone becomes Dirt over 5 with the Pick, and Steel becomes Dirt over 8 with the
		// Torch. Entries given only a target, such as AlienMelon to Plant, get duration 0 and the
		// Hoe. Mother is the only entry with a reveal range other than -1. Plant and grass come
		// from the caller.
		types.CellTypes = new CellType[]
		{
			water,
			Cell(t, CellType.GrassPlantable, "Grass", -1, grass),
			Cell(t, CellType.GrassDistant, "WildGrass", -1, null),
			Cell(t, CellType.Plant, "Plant", -1, plant),
			Cell(t, 'M', "Mother", 2, motherPrefab),
			Cell(t, CellType.Dirt, "Dirt", -1, null, CellType.GrassPlantable, 3f, 0),
			Cell(t, CellType.Stone, "Stone", -1, null, CellType.Dirt, 5f, 1),
			Cell(t, CellType.Steel, "Steel", -1, null, CellType.Dirt, 8f, 2),
			Cell(t, CellType.Rubble, "Rubble", -1, rubblePrefab),
			Cell(t, 'p', "Portal", -1, portalPrefab),
			Cell(t, CellType.Collectable, "Collectable", -1, collectablePrefab),
			Cell(t, 'A', "Collected", -1, null),
			Cell(t, 'N', "Acorn", -1, acornPrefab, CellType.GrassPlantable, 1f, 0),
			Cell(t, CellType.Enemy, "AlienMelon", -1, enemyPrefab, CellType.Plant),
			Cell(t, CellType.EColour, "ColourMelon", -1, enemyPrefab, CellType.Plant),
			Cell(t, CellType.EGray, "GrayMelon", -1, enemyPrefab, CellType.Plant),
			Cell(t, CellType.ETile, "RootTile", -1, rootsPrefab),
			Cell(t, CellType.EnemyZ, "Thorns", -1, thornsPrefab, CellType.Dirt, 5f, 2),
			Cell(t, CellType.EnemyR, "ThornRoots", -1, rootsPrefab),
			Cell(t, 'f', "FleaBotEgg", -1, eggPrefab, CellType.GrassPlantable),
			Cell(t, 'w', "Withered", -1, null, CellType.GrassPlantable, 3f, 0),
		};
		return types;
	}

	static CellType Cell(Transform parent, char c, string name, int revealRange, MapEntity entity, char target = '\0', float duration = 0f, int tool = 0)
	{
		CellType type = Go<CellType>(name, parent);
		type.Char = c;
		type.RevealRange = revealRange;
		type.EntityPrefab = entity;
		// '\0' means no terraform; any other target builds TerraformData with tools[tool], so tool
		// must be 0..2.
		if (target != '\0')
			type.Terraform = new CellType.TerraformData { Target = target, Duration = duration, TerraformTool = tools[tool] };
		return type;
	}

	// Planets and galaxies

	static void BuildSolarManagers()
	{
		planetManager = Go<PlanetManager>("PlanetManager");
		planetManager.Game = game;
		planetManager.Camera = ViewCamera("PlanetCamera", planetManager.transform, new Vector3(0f, 12f, -8f), 55f);

		galaxyManager = Go<GalaxyManager>("GalaxyManager");
		galaxyManager.Game = game;
		galaxyManager.Camera = ViewCamera("GalaxyCamera", galaxyManager.transform, new Vector3(0f, 20f, -12f), 60f);
		galaxyManager.GalaxyCentre = Go<GCentre>("GalaxyCentre", galaxyManager.transform);
		galaxyManager.GalaxyCentre.transform.position = new Vector3(0f, 0f, 6f);
	}

	static void BuildGalaxies()
	{
		// Five slots: the loop fills 0 to 3 with ordinary galaxies and the greenhouse takes slot
		// 4.
		Galaxy[] galaxies = new Galaxy[5];
		for (int g = 0; g < 4; g++)
		{
			Galaxy galaxy = NewGalaxy<Galaxy>(g);
			Transform planets = galaxy.PlanetsParent;
			// Every ordinary galaxy has a far gate at x 6. From galaxy 1 on, an entry gate also
			// sits at x -6; it is only a child of the planets holder and is not assigned to the
			// galaxy.
			SFarGate gate = Go<SFarGate>("FarGate", planets);
			gate.transform.position = new Vector3(6f, 0f, 0f);
			gate.Animator = gate.gameObject.AddComponent<Animator>();
			galaxy.Fargate = gate;
			if (g > 0)
			{
				SEntryGate entry = Go<SEntryGate>("EntryGate", planets);
				entry.transform.position = new Vector3(-6f, 0f, 0f);
				entry.Animator = entry.gameObject.AddComponent<Animator>();
			}

			if (g == 0)
			{
				// Galaxy 0 chains Planet 0 to Planet 1 to the far gate, then adds a core tied to
				// Planet 1 and a merchant with its own focus camera.
				Planet p0 = NewPlanet<Planet>(planets, "Planet 0", 'a', "G0P0.txt", 0);
				Planet p1 = NewPlanet<Planet>(planets, "Planet 1", 'b', "G0P1.txt", 1);
				p0.Connections = new[] { new Planet.PlanetConnection { Planet = p1 } };
				p1.Connections = new[] { new Planet.PlanetConnection { Planet = gate } };
				galaxy.Planets = new[] { p0, p1 };

				SPlanetCore core = Go<SPlanetCore>("Core0", planets);
				core.transform.position = new Vector3(1.5f, 0f, 2.5f);
				core.UnlockWithPlanet = new[] { p1 };
				galaxy.PlanetCores = new[] { core };
				coordinatorCore0 = core;

				SMerchant merchant = Go<SMerchant>("Merchant", planets);
				merchant.transform.position = new Vector3(-2.5f, 0f, 2.5f);
				merchant.FocusCamera = ViewCamera("MerchantCamera", merchant.transform, new Vector3(-2.5f, 4f, -1.5f), 50f);
				galaxy.Merchant = merchant;
			}
			else
			{
				// Other galaxies have one planet linked straight to the gate; for g 2 the name is
				// Planet 2-0 and the map is G2P0.txt.
				Planet p = NewPlanet<Planet>(planets, "Planet " + g + "-0", 'a', "G" + g + "P0.txt", 0);
				p.Connections = new[] { new Planet.PlanetConnection { Planet = gate } };
				galaxy.Planets = new[] { p };
			}
			galaxies[g] = galaxy;
		}

		GGreenhouse greenhouse = NewGalaxy<GGreenhouse>(4);
		PGreenhouse house = NewPlanet<PGreenhouse>(greenhouse.PlanetsParent, "Greenhouse", 'a', "Greenhouse.txt", 0);
		// An empty list, so the greenhouse planet links nowhere.
		house.Connections = new Planet.PlanetConnection[0];
		// A separate world under the world manager, with its own cell types (PlantGH as the plant,
		// the plant-cost entity as grass), the shared chunk prefab and an active technology that
		// inherits the global one.
		World hard = Go<World>("GreenhouseWorld", worldManager.transform, false);
		PlantGH plantGH = Go<PlantGH>("PlantGH", prefabs, false);
		// The greenhouse plant's grow slider gets a Fill child as its fill rect.
		plantGH.SLD_Grow = Ui<UnityEngine.UI.Slider>("SLD_Grow", plantGH.transform);
		plantGH.SLD_Grow.fillRect = (RectTransform)Ui("Fill", plantGH.SLD_Grow.transform).transform;
		hard.CellTypes = NewCellTypes("GreenhouseCellTypes", worldManager.transform, plantGH, plantCostPrefab);
		hard.ChunkPrefab = worldPrefab.ChunkPrefab;
		hard.GridDataTex = hard.gameObject.AddComponent<GridDataTex>();
		hard.ShadowMap = Go<ScarMap>("Shadows", hard.transform);
		hard.Technology = NewWorldTech("GreenhouseTech", hard.transform, true);
		house.HardWorld = hard;
		Go<SGreenhouse>("Greenhouse", greenhouse.PlanetsParent);
		greenhouse.Planets = new Planet[] { house };
		galaxies[4] = greenhouse;
		galaxyManager.GreenhouseGalaxy = greenhouse;

		galaxyManager.Galaxies = galaxies;
		// Only the first planet of galaxy 0 starts unlocked.
		galaxies[0].Planets[0].Stats.SetPlanetState(PlanetStates.Unlocked);
	}

	static T NewGalaxy<T>(int id) where T : Galaxy
	{
		// FileId counts up from 'A', so galaxy 3 is 'D' and the greenhouse 'E'. Galaxies sit at x
		// = id*4-8, from -8 to 8, and their planets live under the planet manager, not under the
		// galaxy.
		T galaxy = Go<T>("Galaxy" + id, galaxyManager.transform);
		galaxy.FileId = (char)('A' + id);
		galaxy.Name = id == 4 ? "Greenhouse" : "Galaxy " + id;
		galaxy.transform.position = new Vector3(id * 4f - 8f, 0f, 0f);
		galaxy.PlanetsParent = Go("G" + id + "Planets", planetManager.transform).transform;
		return galaxy;
	}

	static T NewPlanet<T>(Transform parent, string name, char fileId, string map, int index) where T : Planet
	{
		T planet = Go<T>(name, parent);
		// Planets line up 3 apart on x by their index.
		planet.transform.position = new Vector3(index * 3f, 0f, 0f);
		planet.Name = name;
		planet.FileId = fileId;
		planet.Map = Map(map);
		planet.WorldData = new Planet.WorldDataStruct();
		planet.PullWorldData();
		return planet;
	}

	static Technology NewWorldTech(string name, Transform parent, bool active)
	{
		Technology tech = Go<Technology>(name, parent, active);
		tech.Game = game;
		// Reads game.TechnologyGlobal, so the global technology must exist first; BuildContent
		// makes it before any call here.
		tech.Inherit = game.TechnologyGlobal;
		return tech;
	}

	// Technology, upgrades, abilities, achievements, resources

	static void BuildContent()
	{
		// Every Upg call parents to this holder, so it must exist before the first upgrade.
		upgrades = Go("Upgrades").transform;

		Transform res = Go("Resources").transform;
		// The order matches ResourceType: melons 0, cores 1, coins 2.
		game.Resources = new ResourceItem[]
		{
			Go<ResourceItem>("Space Melons", res),
			Go<ResourceItem>("Planet Cores", res),
			Go<ResourceItem>("Coins", res),
		};
		game.PoopMeter = Go<ResourceItem>("Poop", res);

		TechnologyGame global = Go<TechnologyGame>("TechGlobal");
		global.Game = game;
		game.TechnologyGlobal = global;
		TechnologyGame offers = Go<TechnologyGame>("TechOffers");
		offers.Game = game;
		game.TechnologyOffers = offers;
		// The store tab buys through the global technology, which hands the offers on to this one.
		global.Inherit = offers;
		// The world technology template is made with false. Its one item, Auto Harvest, has an
		// impulse in the World[Method] form naming EnableAutoHarvest.
		worldManager.WorldTechPrefab = NewWorldTech("WorldTech", worldManager.transform, false);
		Tech(worldManager.WorldTechPrefab.transform, "Auto Harvest", 'v', 1, 0, 50, Upg("Auto Harvest", "Ability[6]=true", "World[EnableAutoHarvest]"), 2);

		// Comes after the global technology exists, because the greenhouse's world technology
		// inherits it.
		BuildGalaxies();

		Transform g = global.transform;
		// Global items cost melons (resource 0), except Melon Income and Daily Cores, which cost
		// cores (1).
		hoe = Tech(g, "Hoe", 'h', 3, 0, 1, Upg("Hoe", "Hoe[Stock]+=1"), 1);
		Tech(g, "Pick", 'k', 3, 0, 20, Upg("Pick", "Pick[Stock]+=1"), 1);
		Tech(g, "Blow Torch", 't', 3, 0, 50, Upg("Blow Torch", "Torch[Stock]+=1"), 1);
		seeder = Tech(g, "Seeder", 's', 5, 0, 2, Upg("Seeder", "Seeder[Stock]+=1"), 1);
		groBot = Tech(g, "GroBot", 'b', 5, 0, 10, Upg("GroBot", "HarvestBotLevel+=1"), 1);
		TechItem battery = Tech(g, "GroBotDuration", 'd', 5, 0, 15, Upg("GroBot Battery", "IdleCollectDuration+=60"), 1);
		Tech(g, "Tap Power", 'T', 0, 0, 5, Upg("Tap Power", "TapFactor*=1.5"), 2);
		Tech(g, "Idle Growth", 'I', 0, 0, 5, Upg("Idle Growth", "IdleGrowFactor*=1.5"), 2);
		Tech(g, "Chain Harvest", 'H', 3, 0, 25, Upg("Chain Harvest", "ChainHarvest+=1"), 2);
		Tech(g, "Melon Income", 'M', 0, 1, 1, Upg("Melon Income", "MelonIncomeFactor*=1.5"), 4);
		Tech(g, "Daily Cores", 'P', 3, 1, 2, Upg("Daily Cores", "PCPerDay+=1"), 4);
		Tech(g, "Offer Tap", 'O', 0, 0, 50, Upg("Offer Tap", "TapFactor*=2"), 16);
		Tech(g, "Offer Idle", 'Q', 0, 0, 50, Upg("Offer Idle", "IdleGrowFactor*=2"), 16);
		// These two have no upgrade of their own; here they serve only as the FreeGrow ability's
		// PowerTech and DurationTech.
		TechItem freeGrowPower = Tech(g, "FreeGrowPower", 'f', 3, 0, 20, null, 32);
		TechItem freeGrowDuration = Tech(g, "FreeGrowDuration", 'F', 3, 0, 20, null, 32);

		Transform o = offers.transform;
		// Store offers hang under the offers technology, which global inherits. They take negative
		// resource ids, and their reward sits in the impulse commands while the commands are
		// empty.
		TechItem pack = Tech(o, "Melon Pack", 'm', 0, -1, 1, Upg("Melon Pack", "", "Resource1+=1000"), 1);
		// Only the melon pack gets a store product id.
		pack.Default.IAP.ProductId = "melon_pack";
		Tech(o, "Like", 'l', 1, -2, 0, Upg("Like", "", "Resource2+=1"), 1);
		Tech(o, "Follow", 'w', 1, -3, 0, Upg("Follow", "", "Resource2+=1"), 1);
		Tech(o, "Rate", 'r', 1, -4, 0, Upg("Rate", "", "Resource2+=1"), 1);

		Abilities abilities = Go<Abilities>("Abilities");
		// FreeGrow stays locked until freeGrowPower is bought once. With 3 purchases on each tech,
		// its power is 2 + 0.5 × 2 = 3 and its duration 60 + 30 × 3 = 150.
		Ability freeGrow = NewAbility(abilities.transform, "FreeGrow", "Ability[1]=true", freeGrowPower, freeGrowDuration);
		// With no techs, Double is always unlocked, at power 2, duration 60 and cooldown 60 + 600
		// = 660.
		Ability doubleIncome = NewAbility(abilities.transform, "Double", "MelonIncomeFactor*=1", null, null);
		// Setting Items skips Abilities' child lookup and fixes the order as FreeGrow, Double.
		abilities.Items = new[] { freeGrow, doubleIncome };
		game.Abilities = abilities;
		doubleAbility = doubleIncome;

		// The GroBot battery item serves as the idle-collect tech, and FreeGrow as the free-grow
		// action.
		game.Actions = new Game.ActionData { IdleCollectTech = battery, BannerUpgrades = Upg("Banner Bonus", "MelonIncomeFactor*=1.1"), FreeGrow = freeGrow };
		game.CollectableUpgrades = new[] { Upg("Bonus Tap", "TapFactor*=1.1"), Upg("Bonus Growth", "IdleGrowFactor*=1.1"), Upg("Bonus Income", "MelonIncomeFactor*=1.1") };
		game.DynamicStateNames = new[] { "Foreman" };
		game.Graphics = new Game.GraphicsData { IMG_Tools = new Sprite[3] };

		Achievements achievements = Go<Achievements>("Achievements");
		game.Achievements = achievements;
		// First Harvest has three levels (1, 100, 1000) and Gardener two (5, 50); every level
		// repeats the reward upgrade.
		NewAchievement(achievements.transform, "First Harvest", GameStats.StatTypes.Resource1, Upg("Harvest Reward", "", "Resource2+=1"), 1, 100, 1000);
		NewAchievement(achievements.transform, "Gardener", GameStats.StatTypes.PlantCount, Upg("Gardener Reward", "", "Resource1+=10"), 5, 50);
	}

	static Upgrade Upg(string name, string commands, string impulse = "")
	{
		Upgrade upgrade = Go<Upgrade>(name, upgrades);
		upgrade.Name = name;
		upgrade.Commands = commands;
		// Impulse defaults to empty; offers and rewards put their effect here and leave the
		// commands empty.
		upgrade.ImpulseCommands = impulse;
		return upgrade;
	}

	static TechItem Tech(Transform parent, string name, char fileId, int maxLevels, int resourceId, float cost, Upgrade upgrade, int mask)
	{
		TechItem item = Go<TechItem>(name, parent);
		item.FileId = fileId;
		item.MaxLevels = maxLevels;
		item.MaskId = mask;
		// Every item gets CostFactor 2 and a Default level whose cost is the given amount of the
		// given resource.
		item.CostFactor = 2f;
		item.Default = new TechItem.LevelData { Name = name, Upgrade = upgrade, Cost = new ResourceSet(resourceId, cost) };
		return item;
	}

	static Ability NewAbility(Transform parent, string name, string commands, TechItem power, TechItem duration)
	{
		Ability ability = Go<Ability>(name, parent);
		ability.Name = name;
		ability.Upgrade = Upg(name, commands);
		ability.PowerTech = power;
		ability.DurationTech = duration;
		return ability;
	}

	static void NewAchievement(Transform parent, string name, GameStats.StatTypes stat, Upgrade reward, params double[] levels)
	{
		Achievement achievement = Go<Achievement>(name, parent);
		// Lowercased, with spaces turned to underscores: First Harvest gives
		// achievement_first_harvest.
		achievement.AndroidId = "achievement_" + name.ToLowerInvariant().Replace(' ', '_');
		// Stat and the Total scope are set only on Default. Each level sets just its name,
		// threshold and reward, named from 1 up, as in First Harvest 1, 2, 3.
		achievement.Default = new Achievement.LevelData { Name = name, Stat = stat, Scope = GameStats.StatScopes.Total, Upgrade = reward };
		achievement.Levels = new Achievement.LevelData[levels.Length];
		for (int i = 0; i < levels.Length; i++)
			achievement.Levels[i] = new Achievement.LevelData { Name = name + " " + (i + 1), Value = levels[i], Upgrade = reward };
	}
}
