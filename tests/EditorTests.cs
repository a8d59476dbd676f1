/*
 * Drives the level editor through EditorHost text commands, the same way a user at its prompt
 * would. The tests then check the tile grid under editor.maker: each child of maker is a row, each
 * row's children are tiles, and each tile's children are its block pieces. One test builds and
 * clears the grid. One edits a single tile's two blocks and the rules that link them. One writes a
 * map to a temporary Resources/MapData folder and reads it back.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class EditorTests : Fresh
{
    private readonly EditorHost editor;

    public EditorTests()
    {
        editor = new EditorHost();
    }

    [Fact]
    public void NewBuildsTheGridOnceAndClearRemovesIt()
    {
        editor.Execute("new");
        // Running "new" a second time must not add rows, so the count below still reads 30 and not
        // 60.
        editor.Execute("new");
        Assert.Equal(30, editor.maker.transform.childCount);
        Assert.Equal(7, editor.maker.transform.GetChild(29).childCount);
        // The expected (18, 0, 87) matches a spacing of 3 per column and per row: 6 × 3 = 18 and
        // 29 × 3 = 87. The positions are compared as ToString text, so the one-decimal rounding
        // absorbs float error.
        Assert.Equal(new Vector3(18f, 0f, 87f).ToString(), editor.Tile(29, 6).transform.position.ToString());

        editor.Execute("clear");
        Assert.Equal(0, editor.maker.transform.childCount);
    }

    [Fact]
    public void EditingSetsBothBlocksAndTheSecondSitsOnTheFirst()
    {
        editor.Execute("new");
        // A second block given to a tile with no first block is not kept; the asserts on tile (0,
        // 1) show no type and no pieces.
        editor.Execute("tile 0 1 box_xs_01 second");
        editor.Execute("tile 0 3 box_s_01");
        editor.Execute("color 0 3 RED");
        editor.Execute("rotate 0 3");
        editor.Execute("action 0 3 MOVE_ALL_DIR 3");
        editor.Execute("tile 0 3 cone_xs_01 second");
        editor.Execute("color 0 3 BLUE second");
        // Asking to replace the first block with box_q_01 leaves box_s_01 in place. It prints the
        // usage text, which the log match below expects just ahead of the "show" output.
        editor.Execute("tile 0 3 box_q_01");
        editor.Execute("show");
        editor.Execute("tile 0 5 box_s_01");
        editor.Execute("rotate 0 5");
        // Replacing the first block keeps the tile's rotation: the new cone_l_01 piece is still
        // turned 90 degrees.
        editor.Execute("tile 0 5 cone_l_01");
        editor.Execute("tile 0 6 box_s_01");
        editor.Execute("tile 0 6 box_xs_01 second");
        // Clearing the first block also clears the second, so tile (0, 6) ends with no second type
        // and no pieces.
        editor.Execute("tile 0 6 NONE");

        FieldTile empty = editor.Tile(0, 1), tile = editor.Tile(0, 3);
        Assert.Equal(FieldTile.TYPE.NONE, empty.SecondBlockType);
        Assert.Equal(0, empty.transform.childCount);
        Assert.Equal((FieldTile.TYPE.box_s_01, FieldTile.COLOR_TYPE.RED, 90f), (tile.FirstBlockType, tile.ColorOne, tile.FirstRotateAngle));
        Assert.Equal((FieldTile.ACTION_TYPE.MOVE_ALL_DIR, 3), (tile.FirstActionType, tile.FirstActionValue));
        Assert.Equal((FieldTile.TYPE.cone_xs_01, FieldTile.COLOR_TYPE.BLUE), (tile.SecondBlockType, tile.ColorTwo));
        Transform first = tile.transform.GetChild(0), second = tile.transform.GetChild(1);
        // The second block sits 2 units above the first, which stays at local y 0.
        Assert.Equal(("box_s_01", 0f, "cone_xs_01", 2f), (first.name, first.localPosition.y, second.name, second.localPosition.y));
        // The first piece's material name is the block type followed by R, which shows the RED
        // colour took effect.
        Assert.Equal("box_s_01R", first.GetChild(0).GetComponent<Renderer>().material.name);
        Assert.Matches("^usage: .*\n0 3: box_s_01 RED 90 MOVE_ALL_DIR 3 / second cone_xs_01 BLUE ", log.ToString());
        Assert.Equal(90f, editor.Tile(0, 5).transform.GetChild(0).localEulerAngles.y);
        Assert.Equal((FieldTile.TYPE.NONE, 0), (editor.Tile(0, 6).SecondBlockType, editor.Tile(0, 6).transform.childCount));
    }

    [Fact]
    public void ExportThenImportGivesTheSameTiles()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "Resources", "MapData"));
        // Pointing dataPath at the empty temporary folder makes export write into it instead of
        // the project's stage data.
        Application.dataPath = folder;
        editor.Execute("new");
        editor.Execute("tile 4 2 torus_m_01");
        editor.Execute("color 4 2 GREEN");
        editor.Execute("tile 4 2 box_m_02 second");
        editor.Execute("rotate 4 2 second");
        editor.Execute("action 4 2 ROTATE 45 second");
        editor.Execute("name st09_1");
        editor.Execute("export");
        editor.Execute("clear");
        // Import rebuilds the whole grid from the file, which is why the row count is checked
        // again afterwards.
        editor.Execute("import " + Path.Combine(folder, "Resources", "MapData", "st09_1.txt"));

        FieldTile tile = editor.Tile(4, 2);
        Assert.Equal(30, editor.maker.transform.childCount);
        Assert.Equal((FieldTile.TYPE.torus_m_01, FieldTile.COLOR_TYPE.GREEN), (tile.FirstBlockType, tile.ColorOne));
        Assert.Equal((FieldTile.TYPE.box_m_02, 90f, FieldTile.ACTION_TYPE.ROTATE, 45), (tile.SecondBlockType, tile.SecondRotateAngle, tile.SecondActionType, tile.SecondActionValue));
        Assert.Equal(2f, tile.transform.GetChild(1).localPosition.y);
        Assert.Equal(FieldTile.TYPE.NONE, editor.Tile(4, 3).FirstBlockType);
        // The folder is removed only when every assert above passes.
        Directory.Delete(folder, true);
    }
}
