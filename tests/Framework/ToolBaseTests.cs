/*
 * Exercises the tool windows through the engine's GUI record. It checks the log window's listing,
 * an IntInputBox's text entry, and a ToolWindow's position record found in a file that holds
 * another window's record first.
 */
using System.IO;
using System.Linq;
using MelbeFen.File;
using MelbeFen.ToolBase;
using UnityEngine;
using Xunit;

public class ToolBaseTests
{
    [Fact]
    public void TheLogWindowShowsTheNewestLines()
    {
        StandIn.Reset();
        for (int i = 0; i < 30; i++)
        {
            MelbeFen.Debug.Logger.AddLog("LogTest", "line " + i);
        }
        new GameObject("LogWindow").AddComponent<LogWindow>();
        StandIn.Step(2);

        var lines = string.Join("\n", StandIn.GuiLines);
        Assert.Contains("ログ", lines);
        Assert.Contains("[LogTest] line 29", lines);
        Assert.DoesNotContain("[LogTest] line 0\"", lines);
        // Exactly 20 labels are drawn, so the window lists 20 of the 30 lines.
        Assert.Equal(20, StandIn.GuiLines.Count(l => l.Contains("label")));
        Assert.True(lines.IndexOf("line 29") < lines.IndexOf("line 28"));
    }

    class IntBoxHost : MonoBehaviour
    {
        public IntInputBox Box = new IntInputBox();
        public int Value = 7;

        void OnGUI()
        {
            // OnGUI runs on each Step; update writes a parsed entry back through the ref.
            Box.update(ref Value, new Rect(10, 10, 100, 20));
        }
    }

    [Fact]
    public void AnIntInputBoxTakesNumbersAndKeepsTheLastValueForText()
    {
        StandIn.Reset();
        var host = new GameObject("Host").AddComponent<IntBoxHost>();
        StandIn.Step();

        // The click at (20, 20) lands inside the box's rect (10, 10, 100, 20) and focuses it;
        // typing 5 after the shown 7 makes 75.
        StandIn.SetMouse(20, 20);
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Type("5");
        StandIn.Step();
        Assert.Equal(75, host.Value);

        // An x makes the text non-numeric, so the value stays at the last number, 75.
        StandIn.Type("x");
        StandIn.Step();
        Assert.Equal(75, host.Value);
    }

    class NamedWindow : ToolWindow
    {
        public string Name;

        public override string getName()
        {
            return Name;
        }
    }

    [Fact]
    public void AWindowFindsItsPositionAfterAnotherWindowsRecord()
    {
        StandIn.Reset();
        var first = new GameObject("First").AddComponent<NamedWindow>();
        first.Name = "First";
        // x is stored as 00 01 41 00: read as keys, those bytes name a window "A".
        first.setWindowPos(new Vector2(82.1765f, 200));
        var second = new GameObject("A").AddComponent<NamedWindow>();
        second.Name = "A";
        second.setWindowPos(new Vector2(300.5f, 40));
        var data = new BinaryData();
        first.saveWindowInfo(ref data);
        second.saveWindowInfo(ref data);
        data.commit();
        var path = Path.GetTempFileName();
        data.saveFile(path);

        // Zeroing the position first shows that loadWindowInfo sets it; it must find A's own
        // record after First's, since a match inside First's bytes would give the wrong position.
        second.setWindowPos(Vector2.zero);
        second.loadWindowInfo(path);
        File.Delete(path);
        Assert.Equal(new Vector2(300.5f, 40), second.getWindowPos());
    }
}
