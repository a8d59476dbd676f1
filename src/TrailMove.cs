using UnityEngine;

public class TrailMove : MonoBehaviour {

    Transform tr;

    Vector3 move;

    // Use this for initialization
    void Start () {
        tr = GetComponent<Transform>();

        move = Vector3.right;
    }
	
	// Update is called once per frame
	void Update () {
        // Swings back and forth along local x at 1.2 units per second, reversing past ±0.1.
        tr.Translate(move * Time.deltaTime * 1.2f);

        if ((tr.localPosition.x > 0.1f && move.x == 1) || (tr.localPosition.x < -0.1f && move.x == -1))
        {
            move.x *= -1;
        }
	}
}
