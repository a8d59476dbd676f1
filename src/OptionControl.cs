/*
 * Keeps a two-icon mute display in step with DataManager.soundOn: icon 0 shows while sound is on
 * and icon 1 while muted. The button flips the flag and applies it through SoundManager.
 */
using UnityEngine;

public class OptionControl : MonoBehaviour
{
    public GameObject[] muteIcon;

    private void Start()
    {
        Init();
    }

    public void Init()
    {
        SetMute(!DataManager.Instance.soundOn);
    }

    private void SetMute(bool _mute)
    {
        muteIcon[0].SetActive(!_mute);
        muteIcon[1].SetActive(_mute);
    }

    public void MuteBtnAction()
    {
        DataManager.Instance.soundOn = !DataManager.Instance.soundOn;
        SoundManager.Instance.TurnVolume(DataManager.Instance.soundOn);

        SetMute(!DataManager.Instance.soundOn);
    }
}
