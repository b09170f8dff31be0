/*
 * Holds a collectible core that counts for camera framing only while unlocked. It is unlocked when
 * any listed planet is unlocked, or when any listed planet has its regulator connection state
 * enabled. Take delivers one unit of resource set (1, 1), spawns a copy of the visuals tied to the
 * returned display modifier, and notifies the coordinator. It then marks itself taken by disabling
 * the component.
 */
using UnityEngine;

public class SPlanetCore : SolarEntity
{
    public Transform Visuals;
    public Planet[] UnlockWithPlanet;
    public Planet[] UnlockWithRegulator;

    public override float ExtentsSize
    {
        get
        {
            // -1 keeps a disabled (taken) or locked core out of SolarManager's framing extents.
            return base.isActiveAndEnabled && GetIsUnlocked() ? base.ExtentsSize : -1f;
        }
    }

    public void Update()
    {
        // Spins the visuals by a small per-frame angle about world up on one side and local right
        // on the other, at rates scaled by frame time.
        Visuals.localRotation = Quaternion.AngleAxis(Time.deltaTime * 5f, Vector3.up) * Visuals.localRotation * Quaternion.AngleAxis(-Time.deltaTime * 10f, Vector3.right);
    }

    public void Take()
    {
        var modifier = SolarSystem.Game.DeliverResource(new ResourceSet(1, 1f), 0f, 0f);
        var zoomer = SolarSystem.Game.GameUI.CoreZoomer.AddInstance(Visuals.Instantiate(Visuals.parent, true, false), modifier, false);

        this.Game.Coordinator.NotifyCollectCore(this);

        NotifyTaken(true);
        Scene.Instance.AudioManager.PlanetCoreCollect.PlayOrNull();
    }

    public bool IsTaken()
    {
        return !enabled;
    }

    public bool GetIsUnlocked()
    {
        for (int i = 0; i < UnlockWithPlanet.Length; i++)
        {
            var planet = UnlockWithPlanet[i];
            if (planet.IsUnlocked)
            {
                return true;
            }
        }

        for (int i = 0; i < UnlockWithRegulator.Length; i++)
        {
            var planet = UnlockWithRegulator[i];
            var regulatorId = planet.GetRegulatorConnectionId();
            if (planet.Stats.IsStateEnabled(regulatorId))
            {
                return true;
            }
        }

        return false;
    }

    public void NotifyTaken(bool taken = true)
    {
        // The component's enabled flag doubles as the taken state read by IsTaken;
        // NotifyTaken(false) restores the core and shows its visuals again.
        enabled = !taken;
        if (Visuals != null)
        {
            Visuals.gameObject.SetActive(enabled);
        }
    }
}
