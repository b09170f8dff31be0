/*
 * Holds the game's sound effect sets and runs two per-frame mixers: one cross-fades ambient loops
 * by view, the other lowers the music while silence requests are active. Each frame the ambient
 * clip is chosen from the menu, world, planet or galaxy view. The source that already holds that
 * clip, or else the quieter one, fades in while the other fades out. BeginSilence and EndSilence
 * add and end timed SilenceInstance entries, which Update reads to set music volume and then
 * removes once finished.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioSourceRandomizer CinematicWoosh;
    public AudioSourceRandomizer CinematicWooshNear;
    public AudioSourceRandomizer CinematicCrash;
    public AudioSourceRandomizer DLGBeep;
    public AudioSourceRandomizer DLGShow;
    public AudioSourceRandomizer DLGHide;
    public AudioSourceRandomizer GenericConfirm;
    public AudioSourceRandomizer GenericCancel;
    public AudioSourceRandomizer GenericError;
    public AudioSourceRandomizer DLGBeepSpace;
    public AudioSourceRandomizer MenuWooshIn;
    public AudioSourceRandomizer MenuWooshOut;
    public AudioSourceRandomizer PurchaseItem;
    public AudioSourceRandomizer UsePoop;
    public AudioSourceRandomizer Achievement;
    public AudioSourceRandomizer AchievementBling;

    public AudioSourceRandomizer TuckerEnter;
    public AudioSourceRandomizer TuckerExit;

    public AudioSourceRandomizer GambleSuspence;
    public AudioSourceRandomizer GambleFail;
    public AudioSourceRandomizer GambleSuccess;

    public AudioSourceRandomizer PlanetSelect;
    public AudioSourceRandomizer PlanetDeselect;

    public AudioSourceRandomizer FarGateSelect;
    public AudioSourceRandomizer FarGateDeselect;

    public AudioSourceRandomizer PlanetComplete;
    public AudioSourceRandomizer PlanetComplete0;
    public AudioSourceRandomizer PlanetComplete1;
    public AudioSourceRandomizer PlanetComplete2;
    public AudioSourceRandomizer PlanetComplete_Core;
    public AudioSourceRandomizer PlanetUnlock;
    public AudioSourceRandomizer PlanetCoreCollect;

    public AudioSourceRandomizer ResourceCollect;
    public AudioSourceRandomizer PlanetReveal;

    public AudioSourceRandomizer SFX_Pound;
    public AudioSourceRandomizer SFX_Twirl;
    public AudioSourceRandomizer SFX_Juice;
    public AudioSourceRandomizer SFX_Swoosh;
    public AudioSourceRandomizer SFX_TapMother;

    public AudioSourceRandomizer EnemyDie;

    public AudioSourceRandomizer OpenPortal;

    public AudioSourceRandomizer GrapeStart;
    public AudioSourceRandomizer GrapeSting;

    [System.Serializable]
    public struct SeederData
    {
        public AudioSourceRandomizer Critical;
        public AudioSourceRandomizer Gain;
        public AudioSourceRandomizer Full;
    }

    public SeederData SeederSounds;

    public AudioSourceRandomizer GrapeCollectIn;
    public AudioSourceRandomizer GrapeCollect;
    public AudioSourceRandomizer GrapeCollectOut;

    public AudioSourceRandomizer LaunchToWorld;
    public AudioSourceRandomizer LaunchToPlanets;
    public AudioSourceRandomizer LaunchToGalaxies;

    public AudioSourceRandomizer MelonPickTap;
    public AudioSourceRandomizer MelonPickBot;
    public AudioSourceRandomizer MelonGrowTap;
    public AudioSourceRandomizer MelonFruitGrown;
    public AudioSourceRandomizer MelonPlant;
    public AudioSourceRandomizer RubbleTap;

    public AudioSourceRandomizer MerchantOpen;

    public AudioClip GambleAmbient;

    public AudioClip SubSpaceAmbient;
    public AudioClip SubSubSpaceAmbient;

    [System.Serializable]
    public struct ToolSoundData
    {
        public AudioSourceRandomizer TerraformCritical;
        public AudioSourceRandomizer TerraformBegin;
        public AudioSourceRandomizer TerraformTick;
        public AudioSourceRandomizer TerraformTap;
        public AudioSourceRandomizer TerraformEnd;
    }

    /// <summary>
    /// Indexed 0 hoe, 1 pick, 2 torch by the properties below, which need at least three entries.
    /// </summary>
    public ToolSoundData[] ToolSounds = new ToolSoundData[3];

    public ToolSoundData HoeSounds => ToolSounds[0];
    public ToolSoundData PickSounds => ToolSounds[1];
    public ToolSoundData TorchSounds => ToolSounds[2];

    /// <summary>
    /// Update reads entries 0 and 1 directly, so it needs at least two sources.
    /// </summary>
    public AudioSource[] AmbientSources = new AudioSource[2];
    public AudioSource MusicSource;

    /// <summary>
    /// One silence request: music fades out over InFade seconds until EndTime, then back in over
    /// OutFade seconds, after which the entry is removed.
    /// </summary>
    public class SilenceInstance
    {
        public float InFade;
        public float OutFade;
        public float EndTime;
    }

    private System.Collections.Generic.List<SilenceInstance> instances =
        new System.Collections.Generic.List<SilenceInstance>();

    /// <summary>
    /// The returned instance is the handle EndSilence takes to cut the silence short.
    /// </summary>
    public SilenceInstance BeginSilence(float duration, float inFade = 0.5f, float outFade = 1)
    {
        var instance = new SilenceInstance
        {
            EndTime = Time.time + duration,
            InFade = inFade,
            OutFade = outFade
        };

        instances.Add(instance);

        return instance;
    }

    /// <summary>
    /// Ends the silence now so the music starts fading back; a negative outFade keeps the stored
    /// one.
    /// </summary>
    public void EndSilence(SilenceInstance instance, float outFade = -1)
    {
        if (outFade >= 0)
        {
            instance.OutFade = outFade;
        }

        instance.EndTime = Time.time;
    }

    public void Update()
    {
        var game = Scene.Instance.Game;

        // Until the intro step has passed, the world prefab's ambient plays and the music is not
        // started.
        bool atMenu = !Scene.Instance.Game.Coordinator.HasPassed(Coordinator.IntroDoneId);

        {
            AudioClip clip = null;

            if (atMenu)
            {
                clip = game.WorldManager.WorldPrefab.Sound_Ambient;
            }
            else if (game.GameUI.World.IsActive)
            {
                var world = game.WorldManager.World;

                if (world != null)
                {
                    clip = world.Sound_Ambient;
                }
            }
            else if (game.GameUI.Planet.IsActive)
            {
                clip = SubSpaceAmbient;
            }
            else if (game.GameUI.Galaxy.IsActive)
            {
                clip = SubSubSpaceAmbient;
            }

            int index = -1;

            // Searches from the last source down for one already holding the clip. If none does,
            // the clip goes to the quieter source, source 1 on a tie, so the louder one keeps
            // fading out undisturbed.
            if (clip != null)
            {
                index = AmbientSources.Length - 1;
                for (; index >= 0; index--)
                {
                    if (AmbientSources[index].clip == clip)
                    {
                        break;
                    }
                }

                if (index == -1)
                {
                    index = AmbientSources[0].volume < AmbientSources[1].volume ? 0 : 1;
                    AmbientSources[index].clip = clip;
                }
            }

            // Volume moves by Time.deltaTime, so a full fade takes one second. With no clip, index
            // stays -1 and every source fades out and stops at zero.
            for (int i = 0; i < AmbientSources.Length; i++)
            {
                var source = AmbientSources[i];

                if (i == index)
                {
                    if (!source.isPlaying)
                    {
                        if (source.clip != null)
                        {
                            source.Play();
                        }
                    }

                    source.volume = Mathf.Clamp01(source.volume + Time.deltaTime);
                }
                else
                {
                    if (source.volume > 0)
                    {
                        source.volume = Mathf.Clamp01(source.volume - Time.deltaTime);

                        if (source.volume <= 0)
                        {
                            source.Stop();
                        }
                    }
                }
            }
        }

        {
            float lo = float.MaxValue;
            float hi = 0;

            // Entries past EndTime plus OutFade are removed, and i-- keeps the loop on the next
            // entry. Active entries give the shortest InFade, fading ones the longest OutFade.
            for (int i = 0; i < instances.Count; i++)
            {
                var instance = instances[i];

                if (Time.time >= instance.EndTime + instance.OutFade)
                {
                    instances.RemoveAt(i--);
                }
                else if (Time.time <= instance.EndTime)
                {
                    lo = Mathf.Min(lo, instance.InFade);
                }
                else
                {
                    hi = Mathf.Max(hi, instance.OutFade);
                }
            }

            // Any active silence fades music down at 1/lo per second: InFade 0.5 at deltaTime
            // 0.016 removes 0.032 a frame and reaches silence in about 31 frames. Otherwise music
            // rises over hi seconds. A fade of 0, including hi when no entries remain, gives a
            // step of 10, which the clamp turns into an instant jump.
            MusicSource.volume = (lo < float.MaxValue) ?
                Mathf.Clamp01(MusicSource.volume - (lo > 0f ? Time.deltaTime / lo : 10f)) :
                Mathf.Clamp01(MusicSource.volume + (hi > 0f ? Time.deltaTime / hi : 10f));

            if (!atMenu && !MusicSource.isPlaying)
            {
                MusicSource.Play();
            }
        }
    }
}
