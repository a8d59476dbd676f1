/*
 * Builds a map editor from code and drives it by typed lines. An inactive "prefabs" holder keeps a
 * base FieldTile and the placeholder block prefabs as templates, and an active FieldMaker at the
 * scene root is given that tile, the block materials and a 7 by 30 size. Execute splits each line
 * into words, runs "new", "name", "export", "import" and "clear" on the FieldMaker, and runs the
 * tile commands on the FieldTile at a row and column of the maker's children. A trailing "second"
 * sends a tile command to the tile's second block instead of its first. A bad word prints the
 * usage, and any other error prints its message before the usage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map editor, in the place of Unity's inspector: a FieldMaker of 7 tiles by 30 lines (the game's
/// stage-part size) whose base tile holds the placeholder block prefabs, driven by typed commands.
/// </summary>
public class EditorHost
{
    private const string Usage = "usage: new | tile ROW COL TYPE [second] | color ROW COL COLOR [second] | rotate ROW COL [second] | action ROW COL ACTION VALUE [second] | name STAGE | export | import FILE | clear | show";

    public FieldMaker maker;

    public EditorHost()
    {
        // The holder is made inactive before anything goes under it, so the base tile and the
        // prefabs are only templates and their behaviours are never woken.
        GameObject holder = GameHost.Make("prefabs", null);
        holder.SetActive(false);
        FieldTile baseTile = GameHost.Make("tile", holder.transform).AddComponent<FieldTile>();
        baseTile.TileSets = BlockPrefabs.Make(holder.transform, out Material[] materials);
        // The maker's object is active, so AddComponent sends Awake and OnEnable at once, before
        // BaseTile, MaterialSets, Width and Height are set below.
        maker = GameHost.Make("FieldMaker", null).AddComponent<FieldMaker>();
        maker.BaseTile = baseTile;
        maker.MaterialSets = materials;
        maker.Width = 7;
        maker.Height = 30;
    }

    public FieldTile Tile(int _row, int _col)
    {
        // Reads the maker's child at _row as a line whose children are tiles, so it only finds a
        // tile once the maker holds that hierarchy.
        return maker.transform.GetChild(_row).GetChild(_col).GetComponent<FieldTile>();
    }

    public void Execute(string _line)
    {
        string[] words = _line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // first is false only when the last word is exactly "second", so "rotate 0 4 second" turns
        // the second block of the tile at row 0, column 4. The check runs before the try, so the
        // line must hold at least one word.
        bool first = words[words.Length - 1] != "second";
        try
        {
            switch (words[0])
            {
                case "new":
                    maker.CreateBaseMap();
                    break;
                case "tile":
                    // A missing type word throws IndexOutOfRangeException, which the catch below
                    // reports with its message and the usage.
                    Cell(words).ChangeTile(Parse<FieldTile.TYPE>(words[3]), first);
                    break;
                case "color":
                    Cell(words).ChangeColor(first, Parse<FieldTile.COLOR_TYPE>(words[3]));
                    break;
                case "rotate":
                    Cell(words).RotateBlock(first);
                    break;
                case "action":
                    FieldTile tile = Cell(words);
                    // The action type is set before the value is parsed, so a value word that is
                    // not a number leaves the new type in place and prints only the usage.
                    tile.SetActionType(Parse<FieldTile.ACTION_TYPE>(words[3]), first);
                    tile.SetActionValue(int.Parse(words[4]), first);
                    break;
                case "name":
                    maker.StageName = words[1];
                    break;
                case "export":
                    maker.ExportMap();
                    Console.WriteLine("exported " + Application.dataPath + "/Resources/MapData/" + maker.StageName + ".txt");
                    break;
                case "import":
                    maker.ImportMap(words[1]);
                    break;
                case "clear":
                    maker.RemoveMap();
                    break;
                case "show":
                    Show();
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e)
        {
            // FormatException, from an unknown command, a bad number or a bad enum word, gives the
            // usage alone. Every other exception also prints its message.
            Console.WriteLine(e is FormatException ? Usage : e.Message + "\n" + Usage);
        }
    }

    private FieldTile Cell(string[] _words)
    {
        return Tile(int.Parse(_words[1]), int.Parse(_words[2]));
    }

    private static T Parse<T>(string _word) where T : struct, Enum
    {
        // Parsing ignores case. IsDefined rejects number words such as "99", which TryParse turns
        // into values the enum does not name.
        if (!Enum.TryParse(_word, true, out T value) || !Enum.IsDefined(value)) throw new FormatException();
        return value;
    }

    /// <summary>
    /// One line per tile that holds a block: both blocks' settings, then each block object's height.
    /// </summary>
    private void Show()
    {
        for (int row = 0; row < maker.transform.childCount; row++)
        {
            for (int col = 0; col < maker.transform.GetChild(row).childCount; col++)
            {
                FieldTile t = Tile(row, col);
                // Tiles whose first block is NONE are skipped, so empty tiles print nothing.
                if (t.FirstBlockType == FieldTile.TYPE.NONE) continue;
                List<string> blocks = new List<string>();
                for (int i = 0; i < t.transform.childCount; i++)
                {
                    blocks.Add(string.Format("{0} at y {1:F1}", t.transform.GetChild(i).name, t.transform.GetChild(i).localPosition.y));
                }
                Console.WriteLine("{0} {1}: {2} {3} {4} {5} {6} / second {7} {8} {9} {10} {11} | {12}", row, col,
                    t.FirstBlockType, t.ColorOne, t.FirstRotateAngle, t.FirstActionType, t.FirstActionValue,
                    t.SecondBlockType, t.ColorTwo, t.SecondRotateAngle, t.SecondActionType, t.SecondActionValue, string.Join(", ", blocks));
            }
        }
    }
}
