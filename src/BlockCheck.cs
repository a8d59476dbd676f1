/*
 * Removes its block once it drops below y -50 or sits more than 15 units behind the camera on z.
 */
using UnityEngine;

public class BlockCheck : MonoBehaviour
{
    private Transform camTr;
    private Transform tr;

	private void Start()
	{
        camTr = IngameManager.Instance.camCtrl.transform;
        tr = GetComponent<Transform>();
    }


	private void Update()
    {
        if (tr.position.y < -50 || tr.position.z < camTr.position.z - 15f)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}
