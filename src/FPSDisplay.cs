/*
 * Counts Update calls over each second of level time and shows the last count, plus one, in the
 * Text on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    public int fps;
    public int lastFPS;
    private float timeA;
    private Text display;

    void Start()
    {
        timeA = Time.timeSinceLevelLoad;
        display = GetComponent<Text>();
    }


    void Update()
    {
        if (Time.timeSinceLevelLoad - timeA <= 1)
            fps++;
        else
        {
            lastFPS = (fps + 1);
            timeA = Time.timeSinceLevelLoad;
            fps = 0;
        }
        display.text = string.Format("FPS : {0}", lastFPS);
    }

}
