/*
 * Sets an Image's fill fraction and labels the current stage and the next one; for example, stage
 * 4 shows 4 and 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {

    public Image barImg;
    public Text currentStage;
    public Text nextStage;

    public void SetFill(float _f)
    {
        barImg.fillAmount = _f;
    }

    public void SetStage(int _stage)
    {
        currentStage.text = _stage.ToString();
        nextStage.text = (_stage + 1).ToString();
    }	
}
