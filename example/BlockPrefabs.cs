using System;
using UnityEngine;

/// <summary>
/// Placeholder block prefabs, one per FieldTile.TYPE in its order: a root with BlockCheck and one
/// kinematic piece (Renderer, Rigidbody, collider) on the object layer. Materials are named by type
/// and colour letter (W, R, O, Y, G), as MaterialSort expects.
/// </summary>
public static class BlockPrefabs
{
    public const int ObjectLayer = 10;

    /// <summary>
    /// Builds the prefabs under _holder, which the caller keeps inactive so they never run.
    /// </summary>
    public static GameObject[] Make(Transform _holder, out Material[] _materials)
    {
        FieldTile.TYPE[] types = Array.FindAll(Enum.GetValues<FieldTile.TYPE>(), t => t != FieldTile.TYPE.NONE);
        GameObject[] prefabs = new GameObject[types.Length];
        _materials = new Material[types.Length * 5];
        for (int i = 0; i < types.Length; i++)
        {
            for (int c = 0; c < 5; c++)
            {
                _materials[i * 5 + c] = new Material { name = types[i] + "WROYG".Substring(c, 1) };
            }
            prefabs[i] = GameHost.Make(types[i].ToString(), _holder, Vector3.zero);
            prefabs[i].AddComponent<BlockCheck>();
            GameObject piece = GameHost.Make("piece", prefabs[i].transform, Vector3.zero);
            piece.layer = ObjectLayer;
            piece.AddComponent<Renderer>().sharedMaterial = _materials[i * 5];
            piece.AddComponent<Rigidbody>().isKinematic = true;
            BoxCollider box = piece.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 1f, 0f);
            box.size = new Vector3(2f, 2f, 2f);
        }
        return prefabs;
    }
}
