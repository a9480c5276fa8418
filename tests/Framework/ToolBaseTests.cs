using System.Linq;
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
        Assert.Equal(20, StandIn.GuiLines.Count(l => l.Contains("label")));
        Assert.True(lines.IndexOf("line 29") < lines.IndexOf("line 28"));
    }

    class IntBoxHost : MonoBehaviour
    {
        public IntInputBox Box = new IntInputBox();
        public int Value = 7;

        void OnGUI()
        {
            Box.update(ref Value, new Rect(10, 10, 100, 20));
        }
    }

    [Fact]
    public void AnIntInputBoxTakesNumbersAndKeepsTheLastValueForText()
    {
        StandIn.Reset();
        var host = new GameObject("Host").AddComponent<IntBoxHost>();
        StandIn.Step();

        StandIn.SetMouse(20, 20);
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Type("5");
        StandIn.Step();
        Assert.Equal(75, host.Value);

        StandIn.Type("x");
        StandIn.Step();
        Assert.Equal(75, host.Value);
    }
}
