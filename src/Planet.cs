/*
 * Represents a planet: world data pulled from a map asset, runtime Stats that move through ordered
 * PlanetStates, a binding to its galaxy and a rendered thumbnail of its world. Unlock and
 * connection calls update Stats and reveal or enable neighbouring IUnlockable entities. LateUpdate
 * then grows the connection lines toward those neighbours. RequireThumbnail loads a cached JPG
 * from persistent data, or falls back to UpdateThumbnail, which briefly makes this planet the
 * active one so its world can be rendered. PersistCacheData writes that render back to disk,
 * Prestige resets progress and deletes the cache, and Serialize reads or writes Stats.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class Planet : SolarEntity, ISerializedItemChar, ISerializedItemNotable, IUnlockable
{
    #region Fields
    
    public char FileId;
    public string Name;
    [Multiline]
    public string Description;
    public Upgrade[] BaseUpgrades;
    public TextAsset Map;
    public string[] Keywords;
    public PlanetVisuals Visuals;
    public PlanetConnection[] Connections;
    
    /// <summary>
    /// Runtime properties. Used to track the planets state between 'themes'
    /// </summary>
    [Serializable] public struct PlanetStats
    {
        /// <summary>
        /// The low four bits of ActiveMask hold the connection enable flags.
        /// IsAnyPlantConnectionEnabled tests them, and Prestige clears them with &amp;= 0xf0 while
        /// keeping the upper bits used by collectables.
        /// </summary>
        public const byte PortalMask = 0xf;
        public const int FirstRubbleId = 4;
        
        public short PlantCount;
        public short CompleteCount;
        /// <summary>
        /// Completion stored in a byte, where 255 means 100%. For example, 128 gives 128/255 ≈
        /// 0.502 through CompletePercentage.
        /// </summary>
        public byte CompletePercentageB;
        /// <summary>
        /// Bitfield shared by connections (bit = connection index) and collectables (bit = 6 -
        /// index).
        /// </summary>
        public byte ActiveMask;

        [SerializeField] private PlanetStates planetState;
        /// <summary>
        /// Has no SerializeField attribute, so Unity does not serialize it; only planetState
        /// persists through Unity serialization.
        /// </summary>
        private float stateChangeTime;

        public float CompletePercentage => CompletePercentageB / 255f;
        public PlanetStates PlanetState
        {
            get => planetState;
            // Every transition stamps Time.time, so TimeSinceStateChange measures from the latest
            // state change.
            private set
            {
                stateChangeTime = Time.time;
                planetState = value;
            }
        }
        
        public float TimeSinceStateChange => Time.time - stateChangeTime;
        
        /// <summary>
        /// States are cumulative: each check is a &gt;= comparison, so the enum's numeric order
        /// must match the order of progression.
        /// </summary>
        public bool Unlockable => PlanetState >= PlanetStates.Unlockable;
        public bool Unlocked => PlanetState >= PlanetStates.Unlocked;
        public bool Visited => PlanetState >= PlanetStates.Visited;
        public bool Cleared => PlanetState >= PlanetStates.Cleared;
        public bool Covered => PlanetState >= PlanetStates.Covered;
        
        /// <summary>
        /// Each Mark method only moves forward. If the state is already reached or passed, it
        /// returns early and the change time is not restamped.
        /// </summary>
        public void MarkUnlockable()
        {
            if (Unlockable) return;
            PlanetState = PlanetStates.Unlockable;
        }
        public void MarkUnlocked(bool skipAnim)
        {
            if (Unlocked) return;
            PlanetState = PlanetStates.Unlocked;
            
            // Backdates the change by 10 seconds, so callers that read the time since the state
            // see the transition as already finished.
            if (skipAnim)
                stateChangeTime -= 10;
        }
        public void MarkVisited()
        {
            if (Visited) return;
            PlanetState = PlanetStates.Visited;
        }
        public void MarkCleared()
        {
            if (Cleared) return;
            PlanetState = PlanetStates.Cleared;
        }
        public void MarkCovered()
        {
            if (Covered) return;
            PlanetState = PlanetStates.Covered;
        }
        
        /// <summary>
        /// Returns 0 if the state is not yet reached and 1 if it has been passed, otherwise the
        /// seconds since entering it. For example, while Unlocked, asking for Unlockable gives 1
        /// and asking for Visited gives 0.
        /// </summary>
        public float GetTimeSinceState(PlanetStates state) =>
            PlanetState < state ? 0 : PlanetState > state ? 1 : TimeSinceStateChange;

        /// <summary>
        /// (Set|Ignore)s cleared flag. Used by prestige
        /// </summary>
        public void SetPlanetState(PlanetStates state)
        {
            PlanetState = state;
            // Unlike the Mark methods, this can move the state backwards. It overrides the stamp
            // from the setter with -100, so the change reads as long past.
            stateChangeTime = -100;
        }

        /// <summary>
        /// Example: index 2 tests mask bit 0b100.
        /// </summary>
        public bool IsStateEnabled(int index) => (ActiveMask & (1 << index)) != 0;
        /// <summary>
        /// Returns true only when the bit was newly set. For example, with ActiveMask 0b0101 and
        /// index 2 the mask is unchanged, so it returns false.
        /// </summary>
        public bool SetStateEnable(int index)
        {
            byte old = ActiveMask;
            ActiveMask |= (byte) (1 << index);
            return ActiveMask != old;
        }
    }

    public PlanetStats Stats;
    
    /// <summary>
    /// Static properties. Describes the world contained on this planet
    /// </summary>
    [Serializable] public class WorldDataStruct
    {
        /// <summary>
        /// The counts and Size below are overwritten by PullWorldData from the map asset.
        /// </summary>
        public bool LockVertical;
        public World WorldPrefab;
        
        [Header("Pulled")]
        public int BonusCount;

        public int AvailableTiles;
        public int InitialEnemyCount, GateCount;
        
        public Color IslandTrimLowerColour = Color.gray;
        public Color IslandTrimUpperColour = Color.gray;
        public float Size = 1;

        /// <summary>
        /// Falls back to the world manager's default prefab when this planet sets none.
        /// </summary>
        public World GetWorldPrefab() => WorldPrefab != null ? WorldPrefab : Game.Instance.WorldManager.WorldPrefab;
    }
    public WorldDataStruct WorldData;
    
    [Serializable] public struct PlanetConnection
    {
        public SolarEntity Planet;
        public LineRenderer Line;
    }

    public struct GalaxyBindingData
    {
        public Galaxy Galaxy;
        public int PlanetId;

        /// <summary>
        /// -1 when the planet has not been bound to a galaxy.
        /// </summary>
        public int GalaxyId => Galaxy != null ? Galaxy.UniverseBinding.GalaxyId : -1;
        
        /// <summary>
        /// Matches only when both the planet id and the galaxy id agree.
        /// </summary>
        public bool IsBinding(int galaxyId, int planetId) =>
            PlanetId == planetId && Galaxy.UniverseBinding.GalaxyId == galaxyId;
    }
    public GalaxyBindingData GalaxyBinding;
    
    public struct ThumbnailData
    {
        public Texture WorldThumbnail;
        /// <summary>
        /// Set when a new render is generated and cleared once PersistCacheData or Prestige calls
        /// NotifyThumbnailPersisted.
        /// </summary>
        public bool RequirePersist { get; internal set; }

        private float thumbnailGenTime;
        /// <summary>
        /// 0 is clean; any value of 1 or more is dirty; 1000000 or more is invalid as well.
        /// NotifyThumbnailDirty uses Max, so it never downgrades an invalid thumbnail to merely
        /// dirty.
        /// </summary>
        private int thumbnailDirty; // 1 = dirty, 1mil = invalid
        
        public float TimeSinceThumbnail => Time.time - thumbnailGenTime;
        public bool ThumbnailDirty => thumbnailDirty >= 1;
        public bool ThumbnailInvalid => thumbnailDirty >= 1000000;

        public void NotifyThumbnailDirty() => thumbnailDirty = Mathf.Max(thumbnailDirty, 1);
        public void NotifyThumbnailInvalid() => thumbnailDirty = 1000000;
        public void NotifyThumbnailGen()
        {
            thumbnailGenTime = Time.time;
            thumbnailDirty = 0;
            RequirePersist = true;
        }
        public void NotifyThumbnailPersisted() => RequirePersist = false;
    }
    public ThumbnailData Thumbnail;
    
    private World worldInstance;
    
    char ISerializedItemChar.FileId => FileId;
    /// <summary>
    /// A planet becomes notable once it is visited.
    /// </summary>
    bool ISerializedItemNotable.IsNotable => Stats.Visited;
    
    #endregion
    #region Properties
    
    
    /// <summary>
    /// Half the world size once unlocked, otherwise -1. For example, Size 4 gives 2.
    /// </summary>
    public override float ExtentsSize => Stats.Unlocked ? WorldData.Size / 2 : -1;
    
    /// <summary> Expected to be non-null </summary>
    public PlanetManager PlanetManager => SolarSystem as PlanetManager;
    public UIPlanet PlanetUI => PlanetManager ?  PlanetManager.PlanetUI : null;
    
    /// <summary>
    /// Revealed and unlockable are the same stat for a planet, which is why MarkRevealed has no
    /// effect.
    /// </summary>
    public bool IsRevealed => Stats.Unlockable;
    public bool IsUnlockable => Stats.Unlockable;
    public bool IsUnlocked => Stats.Unlocked;

    public void MarkRevealed(IUnlockable source) {}
    
    public void MarkUnlockable(IUnlockable source) => Stats.MarkUnlockable();

    public void MarkUnlocked(bool skipAnim = false)
    {
        Stats.MarkUnlocked(skipAnim);
        // Without visuals, no thumbnail is requested here; PlanetManager.OnEnable requests
        // thumbnails for unlocked planets later.
        if (Visuals == null) return;
        
        // Update thumbnail if planet unlocks
        if (SolarSystem != null && SolarSystem.isActiveAndEnabled)
            RequireThumbnail();
        
        Visuals.gameObject.SetActive(IsUnlocked);
    }

    public World WorldInstance => worldInstance;

    public float ComputeCompletePercent()
    {
        // Uses the live world's figure while a world instance is attached, otherwise the stored
        // byte value.
        return WorldInstance != null ? WorldInstance.ComputeCompletePercentage() : Stats.CompletePercentage;
    }

    #endregion

    #region Methods

    public virtual void Initialise(Galaxy galaxy, int p)
    {
        // This binding keys the thumbnail file name and gives the planet id used for importance in
        // PlanetManager.AugmentExtents.
        GalaxyBinding = new GalaxyBindingData {Galaxy = galaxy, PlanetId = p};
    }

    public void SetWorldInstance(World world) => worldInstance = world;

    /// <summary>
    /// Index of the first connection whose entity is an SFarGate, or -1 if there is none.
    /// </summary>
    public int GetRegulatorConnectionId()
    {
        for (var i = 0; i < Connections.Length; i++)
        {
            if (Connections[i].Planet is SFarGate)
                return i;
        }

        return -1;
    }

    public SolarEntity GetPlanetConnection(int index) => Connections[index].Planet;

    public bool IsPlanetConnectionEnabled(int index) => Stats.IsStateEnabled(index);
    public bool IsAnyPlantConnectionEnabled() => (Stats.ActiveMask & PlanetStats.PortalMask) != 0;
    public void SetPlanetConnectionReveal(int index)
    {
        // The direct cast throws InvalidCastException if the connected entity does not implement
        // IUnlockable.
        var connection = (IUnlockable) GetPlanetConnection(index);
        connection.MarkRevealed(this);
    }
    public void SetPlanetConnectionEnable(int index)
    {
        var connection = (IUnlockable) GetPlanetConnection(index);
        // Marks the neighbour unlockable, then sets this planet's bit for the link. LateUpdate
        // treats a link as open only when that bit is set and the neighbour is unlocked.
        connection.MarkUnlockable(this);
        Stats.SetStateEnable(index);
    }
    
    /// <summary>
    /// Collectables count down from bit 6: index 0 maps to bit 6 and index 2 to bit 4.
    /// </summary>
    public bool IsCollectableEnabled(int index) => Stats.IsStateEnabled(6 - index);

    public bool SetCollectableEnabled(int index) => Stats.SetStateEnable(6 - index);
    
    #endregion

    public void OnEnable()
    {
        base.OnEnable();
        // Keeps visuals hidden until unlocked whenever the component is re-enabled.
        if (Visuals != null)
            Visuals.gameObject.SetActive(IsUnlocked);
    }

    public void OnDisable()
    {
        base.OnDisable();
    }
    
    #region ThumbnailMethods
    
    public void PersistCacheData()
    {
        // Only render-texture thumbnails produced this session are written. A JPG loaded from the
        // cache is a Texture2D, so it returns here.
        if (!(Thumbnail.WorldThumbnail is RenderTexture data))
            return;

        if (data != null && Thumbnail.RequirePersist)
        {
            var thumbFName = GetThumbnailFName();
            var tex = new Texture2D(data.width, data.height, TextureFormat.ARGB32, false);
            
            // ReadPixels copies from the active render texture, so it must be set first and
            // cleared afterwards.
            RenderTexture.active = data;
            tex.ReadPixels(new Rect(0, 0, data.width, data.height), 0, 0, false);
            tex.Apply();

            // Encodes to JPG at the path from GetThumbnailFName, then destroys the temporary CPU
            // texture.
            var bytes = tex.EncodeToJPG();
            File.WriteAllBytes(thumbFName, bytes);
            Destroy(tex);

            RenderTexture.active = null;
            Thumbnail.NotifyThumbnailPersisted();
        }
    }
    
    /// <summary>
    /// Categorically generates a new planet render for ourselves, this is expensive but nice to have
    /// </summary>
    public void UpdateThumbnail()
    {
        // Setup texture
        if (!(Thumbnail.WorldThumbnail is RenderTexture))
        {
            // Replaces a cached JPG or any other non-render texture with a 128x128 render target
            // that has a 16-bit depth buffer.
            if (Thumbnail.WorldThumbnail != null)
                Destroy(Thumbnail.WorldThumbnail);
            Thumbnail.WorldThumbnail = new RenderTexture(128, 128, 16) { name = "PlanetRen", wrapMode = TextureWrapMode.Clamp };
        }
        
        var targetTexture = (RenderTexture) Thumbnail.WorldThumbnail;
        
        // Ass load of boilerplate
        var game = Game.Instance;
        var worldMan = game.WorldManager;
        // Saves the world manager's active flag and the current galaxy and planet, so the teardown
        // can restore them after rendering.
        var worldActiveSelf = worldMan.gameObject.activeSelf;
        var galaxy = game.Galaxy;
        var gworld = game.Planet;
        
        // Truly mental bound checking here, the expense of all this is what makes this op so expensive
        worldMan.gameObject.SetActive(true);
        // Making this the active galaxy and planet puts its world into WorldManager.World;
        // RequireLoad then makes sure that world is loaded.
        game.SetActiveGalaxy(GalaxyBinding.Galaxy);
        game.SetActivePlanet(this);
        
        var world = game.WorldManager.World;
        world.RequireLoad();
        
        var cam = worldMan.ThumbnailCamera;
        var fowMode = worldMan.FOWMode;
        
        // Setup camera
        var oldWorldTexture = cam.targetTexture;
        // Position and rotation are saved as local values and restored as local values, even
        // though they are set below in world space.
        var oldCamCameraPos = cam.transform.localPosition;
        var oldCamLocalRot = cam.transform.localRotation;
        var oldClearFlags = cam.clearFlags;
        
        cam.targetTexture = targetTexture;
        
        cam.transform.position = world.Centre.Y(28);
        // A 90° turn about X points the camera's forward axis straight down, giving a top view of
        // the world.
        cam.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
        
        // Force visibility
        world.Arrange(cam, null);
        world.ShadowMap.UpdateRender(new Rect(0, 0, 16, 16));
        
        // Renders in FOWModes.Render; the previous mode is saved in fowMode and restored after
        // rendering.
        worldMan.SetFOWMode(WorldManager.FOWModes.Render);
        cam.Render();
        
        // Teardown. Unwind the changes we've done
        cam.targetTexture = oldWorldTexture;
        cam.clearFlags = oldClearFlags;
        cam.transform.localPosition = oldCamCameraPos;
        cam.transform.localRotation = oldCamLocalRot;
        
        // The previous galaxy and planet are reselected, which also restores WorldManager.World.
        game.SetActiveGalaxy(galaxy);
        game.SetActivePlanet(gworld);
        worldMan.SetFOWMode(fowMode);
        worldMan.gameObject.SetActive(worldActiveSelf);
        
        // Stuff it into the render
        Thumbnail.NotifyThumbnailGen();
        if (Visuals != null)
            Visuals.SetThumbnail(Thumbnail.WorldThumbnail);
    }

    public void RequireThumbnail()
    {
        // Creates the visuals lazily from the manager's prefab. This relies on PlanetManager being
        // non-null.
        if (Visuals == null && PlanetManager.PlanetVisualsPrefab != null)
        {
            Visuals = UnityExt.Instantiate(PlanetManager.PlanetVisualsPrefab, transform, true, false);
            Visuals.Initialise(this);
        }

        // The disk cache is tried only when there is no texture and the thumbnail is not marked
        // dirty; a dirty or invalid thumbnail always goes through rendering.
        if (Thumbnail.WorldThumbnail == null && !Thumbnail.ThumbnailDirty)
        {
            var thumbFName = GetThumbnailFName();
            if (File.Exists(thumbFName))
            {
                var tex = new Texture2D(2, 2){name = "PlanetJpg", wrapMode = TextureWrapMode.Clamp};
                // LoadImage resizes the 2x2 placeholder to the JPG's size; passing true makes the
                // texture non-readable, so no CPU copy is kept.
                ImageConversion.LoadImage(tex, File.ReadAllBytes(thumbFName), true);

                Thumbnail.WorldThumbnail = tex;
                if (Visuals != null)
                    Visuals.SetThumbnail(Thumbnail.WorldThumbnail);

                Debug.Log($"Using {this} cache");
                return;
            }
        }

        var rendTex = Thumbnail.WorldThumbnail as RenderTexture;
        // A render texture whose contents are lost reports IsCreated false; marking it invalid
        // forces a re-render below.
        if (rendTex != null && !rendTex.IsCreated())
        {
            Debug.Log("Texture not created!");
            Thumbnail.NotifyThumbnailInvalid();
        }
        
        if (Thumbnail.WorldThumbnail == null || Thumbnail.ThumbnailInvalid)
            UpdateThumbnail();
    }

    private string GetThumbnailFName()
    {
        // Example: galaxy 2, planet 5 gives THUMB_G2P5.jpg in persistentDataPath. Loading, saving
        // and Prestige all use this same path.
        return $"{Application.persistentDataPath}/THUMB_G{GalaxyBinding.Galaxy.UniverseBinding.GalaxyId}P{GalaxyBinding.PlanetId}.jpg";
    }
    #endregion

    #region Unity editor
    
    public override void SetGlowColor(Color col)
    {
        base.SetGlowColor(col);
        if (Visuals == null) return;
        
        for (int i = 0; i < Visuals.GlowRenderers.Length; i++)
            Visuals.GlowRenderers[i].material.color = col;
    }

    #endregion
    #region Connection maintainence

    [ContextMenu("Update lines")]
    public void UpdateLines()
    {
        // Resets each line's origin to the planet. Position 1 goes to the neighbour in local
        // space, and position 0 sits 0.5 units toward it; for a neighbour at local (3,0,4) that is
        // (0.3,0,0.4).
        for (int i = 0; i < Connections.Length; i++)
        {
            PlanetConnection con = Connections[i];
            if (con.Line == null)
                continue;
            
            if (con.Line.transform.localPosition != Vector3.zero)
                con.Line.transform.localPosition = Vector3.zero;

            var other = Connections[i].Planet;
            var localPos = transform.InverseTransformPoint(other.transform.position);
            var localPos1 = Vector3.MoveTowards(Vector3.zero, localPos, .5f);
            // Writes positions only when they differ, which avoids needless changes when run from
            // the context menu.
            if (con.Line.GetPosition(1) != localPos || con.Line.GetPosition(0) != localPos1)
            {
                con.Line.SetPosition(1, localPos);
                con.Line.SetPosition(0, localPos1);
            }
        }
    }

    /// <summary> Lateupdate -> Updates connector stats dynamically </summary>
    public void LateUpdate()
    {
        if (PlanetManager == null)
            return;

        // Seconds since this planet was revealed. Values of 1000 or more are treated below as long
        // finished.
        float t = PlanetUI.GetTimeSinceReveal(this);
        
        for(var i = 0; i < Connections.Length; i++)
        {
            // Lines show only while this planet is unlocked.
            if (Connections[i].Line != null)
                Connections[i].Line.enabled = IsUnlocked;
        }

        for (int i = 0; i < Connections.Length; i++)
        {
            var con = Connections[i];
            
            if (con.Line == null)
                continue;

            LineRenderer line = con.Line;
            SolarEntity planet = Connections[i].Planet;
            bool isOpen = IsPlanetConnectionEnabled(i) && ((IUnlockable) planet).IsUnlocked;
            
            // While this planet's own reveal is recent, every line grows on the same clock,
            // delayed 2 seconds; otherwise each line follows its neighbour's reveal time.
            float a = t < 1000 ? t - 2 : PlanetUI.GetTimeSinceReveal(planet);
            
            // Fraction of the full length: 1 when open, 0.6 when closed, scaled by growth over 1.6
            // seconds. For example, a closed link with a = 0.8 gives 0.6 × 0.5 = 0.3.
            float shrink = (isOpen ? 1 : .6f) * (a >= 1000 ? 1 : Mathf.InverseLerp(0, 1.6f, a));
            var localPos = transform.InverseTransformPoint(planet.transform.position);
            // The end point moves from position 0, which UpdateLines places, toward the neighbour.
            line.SetPosition(1, Vector3.Lerp(line.GetPosition(0), localPos, shrink));
            
            line.sharedMaterial = isOpen ? PlanetManager.PlanetLink_Active : PlanetManager.PlanetLink_Inactive;
        }
    }
    
    #endregion

    #region Serialization

    /// <summary>
    /// Prestige prepare
    /// </summary>
    public void Prestige()
    {
        // Resets progress: the state goes back to None with an old stamp, plant count and
        // percentage are cleared, and connection bits are dropped while the upper collectable bits
        // stay. CompleteCount is left unchanged.
        Stats.SetPlanetState(PlanetStates.None);
        Stats.PlantCount = 0;
        Stats.CompletePercentageB = 0;
        Stats.ActiveMask &= 0xf0;
        
        if (worldInstance != null)
        {
            worldInstance.RequireUnload();
            worldInstance.Stats.CameraFocus = Vector2.zero;
            worldInstance.Stats.IncomePerSecond = 0;
            
            // Every technology item is reset inside a HoldChanges scope, which is disposed after
            // the loop.
            using(new Technology.HoldChanges(worldInstance.Technology))
                for (int i = 0; i < worldInstance.Technology.Items.Length; i++)
                {
                    worldInstance.Technology.Reset(worldInstance.Technology.Items[i]);
                }
        }
        
        // Deletes the cached JPG so RequireThumbnail cannot reload a stale image. Marking the
        // thumbnail invalid forces a re-render, and the persisted call drops any pending write.
        var thumbFName = GetThumbnailFName();
        if (File.Exists(thumbFName))
        {
            File.Delete(thumbFName);
        }

        Thumbnail.NotifyThumbnailInvalid();
        Thumbnail.NotifyThumbnailPersisted();
    }

    [ContextMenu("Pull World Data")]
    public void PullWorldData()
    {
        // The counts start from zero because the loop below only increments them.
        WorldData.AvailableTiles = 0;
        WorldData.InitialEnemyCount = 0;
        WorldData.BonusCount = 0;
        WorldData.GateCount = 0;
        
        var data = global::Map.ReadMapData(Map);
        for (int y = 0; y < data.GetLength(1); y++)
        {
            for (int x = 0; x < data.GetLength(0); x++)
            {
                var tile = data[x, y];
                // Availability is counted separately from type, so an 'E', 'c' or 'p' tile can
                // also count as available.
                bool available = CellType.IsAvailable((char) tile);
                if (available) WorldData.AvailableTiles++;

                if (tile.Type == 'E') WorldData.InitialEnemyCount++;
                else if (tile.Type == 'c') WorldData.BonusCount++;
                else if (tile.Type == 'p') WorldData.GateCount++;
            }
        }

        // Uses integer division before the square root. For example, 64x64 gives 4096/8/8 = 64, so
        // Size is 8; 20x20 gives 400/8/8 = 6, so Size is about 2.45.
        WorldData.Size = Mathf.Sqrt(data.GetLength(0) * data.GetLength(1) / 8 / 8);
        
        if (Visuals == null)
            Visuals = GetComponentInChildren<PlanetVisuals>();

        if (Visuals != null)
            Visuals.Initialise(this);
    }
    
    
    /// <summary>
    /// The same code path reads and writes. A null planet uses default stats, so the data is still
    /// consumed and the state returned.
    /// </summary>
    public static PlanetStates Serialize(Serializer serializer, Planet planet)
    {
        var stats = planet != null ? planet.Stats : default;

        // Going through SetPlanetState stamps the change time at -100, so a loaded state reads as
        // long past.
        stats.SetPlanetState((PlanetStates) serializer.SerializeInline((byte) stats.PlanetState));
        
        if(serializer.Version >= 17)
            stats.CompleteCount = serializer.SerializeInline((byte) Mathf.Clamp(stats.CompleteCount, 0, byte.MaxValue));
        
        // Percentage and mask are present only for states at or beyond Visited. Streams at version
        // 4 or below also hold one extra byte, which is read and thrown away.
        if (stats.Visited)
        {
            byte discarded = 0;
            if (serializer.Version <= 4)
                serializer.Serialize(ref discarded);

            serializer.Serialize(ref stats.CompletePercentageB);
            serializer.Serialize(ref stats.ActiveMask);
        }

        if (planet != null)
        {
            // stats is a copy of the struct, so the result must be assigned back to take effect.
            planet.Stats = stats;
        }

        return stats.PlanetState;
    }

    #endregion
}
