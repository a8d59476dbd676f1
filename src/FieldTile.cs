/*
 * Holds one grid cell's two stacked blocks, the first at the tile's origin and the second above
 * it, each with a type, colour, rotation, action type and action value. Changing a type destroys
 * that layer's spawned prefab, instantiates TileSets[type - 1] as a child and reapplies the stored
 * rotation and colour. The second block is placed at whatever height a downward sphere cast finds.
 * Colour picks a material from the table passed to SetMaterial, so that table must be set before
 * any block is built.
 */
using System.Collections.Generic;
using UnityEngine;

public class FieldTile : MonoBehaviour
{
    /// <summary>
    /// Value 0 is NONE; every other value v spawns TileSets[v - 1] and is the key of its materials
    /// in materialDic.
    /// </summary>
    public enum TYPE
    {
        NONE,
        box_l_01,
        box_m_01,
        box_m_02,
        box_m_04,
        box_m_05,
        box_s_01,
        box_s_02,
        box_s_03,
        box_s_04,
        box_xs_01,
        box_xs_02,
        box_xs_03,
        box_xs_04,
        cone_l_01,
        cone_m_01,
        cone_s_01,
        cone_xs_01,
        cylin_m_01,
        cylin_xl_01,
        Sphere_l_01,
        Sphere_m_01,
        Sphere_s_01,
        Sphere_xs_01,
        torus_l_01,
        torus_m_01,
    }

    /// <summary>
    /// ChangeColor picks material slot 0 for WHITE and slot 1 for every other value, NONE included.
    /// </summary>
    public enum COLOR_TYPE
    {
        NONE,
        WHITE,
        RED,
        BLUE,
        GREEN,
        YELLOW,
    }

    /// <summary>
    /// BlockData starts a coroutine only for MOVE_ONE_DIR, MOVE_ALL_DIR and ROTATE.
    /// </summary>
    public enum ACTION_TYPE
    {
        NONE,
        MOVE_ONE_DIR,
        MOVE_ALL_DIR,
        ROTATE,
        DROP
    }

    [HideInInspector]
    public TYPE FirstBlockType;
    [HideInInspector]
    public TYPE SecondBlockType;
    [HideInInspector]
    public COLOR_TYPE ColorOne = COLOR_TYPE.WHITE;
    [HideInInspector]
    public COLOR_TYPE ColorTwo = COLOR_TYPE.NONE;
    [HideInInspector]
    public ACTION_TYPE FirstActionType = ACTION_TYPE.NONE;
    [HideInInspector]
    public ACTION_TYPE SecondActionType = ACTION_TYPE.NONE;
    [HideInInspector]
    public int FirstActionValue = 2;
    [HideInInspector]
    public int SecondActionValue = 2;
    /// <summary>
    /// Decimal text of the enum value, e.g. box_m_01 gives "2".
    /// </summary>
    [HideInInspector]
    public string FirstBlockName = "0";
    [HideInInspector]
    public string SecondBlockName = "0";
    /// <summary>
    /// RotateBlock switches this between 0 and 90 degrees about Y.
    /// </summary>
    [HideInInspector]
    public float FirstRotateAngle;
    public float SecondRotateAngle;

    // 블록 오브젝트 프리팹 관리
    public GameObject[] TileSets;

    private GameObject currFirstTile;
    private GameObject currSecondTile;

    /// <summary>
    /// Keyed by block TYPE; FieldMaker's SortMaterial fills each entry with white, red, orange,
    /// yellow and green materials in that order.
    /// </summary>
    private Dictionary<FieldTile.TYPE, Material[]> materialDic;

    public void SetMaterial(Dictionary<FieldTile.TYPE, Material[]> _dictionary) {
    	materialDic = _dictionary;
    }

    public void ChangeTile(TYPE type, bool first)
    {
        if (first)
        {
            // Setting the same type again does nothing, so the block is not rebuilt.
            if (type == FirstBlockType) return;
            // A second block cannot stay without the first one it rests on.
            if (type == TYPE.NONE) ChangeTile(TYPE.NONE, false);
            FirstBlockType = type;
            FirstBlockName = ((int)FirstBlockType).ToString();
        }
        else
        {
            // An unchanged type or a missing first block leaves the second layer as it is.
            if (type == SecondBlockType) return;
            if (FirstBlockType == TYPE.NONE) return;
            SecondBlockType = type;
            SecondBlockName = ((int)SecondBlockType).ToString();
        }
        ChangeChildObj(first);
    }

    /// <summary>
    /// Toggles the layer's angle between 0 and 90 degrees; with no spawned block the stored angle
    /// stays unchanged.
    /// </summary>
    public void RotateBlock(bool first)
    {
        if (first)
        {
            if (currFirstTile == null) return;

            FirstRotateAngle = FirstRotateAngle == 0 ? 90f : 0f;
            currFirstTile.transform.localEulerAngles = new Vector3(0f, FirstRotateAngle, 0f);
        }
        else
        {
            if (currSecondTile == null) return;

            SecondRotateAngle = SecondRotateAngle == 0 ? 90f : 0f;
            currSecondTile.transform.localEulerAngles = new Vector3(0f, SecondRotateAngle, 0f);
        }
    }


