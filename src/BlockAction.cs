/*
 * Component that holds a private reference to a BlockData component.
 */
using UnityEngine;

public class BlockAction : MonoBehaviour
{
    private BlockData data;
}
