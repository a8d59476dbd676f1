/*
 * Builds and stores a grid of FieldTile objects: Height row objects under this transform, each
 * holding Width tiles spaced ScaleFactor apart on x and z. A fresh grid gets empty white tiles. An
 * imported grid is rebuilt from a list of FieldTileData, and export writes the current tiles back
 * as such a list. Import and export use the same row-major order, so entry i * Width + j is the
 * tile in row i, column j. Each tile receives the same type-to-materials table, built from
 * BaseTile's prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

public class FieldMaker : MonoBehaviour
{
    public FieldTile BaseTile;

    public Material[] MaterialSets;

    public int Width = 12;
    public int Height = 200;
    public float ScaleFactor = 3f;
    public string StageName = "0";

    public void CreateBaseMap()
    {
        // Does nothing while any child exists, so an existing grid is never doubled; RemoveMap
        // clears it first.
        if (transform.childCount != 0) return;

        Dictionary<FieldTile.TYPE, Material[]> colorDic = SortMaterial();
        GameObject tileObject = null;
        GameObject lineObject = null;

        FieldTile currTile;
        for (int i = 0; i < Height; ++i)
        {
            lineObject = new GameObject();
            lineObject.transform.parent = transform;
            lineObject.name = i.ToString() + " line";
            for (int j = 0; j < Width; ++j)
            {
                tileObject = Instantiate(BaseTile.gameObject, lineObject.transform);
                tileObject.transform.localScale = Vector3.one;
                tileObject.name = j.ToString();
                // World position comes from the grid indices, e.g. column 2, row 3 with
                // ScaleFactor 3 gives (6, 0, 9).
                tileObject.transform.position = new Vector3(j * ScaleFactor, 0f, i * ScaleFactor);
                currTile = tileObject.GetComponent<FieldTile>();
                currTile.ChangeTile(FieldTile.TYPE.NONE, true);
                currTile.ChangeColor(true, FieldTile.COLOR_TYPE.WHITE);
                currTile.ChangeColor(false, FieldTile.COLOR_TYPE.NONE);
                currTile.SetMaterial(colorDic);
            }
        }
    }

    private Dictionary<FieldTile.TYPE, Material[]> SortMaterial()
    {
        Dictionary<FieldTile.TYPE, Material[]> dic = new Dictionary<FieldTile.TYPE, Material[]>();
        // TileSets entry i becomes dictionary key i + 1, because TYPE value 0 is NONE and has no
        // prefab.
        for (int i = 0; i < BaseTile.TileSets.Length; ++i)
        {
            // 공통적으로 사용되는 Name Tag
            string baseName = BaseTile.TileSets[i].transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.name;
            // Drops the last character of the prefab's first-child material name; this stem plus
            // R, W, O, Y or G gives the names searched for below.
            baseName = baseName.Substring(0, baseName.Length - 1);
            string redName = string.Format("{0}R", baseName);
            string whiteName = string.Format("{0}W", baseName);
            string orangeName = string.Format("{0}O", baseName);
            string yellowName = string.Format("{0}Y", baseName);
            string greenName = string.Format("{0}G", baseName);
            // Slots are white, red, orange, yellow and green in that order; a colour with no
            // matching material stays null.
            Material[] materials = new Material[5] { null, null, null, null, null };
            for (int j = 0; j < MaterialSets.Length; ++j)
            {
                if (MaterialSets[j].name.Equals(whiteName))
                    materials[0] = MaterialSets[j];
                else if (MaterialSets[j].name.Equals(redName))
                    materials[1] = MaterialSets[j];
                else if (MaterialSets[j].name.Equals(orangeName))
                    materials[2] = MaterialSets[j];
                else if (MaterialSets[j].name.Equals(yellowName))
                    materials[3] = MaterialSets[j];
                else if (MaterialSets[j].name.Equals(greenName))
                    materials[4] = MaterialSets[j];
            }
            dic.Add((FieldTile.TYPE)(i + 1), materials);
        }
        return dic;
    }

    public void RemoveMap()
    {
        // DestroyImmediate removes each child at once, so the loop runs from the last index down
        // to keep the remaining indices valid.
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }

    public void ImportMap(string path)
    {
        RemoveMap();
        string str = System.IO.Path.GetFileName(path);
        // The bare file name, with every ".txt" removed, becomes StageName and the key loaded from
        // MapData/.
        str = str.Replace(".txt", string.Empty);
        StageName = str;
        List<FieldTileData> dataList = Util.LoadBinaryDataList<FieldTileData>("MapData/", str);
        CreateSavedMap(dataList);
    }

    private void CreateSavedMap(List<FieldTileData> tiles)
    {
        GameObject tileObject = null;
        GameObject lineObject = null;
        int indexCount = 0;
        FieldTile currTile;
        Dictionary<FieldTile.TYPE, Material[]> colorDic = SortMaterial();
        // Needs at least Height * Width entries in tiles, read in the same row-major order that
        // ExportMap writes.
        for (int i = 0; i < Height; ++i)
        {
            lineObject = new GameObject();
            lineObject.transform.parent = transform;
            lineObject.name = i.ToString() + " line";
            for (int j = 0; j < Width; ++j)
            {
                tileObject = Instantiate(BaseTile.gameObject, lineObject.transform);
                tileObject.transform.localScale = Vector3.one;
                tileObject.name = j.ToString();
                tileObject.transform.position = new Vector3(j * ScaleFactor, 0f, i * ScaleFactor);
                currTile = tileObject.GetComponent<FieldTile>();
                // Materials must be set before ChangeTile, because building a block calls
                // ChangeColor, which looks them up in materialDic.
                currTile.SetMaterial(colorDic);
                currTile.ChangeTile(tiles[indexCount].FirstType, true);
                // The second block is placed after the first, so the downward sphere cast in
                // FieldTile can land on the first block.
                currTile.ChangeTile(tiles[indexCount].SecondType, false);
                currTile.ChangeColor(true, tiles[indexCount].FirstColor);
                currTile.ChangeColor(false, tiles[indexCount].SecondColor);
                // RotateBlock toggles between 0 and 90 degrees, so a nonzero saved angle is
                // applied as one toggle from the tile's current angle; it does nothing where that
                // layer has no block.
                if (tiles[indexCount].FirstRotate != 0f) currTile.RotateBlock(true);
                if (tiles[indexCount].SecondRotate != 0f) currTile.RotateBlock(false);
                // Action types and values are only stored on the tile here.
                currTile.SetActionType(tiles[indexCount].FirstAction, true);
                currTile.SetActionType(tiles[indexCount].SecondAction, false);
                currTile.SetActionValue(tiles[indexCount].FirstAValue, true);
                currTile.SetActionValue(tiles[indexCount].SecondAValue, false);
                ++indexCount;
            }
        }
    }

    public void ExportMap()
    {
        if (transform.childCount <= 0) return;

        List<FieldTileData> tiles = new List<FieldTileData>();

        Transform lineTr; FieldTile currTile;
        for (int i = 0; i < Height; ++i)
        {
            // Reads the first Height children as rows, in the same order that CreateSavedMap
            // consumes them.
            lineTr = transform.GetChild(i);
            for (int j = 0; j < lineTr.childCount; ++j)
            {
                currTile = lineTr.GetChild(j).GetComponent<FieldTile>();
                tiles.Add(new FieldTileData(currTile.FirstBlockType, currTile.SecondBlockType, currTile.ColorOne, currTile.ColorTwo, currTile.FirstRotateAngle, currTile.SecondRotateAngle, currTile.FirstActionType, currTile.SecondActionType, currTile.FirstActionValue, currTile.SecondActionValue));
            }
        }
        Util.SaveBinaryDataList<FieldTileData>(tiles, "/Resources/MapData/", StageName);
    }
}
