/*
 * Reads the controls each window drew from the GUI record and clicks or types into them at their
 * drawn rectangles. Controls parses the record window by window, Near picks a control by its place
 * after a named one, and Click, Enter and Button act on it, each stepping frames so the editor
 * sees the input. Answer replaces the framework's file dialogs with fixed answers. The tests are
 * grouped as jobs done through the windows and as rules that saved data must keep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MelbeFen;
using MelbeFen.Doll;
using MelbeFen.Doll.Tool;
using UnityEngine;
using Xunit;

// The doll editor as Root opens it with Ctrl+D, on Ryoko alone, driven through its windows' controls. The
// windows are: モーション一覧 (motions), パーツ一覧 (parts) and モーション情報 (the current motion and key).
// Files go to a temporary data/Doll/Ryoko copy, never to the repo's data.
public class DollEditorTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temp folder, which
    /// Dispose deletes.
    /// </summary>
    readonly string mTemp = Path.Combine(Path.GetTempPath(), "DollEditorTests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        Environment.CurrentDirectory = Repo.Root;
        if (Directory.Exists(mTemp))
        {
            Directory.Delete(mTemp, true);
        }
    }

    static PlayerBase Open(PlayerBase ryoko = null)
    {
        // Without a given doll, the scene starts with her alone; Ctrl+D is held for one frame and
        // two more steps let the windows draw.
        ryoko = ryoko ?? GameScene.StartAlone();
        GameScene.Hold(1, KeyCode.LeftControl, KeyCode.D);
        StandIn.Step(2);
        return ryoko;
    }

    static DollEditor Editor
    {
        get { return DollEditor.instance; }
    }

    // ---- the controls the last frame drew, window by window ----

    struct Control
    {
        public string Kind;
        public string Text;
        public Rect Rect;
        public string State;
    }

    /// <summary>
    /// Matches an indented control line: kind, quoted text, rect x, y, width and height, then any
    /// trailing state; for example, '  label "Index" (10, 20, 80, 24)' gives label, Index and that
    /// rect with an empty state.
    /// </summary>
    static readonly Regex sControl = new Regex("^\\s+(\\w+) \"(.*)\" \\((-?\\d+), (-?\\d+), (\\d+), (\\d+)\\)(.*)$");

    static List<Control> Controls(string window)
    {
        var list = new List<Control>();
        bool inside = false;
        // A window header turns inside on or off, so only controls listed under the named window
        // are kept; the header itself is never taken as a control.
        foreach (var line in StandIn.GuiLines)
        {
            if (line.StartsWith("window "))
            {
                inside = line.StartsWith("window '" + window + "'");
                continue;
            }
            var m = sControl.Match(line);
            // Lines of other windows match the pattern too, but are dropped while inside is false.
            if (inside && m.Success)
            {
                list.Add(new Control
                {
                    Kind = m.Groups[1].Value,
                    Text = m.Groups[2].Value,
                    Rect = new Rect(float.Parse(m.Groups[3].Value), float.Parse(m.Groups[4].Value), float.Parse(m.Groups[5].Value), float.Parse(m.Groups[6].Value)),
                    State = m.Groups[7].Value.Trim(),
                });
            }
        }
        return list;
    }

    // The control `offset` places after the first one of this kind and text.
    static Control Near(string window, string kind, string text, int offset = 0)
    {
        var list = Controls(window);
        // The first match is the anchor; offset counts in drawn order, so -2 reaches two controls
        // before it and 1 the control right after a label.
        int index = list.FindIndex(c => c.Kind == kind && c.Text == text);
        Assert.True(index >= 0, kind + " \"" + text + "\" in " + window);
        return list[index + offset];
    }

    static void Click(Control control)
    {
        // Press and release each take a frame, so the GUI sees the mouse go down and then up at
        // the centre of the drawn rect.
        StandIn.SetMouse(control.Rect.center.x, control.Rect.center.y);
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Step();
    }

    // Clicks a text field, types over what it holds, then moves the mouse off the windows.
    static void Enter(Control field, string text)
    {
        Click(field);
        // Eighty backspaces clear whatever the field held; moving the mouse to (640, 700), off the
        // windows, lets the box show the stored value again.
        StandIn.Type(new string('\b', 80) + text);
        StandIn.Step();
        StandIn.SetMouse(640, 700);
        StandIn.Step();
    }

    static void Button(string window, string text)
    {
        Click(Near(window, "button", text));
    }

    const string Main = "モーション情報";
    const string PartsList = "パーツ一覧";
    const string MotionList = "モーション一覧";

    // Repeat off, and Stand0 played from its start; she then stays on its last key.
    static void PlayStand0Once()
    {
        Click(Near(Main, "toggle", "繰り返す"));
        Click(Near(MotionList, "textfield", "Stand0", -2));
    }

    // A copy of her data folder under <temp>/data/Doll/Ryoko; returns its chara.dat.
    string CopyRyoko(string root)
    {
        var from = Path.Combine(Repo.Root, "data", "Doll", "Ryoko");
        var to = Path.Combine(root, "data", "Doll", "Ryoko");
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // Each file keeps its path relative to the source folder, subfolders such as Motion
            // included.
            var target = Path.Combine(to, file.Substring(from.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            System.IO.File.Copy(file, target);
        }
        return Path.Combine(to, "chara.dat");
    }

    // The same copy with Stand0 as its template (Base.tmot, a copy of Stand0); returns its chara.dat.
    string CopyRyokoWithTemplate(string root)
    {
        var chara = CopyRyoko(root);
        var dir = Path.GetDirectoryName(chara);
        // The template's quoted name is changed to Base, and TemplateData goes in as the first
        // entry of MotionList in chara.dat.
        System.IO.File.WriteAllText(Path.Combine(dir, "Base.tmot"),
            System.IO.File.ReadAllText(Path.Combine(dir, "Motion", "Stand0.mot")).Replace("\"Stand0\"", "\"Base\""));
        System.IO.File.WriteAllText(chara,
            System.IO.File.ReadAllText(chara).Replace("<MotionList>", "<MotionList>\n    <TemplateData Value=\"Base.tmot\" Type=\"String\" />"));
        return chara;
    }

    static void Answer(string loadPath, string savePath)
    {
        // A null path answers with an empty list, which the editor takes as a cancelled dialog.
        Framework.OpenLoadFileDialog = filter => loadPath == null ? new List<string>() : new List<string> { loadPath };
        Framework.OpenSaveFileDialog = filter => savePath == null ? new List<string>() : new List<string> { savePath };
    }

    // ---- jobs ----

    [Fact]
    public void CtrlDOpensTheThreeWindowsOnHerAndHoldsHerForEditing()
    {
        var ryoko = Open();
        Assert.Same(ryoko, Editor.EditDollObject);
        var lines = string.Join("\n", StandIn.GuiLines);
        Assert.Contains("window '" + MotionList + "'", lines);
        Assert.Contains("window '" + PartsList + "'", lines);
        Assert.Contains("label \"Motion: [" + ryoko.CurrentMotionName + "]\"", lines);

        // Holding RightArrow for 20 frames while she is being edited must not move her: x stays
        // equal to one decimal place.
        var x = ryoko.Position().x;
        GameScene.Hold(20, KeyCode.RightArrow);
        Assert.True(ryoko.IsEdit);
        Assert.Equal(x, ryoko.Position().x, 1);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void TheMotionListPlaysRenamesAndAddsMotions()
    {
        var ryoko = Open();
        // One name field per motion, in motion order.
        var names = Controls(MotionList).Where(c => c.Kind == "textfield").Select(c => c.Text).ToList();
        Assert.Equal(ryoko.MotionNum, names.Count);
        Assert.Equal(ryoko.getMotionData(1).Name, names[1]);

        // The control two before a motion's name field selects and plays that motion.
        Click(Near(MotionList, "textfield", "Run", -2));
        Assert.Equal("Run", ryoko.CurrentMotionName);
        Assert.Equal(1, Editor.EditMotion);
        Assert.Contains("label \"Motion: [Run]\"", string.Join("\n", StandIn.GuiLines));

        // Typing into the name field renames motion 1 itself.
        Enter(Near(MotionList, "textfield", "Run"), "Sprint");
        Assert.Equal("Sprint", ryoko.getMotionData(1).Name);

        int count = ryoko.MotionNum;
        Button(MotionList, "追加");
        Assert.Equal(count + 1, ryoko.MotionNum);
        // The new motion is named with the old count: five motions give New_Motion_5 at index 5.
        Assert.Equal("New_Motion_" + count, ryoko.getMotionData(count).Name);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ThePartsListSelectsAPartAndEditsItsNameParentTextureAndFlags()
    {
        var ryoko = Open();
        var neck = ryoko.getPart(3);
        var list = Controls(PartsList);
        // A part's name field is the control right before its Parent entry, so this collects the
        // part names in list order.
        var names = list.Where((c, i) => i + 1 < list.Count && list[i + 1].Text == "Parent").Select(c => c.Text);
        Assert.Equal(ryoko.PartsList.Select(p => p.name), names);

        // From Neck's name field, -2 selects the part, 2 and 4 are its parent and texture fields,
        // and 6 and 8 are the flags set by a click.
        Click(Near(PartsList, "textfield", "Neck", -2));
        Assert.Equal(3, Editor.EditPart);
        Assert.Contains("label \"Part: [Neck]\"", string.Join("\n", StandIn.GuiLines));

        Enter(Near(PartsList, "textfield", "Neck", 2), "BodyTop");
        Assert.Same(ryoko.getPart(1), neck.Parent);
        // Image/None.png leaves Texture null, while Image/Part.png gives the same texture part 0
        // holds.
        Enter(Near(PartsList, "textfield", "Neck", 4), "Image/None.png");
        Assert.Null(neck.Texture);
        Enter(Near(PartsList, "textfield", "Neck", 4), "Image/Part.png");
        Assert.Same(ryoko.getPart(0).Texture, neck.Texture);
        // An empty parent name clears the link.
        Enter(Near(PartsList, "textfield", "Neck", 2), "");
        Assert.Null(neck.Parent);
        Click(Near(PartsList, "textfield", "Neck", 6));
        Click(Near(PartsList, "textfield", "Neck", 8));
        Assert.True(neck.IsBaseDoll);
        Assert.True(neck.IsApplyParentScale);
        Enter(Near(PartsList, "textfield", "Neck"), "Throat");
        Assert.Equal("Throat", neck.name);
        // The rename also updates the name lookup that tryGetPart uses.
        Assert.Same(neck, ryoko.tryGetPart("Throat"));
    }

    [Fact]
    public void AValueTypedAKeyAFrameStaysInItsBoxAndTheBoxShowsTheRealValueOnceTheMouseLeaves()
    {
        var ryoko = Open();
        var neck = ryoko.getPart(3);
        Click(Near(PartsList, "textfield", "Neck", 2));
        StandIn.Type(new string('\b', 20));
        // One letter per frame: the box keeps partial names such as Bod instead of resetting, and
        // the full BodyTop sets the parent.
        foreach (char key in "BodyTop")
        {
            StandIn.Type(key.ToString());
            StandIn.Step();
        }
        Assert.Same(ryoko.getPart(1), neck.Parent);

        // An Index below 0 is kept as 0, and the box says so once the mouse is off the window.
        var index = Near(Main, "label", "Index", 1);
        Click(index);
        StandIn.Type(new string('\b', 8) + "-");
        StandIn.Step();
        StandIn.Type("5");
        StandIn.Step();
        // While the mouse stays over the box it shows the typed -5.
        Assert.Equal("-5", Near(Main, "label", "Index", 1).Text);
        StandIn.SetMouse(640, 700);
        StandIn.Step();
        // Once the mouse is off the window, the stored Index is 0 and the box shows 0.
        Assert.Equal(0, ryoko.getMotionData().getIndex(Editor.EditPart, Editor.EditKeyFrame));
        Assert.Equal("0", Near(Main, "label", "Index", 1).Text);
    }

    [Fact]
    public void TheWheelScrollsTheMotionListToAMotionAddedPastItsEnd()
    {
        var ryoko = Open();
        Button(MotionList, "追加");
        var added = ryoko.getMotionData(ryoko.MotionNum - 1).Name;
        var first = Near(MotionList, "textfield", "Stand0");
        StandIn.SetMouse(first.Rect.center.x, first.Rect.center.y);
        // The wheel over the list scrolls it so that the added motion, drawn past the end, can be
        // clicked.
        StandIn.Scroll(-40);
        StandIn.Step();
        Click(Near(MotionList, "textfield", added, -2));
        Assert.Equal(ryoko.MotionNum - 1, Editor.EditMotion);
        Assert.Contains("label \"Motion: [" + added + "]\"", string.Join("\n", StandIn.GuiLines));
    }

    [Fact]
    public void AnExceptionInAWindowIsLoggedAndTheFrameGoesOn()
    {
        // Two parts named Head: the load's Dictionary.Add throws inside the window's button.
        var ryoko = Open();
        var saved = Path.Combine(mTemp, "data", "Doll", "Ryoko", "chara.dat");
        Answer(saved, saved);
        // Renaming Neck to Head gives two parts named Head, which the save keeps and the load
        // trips on.
        Enter(Near(PartsList, "textfield", "Neck"), "Head");
        Button(Main, "保存");
        Button(Main, "読込");
        // The one logged error is the ArgumentException, and the next frame still draws both
        // windows.
        Assert.IsType<ArgumentException>(Assert.Single(StandIn.Errors));

        StandIn.Step();
        Assert.Contains("label \"Motion: [" + ryoko.CurrentMotionName + "]\"", string.Join("\n", StandIn.GuiLines));
        Assert.NotEmpty(Controls(PartsList));
    }

    [Fact]
    public void EachKeyIsReachedRetimedAndAKeyAdded()
    {
        var ryoko = Open();
        var seen = new HashSet<int>();
        // Ninety frames of the repeating Stand0 record which key the editor follows.
        for (int i = 0; i < 90; i++)
        {
            seen.Add(Editor.EditKeyFrame);
            StandIn.Step();
        }
        // Repeating, Stand0 (keys at 0, 20, 40) comes round its first two keys; played once, it stays on the last.
        Assert.Equal(new[] { 0, 1 }, seen.OrderBy(k => k));
        PlayStand0Once();
        Assert.Equal(0, Editor.EditKeyFrame);
        Assert.True(GameScene.StepUntil(() => Editor.EditKeyFrame == 2, 60));
        StandIn.Step(10);
        Assert.Equal(2, Editor.EditKeyFrame);

        var motion = ryoko.getMotionData();
        // Two and three after the repeat toggle are the step and skip fields of the current key,
        // 2.
        Enter(Near(Main, "toggle", "繰り返す", 2), "50");
        Enter(Near(Main, "toggle", "繰り返す", 3), "2");
        Assert.Equal(50, motion.getStep(2));
        Assert.Equal(2, motion.getSkip(2));

        // Four after the toggle adds a key: the length grows to 4 and the new key 3 gets step 51,
        // one past the 50 just given to key 2.
        Click(Near(Main, "toggle", "繰り返す", 4));
        Assert.Equal(4, motion.getKeyLength());
        Assert.Equal(51, motion.getStep(3));
        Assert.True(GameScene.StepUntil(() => Editor.EditKeyFrame == 3, 30));
        // One tick a key and one for the playing step, which is at the end.
        var timeline = Controls(Main).Where(c => c.Kind == "texture").ToList();
        // Four key ticks plus the play-position tick, which sits on the last key's tick at the
        // end.
        Assert.Equal(5, timeline.Count);
        Assert.Equal(timeline[3].Rect.x, timeline[4].Rect.x);
    }

    [Fact]
    public void ThePoseFieldsChangeTheSelectedPartOnTheCurrentKeyLive()
    {
        var ryoko = Open();
        PlayStand0Once();
        // Key 2 is Stand0's last key, and played once she stays on it, so every edit below lands
        // on key 2.
        Assert.True(GameScene.StepUntil(() => Editor.EditKeyFrame == 2, 60));
        Click(Near(PartsList, "textfield", "BodyTop", -2));
        var motion = ryoko.getMotionData();
        var part = ryoko.getPart(1);

        Enter(Near(Main, "label", "Angle", 1), "30");
        // Only the x of Offset is typed; y keeps the key's -20.
        Enter(Near(Main, "label", "Offset", 1), "5");
        Enter(Near(Main, "label", "Order", 1), "7");
        StandIn.Step(2);
        Assert.Equal(30, part.DrawAngle.Value);
        Assert.Equal(new Vector2(5, -20), part.Offset.Value);
        Assert.Equal(7, part.Order.ValueInner);

        // Index -3 is stored as 0, IsFripX turns the x flip to -1, and Scale's toggle with the
        // field after it sets the right-bottom scale x to 2.
        Enter(Near(Main, "label", "Index", 1), "-3");
        Click(Near(Main, "label", "IsFripX", 1));
        Click(Near(Main, "label", "Scale", 1));
        Enter(Near(Main, "label", "Scale", 2), "2");
        Click(Near(Main, "label", "RagDoll", 1));
        Enter(Near(Main, "label", "RagDollDir", 1), "45");
        // Only key 2 changes; key 1 keeps angle 0.
        Assert.Equal(30, motion.getAngle(1, 2));
        Assert.Equal(0, motion.getAngle(1, 1));
        Assert.Equal(0, motion.getIndex(1, 2));
        Assert.Equal(new Vector2(-1, 1), motion.getFrip(1, 2));
        Assert.Equal(new Vector2(2, 1), motion.getScaleRB(1, 2));
        Assert.True(motion.isRagDoll(1, 2));
        Assert.Equal(45, motion.getRagDollGravDir(1, 2));
        // Two more steps carry the key into the part's live state.
        StandIn.Step(2);
        Assert.Equal(new Vector2(-1, 1), part.Frip.ValueInner);
        Assert.Equal(new Vector2(2, 1), part.ScaleRB.Value);
        Assert.True(part.IsRagDoll);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ApplyingTheTemplateCopiesItsKeyOntoThePartAndItsChildren()
    {
        // Her doll with Stand0 as its template, loaded through the open dialog.
        var chara = CopyRyokoWithTemplate(mTemp);
        var ryoko = Open();
        Answer(chara, null);
        Button(Main, "読込");
        var template = ryoko.getTemplateData();
        Assert.Equal("Base", template.Name);

        PlayStand0Once();
        Assert.True(GameScene.StepUntil(() => Editor.EditKeyFrame == 2, 60));
        var motion = ryoko.getMotionData();
        // Part 6 is given angle 99 on key 2 first, so the -14 found later shows the template
        // replaced it.
        motion.setAngle(99, 6, 2);
        var bodyTop = motion.getOffset(1, 2);
        Click(Near(PartsList, "textfield", "BodyTop2", -2));
        Enter(Near(Main, "label", "Template", 1), "1");
        Button(Main, "テンプレート適用");

        // BodyTop2 and the parts under it (Neck, Head, HandL1..3) take template key 1; BodyTop keeps its own.
        foreach (var part in new[] { 2, 3, 4, 5, 6, 7 })
        {
            Assert.Equal(template.getAngle(part, 1), motion.getAngle(part, 2));
            Assert.Equal(template.getOffset(part, 1), motion.getOffset(part, 2));
        }
        Assert.Equal(-14, motion.getAngle(6, 2));
        // BodyTop, above the chosen part, keeps its own offset.
        Assert.Equal(bodyTop, motion.getOffset(1, 2));
    }

    [Fact]
    public void ADollWithATemplateSavesAPartAddedPastTheTemplate()
    {
        var chara = CopyRyokoWithTemplate(mTemp);
        var ryoko = Open();
        Answer(chara, chara);
        Button(Main, "読込");
        // The parts list's add button makes a ninth part, beyond the parts the template has.
        Button(PartsList, "追加");
        Assert.Equal(9, ryoko.getPartsNum());
        ryoko.getMotionData(0).setAngle(25, 8, 1);

        Button(Main, "保存");
        Button(Main, "読込");
        Assert.Empty(StandIn.Errors);
        // After save and reload, the part count and part 8's angle on key 1 are still there.
        Assert.Equal(9, ryoko.getPartsNum());
        Assert.Equal(25, ryoko.getMotionData(0).getAngle(8, 1));
    }

    [Fact]
    public void APartOnTemplateKey0UnderAPartOnTemplateKey1KeepsItsPoseThroughSaveAndLoad()
    {
        var chara = CopyRyokoWithTemplate(mTemp);
        var ryoko = Open();
        Answer(chara, chara);
        Button(Main, "読込");
        PlayStand0Once();
        Assert.True(GameScene.StepUntil(() => Editor.EditKeyFrame == 2, 60));
        // HandL1 (and the parts under it) set to template key 0, then BodyTop2 above it put on template key 1.
        Click(Near(PartsList, "textfield", "HandL1", -2));
        Enter(Near(Main, "label", "Template", 1), "0");
        Button(Main, "テンプレート適用");
        Click(Near(PartsList, "textfield", "BodyTop2", -2));
        Enter(Near(Main, "label", "Template", 1), "1");
        var motion = ryoko.getMotionData(0);
        // BodyTop2, part 2, is on template key 1, while HandL1, part 5, keeps template key 0's
        // angle set before it.
        Assert.Equal(1, motion.getTemplateIndex(2, 2));
        Assert.Equal(ryoko.getTemplateData().getAngle(5, 0), motion.getAngle(5, 2));
        var before = Describe(ryoko);

        Button(Main, "保存");
        Button(Main, "読込");
        Assert.Equal(ryoko.getTemplateData().getAngle(5, 0), ryoko.getMotionData(0).getAngle(5, 2));
        // Describe covers every part, motion, key and event, so the whole doll must match after
        // save and load.
        Assert.Equal(before, Describe(ryoko));
    }

    [Fact]
    public void TheEventFieldStoresStepLabelPairsAndTheBindPartFieldAPartName()
    {
        var ryoko = GameScene.StartWith("Hopper");
        // The hopper on her head binds her; opened on her, the editor takes the hopper as the
        // bound doll.
        var hopper = GameScene.HopperOnHerHead(ryoko);
        Open(ryoko);
        Assert.Same(hopper, Editor.BindDollObject);
        Assert.Contains("label \"Name : [Ryoko]\"", string.Join("\n", StandIn.GuiLines));

        Enter(Near(Main, "label", "BindPart", 1), "Head");
        Assert.Equal("Head", Editor.BindPartName);

        var motion = ryoko.getMotionData();
        // Entries are step:label pairs split by commas; x:Bad has no number and 30: no label, so
        // both are dropped, and the field is rewritten with the two kept pairs.
        Enter(Near(Main, "label", "Event", 1), "10:Swing,20:NextAttack,x:Bad,30:");
        Assert.Equal(new[] { "10:Swing", "20:NextAttack" }, motion.EventList.Select(e => e.Step + ":" + e.Label));
        Assert.Contains("textfield \"10:Swing,20:NextAttack,\"", string.Join("\n", StandIn.GuiLines));
    }

    [Fact]
    public void SaveLoadAndSaveOneGoThroughTheDialogs()
    {
        var ryoko = Open();
        var saved = Path.Combine(mTemp, "data", "Doll", "Ryoko", "chara.dat");
        Answer(null, saved);
        Button(Main, "保存");
        Assert.True(System.IO.File.Exists(saved));
        var dir = Path.GetDirectoryName(saved);
        // Save writes chara.dat and one .mot file per motion in the Motion folder beside it.
        Assert.Equal(ryoko.MotionNum, Directory.GetFiles(Path.Combine(dir, "Motion"), "*.mot").Length);

        // A changed key comes back from the saved files.
        var motion = ryoko.getMotionData(0);
        var angle = motion.getAngle(5, 1);
        motion.setAngle(77, 5, 1);
        Answer(saved, null);
        Button(Main, "読込");
        // Loading from the saved files undoes the unsaved angle 77.
        Assert.Equal(angle, ryoko.getMotionData(0).getAngle(5, 1));

        // Save one: the motion she plays, alone.
        var one = Path.Combine(mTemp, "one.mot");
        Answer(null, one);
        Button(Main, "単保存");
        // The only .mot file directly under temp is the single save, which holds her current
        // motion's quoted name.
        Assert.Equal(new[] { one }, Directory.GetFiles(mTemp, "*.mot"));
        Assert.Contains("\"" + ryoko.CurrentMotionName + "\"", System.IO.File.ReadAllText(one));

        // Cancelled dialogs do nothing.
        Answer(null, null);
        Button(Main, "読込");
        Button(Main, "保存");
        Assert.Empty(StandIn.Errors);
    }

    // ---- rules ----

    [Fact]
    public void ASavedDollLoadsBackWithTheSamePartsMotionsKeysAndEvents()
    {
        var ryoko = Open();
        // Changes on every level Describe reads: a new motion with a third key, step 7, an angle
        // and an event, and a renamed part whose lookup is rebuilt.
        Button(MotionList, "追加");
        ryoko.getPart(5).name = "Arm";
        ryoko.updatePartsDictionary();
        var added = ryoko.getMotionData(ryoko.MotionNum - 1);
        added.addKeyFrame(true, null);
        added.setStep(7, 2);
        added.setAngle(12, 5, 2);
        added.AddEvent(3, "Swing");
        var saved = Path.Combine(mTemp, "data", "Doll", "Ryoko", "chara.dat");
        Answer(saved, saved);
        var before = Describe(ryoko);

        Button(Main, "保存");
        // Loading the repo's Ryoko data in between shows that the later load really reads the
        // saved files.
        ryoko.loadDoll("Ryoko");
        Assert.NotEqual(before, Describe(ryoko));
        Button(Main, "読込");
        Assert.Equal(before, Describe(ryoko));
    }

    /// <summary>
    /// Text of the whole doll: each part with its parent's name, then each motion with its events,
    /// and each key with its step, skip and every part's angle and offset.
    /// </summary>
    static string Describe(DollObject doll)
    {
        var lines = new List<string>();
        foreach (var part in doll.PartsList)
        {
            lines.Add(part.name + "<" + (part.Parent == null ? "" : part.Parent.name));
        }
        for (int m = 0; m < doll.MotionNum; m++)
        {
            var motion = doll.getMotionData(m);
            lines.Add(motion.Name + " " + string.Join(",", motion.EventList.Select(e => e.Step + ":" + e.Label)));
            for (int k = 0; k < motion.getKeyLength(); k++)
            {
                lines.Add(k + " " + motion.getStep(k) + " " + motion.getSkip(k) + " "
                    + string.Join(" ", Enumerable.Range(0, doll.getPartsNum()).Select(p => motion.getAngle(p, k) + "/" + motion.getOffset(p, k))));
            }
        }
        return string.Join("\n", lines);
    }

    [Fact]
    public void OverwriteWritesWhereTheDollWasLoadedFrom()
    {
        var chara = CopyRyoko(mTemp);
        var repoStand0 = System.IO.File.ReadAllText(Path.Combine(Repo.Root, "data", "Doll", "Ryoko", "Motion", "Stand0.mot"));
        var ryoko = Open();
        // The save dialog would answer elsewhere, but overwrite writes to the loaded copy, never
        // creates that folder, and leaves the repo's Stand0 unchanged.
        Answer(chara, Path.Combine(mTemp, "elsewhere", "chara.dat"));
        Button(Main, "読込");
        ryoko.getMotionData(0).setAngle(33, 4, 1);
        Button(Main, "上書");

        Assert.Contains("<Angle Value=\"33\"", System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(chara), "Motion", "Stand0.mot")));
        Assert.False(Directory.Exists(Path.Combine(mTemp, "elsewhere")));
        Assert.Equal(repoStand0, System.IO.File.ReadAllText(Path.Combine(Repo.Root, "data", "Doll", "Ryoko", "Motion", "Stand0.mot")));
    }
}
