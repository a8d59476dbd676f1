/*
 * Runs a stage as a state machine. ChangeState stores the new state and starts its action, moving
 * through LOAD_MAP, READY, PLAY and GAMEOVER, then back through RESTART, or through CONTINUE and
 * LOAD_CONTINUE_MAP, into loading. The manager owns the ball, camera, object and UI controllers,
 * calls their Init in InitSystem and drives their per-step updates from FixedUpdate, while they
 * call back through the static Instance. A loss records the ball's z so a continue can resume near
 * that point, and a win saves the next stage number. Win and loss counters stored between sessions
 * show an interstitial ad on every second one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pritavel;
using UnityEngine.SceneManagement;
using Pritavel.ADxEvent;
using UnityEngine.Purchasing;
using Pritavel.SocialUtility;

public class IngameManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake before any controller's Init runs, since those Init methods read Instance.
    /// </summary>
    private static IngameManager instance = null;

    public enum Ingame_State {
        LOAD_MAP,
        LOAD_CONTINUE_MAP,
        READY,
        PLAY,
        GAMEOVER,
        RESTART,
        CONTINUE,
        /// <summary>
        /// ChangeState has no case for this state; only BackBtnCheck reads it.
        /// </summary>
        WAIT_RESTART,
    }

    public BallControl ballCtrl;
    public CameraControl camCtrl;
    public ObjectControl objCtrl;
    public IngameUIManager uiManager;

    [Header("카메라와 공의 기본 이동 속도")]
    public float baseSpeed;

    [Header("결승선 통과 후 다음 스테이지로 넘어가는 대기 시간.")]
    public float finishWaitTime = 1.7f;

    [Space(10f)]
    public int curStage = 0;

    /// <summary>
    /// Set by GameOver(bool); it picks the GAMEOVER branch and decides whether RestartAction counts
    /// a loss.
    /// </summary>
    private bool gameWin;
    private int winCount;
    private int loseCount;

    /// <summary>
    /// Ball z at death; ContinueAction places the best marker there.
    /// </summary>
    private float bestDist;
    /// <summary>
    /// These three spacings are measured once from the scene layout and reused by ContinueAction to
    /// rebuild the same layout around a new start line.
    /// </summary>
    private float bestToStart;
    private float startToBall;
    private float ballToCam;

    /// <summary>
    /// Counts continues in the current stage; only LOAD_MAP resets it, and the clear event reports
    /// it.
    /// </summary>
    private int continueCount;

    private Ingame_State curState;

    private static Action<string> gh;

    public float xMaximum = 12f;

    /// <summary>
    /// Layer index compared with a collider's layer in BallControl.
    /// </summary>
    public int objectLayer = 10;

    public static IngameManager Instance
    {
        get { return instance; }
    }

    private void Awake() {
        instance = this;
        Application.targetFrameRate = 60;

        // Must be measured before any Init or state change moves these objects.
        bestToStart = objCtrl.best.position.z - objCtrl.start.position.z;
        startToBall = objCtrl.start.position.z - ballCtrl.transform.position.z;
        ballToCam = ballCtrl.transform.position.z - camCtrl.transform.position.z;


        curStage = curStage == 0 ? 1 : curStage;

        InitSystem();
    }

    private void InitSystem() {
        SoundManager.Instance.TurnVolume(DataManager.Instance.soundOn);
        SoundManager.Instance.PlayIngameBGM(0);
        // Loads the stage before uiManager.Init, because the UI's ReStart reads curStage.
        LoadStage();
        uiManager.Init();
        ballCtrl.Init();
        camCtrl.Init();
        objCtrl.Init();
        // LOAD_MAP is entered only after every controller has run Init.
        ChangeState(Ingame_State.LOAD_MAP);
    }

    private void LoadStage() {
        curStage = Util.LoadIntData(DataManager.Instance.KEY_LAST_STAGE);

        // Saved values below 1 are raised to 1.
        if (curStage < 1)
        {
            curStage = 1;
        }
    }

    private void FixedUpdate() {
        // BallUpdate runs in every state; the ball moves only after StartPlay and keeps drifting
        // after game over.
        ballCtrl.BallUpdate();
        if (curState == Ingame_State.PLAY) {
            // Progress and the ball position check run only in PLAY.
            uiManager.SetProgress(objCtrl.GetProgress(ballCtrl.transform.position.z));
            objCtrl.BallPositionCheck();
        }
        camCtrl.CameraUpdate();
    }

    /// <summary>
    /// Key presses are read once per frame here, as FixedUpdate may run zero or several times in a
    /// frame. Escape closes the no-ads popup first; only when no popup is open does it restart, and
    /// only from WAIT_RESTART.
    /// </summary>
    private void Update() {
        BackBtnCheck();
    }

    private void BackBtnCheck() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (uiManager.noadsPopup.activeSelf) {
                uiManager.SetActiveNoAdsPopup(false);
            }
            else {
                if (curState == Ingame_State.WAIT_RESTART) {
                    ChangeState(Ingame_State.RESTART);
                }
            }
        }
    }

    public void ChangeState(Ingame_State _next) {
        // The state is stored before the action runs, so a nested ChangeState, such as CONTINUE
        // moving to LOAD_CONTINUE_MAP, leaves the later state in curState.
        curState = _next;
        switch (_next) {
            case Ingame_State.LOAD_MAP:
                continueCount = 0;
                objCtrl.MakeObject();
                break;

            case Ingame_State.LOAD_CONTINUE_MAP:
                objCtrl.MakeObject(true);
                break;
            case Ingame_State.READY:
                ReadyAction();
                break;

            case Ingame_State.PLAY:
                PlayAction();
                break;

            case Ingame_State.GAMEOVER:
                GameOverAction();
                break;

            case Ingame_State.RESTART:
                RestartAction();
                break;
            case Ingame_State.CONTINUE:
                ContinueAction();
                break;
        }
    }

    private void ContinueAction() {
        StartCoroutine(uiManager.FadeWhite(0.2f));

        objCtrl.RemoveObject();
        continueCount++;


        // Undoes the 0.7 slow motion set on death.
        Time.timeScale = 1.0f;

        // The markers move first. The ball is then placed startToBall behind the start line as it
        // now stands, and the camera ballToCam behind the ball. With the start line at 200 and
        // startToBall at 5, the ball goes to 195.
        objCtrl.SetBestPos(bestDist);
        objCtrl.SetStartLinePos(bestToStart);
        ballCtrl.ContinueBall(objCtrl.start.position.z - startToBall);
        camCtrl.ContinueCamera(ballCtrl.transform.position.z - ballToCam);

        objCtrl.SetGuidePos(ballCtrl.transform.position.z);

        uiManager.ReStart();
        uiManager.SetProgress(objCtrl.GetProgress(ballCtrl.transform.position.z));
        TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "ContinueReady", curStage.ToString(), string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
        // Loads through LOAD_CONTINUE_MAP, which skips the continueCount reset done by LOAD_MAP.
        ChangeState(Ingame_State.LOAD_CONTINUE_MAP);
    }

    private void RestartAction() {
        StartCoroutine(uiManager.FadeWhite(0.2f));

        objCtrl.RemoveObject();

        // Only losses are counted here; WinNextStage counts wins before it requests RESTART.
        if (!gameWin)
        {
            CheckLoseCount(); //진 경우 lose카운트 체크
        }

        Time.timeScale = 1.0f;
        camCtrl.ResetCamera();
        ballCtrl.ResetBall();
        objCtrl.SetGuidePos(ballCtrl.transform.position.z);
        uiManager.ReStart();

        // The map is rebuilt for curStage, which a win has already advanced.
        ChangeState(Ingame_State.LOAD_MAP);
    }

    private void ReadyAction() {
        uiManager.ShowReadyUI();
        TrackController.Instance.TrackEvent(TrackController.CATEGORY.FUNNEL, string.Format("Stage{0:000}Ready", curStage), string.Empty, string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
        TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "StageAnyReady", curStage.ToString(), string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
    }

    private void PlayAction() {
        TrackController.Instance.TrackEvent(TrackController.CATEGORY.FUNNEL, string.Format("Stage{0:000}Start", curStage), string.Empty, string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
        TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "StageAnyStart", curStage.ToString(), string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
        TapjoyEvent.TrackCohort(0, curStage);
        ballCtrl.StartPlay();
        camCtrl.StartPlay();
    }

    private void GameOverAction() {
        ballCtrl.GameOver();
        if (!gameWin) {
            TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "Die", curStage.ToString(), string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
            // Slow motion for the death effect; restart or continue resets it to 1.
            Time.timeScale = 0.7f;
            bestDist = ballCtrl.transform.position.z;
            camCtrl.GameOver();
            objCtrl.ActiveAllForwardBlock();
            StartCoroutine(DieAnimation());
        }
        else {
            TrackController.Instance.TrackEvent(TrackController.CATEGORY.FUNNEL, string.Format("Stage{0:000}Clear", curStage), string.Empty, string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
            TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "StageAnyClear", curStage.ToString(), continueCount.ToString(), string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);
            PlacementCheck();
            // Capped at 999, so stage 999 replays itself.
            curStage = Mathf.Clamp(curStage + 1, 1, 999);
            // Saved so the next session's LoadStage resumes at the new stage.
            Util.SaveIntData(DataManager.Instance.KEY_LAST_STAGE, curStage);

            StartCoroutine(WinNextStage());
        }
    }

    /// <summary>
    /// Plays a white flash, waits 0.1 s, then runs the position and rotation shakes together but
    /// waits only for the rotation shake. At a timeScale of 0.7, these scaled waits last longer in
    /// real time.
    /// </summary>
    private IEnumerator DieAnimation() {
        StartCoroutine(uiManager.FadeWhite(0.2f));
        yield return new WaitForSeconds(0.1f);
        StartCoroutine(camCtrl.CameraPosShake(1.0f, 0.15f));
        yield return StartCoroutine(camCtrl.CameraShake(0.5f, 0.1f));
        yield return new WaitForSeconds(0.1f);
        uiManager.BlindOn();
    }


    public COLOR_TYPE GetCollisionColor(int _id) {
        return objCtrl.GetBlockColor(_id);
    }

    /// <summary>
    /// Waits finishWaitTime scaled seconds after a clear, then counts the win and restarts into the
    /// already-advanced stage.
    /// </summary>
    private IEnumerator WinNextStage() {
        yield return new WaitForSeconds(finishWaitTime);
        CheckWinCount();
        ChangeState(Ingame_State.RESTART);
    }

    public void GameOver(bool _win) {
        gameWin = _win;
        ChangeState(Ingame_State.GAMEOVER);
    }

    public void RestartBtnAction() {
        SoundManager.Instance.PlayFXSound(0);
        ChangeState(Ingame_State.RESTART);
    }

    public void ContinueGame() {
        ChangeState(Ingame_State.CONTINUE);
    }

    public int GetContinueCount() {
        return continueCount;
    }


    private void PlacementCheck() {
        // Stages 5, 10, 15 and 20 use the stage-specific placement pair, and all others the
        // generic one; curStage is still the cleared stage here.
        if (curStage % 5 == 0 && curStage <= 20)
        {
            TapjoyEvent.PlacementCall(new[] { "ClearAny", string.Format("Clear{0:000}", curStage) }, true);
        }
        else
        {
            TrackController.Instance.PlacementCall("ClearAny", true);
        }

        TrackController.Instance.PlacementCall("AppLaunch", true);
    }

    private void CheckWinCount()
    {
        winCount = Util.LoadIntData(DataManager.Instance.KEY_WIN_COUNT);
        // A stored 1 becomes 2, which shows an ad and saves 0; a stored 0 becomes 1 and is saved.
        if (++winCount == 2)
        {
            CallADX();
            Util.SaveIntData(DataManager.Instance.KEY_WIN_COUNT, 0);
        }
        else
        {
            Util.SaveIntData(DataManager.Instance.KEY_WIN_COUNT, winCount);
        }
    }

    private void CheckLoseCount() {
        loseCount = Util.LoadIntData(DataManager.Instance.KEY_LOSE_COUNT);
        if (++loseCount == 2) {
            CallADX();
            Util.SaveIntData(DataManager.Instance.KEY_LOSE_COUNT, 0);
        }
        else {
            Util.SaveIntData(DataManager.Instance.KEY_LOSE_COUNT, loseCount);
        }
    }


    private void CallADX() {
        Util.DebugLog("Interstitial ADs Call");
        // A bought no-ads flag suppresses the interstitial entirely.
        if (DataManager.Instance.noAdsActivate)
        {
            Util.DebugLog("Noads Activate. Interstitial ads not showing");
            return;
        }

        // If showing fails, a load is requested so a later call can succeed.
        if (!ADxEvent.Instance.ShowInterstitial(AdShowCallback)) {
            Util.DebugLog("Interstital ads failed..");
            ADxEvent.Instance.LoadInterstitial();
        }
    }

    private void AdShowCallback(string result) {
        Util.DebugLog("Interstitial Ad callback: " + result);
    }

    public void ADContinueBtnAction() {
        SoundManager.Instance.PlayFXSound(0);

        TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "DieAdClick", curStage.ToString(),
            string.Empty, string.Empty, 0L, string.Empty, 0L, string.Empty, 0L);

        Util.DebugLog("Game Over Resurrection Ad click !");

        // The continue happens only inside the callback, and only after the ad reports its result.
        if (!ADxEvent.Instance.ShowRewaredVideo(GetRewardResurrection)) {
            Util.DebugLog("Game Over Resurrection Ad Failed..");
            ADxEvent.Instance.LoadRewarededVideo();
        }
    }

    private void GetRewardResurrection(string str) {
        // A null or empty result counts as a reward and continues the game; any other string
        // leaves the state unchanged.
        if (string.IsNullOrEmpty(str)) {
            Util.DebugLog("Game Over Resurrection Ad watched !!");
            ChangeState(Ingame_State.CONTINUE);
        }
        else {
            Util.DebugLog("Game Over Resurrection Ad failed..");
        }
    }

    public void TestButton() {
        // Any error text from the achievements UI is written to the scene object named startGuide.
        MultiPlatformSocial.Instance.ShowAchievementUI((err) =>
        {
            GameObject.Find("startGuide").GetComponent<TextMesh>().text = err;
        });

    }

    #region testCode
    public void LoadPrevStage() {
        // Stage 1 is the floor.
        if (curStage <= 1) return;
        curStage -= 1;
        ChangeState(Ingame_State.RESTART);
    }

    public void LoadNextStage() {
        curStage = Mathf.Clamp(curStage + 1, 1, 999);
        ChangeState(Ingame_State.RESTART);
    }

    #endregion

}
