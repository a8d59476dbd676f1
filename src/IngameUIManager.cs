/*
 * Manages the in-game UI: the ready screen and drag-to-start control that begin play, the progress
 * bar, the white flash, the game-over blind, the sound toggle, and the no-ads buttons and popup.
 * IngameManager calls Init once, then ReStart, ShowReadyUI, SetProgress, FadeWhite and BlindOn as
 * states change. GameStart is handed to DragToStart as its callback and moves the manager into
 * PLAY. Sound and no-ads flags live in DataManager, which this class reads to pick sprites and
 * buttons and updates when the player toggles sound or a purchase or restore completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Pritavel;
using Pritavel.ADxEvent;

/// <summary>
/// 게임중에 나오는 UI 들을 관리비해주는 매니저 클래스.
/// 유아이 상태나 그런것을 변환해주는 클래스입니다.
/// </summary>
public class IngameUIManager : MonoBehaviour {

    [Header("게임오버시에 나타나는 블라인드 ")]
    public GameOverBlind blind;

    [Header("죽었을때 나오는 하얀색")]
    public Image dieWhite;

    [Header("레디 화면에서 나오는 UI ")]
    public ReadyUI readyUI;

    [Header("진행도 나오는 UI ")]
    public ProgressBar progress;

    [Header("게임 시작을 판별하는 UI")]
    public DragToStart dragToStart;

    [Header("사운드 옵션 UI")]
    public Image soundIconImg;
    public Sprite soundOnSpr;
    public Sprite soundOffSpr;

    [Header("NoAds ")]
    public GameObject noAdsEanableBtn;
    public GameObject noAdsDisableBtn;
    public GameObject restoreBtn;
    public GameObject noadsPopup;


    /// <summary>
    /// 초기화
    /// </summary>
    public void Init()
    {
        // The manager enters PLAY only through this callback.
        dragToStart.SetStartGame(GameStart);
        readyUI.Init();
        soundIconImg.sprite = DataManager.Instance.soundOn ? soundOnSpr : soundOffSpr;
        NoAdsSet(DataManager.Instance.noAdsActivate);

        // Reads IngameManager.Instance.curStage, which the manager has already loaded before
        // calling Init.
        ReStart();
    }

    /// <summary>
    /// 게임 시작
    /// </summary>
    private void GameStart()
    {
        // The state changes first, so the ball and camera start before the ready UI fades.
        IngameManager.Instance.ChangeState(IngameManager.Ingame_State.PLAY);
        readyUI.FadeOut();
        // Hides the drag control so later drags only steer the ball.
        dragToStart.gameObject.SetActive(false);
    }

    /// <summary>
    /// 게임 오버 블라인드 화면 활성화
    /// </summary>
    public void BlindOn()
    {
        blind.FadeIn();
    }

    /// <summary>
    /// 화이트 아웃
    /// </summary>
    /// <param name="_time"></param>
    /// <returns></returns>
    public IEnumerator FadeWhite(float _time)
    {
        dieWhite.gameObject.SetActive(true);
        // Starts fully opaque, then alpha falls linearly over _time scaled seconds, which takes
        // longer in real time under the 0.7 death timeScale.
        Color color = new Color(1,1,1,1);
        dieWhite.color = color;
        for (float t = 0; t <= 1.0f; t += Time.deltaTime / _time)
        {
            color.a = 1 - t;
            dieWhite.color = color;
            yield return null;
        }
        dieWhite.gameObject.SetActive(false);
    }

    /// <summary>
    /// 재시작
    /// </summary>
    public void ReStart()
    {
        // Hides the blind and resets the bar for curStage, which is already advanced after a win.
        blind.gameObject.SetActive(false);
        progress.SetFill(0);
        progress.SetStage(IngameManager.Instance.curStage);
    }

    /// <summary>
    /// 맵 진행을 설정하는 부분
    /// </summary>
    /// <param name="_p"></param>
    public void SetProgress(float _p)
    {
        progress.SetFill(_p);
    }

    /// <summary>
    /// 레디 UI 를 출력하여 줌.
    /// </summary>
    public void ShowReadyUI()
    {
        readyUI.ShowReady();
        // Keeps the no-ads buttons current while the ready screen is up.
        StartCoroutine(NoadsCheck());
        dragToStart.gameObject.SetActive(true);
    }

    /// <summary>
    /// 레디 UI 가 켜져 있는 동안 노 ads 상태를 확인하여 버튼을 갱신함.
    /// </summary>
    /// <returns></returns>
    private IEnumerator NoadsCheck()
    {
        // Checks every 0.1 s and stops when the ready UI hides or no-ads becomes active, after
        // which the buttons no longer change.
        while (readyUI.gameObject.activeSelf)
        {
            NoAdsSet(DataManager.Instance.noAdsActivate);
            //noAds였을 경우
            if (DataManager.Instance.noAdsActivate)
            {
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// 무음 버튼 
    /// </summary>
    public void MuteBtnAction()
    {
        // Mute is ignored while the no-ads popup is open.
        if (noadsPopup.activeSelf) { return; }
        SoundManager.Instance.PlayFXSound(0);
        DataManager.Instance.soundOn = !DataManager.Instance.soundOn;
        SoundManager.Instance.TurnVolume(DataManager.Instance.soundOn);
        soundIconImg.sprite = DataManager.Instance.soundOn ? soundOnSpr : soundOffSpr;
    }

    #region noads


    public void SetActiveNoAdsPopup(bool _active)
    {
        // Opening is refused once no-ads is owned, but closing is always allowed.
        if (DataManager.Instance.noAdsActivate && _active) { return; }

        SoundManager.Instance.PlayFXSound(0);
        // The drag control is hidden while the popup is open, so taps in it don't start the game,
        // and it is shown again on close, including after a failed purchase.
        dragToStart.gameObject.SetActive(!_active);
        noadsPopup.SetActive(_active);
    }

    public void NoAdsBuySuccess(Product p)
    {
        Util.DebugLog("No ads buy Success !");

        DataManager.Instance.SetNoAds(true);
        // The banner's visibility follows the flag as SetNoAds left it.
        ADxEvent.Instance.ShowBanner(!DataManager.Instance.noAdsActivate);
        SetActiveNoAdsPopup(false);
        NoAdsSet(true);
    }

    public void NoAdsBuyFailed(Product p, PurchaseFailureReason r)
    {
        SetActiveNoAdsPopup(false);
        Util.DebugLog("No ads buy failed...");
    }

    public void RestoreFinished(bool success)
    {
        SoundManager.Instance.PlayFXSound(0);
        Util.DebugLog("Restore Finished :" + success);

        if (success)
        {
            // On success, the flag follows the store's record of the product; on failure nothing
            // changes.
            DataManager.Instance.SetNoAds(CodelessIAPStoreListener.Instance.IsAlreadyBuyItem("com.pritavel.pushnroll_noads"));
            NoAdsSet(DataManager.Instance.noAdsActivate);
        }
    }

    private void NoAdsSet(bool _noads)
    {
        // When no-ads is owned, the disabled button shows and the enable button hides.
        noAdsDisableBtn.SetActive(_noads);
        noAdsEanableBtn.SetActive(!_noads);
    }


    #endregion noads


}
