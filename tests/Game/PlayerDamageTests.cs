/*
 * These xUnit facts cover how Ryoko takes damage: hits from an enemy and from a debug mouse drag,
 * knock-down and standing up, the bind gauge, death and restart, and blood drops. Each fact starts
 * a scene through GameScene, steps frames with StandIn and checks the player's state. It also
 * checks the GUI draw calls that StandIn records as text lines, where a texture's size and screen
 * rectangle show which gauge or overlay was drawn.
 */
using System;
using System.Linq;
using MelbeFen.Graphics;
using UnityEngine;
using Xunit;

public class PlayerDamageTests
{
    // The debug job: holding D, a drag of the mouse hits her with a tenth of its length.
    static void DragHit(float fromX, float toX)
    {
        StandIn.SetKey(KeyCode.D, true);
        StandIn.SetMouse(fromX, 400);
        // The button stays down for three steps so the drag from fromX to toX is seen before it is
        // released.
        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouse(toX, 400);
        StandIn.Step(2);
        StandIn.SetMouseButton(0, false);
        StandIn.Step();
        StandIn.SetKey(KeyCode.D, false);
    }

    [Fact]
    public void AHitPlaysADamageMotionAndShortensTheLifeGauge()
    {
        var ryoko = GameScene.StartWith("FootBat");
        // She is placed at x -500 and given up to 300 frames to take the FootBat's first hit.
        GameScene.Place(ryoko, -500);
        Assert.True(GameScene.StepUntil(() => ryoko.HP < 100, 300));
        StandIn.Step(2);
        Assert.StartsWith("Damage", ryoko.CurrentMotionName);
        // After the hit, the 128x16 life gauge is drawn 109 wide.
        Assert.Contains("texture \"[texture 128x16]\" (20, 32, 109, 16)", StandIn.GuiLines);
    }

    [Fact]
    public void AStrongHitKnocksHerDownAndAKeyStandsHerUp()
    {
        var ryoko = GameScene.StartAlone();
        DragHit(640, 1040);
        Assert.True(GameScene.StepUntil(() => ryoko.CurrentMotionName.StartsWith("Down"), 120));
        // She stays down for 20 frames without input, and only a key press starts StandUp.
        StandIn.Step(20);
        Assert.StartsWith("Down", ryoko.CurrentMotionName);
        GameScene.Hold(1, KeyCode.X);
        Assert.True(GameScene.StepUntil(() => ryoko.CurrentMotionName.Contains("StandUp"), 10));
        // StandUp must end in a plain Stand motion, not one that still contains "Up".
        Assert.True(GameScene.StepUntil(() => ryoko.CurrentMotionName.StartsWith("Stand") && !ryoko.CurrentMotionName.Contains("Up"), 60));
        Assert.Equal(99, ryoko.HP);
    }

    [Fact]
    public void MashingKeysFillsTheGaugeAndFreesHer()
    {
        var ryoko = GameScene.StartWith("Hopper");
        var hopper = GameScene.HopperOnHerHead(ryoko);
        Assert.True(ryoko.IsBinded);
        StandIn.Step();
        // While she is bound, a 68x12 gauge texture is drawn.
        Assert.Contains(StandIn.GuiLines, l => l.StartsWith("texture \"[texture 68x12]\""));

        var presses = 0;
        // The loop runs at most 40 presses, and she must break free after 10 to 30 of them, which
        // also ends the Hopper's bind.
        for (; presses < 40 && ryoko.IsBinded; presses++)
        {
            GameScene.Hold(1, KeyCode.X);
            StandIn.Step();
        }
        Assert.False(ryoko.IsBinded);
        Assert.InRange(presses, 10, 30);
        Assert.False(hopper.IsBind);
    }

    [Fact]
    public void AtZeroHPSheDiesTheScreenDarkensAndTheRestartTextShows()
    {
        var ryoko = GameScene.StartAlone();
        ryoko.HP = 1;
        // A 20-pixel drag is enough to take her last 1 HP.
        DragHit(640, 660);
        Assert.True(ryoko.IsDead);
        StandIn.Step(30);
        // Once she is dead, a 16x16 texture is stretched over the whole 1280x720 screen and a
        // 64x16 restart text is drawn.
        Assert.Contains("texture \"[texture 16x16]\" (0, 0, 1280, 720)", StandIn.GuiLines);
        Assert.Contains("texture \"[texture 64x16]\" (1216, 688, 64, 16)", StandIn.GuiLines);
    }

    [Fact]
    public void RFadesOutRebuildsTheAreaWithAFreshRyokoAndFadesIn()
    {
        var ryoko = GameScene.Start();
        ryoko.HP = 0;
        GameScene.Hold(1, KeyCode.R);
        // R fades to full alpha first, then replaces MainPlayer, then fades back to 0.
        Assert.True(GameScene.StepUntil(() => Fader.instance.Alpha == 1, 15));
        Assert.True(GameScene.StepUntil(() => MelbeFen.Framework.MainPlayer != ryoko, 30));

        var fresh = (PlayerBase)MelbeFen.Framework.MainPlayer;
        Assert.True(GameScene.StepUntil(() => Fader.instance.Alpha == 0, 30));
        // The old Ryoko is destroyed, and the rebuilt area holds one doll of each type.
        Assert.False(ryoko);
        Assert.Equal(100, fresh.HP);
        Assert.Equal(0, fresh.Position().x, 0);
        Assert.Equal(new[] { "FootBat", "Hopper", "Ryoko", "Wolf" },
            MelbeFen.Doll.DollObject.DollList.Select(d => d.GetType().Name).OrderBy(n => n));
    }

    [Fact]
    public void BloodFromThePoolLandsOnTheFloor()
    {
        GameScene.StartAlone();
        // Holding B and clicking spawns blood particles near the mouse.
        StandIn.SetKey(KeyCode.B, true);
        StandIn.SetMouse(640, 200);
        StandIn.SetMouseButton(0, true);
        StandIn.Step(3);
        StandIn.SetMouseButton(0, false);
        StandIn.SetKey(KeyCode.B, false);
        var drops = StandIn.Objects.Where(o => o.activeSelf && o.GetComponent<MelbeFen.Graphics.Particle.ParticleElement>() != null).ToList();
        Assert.NotEmpty(drops);
        StandIn.Step(40);
        // Drops that are still active stay above y -2, so they stop at the floor, and at least one
        // has landed or gone.
        Assert.All(drops.Where(d => d.activeSelf), d => Assert.True(d.transform.position.y > -2));
        Assert.Contains(drops, d => !d.activeSelf || d.transform.position.y < 10);
    }
}
