/*
 * Drives the map editor only through input given to StandIn: the facts start a scene with just the
 * player, pin the camera, open the editor, then click, drag and type at screen points converted
 * from world coordinates. Helpers find a control by parsing StandIn.GuiLines, the text the last
 * drawn frame left for each window, so a Press or Type works only after a frame in which that
 * window drew. File dialogs are lambdas assigned to Framework before a button press, and map
 * copies go into fresh temporary folders. Describe turns floors, tiles and areas into strings, so
 * save and load round trips compare as lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelbeFen;
using MelbeFen.Map;
using MelbeFen.Map.Tool;
using UnityEngine;
using Xunit;

// The map editor as Root opens it (MapMgr.OnMapEditor), worked with the mouse and keys on FirstScene without its
// enemies. The camera is held still, so a world point shows where Framework says; file dialogs answer with the
// paths a test gives them.
public class MapEditorTests
{
    static MapEditor Open(float cameraY = 0)
    {
        GameScene.StartAlone();
        // With no target the camera stops following the player, so a world point keeps the same
        // screen position through the whole test.
        CameraSetting.Target = null;
        CameraSetting.SetPosition(new Vector3(0, cameraY, 0));
        MapMgr.instance.OnMapEditor();
        // These two frames let the editor's windows draw once, which Controls needs before any
        // Press can find a button.
        StandIn.Step(2);
        return MapEditor.instance;
    }

    // A fresh folder under data/Map/ with a copy of FirstScene and its sheet (as bg.png, and as t.png for painting).
    static string TempMap()
    {
        // A new GUID folder per call keeps runs apart, and the path ends in data/Map/Test so the
        // copy sits in a folder laid out like the repo's map folders.
        var dir = Path.Combine(Path.GetTempPath(), "MapEditorTests", Guid.NewGuid().ToString("N"), "data", "Map", "Test");
        Directory.CreateDirectory(dir);
        File.Copy(Path.Combine(Repo.Root, "data/Map/Entrance/FirstScene.xml"), Path.Combine(dir, "FirstScene.xml"));
        File.Copy(Path.Combine(Repo.Root, "data/Map/Entrance/bg.png"), Path.Combine(dir, "bg.png"));
        // t.png is a second copy of the same sheet, so loading it adds a sheet whose path differs
        // from bg.png's.
        File.Copy(Path.Combine(Repo.Root, "data/Map/Entrance/bg.png"), Path.Combine(dir, "t.png"));
        return dir;
    }

    // The editor over FirstScene's copy, loaded through the editor from its folder (so its sheet saves beside it).
    static string OpenCopy(float cameraY = 0)
    {
        Open(cameraY);
        var dir = TempMap();
        LoadFrom(Path.Combine(dir, "FirstScene.xml"));
        return dir;
    }

    static void LoadFrom(string path)
    {
        // The lambda ignores the filter and stays assigned after this call, so a later load dialog
        // in the same test returns this path too unless it is reassigned.
        Framework.OpenLoadFileDialog = filter => new List<string> { path };
        Press("マップエディタ", "button \"マップ読込\"");
        // One more frame so GuiLines reflects the loaded map before the next lookup.
        StandIn.Step();
    }

    static void SaveAs(string path)
    {
        Framework.OpenSaveFileDialog = filter => new List<string> { path };
        // Press's Click already steps past the release, and the tests read or load the file right
        // after this returns.
        Press("マップエディタ", "button \"マップ保存\"");
    }

    // The mouse comes over the point a frame before it is pressed, as a hand moves it.
    static void Click(float x, float y)
    {
        StandIn.SetMouse(x, y);
        StandIn.Step();
        // Press and release take separate frames, so the GUI sees a frame with the button down and
        // then one with it up.
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Step();
    }

    static Vector2 Screen(Vector2 world)
    {
        return Framework.ConvertToScreenPosFromWorldPos(world);
    }

    static void ClickAt(float x, float y, params KeyCode[] held)
    {
        // Keys go down before the mouse moves and come up only after the release, so they are held
        // through all three frames of the click.
        foreach (var key in held)
        {
            StandIn.SetKey(key, true);
        }
        var at = Screen(new Vector2(x, y));
        Click(at.x, at.y);
        foreach (var key in held)
        {
            StandIn.SetKey(key, false);
        }
    }

    static void Drag(Vector2 from, Vector2 to)
    {
        var a = Screen(from);
        var b = Screen(to);
        StandIn.SetMouse(a.x, a.y);
        StandIn.Step();
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        // The move has its own frame while the button is held, so the editor sees the held button
        // at the new point before it goes up.
        StandIn.SetMouse(b.x, b.y);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Step();
    }

    // The controls the last frame drew in a window, as "kind \"text\"" with their rects.
    static List<KeyValuePair<string, Rect>> Controls(string window)
    {
        var controls = new List<KeyValuePair<string, Rect>>();
        string current = null;
        foreach (var line in StandIn.GuiLines)
        {
            if (line.StartsWith("window '"))
            {
                // A window header switches the current window; its name runs from index 8, just
                // past the header's opening quote, to the next quote. Lines before any header are
                // skipped because current is null.
                current = line.Substring(8, line.IndexOf('\'', 8) - 8);
                continue;
            }
            if (current == window)
            {
                // The rect is taken from the last parenthesis, so a parenthesis inside the
                // control's text does not break parsing; a line ending (10,20,100,18) gives x 10,
                // y 20, width 100, height 18.
                var open = line.LastIndexOf('(');
                var numbers = line.Substring(open + 1, line.IndexOf(')', open) - open - 1).Split(',');
                // The invariant culture keeps the parse independent of the thread's culture, which
                // matters because the numbers are split on commas.
                var r = numbers.Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                controls.Add(new KeyValuePair<string, Rect>(line.Trim(), new Rect(r[0], r[1], r[2], r[3])));
            }
        }
        return controls;
    }

    static Rect Find(string window, string control, int nth = 0)
    {
        // Matching is by prefix, so "button \"[texture" matches any texture button; nth skips
        // earlier matches in drawing order, and First throws, failing the test, when there are too
        // few.
        return Controls(window).Where(c => c.Key.StartsWith(control)).Skip(nth).First().Value;
    }

    static void Press(string window, string control, int nth = 0)
    {
        var r = Find(window, control, nth);
        Click(r.x + r.width / 2, r.y + r.height / 2);
    }

    // Types into the field-th text field after the label in the details window, over what it shows.
    static void Type(string label, int field, string text)
    {
        var controls = Controls("詳細情報");
        // A label counts only if its quoted text is exactly the given one, so a longer label that
        // starts with the same characters is passed over.
        var at = controls.FindIndex(c => c.Key == "label \"" + label + "\"" || c.Key.StartsWith("label \"" + label + "\" "));
        // Text fields are counted from the label onward, so Type("位置", 1, …) hits the second box
        // after it, the y coordinate.
        var r = controls.Skip(at).Where(c => c.Key.StartsWith("textfield")).Skip(field).First().Value;
        Click(r.x + r.width / 2, r.y + r.height / 2);
        // Twelve backspaces clear the field's shown text before the new one goes in, enough for
        // any shown value of up to twelve characters.
        StandIn.Type(new string('\b', 12) + text);
        StandIn.Step();
    }

    static string Shown(string window, string control)
    {
        return Controls(window).First(c => c.Key.StartsWith(control)).Key;
    }

    // Tile mode with t.png (of the folder given, or of a new one) loaded through the image list's 読込 and picked as
    // the current sheet.
    static string PaintWithT(string dir = null)
    {
        // Without a folder, a fresh copy is made just to hold t.png.
        var path = Path.Combine(dir ?? TempMap(), "t.png");
        Press("マップエディタ", "toggle \"タイル\"");
        Framework.OpenLoadFileDialog = filter => new List<string> { path };
        Press("画像一覧", "button \"読込\"");
        // Picking the second texture button makes the newly loaded sheet current, which the sheet
        // test checks through CurrentTilePath.
        Press("画像一覧", "button \"[texture", 1);
        return path;
    }

    // A click on empty space paints once nothing is selected (a click there first drops the selection).
    static Tile Paint(float x, float y)
    {
        var tiles = MapMgr.instance.TileMgr;
        var count = tiles.getTileList().Count;
        ClickAt(x, y);
        if (tiles.getTileList().Count == count)
        {
            // The second click is needed only when the first one merely dropped a selection; the
            // count check fails the test if neither click painted.
            ClickAt(x, y);
        }
        Assert.Equal(count + 1, tiles.getTileList().Count);
        // The new tile is taken as the list's last, so this relies on TileMgr appending.
        return tiles.getTileList().Last();
    }

    static T PlaceArea<T>(string kind, float x, float y) where T : MapAreaObjBase
    {
        var areas = MapMgr.instance.AreaObjMgr.AreaList;
        // The grid button picks the area kind before any click on the map.
        Press("詳細情報", "grid \"" + kind + "\"");
        var count = areas.Count;
        ClickAt(x, y);
        if (areas.Count == count)
        {
            ClickAt(x, y);
        }
        // As in Paint, the repeated click covers a first click that only cleared a selection; this
        // final click lands on the new area and selects it, which the next assert checks.
        ClickAt(x, y);
        var area = Assert.IsType<T>(areas.Last());
        Assert.Equal(new[] { area }, MapEditor.instance.getSelectedArea());
        return area;
    }

    static void Near(Vector2 expected, Vector3 actual)
    {
        // Only x and y are compared, within 0.01, for values that come out of float maths, such as
        // scales and positions that follow a parent.
        Assert.True((expected - (Vector2)actual).magnitude < 0.01f, expected + " is not " + actual);
    }

    static string V(Vector3 v)
    {
        // Rounding to one decimal keeps float noise smaller than 0.05 out of Describe's
        // comparisons.
        return "(" + v.x.ToString("F1") + ", " + v.y.ToString("F1") + ")";
    }

    // What each floor, tile and area holds, as text.
    static List<string> Describe()
    {
        var map = MapMgr.instance;
        // The scroll limits come first, so a round trip that loses them changes the list.
        var lines = new List<string> { "scroll " + V(CameraSetting.ScrollMax) + V(CameraSetting.ScrollMin) };
        foreach (var f in map.FloorMgr.FloorList)
        {
            lines.Add("floor " + V(f.getPosition()) + V(f.getScaledVector()) + f.IsThrough + f.getFriction().ToString("F2"));
        }
        var tiles = map.TileMgr.getTileList().ToList();
        foreach (var t in tiles)
        {
            // A tile names its sheet by file name only, so a map saved to another folder still
            // describes the same.
            var sheet = map.TileMgr.getTileSpriteInfo()[t.getSpriteIndex()];
            var line = "tile " + Path.GetFileName(sheet.Path) + sheet.Num + V(sheet.Texture.Center) + V(t.Position) + t.Layer + " " + t.Angle.ToString("F1")
                + V(t.Scale) + V(t.ScrollAmount) + t.Color + " parent " + tiles.IndexOf(t.Parent) + " wind " + t.IsApplyLocalWind + t.IsApplyGlobalWind;
            foreach (var w in t.WindInfo)
            {
                line += string.Join(",", new[] { w.OffsetRate, w.OffsetRestore, w.OffsetFriction, w.OffsetRandom, w.OffsetAnimSpeed,
                    w.RotateRate, w.RotateRestore, w.RotateFriction, w.RotateRandom, w.RotateAnimSpeed }.Select(n => n.ToString("F2"))) + ";";
            }
            lines.Add(line);
        }
        foreach (var a in map.AreaObjMgr.AreaList)
        {
            var line = a.GetType().Name + V(a.Position) + a.Size.x + a.IsOnce + a.IsWaitAway;
            if (a is StartPosLocatorArea s) line += " " + s.StartPosId + s.Frip;
            if (a is DollCreateArea d) line += " " + d.CreateDollName + V(d.CreateOffset) + d.IsPrepareCreate;
            if (a is BgmChangeArea b) line += " " + b.FileName + b.Channel + b.Volume;
            if (a is MapChangeArea m) line += " " + m.TargetMap + "/" + m.TargetArea;
            lines.Add(line);
        }
        return lines;
    }

    // ---- the jobs ----

    [Fact]
    public void CtrlMOpensTheEditorWithItsWindows()
    {
        GameScene.StartAlone();
        GameScene.Hold(1, KeyCode.LeftControl, KeyCode.M);
        StandIn.Step();
        // MapEditor.instance converts to bool as a UnityEngine.Object, so this checks that it
        // exists and has not been destroyed.
        Assert.True(MapEditor.instance);
        Assert.Same(MapEditor.instance, MapMgr.instance.Editor);
        var windows = StandIn.GuiLines.Where(l => l.StartsWith("window")).ToList();
        foreach (var name in new[] { "マップエディタ", "画像一覧", "レイヤー", "詳細情報" })
        {
            Assert.Single(windows, w => w.StartsWith("window '" + name + "'"));
        }
        Assert.Contains("on", Shown("マップエディタ", "toggle \"床\""));
    }

    [Fact]
    public void ADragLaysAFloorAndItsEndMovesToTypedCoordinates()
    {
        var editor = Open();
        var floors = MapMgr.instance.FloorMgr;
        Drag(new Vector2(-200, -100), new Vector2(200, -100));
        // FirstScene has four floors, so the drag adds the fifth. A floor stores its start as
        // position and its end as a vector from it: (200,-100) minus (-200,-100) gives (400,0).
        Assert.Equal(5, floors.FloorList.Count);
        var floor = floors.FloorList.Last();
        Assert.Equal(new Vector3(-200, -100, 0), floor.getPosition());
        Assert.Equal(new Vector3(400, 0, 0), floor.getScaledVector());

        // A click one unit off the end, at (201,-101), still picks the Tip point of that floor.
        ClickAt(201, -101);
        var end = Assert.Single(editor.SelectedFloor);
        Assert.Same(floor, end.mFloor);
        Assert.Equal(MapEditor.FloorInfo.Point.Tip, end.mPoint);
        // Field 0 after the label is x and field 1 is y; moving the end leaves the start, so
        // position plus vector gives (300,-50).
        Type("座標（終点）", 0, "300");
        Type("座標（終点）", 1, "-50");
        Assert.Equal(new Vector3(300, -50, 0), floor.getPosition() + floor.getScaledVector());
        Type("座標（始点）", 1, "-150");
        Assert.Equal(new Vector3(-200, -150, 0), floor.getPosition());
    }

    [Fact]
    public void TwoSelectedEndsJoinAndTheirFloorsTurnOneWay()
    {
        var editor = Open();
        var floors = MapMgr.instance.FloorMgr;
        Drag(new Vector2(-200, -100), new Vector2(0, -100));
        Drag(new Vector2(10, -90), new Vector2(200, -90));
        var a = floors.FloorList[4];
        var b = floors.FloorList[5];

        ClickAt(0, -100);
        ClickAt(10, -90, KeyCode.LeftShift);
        Assert.Equal(2, editor.SelectedFloor.Count);
        Press("詳細情報", "button \"点の結合\"");
        // The two ends lie ten units apart on each axis, and joining moves both to their midpoint:
        // ((0+10)/2, (-100-90)/2) = (5,-95), while b's far end stays at (200,-90).
        Assert.Equal(new Vector3(5, -95, 0), a.getPosition() + a.getScaledVector());
        Assert.Equal(new Vector3(5, -95, 0), b.getPosition());
        Assert.Equal(new Vector3(200, -90, 0), b.getPosition() + b.getScaledVector());

        // With both ends still selected, the one-way toggle sets IsThrough on both floors and a
        // gets a PlatformEffector2D, Unity's one-way platform component.
        Press("詳細情報", "toggle \"下抜け床\"");
        Assert.True(a.IsThrough && b.IsThrough);
        Assert.True(a.GetComponent<PlatformEffector2D>());
    }

    [Fact]
    public void AFloorStartTypedAKeyAFrameOrDraggedWithTheRightButtonMovesTheFloor()
    {
        Open();
        var through = MapMgr.instance.FloorMgr.FloorList[1];
        // This floor's start is at y 150, so a click at (-500,151) picks it.
        ClickAt(-500, 151);
        var x = Find("詳細情報", "textfield");
        Click(x.center.x, x.center.y);
        StandIn.Type(new string('\b', 12));
        StandIn.Step();
        // Keys arrive one per frame here, unlike Type, which sends all its text in one frame; the
        // position must still end at -550.
        foreach (char key in "-550")
        {
            StandIn.Type(key.ToString());
            StandIn.Step();
        }
        Assert.Equal(new Vector3(-550, 150, 0), through.getPosition());

        // 0.1 a pixel: 50 pixels to the right add 5.
        StandIn.SetMouseButton(1, true);
        // The right button goes down where Click left the mouse, on the x field's centre, so the
        // drag starts on that field.
        StandIn.Step();
        StandIn.SetMouse(x.center.x + 50, x.center.y);
        StandIn.Step();
        StandIn.SetMouseButton(1, false);
        StandIn.Step();
        // Checked to two decimal places because the value comes from a float product.
        Assert.Equal(-545, through.getPosition().x, 2);
    }

    [Fact]
    public void DeleteRemovesTheFloorClickedOn()
    {
        var editor = Open();
        var floors = MapMgr.instance.FloorMgr;
        var through = floors.FloorList[1];
        ClickAt(-500, 151);
        Assert.Equal(new[] { through }, editor.SelectedFloorObject);
        GameScene.Hold(1, KeyCode.Delete);
        // Delete is held for one frame, and the extra frame lets Destroy finish, since Unity
        // destroys objects at the end of a frame; the floor then compares false.
        StandIn.Step();
        Assert.Equal(3, floors.FloorList.Count);
        Assert.False(through);
    }

    [Fact]
    public void ASheetLoadedThroughTheDialogPaintsATileWhereClicked()
    {
        var editor = Open();
        var path = PaintWithT();
        var sheets = MapMgr.instance.TileMgr.getTileSpriteInfo();
        // The loaded sheet is appended last, so the painted tile's sprite index is Count - 1.
        Assert.Equal(path, sheets.Last().Path);
        Assert.Equal(path, editor.CurrentTilePath);

        var tile = Paint(-200, -150);
        Assert.Equal(new Vector2(-200, -150), (Vector2)tile.Position);
        Assert.Equal(sheets.Count - 1, tile.getSpriteIndex());
        Assert.Equal(64, tile.Texture.Width);
    }

    [Fact]
    public void ADragMovesATileAndItsHandlesScaleAndTurnIt()
    {
        Open();
        PaintWithT();
        var tile = Paint(-200, -150);
        // (-180,-170) is 20 right and 20 below the pivot, inside the tile, which extends down and
        // right from its pivot.
        ClickAt(-180, -170);
        Assert.Equal(new[] { tile }, MapEditor.instance.getSelectedTile());

        // The body drag of (50,0) moves the position by the same amount: (-200,-150) to
        // (-150,-150).
        Drag(new Vector2(-180, -170), new Vector2(-130, -170));
        Assert.Equal(new Vector2(-150, -150), (Vector2)tile.Position);

        // The bottom-right corner handle, 64 below and right of the pivot (the sheet's centre is its top left).
        Drag(new Vector2(-88, -212), new Vector2(-56, -244));
        // The handle moves 32 right and 32 down, half of the tile's 64, giving a scale of
        // (64+32)/64 = 1.5 on each axis.
        Near(new Vector2(1.5f, 1.5f), tile.Scale);

        // The pivot handle.
        Drag(new Vector2(-145, -155), new Vector2(-115, -155));
        Assert.Equal(-30, tile.Angle, 3);
        // Turning about the pivot leaves the position where the earlier drag put it.
        Assert.Equal(new Vector2(-150, -150), (Vector2)tile.Position);
    }

    [Fact]
    public void ShiftAddsCtrlCAndCtrlVCopyAndDeleteRemovesTiles()
    {
        var editor = Open();
        PaintWithT();
        var a = Paint(-200, -150);
        var b = Paint(-50, -150);
        ClickAt(-180, -170);
        ClickAt(-30, -170, KeyCode.LeftShift);
        Assert.Equal(new[] { a, b }, editor.getSelectedTile());

        GameScene.Hold(1, KeyCode.LeftControl, KeyCode.C);
        var at = Screen(new Vector2(100, -300));
        StandIn.SetMouse(at.x, at.y);
        GameScene.Hold(1, KeyCode.LeftControl, KeyCode.V);
        var tiles = MapMgr.instance.TileMgr.getTileList();
        Assert.Equal(8, tiles.Count);
        // The pair is pasted centred on the mouse: its midpoint x of -125 moves to 100, a shift of
        // 225, so -200 lands on 25 and -50 on 175, and both y values move from -150 to -300.
        Assert.Equal(new Vector2(25, -300), (Vector2)tiles[6].Position);
        Assert.Equal(new Vector2(175, -300), (Vector2)tiles[7].Position);
        Assert.Equal(a.getSpriteIndex(), tiles[6].getSpriteIndex());

        var copy = tiles[6];
        // A click on empty space drops the selection first, so the next click selects only the
        // copy.
        ClickAt(300, -300);
        ClickAt(45, -320);
        Assert.Equal(new[] { copy }, editor.getSelectedTile());
        GameScene.Hold(1, KeyCode.Delete);
        StandIn.Step();
        // Only the copy goes, leaving FirstScene's four, the two painted and one pasted tile.
        Assert.Equal(7, tiles.Count);
        Assert.False(copy);
    }

    [Fact]
    public void HoldingPAndClickingATileMakesItTheParent()
    {
        Open();
        PaintWithT();
        var child = Paint(-200, -150);
        var parent = Paint(-50, -150);
        ClickAt(-180, -170);
        // With the child selected, a click on another tile with P held makes that tile its parent.
        ClickAt(-30, -170, KeyCode.P);
        Assert.Same(parent, child.Parent);

        ClickAt(-30, -170);
        Drag(new Vector2(-30, -170), new Vector2(-30, -120));
        StandIn.Step();
        // Dragging the parent 50 up moves the child by the same amount, from (-200,-150) to
        // (-200,-100); the extra frame comes before this check.
        Near(new Vector2(-200, -100), child.Position);
    }

    [Fact]
    public void TheDetailsWindowEditsTheSelectedTile()
    {
        Open();
        PaintWithT();
        // Selecting it changes nothing, though the window shows two decimals.
        var tile = Paint(-200.004f, -150.004f);
        var before = tile.Position;
        ClickAt(-180, -170);
        // Exact equality: the window shows two decimals, and writing that back on selection would
        // turn -200.004 into -200.00.
        Assert.Equal(before, tile.Position);
        Type("位置", 0, "-300");
        Type("位置", 1, "-100");
        Type("回転", 0, "45");
        Type("拡大", 0, "2");
        Type("拡大", 1, "3");
        Type("描画順", 0, "2");
        Type("乗算色", 0, "0.5");
        Press("詳細情報", "toggle \"ローカル風\"");
        Type("強さ", 0, "0.5");

        Assert.Equal(new Vector2(-300, -100), (Vector2)tile.Position);
        Assert.Equal(45, tile.Angle);
        Near(new Vector2(2, 3), tile.Scale);
        Assert.Equal(2, tile.Layer);
        // Only the first colour field is typed, so red becomes 0.5 and the other channels stay at
        // 1.
        Assert.Equal(new Color(0.5f, 1, 1, 1), tile.Color);
        Assert.True(tile.IsApplyLocalWind);
        Assert.Equal(0.5f, tile.WindInfo[0].OffsetRate);
    }

    [Fact]
    public void DeletingASheetRemovesItAndItsTiles()
    {
        Open();
        var path = PaintWithT();
        var tile = Paint(-200, -150);
        Press("画像一覧", "button \"削除\"");
        StandIn.Step();
        var tiles = MapMgr.instance.TileMgr;
        Assert.DoesNotContain(tiles.getTileSpriteInfo(), s => s.Path == path);
        // Deleting the current sheet also removes the tile painted with it, leaving FirstScene's
        // four.
        Assert.Equal(4, tiles.getTileList().Count);
        Assert.False(tile);
    }

    [Fact]
    public void AnAreaOfTheKindPickedInTheGridIsPlacedAndItsBgmFieldsEdited()
    {
        var editor = Open();
        Press("マップエディタ", "toggle \"エリア\"");
        var bgm = PlaceArea<BgmChangeArea>("BGM変更", -300, -150);
        // CurrentAreaMode follows the kind picked in the grid.
        Assert.Equal(MapEditor.AreaKind.cChangeBgm, editor.CurrentAreaMode);
        Assert.Equal(new Vector3(-300, -150, 0), bgm.Position);
        Type("BGMファイル", 0, "Bgm/Stage2");
        Type("チャンネル", 0, "1");
        Type("音量", 0, "0.5");
        Type("サイズ", 0, "40");
        Assert.Equal("Bgm/Stage2", bgm.FileName);
        Assert.Equal(1, bgm.Channel);
        Assert.Equal(0.5f, bgm.Volume);
        Assert.Equal(40, bgm.Size.x);
    }

    [Fact]
    public void StartDollAndMapChangeAreasTakeTheirFields()
    {
        Open();
        Press("マップエディタ", "toggle \"エリア\"");
        var start = PlaceArea<StartPosLocatorArea>("スタート位置", -300, -150);
        Type("Id", 0, "2");
        Press("詳細情報", "toggle \"Frip\"");
        Assert.Equal(2, start.StartPosId);
        Assert.True(start.Frip);

        var doll = PlaceArea<DollCreateArea>("キャラ配置", -200, -150);
        Type("キャラ名", 0, "Hopper");
        Press("詳細情報", "toggle \"最初に生成\"");
        Assert.Equal("Hopper", doll.CreateDollName);
        Assert.True(doll.IsPrepareCreate);

        var change = PlaceArea<MapChangeArea>("マップ切り替え", -100, -150);
        Type("移動先マップ", 0, "Entrance");
        Type("移動先エリア", 0, "SecondScene");
        // Both targets are joined with a slash so one assert checks them together.
        Assert.Equal("Entrance/SecondScene", change.TargetMap + "/" + change.TargetArea);
    }

    [Fact]
    public void TheLayerWindowShowsTheTileLayersAndLoadTakesBackWhichAreHidden()
    {
        var dir = OpenCopy();
        Assert.Contains("on", Shown("レイヤー", "toggle \"レイヤー -1 (3)\""));
        Press("レイヤー", "toggle \"レイヤー 1 (1)\"");
        StandIn.Step();
        var front = MapMgr.instance.TileMgr.getTileList()[3];
        // Turning layer 1 off disables tile 3's MeshRenderer.
        Assert.False(front.GetComponent<MeshRenderer>().enabled);

        SaveAs(Path.Combine(dir, "Area.xml"));
        Press("レイヤー", "toggle \"レイヤー 1 (1)\"");
        // The save was made while layer 1 was hidden; showing it again before the load proves that
        // the load, and not leftover state, hides it again.
        Assert.Contains("on", Shown("レイヤー", "toggle \"レイヤー 1 (1)\""));
        LoadFrom(Path.Combine(dir, "Area.xml"));
        Assert.Contains("off", Shown("レイヤー", "toggle \"レイヤー 1 (1)\""));
        Assert.False(MapMgr.instance.TileMgr.getTileList()[3].GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void SavingWritesTheAreaAndLoadingOrPlayingItGivesItBack()
    {
        var dir = OpenCopy();
        PaintWithT(dir);
        Paint(-200, -150);
        var before = Describe();
        var path = Path.Combine(dir, "Area.xml");
        SaveAs(path);
        var saved = new MelbeFen.File.RawData();
        saved.load(path);
        // The saved file's top-level nodes must come in exactly this order.
        Assert.Equal(new[] { "ScrollLimit", "FloorList", "SpriteList", "TileList", "LayerList", "AreaList" }, saved.getNode().Select(n => n.Name));

        MapMgr.instance.changeStage("Entrance", "SecondScene");
        StandIn.Step();
        // Another area is loaded first, so Describe differs and the equality after the load shows
        // the load restored everything.
        Assert.NotEqual(before, Describe());
        LoadFrom(path);
        Assert.Equal(before, Describe());

        // Played: changeStage reads data/Map/<map>/<area>.xml from the working folder.
        var map = new Uri(Path.Combine(Repo.Root, "data/Map/")).MakeRelativeUri(new Uri(dir)).ToString();
        // The map name is dir made relative to the repo's data/Map/ folder, so changeStage reaches
        // Area.xml in the temporary copy.
        MapMgr.instance.changeStage(map, "Area");
        StandIn.Step();
        Assert.Equal(before, Describe());
    }

    [Fact]
    public void TheStartingMapSavedInAnotherFolderLoadsBackWithItsSheet()
    {
        Open();
        var before = Describe();
        var path = Path.Combine(Path.GetTempPath(), "MapEditorTests", Guid.NewGuid().ToString("N"), "data", "Map", "Other", "Copy.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        SaveAs(path);
        MapMgr.instance.changeStage("Entrance", "SecondScene");
        StandIn.Step();
        LoadFrom(path);
        Assert.Equal(before, Describe());
        // After loading from the other folder, every tile must still get its 64-wide sheet
        // texture.
        Assert.All(MapMgr.instance.TileMgr.getTileList(), tile => Assert.Equal(64, tile.Texture.Width));
    }

    // ---- the rules ----

    [Fact]
    public void ASaveLoadRoundTripKeepsEveryField()
    {
        var dir = OpenCopy();
        var map = MapMgr.instance;
        var tiles = map.TileMgr.getTileList();
        tiles[2].Color = new Color(0.5f, 0.25f, 1, 0.75f);
        tiles[3].IsApplyGlobalWind = true;
        tiles[3].WindInfo[1].OffsetRate = 0.5f;
        tiles[3].WindInfo[1].OffsetRandom = 0.25f;
        tiles[3].WindInfo[2].RotateRate = 0.75f;
        tiles[3].WindInfo[2].RotateAnimSpeed = 2;
        map.FloorMgr.FloorList[0].IsThrough = true;
        map.AreaObjMgr.AreaList[0].IsWaitAway = true;
        ((StartPosLocatorArea)map.AreaObjMgr.AreaList[0]).Frip = true;
        ((DollCreateArea)map.AreaObjMgr.AreaList[1]).CreateOffset = new Vector3(5, 6, 0);
        CameraSetting.ScrollMax = new Vector2(500, 800);
        StandIn.Step();
        // Each value changed above is one that Describe reports, so any field lost by save or load
        // shows up as a difference.
        var before = Describe();

        SaveAs(Path.Combine(dir, "Area.xml"));
        // ScrollMax and a reload of FirstScene make Describe differ before the second load, so the
        // final equality comes from Area.xml alone.
        CameraSetting.ScrollMax = new Vector2(1, 1);
        LoadFrom(Path.Combine(dir, "FirstScene.xml"));
        Assert.NotEqual(before, Describe());
        LoadFrom(Path.Combine(dir, "Area.xml"));
        StandIn.Step();
        Assert.Equal(before, Describe());
    }

    [Fact]
    public void CopyPasteAndDeleteKeepParentsConsistent()
    {
        // FirstScene's tile 1 is a child of tile 0; the camera shows them below the details window.
        var dir = OpenCopy(250);
        var editor = MapEditor.instance;
        var tiles = MapMgr.instance.TileMgr.getTileList();
        Tile parent = tiles[0], child = tiles[1];
        Press("マップエディタ", "toggle \"タイル\"");

        // Copying the child copies its whole group; the pasted child hangs from the pasted parent.
        ClickAt(200, 300);
        Assert.Equal(new[] { child }, editor.getSelectedTile());
        GameScene.Hold(1, KeyCode.LeftControl, KeyCode.C);
        var at = Screen(new Vector2(-100, 150));
        StandIn.SetMouse(at.x, at.y);
        GameScene.Hold(1, KeyCode.LeftControl, KeyCode.V);
        Tile parentCopy = tiles[4], childCopy = tiles[5];
        Assert.Same(parentCopy, childCopy.Parent);
        Assert.Same(parent, child.Parent);
        StandIn.Step();
        // The child's offset from its parent must match between the original pair and the pasted
        // pair after a frame's update.
        Near(child.Position - parent.Position, childCopy.Position - parentCopy.Position);

        // Deleting the first parent leaves its child without one, and moves the copies' indices.
        ClickAt(-50, 300);
        Assert.Equal(new[] { parent }, editor.getSelectedTile());
        GameScene.Hold(1, KeyCode.Delete);
        StandIn.Step();
        Assert.Null(child.Parent);
        Assert.Same(parentCopy, childCopy.Parent);
        // Kept so the reload can be checked to put the copy back at the same world point.
        var copyAt = (Vector2)childCopy.Position;

        // The saved child points at its parent by index (a wrong one could even be itself).
        SaveAs(Path.Combine(dir, "Area.xml"));
        var saved = new MelbeFen.File.RawData();
        saved.load(Path.Combine(dir, "Area.xml"));
        var savedChild = saved.findNodeByName("TileList").getChild()[4];
        // After tile 0 is deleted, the list is child, two other tiles, parentCopy and childCopy,
        // so childCopy is at index 4 and its parent at index 3.
        Assert.Equal(3, savedChild.findChildByName("Parent").findChildByName("Index").getValue<int>());
        LoadFrom(Path.Combine(dir, "Area.xml"));
        StandIn.Step();
        tiles = MapMgr.instance.TileMgr.getTileList();
        Assert.Equal(5, tiles.Count);
        // tiles[0] is now the child whose parent was deleted.
        Assert.Null(tiles[0].Parent);
        Assert.Same(tiles[3], tiles[4].Parent);
        Near(copyAt, tiles[4].Position);
    }

    [Fact]
    public void TheStartPositionFlipCheckboxLiesBelowTheIdField()
    {
        Open();
        Press("マップエディタ", "toggle \"エリア\"");
        PlaceArea<StartPosLocatorArea>("スタート位置", -300, -150);
        // The Id row is its label and its box to the right; the checkbox takes the row below.
        var id = Find("詳細情報", "label \"Id\"");
        // The checkbox's top must be at or below the bottom of the Id label's rect.
        Assert.True(Find("詳細情報", "toggle \"Frip\"").yMin >= id.yMax);
    }

    [Fact]
    public void ASpriteListWithAFractionalCentreLoadsBackUnderACommaDecimalCulture()
    {
        Open();
        var dir = TempMap();
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        try
        {
            // de-DE writes decimals with a comma, and the centre of (16.5, 8.25) must still come
            // back exactly through the sprite list file.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var saved = new TileMgr();
            saved.addSprite(new TileMgr.TileSpriteInfo(Path.Combine(dir, "t.png"), 2, new Vector2(16.5f, 8.25f)));
            saved.saveSpriteList(Path.Combine(dir, "FirstScene.sprlist"));
            var loaded = new TileMgr();
            loaded.loadSpriteList(Path.Combine(dir, "FirstScene.sprlist"));
            var info = Assert.Single(loaded.getTileSpriteInfo());
            Assert.Equal(Path.Combine(dir, "t.png"), info.Path);
            Assert.Equal(2, info.Num);
            Assert.Equal(new Vector2(16.5f, 8.25f), info.Texture.Center);
        }
        finally
        {
            // Restored in finally so later tests on this thread keep their culture even when an
            // assert fails.
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
