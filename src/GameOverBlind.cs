/*
 * Shows the game-over panel and runs two coroutines in parallel. FadeIn shows the current stage,
 * resets the counter to 10, starts polling for a rewarded video and fades the CanvasGroup in. When
 * the fade finishes, the state becomes WAIT_RESTART and a one-per-second countdown starts. When
 * the countdown reaches zero, the state becomes RESTART. The continue button stays disabled until
 * the ad poll sees a loaded video.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class GameOverBlind : MonoBehaviour
{
    private CanvasGroup cg;

    public Text stageText;
    public Text countText;
    public float blindFadeTime;

    private int countDownNum;

    public Button continueBtn;
    public Image continueBack;
    public Sprite enableBackSpr;
    public Sprite disableBackSpr;

    private void Awake()
    {
        cg = GetComponent<CanvasGroup>();
    }

    public void FadeIn()
    {
        gameObject.SetActive(true);

        stageText.text = string.Format("STAGE {0}", IngameManager.Instance.curStage);
        countDownNum = 10;
        countText.text = countDownNum.ToString();

        // This is started by name so that OnDisable's StopCoroutine("AdxCheck") can stop it; a
        // name-based stop does not reach coroutines started from an IEnumerator.
        StartCoroutine("AdxCheck");

        StartCoroutine(BlindFadeIn());
    }

    private IEnumerator AdxCheck()
    {
        continueBtn.interactable = false;
        continueBack.sprite = disableBackSpr;

        // This polls every 0.2 s with no time limit and only ends when a rewarded video is loaded
        // or the object is disabled.
        while (true)
        {
            if (Pritavel.ADxEvent.ADxEvent.Instance.IsLoadedRewaredVideo())
            {
                break;
            }
            yield return new WaitForSeconds(0.2f);
        }

        continueBtn.interactable = true;
        continueBack.sprite = enableBackSpr;

        TrackController.Instance.TrackEvent(TrackController.CATEGORY.GAMEPLAY, "DieAdAvailable", IngameManager.Instance.curStage.ToString(), string.Empty, string.Empty, 0, string.Empty, 0, string.Empty, 0);
    }

    private void OnDisable()
    {
        StopCoroutine("AdxCheck");
    }

    private IEnumerator CountDown()
    {
        // Each pass waits one second before decrementing, so starting from 10 the RESTART change
        // comes after about ten seconds.
        while (countDownNum > 0)
        {
            yield return new WaitForSeconds(1);
            countDownNum--;
            countText.text = countDownNum.ToString();
        }

        IngameManager.Instance.ChangeState(IngameManager.Ingame_State.RESTART);
    }

    private IEnumerator BlindFadeIn()
    {
        cg.alpha = 0;
        // t advances by deltaTime/blindFadeTime per frame. For example, a 0.5 s fade at 60 fps
        // adds about 0.033 per frame, taking roughly 30 frames. The loop can end before t reaches
        // exactly 1, so alpha is forced to 1 afterwards.
        for (float t = 0; t <= 1; t += Time.deltaTime / blindFadeTime)
        {
            cg.alpha = Mathf.Clamp01(t);
            yield return null;
        }
        cg.alpha = 1;

        IngameManager.Instance.ChangeState(IngameManager.Ingame_State.WAIT_RESTART);

        StartCoroutine(CountDown());
    }
}
