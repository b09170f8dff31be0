/*
 * Serves as the base for objects in a solar system view. Awake records the start position and the
 * nearest parent SolarManager. Enabling and disabling add and remove the entity in that manager's
 * Entities list, which drives framing and repositioning. ExtentsSize is the framing radius, and a
 * negative value opts the entity out.
 */
using UnityEngine;

public class SolarEntity : MonoBehaviour
{
    [HideInInspector]
    public SolarManager SolarSystem;
    [HideInInspector]
    public Vector3 InitialPosition;

    public float Height;
    public SpriteRenderer[] Glows;
    public MeshRenderer[] GlowRenderers;

    public Game Game
    {
        get
        {
            return Game.Instance;
        }
    }

    public virtual float ExtentsSize
    {
        get
        {
            return 1f;
        }
    }

    public void Awake()
    {
        this.InitialPosition = transform.position;
        // Awake runs before the first OnEnable, so SolarSystem is set before the first
        // registration is attempted.
        this.SolarSystem = GetComponentInParent<SolarManager>();
    }

    public void OnEnable()
    {
        if (SolarSystem != null)
        {
            SolarSystem.Entities.Add(this);
        }
    }

    public void OnDisable()
    {
        if (SolarSystem != null)
        {
            SolarSystem.Entities.Remove(this);
        }
    }
	
	public virtual void SetGlowColor(Color col)
    {
        for (int i = 0; i < Glows.Length; i++)
        {
            Glows[i].color = col;
        }
        for (int i = 0; i < GlowRenderers.Length; i++)
        {
            // Reading .material on a renderer gives it its own material instance, so each renderer
            // is tinted separately.
            GlowRenderers[i].material.color = col;
        }
    }
}
