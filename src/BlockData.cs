/*
 * Moves one placed block by script until something knocks it loose. Init makes its Rigidbody
 * kinematic and picks a looping coroutine from the action type, which then moves the block every
 * frame. The chosen IEnumerator is kept in a field so that OnEnable can start it again and a
 * collision can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockData : MonoBehaviour
{
    private Collider[] colliders;
    private IEnumerator action;
    private int actionValue;
    private Rigidbody rig;

    public void Init(FieldTile.ACTION_TYPE _action, int _avalue) {
        
        rig = GetComponent<Rigidbody>();
        rig.isKinematic = true;

        actionValue = _avalue;
        // MOVE_ONE_DIR, MOVE_ALL_DIR and ROTATE get a coroutine; any other action type leaves
        // action null, so the block stays still.
        if (_action == FieldTile.ACTION_TYPE.MOVE_ONE_DIR) action = MoveOneDir();
        else if (_action == FieldTile.ACTION_TYPE.MOVE_ALL_DIR) action = MoveAllDir();
        else if (_action == FieldTile.ACTION_TYPE.ROTATE) action = Rotate();
        
        // The coroutine starts only when no checked ancestor is switched off; otherwise OnEnable
        // starts it once the object becomes active.
        if (ActiveCheck() && action != null)
        StartCoroutine(action);
    }

    /// <summary>
    /// Walks upward starting from the parent's parent, so the direct parent's own activeSelf is not
    /// tested, and returns false at the first inactive ancestor.
    /// </summary>
    private bool ActiveCheck() {
        Transform tr = transform.parent;
        do {
            tr = tr.parent;
            if(null != tr && tr.gameObject.activeSelf == false) {
                return false;
            }
        } while(tr != null);
        return true;
    }

    /// <summary>
    /// action is null until Init runs, so an enable that comes before Init starts nothing.
    /// </summary>
    private void OnEnable()
    {
        if(action != null)
        StartCoroutine(action);
    }

	private void OnCollisionEnter(Collision collision)
	{
        // Touching anything that is not on layer 9 and not named ground hands the block to physics
        // and ends its scripted motion.
        if (!collision.gameObject.layer.Equals(9) && !collision.gameObject.name.Equals("ground")) {
            rig.isKinematic = false;
            if(action != null)
            StopCoroutine(action);
            enabled = false;
        }
	}

	private IEnumerator MoveOneDir()
    {
        int dir = (actionValue > 0) ? 1 : -1;
        float speed = IngameManager.Instance.objCtrl.blockSpeed;

        // Example with xMaximum 12: actionValue 2 sweeps between the current x and 6 (capped at 9)
        // and starts rightward, while actionValue -2 sweeps between -6 and the current x and
        // starts leftward.
        float right = (actionValue > 0) ? (actionValue * 3f) : rig.transform.position.x;
        if (right >= IngameManager.Instance.xMaximum - 3f)
            right = IngameManager.Instance.xMaximum - 3f;

        float left = (actionValue > 0) ? rig.transform.position.x : (actionValue * 3f);
        if (left <= -(IngameManager.Instance.xMaximum - 3f))
            left = -(IngameManager.Instance.xMaximum - 3f);

        while (true)
        {
            rig.transform.Translate(dir * speed * Time.deltaTime, 0f, 0f);

            if ((dir > 0 && rig.transform.position.x >= right) || (dir < 0 && rig.transform.position.x <= left))
                dir *= -1;

            yield return null;
        }
    }

    private IEnumerator MoveAllDir()
    {
        int dir = 1;
        float speed = IngameManager.Instance.objCtrl.blockSpeed;

        // Sweeps actionValue * 3 units to either side of the starting x, kept within ±xMaximum; x
        // 3, actionValue 2 and xMaximum 6 give left -3 and right 9, which is clamped to 6.
        float right = rig.transform.position.x + (actionValue * 3f);
        if (right >= IngameManager.Instance.xMaximum)
            right = IngameManager.Instance.xMaximum;

        float left = rig.transform.position.x - (actionValue * 3f);
        if (left <= -IngameManager.Instance.xMaximum)
            left = -IngameManager.Instance.xMaximum;

        while (true)
        {
            rig.transform.Translate(dir * speed * Time.deltaTime, 0f, 0f);

            if ((dir > 0 && rig.transform.position.x >= right) || (dir < 0 && rig.transform.position.x <= left))
                dir *= -1;

            yield return null;
        }
    }

    private IEnumerator Rotate() {
        Vector3 axis = Vector3.up;
        while(true) {
            // Turns about the Y axis at actionValue degrees per second; a negative value turns the
            // other way.
            rig.transform.Rotate(axis * Time.deltaTime * actionValue);
            yield return null;
        }
    }
}
