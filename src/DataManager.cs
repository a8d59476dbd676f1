/*
 * Keeps a single DataManager across scene loads: the first one to wake claims the static instance
 * and reads the sound and no-ads flags from saved values, and any later one destroys its own
 * object. SetNoAds changes the flag and saves it at once.
 */
using UnityEngine;

/// <summary>
/// Persistent singleton with the save keys and the settings read from them: sound and no-ads.
/// </summary>
public class DataManager : MonoBehaviour
{
    private static DataManager instance = null;
    public static DataManager Instance
    {
        get
        {
            return instance;
        }
    }

    public string KEY_SOUND = "KEY_SOUND";
    public string KEY_LAST_STAGE = "KEY_LAST_STAGE";
    public string KEY_WIN_COUNT = "KEY_WIN_COUNT";
    public string KEY_LOSE_COUNT = "KEY_LOSE_COUNT";
    private string KEY_NO_ADS = "KEY_NO_ADS";

    public bool soundOn = true;
    public bool noAdsActivate;

    [Header("Stage parts to load instead of a random pick; 0 means random")]
    public int testStage_1;
    public int testStage_2;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
            // Returning stops the duplicate from reading settings before its object is gone.
            return;
        }

        // Sound is on unless "off" was saved.
        soundOn = Util.LoadStringData(KEY_SOUND) != "off";
        // Only a saved 1 enables it; a missing key reads as 0.
        noAdsActivate = Util.LoadIntData(KEY_NO_ADS) == 1;

        DontDestroyOnLoad(this.gameObject);
    }

    public void SetNoAds(bool _active)
    {
        noAdsActivate = _active;
        Util.SaveIntData(KEY_NO_ADS, _active ? 1 : 0);
    }
}
