/*
 * Deactivates and destroys every object that collides with this one.
 */
using UnityEngine;

public class BlockEraser : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
	{
        collision.gameObject.SetActive(false);
        Destroy(collision.gameObject);
    }

	
}
