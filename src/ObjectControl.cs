/*
 * Builds a stage as up to 60 rows of 7 tiles from two map parts loaded from Resources. Each row is
 * an empty object under objParent, and each tile becomes a block prefab under its row. Init must
 * run first: it creates the pick history, trigger array and lookup tables, places the milestones,
 * sorts materials by type, and counts the available stages. MakeObject creates the rows, records
 * the z of each row group's first row, and leaves later groups inactive. BallPositionCheck then
 * ends the game at the end marker and switches on further groups as the ball passes each trigger.
 * RemoveObject clears the built rows before the next MakeObject. Every block piece's instance id
 * is stored with its colour so GetBlockColor can answer lookups.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectControl : MonoBehaviour
{
    [Header("블럭 설치되는 오브젝트")]
    public Transform objParent;

    [Header("생성 될 블럭 풀")]
    public GameObject[] blockPrefabs;

    public Material[] blockMaterial;
    /// <summary>
    /// The key is the tile type (prefab index + 1). Each array holds five materials whose names end
    /// in W, R, O, Y and G, in that slot order.
    /// </summary>
    private Dictionary<FieldTile.TYPE, Material[]> blockMatDic;

    [Header("바닥에 깔리는 오브젝트들")]
    public Transform[] milestone;

    public Transform start;
    public Transform end;
    public Transform best;

    private Vector3 originStartPos;
    private float gameDistance;

    [Header("스와이프 투 스타트")]
    public Transform startGuide;

    private float guideToBall;

    [Header("진행 중 트리거에 의해 활성화 되는 라인 카운트 ")]
    public int activeLineCount = 2;
    [Header("트리거에 의해 활성화 되는 라인 사이즈")]
    public int lineGroupSize = 10;

    /// <summary>
    /// Holds the world z of the first row of each group of lineGroupSize rows; with 60 rows and
    /// groups of 10 there are 6 entries. lineTriggerCount is the index of the next entry to test.
    /// </summary>
    private float[] lineTrigger;
    private int lineTriggerCount;

    [Header("움직이는 블럭 이동속도")]
    public float blockSpeed = 5f;

    [Header("블럭들 기본 z위치")]
    public float parentPosZ = 10f;

    private int maxMapData;
    /// <summary>
    /// This is the number of material slots per block type. Slot 0 is the W material and slots 1–4
    /// are picked at random for non-white tiles.
    /// </summary>
    private int maxColor = 5;
    private List<FieldTileData> tiles;
    private Dictionary<int, COLOR_TYPE> blockColorDic;
    private List<GameObject> blockList;
    private BallControl ball;
    /// <summary>
    /// This is the spacing between rows along z and between columns along x.
    /// </summary>
    private float blockSpace = 3f;

    private int WIDTH = 7;
    private int HEIGHT = 60;

    /// <summary>
    /// Index 0 and 1 are the two map parts. PartIdDic counts how often each stage id has been
    /// picked. savePartList holds up to the three latest picks, which cannot be drawn again.
    /// </summary>
    private Dictionary<int, int>[] PartIdDic;
    private List<int>[] savePartList;
    [Header("한 스테이지가 중복될 수 있는 횟수")]
    public int overlapCount = 5;

    public void Init()
    {
        PartIdDic = new Dictionary<int, int>[2];
        savePartList = new List<int>[2];
        for (int i = 0; i < 2; i++)
        {
            PartIdDic[i] = new Dictionary<int, int>();
            savePartList[i] = new List<int>();
        }
        // This uses integer division: 60 / 10 gives 6 trigger slots.
        lineTrigger = new float[HEIGHT / lineGroupSize];
        lineTriggerCount = 0;

        blockMatDic = new Dictionary<FieldTile.TYPE, Material[]>();
        blockColorDic = new Dictionary<int, COLOR_TYPE>();
        blockList = new List<GameObject>();

        ball = IngameManager.Instance.ballCtrl;

        // MakeObject restores the start marker to this position after SetStartLinePos has moved
        // it, and GetProgress measures from it.
        originStartPos = start.position;

        // This stores the guide's z offset from the ball so SetGuidePos can keep the same gap
        // wherever the ball is placed.
        guideToBall = startGuide.position.z - ball.transform.position.z;

        // This must run before GetProgress is used, since it computes gameDistance from the start
        // and end markers as they stand now.
        SetMilestonePos();

        MaterialSort();

        maxMapData = MapDataCheck();
    }

    /// <summary>
    /// Probes st01_1, st01_2, st02_1, st02_2 and so on, stopping at the first missing resource. If
    /// st04_1 is the first missing one, i is 4 and 3 is returned. If st03_2 is missing, i is 3 and
    /// 2 is returned, so a stage counts only when both parts exist.
    /// </summary>
    private int MapDataCheck()
    {
        int i = 1;
        int j = 0;
        string path;
        object obj;
        do
        {
            if (j == 2)
            {
                i++;

            }
            // j alternates 1, 2, 1, 2. Because i is bumped whenever j was 2, each stage number is
            // tried with both part numbers.
            j = (j == 1) ? 2 : 1;
            path = string.Format("MapData/st{0:00}_{1}", i, j);
            obj = Resources.Load(path);
        }
        while (obj != null);

        return i - 1;
    }

    private void MaterialSort()
    {
        for (int i = 0; i < blockPrefabs.Length; i++)
        {
            // This takes the first child's material name and drops its last character. The
            // remaining stem gets each of the five suffixes appended.
            string name = blockPrefabs[i].transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.name;
            name = name.Substring(0, name.Length - 1);

            string r = string.Format("{0}R", name);
            string w = string.Format("{0}W", name);
            string o = string.Format("{0}O", name);
            string y = string.Format("{0}Y", name);
            string g = string.Format("{0}G", name);
            Material[] tmpMat = new Material[maxColor];
            // Slots with no matching material stay null.
            for (int j = 0; j < blockMaterial.Length; j++)
            {
                if (blockMaterial[j].name.Equals(w))
                {
                    tmpMat[0] = blockMaterial[j];
                }
                else if (blockMaterial[j].name.Equals(r))
                {
                    tmpMat[1] = blockMaterial[j];
                }
                else if (blockMaterial[j].name.Equals(o))
                {
                    tmpMat[2] = blockMaterial[j];
                }
                else if (blockMaterial[j].name.Equals(y))
                {
                    tmpMat[3] = blockMaterial[j];
                }
                else if (blockMaterial[j].name.Equals(g))
                {
                    tmpMat[4] = blockMaterial[j];
                }
            }

            // Prefab index 0 is stored as type 1, which matches MakeBlockObject picking prefab
            // (type - 1).
            blockMatDic.Add((FieldTile.TYPE)(i + 1), tmpMat);
        }
    }

    public COLOR_TYPE GetBlockColor(int _id)
    {
        // Any instance id that is not a registered block piece yields NONE.
        if (blockColorDic.ContainsKey(_id))
        {
            return blockColorDic[_id];
        }
        return COLOR_TYPE.NONE;
    }

    public void BallPositionCheck()
    {
        GameOverCheck();
        LineTriggerCheck();
    }

    private void GameOverCheck()
    {
        if (ball.transform.position.z >= end.position.z)
        {
            IngameManager.Instance.GameOver(true);
        }
    }
    private bool LineTriggerCheck()
    {
        if (lineTriggerCount >= lineTrigger.Length)
        {
            return false;
        }

        if (ball.transform.position.z >= lineTrigger[lineTriggerCount])
        {
            // A trigger for group n switches on group n + activeLineCount. With defaults, passing
            // trigger 0 (row 0) enables rows 20–29, and passing trigger 1 enables rows 30–39. Rows
            // 0–20 are already active from MakeObject.
            int firstLineNum = (lineTriggerCount + activeLineCount) * lineGroupSize;

            // When the target group lies beyond the built rows, the count is not advanced, so
            // later calls keep returning false.
            if (firstLineNum >= blockList.Count)
            {
                return false;
            }

            // A partly built final group is switched on as far as it goes.
            for (int i = firstLineNum; i < Mathf.Min(firstLineNum + lineGroupSize, blockList.Count); i++)
            {
                blockList[i].SetActive(true);
            }

            lineTriggerCount++;

            // This returns true only when a group was switched on, so MakeObject's continue loop
            // can repeat until the ball is short of the next trigger.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resets the pick history once every stage id has an entry and nothing remains drawable: if
    /// all ids hit overlapCount the counts and the recent list are cleared, otherwise the recent
    /// list is cleared to free the remaining ids.
    /// </summary>
    private void CleanMapData(int _part)
    {
        // Until every id has been picked at least once, the history is left alone.
        if (PartIdDic[_part].Count < maxMapData)
        {
            return;
        }

        int fullCount = 0;
        for (int i = 1; i <= maxMapData; i++)
        {
            // Each id from 1 to maxMapData has a key here, because Count has reached maxMapData
            // and GetRandomStage only adds ids in that range.
            if (PartIdDic[_part][i] < overlapCount)
            {
                if (!savePartList[_part].Contains(i))
                {
                    return;
                }
            }
            else
            {
                fullCount++;
            }
        }

        if (fullCount >= maxMapData)
        {
            PartIdDic[_part].Clear();
            savePartList[_part].Clear();
        }
        else
        {
            savePartList[_part].Clear();
        }
    }

    private int GetRandomStage(int _part)
    {
        int randomId = 1;
        while (true)
        {
            // The history is checked on every draw. When every id is either recent or used
            // overlapCount times, it is reset and the loop can still find a pick.
            CleanMapData(_part);

            // Random.Range with int bounds excludes the upper bound, so ids run from 1 to
            // maxMapData.
            randomId = Random.Range(1, maxMapData + 1);
            if (savePartList[_part].Contains(randomId))
            {
                continue;
            }

            if (PartIdDic[_part].ContainsKey(randomId))
            {
                // An id that has been used overlapCount times is skipped and another draw is made.
                if (PartIdDic[_part][randomId] < overlapCount)
                {
                    PartIdDic[_part][randomId]++;
                    break;
                }
            }
            else
            {
                PartIdDic[_part].Add(randomId, 1);
                break;
            }
        }

        // The recent list is capped at three; the oldest pick is dropped first.
        if (savePartList[_part].Count == 3)
        {
            savePartList[_part].RemoveAt(0);
        }
        savePartList[_part].Add(randomId);

        return randomId;
    }

    public void RemoveObject()
    {
        // A fresh, empty parent with the same name and placement replaces the old one.
        GameObject tmp = new GameObject(objParent.name);
        tmp.transform.parent = objParent.parent;
        // The old parent is deactivated so its blocks disappear at once, before the end-of-frame
        // Destroy takes effect.
        objParent.gameObject.SetActive(false);
        Destroy(objParent.gameObject);
        objParent = tmp.transform;

        objParent.localPosition = new Vector3(0, 0, parentPosZ);

        // tiles is kept, so MakeObject(true) can rebuild the same map after this reset.
        blockList.Clear();
        blockColorDic.Clear();
        lineTriggerCount = 0;
    }

    private List<FieldTileData> LoadTileData()
    {
        List<FieldTileData> mapData = new List<FieldTileData>();

        int stage = 0;
        for (int i = 0; i < 2; i++)
        {
            // A non-zero test stage forces that stage for the part instead of a random pick.
            if (i == 0 && DataManager.Instance.testStage_1 != 0)
            {
                stage = DataManager.Instance.testStage_1;
            }
            else if (i == 1 && DataManager.Instance.testStage_2 != 0)
            {
                stage = DataManager.Instance.testStage_2;
            }
            else
            {
                stage = GetRandomStage(i);
            }
            Util.DebugLog(string.Format("load map data begin : <color=red>st{0:00}_{1}</color>", stage, i + 1));

            // 420 tiles (WIDTH * HEIGHT) fill every row. If the first part already supplies that
            // many, the second part is not loaded.
            if (mapData.Count >= WIDTH * HEIGHT)
            {
                Util.DebugLog("map load stop : tile list over");
                break;
            }

            // The resource name is st{stage}_{part}; for example, stage 7 for part 0 gives st07_1.
            List<FieldTileData> tmpList = Util.LoadBinaryDataList<FieldTileData>("MapData/", string.Format("st{0:00}_{1}", stage, i + 1));

            mapData.AddRange(tmpList);
        }

        return mapData;
    }


    public void MakeObject(bool _continue = false)
    {
        if (!_continue)
        {
            // In continue mode, the tiles from the previous build are reused so the layout
            // repeats.
            tiles = LoadTileData();
        }

        GameObject tmp = null;
        int dataIndex = 0;

        for (int i = 0; i < HEIGHT; i++)
        {
            tmp = new GameObject(string.Format("{0} line", i));
            tmp.transform.parent = objParent;
            // Rows sit blockSpace apart along local z, so row 10 is at z 30.
            tmp.transform.localPosition = new Vector3(0, 0, i * blockSpace);
            blockList.Add(tmp);

            if (i % lineGroupSize == 0)
            {
                lineTrigger[i / lineGroupSize] = tmp.transform.position.z;
            }

            // With defaults, rows 0–20 start active and rows 21–59 stay hidden until
            // LineTriggerCheck or ActiveAllForwardBlock enables them.
            if (i > activeLineCount * lineGroupSize)
            {
                tmp.SetActive(false);
            }

            for (int x = 0; x < WIDTH; x++)
            {
                // An empty tile still uses up its slot, so later tiles keep their column.
                if (tiles[dataIndex].FirstType == FieldTile.TYPE.NONE)
                {
                    dataIndex++;
                    if (dataIndex >= tiles.Count)
                    {
                        // When the data runs out, setting i to HEIGHT ends the outer loop.
                        // blockList can then hold fewer than HEIGHT rows.
                        i = HEIGHT;
                        break;
                    }
                    continue;
                }

                if (_continue)
                {
                    //continue mode, not make block when first z position is behind character.
                    if (tmp.transform.position.z < start.position.z + blockSpace)
                    {
                        dataIndex++;
                        if (dataIndex >= tiles.Count)
                        {
                            i = HEIGHT;
                            break;
                        }
                        continue;
                    }
                }

                MakeBlockObject(tiles[dataIndex], tmp.transform, x, 0, true);
                if (tiles[dataIndex].SecondType != FieldTile.TYPE.NONE)
                {
                    // A tile with a second type gets a second block stacked on the first.
                    MakeBlockObject(tiles[dataIndex], tmp.transform, x, 0, false);
                }

                dataIndex++;
                if (dataIndex >= tiles.Count)
                {
                    i = HEIGHT;
                    break;
                }
            }
        }

        if (!_continue)
        {
            best.gameObject.SetActive(false);
            // A fresh build hides the best marker and puts the start line back to its original
            // position.
            start.position = originStartPos;
        }
        else
        {
            while (true)
            {
                // In continue mode, every group whose trigger the ball has already passed is
                // switched on here, one per call.
                if (!LineTriggerCheck())
                {
                    break;
                }
            }
        }

        IngameManager.Instance.ChangeState(IngameManager.Ingame_State.READY);
    }

    public void ActiveAllForwardBlock()
    {
        // This uses the same first row as the next LineTriggerCheck, then enables everything from
        // there to the last built row.
        int firstLineNum = (lineTriggerCount + activeLineCount) * lineGroupSize;

        for (int i = firstLineNum; i < blockList.Count; i++)
        {
            blockList[i].SetActive(true);
        }
    }

    private void MakeBlockObject(FieldTileData _tile, Transform _parent, int _x, int _y, bool _first)
    {
        // Columns are centred on x = 0. With WIDTH 7 and spacing 3, column 0 sits at -9, column 3
        // at 0, and column 6 at 9.
        Vector3 pos = new Vector3((_x - (int)(WIDTH * 0.5f)) * blockSpace, 0, 0);
        int idx = _first ? (int)_tile.FirstType - 1 : (int)_tile.SecondType - 1;
        GameObject tmpBlock = Instantiate(blockPrefabs[idx], _parent);
        tmpBlock.transform.localScale = Vector3.one;
        tmpBlock.transform.localEulerAngles = new Vector3(0, _first ? _tile.FirstRotate : _tile.SecondRotate, 0);

        if (_first)
        {
            tmpBlock.transform.localPosition = pos;
        }
        else
        {
            // The second block starts high and FixSecondPosition then settles it onto whatever
            // lies below.
            pos.y = 100;
            tmpBlock.transform.localPosition = pos;
            tmpBlock.transform.position = FixSecondPosition(tmpBlock.transform.position, tmpBlock.GetInstanceID());
        }

        // The object is named after its column index.
        tmpBlock.name = _x.ToString();

        int colorIdx = 0;
        if (_first)
        {
            // White tiles use slot 0. Other tiles get a random slot from 1 to 4, since maxColor is
            // the exclusive upper bound.
            colorIdx = (_tile.FirstColor == FieldTile.COLOR_TYPE.WHITE) ? 0 : Random.Range(1, maxColor);
        }
        else
        {
            colorIdx = (_tile.SecondColor == FieldTile.COLOR_TYPE.WHITE) ? 0 : Random.Range(1, maxColor);
        }

        SetBlockPiece(tmpBlock.transform, _first ? _tile.FirstType : _tile.SecondType, _first ? _tile.FirstColor : _tile.SecondColor, _first ? _tile.FirstAction : _tile.SecondAction, _first ? _tile.FirstAValue : _tile.SecondAValue, colorIdx);
    }

    private Vector3 FixSecondPosition(Vector3 _pos, int _id)
    {
        // A sphere of radius 0.5 is cast 100 units straight down from y 50, hitting only the
        // object layer. If nothing is hit, the position stays at y 50.
        _pos.y = 50f;

        int layerMask = 1 << IngameManager.Instance.objectLayer;
        RaycastHit hit;
        if (Physics.SphereCast(_pos, 0.5f, Vector3.down, out hit, 100, layerMask))
        {
            _pos.y = hit.point.y;
        }
        return _pos;
    }

    private void SetBlockPiece(Transform _tr, FieldTile.TYPE _type, FieldTile.COLOR_TYPE _color, FieldTile.ACTION_TYPE _action, int _avalue, int _colorIdx)
    {
        Transform tmp;
        for (int i = 0; i < _tr.childCount; i++)
        {
            tmp = _tr.GetChild(i);
            // Every child is registered by instance id with the tile's colour for GetBlockColor,
            // and gets the material from blockMatDic for its type and slot.
            blockColorDic.Add(tmp.gameObject.GetInstanceID(), _color);
            tmp.gameObject.GetComponent<Renderer>().material = blockMatDic[_type][_colorIdx];
            // Only actions other than NONE and DROP get a BlockData component.
            if (_action != FieldTile.ACTION_TYPE.NONE && _action != FieldTile.ACTION_TYPE.DROP)
            {
                BlockData data = tmp.gameObject.AddComponent<BlockData>();
                data.Init(_action, _avalue);
            }
        }
    }

    public float GetProgress(float _ballZ)
    {
        // This is measured from the start marker's Init position. For example, with start at 0 and
        // end at 200, a ball at 50 gives 0.25. The result is not clamped.
        _ballZ -= originStartPos.z;
        return _ballZ / gameDistance;
    }

    public void SetBestPos(float _bestZ)
    {
        best.gameObject.SetActive(true);
        Vector3 pos = best.position;
        pos.z = _bestZ;
        best.position = pos;
    }

    public void SetStartLinePos(float _bestToStart)
    {
        Vector3 pos = start.transform.position;
        // The start line is placed _bestToStart units behind the best marker, so SetBestPos must
        // have placed that marker first.
        pos.z = best.position.z - _bestToStart;
        start.transform.position = pos;
    }

    public void SetGuidePos(float _ballZ)
    {
        Vector3 pos = startGuide.transform.position;
        pos.z = _ballZ + guideToBall;
        startGuide.transform.position = pos;
    }

    private void SetMilestonePos()
    {
        gameDistance = end.position.z - start.position.z;

        Vector3 pos;
        for (int i = 0; i < milestone.Length; i++)
        {
            pos = milestone[i].position;
            // Milestone i sits at (i + 1) quarters of the distance. With start 0 and end 200, the
            // first four land at 50, 100, 150 and 200.
            pos.z = start.position.z + (gameDistance * 0.25f * (i + 1));
            milestone[i].position = pos;
        }
    }
}
