/*
 * Serializable snapshot of one FieldTile, holding the type, colour, rotation angle, action type
 * and action value of each of its two layers. FieldMaker writes one per tile in row-major order
 * and rebuilds the tiles from them in that same order.
 */
using UnityEngine;

[System.Serializable]
public struct FieldTileData 
{
    public FieldTile.TYPE FirstType;
    public FieldTile.TYPE SecondType;
    public FieldTile.COLOR_TYPE FirstColor;
    public FieldTile.COLOR_TYPE SecondColor;
    public float FirstRotate;
    public float SecondRotate;
    public FieldTile.ACTION_TYPE FirstAction;
    public FieldTile.ACTION_TYPE SecondAction;
    public int FirstAValue;
    public int SecondAValue;

    /// <summary>
    /// Arguments come as first/second pairs, in the same order as the fields.
    /// </summary>
    public FieldTileData(FieldTile.TYPE tOne, FieldTile.TYPE tTwo, FieldTile.COLOR_TYPE cOne, FieldTile.COLOR_TYPE cTwo, float rOne, float rTwo
        , FieldTile.ACTION_TYPE aOne, FieldTile.ACTION_TYPE aTwo, int avOne, int avTwo)
    {
        FirstType = tOne;
        SecondType = tTwo;
        FirstColor = cOne;
        SecondColor = cTwo;
        FirstRotate = rOne;
        SecondRotate = rTwo;
        FirstAction = aOne;
        SecondAction = aTwo;
        FirstAValue = avOne;
        SecondAValue = avTwo;
    }
}
