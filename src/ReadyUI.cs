/*
 * Runs the ready screen. Init caches the CanvasGroup and starts a looping hint animation.
 * ShowReady makes the screen visible at full alpha. FadeOut lowers alpha over fadeoutTime seconds
 * and then deactivates the object, which also stops the hint loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReadyUI : MonoBehaviour {

    public RectTransform help;

    private CanvasGroup canvasGroup;
    public float fadeoutTime = 0.5f;

    // Use this for initialization
    public void Init () {
        canvasGroup = GetComponent<CanvasGroup>();

        StartCoroutine(HelpMove());
    }

    private IEnumerator HelpMove()
    {
        float target = 150f;
        // Each leg lasts about one second, after which the target flips between 150 and -150.
        while (gameObject.activeSelf)
        {
            for (float t = 0; t < 1; t += Time.deltaTime)
            {
                Vector2 pos = help.anchoredPosition;
                // This lerps from the current position with a growing t, so each leg eases toward
                // the target and reaches it when t nears 1.
                pos.x = Mathf.Lerp(pos.x, target, t);
                help.anchoredPosition = pos;

                yield return null;
            }
            target *= -1;
        }
    }
	
    public void FadeOut()
    {
        StartCoroutine(ReadyFade(fadeoutTime));
    }

    public void ShowReady()
    {
        canvasGroup.alpha = 1;
        gameObject.SetActive(true);
    }

    private IEnumerator ReadyFade(float _time)
    {
        // Alpha falls from 1 by deltaTime/_time per frame and is forced to 0 at the end before the
        // object is hidden.
        for (float t = 0; t < 1; t += Time.deltaTime / _time)
        {
            canvasGroup.alpha = 1f - t;
            yield return null;
        }

        canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }
}
