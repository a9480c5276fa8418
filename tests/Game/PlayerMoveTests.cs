/*
 * These xUnit facts cover Ryoko's movement in FirstScene without enemies: the standing start,
 * running, walking, dashing, jumping in the air, the wall and a one-way floor. Each fact holds
 * keys with GameScene.Hold and lets frames pass with StandIn.Step. It then checks her position
 * against the layout in the class comment. Ranges are used instead of exact speeds, and a y
 * between 0 and 2 means she stands on the ground.
 */
using MelbeFen;
using UnityEngine;
using Xunit;

// FirstScene: ground at y 0 from x -1000 to 1000, walls at both ends, a one-way floor at y 150 from x -600 to -300,
// start slot 0 at (0, 1); the enemies are taken away. Ryoko's facing after RightArrow is Frip 1, which moves her toward -x.
public class PlayerMoveTests
{
    [Fact]
    public void SheStartsStandingAtSlotZeroWithTheCameraOnHerAndTheLifeGauge()
    {
        var ryoko = GameScene.StartAlone();
        Assert.Equal("Ryoko", ryoko.GetType().Name);
        Assert.Equal(0, ryoko.Position().x, 1);
        Assert.InRange(ryoko.Position().y, 0, 2);
        Assert.Equal("Stand0", ryoko.CurrentMotionName);
        StandIn.Step(30);
        Assert.InRange(ryoko.Position().y, 0, 2);
        Assert.Equal(0, Framework.Camera.transform.position.x, 0);
        Assert.Contains(StandIn.GuiLines, l => l.Contains("texture \"[texture 128x16]\""));
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ArrowsRunBothWaysWalkIsSlowerAndADoubleTapDashes()
    {
        var ryoko = GameScene.StartAlone();
        GameScene.Hold(10, KeyCode.RightArrow);
        // The value is negated because RightArrow moves her toward -x.
        var run = -ryoko.Position().x;
        Assert.InRange(run, 100, 200);
        Assert.Equal(1, ryoko.Frip);

        GameScene.Hold(20, KeyCode.LeftArrow);
        Assert.True(ryoko.Position().x > 0);
        Assert.Equal(-1, ryoko.Frip);
        StandIn.Step(10);

        var before = ryoko.Position().x;
        // Holding C walks, which must cover at least 20 units but no more than half the run in the
        // same 10 frames.
        GameScene.Hold(10, KeyCode.C, KeyCode.LeftArrow);
        var walk = ryoko.Position().x - before;
        Assert.InRange(walk, 20, run / 2);
        StandIn.Step(10);

        before = ryoko.Position().x;
        // A one-frame tap, a released frame and then a hold make a double tap, so she dashes more
        // than 1.5 times the run distance.
        GameScene.Hold(1, KeyCode.LeftArrow);
        StandIn.Step();
        GameScene.Hold(10, KeyCode.LeftArrow);
        Assert.True(ryoko.IsDash);
        Assert.True(ryoko.Position().x - before > run * 1.5f);
    }

    [Fact]
    public void SheStaysOnTheFloorAndStopsAtTheWall()
    {
        var ryoko = GameScene.StartAlone();
        // 120 frames of running would pass x -1000, but the wall holds her between -1000 and -900.
        GameScene.Hold(120, KeyCode.RightArrow);
        Assert.InRange(ryoko.Position().x, -1000, -900);
        Assert.InRange(ryoko.Position().y, 0, 2);
    }

    [Fact]
    public void ZJumpsTwiceInTheAirAndSheLandsAgain()
    {
        var ryoko = GameScene.StartAlone();
        // Seven frames after Z she is above 100, and a second jump with UpArrow raises her more
        // than 100 higher.
        GameScene.Hold(1, KeyCode.Z);
        StandIn.Step(7);
        var single = ryoko.Position().y;
        Assert.True(single > 100);

        GameScene.Hold(1, KeyCode.UpArrow);
        StandIn.Step(7);
        Assert.True(ryoko.Position().y > single + 100);

        // Z again, then 60 frames of falling, brings her back to the ground.
        GameScene.Hold(1, KeyCode.Z);
        StandIn.Step(60);
        Assert.InRange(ryoko.Position().y, 0, 2);
    }

    /// <summary>
    /// Running 28 frames puts her under the one-way floor at x -600 to -300, and a jump lands her
    /// on it at y 150.
    /// </summary>
    static void StandOnTheOneWayFloor(PlayerBase ryoko)
    {
        GameScene.Hold(28, KeyCode.RightArrow);
        StandIn.Step(10);
        Assert.InRange(ryoko.Position().x, -600, -300);
        GameScene.Hold(1, KeyCode.Z);
        StandIn.Step(60);
        Assert.InRange(ryoko.Position().y, 150, 152);
    }

    [Fact]
    public void DownTwiceDropsThroughAOneWayFloorOnly()
    {
        var ryoko = GameScene.StartAlone();
        StandOnTheOneWayFloor(ryoko);

        // A down tap, a released frame and then a held down drop her through the one-way floor to
        // the ground.
        GameScene.Hold(1, KeyCode.DownArrow);
        StandIn.Step();
        GameScene.Hold(20, KeyCode.DownArrow);
        StandIn.Step(30);
        Assert.InRange(ryoko.Position().y, 0, 2);

        // The same input on the ground leaves her where she is.
        GameScene.Hold(1, KeyCode.DownArrow);
        StandIn.Step();
        GameScene.Hold(20, KeyCode.DownArrow);
        StandIn.Step(30);
        Assert.InRange(ryoko.Position().y, 0, 2);
    }

    [Fact]
    public void TheOneWayFloorHoldsHerWithoutDown()
    {
        var ryoko = GameScene.StartAlone();
        StandOnTheOneWayFloor(ryoko);
        // Holding down without the tap first keeps her on the floor.
        GameScene.Hold(20, KeyCode.DownArrow);
        StandIn.Step(30);
        Assert.InRange(ryoko.Position().y, 150, 152);
    }
}
