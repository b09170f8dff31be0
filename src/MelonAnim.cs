/*
 * Drives a melon plant's animator and meshes. UpdateAnimators scrubs the Grow state toward a
 * growth value clamped to 0..1 and switches to Flower when it is complete. Play jumps to a state.
 * SetFlowered and SetStatic swap the fruit and mesh objects. The state hashes are computed once
 * before the first scene loads.
 */
using UnityEngine;

public class MelonAnim : MonoBehaviour
{
    public static int ANIM_SpawnHash, ANIM_DieHash, ANIM_GrowHash, ANIM_FlowerHash;

    public Animator Animator;
    public SkinnedMeshRenderer SkinnedMesh;
    public MeshFilter StaticMesh;
    public MeshFilter FruitPivot;
    public Mesh[] YieldMeshes;

    /// <summary>
    /// Runs before scene load, so the hashes exist before any instance uses them.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void StaticInitialise()
    {
        ANIM_SpawnHash = Animator.StringToHash("Spawn");
        ANIM_DieHash = Animator.StringToHash("Die");
        ANIM_GrowHash = Animator.StringToHash("Grow");
        ANIM_FlowerHash = Animator.StringToHash("Flower");
    }

    public void Initialise()
    {
        SkinnedMesh.gameObject.SetActive(true);
        StaticMesh.gameObject.SetActive(false);
        if (FruitPivot != null)
        {
            FruitPivot.gameObject.SetActive(false);
        }
    }

    public void PlayMelonPop()
    {
        Scene.Instance.AudioManager.MelonFruitGrown.PlayOrNull();
    }

    public void NotifyPicked()
    {
        if (Animator.isActiveAndEnabled)
        {
            Animator.SetTrigger("Picked");
        }
    }

    public void NotifyTapped()
    {
        if (Animator.isActiveAndEnabled)
        {
            Animator.SetTrigger("Tap");
        }
    }

    public void SetFlowered(bool flowered, int yield)
    {
        if (FruitPivot != null)
        {
            FruitPivot.gameObject.SetActive(flowered);

            if (this.YieldMeshes.Length > 0)
            {
                // yield must be a valid index into YieldMeshes.
                this.FruitPivot.sharedMesh = this.YieldMeshes[yield];
            }
        }
    }

    public void Play(int state, float startTime)
    {
        if (Animator.isActiveAndEnabled)
        {
            Animator.Play(state, 0, startTime);
            // A near-zero update applies the new state's pose immediately instead of on the next
            // frame.
            Animator.Update(float.Epsilon);
        }
    }

    public void UpdateAnimators(bool attacking, float growth)
    {
        if (this.Animator != null && this.Animator.isActiveAndEnabled)
        {
            SetGrowNormalised(this.Animator, attacking, growth);
        }
    }

    protected void SetGrowNormalised(Animator animator, bool attacking, float growth)
    {
        if (!animator.isActiveAndEnabled) return;

        growth = Mathf.Clamp(growth, 0.0f, 1.0f);

        AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);

        // increase animation playback speed and drop to 1x once we've grown
        animator.speed = attacking ? 0.1f : animatorStateInfo.shortNameHash == ANIM_SpawnHash && growth >= 0.2f ? 15 : 1;

        if (animatorStateInfo.shortNameHash == ANIM_GrowHash)
        {
            // Advances at up to 2 per second but never past growth, then eases toward growth. With
            // normalizedTime 0.3, growth 0.8 and deltaTime 0.02, the clamp gives 0.34 and the lerp
            // by 0.1 gives 0.386.
            float time = Mathf.Lerp(Mathf.Clamp(animatorStateInfo.normalizedTime + 2.0f * Time.deltaTime, 0.0f, growth),
                                    growth, Mathf.Clamp01(Time.deltaTime * 5.0f));

            // The plant moves to Flower only when both the current time and the new value have
            // reached 1.
            if (animatorStateInfo.normalizedTime < 1.0f || time < 1.0f)
                animator.Play(animatorStateInfo.shortNameHash, 0, time);
            else
                animator.Play(ANIM_FlowerHash);
        }
    }

    public bool IsNotPlaying(int state)
    {
        AnimatorStateInfo animatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
        // True when a different state is playing or the given state has reached its end.
        return animatorStateInfo.shortNameHash != state || animatorStateInfo.normalizedTime >= 1.0f;
    }

    public void SetStatic(bool isStatic)
    {
        StaticMesh.gameObject.SetActive(isStatic);
        SkinnedMesh.gameObject.SetActive(!isStatic);
    }
}
