/*
 * When triggered, an acorn lifts and spins on its tile, picks up to Spread nearby cells by growing
 * randomly outward from its own cell, and flings a seed to each. It then terraforms those cells
 * one per SpreadInterval and destroys itself. Trigger records the acorn's cell type and starts the
 * clock. Update drives everything from TimeSinceTrigger: the intro animation, a single point
 * selection at 1.7 s, the switch to spreading after 2.4 s, then one terraform per tick. OnDestroy
 * removes the detached glow particles and the seeds.
 */
using System.Collections.Generic;
using UnityEngine;

public class EAcorn : MapEntity, IInteractable, ITapInteractable
{
    public ParticleSystem GlowParticles;
    public Transform SeedPrefab;
    [System.NonSerialized]
    private Transform[] seedInstances;

    [System.NonSerialized]
    private CellType acornCell;
    private Scene.Busy busy;

    public int Spread = 5;
    public float SpreadInterval = 0.1f;

    /// <summary>
    /// -1 means spreading has not started, and Update's intro animation runs only while it stays
    /// -1.
    /// </summary>
    [System.NonSerialized]
    private float lastSpreadTime = -1;
    /// <summary>
    /// -1 means not yet triggered, which also tells OnDestroy there is nothing to clean up.
    /// </summary>
    [System.NonSerialized]
    private float triggerTime = -1;

    /// <summary>
    /// Starts at -1 so the first spread tick increments it to 0, the acorn's own cell.
    /// </summary>
    [System.NonSerialized]
    private int spreadI = -1;

    /// <summary>
    /// Cells chosen for spreading; index 0 is always the acorn's GridPosition, added without any
    /// checks.
    /// </summary>
    private List<PointH> points = new List<PointH>();

    public float TimeSinceSpread => Time.time - lastSpreadTime;
    public float TimeSinceTrigger => Time.time - triggerTime;

    public void Trigger()
    {
        // Read before unbinding; its Terraform.Target is what each chosen cell becomes.
        acornCell = this.World.GetCellType((char)this.World.GetCell(this.GridPosition));
        this.World.UnbindEntity(this);

        // Reparenting to the world keeps the glow alive after this object is destroyed. With
        // emission off, it only shows the Emit(5) bursts made during spreading.
        this.GlowParticles.transform.SetParent(this.World.transform, true);
        var em = GlowParticles.emission;
        em.enabled = false;

        triggerTime = Time.time;
        Game.NotifyAcornActivated(this);
        busy = new Scene.Busy(Scene.BusyId_Acorn);

        Scene.Instance.AudioManager.SFX_Swoosh.PlayOrNull(transform.position);
    }

    public void OnDisable()
    {
        busy.Dispose();
    }

    public bool TapTrigger(Vector3 pos)
    {
        Game.ShowInformation("Acorn", "Grow a plant nearby to trigger this Acorn.");
        return true;
    }