    public void ChangeColor(bool firstColor, COLOR_TYPE col)
	{
        // The colour is recorded even when the layer has no block, so ChangeChildObj can apply it
        // once one is spawned.
        if (firstColor)
            ColorOne = col;
        else
            ColorTwo = col;
        Color color = Color.white;
		switch (col)
		{
			case COLOR_TYPE.BLUE:
				color = Color.blue;
				break;
			case COLOR_TYPE.RED:
				color = Color.red;
				break;
			case COLOR_TYPE.GREEN:
				color = Color.green;
				break;
			case COLOR_TYPE.YELLOW:
				color = Color.yellow;
				break;
			default:
				break;
		}
        if (firstColor && currFirstTile == null) return;
        if (!firstColor && currSecondTile == null) return;
        
		Renderer r = null;
		if (firstColor)
		{
			// A Renderer sits either on the prefab root or on each direct child; every such child
			// also needs a Rigidbody, which is made kinematic.
			r = currFirstTile.GetComponent<Renderer>();
			if (r == null)
			{
				for (int i = 0; i < currFirstTile.transform.childCount; ++i)
				{
					r = currFirstTile.transform.GetChild(i).GetComponent<Renderer>();
					currFirstTile.transform.GetChild(i).GetComponent<Rigidbody>().isKinematic = true;
					// For example, RED on box_m_01 uses materialDic[box_m_01][1], while WHITE uses
					// slot 0.
					r.material = materialDic[FirstBlockType][(col == COLOR_TYPE.WHITE) ? 0 : 1];
				}
			}
			else
			{
				r.material = materialDic[FirstBlockType][(col == COLOR_TYPE.WHITE) ? 0 : 1];
                r.GetComponent<Rigidbody>().isKinematic = true;
			}
		}
		else
		{
			r = currSecondTile.GetComponent<Renderer>();
			if (r == null)
			{
				for (int i = 0; i < currSecondTile.transform.childCount; ++i)
				{
					r = currSecondTile.transform.GetChild(i).GetComponent<Renderer>();
					currSecondTile.transform.GetChild(i).GetComponent<Rigidbody>().isKinematic = true;
					r.material = materialDic[SecondBlockType][(col == COLOR_TYPE.WHITE) ? 0 : 1];
				}
			}
			else
			{
				r.material = materialDic[SecondBlockType][(col == COLOR_TYPE.WHITE) ? 0 : 1];
				r.GetComponent<Rigidbody>().isKinematic = true;
			}
		}
	}

	private void ChangeChildObj(bool first)
    {
        if (first)
        {
            if (currFirstTile != null)
            {
                // DestroyImmediate removes the old block at once, before its replacement is
                // spawned.
                DestroyImmediate(currFirstTile);
            }
            if (FirstBlockType == TYPE.NONE) return;
            // TYPE value minus one indexes TileSets, so box_l_01 (1) spawns TileSets[0].
            currFirstTile = Instantiate(TileSets[(int)FirstBlockType - 1], transform);
            currFirstTile.name = TileSets[(int)FirstBlockType - 1].name;
            currFirstTile.transform.localPosition = Vector3.zero;
            currFirstTile.transform.localEulerAngles = new Vector3(0f, FirstRotateAngle, 0f);
            ChangeColor(true, ColorOne);
        }
        else
        {
            if (currSecondTile != null)
            {
                DestroyImmediate(currSecondTile);
            }
            if (SecondBlockType == TYPE.NONE) return;
            currSecondTile = Instantiate(TileSets[(int)SecondBlockType - 1], transform);
            currSecondTile.name = TileSets[(int)SecondBlockType - 1].name;
            // The new block is hidden during the sphere cast so it cannot hit itself.
            currSecondTile.SetActive(false);
            Ray ray = new Ray();
            // A sphere of radius 0.2 is cast straight down from y 100 over 150 units to find the
            // top surface at this tile's x and z; if nothing is hit, the block sits at height 2.
            ray.origin = new Vector3(transform.position.x, 100f, transform.position.z);
            ray.direction = Vector3.down;
            RaycastHit hit;
            float height = 2f;

            if (Physics.SphereCast(ray, 0.2f, out hit, 150f))
            {
                height = hit.point.y;
            }
    
            // hit.point.y is a world height, used here as a local offset from the tile.
            currSecondTile.transform.localPosition = new Vector3(0f, height, 0f);
            currSecondTile.transform.localEulerAngles = new Vector3(0f, SecondRotateAngle, 0f);
            currSecondTile.SetActive(true);
            ChangeColor(false, ColorTwo);
        }
    }

    /// <summary>
    /// Action settings are only stored; nothing in this class acts on them.
    /// </summary>
    public void SetActionType(ACTION_TYPE _aType, bool _first) {
        if (_first) {
            FirstActionType = _aType;
            return;
        }
        SecondActionType = _aType;
    }

    public void SetActionValue(int _value, bool _first) {
        if (_first) {
            FirstActionValue = _value;
            return;
        }
        SecondActionValue = _value;
    }

}
