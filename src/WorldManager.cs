/*
 * Owns the per-planet World instances and the main camera. RequireWorld creates a planet's World
 * on first use, and NotifyActiveChanged switches which one is shown. SetWorldActive pairs each
 * show or hide with loading or saving cached planet stats and the camera focus. Camera centring
 * stores a ground target and a start time that Update eases towards each frame. Fog-of-war mode is
 * applied as global shader keywords, and UpdateMaterials picks the melon colour from the prestige
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldManager : MonoBehaviour
{
    public const float CameraCentreDuration = 1.2f;

    public Game Game;
    public Camera Camera;
    public Camera ThumbnailCamera;
    public World WorldPrefab;
    public Technology WorldTechPrefab;

    public Effects Effects;
    public DecorManager Decorations;

    public GridChunkMelt ChunkMelt;

    public HexOutline HexOutline;
    public HexHighlight HexHighlight;

    public Sequence_EnableAutoHarvest Sequence_EnableAutoHarvest;

    public ParticleSystem DirtParticles;
    public ParticleSystem PulseParticles;
    public ParticleSystem StreakParticles;
    public ParticleSystem JuiceParticles;

    private List<World> worlds = new List<World>();

    private Vector3 cameraCentreTarget;
    private Vector2 cameraCentreFocal;

    /// <summary>
    /// Height the camera is kept at; Update slides it along its focal ray to reach it.
    /// </summary>
    private float cameraYTarget = 17.5f;

    /// <summary>
    /// Start of the current centring; any negative value means none, which IsCameraCentering reads.
    /// </summary>
    private float cameraCentreTime = -10;

    private FOWModes fowMode;



    public Material MelonMaterial;
    public Color[] MelonColours;

    public AnimationCurve IdleGrowDuration = new AnimationCurve
    (
        new Keyframe(0, 45),
        new Keyframe(1, 600)
    );

    public AnimationCurve TapGrowAmount = new AnimationCurve
    (
        new Keyframe(0, 1.0f/60),
        new Keyframe(1, 2.0f/900)
    );



    public List<World> Worlds { get { return this.worlds; } }
    public World World
    {
        get;
        private set;
    }

    public static readonly Vector2 CameraFocalViewpoint = new Vector2(0.5f, 0.64f);
    public static readonly Vector2 CameraFocalViewpointC = new Vector2(0.5f, 0.50f);

    public FOWModes FOWMode { get { return this.fowMode; } }
    public enum FOWModes { Auto, Off, Render }

    public float TimeSinceCameraCentred { get { return Time.time - this.cameraCentreTime; } }
    public bool IsCameraCentering { get { return this.cameraCentreTime >= 0; } }




    public void Awake()
    {
        this.UpdateFOWRequired(this.FOWMode);
    }

    public void Initialise()
    {
        CellTypeCollection[] ctypes = this.GetComponentsInChildren<CellTypeCollection>(true);
        for (int i = 0; i < ctypes.Length; ++i)
            ctypes[i].Require();
    }

    /// <summary>
    /// Turning fog of war off here stops the global keywords from outliving this manager; the
    /// context menu runs the same step from the editor.
    /// </summary>
    [ContextMenu("Disable FOW")]
    public void OnDestroy()
    {
        this.UpdateFOWRequired(FOWModes.Off);
    }

    public void SetFOWMode(FOWModes mode)
    {
        if (this.fowMode == mode)
            return;
        this.fowMode = mode;
        this.UpdateFOWRequired(mode);
    }

    /// <summary>
    /// Last keyword set applied, so repeat calls skip the toggles; -1 forces the first call
    /// through.
    /// </summary>
    private int _fowModeCache = -1;

    public void UpdateFOWRequired(FOWModes mode)
    {
        // Off maps to 0 and Render to 1. Auto maps to 2 if the active world's GridDataTex changed
        // within 0.3 s, else to 1. Example: Auto with an update 0.1 s ago enables only
        // FOW_ANIMATED.
        int modei = mode == FOWModes.Off ? 0 : mode == FOWModes.Render ? 1 : this.World != null && this.World.GridDataTex.TimeSinceUpdate < 0.3f ? 2 : 1;
        if (this._fowModeCache != modei)
        {
            this._fowModeCache = modei;

            if (modei == 0)
                Shader.EnableKeyword("FOW_FULLOFF");
            else
                Shader.DisableKeyword("FOW_FULLOFF");

            if (modei == 1)
                Shader.EnableKeyword("FOW_STATIC");
            else
                Shader.DisableKeyword("FOW_STATIC");

            if (modei == 2)
                Shader.EnableKeyword("FOW_ANIMATED");
            else
                Shader.DisableKeyword("FOW_ANIMATED");

            if (modei == 3)
                Shader.EnableKeyword("FOW_FULLON");
            else
                Shader.DisableKeyword("FOW_FULLON");
        }

        // Set on every call, even when the keyword set is unchanged.
        Shader.SetGlobalVector("_FOWGrayscaleD", mode == FOWModes.Render ? new Vector4(0.3f, 0.3f, 0.4f, 0) * 0.5f : new Vector4(0.5f, 0.4f, 0.1f, 0) * 0.2f);
    }

    public World GetWorld(Planet planet)
    {
        return planet.WorldInstance;
    }
    /// <summary>
    /// Creates the world at most once per planet. The planet's prefab, or WorldPrefab if it has
    /// none, is instantiated and given a Technology child before Initialise, then stored on the
    /// planet and in worlds.
    /// </summary>
    public World RequireWorld(Planet planet)
    {
        World world = this.GetWorld(planet);
        if (world == null)
        {
            World pref = planet.WorldData.WorldPrefab;
            if (pref == null)
                pref = this.WorldPrefab;
            world = UnityExt.Instantiate(pref, pref.transform.parent);
            world.Technology = UnityExt.Instantiate(this.WorldTechPrefab, world.transform, true);
            world.Initialise(this, planet);
            planet.SetWorldInstance(world);
            this.worlds.Add(world);
        }

        return world;
    }

    public void OnEnable()
    {
        this.SetWorldActive(this.World, true);
    }
    public void OnDisable()
    {
        this.SetWorldActive(this.World, false);
    }

    /// <summary>
    /// Starts from the camera position or, while centring, from the ground target. That point is
    /// moved along the ray through the focal viewport point until its y equals cameraYTarget. The
    /// camera is lerped there by an Easing.StatefulPowerInOut factor over CameraCentreDuration.
    /// </summary>
    public void Update()
    {
        Vector3 current_cam = Camera.transform.position;

        Ray ray_centre = Camera.ViewportPointToRay(this.cameraCentreFocal);
        if (this.IsCameraCentering)
            current_cam = this.GetCameraFocal(current_cam);
        current_cam += ray_centre.direction * (this.cameraYTarget - current_cam.y) / ray_centre.direction.y;

        Camera.transform.position = Vector3.Lerp(Camera.transform.position, current_cam, Easing.StatefulPowerInOut(this.TimeSinceCameraCentred, Time.deltaTime, CameraCentreDuration, 2.0f));
    }

    public void CancelCameraCentre()
    {
        this.cameraCentreTime = -1;
    }
    public void CentreCamera(Vector3 pos)
    {
        this.CentreCamera(pos, CameraFocalViewpoint);
    }
    public void CentreCamera(Vector3 pos, Vector2 focalPoint)
    {
        pos = this.RepairFocalPoint(this.World, pos);
        this.cameraCentreTarget = pos;
        this.cameraCentreFocal = focalPoint;
        this.ResetCameraCentre();
        Scene.Instance.TimeQuality.Require(1, 0);
    }

    public void SetCameraY(float height)
    {
        this.cameraYTarget = height;
        this.ResetCameraCentre();
        Scene.Instance.TimeQuality.Require(1, 0);
    }

    private void ResetCameraCentre()
    {
        // At level start the camera snaps instead of easing: the start is put 10 s back, but not
        // before 0, as a negative time marks no centring.
        if (Time.timeSinceLevelLoad == 0)
        {
            this.cameraCentreTime = Mathf.Max(0, Time.time - 10);
            this.Update();
            return;
        }

        // Retargeting mid-move keeps some momentum: normt 0.5 puts the start 1.2 * 0.5 * 0.5 * 1.5
        // = 0.45 s back, while normt 0 or 1 restarts from now.
        float normt = Mathf.Clamp01(this.TimeSinceCameraCentred / CameraCentreDuration);
        this.cameraCentreTime = Time.time - CameraCentreDuration * normt * (1.0f - normt) * 1.5f;
    }

    public void RevealCamera(PointH gpos, float amount = 0.6f)
    {
        this.RevealCamera(gpos.ToVector2().Y(0), amount);
    }
    /// <summary>
    /// Acts only when pos is over 0.7 units from the ground point under the centre viewport point.
    /// The goal is 0.7 units short of pos, then pulled toward the centre by 1 - amount; amount 0.6
    /// covers 60% of that way.
    /// </summary>
    public void RevealCamera(Vector3 pos, float amount = 0.6f)
    {
        float inv = 1.0f - amount;
        Vector3 cpos = this.Camera.ViewportPointToRay(CameraFocalViewpointC).ProjectTo(Vector3.up, 0);
        Vector3 dpos = pos;

        if ((dpos - cpos).sqrMagnitude > 0.7f * 0.7f)
        {
            Vector3 rpos = Vector3.Lerp(dpos + (cpos - dpos).normalized * 0.7f, cpos, inv);
            this.CentreCamera(rpos, CameraFocalViewpointC);
        }
    }

    public void MoveCamera(Vector3 movement)
    {
        this.Camera.transform.position += movement;
    }

    /// <summary>
    /// The old world is hidden before World is reassigned; a negative id leaves no world.
    /// </summary>
    public void NotifyActiveChanged(int oldId, int newId)
    {
        if (oldId == newId)
            return;

        this.SetWorldActive(this.World, false);
        this.World = newId >= 0 ? this.RequireWorld(this.Game.Planets[newId]) : null;
        if (this.ChunkMelt != null)
            this.ChunkMelt.Clear();
        if (this.HexOutline != null)
            this.HexOutline.Initialise(this.World);
        if (this.HexHighlight != null)
            this.HexHighlight.Initialise(this.World);
        this.SetWorldActive(this.World, true);
    }

    /// <summary>
    /// The world is active during both NotifyActivation calls: notified before being hidden and
    /// after being shown.
    /// </summary>
    private void SetWorldActive(World world, bool active)
    {
        if (world == null)
            return;

        if (!active)
            world.NotifyActivation(active);
        world.gameObject.SetActive(active);
        if (active)
            world.NotifyActivation(active);

        if (active)
        {
            this.PullCacheData(world);
            this.Effects.SetEffectKeywords(world.Keywords);
            this.Decorations.BeginLayout(world);
        }
        else
        {
            this.Decorations.EndLayout(world);
            this.PushCacheData(world);
            this.PushCacheWorld(world);
        }
    }

    public void PushCacheData(World world)
    {
        Planet planet = world.Planet;
        if (world.IsLoaded)
        {
            int plants;
            float complete = world.ComputeCompletePercentage(out plants);
            planet.Stats.PlantCount = (short)plants;
            // Completion from 0 to 1 is stored in a byte: 0.5 gives 127.
            planet.Stats.CompletePercentageB = (byte)(Mathf.Clamp01(complete) * 255);

            // Clearing counts only for planets that started with enemies.
            if (!planet.Stats.Cleared && world.EntityCount<Enemy>() == 0 && planet.WorldData.InitialEnemyCount > 0)
                planet.Stats.MarkCleared();

            // The Covered flag limits the count and the notification to once per planet.
            if (!planet.Stats.Covered && complete >= 1.0f)
            {
                planet.Stats.MarkCovered();
                planet.Stats.CompleteCount++;
                this.Game.NotifyPlanetComplete(planet);
            }
        }
    }

    public void PushCacheWorld(World world)
    {
        if (world.IsLoaded)
            world.Stats.IncomePerSecond = world.EstimateIncomePerSecond();

        // Saved even for an unloaded world, so PullCacheData can restore the view.
        world.Stats.CameraFocus = this.Camera.ViewportPointToRay(CameraFocalViewpoint).ProjectTo(Vector3.up, 0).XZ();
    }

    public void PullCacheData(World world)
    {
        world.RequireLoad(World.LoadState.DataLoaded);

        // A zero focus means none was saved; the 'M' cell, then the 'G' cell, is tried.
        Vector2 camf = world.Stats.CameraFocus;

        if (camf == Vector2.zero)
            camf = world.FindCell('M').ToVector2();
        if (camf == Vector2.zero)
            camf = world.FindCell('G').ToVector2();

        Vector3 camor = camf.Y(0);

        camor = this.RepairFocalPoint(world, camor);

        this.CancelCameraCentre();
        // Jumps at once, with no easing, so that the focal ray hits camor.
        this.Camera.transform.position += camor - this.Camera.ViewportPointToRay(CameraFocalViewpoint).ProjectTo(Vector3.up, camor.y);
    }

    /// <summary>
    /// An x of -1 tells GetCameraFocal to keep the current x, so only a z moved by a vertical lock
    /// triggers a recentre.
    /// </summary>
    public void RepairFocalPoint()
    {
        Vector3 focus = this.GetCameraFocal();
        focus.x = -1;
        Vector3 fixr = this.RepairFocalPoint(this.World, focus);
        if (focus != fixr)
            this.CentreCamera(fixr);
    }

    public Vector3 RepairFocalPoint(World world, Vector3 focusPos)
    {
        // Pins the focus to the middle row: Height 10 gives z = 4.
        if (world.Planet.WorldData.LockVertical)
            focusPos.z = world.Height / 2.0f - 1.0f;

        return focusPos;
    }

    /// <summary>
    /// Works from cameraCentreTarget, moved along the focal ray to y = 0. A -1 in x or z takes the
    /// value at the point where the ray meets that height.
    /// </summary>
    public Vector3 GetCameraFocal(Vector3 ctarget)
    {
        Ray ray_centre = Camera.ViewportPointToRay(this.cameraCentreFocal);
        ctarget = this.cameraCentreTarget;

        ctarget += ray_centre.direction * (0 - ctarget.y) / ray_centre.direction.y;
        Vector3 current = ray_centre.ProjectTo(Vector3.up, ctarget.y);

        if (ctarget.x == -1)
            ctarget.x = current.x;
        if (ctarget.z == -1)
            ctarget.z = current.z;

        return ctarget;
    }

    public Vector3 GetCameraFocal()
    {
        // Unclean, but only going to be used during camera centering, which ignores final output anyway.
        if (this.IsCameraCentering)
            return this.GetCameraFocal(this.cameraCentreTarget);

        return this.Camera.ViewportPointToRay(CameraFocalViewpoint).ProjectTo(Vector3.up, 0);
    }

    public void NotifyCellChanged(World world, PointH pos, Map.Cell oldCell, Map.Cell newCell)
    {
        // Decorations hear only about the shown world, and only when a cell changes type or
        // becomes revealed.
        if (world == this.World)
            if (oldCell.Type != newCell.Type || (!oldCell.Revealed && newCell.Revealed))
                this.Decorations.NotifyCellChanged(world, pos, oldCell, newCell);
    }

    public void UpdateMaterials()
    {
        // Past the colour list, a generator seeded from the prestige count gives each count its
        // own fixed colour; PrestigeCount / 2 draws are skipped first.
        if (this.Game.Stats.PrestigeCount < this.MelonColours.Length)
            this.MelonMaterial.color = this.MelonColours[this.Game.Stats.PrestigeCount];
        else
        {
            System.Random rand = new System.Random(this.Game.Stats.PrestigeCount * 1776153);
            for (int i = 0; i < this.Game.Stats.PrestigeCount / 2; ++i)
                rand.Next();
            // Modes 0–2 set one channel to 1 - c², and modes 3–5 set one to 1. Other channels get
            // c², with c the product of two uniform draws, so they lean dark. Example: mode 4
            // gives full green.
            int mode = rand.Next(0, 6);
            float r = (float)rand.NextDouble() * (float)rand.NextDouble();
            float g = (float)rand.NextDouble() * (float)rand.NextDouble();
            float b = (float)rand.NextDouble() * (float)rand.NextDouble();
            r = mode == 3 ? 1 : mode == 0 ? 1 - r * r : r * r;
            g = mode == 4 ? 1 : mode == 1 ? 1 - g * g : g * g;
            b = mode == 5 ? 1 : mode == 2 ? 1 - b * b : b * b;
            this.MelonMaterial.color = new Color(r, g, b, 1);
        }
    }
}
