/*
 * Starts the Framework component on a fresh Root object and checks what it sets up: the camera
 * with its post-process layer and the map, fader, sound and BGM managers. It also checks the
 * camera's chase within the map's scroll limits, the quake shake, the fader's one-frame end
 * signal, and the debug text drawn for an area. StartFramework resets the engine world and sets
 * the working directory before each test, so every test begins from an empty world.
 */
using System;
using System.Linq;
using MelbeFen;
using MelbeFen.Graphics;
using MelbeFen.Graphics.Primitive;
using MelbeFen.Map;
using MelbeFen.Sound;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class FrameworkTests
{
    static void StartFramework()
    {
        StandIn.Reset();
        // Paths relative to the working directory then resolve inside the repo.
        Environment.CurrentDirectory = Repo.Root;
        new GameObject("Root").AddComponent<Framework>();
    }

    [Fact]
    public void FrameworkCreatesTheCameraAndTheManagers()
    {
        StartFramework();
        Assert.True(Framework.Camera);
        Assert.True(Framework.Camera.gameObject.GetComponent<PostProcessLayer>());
        Assert.True(MapMgr.instance);
        Assert.True(Fader.instance);
        Assert.True(SoundMgr.instance);
        Assert.True(BgmMgr.instance);
        StandIn.Step();
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void TheMapsScrollLimitStopsTheCameraChasingItsTarget()
    {
        StartFramework();
        MapMgr.instance.loadRawData(Repo.TestData("Map/Scroll/Limit.xml"));
        Assert.Equal(new Vector2(300, 100), CameraSetting.ScrollMax);
        Assert.Equal(new Vector2(-200, -50), CameraSetting.ScrollMin);

        var target = new GameObject("Target");
        target.transform.position = new Vector3(250, 0, 0);
        CameraSetting.Target = target;
        CameraSetting.ChaseRate = 0.5f;
        CameraSetting.SetPosition(Vector3.zero);
        StandIn.Step();
        // With ChaseRate 0.5 the camera covers half the gap from 0 to the target's 250 in one
        // frame, landing at 125.
        Assert.Equal(125, Framework.Camera.transform.position.x, 3);

        target.transform.position = new Vector3(5000, -5000, 0);
        // Forty frames of halving the gap bring the camera next to the far target, but x stops at
        // ScrollMax 300 and y at ScrollMin -50.
        StandIn.Step(40);
        Assert.Equal(300, CameraSetting.GetPosition().x, 3);
        Assert.Equal(-50, CameraSetting.GetPosition().y, 3);
        Assert.Equal(300, Framework.Camera.transform.position.x, 3);
    }

    [Fact]
    public void AQuakeShakesTheCameraAndFadesOut()
    {
        StartFramework();
        // With no target, the only movement left is the quake around the set position zero.
        CameraSetting.Target = null;
        CameraSetting.SetPosition(Vector3.zero);
        // A quake of strength 10: every offset must stay within 10 on each axis, and the camera
        // must be back on zero 30 frames later.
        CameraSetting.setQuake(10, 1);
        StandIn.Step();
        var shaken = Framework.Camera.transform.position;
        Assert.True(shaken.x != 0 || shaken.y != 0);
        Assert.True(Mathf.Abs(shaken.x) <= 10 && Mathf.Abs(shaken.y) <= 10);
        StandIn.Step(30);
        Assert.Equal(Vector3.zero, Framework.Camera.transform.position);
    }

    [Fact]
    public void TheFaderReportsTheEndFrameOnceForEachFade()
    {
        StartFramework();
        Fader.instance.requestFade(1.0f, 3);
        // IsEndFrame is true in the one frame the 3-frame fade ends; the next step clears it.
        Assert.True(GameScene.StepUntil(() => Fader.instance.IsEndFrame, 10));
        StandIn.Step();
        Assert.False(Fader.instance.IsEndFrame);

        // A new fade must not report its end at once; the flag comes back only when alpha has
        // reached 0.
        Fader.instance.requestFade(0.0f, 3);
        StandIn.Step();
        Assert.False(Fader.instance.IsEndFrame);
        Assert.True(GameScene.StepUntil(() => Fader.instance.IsEndFrame, 10));
        Assert.Equal(0, Fader.instance.Alpha);
    }

    [Fact]
    public void AnAreasNameIsDrawnAsTextInTheTextMaterialWithAFont()
    {
        StartFramework();
        // The drawers are static: text objects of an earlier test's scene are let go first.
        PrimitiveDrawer.Clear();
        PrimitiveDrawer.Draw();
        var area = new GameObject("DollCreateArea").AddComponent<MelbeFen.Map.DollCreateArea>();
        area.CreateDollName = "Hopper";
        area.IsDebugDraw = true;
        StandIn.Step();

        // Exactly one object in the world carries a TextMesh, the area's name label; its material
        // must use the GUI text shader with the font's texture, tinted red.
        var text = StandIn.Objects.Select(o => o.GetComponent<TextMesh>()).Single(t => t);
        Assert.Equal("Hopper", text.text);
        Assert.True(text.font);
        var material = text.GetComponent<MeshRenderer>().material;
        Assert.Equal("GUI/Text Shader", material.shader.name);
        Assert.Equal(text.font.material.mainTexture, material.mainTexture);
        Assert.Equal(Color.red, material.color);
    }
}