    public void Update()
    {
        // Animate spawning of seed positions
        if (triggerTime >= 0 && lastSpreadTime == -1)
        {
            float t = TimeSinceTrigger;

            Vector3 nloc = transform.localPosition;
            nloc.y = Mathf.Lerp(nloc.y, 2.0f,
                                Easing.StatefulPowerInOut(t, Time.deltaTime, 1.0f, 3.0f));
            transform.localPosition = nloc;

            transform.localRotation = Quaternion.AngleAxis(Easing.PowerIn(0, 1440, 2, Mathf.InverseLerp(0.9f, 1.8f, t)), Vector3.up);
            transform.localScale = new Vector3(1, Easing.PowerIn(1, 0, 2, Mathf.InverseLerp(0.9f, 1.8f, t)), 1)
                                 * Easing.BackOut(0, 1, 1.0f, 1 - Mathf.InverseLerp(0.9f, 1.8f, t));

            // Fires on the single frame where t crosses 0.8, since the previous frame's t was t
            // minus deltaTime.
            if (t > 0.8f && t - Time.deltaTime <= 0.8f)
            {
                Scene.Instance.AudioManager.SFX_Twirl.PlayOrNull(transform.position);
            }

            // points.Count == 0 makes this block run once. The loop then grows the set by stepping
            // from a random existing point in a random direction.
            if (t > 1.7f && points.Count == 0)
            {
                Scene.Instance.AudioManager.SFX_Juice.PlayOrNull(transform.position);
                points.Add(GridPosition);

                // Capped at 500 attempts, so the result can hold fewer than Spread cells, but
                // never fewer than one.
                for (int a = 0; a < 500 && points.Count < Spread; ++a)
                {
                    PointH point = points[Random.Range(0, points.Count)];
                    PointH neighbour = point + PointH.Directions[Random.Range(0, PointH.Directions.Length)];
                    neighbour = this.World.WrapPoint(neighbour);

                    if (!CellType.IsAvailableNut((char)this.World.GetCell(neighbour)))
                        continue;

                    if (points.Contains(neighbour))
                        continue;

                    // A candidate is rejected if any adjacent cell holds an IInteractable entity
                    // other than this acorn.
                    bool hasOccupant = false;
                    for (int d = 0; d < PointH.Directions.Length; ++d)
                    {
                        PointH pointD = neighbour + PointH.Directions[d];
                        var entity = this.World.GetCellEntity_Wrap(pointD, true);
                        if (entity == this)
                            continue;

                        if (entity != null && entity is IInteractable) { hasOccupant = true; break; }
                    }

                    if (hasOccupant)
                        continue;

                    points.Add(neighbour);
                }

                if (seedInstances == null)
                {
                    seedInstances = new Transform[points.Count];
                    for (int a = 0; a < seedInstances.Length; ++a)
                    {
                        seedInstances[a] = UnityExt.Instantiate(SeedPrefab, World.transform, true);
                    }

                    World.EmitPulseAt(transform.position, 1);
                    World.EmitStreakAt(transform.position, 15);
                    World.EmitJuiceAt(transform.position, 15);

                    Scene.Instance.CameraManager.Shake(0.02f, 0.12f);
                }
            }

            // From here on lastSpreadTime is no longer -1, so the intro block stops and the spread
            // ticks below take over.
            if (t > 2.4f)
            {
                lastSpreadTime = Time.time;
            }
        }

        if (seedInstances != null)
        {
            float time = TimeSinceTrigger;

            for (int a = 0; a < seedInstances.Length; ++a)
            {
                Transform instance = seedInstances[a];
                // Seed a lands at 2.5 + a * SpreadInterval seconds. With the default 0.1, seed 2
                // lands at 2.7 s, close to when its cell is terraformed.
                float timeOffset = 2.5f + a * SpreadInterval;
                float t = Mathf.InverseLerp(1.7f, timeOffset, time);

                // The start point drifts sideways along the tangent over time, so seeds curve
                // outward instead of flying straight.
                Vector2 direction = (points[a].ToVector2() - base.transform.position.XZ()).normalized;
                Vector2 tangent = new Vector2(direction.y, -direction.x);

                Vector3 ploc = Vector3.Lerp(
                    base.transform.position + tangent.Y(0) * (time - 1.7f),
                    points[a].ToVector2().Y(0), t);
                ploc.y = Easing.PowerIn(base.transform.position.y, 0, 3, t);

                instance.position = ploc;
                // t * (1 - t) peaks at 0.25 when t is 0.5. Scale therefore goes from 0.1 up to
                // 0.125 mid-flight and back to 0.1 on landing.
                instance.localScale = Vector3.one * Mathf.Lerp(0.1f, 0.2f, t * (1.0f - t));
            }
        }

        if (lastSpreadTime >= 0 && TimeSinceSpread > SpreadInterval
                                && points.Count > 0)
        {
            ++spreadI;
            // One tick after the last point is terraformed, the acorn destroys itself and
            // OnDestroy cleans up.
            if (spreadI >= points.Count)
            {
                Object.Destroy(base.gameObject);
                return;
            }

            PointH spreadP = points[spreadI];
            ETerraform.Perform(World, spreadP, 0, acornCell.Terraform.Target);
            // A random offset of up to 0.05 s jitters the timing of the next tick.
            lastSpreadTime = Time.time + Random.Range(-0.05f, 0.05f);

            Vector3 location = spreadP.ToVector2().Y(0);
            GlowParticles.transform.position = location;
            GlowParticles.Emit(5);
            Scene.Instance.CameraManager.Shake(0.01f, 0.12f);

            Scene.Instance.AudioManager.SFX_Pound.PlayOrNull(location);
        }
    }

    public void OnDestroy()
    {
        if (triggerTime >= 0)
        {
            if (GlowParticles != null)
            {
                // Delayed by 3 s so that burst particles already emitted can finish.
                Object.Destroy(GlowParticles.gameObject, 3);
            }

            if (seedInstances != null)
            {
                for (int a = 0; a < seedInstances.Length; ++a)
                {
                    Object.Destroy(seedInstances[a].gameObject);
                }
            }

            GlowParticles = null;
            seedInstances = null;
        }
    }
}
