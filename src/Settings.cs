/*
 * Player preferences for volume, screen shake, notifications, banner ads and power save. Start
 * reads them from PlayerPrefs, falling back to the mixer for volumes and to defaults for toggles,
 * then applies the volumes and the banner state. Each setter updates the cached flag, saves
 * PlayerPrefs at once and applies any side effect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;


public class Settings : MonoBehaviour
{
    #region Constants

    const string MusicVolumeKey = "SET_AUDIO_MusicVol";
    const string SoundVolumeKey = "SET_AUDIO_SoundVol";
    const string ScreenShakeKey = "SET_EFFECT_ScreenShake";
    const string NotificationsKey = "SET_Notifications";
    const string BannerKey = "SET_ADS_Banner";
    const string PowerSaveKey = "SET_POWERSAVE";

    #endregion Constants

    #region Unity assigned fields

    public AudioMixer MasterMixer;

    #endregion Unity assigned fields

    #region Private Fields

    bool screenShake;
    bool notifications;
    bool bannerAds;
    bool powerSave;

    #endregion Private Fields

    #region Unity lifecycle methods

    public void Start()
    {
        float music = GetAudioValue(MusicVolumeKey, "musicVol");
        float sound = GetAudioValue(SoundVolumeKey, "soundVol");
        // Passes save as false so loading does not write the values back to PlayerPrefs.
        SetMusicVolume(music, false);
        SetSoundVolume(sound, false);
        // Defaults when unset: screen shake, notifications and power save on, banner ads off.
        screenShake = (PlayerPrefs.GetInt(ScreenShakeKey, 1) != 0);
        notifications = (PlayerPrefs.GetInt(NotificationsKey, 1) != 0);
        bannerAds = (PlayerPrefs.GetInt(BannerKey, 0) != 0);
        powerSave = (PlayerPrefs.GetInt(PowerSaveKey, 1) != 0);

        AdvertManager am = Scene.Instance.AdvertManager;
        if (am != null)
        {
            am.SetBannerEnabled(bannerAds);
        }
    }

    #endregion Unity lifecycle methods

    #region Private methods

    /// <summary>
    /// Maps a 0–1 volume to decibels on a cubic curve: 1 gives 0 dB, 0 gives -80 dB, and 0.5 gives
    /// -80·0.125 = -10 dB.
    /// </summary>
    private float NrmToDB(float valueN)
    {
        return -80f * Mathf.Pow(1f - valueN, 3f);
    }
    /// <summary>
    /// Inverse of NrmToDB: -10 dB gives 1 - 0.125^(1/3) = 0.5. A value above 0 dB makes the base
    /// negative, and Pow then returns NaN.
    /// </summary>
    private float DBToNrm(float valueDB)
    {
        return 1 - Mathf.Pow((valueDB / -80 ), 1/3f);
    }
    /// <summary>
    /// A stored preference wins; otherwise the mixer's current dB is converted back to 0–1;
    /// otherwise full volume is returned.
    /// </summary>
    private float GetAudioValue(string key, string mixerName)
    {
        if (PlayerPrefs.HasKey(key))
            return PlayerPrefs.GetFloat(key);
        float value = 0f;
        if (MasterMixer.GetFloat(mixerName, out value))
            return DBToNrm(value);

        return 1f;
    }

    #endregion Private methods

    #region Public methods

    /// <summary>
    /// Reads PlayerPrefs or the mixer on each call; no volume is cached.
    /// </summary>
    public float GetMusicVolume()
    {
        return GetAudioValue(MusicVolumeKey, "musicVol");
    }

    /// <summary>
    /// Applies the value to the mixer at once; with save, it also stores the 0–1 value and flushes
    /// PlayerPrefs.
    /// </summary>
    public void SetMusicVolume(float value, bool save = true)
    {
        MasterMixer.SetFloat("musicVol", NrmToDB(value));
        if (save)
        {
            PlayerPrefs.SetFloat(MusicVolumeKey, value);
            PlayerPrefs.Save();
        }
    }

    public float GetSoundVolume()
    {
        return GetAudioValue(SoundVolumeKey, "soundVol");
    }

    public void SetSoundVolume(float value, bool save = true)
    {
        MasterMixer.SetFloat("soundVol", NrmToDB(value));
        if (save)
        {
            PlayerPrefs.SetFloat(SoundVolumeKey, value);
            PlayerPrefs.Save();
        }
    }

    public bool GetScreenShake()
    {
        return screenShake;
    }

    public void SetScreenShake(bool enable)
    {
        // The assignment inside the expression updates the cached flag and stores it as 1 or 0.
        PlayerPrefs.SetInt(ScreenShakeKey, (screenShake = enable) ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Unmuting reapplies the stored volumes (full volume when none is stored) rather than the mixer's own.
    /// </summary>
    public void MuteOverride(bool mute)
    {
        // Muting uses -80 dB, the same floor that NrmToDB gives for 0.
        MasterMixer.SetFloat("musicVol", mute ? -80f : NrmToDB(PlayerPrefs.GetFloat(MusicVolumeKey, 1f)));
        MasterMixer.SetFloat("soundVol", mute ? -80f : NrmToDB(PlayerPrefs.GetFloat(SoundVolumeKey, 1f)));
    }

    public bool GetNotifications()
    {
        return notifications;
    }

    /// <summary>
    /// Enabling also asks for notification permission; disabling does not clear scheduled
    /// notifications here.
    /// </summary>
    public void SetNotifications(bool enable)
    {
        PlayerPrefs.SetInt(NotificationsKey, (notifications = enable) ? 1 : 0);
        PlayerPrefs.Save();

        if (enable)
        {
            Notifications.RequestPermission();
        }
    }

    public bool GetBannerAds()
    {
        return bannerAds;
    }

    /// <summary>
    /// Applies the banner change at once when an AdvertManager exists.
    /// </summary>
    public void SetBannerAds(bool enable)
    {
        PlayerPrefs.SetInt(BannerKey, (bannerAds = enable) ? 1 : 0);
        PlayerPrefs.Save();

        AdvertManager am = Scene.Instance.AdvertManager;
        if (am != null)
        {
            am.SetBannerEnabled(bannerAds);
        }
    }

    /// <summary>
    /// Scene reads this in each LateUpdate to choose its vSync mode.
    /// </summary>
    public bool GetPowerSave()
    {
        return powerSave;
    }

    public void SetPowerSave(bool enable)
    {
        PlayerPrefs.SetInt(PowerSaveKey, (powerSave = enable) ? 1 : 0);
        PlayerPrefs.Save();
    }

    #endregion Public methods
}
