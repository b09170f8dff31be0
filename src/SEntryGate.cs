/*
 * On enable, schedules a one-off call that jumps the animator through its "Open" state in large
 * steps, so the gate starts already open.
 */
using UnityEngine;

public class SEntryGate : SolarEntity
{
	public Animator Animator;
	public ParticleSystem[] ChargeParticles;

	public Transform Visuals;

    public void OnEnable()
    {
        base.OnEnable();
        Invoke("WarmAnimator", 0f);
    }

    public void WarmAnimator()
	{
		if (!Animator.isActiveAndEnabled)
		{
			return;
		}

		Animator.Play("Open", 0, 0f);
		for (int i = 0; i < 10; i++)
		{
			Animator.Update(10f);
		}
	}
}
