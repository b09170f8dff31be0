/*
 * A portal tied to one of the planet's connections, identified by index. Initialise computes the
 * index, picks planet or galaxy visuals depending on whether that connection is an SFarGate, and
 * activates the object. OnEnable and WarmAnimator then show unlocked portals already open. Trigger
 * unlocks a locked portal and opens it 0.3 s later. TapTrigger either explains how to unlock or
 * opens the launch dialog.
 */
using UnityEngine;

public class EPortal : MapEntity, IInteractable, ITapInteractable, INotifyRevealed
{
    /// <summary>
    /// Starts far in the past so TimeSinceTrigger is large before any trigger.
    /// </summary>
    private float triggerTime = -100;

    /// <summary>
    /// -1 until Initialise sets it; every connection query uses it.
    /// </summary>
    private int index = -1;

    public Animator Animator;
    public ParticleSystem[] ChargeParticles;
    public ParticleSystem[] ChargeParticlesGalaxy;

    public FargateAnim FargateAnimatorHelper;

    public SkinnedMeshRenderer[] PuddleMeshes;
    public Material PuddleMaterialGalaxy;

    public GameObject[] ObjectsPlanet;
    public GameObject[] ObjectsGalaxy;

    public float TimeSinceTrigger => Time.time - triggerTime;

    public bool IsFinalGate => this.World != null && this.World.Planet.GalaxyBinding.IsBinding(4, 3);

    public int GetIndex()
    {
        return this.index;
    }

    public override void Initialise(World world)
    {
        base.Initialise(world);

        this.index = this.World.ComputeIndex(this);

        bool isGalaxyRegulator = GetIsRegulator();

        for (int i = 0; i < this.ObjectsPlanet.Length; i++)
        {
            this.ObjectsPlanet[i].SetActive(!isGalaxyRegulator);
        }

        for (int i = 0; i < this.ObjectsGalaxy.Length; i++)
        {
            this.ObjectsGalaxy[i].SetActive(isGalaxyRegulator);
        }

        if (isGalaxyRegulator)
        {
            for (int i = 0; i < this.PuddleMeshes.Length; i++)
            {
                this.PuddleMeshes[i].sharedMaterial = this.PuddleMaterialGalaxy;
            }
        }

        // If the object was inactive, this runs OnEnable again, now with World set.
        base.gameObject.SetActive(true);
    }

    public void OnEnable()
    {
        // Enabled before Initialise bound a world, so the portal stays hidden until Initialise
        // reactivates it.
        if (World == null)
        {
            base.gameObject.SetActive(false);
            return;
        }

        if (GetIsUnlocked())
        {
            FargateAnimatorHelper.EnableAll();
        }

        if (this.IsFinalGate)
        {
            this.FargateAnimatorHelper.EnableGate(1);
        }

        // Invoke with a 0 delay defers the call instead of running it now.
        Invoke("WarmAnimator", 0.0f);
    }

    public bool GetIsRegulator()
    {
        return World.Planet.GetPlanetConnection(GetIndex()) is SFarGate;
    }

    public Planet GetTargetPlanet()
    {
        return World.Planet.GetPlanetConnection(GetIndex()) as Planet;
    }

    public bool GetIsUnlocked()
    {
        return World.Planet.IsPlanetConnectionEnabled(GetIndex());
    }

    public void NotifyRevealed()
    {
        World.Planet.SetPlanetConnectionReveal(GetIndex());
    }

    public void Trigger()
    {
        if (!GetIsUnlocked())
        {
            triggerTime = Time.time;

            bool galaxyBound = World.Planet.GetPlanetConnection(GetIndex()) is SFarGate;

            // The connection is enabled at once; only the animation waits for OpenGate 0.3 s
            // later.
            World.Planet.SetPlanetConnectionEnable(GetIndex());
            Invoke("OpenGate", 0.3f);

            var pslist = galaxyBound ? ChargeParticlesGalaxy : ChargeParticles;
            for (int i = 0; i < pslist.Length; i++)
            {
                pslist[i].Play();
            }
        }
    }

    public void WarmAnimator()
    {
        if (this.World == null) return;

        if (GetIsUnlocked() && Animator.isActiveAndEnabled)
        {
            // Jumps to the end of Open so an unlocked portal appears fully open without replaying
            // the animation.
            Animator.Play("Open", 0, 1.0f);
        }
    }

    private void OpenGate()
    {
        if (Animator.isActiveAndEnabled)
        {
            Animator.Play("Open");
            Scene.Instance.AudioManager.OpenPortal.PlayOrNull();
        }
    }

    public bool TapTrigger(Vector3 pos)
    {
        if (!GetIsUnlocked())
        {
            Game.ShowInformation("Portal", "Grow a plant nearby to activate the portal.");
            return true;
        }

        // A tap on an unlocked portal is handled only while the world UI is active; otherwise this
        // returns false.
        if (!Game.GameUI.World.IsActive)
        {
            return false;
        }

        var dlg = Game.DialogBoxes.DLG_PlantLaunch;
        dlg.Initialise(this);
        dlg.NavigateToSelf();
        return true;
    }
}
